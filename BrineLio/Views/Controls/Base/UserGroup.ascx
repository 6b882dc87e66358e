<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<BrineLio.Models.Users.UserGroupNode>" %>
<form class="popup user-group" data-action="<%= Model.GroupId == Guid.Empty ? "/Hosts/InsertGroup" : "/Hosts/UpdateGroup" %>">
    <%= Html.AntiForgeryToken() %>
    <% if (Model.GroupId != Guid.Empty) { %><input type="hidden" name="groupId" value="<%= Model.GroupId %>" /><p>Group id <%: Model.DisplayGroupId %></p><% } %>
    <input type="hidden" name="parentGroupId" value="<%: Model.ParentGroupId %>" />
    <label>Name <input name="groupName" value="<%: Model.GroupName %>" <%= Model.ModifyPermission ? "" : "readonly" %> data-encode /></label>
    <label>Description <input name="groupDescription" value="<%: Model.GroupDescription %>" <%= Model.ModifyPermission ? "" : "readonly" %> data-encode /></label>
    <label><input type="checkbox" name="cbGrpSticky" value="true" <%= Model.GroupType == Proxy.Common.Enums.GroupType.FixedGroup ? "checked" : "" %> /> Fixed folder</label>
    <input type="hidden" name="cbGrpSticky" value="false" /><input type="hidden" name="cbGrpAD" value="<%= Model.GroupType == Proxy.Common.Enums.GroupType.GrpActiveDirectory ? "true" : "false" %>" />
    <input type="hidden" name="cbGrpSystem" value="<%= ((int)Model.GroupType & (int)Proxy.Common.Enums.GroupType.GrpSystem) != 0 ? "true" : "false" %>" />
    <% if (Model.ModifyPermission) { %><button type="submit">OK</button><% } %> <button type="button" onclick="this.form.remove()">Cancel</button>
</form>
