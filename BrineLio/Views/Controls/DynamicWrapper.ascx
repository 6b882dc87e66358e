<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<BrineLio.Models.Home.HomeGrids>" %>
<% if (Model.DisplayStatistics) { %><section class="widget" data-load="/Home/LoadGatewayStatsGrid"></section><% } %>
<% if (Model.DisplayHosts) { %><section class="widget" data-load="/Home/LoadHostsGrid"></section><% } %>
<% if (Model.DisplayMastersGrid) { %><section class="widget" data-load="/Home/LoadMastersGrid"></section><% } %>
<% if (Model.DisplayAccountsGrid) { %><section class="widget" data-load="/Home/LoadAccountsGrid"></section><% } %>
<% if (Model.DisplayAuditsGrid) { %><section class="widget" data-load="/Home/LoadAuditsGrid"></section><% } %>
