<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.ProxySetting>" %>
<form class="popup settings" data-action="/Configuration/UpdateHostGroupingRules">
    <%= Html.AntiForgeryToken() %>
    <% if (Model.HostGroupingRules == null) { %><p>No host grouping rules.</p><% } else { %>
    <% foreach (Proxy.Common.Enums.HostGroupingPolicy policy in new[] { Proxy.Common.Enums.HostGroupingPolicy.Managment, Proxy.Common.Enums.HostGroupingPolicy.AdditiveOnly, Proxy.Common.Enums.HostGroupingPolicy.ManageIfMatched, Proxy.Common.Enums.HostGroupingPolicy.RuleGroupsOnly }) { %>
    <label><input type="radio" name="rbGroupingOption" value="<%= (int)policy %>" <%= Model.HostGroupingRules.GlobalHostGroupingPolicy == policy ? "checked" : "" %> /> <%: new Proxy.Entity.Web.HostGroupingRuleItem { GlobalHostGroupingPolicy = policy, BrowserLocale = Model.HostGroupingRules.BrowserLocale }.GroupPolicyDisplay %></label>
    <% } %>
    <table class="grid"><tr><th>Rule</th><th>Group</th><th></th></tr>
    <% foreach (var rule in Model.HostGroupingRules.Value) { if (rule.DataState == Proxy.Common.Enums.DataState.Deleted) continue; %>
        <tr><td><%= rule.RuleDisplay %></td><td><%: rule.GroupNameDisplay %></td>
            <td><a href="#" data-action="/Configuration/HostGroupingRulePopup" data-target="<%= (int)rule.RuleType %>" data-key="<%: rule.Key %>">Edit...</a>
                <a href="#" data-action="/Configuration/RemoveHostGroupingRule" data-key="<%: rule.Key %>">Remove</a></td></tr>
    <% } %></table>
    <% } %>
    <a href="#" data-action="/Configuration/HostGroupingRulePopup" data-target="0" class="<%= (string)ViewData["ADGroupButtonDisabled"] == "" ? "" : "disabled" %>">Add directory rule...</a>
    <a href="#" data-action="/Configuration/HostGroupingRulePopup" data-target="1" class="<%= (string)ViewData["DisabledButton"] == "" ? "" : "disabled" %>">Add address rule...</a>
    <a href="#" data-action="/Configuration/HostGroupingRulePopup" data-target="2" class="<%= (string)ViewData["DisabledButton"] == "" ? "" : "disabled" %>">Add tag rule...</a>
    <button type="submit">OK</button> <button type="button" data-action="/Configuration/CancelUpdateSettings">Cancel</button>
</form>
