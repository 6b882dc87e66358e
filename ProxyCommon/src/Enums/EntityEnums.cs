using System;

namespace Proxy.Common.Enums
{
    // Enums of the entities (020) and EF data (010). Where a gateway COM enum of 016 means the
    // same, its numbers are taken; the others number their members in order.

    /// <summary>Edit state of an entity row.</summary>
    public enum DataState
    {
        None = 0,
        Unchanged,
        Normal,
        OK,
        Add,
        Deleted,
        Modified,
        // The console's names: a new entry is one to add, a removed one is deleted.
        New = Add,
        Removed = Deleted,
        Delete = Deleted, Modify = Modified, Updated = Modified,
        // The host settings' names: rows read unchanged are clean/original/active, a cancelled new gateway entry is CANCELNEW.
        UNKNOWN = None, Clean = None, Original = None, Dirty = Modified, ACTIVE = Normal, NEW = Add, MODIFIED = Modified, DELETE = Deleted, DELETED = Deleted,
        CANCELNEW = 7
    }

    /// <summary>How far an ACE applies down the group/host tree.</summary>
    public enum PropagationType
    {
        CurrentObject = 0,
        ChildObjects,
        CurrentAndChildObjects,
        ThisOnly = CurrentObject,
        InheritToSubItems = CurrentAndChildObjects,
        None = CurrentObject, enNoPropagation = CurrentObject, Let_Children_Decide = ChildObjects
    }

    /// <summary>Kind of account an identity is.</summary>
    public enum ProxyAccountType
    {
        Unknown = 0,
        User,
        Group,
        Computer,
        WellKnownGroup,
        enUserType = User, Account = User,
        PROXY_ACCOUNT_TYPE_WINDOWS_USER = User,
        ProxyGroup = Group
    }

    /// <summary>Address restriction mode of a protocol; an entry's RestrictionIdentifier holds it.</summary>
    public enum AccessMode
    {
        Granted = 0,
        Denied = 1,
        RestrictedAccessDeny = Denied,
        GRANT = Granted, DENY = Denied
    }

    public enum NetworkTarget
    {
        All = 0,
        IPv4,
        IPv6,
        Dual,
        // Address restriction lists of the host's protocols.
        TCP, UDP, OTHER
    }

    /// <summary>Form of an address list entry; Unknown is the default, for text of no known form.</summary>
    public enum NetworkItemType
    {
        Unknown = 0,
        StandardAddress,
        IPV4Mask,
        IPV4Count,
        IPV6,
        IPV6Count,
        // The console's names for the same forms: single address, mask, count, IPv6 prefix.
        IPv4Single = StandardAddress,
        IPv4Subnet = IPV4Mask,
        IPv4Range = IPV4Count,
        IPv6Single = IPV6,
        IPv6Subnet = IPV6Count,
        IPV4_RESTR_UI_TYPE_SINGLE = StandardAddress
    }

    /// <summary>Poll address kind: broadcast or scan over IPv4, IPv6 link/site broadcast, one IPv6 host.</summary>
    public enum PollingNetworkType
    {
        BRDIPV4 = 0,
        SCNIPV4,
        BRDIPV6LL,
        BRDIPV6SL,
        IPV6SGL
    }

    /// <summary>Host status as the gateway reports it (host.lastStatus).</summary>
    public enum LastHostStatus
    {
        Ok = 0,
        NotFound,
        HostOff,
        HostChanged,
        InvalidLogonUserName,
        LogonFailure,
        NotAuthorised,
        GatewayError,
        Error,
        Refused,
        Busy,
        Unsupported,
        Timeout,
        NoRevConn
    }

    /// <summary>ProxyGWLib.HostType.</summary>
    public enum HostType
    {
        Invalid = 0,
        Workstation = 1,
        User = 2
    }

    /// <summary>Service codes of host connections and audit events.</summary>
    public enum HostService
    {
        RemoteDisplay = 1,
        Clipboard = 2,
        FileTransfer = 3,
        RemotePrinting = 4,
        RemoteManagement = 5,
        Chat = 6,
        RemoteSpeaker = 8,
        RemoteTerminal = 9,
        // The host's management link (the code between chat and remote speaker).
        Management = 7
    }

