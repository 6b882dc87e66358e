<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.HostSetting>" %>
<%@ Import Namespace="Proxy.Common.Enums" %>
<% var popups = new System.Collections.Generic.Dictionary<HostSettingGroup, string> {
       { HostSettingGroup.Details, "/Hosts/DisconnectAllMasterConnections" }, { HostSettingGroup.Settings, "/Hosts/GeneralSettingsPopup" },
       { HostSettingGroup.Security, "/Hosts/SecuritySettingsPopup" }, { HostSettingGroup.Options, "/Hosts/OptionsSettingsPopup" },
       { HostSettingGroup.Access, "/Hosts/AccessSettingsPopup" }, { HostSettingGroup.Effects, "/Hosts/EffectsSettingsPopup" },
       { HostSettingGroup.Network, "/Hosts/ProtocolSettingsPopup" }, { HostSettingGroup.Gateways, "/Hosts/GatewaySettingsPopup" },
       { HostSettingGroup.TSServices, "/Hosts/HostTSSettingsPopup" }, { HostSettingGroup.Diagnostics, "/Hosts/HostSysInfoPopup" } }; %>
<h3><%: Model.Title %></h3>
<table class="grid">
<% foreach (var group in Model.DisplaySettings) { foreach (var item in group.Value) { %>
    <tr><td><%: item.GroupName %></td><td><%= item.Description %></td><td><%= item.Value %></td>
        <td><% if (item.EditPermission == true && popups.ContainsKey(group.Key)) { %><a href="#" data-action="<%= popups[group.Key] %>"><%: item.Text %></a><% } %></td></tr>
<% } } %>
</table>
<% if (Model.HostPermission.HostReadAnyPermissions) { %><a href="#" data-action="/Hosts/RemoteHostSecurity">Host permissions...</a><% } %>
<% if (Model.HostPermission.TSUsersReadPermissions) { %><a href="#" data-action="/Hosts/TSUsers">Terminal services users...</a><% } %>
<% if (Model.HostPermission.HostsettingsRead) { %><a href="#" data-action="/Hosts/HostSysInfoPopup">System information...</a><% } %>
