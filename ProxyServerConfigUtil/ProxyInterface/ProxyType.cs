namespace ProxyInterface
{
    /// <summary>Product component kinds, as stored in PrxComponent.ComponentType.</summary>
    public enum ProxyType
    {
        Gateway = 0,
        Web = 1,
        IdentityManager = 2
    }
}
