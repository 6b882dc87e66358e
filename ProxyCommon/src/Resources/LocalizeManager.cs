using System.Globalization;
using System.Resources;

namespace Proxy.Common.Resources
{
    /// <summary>
    /// Holds the one Localize instance the web parts read their IDS_* texts through.
    /// </summary>
    public static class LocalizeManager
    {
        public static Localize Localize { get; } = new Localize();
    }

    /// <summary>
    /// Looks the IDS_* keys up in the embedded string table (Proxy.Common.Resources.Strings) for a
    /// browser locale such as "de-DE"; the table holds the neutral culture only, which every locale
    /// falls back to. A key with no text answers the key itself.
    /// </summary>
    public class Localize
    {
        private readonly ResourceManager strings = new ResourceManager("Proxy.Common.Resources.Strings", typeof(Localize).Assembly);

        public string LocalizeString(string key, string locale)
        {
            CultureInfo culture = CultureInfo.InvariantCulture;
            try
            {
                if (!string.IsNullOrEmpty(locale))
                {
                    culture = CultureInfo.GetCultureInfo(locale);
                }
            }
            catch (CultureNotFoundException)
            {
            }

            string text = null;
            try
            {
                text = strings.GetString(key, culture);
            }
            catch (MissingManifestResourceException)
            {
            }
            return text ?? key;
        }
    }
}
