using System;
using Proxy.Common.Enums;
using Proxy.Common.Resources;
using Proxy.Entity.Common;

namespace Proxy.Entity.Web
{
    // Host settings that hold a composite value; each is a HostSettingItemBase whose Value the
    // host settings page lists.

    public class HostLicenseItem : HostSettingItemBase
    {
        public HostLicense Value { get; set; }
    }

    public class HostProfileSettingItem : HostSettingItemBase
    {
        public HostUserModeProfile Value { get; set; }
    }

    public class ExtensionTagsItem : HostSettingItemBase
    {
        public ProxyNamedValueCollection Value { get; set; }
    }

    public partial class GatewayConfigsItem : HostSettingItemBase
    {
        public GatewayConfigCollection Value { get; set; }
    }

    public class HostDiagnoticsItem : HostSettingItemBase
    {
        public DiagnoticsItemCollection Value { get; set; }
    }

    /// <summary>One diagnostic value the host reports, with the time it was taken.</summary>
    public class DiagnoticsItem : BrineLioBase
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class DiagnoticsItemCollection : ProxyCollectionBase<DiagnoticsItem>
    {
    }

    /// <summary>
    /// Which of the host's services are enabled; each shows as the localized yes/no text.
    /// </summary>
    public class HostServicesEnabledItem : HostSettingItemBase
    {
        public HostServicesEnabled Value { get; set; }

        public string ServicesEnabledInputControlDisplay { get { return YesNo(HostServicesEnabled.RemoteControl); } }
        public string ServicesEnabledFileTransferDisplay { get { return YesNo(HostServicesEnabled.FileTransfer); } }
        public string ServicesEnabledClipboardTransferDisplay { get { return YesNo(HostServicesEnabled.Clipboard); } }
        public string ServicesEnabledRemoteManagementDisplay { get { return YesNo(HostServicesEnabled.RemoteManagement); } }
        public string ServicesEnabledRemotePrintingDisplay { get { return YesNo(HostServicesEnabled.RemotePrinting); } }
        public string ServicesEnabledChatDisplay { get { return YesNo(HostServicesEnabled.Chat); } }

        private string YesNo(HostServicesEnabled service)
        {
            return LocalizeManager.Localize.LocalizeString((Value & service) == service ? "IDS_YES" : "IDS_NO", BrowserLocale);
        }
    }
}
