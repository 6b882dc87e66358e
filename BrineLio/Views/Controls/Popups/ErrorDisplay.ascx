<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<BrineLio.Models.Misc.ErrorData>" %>
<div class="popup error">
    <p><%: Model.Message ?? (Model.ExceptionToReport != null ? Model.ExceptionToReport.Message : "An unexpected error occurred.") %></p>
    <% if (Model.ViewMode == "logoff") { %><a class="button" href="/Logon/LogOut">Log off</a><% } else if (Model.ViewMode != "textonly") { %><button type="button" onclick="this.parentNode.remove()">Close</button><% } %>
</div>
