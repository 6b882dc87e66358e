<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.AddressRestriction>" %>
<form class="restrictions-form" data-action="/Hosts/UpdateAddressRestriction"><%= Html.AntiForgeryToken() %>
    <input type="hidden" name="target" value="<%= (int)Model.NetworkTarget %>" />
    <label>Access <select name="netRstType"><% foreach (Proxy.Common.Enums.AccessMode m in new[] { Proxy.Common.Enums.AccessMode.Granted, Proxy.Common.Enums.AccessMode.Denied }) { %><option value="<%= (int)m %>" <%= m == Model.AccessMode ? "selected" : "" %>><%: m %></option><% } %></select></label>
    <table class="grid"><tr><th>Restriction</th><th>Address</th></tr>
    <% if (Model.RestrictionEntries != null) foreach (var e in Model.RestrictionEntries) { %><tr><td><%: e.RestrictionDisplay %></td><td><%: e.RestrictionAddress %></td></tr><% } %>
    </table>
    <button type="submit">OK</button>
</form>
