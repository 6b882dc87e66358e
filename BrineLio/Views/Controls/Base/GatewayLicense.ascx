<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<form class="popup license" data-action="/Configuration/AddLicense">
    <%= Html.AntiForgeryToken() %>
    <label>Licence key <input name="txtLicenseKey" data-encode /></label>
    <button type="submit">Add</button> <button type="button" onclick="this.form.remove()">Cancel</button>
</form>
