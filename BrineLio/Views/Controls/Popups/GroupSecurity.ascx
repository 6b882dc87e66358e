<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<form class="popup group-security" method="post" action="/Security/GroupSecurity">
    <%= Html.AntiForgeryToken() %>
    <label>Group id <input name="groupId" /></label>
    <button type="submit">Show permissions</button> <button type="button" onclick="this.form.remove()">Close</button>
</form>
