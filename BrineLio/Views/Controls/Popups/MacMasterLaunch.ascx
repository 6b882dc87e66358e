<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<div class="popup master-launch">
    <p class="<%: ViewData["DisplayNote1"] %>">Proxy Master for Mac is needed: download and install it, then continue.</p>
    <p class="<%: ViewData["DisplayNote2"] %>">Proxy Master for Mac opens the connection.</p>
    <a href="<%= ViewData["LinkToContinue"] %>">Continue</a> <button type="button" onclick="this.parentNode.remove()">Cancel</button>
</div>
