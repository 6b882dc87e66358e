<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.HostSetting>" %>
<form class="popup" data-action="/Hosts/UpdateOptionsSettings"><%= Html.AntiForgeryToken() %>
    <input type="hidden" name="hostSettingsMode" value="<%= Model.IsHostSettingsModeAdvanced ? "1" : "0" %>" />
    <fieldset><legend>On disconnect</legend>
        <label><input type="radio" name="rbActionOnDisconnect" value="0" <%= Convert.ToInt32(Model.LockWorkstationOnDisconnect.Value ? 1 : Model.RebootComputerOnDisconnect.Value ? 2 : 0) == 0 ? "checked" : "" %> /> Nothing</label>
        <label><input type="radio" name="rbActionOnDisconnect" value="1" <%= Convert.ToInt32(Model.LockWorkstationOnDisconnect.Value ? 1 : Model.RebootComputerOnDisconnect.Value ? 2 : 0) == 1 ? "checked" : "" %> /> Lock the workstation</label>
        <label><input type="radio" name="rbActionOnDisconnect" value="2" <%= Convert.ToInt32(Model.LockWorkstationOnDisconnect.Value ? 1 : Model.RebootComputerOnDisconnect.Value ? 2 : 0) == 2 ? "checked" : "" %> /> Restart the computer</label>
    </fieldset>
    <fieldset><legend>Key suppression</legend>
        <label><input type="radio" name="rbKeySuppression" value="0" <%= Convert.ToInt32(Model.KeySuppression.Value) == 0 ? "checked" : "" %> /> None</label>
        <label><input type="radio" name="rbKeySuppression" value="1" <%= Convert.ToInt32(Model.KeySuppression.Value) == 1 ? "checked" : "" %> /> Windows keys</label>
        <label><input type="radio" name="rbKeySuppression" value="2" <%= Convert.ToInt32(Model.KeySuppression.Value) == 2 ? "checked" : "" %> /> Full screen</label>
    </fieldset>
    <fieldset><legend>Screen blanking</legend>
        <label><input type="radio" name="rbScreenBlanking" value="0" <%= Convert.ToInt32(Model.BlankScreen.Value) == 0 ? "checked" : "" %> /> Never</label>
        <label><input type="radio" name="rbScreenBlanking" value="1" <%= Convert.ToInt32(Model.BlankScreen.Value) == 1 ? "checked" : "" %> /> On connect</label>
        <label><input type="radio" name="rbScreenBlanking" value="2" <%= Convert.ToInt32(Model.BlankScreen.Value) == 2 ? "checked" : "" %> /> On start-up</label>
    </fieldset>
    <label>Blank screen message <input name="txtBlankScreenMessage" value="<%: Model.BlankScreenMessage.Value %>" /></label>
    <label>Blank screen background <input name="txtBlankScreenBackground" value="<%= Model.BlankScreenBackground.Value %>" /></label>
    <button type="submit">OK</button> <button type="button" onclick="this.form.remove()">Cancel</button>
</form>
