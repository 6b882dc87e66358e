<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<h2>Hosts</h2>
<form class="filter" data-grid="dashHosts">
    <select name="groupId"><% foreach (var g in (System.Collections.Generic.IEnumerable<Proxy.Entity.Web.GroupsListItem>)ViewData["GroupsData"]) { %><option value="<%: g.GroupId %>" <%= g.GroupId == (Guid)ViewData["SelectedGroupId"] ? "selected" : "" %>><%: g.GroupName %></option><% } %></select>
    <%= Html.DropDownList("sortExpression", (SelectList)ViewData["GroupsSort"]) %>
</form>
<table class="grid" id="dashHosts" data-read="/Home/SelectHosts" data-columns="StationName,LoggedInUser,IpAddress,LastConnect"></table>