    /// <summary>ProxyGWLib.GroupType; GrpUnmanagedHosts is the next system bit.</summary>
    public enum GroupType
    {
        GrpUserFolder = 0x00000000,
        Normal = GrpUserFolder,
        GrpSystem = 0x40000000,
        GrpAllHosts = GrpSystem | 0x00000001,
        GrpSys_SysInfo = GrpSystem | 0x00000002,
        GrpSys_Diagnostic = GrpSystem | 0x00000004,
        GrpSys_ProvisionHost = GrpSystem | 0x00000008,
        GrpSys_Remote_Support = GrpSystem | 0x00000010,
        GrpUnmanagedHosts = GrpSystem | 0x00000020,
        GrpActiveDirectory = 0x00000100,
        // The console's own "My Hosts" entry: every type bit but the host one.
        GroupTypeHost = 0x00000001,
        GroupTypeAll = unchecked((int)0xC0000041),
        GrpMyHosts = GroupTypeAll - GroupTypeHost,
        // The console's names: a plain folder, a sticky (fixed) folder, the system-info group.
        Undefined = GrpUserFolder,
        FixedGroup = 0x00000200,
        UPMSystemInfo = GrpSys_SysInfo
    }

    /// <summary>ProxyGWLib.HostGroupingPolicy.</summary>
    public enum HostGroupingPolicy
    {
        Managment = 0,
        RuleGroupsOnly = 1,
        AdditiveOnly = 2,
        ManageIfMatched = 3
    }

    /// <summary>ProxyGWLib.HostGroupingRuleType.</summary>
    public enum HostGroupingRuleType
    {
        AD = 0,
        IPv4 = 1,
        Tag = 2,
        AD_Root = 3,
        ActiveDirectoryGroup = AD, IPAddress = IPv4, TagRule = Tag, ActiveDirectorySecurityGroup = AD_Root, AD_Group = AD_Root,
        Group = 4, HostPool = 5, LoadBalance = 6
    }

    /// <summary>ProxyGWLib.HostManagementPolicy, as the settings page names it.</summary>
    public enum HostManagement
    {
        None = 0,
        Auto = 1,
        Manual = 2,
        AutoWithUsers = 3
    }

    /// <summary>ProxyGWLib.AuditRollover, in hours.</summary>
    public enum AuditFileRollover
    {
        EverySixHours = 6,
        Daily = 24,
        Weekly = 168
    }

    /// <summary>Gateway scheduled task kind; Undefined means not yet worked out.</summary>
    public enum ScheduleType
    {
        Undefined = 0,
        OnceDaily,
        Periodic,
        Advanced,
        Daily = OnceDaily, Interval = Periodic, Schedule = Advanced
    }

    /// <summary>PRXCMNLib.UserModeImageType for JPEG and Hextile; the host's tight encodings follow.</summary>
    public enum ImageType
    {
        JPEG = 1,
        Hextile = 4,
        TightJpeg = 7,
        TightHextile = 8
    }

    /// <summary>Groups of the gateway settings page.</summary>
    public enum SettingGroup
    {
        General = 0,
        Audit,
        Protocol,
        Encryption,
        ScheduledTask,
        Recording,
        AutoRecording,
        Network,
        HostGrouping,
        Session,
        Schedule, Database, SMTP, ReserveSettings, Grouping, WebConsoleApplication, WebConsole = WebConsoleApplication, AccessInternal, AccessExternal, OnDemandAppsUrl, HODApplication, HostOnDemand = HODApplication, HostGroupingRules = Grouping
    }

    /// <summary>Groups of the host settings page.</summary>
    public enum HostSettingGroup
    {
        Details = 0,
        Settings,
        Security,
        Options,
        Access,
        Effects,
        Network,
        Gateways,
        Screen,
        TSServices,
        Diagnostics,
        ExtensionTags,
        Licenses,
        Host,
        GENERAL = Settings, SECURITY = Security, OPTIONS = Options, HOST_ACCESS = Access, VisualEffects = Effects,
        AdvancedProtocols = Network, TERMINAL_SERVICES = TSServices
    }

