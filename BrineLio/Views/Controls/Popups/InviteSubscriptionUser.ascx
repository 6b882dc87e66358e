<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<form class="popup invite" data-action="/Subscription/InviteUser"><%= Html.AntiForgeryToken() %>
    <label>Email address <input name="emailAddress" data-encode /></label>
    <label>Account type <select name="accountType"><option value="SubscriptionUser">Subscription User</option><option value="SubscriptionAdmin">Subscription Admin</option></select></label>
    <% if ((bool)ViewData["IsGlobalAdmin"]) { %>
    <label>Subscription <select name="subscriptionName" data-encode><% foreach (string s in (System.Collections.Generic.List<string>)ViewData["SubscriptionList"]) { %><option><%: s %></option><% } %></select></label>
    <% } else { %><input type="hidden" name="subscriptionName" value="<%: ViewData["SubscriptionName"] %>" data-encode /><% } %>
    <button type="submit">Invite</button>
</form>
