<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<form class="popup" data-action="/Hosts/HostSettings"><%= Html.AntiForgeryToken() %>
    <h3><%: ViewData["StationName"] %></h3>
    <input type="hidden" name="hostKey" value="<%= ViewData["HostKey"] %>" /><input type="hidden" name="templateMode" value="0" />
    <label>User name <input name="userName" value="<%: ViewData["UserName"] %>" /></label>
    <label>Password <input type="password" name="userPwd" /></label>
    <label><input type="checkbox" name="persistCreds" /> Remember</label>
    <button type="submit">Connect</button> <button type="button" onclick="this.form.remove()">Cancel</button>
</form>