    /// <summary>Groups of the console settings page.</summary>
    public enum ConsoleSettingGroup
    {
        General = 0,
        Internal,
        External,
        HOD
    }

    public enum WindowAppearance
    {
        Hidden = 0,
        Shown,
        Minimized
    }

    public enum WCAuthentication
    {
        None = 0,
        Forms,
        Windows,
        Basic
    }

    [Flags]
    public enum VisualEffectsFlags
    {
        VE_NONE = 0x0000,
        VE_WALLPAPER = 0x0001,
        VE_FULLDRAG = 0x0002,
        VE_FONTSMOOTHING = 0x0004,
        VE_ACTIVEDESKTOP = 0x0008,
        VE_MOUSEEFFECTS = 0x0010,
        VE_WINDOWEFFECTS = 0x0020,
        VE_SCREENSAVE = 0x0040,
        VE_AEROGLASS = 0x0080,
        VE_ALLEFFECTS = 0x00FF,
        AERO_GLASS = VE_AEROGLASS, WALLPAPER = VE_WALLPAPER, MOUSE_EFFECT = VE_MOUSEEFFECTS, FONT_SMOOTHING = VE_FONTSMOOTHING,
        WINDOW_EFFECTS = VE_WINDOWEFFECTS, FULL_WINDOW_DRAG = VE_FULLDRAG, SCREENSAVER = VE_SCREENSAVE
    }

    public enum ManageVisualEffectsMode
    {
        NeverYield = 0,
        PermitYield,
        AlwaysYield
    }

    public enum SuppressKeys
    {
        None = 0,
        Windows,
        FullScreen
    }

    /// <summary>Admin password the host asks for: the connect password or a different one.</summary>
    public enum RequiredAdminPassword
    {
        RAP_SAME = 0,
        RAP_DIFF,
        // No admin password at all.
        RAP_NEVER,
        USE_SPECIFIC_PASSWORD = RAP_DIFF, NEVER_REQUIRED = RAP_NEVER
    }

    /// <summary>Permission to connect a host asks for.</summary>
    public enum HostPermission
    {
        None = 0,
        Granted,
        PromptAdmin,
        SHOW_NO_PROMPTS = None, REQUEST_BEFORE_CONNECTION = Granted, REQUEST_UPON_CONNECTION = PromptAdmin
    }

    public enum HostAccess
    {
        Always = 0,
        Never,
        Time
    }
}

namespace Proxy.Common.Enums
{
    /// <summary>Services whose gateway connections are encrypted (bit mask).</summary>
    [Flags]
    public enum GatewayEncryption
    {
        None = 0,
        DataServices = 1,
        MasterConnection = 2,
        HostAdmin = 4,
        HostConnection = 8
    }

    /// <summary>Status of an active recording as the gateway reports it (cast from its number).</summary>
    public enum RecordingStatus
    {
    }

    /// <summary>Kind of an audit event (the export writes its number).</summary>
    public enum EventType
    {
    }

    public enum ContextMenuLinkType
    {
    }

    /// <summary>How a group list is shown.</summary>
    public enum GroupListDisplayMode
    {
        Levels = 0,
        GroupViewTable,
        MultiInclusive,
        AllExclusive,
        FilesAndCommandsSync
    }
}

namespace Proxy.Common.Enums
{
    /// <summary>Tabs of the host settings dialog; a row's GroupId.</summary>
    public enum HostSettingsTab
    {
        Details = 0,
        Settings,
        Security,
        Options,
        Access,
        Effects,
        Network,
        Gateways,
        Screen,
        TSServices,
        Diagnostics,
        ExtensionTags,
        Licenses,
        Host
    }

    /// <summary>How a host settings row is edited; a row's SettingType.</summary>
    public enum eHostSettingsType
    {
        simpleString = 0
    }

    /// <summary>How a gateway settings row is shown; set straight into a row's int SettingType.</summary>
    public static class SettingType
    {
        public const int Label = 0;
    }

    /// <summary>How a console settings row is edited; a row's SettingType.</summary>
    public enum ConsoleSettingType
    {
        Simple = 0
    }

