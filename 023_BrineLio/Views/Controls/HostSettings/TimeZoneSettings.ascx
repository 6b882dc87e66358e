<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.TimeZoneData>" %>
<form class="popup" data-action="/Hosts/UpdateTimeZoneSettings"><%= Html.AntiForgeryToken() %>
    <p>Hours when the host may be reached, per day (comma-separated)</p>
    <% foreach (var day in new[] { Tuple.Create("sun", "Sunday", Model.Sunday), Tuple.Create("mon", "Monday", Model.Monday), Tuple.Create("tue", "Tuesday", Model.Tuesday),
           Tuple.Create("wed", "Wednesday", Model.Wednesday), Tuple.Create("thu", "Thursday", Model.Thursday), Tuple.Create("fri", "Friday", Model.Friday), Tuple.Create("sat", "Saturday", Model.Saturday) }) { %>
    <label><%: day.Item2 %> <input name="<%= day.Item1 %>" value="<%: string.Join(",", day.Item3 ?? new string[0]) %>" /></label>
    <% } %>
    <button type="submit">OK</button> <button type="button" onclick="this.form.remove()">Cancel</button>
</form>
