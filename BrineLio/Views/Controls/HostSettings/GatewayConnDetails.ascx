<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.GatewayConfig>" %>
<form class="popup gateway-connection" data-action="/Hosts/UpdateCertificateAction"><%= Html.AntiForgeryToken() %>
    <input type="hidden" name="key" value="<%: Model.GatewayKey %>" />
    <p>Gateway <%: Model.GatewayDisplayName %><%: Model.GatewayNetworkAddressDisplay %> <%: Model.GatewayLastStatusDisplay %></p>
    <% if (Model.ProxyCertError != null) { %>
    <p>Certificate error 0x<%= Model.ProxyCertError.CertErrorCode.ToString("X8") %></p>
    <label><input type="radio" name="rbCertErrorAction" value="0" <%= Model.ProxyCertError.CertAction == 0 ? "checked" : "" %> /> Refuse the certificate</label>
    <label><input type="radio" name="rbCertErrorAction" value="1" <%= Model.ProxyCertError.CertAction == 1 ? "checked" : "" %> /> Accept the certificate</label>
    <button type="submit">OK</button>
    <% } %>
    <button type="button" onclick="this.form.remove()">Close</button>
</form>
