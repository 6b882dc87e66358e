<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.Notifications>" %>
<ul class="notifications">
    <% foreach (var item in Model.Items) { %><li data-value="<%: item.Value %>"><%: item.Text %>: <%: item.Value %></li><% } %>
</ul>
