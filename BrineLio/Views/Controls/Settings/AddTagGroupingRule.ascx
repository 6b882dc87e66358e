<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.HostGroupingRule>" %>
<form class="popup grouping-rule" data-action="/Configuration/ApplyTagGroupingRule">
    <%= Html.AntiForgeryToken() %>
    <input type="hidden" name="key" value="<%: Model.Key %>" />
    <h3><%: Model.EditRuleTitle %></h3>
    <label>Tag name <input name="txtTagName" value="<%: Model.TextOne %>" data-encode /></label>
    <label>Tag value <input name="txtTagValue" value="<%= Model.TextTwo %>" data-encode /></label>
    <label>Group <select name="ddlSpecificGroup"><% var i = 0; foreach (var g in (System.Collections.Generic.IEnumerable<Proxy.Entity.Web.GroupsListItem>)ViewData["GroupsList"]) { %><option value="<%: g.GroupId %>" <%= i++ == (int)ViewData["GroupsListSelectedIndex"] ? "selected" : "" %>><%: g.GroupNameWithParentPath %></option><% } %></select></label>
    <button type="submit">OK</button> <button type="button" onclick="this.form.remove()">Cancel</button>
</form>
