<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<BrineLio.Models.Misc.RecordingParam>" %>
<form class="popup recording" data-action="/Recordings/BeginRecording">
    <%= Html.AntiForgeryToken() %>
    <input type="hidden" name="hostkey" value="<%= Model.HostKey %>" />
    <label>Record for (minutes) <input type="number" name="recording" min="1" max="44640" value="<%: Model.RecordingDuration %>" /></label>
    <label>Extension tag <input type="text" name="extntag" value="<%: Model.ExtensionTag %>" data-encode /></label>
    <button type="submit">Start</button> <button type="button" onclick="this.parentNode.remove()">Cancel</button>
</form>
