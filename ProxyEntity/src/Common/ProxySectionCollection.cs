/*
 * Collection of ProxySection items with a lookup that turns a section id into its display name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Proxy.Entity.Common
{
    public partial class ProxySectionCollection : ProxyCollectionBase<ProxySection>
    {
        public ProxySectionCollection()
            : base()
        { }

        public ProxySectionCollection(IEnumerable<ProxySection> entityList)
            : base(entityList) { }

        /// <summary>
        /// Returns the DisplayName of the first section whose Id equals sectionId by ordinal
        /// comparison, so with duplicate ids the earliest entry wins; no match, or any exception
        /// thrown during the search, yields an empty string.
        /// </summary>
        public string GetSectionName(string sectionId)
        {
            string retSection = string.Empty;
            try
            {
                ProxySection section = this.Where(p => p.Id == sectionId).FirstOrDefault();
                if (section != null)
                {
                    retSection = section.DisplayName;
                }
            }
            catch (Exception)
            {}
            return retSection;
        }
    }
}
