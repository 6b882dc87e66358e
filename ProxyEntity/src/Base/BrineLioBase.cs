using System;
using Proxy.Common.Enums;

namespace Proxy.Entity
{
    /// <summary>
    /// Base of the web console's view rows; Text is the row's display text.
    /// </summary>
    [Serializable]
    public abstract class BrineLioBase : ProxyBase
    {
        public string Text { get; set; }

        /// <summary>The name of a user category as the console lists it.</summary>
        protected static string GetUserCategoryDisplay(ProxyUserCategory userCategory)
        {
            switch (userCategory)
            {
                case ProxyUserCategory.usercatAdministrator:
                    return "Administrative";
                case ProxyUserCategory.usercatMaster:
                    return "Master";
                case ProxyUserCategory.usercatPersonal:
                    return "Personal";
                case ProxyUserCategory.usercatSystem:
                    return "System";
                case ProxyUserCategory.usercatLimitedAdmin:
                    return "Limited Administrator";
                default:
                    return "Unknown";
            }
        }
    }
}
