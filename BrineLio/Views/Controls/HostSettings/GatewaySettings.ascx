<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.HostSetting>" %>
<form class="popup gateways <%: ViewData["IsTSTemplateMode"] %>" data-action="/Hosts/UpdateGatewaySettings"><%= Html.AntiForgeryToken() %>
    <input type="hidden" name="hostSettingsMode" value="<%= Model.IsHostSettingsModeAdvanced ? "1" : "0" %>" />
    <p>Host ID <%: ViewData["WorkstationID"] %></p>
    <table class="grid" data-read="/Hosts/SelectGatewayConfigs" data-columns="GatewayStationSpecifier,GatewayProtocol,GatewayLastStatusStr"
        data-row-actions="Details...|/Hosts/GatewayConnectionDetailsPopUp|key=GatewayKey;Edit...|/Hosts/GatewayConnectionPropertiesPopUp|key=GatewayKey"></table>
    <a href="#" class="<%: ViewData["GatewayConfigsEditable"] %>" data-action="/Hosts/GatewayConnectionPropertiesPopUp" data-key="0">Add...</a>
    <button type="submit">OK</button> <button type="button" onclick="this.form.remove()">Close</button>
</form>
