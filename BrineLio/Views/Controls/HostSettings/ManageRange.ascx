<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.NetworkItem>" %>
<div class="popup network-range">
    <%= Html.AntiForgeryToken() %>
    <% Html.RenderPartial("~/Views/Controls/HostSettings/ManageRangeForm.ascx", Model); %>
    <button type="button" onclick="this.parentNode.remove()">Close</button>
</div>
