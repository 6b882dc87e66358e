<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<form class="popup" data-action="/Subscription/AddLicense"><%= Html.AntiForgeryToken() %>
    <label>License key <input name="txtLicenseKey" data-encode /></label>
    <button type="submit">OK</button> <button type="button" onclick="this.parentNode.remove()">Cancel</button>
</form>
