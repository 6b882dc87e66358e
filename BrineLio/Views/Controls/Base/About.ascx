<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Common.AboutProxy>" %>
<div class="popup about">
    <h2><%: Model.ProductName %></h2>
    <table><% foreach (var item in Model.Items) { %><tr><th><%: item.SettingDescription %></th><td><%: item.SettingValue %></td></tr><% } %></table>
</div>
