<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<div class="popup sysinfo" data-grid="/Hosts/GetHostSysInfo">
    <table class="grid"><thead><tr><th>Report</th><th>Generated</th></tr></thead><tbody></tbody></table>
    <form data-action="/Hosts/GenerateSysInfoReport"><%= Html.AntiForgeryToken() %><button type="submit">Generate</button></form>
    <button type="button" onclick="this.parentNode.remove()">Close</button>
</div>
