using System;
using Proxy.Common.Utils;

namespace Proxy.Entity.Common
{
    /// <summary>
    /// Sections named by a key ("Section.Hosts", "Section.Accounts.GatewaySecurity"): the id is
    /// the key's MD5 read as a Guid, as the gateway names its virtual workstations, so a key and
    /// its parent's key always give the same ids.
    /// </summary>
    public partial class ProxySection
    {
        public ProxySection(string id, string parentId, string displayName, string controller, string controllerAction, bool isActive, int displaySequence)
            : this(KeyId(id), parentId == null ? (Guid?)null : KeyId(parentId), displayName, controller, controllerAction, isActive, displaySequence)
        {
            Key = id;
        }

        public string Key { get; private set; }

        public static Guid KeyId(string key)
        {
            return new Guid(ProxyUtils.GetMd5Hash(key));
        }
    }

    public partial class ProxySectionCollection
    {
        /// <summary>The display name of the section with this id, given as a section key or as the id's Guid text.</summary>
        public string GetSectionName(string sectionId)
        {
            if (string.IsNullOrEmpty(sectionId))
                return string.Empty;
            return GetSectionName(Guid.TryParse(sectionId, out Guid id) ? id : ProxySection.KeyId(sectionId));
        }
    }
}
