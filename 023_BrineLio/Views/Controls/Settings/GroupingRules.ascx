<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.ProxySetting>" %>
<form class="popup settings" method="post" action="/Configuration/UpdateHostGroupingRules">
    <%= Html.AntiForgeryToken() %>
    <% if (Model.HostGroupingRules == null) { %><p>No host grouping rules.</p><% } else { %>
    <% foreach (Proxy.Common.Enums.HostGroupingPolicy policy in new[] { Proxy.Common.Enums.HostGroupingPolicy.Managment, Proxy.Common.Enums.HostGroupingPolicy.AdditiveOnly, Proxy.Common.Enums.HostGroupingPolicy.ManageIfMatched, Proxy.Common.Enums.HostGroupingPolicy.RuleGroupsOnly }) { %>
    <label><input type="radio" name="rbGroupingOption" value="<%= (int)policy %>" <%= Model.HostGroupingRules.GlobalHostGroupingPolicy == policy ? "checked" : "" %> /> <%: policy %></label>
    <% } %>
    <table class="grid"><tr><th>Rule</th><th>Group</th></tr>
    <% foreach (var rule in Model.HostGroupingRules.Value) { if (rule.DataState == Proxy.Common.Enums.DataState.Deleted) continue; %>
        <tr><td><%: rule.RuleDisplay %></td><td><%: rule.GroupNameDisplay %></td></tr>
    <% } %></table>
    <% } %>
    <a href="#" data-action="/Configuration/HostGroupingRulePopup">Add rule...</a>
    <button type="submit">OK</button> <button type="submit" formaction="/Configuration/CancelUpdateSettings">Cancel</button>
</form>
