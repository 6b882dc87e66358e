<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.GroupsList>" %>
<%@ Import Namespace="System.Linq" %>
<form class="popup category-groups" data-display-mode="<%= (int)Model.DisplayMode %>" onsubmit="return false">
    <%= Html.AntiForgeryToken() %>
    <ul class="groups" data-read="/Hosts/SelectGroupDisplayChildren"></ul>
    <input type="hidden" name="groupIds" value="<%: string.Join(",", Model.DisplayList.Where(i => i.IsSelected).Select(i => i.GroupId.ToString())) %>" />
    <button type="button" onclick="var f=this.form,d=new FormData();d.set('__RequestVerificationToken',f.__RequestVerificationToken.value);d.set('groupIds',f.groupIds.value);d.set('displayMode',f.getAttribute('data-display-mode'));d.set('eOverride','true');d.set('excludeSystem','true');fetch('/Hosts/SelectGroupDisplayChildren',{method:'POST',credentials:'same-origin',body:new URLSearchParams(d)}).then(function(r){return r.json();}).then(function(nodes){var ul=f.querySelector('ul');ul.innerHTML='';(function add(list,items){(items||[]).forEach(function(n){var li=document.createElement('li');li.innerHTML='<label><input type=checkbox> </label>';li.querySelector('input').value=n.Id;li.querySelector('input').checked=n.checked;li.querySelector('label').appendChild(document.createTextNode(n.Text));list.appendChild(li);if(n.Items&&n.Items.length){var u=document.createElement('ul');li.appendChild(u);add(u,n.Items);}});})(ul,nodes.Data||nodes);});">Show groups</button>
    <button type="button" onclick="var f=this.form;f.groupIds.value=Array.prototype.map.call(f.querySelectorAll('ul input:checked'),function(i){return i.value;}).join(',');f.dispatchEvent(new CustomEvent('groupsselected',{bubbles:true,detail:f.groupIds.value}));f.remove()">OK</button>
    <button type="button" onclick="this.form.remove()">Cancel</button>
</form>
