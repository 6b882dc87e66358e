<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<div class="popup master-launch">
    <label><input type="checkbox" name="masterInstalled" <%= ViewData["ProxyProMasterInstalled"] %> /> Proxy Master is installed on this computer</label>
    <label><input type="checkbox" name="masterIsDefault" <%= ViewData["ProxyProMasterIsDefault"] %> /> Always open connections with Proxy Master</label>
    <a href="<%= ViewData["LinkToContinue"] %>">Continue</a> <button type="button" onclick="this.parentNode.remove()">Cancel</button>
</div>
