<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.TimeZoneData>" %>
<%-- Each day's 48 half-hour slots from 00:00, ticked where the host may be reached; the day's field posts them as UpdateTimeZoneSettings reads them ('0' a denied slot). --%>
<form class="popup" data-action="/Hosts/UpdateTimeZoneSettings" onchange="this.querySelectorAll('tr[data-day]').forEach(function (tr) { tr.querySelector('input[type=hidden]').value = Array.prototype.map.call(tr.querySelectorAll('input[type=checkbox]'), function (c) { return c.checked ? '1' : '0'; }).join(''); })"><%= Html.AntiForgeryToken() %>
    <p>Half hours when the host may be reached, per day</p>
    <table><tr><th></th><% for (var hour = 0; hour < 24; hour++) { %><th colspan="2"><%= hour %></th><% } %></tr>
    <% foreach (var day in new[] { Tuple.Create("sun", "Sunday", Model.Sunday), Tuple.Create("mon", "Monday", Model.Monday), Tuple.Create("tue", "Tuesday", Model.Tuesday),
           Tuple.Create("wed", "Wednesday", Model.Wednesday), Tuple.Create("thu", "Thursday", Model.Thursday), Tuple.Create("fri", "Friday", Model.Friday), Tuple.Create("sat", "Saturday", Model.Saturday) }) { %>
    <tr data-day="<%= day.Item1 %>"><th><%: day.Item2 %><input type="hidden" name="<%= day.Item1 %>" value="<%= string.Concat(day.Item3.Select(slot => slot == "tzr" ? '0' : '1')) %>" /></th>
        <% foreach (var slot in day.Item3) { %><td><input type="checkbox" <%= slot == "tzr" ? "" : "checked" %> /></td><% } %></tr>
    <% } %>
    </table>
    <button type="submit">OK</button> <button type="button" onclick="this.form.remove()">Cancel</button>
</form>
