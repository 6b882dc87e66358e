<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<form class="popup station-group" data-action="/Hosts/AddHostToGroup">
    <%= Html.AntiForgeryToken() %>
    <input type="hidden" name="hostKey" value="<%: ViewData["HostKey"] %>" />
    <label>Group <input name="groupText" list="stationGroups" oninput="var f=this.form;fetch('/Hosts/SearchGroupByName',{method:'POST',credentials:'same-origin',body:new URLSearchParams({text:this.value,__RequestVerificationToken:f.__RequestVerificationToken.value})}).then(function(r){return r.json();}).then(function(items){f.querySelector('datalist').innerHTML=items.map(function(i){return '<option value=&quot;'+i.GroupName+'&quot; data-id=&quot;'+i.GroupId+'&quot;></option>';}).join('');var m=items.filter(function(i){return i.GroupName===f.groupText.value;})[0];f.groupId.value=m?m.GroupId:'';f.add.disabled=!m;});" /></label>
    <datalist id="stationGroups"></datalist>
    <input type="hidden" name="groupId" />
    <table class="grid" data-read="/Popups/GetGroupForHost" data-args="hostKey=<%: Uri.EscapeDataString((string)ViewData["HostKey"] ?? "") %>&amp;groupId=00000000-0000-0000-0000-000000000000&amp;normalHosts=1&amp;transientHosts=0&amp;hodHosts=0&amp;recTransientHosts=0" data-columns="GroupName,GroupParentPath"
        data-row-actions="Remove|/Hosts/RemoveHostFromGroup|hostKey=Misc1|groupId=GroupId;Move to different Group...|/Popups/SelectGroupPopup|hostKey=Misc1|groupId=GroupId|popupAction=1"></table>
    <button type="submit" name="add" disabled>Add to group</button> <button type="button" onclick="this.form.remove()">Cancel</button>
</form>
