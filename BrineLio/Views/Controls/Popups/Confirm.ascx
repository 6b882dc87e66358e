<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<div class="popup confirm" data-mode="<%: ViewData["PopupMode"] %>" data-value="<%: ViewData["PopUpVal"] %>" data-context="<%: ViewData["PopUpContext"] %>">
    <p><%: ViewData["PopupMessage"] %></p>
    <p><%: ViewData["PopupMessageExt"] %></p>
    <p><%: ViewData["PopupMessageExt2"] %></p>
    <button type="button" class="ok"><%: ViewData["PopupConfirmButtonOK"] %></button>
    <button type="button" class="cancel <%: ViewData["ButtonCancelDisplay"] %>" onclick="this.parentNode.remove()"><%: ViewData["PopupConfirmButtonCancel"] %></button>
    <button type="button" class="cancel <%: ViewData["ButtonCancel2Display"] %>" onclick="this.parentNode.remove()"><%: ViewData["PopupConfirmButtonCancel2"] %></button>
</div>
