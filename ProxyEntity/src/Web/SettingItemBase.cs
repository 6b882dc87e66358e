using Proxy.Common.Enums;
using System;

namespace Proxy.Entity.Web
{
    /// <summary>
    /// Base class for configuration setting items.
    /// </summary>
    public abstract class SettingItemBase
    {
        /// <summary>
        /// Every new item receives a fresh Id and starts as Unchanged. Derived constructors set
        /// Name, Group and the value afterwards.
        /// </summary>
        protected SettingItemBase()
        {
            this.Id = Guid.NewGuid();
            this.Status = DataState.Unchanged;
        }

        /// <summary>
        /// The id of the configuration item.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The name of the configuration item
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The group of the configuration item.
        /// </summary>
        public SettingGroup Group { get; set; }

        /// <summary>
        /// The current state of the item.
        /// </summary>
        public DataState Status { get; set; }

        /// <summary>
        /// The browser locale
        /// </summary>
        public string BrowserLocale { get; set; }
    }
}
