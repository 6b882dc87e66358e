/*
 * Describes a hosted web site's path, application pool and authentication flags. From those flags
 * it derives a display string, a WCAuthentication value and a one-row stats grid. All three
 * derived members apply the same precedence to the flags, so the text and the enum agree.
 */
using Proxy.Common.Enums;
using System;

namespace Proxy.Entity.Web
{
    public class SiteInformation
    {
        public string SiteName { get; set; }
        public long SiteId { get; set; }
        public string ApplicationPath { get; set; }
        public string PhysicalPath { get; set; }
        public string ApplicationPoolName { get; set; }
        public bool AnnonymousAuthentication { get; set; }
        public bool FormsAuthentication { get; set; }
        public bool BascicAuthentication { get; set; }
        public bool WindowsAuthentication { get; set; }
        /// <summary>
        /// Precedence is Forms, then Windows, then Basic, so with Forms and Windows both set the
        /// result is Forms. The anonymous flag is never consulted, and when it is the only flag set
        /// the result is "Unknown".
        /// </summary>
        public string CurrentAuthentication
        {
            get
            {
                if (FormsAuthentication) return "Forms Authentication";
                if (WindowsAuthentication) return "Windows Authentication";
                if (BascicAuthentication)  return "Basic Authentication";
                return "Unknown";
            }
        }

        public WCAuthentication SiteAuthentication
        {
            get
            {
                if (FormsAuthentication)  return WCAuthentication.Forms;
                if (WindowsAuthentication) return WCAuthentication.Windows;
                if (BascicAuthentication)  return WCAuthentication.Basic;
                return WCAuthentication.None;
            }
        }

        public Entity.Web.GatewayStats SiteData
        {
            get
            {
                return SiteDataGrid();
            }
        }

        /// <summary>
        /// Builds a new GatewayStats on each read, with an empty hidden header and a single
        /// Authentication row whose second value is empty and whose sort order is 4.
        /// </summary>
        private Entity.Web.GatewayStats SiteDataGrid()
        {
            Entity.Web.GatewayStats siteData = new Entity.Web.GatewayStats();
            Entity.Web.GatewayStatsItemCollection itemCollection = new Entity.Web.GatewayStatsItemCollection();

            siteData.Header = "";
            siteData.DisplayHeader = false ;

            itemCollection.Add(
                new GatewayStatsItem
                {
                    SettingDescription = "Authentication",
                    SettingValue = CurrentAuthentication,
                    SettingValue2 = String.Empty,
                    SettingSortOrder = 4
                }
            );

            siteData.Items = itemCollection;

            return siteData;
        }
    }
}
