<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.HostSetting>" %>
<form class="popup" data-action="/Hosts/UpdateHostSecuritySettings"><%= Html.AntiForgeryToken() %>
    <input type="hidden" name="hostSettingsMode" value="<%= Model.IsHostSettingsModeAdvanced ? "1" : "0" %>" />
    <fieldset><legend>Security</legend>
        <label><input type="radio" name="rbWindowSecurity" value="1" <%= Convert.ToInt32(Model.UseWindowsSecurity.Value ? 1 : 0) == 1 ? "checked" : "" %> /> Windows security</label>
        <label><input type="radio" name="rbWindowSecurity" value="0" <%= Convert.ToInt32(Model.UseWindowsSecurity.Value ? 1 : 0) == 0 ? "checked" : "" %> /> Simple password</label>
    </fieldset>
    <label>Simple password <input type="password" name="txtSimplePwd" data-encode /></label>
    <label>Confirm <input type="password" name="txtConfirmSimplePwd" data-encode /></label>
    <input type="hidden" name="simplePwdOk" value="1" />
    <fieldset><legend>Settings password</legend>
        <label><input type="radio" name="rbHostSettingPassword" value="0" <%= Convert.ToInt32(Model.RequireAdminPasword.Value) == 0 ? "checked" : "" %> /> Same as the connection password</label>
        <label><input type="radio" name="rbHostSettingPassword" value="1" <%= Convert.ToInt32(Model.RequireAdminPasword.Value) == 1 ? "checked" : "" %> /> A separate password</label>
        <label><input type="radio" name="rbHostSettingPassword" value="2" <%= Convert.ToInt32(Model.RequireAdminPasword.Value) == 2 ? "checked" : "" %> /> None</label>
    </fieldset>
    <label>Settings password <input type="password" name="txtSettingsPwd" data-encode /></label>
    <label>Confirm <input type="password" name="txtConfirmSettingsPwd" data-encode /></label>
    <input type="hidden" name="settingPwdOk" value="1" />
    <label><input type="checkbox" name="cbPeerToPeerAdmin" value="true" <%= Model.AllowRemoteAdmin.Value ? "checked" : "" %> /><input type="hidden" name="cbPeerToPeerAdmin" value="false" /> Allow peer-to-peer administration</label>
    <button type="submit">OK</button> <button type="button" onclick="this.form.remove()">Cancel</button>
</form>
