namespace Proxy.Common.Enums
{
    /// <summary>
    /// The signed-in user's category as the web console sees it. The first five line up with
    /// ProxyUserCategory (-1..4); the others follow in order from 5.
    /// </summary>
    public enum UserCategoryEnum
    {
        Unknown = -1,
        USER_CATEGORY_UNKNOWN = Unknown,
        SystemAdministrator = 0,
        Administrator = 1,
        Master = 2,
        PersonalUser = 3,
        LimitedAdministrator = 4,
        Limited,
        LimitedSupervisor,
        AccountUser,
        AccountProvisioner,
        HostProvisioning,
        StandardUser,
        SubAdministrator,
        SubAuditor,
        SubscriptionAdmin,
        SubscriptionUser,
        SubscriptionMember,
        SubscriptionMemberLimitedAdmin,
        SubscriptionGroup,
        Subscription,
        GlobalAdmin,
        GroupGlobalAdmin,
        GroupSubscriptionAdmin,
        UserGroup,
        Admin,
        All,
        Super,
        SessionUser,
        ServiceOperator,
        ServerAdmin,
        Reseller,
        ReportingConsoleUser,
        RemoteManager,
        Provider,
        PortalUser,
        PlatformOperator,
        Member,
        Manager,
        Global,
        EveryoneSub,
        Concurrent,
        BillingAdmin,
        Auditor,
        // The accounts page's categories: the stored ones line up with ProxyUserCategory (sign-in reads them);
        // a group user is a master, a personal user owns a station. All-groups and subscription server admins follow.
        USER_CATEGORY_SVR_ADMIN = SystemAdministrator,
        USER_CATEGORY_ADMIN = Administrator,
        USER_CATEGORY_IMPORTED = Master,
        USER_CATEGORY_STANDARD = PersonalUser,
        USER_CATEGORY_TENANT_ADMIN = LimitedAdministrator,
        USER_CATEGORY_ALL_GROUPS = Auditor + 1,
        USER_CATEGORY_SRV_ADMIN,
    }

    /// <summary>Status word of the console's JSON answers ("ok", "error", "fatal", ...).</summary>
    public enum JSONStatus { OK, Error, Warning, LogOff, LogOffRedirect }

    /// <summary>How the HOD client gets its settings file; an unparsable stored value reads as Dynamic.</summary>
    public enum HODFileDeliveryMode { Dynamic, Inline, Native, TAG_STATION = Inline }

    /// <summary>Where the on-demand apps are served from; an unparsable stored value reads as UNKNOWN.</summary>
    public enum OnDemandAppsMode { UNKNOWN, NA, BUILTIN, HOSTED, CUSTOM, Custom = CUSTOM }
}
