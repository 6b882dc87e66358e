<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.ProxySetting>" %>
<form class="popup settings" data-action="/Configuration/UpdateAccessExternalSettings">
    <%= Html.AntiForgeryToken() %>
    <label>External gateway address <input name="txtGatewaySpecifier" value="<%: Model.GatewaySpecifierExternal.Value %>" data-encode /></label>
    <label>External protocol <input name="txtGatewayProtocol" value="<%: Model.GatewayProtocolExternal.Value %>" data-encode /></label>
    <button type="submit">OK</button> <button type="button" data-action="/Configuration/CancelUpdateSettings">Cancel</button>
</form>
