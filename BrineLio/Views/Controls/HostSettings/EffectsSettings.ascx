<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.HostSetting>" %>
<form class="popup" data-action="/Hosts/UpdateHostEffectSettings"><%= Html.AntiForgeryToken() %>
    <input type="hidden" name="hostSettingsMode" value="<%= Model.IsHostSettingsModeAdvanced ? "1" : "0" %>" />
    <fieldset><legend>Visual effects</legend>
        <label><input type="radio" name="rbManageVEffects" value="0" <%= Convert.ToInt32(Model.ManageVisualEffects.Value) == 0 ? "checked" : "" %> /> Never yield</label>
        <label><input type="radio" name="rbManageVEffects" value="1" <%= Convert.ToInt32(Model.ManageVisualEffects.Value) == 1 ? "checked" : "" %> /> Permit yield</label>
        <label><input type="radio" name="rbManageVEffects" value="2" <%= Convert.ToInt32(Model.ManageVisualEffects.Value) == 2 ? "checked" : "" %> /> Always yield</label>
    </fieldset>
    <label><input type="checkbox" name="cbAeroGlass" value="true" <%= (Model.VisualEffects.Value & Proxy.Common.Enums.VisualEffectsFlags.VE_AEROGLASS) != 0 ? "checked" : "" %> /><input type="hidden" name="cbAeroGlass" value="false" /> Aero glass</label>
    <label><input type="checkbox" name="cbWallPaper" value="true" <%= (Model.VisualEffects.Value & Proxy.Common.Enums.VisualEffectsFlags.VE_WALLPAPER) != 0 ? "checked" : "" %> /><input type="hidden" name="cbWallPaper" value="false" /> Wallpaper</label>
    <label><input type="checkbox" name="cbMouseEffects" value="true" <%= (Model.VisualEffects.Value & Proxy.Common.Enums.VisualEffectsFlags.VE_MOUSEEFFECTS) != 0 ? "checked" : "" %> /><input type="hidden" name="cbMouseEffects" value="false" /> Mouse effects</label>
    <label><input type="checkbox" name="cbFontSmoothing" value="true" <%= (Model.VisualEffects.Value & Proxy.Common.Enums.VisualEffectsFlags.VE_FONTSMOOTHING) != 0 ? "checked" : "" %> /><input type="hidden" name="cbFontSmoothing" value="false" /> Font smoothing</label>
    <label><input type="checkbox" name="cbWindowEffects" value="true" <%= (Model.VisualEffects.Value & Proxy.Common.Enums.VisualEffectsFlags.VE_WINDOWEFFECTS) != 0 ? "checked" : "" %> /><input type="hidden" name="cbWindowEffects" value="false" /> Window effects</label>
    <label><input type="checkbox" name="cbFullDrag" value="true" <%= (Model.VisualEffects.Value & Proxy.Common.Enums.VisualEffectsFlags.VE_FULLDRAG) != 0 ? "checked" : "" %> /><input type="hidden" name="cbFullDrag" value="false" /> Full window drag</label>
    <label><input type="checkbox" name="cbScreenSaver" value="true" <%= (Model.VisualEffects.Value & Proxy.Common.Enums.VisualEffectsFlags.VE_SCREENSAVE) != 0 ? "checked" : "" %> /><input type="hidden" name="cbScreenSaver" value="false" /> Screen saver</label>
    <button type="submit">OK</button> <button type="button" onclick="this.form.remove()">Cancel</button>
</form>
