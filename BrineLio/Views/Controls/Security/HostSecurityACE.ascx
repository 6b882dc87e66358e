<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.ProxyHostSecurity>" %>
<% Func<Proxy.Entity.Security.SecurityRights, string, string> Rights = (rights, t) =>
    {
        var sb = new System.Text.StringBuilder();
        if (rights != null)
            foreach (var list in new[] { rights.GeneralRights, rights.SpecificRights })
                if (list != null)
                    foreach (var r in list)
                        sb.AppendFormat("<label><input type=\"checkbox\" data-t=\"{0}\" value=\"{1}\" {2}/> {3}</label> ", t + (list == rights.GeneralRights ? "g" : "s"),
                            r.BitMask, r.IsSelected ? "checked" : "", HttpUtility.HtmlEncode(r.RightNameDisplay));
        return sb.ToString();
    }; %>
<form class="popup ace" method="post" action="/Security/UpdateHostAce" onchange="var e=event.target;if(!e.dataset.t)return;var d=new FormData(this);d.set('target',e.dataset.t);d.set('accessMask',e.value);d.set('isChecked',e.checked);fetch(this.action,{method:'POST',credentials:'same-origin',body:new URLSearchParams(d)})">
    <%= Html.AntiForgeryToken() %>
    <input type="hidden" name="uniqueId" value="<%: Model.UniqueId %>" />
    <input type="hidden" name="hostKey" value="<%: Model.HostKey %>" />
    <input type="hidden" name="isChecked" value="false" /><input type="hidden" name="accessMask" value="0" />
    <h3><%: Model.AccountName %></h3>
    <fieldset><legend>Sessions</legend><%= Rights(Model.SessionRights, "s") %></fieldset>
    <fieldset><legend>Host</legend><%= Rights(Model.HostRights, "o") %></fieldset>
    <button type="submit" name="target" value="apply">OK</button> <button type="submit" name="target" value="cancel">Cancel</button>
</form>
