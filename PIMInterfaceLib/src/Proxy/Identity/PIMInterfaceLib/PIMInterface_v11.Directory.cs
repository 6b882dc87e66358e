/*
 * Manages users, security groups and group memberships in the directory file's tenant, and reports
 * every outcome as an ApiResult instead of throwing. Each call goes through InDirectory, which
 * holds one static lock, loads the file again and runs the work. For changing calls it saves only
 * on success, so a failed change leaves the stored file as it was. Look-ups match only accounts
 * whose authority is the tenant and compare names case-insensitively. Memberships live on each
 * user as a list of group names, so deleting a group must also strip its name from every account.
 */
using System;
using System.Linq;
using DirectoryStandIn;
using static Proxy.Identity.Log.LogManager;

namespace Proxy.Identity.PIMInterfaceLib
{
    /// <summary>
    /// The directory's users, security groups and memberships (the hosted console's subscription accounts), in the
    /// Entra tenant of the directory (the directory stand-in, which the console reaches as it would reach Entra ID,
    /// also with a serverURL). Invited users have no password until they accept: they are pending guests.
    /// </summary>
    public partial class PIMInterface_v11
    {
        /// <summary>
        /// Static, so all instances share it. It keeps two load-modify-save sequences in this
        /// process from overwriting each other.
        /// </summary>
        private static readonly object s_DirectoryLock = new object();

        private ApiResult<T> InDirectory<T>(string call, Func<DirectoryFile, ApiResult<T>> work, bool write = false)
        {
            lock (s_DirectoryLock)
            {
                DirectoryFile directory = DirectoryFile.Load();
                // Without a tenant the work never runs and nothing is saved.
                if (directory.EntraTenant.Length == 0)
                    return ApiResult<T>.Fail("NO_DIRECTORY", "The directory has no Entra tenant.");
                ApiResult<T> result = work(directory);
                // Read-only calls pass write as false, so they never save even though they load
                // the file.
                if (write && result.Success)
                    directory.Save(DirectoryFile.DefaultPath);
                PrxLog.WriteInfo("PIMInterface_v11::{0} success={1} {2}", call, result.Success, result.ErrorCode);
                return result;
            }
        }

        /// <summary>
        /// Ordinal and case-insensitive, so "Admins" and "ADMINS" count as the same.
        /// </summary>
        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        private static DirectoryAccount Group(DirectoryFile d, string name) => d.Accounts.FirstOrDefault(a => a.IsGroup && Same(a.Authority, d.EntraTenant) && Same(a.Name, name));

        /// <summary>
        /// A user matches by either its name or its email, so callers may pass either one.
        /// </summary>
        private static DirectoryAccount User(DirectoryFile d, string name) =>
            d.Accounts.FirstOrDefault(a => !a.IsGroup && Same(a.Authority, d.EntraTenant) && (Same(a.Name, name) || Same(a.Email, name)));

        private static DirectoryUserInfo Info(DirectoryAccount u)
        {
            // An account with no password is reported as a guest pending acceptance;
            // CreateUserInDirectory creates users this way.
            bool guest = string.IsNullOrEmpty(u.Password);
            // UserName prefers the email and falls back to the name.
            string name = string.IsNullOrEmpty(u.Email) ? u.Name : u.Email;
            return new DirectoryUserInfo
            {
                UserName = name, UserPrincipalName = u.Name, EmailAddress = u.Email, ObjectId = u.Id,
                UserType = guest ? "Guest" : "Member", ExternalUserState = guest ? "PendingAcceptance" : null, Groups = u.Groups.ToArray()
            };
        }

        private static ApiResult<T> NotFound<T>(string what, string name) => ApiResult<T>.Fail("NOT_FOUND", what + " '" + name + "' was not found in the directory.");

        public ApiResult<string> GetDirectoryAuthority() => InDirectory("GetDirectoryAuthority", d => ApiResult<string>.Ok(d.EntraTenant));

        /// <summary>The group's id; an existing group of the name is kept.</summary>
        public ApiResult<string> CreateSecGroupInDirectory(string groupName) => InDirectory("CreateSecGroupInDirectory", d =>
        {
            // Whether the group is found or created, the group's own id is returned, so a second
            // call with the same name returns the first id.
            DirectoryAccount group = Group(d, groupName);
            if (group == null)
                d.Accounts.Add(group = new DirectoryAccount { Authority = d.EntraTenant, Name = groupName, FriendlyName = groupName, Id = Guid.NewGuid().ToString(), IsGroup = true });
            return ApiResult<string>.Ok(group.Id);
        }, true);

