<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.DetailDisplay>" %>
<div class="popup detail station">
    <h3><%: Model.Header %></h3>
    <table>
    <% foreach (var item in Model.Items.OrderBy(i => i.SettingSortOrder)) { %>
        <tr><th><%: item.SettingDescription %></th><td><%: item.SettingValue %></td></tr>
    <% } %>
    </table>
    <button type="button" onclick="this.parentNode.remove()">Close</button>
</div>
