<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<System.Collections.Generic.IEnumerable<Proxy.Entity.Web.ActiveRecording>>" %>
<div class="popup recordings">
    <h3><%: ViewData["StationName"] %> (<%: ViewData["HostIpAddress"] %>)</h3>
    <table class="grid">
        <tr><th>Started by</th><th>Started</th><th>Stops at</th><th>Extension tag</th><th></th></tr>
        <% foreach (var r in Model) { %>
        <tr><td><%: r.StartedBy %></td><td><%: r.StartTimeDisplay %></td><td><%: r.RelativeStopTimeDisplay %></td><td><%: r.ExtensionTag %></td><td>
            <form data-action="<%= "MOD".Equals(ViewData["ModifyRecordingMode"]) ? "/Recordings/AdjustRecording" : "/Recordings/EndRecording" %>">
                <%= Html.AntiForgeryToken() %>
                <input type="hidden" name="recordingId" value="<%= r.SessionKey %>" />
                <% if ("MOD".Equals(ViewData["ModifyRecordingMode"])) { %><input type="number" name="recordingSpan" min="1" max="44640" value="<%= r.NewRelativeStopTime %>" <%= r.AdjustRecording == "1" ? "" : "disabled" %> /><% } %>
                <button type="submit" <%= r.AdjustRecording == "1" ? "" : "disabled" %>><%: ViewData["BtnText"] %></button>
            </form></td></tr>
        <% } %>
    </table>
    <button type="button" onclick="this.parentNode.remove()">Close</button>
</div>
