<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.ProxySetting>" %>
<form class="popup settings" method="post" action="/Configuration/UpdateAdditionalGateways">
    <%= Html.AntiForgeryToken() %>
    <table data-read="/Configuration/SelectAdditionalGateways" data-args="" data-columns="GatewayDisplayName,GatewayStationSpecifier,GatewayProtocolDisplay"></table>
    <label>Additional gateways <input name="AdditionalGateways" value="<%: Model.HodAdditionalGateways.Value %>" /></label>
    <button type="submit">OK</button> <button type="submit" formaction="/Configuration/RevertAdditionalGateways">Cancel</button>
</form>
