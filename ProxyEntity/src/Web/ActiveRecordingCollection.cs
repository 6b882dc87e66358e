/*
 * A typed collection of ActiveRecording rows; all of its behavior comes from ProxyCollectionBase.
 */
namespace Proxy.Entity.Web
{
    public class ActiveRecordingCollection : ProxyCollectionBase<ActiveRecording>
    {

    }
}
