namespace Proxy.Mono.Transport.PrxNetClient.Asf
{
    /// <summary>
    /// The medium a stream is carried on. No member is named by any code in the tree, so none is
    /// declared here.
    /// </summary>
    public enum MediumType
    {
    }
}
