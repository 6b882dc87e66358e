<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<form class="popup session-message" method="post" action="/Home/ContinueSession">
    <%= Html.AntiForgeryToken() %>
    <p>Your session is suspended. You will be signed out in <%: ViewData["AutoLogoutTimeout"] %> seconds.</p>
    <button type="button" data-action="/Home/ContinueSession">Resume</button> <a href="/Logon/LogOut">Sign out</a>
</form>
