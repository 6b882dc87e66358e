<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<div class="popup ts-root">
    <%= Html.AntiForgeryToken() %>
    <p>Terminal services: the settings of the host's terminal sessions and the users allowed to open them.</p>
    <a href="#" data-action="/Hosts/HostTSSettingsPopup">Terminal services settings</a> <a href="#" data-action="/Hosts/TSUsers">Terminal services users</a>
    <button type="button" onclick="this.parentNode.remove()">Close</button>
</div>
