<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.HostedSubscription>" %>
<div class="popup">
    <h3><%: Model.SubscriptionName %></h3>
    <% foreach (string key in (Model.Licenses ?? "").Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries)) { %>
    <form data-action="/Subscription/RemoveSubscriptionLicense"><%= Html.AntiForgeryToken() %>
        <input type="hidden" name="subscriptionName" value="<%: Model.SubscriptionName %>" /><input type="hidden" name="txtLicenseKey" value="<%: key %>" data-encode />
        <%: key %> <% if (Model.EditPermission) { %><button type="submit">Remove</button><% } %></form>
    <% } %>
</div>
