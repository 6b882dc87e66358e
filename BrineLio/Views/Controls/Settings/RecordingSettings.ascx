<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.ProxySetting>" %>
<form class="popup settings" data-action="/Configuration/UpdateRecordingSettings">
    <%= Html.AntiForgeryToken() %>
    <label>Recording directory <input name="txtRecordingDir" value="<%: Model.RecordingFileDirectory.Value %>" data-encode /></label>
    <label>Minimum checkpoint bytes <input name="txtMinCheckpointBytes" value="<%= Model.MinCheckpointBytes.Value %>" /></label>
    <label>Checkpoint bytes <input name="txtCheckpointBytes" value="<%= Model.CheckpointBytes.Value %>" /></label>
    <label>Checkpoint seconds <input name="txtCheckpointSeconds" value="<%= Model.CheckpointSeconds.Value %>" /></label>
    <label>Maximum session size <input name="txtMaxRecordedSessionSize" value="<%= Model.MaxRecordedSessionSize.Value %>" /></label>
    <label>Maximum session duration <input name="txtMaxRecordedSessionDuration" value="<%= Model.MaxRecordedSessionDuration.Value %>" /></label>
    <label><input type="checkbox" name="userScreenCaptureOverride" value="1" <%= Model.OverrideHostScrCapSettings.Value ? "checked" : "" %> /><input type="hidden" name="userScreenCaptureOverride" value="0" /> Override the hosts' screen capture settings</label>
    <label><input type="checkbox" name="userScreenCapturePreference" value="1" <%= Model.PreferUserModeScrCap.Value ? "checked" : "" %> /><input type="hidden" name="userScreenCapturePreference" value="0" /> Prefer user-mode screen capture</label>
    <button type="submit">OK</button> <button type="button" data-action="/Configuration/CancelUpdateSettings">Cancel</button>
</form>
