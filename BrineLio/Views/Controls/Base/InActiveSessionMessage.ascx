<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<form class="popup session-message" method="post" action="/Home/ContinueSession">
    <%= Html.AntiForgeryToken() %>
    <p>Your session has been inactive. It will be suspended in <%: ViewData["AutoSuspendWarning"] %> seconds (after <%: ViewData["AutoSuspendTimeout"] %> minutes of inactivity).</p>
    <button type="button" data-action="/Home/ContinueSession">Continue</button> <a href="/Logon/LogOut">Sign out</a>
</form>
