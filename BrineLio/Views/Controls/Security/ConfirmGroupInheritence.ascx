<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<form class="popup confirm" method="post" action="/Security/UpdateGroupInheritence">
    <%= Html.AntiForgeryToken() %>
    <input type="hidden" name="groupId" value="<%: ViewData["GroupId"] %>" />
    <p>Stop inheriting permissions: copy the inherited entries to this group, or remove them?</p>
    <button type="submit" name="action" value="add">Copy</button> <button type="submit" name="action" value="remove">Remove</button> <button type="button" onclick="var i = document.querySelector('.popup-layer input[name=inheritPermissions]'); i.value = i.nextElementSibling.checked = true; this.form.remove()">Cancel</button>
</form>
