<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.HostGroupingRule>" %>
<form class="popup grouping-rule" data-action="/Configuration/ApplyIPGroupingRule">
    <%= Html.AntiForgeryToken() %>
    <input type="hidden" name="key" value="<%: Model.Key %>" />
    <h3><%: Model.EditRuleTitle %></h3>
    <label>IPv4 address <input name="txtIpAddress" value="<%: Model.TextOne %>" data-encode /></label>
    <label>Address count <input type="number" name="ipv4CountVal" min="1" max="16777215" value="<%: Model.TextTwo %>" /></label>
    <label>Group <select name="ddlSpecificGroup"><% var i = 0; foreach (var g in (System.Collections.Generic.IEnumerable<Proxy.Entity.Web.GroupsListItem>)ViewData["GroupsList"]) { %><option value="<%: g.GroupId %>" <%= i++ == (int)ViewData["GroupsListSelectedIndex"] ? "selected" : "" %>><%: g.GroupNameWithParentPath %></option><% } %></select></label>
    <button type="submit">OK</button> <button type="button" onclick="this.form.remove()">Cancel</button>
</form>
