using System.Net;
using System.Text;
using Proxy.Common.Enums;

namespace Proxy.Entity.Gateway
{
    public partial class SettingItem : BrineLioBase
    {
        public int SettingType { get; set; }

        public string Description { get; set; }

        public string Value { get; set; }

        public int GroupId { get; set; }

        public string GroupName { get; set; }

        public string GroupPrefix { get; set; }

        /// <summary>
        /// Computed on every read from the current property values, so the properties must be set
        /// before this is read.
        /// </summary>
        public string ValueExt
        {
            get
            {
                string groupPrefix = WebUtility.HtmlEncode(GroupPrefix);
                string groupName = WebUtility.HtmlEncode(GroupName);
                // The order matters: escaping for JavaScript first leaves only letters, digits and
                // a few safe characters plus backslash sequences. HTML-encoding then changes
                // nothing further, so the name reaches the script string as written.
                string groupNameJs = WebUtility.HtmlEncode(JsStringEncode(GroupName));
                string text = WebUtility.HtmlEncode(Text);

                // Session rows put the prefix in a hidden span instead of an anchor, and they
                // never get a Top link.
                if (SettingType == (int)SettingGroup.Session)
                {
                    // No permission value means a display-only row: the group name with no button.
                    if (EditPermission == null)
                    {
                        return "<span class=\"nodisplay\">" + groupPrefix + "</span>" + groupName;
                    }
                    else if (GroupId == 0 && (bool)EditPermission)
                    {
                        // Group id 0 marks the row that aborts a session, so its active button
                        // calls DisconnectConnection instead of LoadSettings.
                        return "<span class=\"nodisplay\">" + groupPrefix + "</span>" + groupName + "<div style=\"padding-top:3px;\" class=\"right\"><a class=\"t-grid-action t-button btnS\" href=\"javascript:DisconnectConnection(this)\" onclick=\"this.blur();javascript:DisconnectConnection(this)\" title=\"Abort Session\">" + text + "</a></div>";
                    }
                    else if (GroupId == 0 && !(bool)EditPermission)
                    {
                        return "<span class=\"nodisplay\">" + groupPrefix + "</span>" + groupName + "<div style=\"padding-top:3px;\" class=\"right\"><a disabled class=\"t-grid-action t-button disabled btnS\" title=\"Abort Session\">" + text + "</a></div>";
                    }
                    else if ((bool)EditPermission)
                    {
                        return "<span class=\"nodisplay\">" + groupPrefix + "</span>" + groupName + "<div style=\"padding-top:3px;\" class=\"right\"><a class=\"t-grid-action t-button btnS\" href=\"javascript:LoadSettings(" + GroupId + ", '" + groupNameJs + "', " + SettingType + ", this)\" onclick=\"this.blur();javascript:LoadSettings(" + GroupId + ", '" + groupNameJs + "', " + SettingType + ", this)\" title=\"" + text + "\">" + text + "</a></div>";
                    }
                    // Reached when EditPermission is false and GroupId is non-zero: the button is
                    // shown disabled with no href.
                    return "<span class=\"nodisplay\">" + groupPrefix + "</span>" + groupName + "<div style=\"padding-top:3px;\" class=\"right\"><a disabled class=\"t-grid-action t-button disabled btnS\" title=\"" + text + "\">" + text + "</a></div>";
                }
                else
                {
                    if (EditPermission == null)
                    {
                        // The anchor name is the HTML-encoded group name, so the Top link and
                        // other links can target the row by that name.
                        return "<a name=\"" + groupName + "\"></a>" + groupName + "<div style=\"padding-top:3px;\" class=\"right\"><a onclick=\"this.blur();\"href=\"#\" class=\"t-grid-action t-button btnS\" title=\"Top\">Top</a></div>";
                    }
                    else if ((bool)EditPermission)
                    {
                        return "<a name=\"" + groupName + "\"></a>" + groupName + "<div style=\"padding-top:3px;\" class=\"right\"><a onclick=\"this.blur();\" href=\"#\" class=\"t-grid-action t-button btnS\" title=\"Top\">Top</a>&nbsp;<a class=\"t-grid-action t-button btnS\" href=\"javascript:LoadSettings(" + GroupId + ", '" + groupNameJs + "', " + SettingType + ", this)\" onclick=\"this.blur();javascript:LoadSettings(" + GroupId + ", '" + groupNameJs + "', " + SettingType + ", this)\" title=\"" + text + "\">" + text + "</a></div>";
                    }
                    // EditPermission is false here: the Top link stays active and only the
                    // settings button is disabled.
                    return "<a name=\"" + groupName + "\"></a>" + groupName + "<div style=\"padding-top:3px;\" class=\"right\"><a onclick=\"this.blur();\" href=\"#\" class=\"t-grid-action t-button btnS\" title=\"Top\">Top</a>&nbsp;<a disabled class=\"t-grid-action t-button disabled btnS\" title=\"" + text + "\">" + text + "</a></div>";
                }
            }
        }

        private static string JsStringEncode(string value)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // The initial capacity is the input length; escaped characters take six output
            // characters each, and the builder grows as needed.
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (char.IsLetterOrDigit(c) || c == ' ' || c == '_' || c == '-' || c == '.')
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Hides the base Text member. Code that reads Text through a BrineLioBase reference gets
        /// the base value, not this one.
        /// </summary>
        public new string Text { get; set; }

        /// <summary>
        /// A three-state flag: null hides the button, true enables it and false disables it.
        /// </summary>
        public bool? EditPermission { get; set; }
    }

    public class SettingItemCollection : ProxyCollectionBase<SettingItem>
    {
    }
}