        public ApiResult<bool> DeleteSecGroupInDirectory(string groupName) => InDirectory("DeleteSecGroupInDirectory", d =>
        {
            DirectoryAccount group = Group(d, groupName);
            if (group == null)
                return NotFound<bool>("Group", groupName);
            d.Accounts.Remove(group);
            // Every account's list is scanned, groups included, and names are matched
            // case-insensitively.
            foreach (DirectoryAccount user in d.Accounts)
                user.Groups.RemoveAll(g => Same(g, groupName));
            return ApiResult<bool>.Ok(true);
        }, true);

        public ApiResult<DirectoryUserInfo[]> GetUsersExInDirectory(string groupName) => InDirectory("GetUsersExInDirectory", d =>
            Group(d, groupName) == null ? NotFound<DirectoryUserInfo[]>("Group", groupName)
                : ApiResult<DirectoryUserInfo[]>.Ok(d.Accounts.Where(a => !a.IsGroup && Same(a.Authority, d.EntraTenant) && a.Groups.Any(g => Same(g, groupName))).Select(Info).ToArray()));

        public ApiResult<string[]> GetUsersInDirectory(string groupName)
        {
            ApiResult<DirectoryUserInfo[]> users = GetUsersExInDirectory(groupName);
            // On failure the error code and message pass through unchanged; on success only each
            // user's UserName is kept.
            return users.Success ? ApiResult<string[]>.Ok(users.Data.Select(u => u.UserName).ToArray()) : ApiResult<string[]>.Fail(users.ErrorCode, users.ErrorMessage);
        }

        public ApiResult<DirectoryUserInfo> GetUserDetailsInDirectory(string userName) => InDirectory("GetUserDetailsInDirectory", d =>
        {
            DirectoryAccount user = User(d, userName);
            return user == null ? NotFound<DirectoryUserInfo>("User", userName) : ApiResult<DirectoryUserInfo>.Ok(Info(user));
        });

        /// <summary>Invites the address as a guest (pending until it accepts); an existing user is invited again. Returns the user's id.</summary>
        public ApiResult<string> CreateUserInDirectory(string emailAddress, string subscriptionName) => InDirectory("CreateUserInDirectory", d =>
        {
            DirectoryAccount user = User(d, emailAddress);
            // Name and Email both take the address, and the empty password makes Info report the
            // user as a pending guest. subscriptionName is only logged.
            if (user == null)
                d.Accounts.Add(user = new DirectoryAccount { Authority = d.EntraTenant, Name = emailAddress, Password = "", FriendlyName = emailAddress, Email = emailAddress, Id = Guid.NewGuid().ToString() });
            PrxLog.WriteInfo("PIMInterface_v11::CreateUserInDirectory invites {0} to subscription {1}", emailAddress, subscriptionName);
            return ApiResult<string>.Ok(user.Id);
        }, true);

        public ApiResult<bool> DeleteUserInDirectory(string userName) => InDirectory("DeleteUserInDirectory", d =>
        {
            DirectoryAccount user = User(d, userName);
            // Only the user entry is removed, because groups hold no member lists that would need
            // cleaning.
            return user == null ? NotFound<bool>("User", userName) : ApiResult<bool>.Ok(d.Accounts.Remove(user));
        }, true);

        public ApiResult<bool> AddSecGroupMembershipInDirectory(string groupName, string userName) => InDirectory("AddSecGroupMembershipInDirectory", d =>
        {
            DirectoryAccount group = Group(d, groupName), user = User(d, userName);
            // The group is checked before the user, so when both are missing the error names the
            // group.
            if (group == null)
                return NotFound<bool>("Group", groupName);
            if (user == null)
                return NotFound<bool>("User", userName);
            // Stores the group's own spelling, and the case-insensitive check keeps the same name
            // from being added twice.
            if (!user.Groups.Any(g => Same(g, group.Name)))
                user.Groups.Add(group.Name);
            return ApiResult<bool>.Ok(true);
        }, true);

        /// <summary>Data is false when the user was not a member.</summary>
        public ApiResult<bool> RemoveSecGroupMembershipInDirectory(string groupName, string userName) => InDirectory("RemoveSecGroupMembershipInDirectory", d =>
        {
            DirectoryAccount user = User(d, userName);
            // As in AddSecGroupMembershipInDirectory, a missing group is reported before a missing
            // user.
            if (Group(d, groupName) == null)
                return NotFound<bool>("Group", groupName);
            // RemoveAll counts the removed entries, so Data is true only when at least one copy of
            // the name was removed.
            return user == null ? NotFound<bool>("User", userName) : ApiResult<bool>.Ok(user.Groups.RemoveAll(g => Same(g, groupName)) > 0);
        }, true);
    }
}
