<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.ProxySetting>" %>
<form class="popup settings" data-action="/Configuration/UpdateWebConsoleSettings">
    <%= Html.AntiForgeryToken() %>
    <label>Default table size <input type="number" name="ddlDefaultTableSize" min="<%= Model.WebConsoleDefaultTableSizeMin %>" max="<%= Model.WebConsoleDefaultTableSizeMax %>" value="<%= Model.WebConsoleDefaultTableSize.Value %>" /></label>
    <label><input type="checkbox" name="rbDisplayCustomStyle" value="true" <%= Model.WebConsoleDisplayCustomStyle.Value ? "checked" : "" %> /><input type="hidden" name="rbDisplayCustomStyle" value="false" /> Display the custom style</label>
    <label><input type="checkbox" name="rbHideDisabledTabs" value="true" <%= Model.WebConsoleHideInactiveTab.Value ? "checked" : "" %> /><input type="hidden" name="rbHideDisabledTabs" value="false" /> Hide disabled tabs</label>
    <label><input type="checkbox" name="rbShowQuickConnect" value="true" <%= Model.WebConsoleShowQuickConnect.Value ? "checked" : "" %> /><input type="hidden" name="rbShowQuickConnect" value="false" /> Show quick connect</label>
    <label>Gateway message <textarea name="txtGatewayMessage" data-encode><%: Model.WebConsoleGatewayMessage.Value %></textarea></label>
    <button type="submit">OK</button> <button type="button" data-action="/Configuration/CancelUpdateSettings">Cancel</button>
</form>
