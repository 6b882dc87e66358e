<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.HostSetting>" %>
<div class="popup gateways <%: ViewData["IsTSTemplateMode"] %>" data-grid="/Hosts/SelectGatewayConfigs">
    <p>Host ID <%: ViewData["WorkstationID"] %></p>
    <table class="grid"><thead><tr><th>Gateway</th><th>Protocol</th><th>Status</th></tr></thead><tbody></tbody></table>
    <a href="#" class="<%: ViewData["GatewayConfigsEditable"] %>" data-action="/Hosts/GatewayConnectionPropertiesPopUp" data-key="0">Add...</a>
    <button type="button" onclick="this.parentNode.remove()">Close</button>
</div>
