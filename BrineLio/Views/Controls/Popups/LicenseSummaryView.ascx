<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<div class="popup license-summary">
    <table data-read="/Configuration/LicenseCountData" data-args="" data-columns="SettingDescription,SettingValue,SettingValue2"></table>
    <div data-load="/Configuration/LicenseCountView"></div>
    <button type="button" onclick="this.parentNode.remove()">Close</button>
</div>
