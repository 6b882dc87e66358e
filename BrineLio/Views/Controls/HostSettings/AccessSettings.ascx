<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.HostSetting>" %>
<form class="popup" data-action="/Hosts/UpdateHostAccessSettings"><%= Html.AntiForgeryToken() %>
    <input type="hidden" name="hostSettingsMode" value="<%= Model.IsHostSettingsModeAdvanced ? "1" : "0" %>" />
    <fieldset><legend>Access</legend>
        <label><input type="radio" name="rbAccessRestrictions" value="0" <%= Convert.ToInt32(Model.HostAccess.Value) == 0 ? "checked" : "" %> /> Always</label>
        <label><input type="radio" name="rbAccessRestrictions" value="1" <%= Convert.ToInt32(Model.HostAccess.Value) == 1 ? "checked" : "" %> /> Never</label>
        <label><input type="radio" name="rbAccessRestrictions" value="2" <%= Convert.ToInt32(Model.HostAccess.Value) == 2 ? "checked" : "" %> /> By time (time zone settings)</label> <a href="#" data-action="/Hosts/TimeZoneSettingsPopup">Access times...</a>
    </fieldset>
    <fieldset><legend>Permission to connect</legend>
        <label><input type="radio" name="rbConnectPerm" value="0" <%= Convert.ToInt32(Model.HostConnectionPermission.Value) == 0 ? "checked" : "" %> /> No prompts</label>
        <label><input type="radio" name="rbConnectPerm" value="1" <%= Convert.ToInt32(Model.HostConnectionPermission.Value) == 1 ? "checked" : "" %> /> Request before connecting</label>
        <label><input type="radio" name="rbConnectPerm" value="2" <%= Convert.ToInt32(Model.HostConnectionPermission.Value) == 2 ? "checked" : "" %> /> Request upon connection</label>
    </fieldset>
    <label>Grant after (seconds) <input name="ddlGrantTime" value="<%= Model.GrantTime.Value %>" /></label>
    <label>Request time (seconds) <input name="ddlRequestTime" value="<%= Model.RequestTime.Value %>" /></label>
    <label><input type="checkbox" name="cbLockWks" value="true" <%= Model.LockWorkstationOnDefault.Value ? "checked" : "" %> /><input type="hidden" name="cbLockWks" value="false" /> Lock the workstation by default</label>
    <label><input type="checkbox" name="cbSnLockScn" value="true" <%= Model.SensitiveToLockScreen.Value ? "checked" : "" %> /><input type="hidden" name="cbSnLockScn" value="false" /> Sensitive to the lock screen</label>
    <label><input type="checkbox" name="cbIC" value="true" <%= (Convert.ToInt32(Model.HostServicesEnabled.Value) & (int)Proxy.Common.Enums.HostServicesEnabled.INTERACTIVE_CHAT_ENABLED_DEFAULT_VALUE) != 0 ? "checked" : "" %> /><input type="hidden" name="cbIC" value="false" /> Input control</label>
    <label><input type="checkbox" name="cbFT" value="true" <%= (Convert.ToInt32(Model.HostServicesEnabled.Value) & (int)Proxy.Common.Enums.HostServicesEnabled.FILE_TRANSFER_ENABLED_DEFAULT_VALUE) != 0 ? "checked" : "" %> /><input type="hidden" name="cbFT" value="false" /> File transfer</label>
    <label><input type="checkbox" name="cbCT" value="true" <%= (Convert.ToInt32(Model.HostServicesEnabled.Value) & (int)Proxy.Common.Enums.HostServicesEnabled.CLIPBOARD_TRANSFER_ENABLED_DEFAULT_VALUE) != 0 ? "checked" : "" %> /><input type="hidden" name="cbCT" value="false" /> Clipboard transfer</label>
    <label><input type="checkbox" name="cbRM" value="true" <%= (Convert.ToInt32(Model.HostServicesEnabled.Value) & (int)Proxy.Common.Enums.HostServicesEnabled.REMOTE_MEDIA_ENABLED_DEFAULT_VALUE) != 0 ? "checked" : "" %> /><input type="hidden" name="cbRM" value="false" /> Remote management</label>
    <label><input type="checkbox" name="cbRP" value="true" <%= (Convert.ToInt32(Model.HostServicesEnabled.Value) & (int)Proxy.Common.Enums.HostServicesEnabled.RUN_PROGRAM_ENABLED_DEFAULT_VALUE) != 0 ? "checked" : "" %> /><input type="hidden" name="cbRP" value="false" /> Remote printing</label>
    <label><input type="checkbox" name="cbC" value="true" <%= (Convert.ToInt32(Model.HostServicesEnabled.Value) & (int)Proxy.Common.Enums.HostServicesEnabled.CLIPBOARD_ENABLED_DEFAULT_VALUE) != 0 ? "checked" : "" %> /><input type="hidden" name="cbC" value="false" /> Chat</label>
    <label><input type="checkbox" name="cbSP" value="true" <%= (Convert.ToInt32(Model.HostServicesEnabled.Value) & (int)Proxy.Common.Enums.HostServicesEnabled.SHARE_POINT_ENABLED_DEFAULT_VALUE) != 0 ? "checked" : "" %> /><input type="hidden" name="cbSP" value="false" /> Share point</label>
    <label><input type="checkbox" name="cbTM" value="true" <%= (Convert.ToInt32(Model.HostServicesEnabled.Value) & (int)Proxy.Common.Enums.HostServicesEnabled.THRALL_MODE_ENABLED_DEFAULT_VALUE) != 0 ? "checked" : "" %> /><input type="hidden" name="cbTM" value="false" /> Thrall mode</label>
    <button type="submit">OK</button> <button type="button" onclick="this.form.remove()">Cancel</button>
</form>
