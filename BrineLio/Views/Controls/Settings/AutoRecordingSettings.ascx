<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.ProxySetting>" %>
<form class="popup settings" data-action="/Configuration/UpdateAutoRecordingSettings">
    <%= Html.AntiForgeryToken() %>
    <label><input type="checkbox" name="cbAutoRecording" value="true" <%= Model.AutoRecordingEnabled.Value ? "checked" : "" %> /><input type="hidden" name="cbAutoRecording" value="false" /> Record connections automatically</label>
    <p>Groups: <%: Model.AutoRecordingGroups.GroupsDisplayList %></p>
    <p onchange="this.children[0].value=Array.prototype.map.call(this.querySelectorAll('input:checked'),function(i){return i.value;}).join(',')"><input type="hidden" name="selectedGroups" />
        <% foreach (var g in Model.AutoRecordingGroups.GroupsListDialog) { %><label><input type="checkbox" value="<%: g.GroupId %>" <%= g.IsSelected ? "checked" : "" %> /> <%: g.GroupName %></label> <% } %></p>
    <table data-read="/Configuration/GetAutoRecordingUsers" data-args="" data-columns="AccountName,AccountAuthority" data-row-actions="Remove|/Configuration/RemoveAutoRecordingUser|accountId=AccountId"></table>
    <a href="#" data-action="/Configuration/AddNewAutoRecordingAcePopup">Add user...</a>
    <button type="submit">OK</button> <button type="button" data-action="/Configuration/CancelUpdateSettings">Cancel</button>
</form>
