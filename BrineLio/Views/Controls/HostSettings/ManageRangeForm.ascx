<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.NetworkItem>" %>
<form class="network-range-form" data-action="/Hosts/UpdateNetworkItem"><%= Html.AntiForgeryToken() %>
    <input type="hidden" name="index" value="<%= Model.Index %>" /><input type="hidden" name="target" value="<%= (int)Model.NetworkTarget %>" /><input type="hidden" name="networkValue" value="" data-encode />
    <label>Type <select name="netType"><% foreach (Proxy.Common.Enums.NetworkItemType t in new[] { Proxy.Common.Enums.NetworkItemType.StandardAddress, Proxy.Common.Enums.NetworkItemType.IPV4Mask, Proxy.Common.Enums.NetworkItemType.IPV4Count, Proxy.Common.Enums.NetworkItemType.IPV6, Proxy.Common.Enums.NetworkItemType.IPV6Count }) { %><option value="<%= (int)t %>" <%= t == Model.NetworkItemType ? "selected" : "" %>><%: t %></option><% } %></select></label>
    <label>Address <input name="txtIpAddress" value="<%: Model.IpAddress %>" data-encode /></label>
    <label>IPv4 mask <input name="txtIpv4Mask" value="<%: Model.IPVMask %>" data-encode /></label>
    <label>IPv4 count <input name="ipv4CountVal" value="<%: Model.Count %>" /></label>
    <label>IPv6 prefix length <input name="ipv6MaskVal" value="<%: Model.IPV6Mask %>" /></label>
    <button type="submit">OK</button>
</form>
