<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<div class="popup hostsettings" data-hostkey="<%: ViewData["HostKey"] %>">
    <form data-action="/Hosts/HostSettings"><%= Html.AntiForgeryToken() %>
        <input type="hidden" name="hostKey" value="<%: ViewData["HostKey"] %>" /><input type="hidden" name="templateMode" value="-1" />
        <label>Host user <input name="userName" /></label> <label>Password <input type="password" name="userPwd" /></label>
        <label><input type="checkbox" name="persistCreds" /> Remember</label>
        <button type="submit">Connect</button>
    </form>
    <div class="hostsettings-data"></div>
    <button type="button" data-action="/Hosts/CloseHostSetting">Close</button>
</div>
