using System;

namespace Proxy.Common.Utils
{
    public static partial class ProxyUtils
    {
        /// <summary>Ordinal comparison ignoring case; two nulls are equal.</summary>
        public static bool EqualsNoCase(this string value, string other) => string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
    }
}
