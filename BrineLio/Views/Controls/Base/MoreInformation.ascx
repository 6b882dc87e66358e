<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Common.BrowserCompatibility>" %>
<div class="popup more-information">
    <fieldset class="<%: Model.DisplayFieldset %>"><legend>Downloads</legend>
        <% if (Model.DisplayNote3) { %><p><a href="<%: Model.DisplayNote3Link %>">Proxy Master for Mac</a></p><% } %>
        <% if (Model.DisplayNote4) { %><p><a href="<%: Model.DisplayNote4LinkARM64 %>">Proxy Host for Mac (ARM64)</a></p><% } %>
        <% if (Model.DisplayNote5) { %><p><a href="<%: Model.DisplayNote5Link %>">Proxy Host</a></p><% } %>
        <% if (Model.DisplayNote7) { %><p><a href="<%: Model.DisplayNote7Link %>">Download</a></p><% } %>
        <% if (Model.DisplayNote8) { %><p><a href="<%: Model.DisplayNote8Link %>">Proxy Host for Android</a></p><% } %>
    </fieldset>
    <button type="button" onclick="this.parentNode.remove()">Close</button>
</div>
