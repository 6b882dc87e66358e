/*
 * Configuration section holding a single FullScreenSwitch value, stored and read through the base
 * section's indexer using one shared static property descriptor.
 */
using System.Configuration;
using System.Windows.Forms;
using Proxy32COMS;

namespace ProxyClickOnce
{
    class UIStateSection: ConfigurationSection
    {
        /// <summary>
        /// With a null default and no options, the element is neither required nor given a preset
        /// value.
        /// </summary>
        private static ConfigurationProperty propertyFullScreenSwitch =
            new ConfigurationProperty("FullScreenSwitch",
                typeof(FullScreenSwitch), null, ConfigurationPropertyOptions.None);

        [ConfigurationProperty("FullScreenSwitch")]
        public FullScreenSwitch FullScreenSwitch
        {
            get { return (FullScreenSwitch)this[propertyFullScreenSwitch]; }
            set { this[propertyFullScreenSwitch] = value; }
        }
    }
}
