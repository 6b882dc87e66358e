<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.ProxySetting>" %>
<form class="popup settings" data-action="/Configuration/UpdateAdditionalGateways">
    <%= Html.AntiForgeryToken() %>
    <table data-read="/Configuration/SelectAdditionalGateways" data-args="" data-columns="GatewayDisplayName,GatewayStationSpecifier,GatewayProtocolDisplay"
        data-row-actions="Edit...|/Configuration/EditAdditionalGateway|key=GatewayKey;Up|/Configuration/MoveAdditionalGateway|key=GatewayKey|direction=up;Down|/Configuration/MoveAdditionalGateway|key=GatewayKey|direction=down;Remove|/Configuration/RemoveAdditionalGateway|key=GatewayKey"></table>
    <a href="#" data-action="/Configuration/EditAdditionalGateway" data-key="-1">Add gateway...</a>
    <button type="submit">OK</button> <button type="button" data-action="/Configuration/RevertAdditionalGateways">Cancel</button>
</form>
