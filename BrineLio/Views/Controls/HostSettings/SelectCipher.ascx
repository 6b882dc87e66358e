<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.HostSetting>" %>
<form class="popup" data-action="/Hosts/UpdateCiphers"><%= Html.AntiForgeryToken() %><input type="hidden" name="target" value="<%= ViewData["CipherTarget"] %>" /><label>Preferred ciphers (comma-separated, in order) <input name="ciphers" value="<%: Model.UseEncryption.PreferredCiphers %>" /></label>
    <button type="submit">OK</button> <button type="button" onclick="this.form.remove()">Cancel</button>
</form>
