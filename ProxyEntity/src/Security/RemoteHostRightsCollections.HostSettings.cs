namespace Proxy.Entity.Security
{
    // A new entry of the remote-host editor comes as SecurityRights (of the collection's kind).
    public partial class HostAdminRightsCollection
    {
        public void Add(SecurityRights rights) => base.Add((HostAdminRights)rights);
    }

    public partial class HostServiceRightsCollection
    {
        public void Add(SecurityRights rights) => base.Add((HostServiceRights)rights);
    }

    public partial class HostSettingsRightsCollection
    {
        public void Add(SecurityRights rights) => base.Add((HostSettingsRights)rights);
    }
}
