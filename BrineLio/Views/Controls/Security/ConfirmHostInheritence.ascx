<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<form class="popup confirm" method="post" action="/Security/UpdateHostInheritence">
    <%= Html.AntiForgeryToken() %>
    <input type="hidden" name="hostKey" value="<%: ViewData["CurrentHostKey"] %>" />
    <p>Stop inheriting permissions: copy the inherited entries to this host, or remove them?</p>
    <button type="submit" name="action" value="add">Copy</button> <button type="submit" name="action" value="remove">Remove</button> <button type="button" onclick="var i = document.querySelector('.popup-layer input[name=inheritPermissions]'); i.value = i.nextElementSibling.checked = true; this.form.remove()">Cancel</button>
</form>
