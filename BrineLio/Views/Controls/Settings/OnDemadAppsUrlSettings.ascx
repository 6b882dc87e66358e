<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.ProxySetting>" %>
<form class="popup settings" data-action="/Configuration/UpdateOnDemadAppsUrlSettings">
    <%= Html.AntiForgeryToken() %>
    <% foreach (Proxy.Common.Enums.OnDemandAppsMode mode in new[] { Proxy.Common.Enums.OnDemandAppsMode.NA, Proxy.Common.Enums.OnDemandAppsMode.BUILTIN, Proxy.Common.Enums.OnDemandAppsMode.HOSTED, Proxy.Common.Enums.OnDemandAppsMode.CUSTOM }) { %>
    <label><input type="radio" name="rbOnDemandAppsMode" value="<%= (int)mode %>" <%= Model.OnDemandAppsUrlMode.Value == mode ? "checked" : "" %> /> <%: mode %></label>
    <% } %>
    <label>Custom URL <input name="txtOnDemandAppsCustomUrl" value="<%: Model.OnDemandAppsCustomURL.Value %>" data-encode /></label>
    <button type="submit">OK</button> <button type="button" data-action="/Configuration/CancelUpdateSettings">Cancel</button>
</form>
