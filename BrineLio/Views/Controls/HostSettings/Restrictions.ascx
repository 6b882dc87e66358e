<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.AddressRestriction>" %>
<div class="popup restrictions">
    <%= Html.AntiForgeryToken() %>
    <h3><%: Model.Protocol %></h3>
    <% Html.RenderPartial("~/Views/Controls/HostSettings/RestrictionsForm.ascx", Model); %>
    <form data-action="/Hosts/CancelAddressRestriction"><%= Html.AntiForgeryToken() %><input type="hidden" name="target" value="<%= (int)Model.NetworkTarget %>" /><button type="submit">Cancel</button></form>
</div>
