<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.GatewayPollSchedule>" %>
<form class="popup polling" data-action="/Configuration/UpdatePollingSchedule">
    <input type="hidden" name="pollingScheduleId" value="<%: Model.Key %>" />
    <label>Protocol <select name="ddlPollingProtocol"><% foreach (var p in Model.ProtocolItems) { %><option value="<%: p.Value %>" <%= p.Value == Model.ProtocolSelection ? "selected" : "" %>><%: p.Text %></option><% } %></select></label>
    <label>Port <input name="txtPort" value="<%: Model.PortDisplay %>" data-encode /></label>
    <label><input type="radio" name="netType" value="<%= Model.BroadcastIPV4Value %>" <%= Model.BroadcastIPV4 ? "checked" : "" %> /> IPv4 address <input name="txtipv4add" value="<%: Model.BroadcastIPV4 ? Model.IPAddress : "" %>" data-encode /></label>
    <label><input type="radio" name="netType" value="<%= Model.ScanIPV4RangeValue %>" <%= Model.ScanIPV4Range ? "checked" : "" %> /> IPv4 range from <input name="txtipv4firstAdd" value="<%: Model.ScanIPV4Range ? Model.IPAddress : "" %>" data-encode /> count <input name="txtipv4Count" value="<%: Model.IPAddressCount %>" data-encode /></label>
    <label><input type="radio" name="netType" value="<%= Model.BroadcastIPV6LinkLocalValue %>" <%= Model.BroadcastIPV6LinkLocal ? "checked" : "" %> /> IPv6 link-local</label>
    <label><input type="radio" name="netType" value="<%= Model.BraodcastIPV6SiteLocalValue %>" <%= Model.BraodcastIPV6SiteLocal ? "checked" : "" %> /> IPv6 site-local</label>
    <label><input type="radio" name="netType" value="<%= Model.IPV6SingleValue %>" <%= Model.IPV6Single ? "checked" : "" %> /> IPv6 address <input name="txtipv6Add" value="<%: Model.IPV6Single ? Model.IPAddress : "" %>" data-encode /></label>
    <% var sch = Model.PollSchedule; %>
    <label><input type="radio" name="rbScheduleOption" value="<%= sch.ScheduleOnceDailyValue %>" <%= sch.OnceDailySchedule ? "checked" : "" %> /> Daily</label>
    <label><input type="radio" name="rbScheduleOption" value="<%= sch.SchedulePeriodicValue %>" <%= sch.PeriodicSchedule ? "checked" : "" %> /> Interval</label>
    <label><input type="radio" name="rbScheduleOption" value="<%= sch.ScheduleAdvancedValue %>" <%= sch.AdvancedSchedule ? "checked" : "" %> /> Advanced</label>
    <label>Start time <input name="startSchTime" value="<%: sch.TimeOfDay.TrimEnd(':') %>" /></label>
    <% foreach (var d in new[] { Tuple.Create("Sunday", sch.Sunday), Tuple.Create("Monday", sch.Monday), Tuple.Create("Tuesday", sch.Tuesday), Tuple.Create("Wednesday", sch.Wednesday),
           Tuple.Create("Thursday", sch.Thursday), Tuple.Create("Friday", sch.Friday), Tuple.Create("Saturday", sch.Saturday) }) { %>
    <label><input type="checkbox" name="cb<%= d.Item1 %>" value="true" <%= d.Item2 ? "checked" : "" %> /><input type="hidden" name="cb<%= d.Item1 %>" value="false" /> <%= d.Item1 %></label>
    <% } %>
    <label>Repeat every (hours) <input name="txtRepeatInt" value="<%: sch.RepeatInterval %>" /></label>
    <label>Repeat count <input name="txtRepeatCount" value="<%: sch.RepeatCount %>" /></label>
    <label>Months <input name="txtSetMonths" value="<%: Model.PollSchedule.Months %>" data-encode /></label>
    <label>Days <input name="txtSetDays" value="<%: Model.PollSchedule.DaysOfMonth %>" data-encode /></label>
    <label>Weekdays <input name="txtDayofWeek" value="<%: Model.PollSchedule.DaysOfWeek %>" data-encode /></label>
    <label>Hours <input name="txtSetHours" value="<%: Model.PollSchedule.Hours %>" data-encode /></label>
    <label>Minutes <input name="txtSetMinutes" value="<%: Model.PollSchedule.Minutes %>" data-encode /></label>
    <button type="submit">OK</button> <button type="button" onclick="this.parentNode.remove()">Cancel</button>
</form>
