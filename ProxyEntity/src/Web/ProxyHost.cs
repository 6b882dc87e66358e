namespace Proxy.Entity.Web
{
    /// <summary>One host as the console reads it from the database for a connection (by key, id or PIN): the fields of a host list row.</summary>
    public class ProxyHost : UserHost
    {
    }

    public class ProxyHostCollection : ProxyCollectionBase<ProxyHost>
    {
    }
}
