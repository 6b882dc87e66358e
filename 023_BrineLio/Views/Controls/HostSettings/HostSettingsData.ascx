<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.HostSetting>" %>
<h3><%: Model.Title %></h3>
<table class="grid">
<% foreach (var group in Model.DisplaySettings) { foreach (var item in group.Value) { %>
    <tr><td><%: item.GroupName %></td><td><%: item.Description %></td><td><%= item.Value %></td>
        <td><% if (item.EditPermission == true) { %><a href="#" data-group="<%= group.Key %>"><%: item.Text %></a><% } %></td></tr>
<% } } %>
</table>
