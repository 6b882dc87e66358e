namespace Proxy.Common.Enums
{
    #region ProxyUserCategory
    public enum ProxyUserCategory
    {
        /// <summary>
        /// -1 marks an unknown category, outside the 0 to 4 range of real values.
        /// </summary>
        usercatUnknown = -1,
        usercatSystem = 0,
        usercatAdministrator = 1,
        usercatMaster = 2,
        usercatPersonal = 3,
        usercatLimitedAdmin = 4,
        /// <summary>
        /// usercatLast is an alias and must be moved if a higher value is added.
        /// </summary>
        usercatLast = usercatLimitedAdmin,
        // Names the console's pages use: personal users own a station, master users are given groups.
        PersonalUser = usercatPersonal,
        LocalUserGroup = usercatMaster
    }
    #endregion

    #region UserAccountType

    public enum UserAccountType
    {
        Personal,
        Master,
        Admin,
        /// <summary>
        /// Unknown is set apart at 99, so new types can go after Admin without clashing with it.
        /// </summary>
        Unknown = 99
    }
    #endregion

}
