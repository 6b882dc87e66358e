<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<form class="popup select-group" data-popup-action="<%= ViewData["PopupAction"] %>" onsubmit="return false">
    <%= Html.AntiForgeryToken() %>
    <input type="hidden" name="selectedGroupId" value="<%= ViewData["SelectedGroupId"] %>" />
    <label>Group <input name="groupText" list="selectGroups" oninput="var f=this.form;fetch('/Hosts/SearchGroupByName',{method:'POST',credentials:'same-origin',body:new URLSearchParams({popupAction:f.getAttribute('data-popup-action'),groupId:f.selectedGroupId.value,text:this.value,__RequestVerificationToken:f.__RequestVerificationToken.value})}).then(function(r){return r.json();}).then(function(items){f.querySelector('datalist').innerHTML=items.map(function(i){return '<option value=&quot;'+i.GroupName+'&quot;></option>';}).join('');var m=items.filter(function(i){return i.GroupName===f.groupText.value;})[0];f.groupId.value=m?m.GroupId:'';});" /></label>
    <datalist id="selectGroups"></datalist>
    <input type="hidden" name="groupId" />
    <button type="button" onclick="this.form.dispatchEvent(new CustomEvent('groupselected',{bubbles:true,detail:this.form.groupId.value}));this.form.remove()">OK</button> <button type="button" onclick="this.form.remove()">Cancel</button>
</form>
