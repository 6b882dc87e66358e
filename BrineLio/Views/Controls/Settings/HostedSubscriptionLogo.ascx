<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.HostedSubscriptionLogo>" %>
<div class="popup logo"><% if (Model == null) { %>No logo<% } else { %><img alt="<%: Model.SubscriptionName %>" src="<%: Model.ImageSource %>" /><% } %></div>
