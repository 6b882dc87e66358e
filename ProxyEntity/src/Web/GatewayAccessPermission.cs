namespace Proxy.Entity.Web
{
    /// <summary>The signed-in account's rights on the gateway's data, settings and operation security.</summary>
    public class GatewayAccessPermission : BrineLioBase
    {
        public int DataMaxAccess { get; set; }
        public int SettingMaxAccess { get; set; }
        public int OperationMaxAccess { get; set; }
    }
}
