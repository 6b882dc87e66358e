<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.ProxySetting>" %>
<form class="popup settings" data-action="/Configuration/UpdateHostonDemandSettings">
    <%= Html.AntiForgeryToken() %>
    <% var tag = (Model.HodExtensionTag.Value ?? "").Split(new[] { '=' }, 2); %>
    <fieldset><legend>Configuration delivery</legend>
    <label><input type="radio" name="rbHodJsonDeliveryMode" value="Dynamic" <%= Model.HodJsonDeliveryMode.Value == Proxy.Common.Enums.HODFileDeliveryMode.Dynamic ? "checked" : "" %> /> Dynamic</label>
    <label><input type="radio" name="rbHodJsonDeliveryMode" value="Inline" <%= Model.HodJsonDeliveryMode.Value == Proxy.Common.Enums.HODFileDeliveryMode.Inline ? "checked" : "" %> /> Inline</label>
    <label><input type="radio" name="rbHodJsonDeliveryMode" value="Native" <%= Model.HodJsonDeliveryMode.Value == Proxy.Common.Enums.HODFileDeliveryMode.Native ? "checked" : "" %> /> Native</label>
    </fieldset>
    <fieldset><legend>Context</legend>
    <label><input type="radio" name="rbHodContextMode" value="ondemand" <%= Model.HodContextMode.Value == Proxy.Common.Enums.HodContextMode.ondemand ? "checked" : "" %> /> ondemand</label>
    <label><input type="radio" name="rbHodContextMode" value="ask" <%= Model.HodContextMode.Value == Proxy.Common.Enums.HodContextMode.ask ? "checked" : "" %> /> ask</label>
    <label><input type="radio" name="rbHodContextMode" value="persist" <%= Model.HodContextMode.Value == Proxy.Common.Enums.HodContextMode.persist ? "checked" : "" %> /> persist</label>
    </fieldset>
    <p>Additional gateways: <%: Model.HodAdditionalGateways.Value %> <button type="button" data-popup="/Configuration/AdditionalGatewaysPopup">Edit...</button></p>
    <label>Station name <input name="txtHodStationName" value="<%: Model.HodStationName.Value %>" data-encode /></label>
    <fieldset><legend>Permission to connect</legend>
    <label><input type="radio" name="rbHodPermToConnect" value="None" <%= Model.HodPermissionToConnect.Value == Proxy.Common.Enums.HostPermission.None ? "checked" : "" %> /> None</label>
    <label><input type="radio" name="rbHodPermToConnect" value="Granted" <%= Model.HodPermissionToConnect.Value == Proxy.Common.Enums.HostPermission.Granted ? "checked" : "" %> /> Granted</label>
    <label><input type="radio" name="rbHodPermToConnect" value="PromptAdmin" <%= Model.HodPermissionToConnect.Value == Proxy.Common.Enums.HostPermission.PromptAdmin ? "checked" : "" %> /> PromptAdmin</label>
    </fieldset>
    <label>Permission timeout (seconds) <input name="ddlHodPermToConnectTimeout" value="<%= Model.HodPermissionToConnectTimeout.Value %>" /></label>
    <label><input type="checkbox" name="rbHodLockWorkstation" value="true" <%= Model.HodLockWorkstationOnDefault.Value ? "checked" : "" %> /><input type="hidden" name="rbHodLockWorkstation" value="false" /> Lock the workstation on disconnect</label>
    <label>Tag name <input name="txtHodTagName" value="<%: tag[0] %>" data-encode /></label>
    <label>Tag value <input name="txtHodTagValue" value="<%: tag.Length > 1 ? tag[1] : "" %>" data-encode /></label>
    <fieldset><legend>Host services</legend>
    <label><input type="checkbox" name="cbIC" value="true" <%= (Model.HodHostServicesEnabled.Value & Proxy.Common.Enums.HostServicesEnabled.TransferInitiate) != 0 ? "checked" : "" %> /><input type="hidden" name="cbIC" value="false" /> Transfer initiate</label>
    <label><input type="checkbox" name="cbFT" value="true" <%= (Model.HodHostServicesEnabled.Value & Proxy.Common.Enums.HostServicesEnabled.FileTransfer) != 0 ? "checked" : "" %> /><input type="hidden" name="cbFT" value="false" /> File transfer</label>
    <label><input type="checkbox" name="cbCT" value="true" <%= (Model.HodHostServicesEnabled.Value & Proxy.Common.Enums.HostServicesEnabled.ConnectionTracking) != 0 ? "checked" : "" %> /><input type="hidden" name="cbCT" value="false" /> Connection tracking</label>
    <label><input type="checkbox" name="cbRM" value="true" <%= (Model.HodHostServicesEnabled.Value & Proxy.Common.Enums.HostServicesEnabled.FormDesignerReadWriteFormat) != 0 ? "checked" : "" %> /><input type="hidden" name="cbRM" value="false" /> Form designer read/write</label>
    <label><input type="checkbox" name="cbRP" value="true" <%= (Model.HodHostServicesEnabled.Value & Proxy.Common.Enums.HostServicesEnabled.ReadWorkstationProperties) != 0 ? "checked" : "" %> /><input type="hidden" name="cbRP" value="false" /> Read workstation properties</label>
    <label><input type="checkbox" name="cbC" value="true" <%= (Model.HodHostServicesEnabled.Value & Proxy.Common.Enums.HostServicesEnabled.FormDesignerClearScreen) != 0 ? "checked" : "" %> /><input type="hidden" name="cbC" value="false" /> Form designer clear screen</label>
    <label><input type="checkbox" name="cbSP" value="true" <%= (Model.HodHostServicesEnabled.Value & Proxy.Common.Enums.HostServicesEnabled.SaveWorkstationProperties) != 0 ? "checked" : "" %> /><input type="hidden" name="cbSP" value="false" /> Save workstation properties</label>
    <label><input type="checkbox" name="cbTM" value="true" <%= (Model.HodHostServicesEnabled.Value & Proxy.Common.Enums.HostServicesEnabled.SaveEmulationParameter) != 0 ? "checked" : "" %> /><input type="hidden" name="cbTM" value="false" /> Save emulation parameters</label>
    <label><input type="checkbox" name="cbSD" value="true" <%= (Model.HodHostServicesEnabled.Value & Proxy.Common.Enums.HostServicesEnabled.ScriptDispatching) != 0 ? "checked" : "" %> /><input type="hidden" name="cbSD" value="false" /> Script dispatching</label>
    </fieldset>
    <button type="submit">OK</button> <button type="button" data-action="/Configuration/CancelUpdateSettings">Cancel</button>
</form>
