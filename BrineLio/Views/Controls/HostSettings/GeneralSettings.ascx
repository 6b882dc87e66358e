<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.HostSetting>" %>
<form class="popup" data-action="/Hosts/UpdateGeneralSettings"><%= Html.AntiForgeryToken() %>
    <input type="hidden" name="hostSettingsMode" value="<%= Model.IsHostSettingsModeAdvanced ? "1" : "0" %>" />
    <label>Station name <input name="txtHostName" value="<%: Model.StationName.Value %>" data-encode /></label>
    <% if (ViewData["IdleAppearence"] != null) { %>
    <label>Not connected <%= Html.DropDownList("idleComboBox", (SelectList)ViewData["IdleAppearence"]) %></label>
    <label>Connected <%= Html.DropDownList("connComboBox", (SelectList)ViewData["ConnectedAppearence"]) %></label>
    <% } %>
    <label><input type="checkbox" name="cbBeepOnConnect" <%= Model.BeepOnConnect.Value ? "checked" : "" %> /> Beep on connect</label>
    <label>Beep every (seconds, 0 never) <input name="txtBeepInterval" value="<%= Model.BeepEvery.Value ? Model.BeepInterval.Value : 0 %>" /></label>
    <label><input type="checkbox" name="cbNotification" <%= Model.HostNotifications.ConnectDisconnect ? "checked" : "" %> /> Notify connections</label>
    <label><input type="checkbox" name="cbFTNotifications" <%= Model.HostNotifications.FileTransferOperations ? "checked" : "" %> /> Notify file transfers</label>
    <label><input type="checkbox" name="cbActiveUsers" <%= Model.HostNotifications.ShowActiveUsersAtConnect ? "checked" : "" %> /> Show active users</label>
    <label><input type="checkbox" name="cbShowBugPanel" <%= Model.ShowBugPanel.Value ? "checked" : "" %> /> Show bug panel</label>
    <label><input type="checkbox" name="cbWatermarkMonitors" <%= Model.WatermarkMonitors.Value ? "checked" : "" %> /> Watermark monitors</label>
    <label><input type="checkbox" name="cbWatermarkConnections" <%= Model.WatermarkConnections.Value ? "checked" : "" %> /> Watermark connections</label>
    <button type="submit">OK</button> <button type="button" onclick="this.parentNode.remove()">Cancel</button>
</form>
