namespace Proxy.Entity.Active
{
    // One active row read back by id for its detail popup.
    public class HostData : Host { }
    public class MasterData : Master { }
    public class ClientData : Client { }
    public class RecordingData : Recording { }
    public class HostConnectionData : HostConnection { }
    public class ConcurrentUserData : ConcurrentUser { }
}
