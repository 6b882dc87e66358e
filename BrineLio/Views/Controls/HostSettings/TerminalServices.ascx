<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.HostSetting>" %>
<form class="popup" data-action="/Hosts/UpdateTerminalServiceSettings"><%= Html.AntiForgeryToken() %>
    <input type="hidden" name="hostSettingsMode" value="<%= Model.IsHostSettingsModeAdvanced ? "1" : "0" %>" />
    <label><input type="checkbox" name="cbCitrixDesktopOnly" value="true" <%= Model.CitrixDesktopOnly.Value ? "checked" : "" %> /><input type="hidden" name="cbCitrixDesktopOnly" value="false" /> Citrix desktops only</label>
    <button type="submit">OK</button> <button type="button" onclick="this.form.remove()">Cancel</button>
</form>
