<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<form class="popup recording" data-action="/Popups/IncrementRecordingSpan">
    <%= Html.AntiForgeryToken() %>
    <input type="hidden" name="recordingId" value="<%= ViewData["ActiveSessionKey"] %>" />
    <label>Record for (minutes) <input type="number" name="recordingSpan" min="1" max="44640" value="<%: ViewData["ActiveRecordingSpan"] %>" /></label>
    <button type="submit"><%: ViewData["BtnText"] %></button> <button type="button" onclick="this.form.remove()">Cancel</button>
</form>
