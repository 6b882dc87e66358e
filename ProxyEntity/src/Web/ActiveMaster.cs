/*
 * Describes one active connection to a host as a grid row, keeping raw fields beside display
 * properties that are computed on every read. StationNameExt builds the cell HTML.
 * MasterNameDisplay shortens the master name or falls back to IpAddress. MasterIcon and
 * MasterTitle pick icon classes and a title from ApplicationName. StartTime is stored here as
 * ready-made text rather than as a DateTime.
 */
using Proxy.Common.Enums;
using Proxy.Entity.Web;
using System;
using System.Linq;

namespace Proxy.Entity.Web
{
    public class ActiveMaster : BrineLioBase
    {
        public string HostKey { get; set; }
        public string HostName { get; set; }
        public string HostIpAddress { get; set; }
        public string HostProtocol { get; set; }
        public string StationName { get; set; }
        /// <summary>
        /// Builds HTML for the grid cell that includes a Disconnect action link. HostKey must not
        /// be null, and it is lowercased before it goes into the script call. StationName is
        /// HTML-encoded before it is inserted.
        /// </summary>
        public string StationNameExt { get { return System.Net.WebUtility.HtmlEncode(StationName) + " <a href=\"javascript:LoadHostServices('" + HostKey.ToLower() + "', null)\" onclick=\"this.blur();javascript:LoadHostServices('" + HostKey.ToLower() + "', this)\" class=\"t-grid-action t-button\">Disconnect</a>"; } }
        public string HostMachineName { get; set; }
        public string MasterKey { get; set; }
        public string EncryptionDescription { get; set; }
        public string MasterUser { get; set; }
        public string MasterName { get; set; }
        /// <summary>
        /// Returns the master name up to its first dot, or IpAddress when the name is empty. For
        /// example, "pc7.corp.local" gives "pc7", "pc7" stays "pc7", and "" gives whatever
        /// IpAddress holds. MasterName must not be null, since Equals is called on it.
        /// </summary>
        public string MasterNameDisplay
        {
            get
            {
                if (!this.MasterName.Equals(string.Empty))
                {
                    if (!this.MasterName.Contains("."))
                    {
                        return this.MasterName;
                    }
                    else
                    {
                        return this.MasterName.Substring(0, this.MasterName.IndexOf(".", 0));
                    }
                }
                else
                {
                    return this.IpAddress;
                }
            }
        }
        public string AuthenticatedUser { get; set; }
        public string Protocol { get; set; }
        public bool IsEncrypted { get; set; }
        public string ICImage { get; set; }
        public string RCImage { get; set; }
        public string CBImage { get; set; }
        public string FTImage { get; set; }
        public string RPImage { get; set; }
        public string RDImage { get; set; }
        public string CHImage { get; set; }
        public string StartTime { get; set; }
        public string IpAddress { get; set; }
        public int TotalCount { get; set; }
        public ProxyUserCategory ProxyUserCategory { get; set; }
        public string UserCategoryDisplay { get { return GetUserCategoryDisplay(this.ProxyUserCategory); } }
        public bool IC { get; set; }
        public string Id { get; set; }
        public string ApplicationName { get; set; }
        /// <summary>
        /// MasterIcon and MasterTitle use the same test: an ApplicationName ending in "Master"
        /// gives the master icon classes and the title "Master", and any other name gives the
        /// remote-desktop ones. ApplicationName must not be null.
        /// </summary>
        public string MasterIcon { get { if (!this.ApplicationName.EndsWith("Master")) { return "application-connection  pcw"; } else { return "application-master-connection  mc"; } } }
        public string MasterTitle { get { if (!this.ApplicationName.EndsWith("Master")) { return "Remote Desktop"; } else { return "Master"; } } }
    }
}
