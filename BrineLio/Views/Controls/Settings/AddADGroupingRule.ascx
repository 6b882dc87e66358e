<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.HostGroupingRule>" %>
<form class="popup grouping-rule" data-action="/Configuration/ApplyADGroupingRule">
    <%= Html.AntiForgeryToken() %>
    <input type="hidden" name="key" value="<%: Model.Key %>" /><label>Rule <select name="ruletype"><option value="hostgroupruleContainers">Directory containers</option><option value="hostgroupruleSecurityGroups" <%= Model.RuleType == Proxy.Common.Enums.HostGroupingRuleType.AD_Root ? "selected" : "" %>>Security groups</option></select></label>
    <h3><%: Model.EditRuleTitle %></h3>
    <label>Directory container <select name="ddlSearchDomains"><% var n = 0; foreach (var d in Model.SearchDomains) { %><option <%= n++ == (int)ViewData["DomainsListSelectedIndex"] ? "selected" : "" %>><%: d.DomainSearchName %></option><% } %></select></label>
    <label><input type="checkbox" name="cbKeepHierarchy" value="on" <%= Model.ExtraInfo ? "checked" : "" %> /> Keep the directory hierarchy</label>
    <label>Group <select name="ddlSpecificGroup"><% var i = 0; foreach (var g in (System.Collections.Generic.IEnumerable<Proxy.Entity.Web.GroupsListItem>)ViewData["GroupsList"]) { %><option value="<%: g.GroupId %>" <%= i++ == (int)ViewData["GroupsListSelectedIndex"] ? "selected" : "" %>><%: g.GroupNameWithParentPath %></option><% } %></select></label>
    <button type="submit">OK</button> <button type="button" onclick="this.form.remove()">Cancel</button>
</form>