    /// <summary>Where the ClickOnce client is served from: this server by http, by https, or a URL the admin gives.</summary>
    public enum ClickOnceApplicationUrlMode
    {
        Http = 0,
        Https = 1,
        UserDefined = 2
    }

    /// <summary>A host's Transience: installed for good, or a kind of host on demand.</summary>
    public enum ConnectionType
    {
        Installed = 0,
        HodOneToOne,
        HodPersistent,
        HodPublishedRds,
        HodPublishedVdi,
        HostOnDemandForRds,
        HostOnDemandForVdi,
        HostRdsOneToOne
    }

    /// <summary>A host's Transience as the host settings read it.</summary>
    public enum eHostTransientType
    {
        Permanent = 0,
        Temporary,
        License
    }

    /// <summary>Kinds of specific rights lists; a rights entry's SpecificRightsKey is the name.</summary>
    public enum ProxySecurityType
    {
        HostSpecificAdminRights,
        HostSpecificServiceRights,
        HostSpecificSettingsRights,
        SessionSpecificViewRights,
        WksHostSpecificRights,
        WksSessionSpecificRights,
        // Security objects the console edits: gateway, group, host and remote-host descriptors.
        GATEWAY_DATA,
        GATEWAY_OPERATION,
        GATEWAY_SETTINGS,
        GROUP_GROUP,
        GROUP_HOST,
        GROUP_SESSION,
        HOST_HOST,
        HOST_SESSION,
        REMOTE_HOST_ADMIN,
        REMOTE_HOST_SERVICE,
        REMOTE_HOST_SETTINGS,
        TSUSERS,
        // The host settings' names of the remote-host and TS users descriptors.
        HostAdmin = REMOTE_HOST_ADMIN, HostService = REMOTE_HOST_SERVICE, HostSetting = REMOTE_HOST_SETTINGS, RemoteHostSecurity = REMOTE_HOST_ADMIN,
        RemoteHostServiceSecurity = REMOTE_HOST_SERVICE, RemoteHostSettingsSecurity = REMOTE_HOST_SETTINGS, TSUsersSecurity = TSUSERS, SP_TSUSERS = TSUSERS,
        // The console's names of the gateway, group and host descriptors.
        Data = GATEWAY_DATA, Settings = GATEWAY_SETTINGS, Operation = GATEWAY_OPERATION,
        WinNTGroup = GROUP_GROUP, Host = GROUP_HOST, Session = GROUP_SESSION,
        HostWindows = HOST_HOST, HostSession = HOST_SESSION
    }

    /// <summary>Services a host lets masters use (bit mask, the HostServicesEnabled setting).</summary>
    [Flags]
    public enum HostServicesEnabled
    {
        RemoteControl = 0x01,
        FileTransfer = 0x02,
        Clipboard = 0x04,
        RemoteManagement = 0x08,
        RemotePrinting = 0x10,
        Chat = 0x20,
        TransferInitiate = 0x40, ConnectionTracking = 0x80, FormDesignerReadWriteFormat = 0x100, ReadWorkstationProperties = 0x200,
        FormDesignerClearScreen = 0x400, SaveWorkstationProperties = 0x800, SaveEmulationParameter = 0x1000, ScriptDispatching = 0x2000,
        // The host access page's check boxes, in its order (input control ... chat, then two more services).
        INTERACTIVE_CHAT_ENABLED_DEFAULT_VALUE = RemoteControl, FILE_TRANSFER_ENABLED_DEFAULT_VALUE = FileTransfer, CLIPBOARD_TRANSFER_ENABLED_DEFAULT_VALUE = Clipboard,
        REMOTE_MEDIA_ENABLED_DEFAULT_VALUE = RemoteManagement, RUN_PROGRAM_ENABLED_DEFAULT_VALUE = RemotePrinting, CLIPBOARD_ENABLED_DEFAULT_VALUE = Chat,
        SHARE_POINT_ENABLED_DEFAULT_VALUE = 0x4000, THRALL_MODE_ENABLED_DEFAULT_VALUE = 0x8000
    }
}
