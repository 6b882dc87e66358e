<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<h2>Gateway Statistics</h2>
<div data-load="/Home/ReadGatewayInfo"></div>
<table class="grid" data-read="/Home/ReadGatewayStats" data-columns="SettingDescription,SettingValue"></table>
