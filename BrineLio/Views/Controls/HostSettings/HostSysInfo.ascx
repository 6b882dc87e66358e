<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<div class="popup sysinfo"><%= Html.AntiForgeryToken() %>
    <table class="grid" data-read="/Hosts/GetHostSysInfo" data-columns="FileName,GeneratedDisplay"
        data-row-actions="View|/Hosts/GetSysInfoReport|fileName=FileName;Download|/Hosts/DownloadSysInfoReport|fileName=FileName;Delete|/Hosts/DeleteSysInfoReport|fileName=FileName"></table>
    <a href="#" data-action="/Hosts/GenerateSysInfoReport" data-poll="/Hosts/SysInfoReportStatus">Generate Report</a>
    <a href="#" data-action="/Hosts/SysInfoReportStatus">Report Status</a>
    <button type="button" onclick="this.parentNode.remove()">Close</button>
</div>
