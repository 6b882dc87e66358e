<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<h2>Active Hosts</h2>
<table class="grid" data-read="/Home/SelectMasters" data-columns="StationName,AuthenticatedUser,IpAddress,StartTime"></table>
