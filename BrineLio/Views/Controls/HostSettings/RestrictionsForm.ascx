<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.AddressRestriction>" %>
<form class="restrictions-form" data-action="/Hosts/UpdateAddressRestriction"><%= Html.AntiForgeryToken() %>
    <input type="hidden" name="target" value="<%= (int)Model.NetworkTarget %>" />
    <label>Access <select name="netRstType"><% foreach (Proxy.Common.Enums.AccessMode m in new[] { Proxy.Common.Enums.AccessMode.Granted, Proxy.Common.Enums.AccessMode.Denied }) { %><option value="<%= (int)m %>" <%= m == Model.AccessMode ? "selected" : "" %>><%: m %></option><% } %></select></label>
    <table class="grid"><tr><th>Restriction</th><th>Address</th><th></th></tr>
    <% if (Model.RestrictionEntries != null) foreach (var e in Model.RestrictionEntries) { %><tr><td><%: e.RestrictionDisplay %></td><td><%: e.RestrictionAddress %></td>
        <td><% foreach (var op in new[] { Tuple.Create("Edit...", "/Hosts/SelectNetworkPopUp", "update"), Tuple.Create("Remove", "/Hosts/ModifyNetworkRange", "delete") }) { %>
            <a href="#" data-action="<%= op.Item2 %>" data-op="<%= op.Item3 %>" data-index="<%= e.Index %>" data-network-value="<%: e.RestrictionAddress %>" data-target="<%= (int)Model.NetworkTarget %>"><%: op.Item1 %></a><% } %></td></tr><% } %>
    </table>
    <a href="#" data-action="/Hosts/SelectNetworkPopUp" data-op="insert" data-index="0" data-network-value="" data-target="<%= (int)Model.NetworkTarget %>">Add...</a>
    <button type="submit">OK</button>
</form>
