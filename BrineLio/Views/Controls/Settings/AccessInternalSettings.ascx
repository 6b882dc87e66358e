<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.ProxySetting>" %>
<form class="popup settings" data-action="/Configuration/UpdateAccessInternalSettings">
    <%= Html.AntiForgeryToken() %>
    <label>Internal gateway address <input name="txtGatewaySpecifier" value="<%: Model.GatewaySpecifierInternal.Value %>" data-encode /></label>
    <label>Internal protocol <input name="txtGatewayProtocol" value="<%: Model.GatewayProtocolInternal.Value %>" data-encode /></label>
    <button type="submit">OK</button> <button type="button" data-action="/Configuration/CancelUpdateSettings">Cancel</button>
</form>
