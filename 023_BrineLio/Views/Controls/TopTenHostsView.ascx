<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<h2>Hosts</h2>
<table class="grid" data-read="/Home/SelectHosts" data-columns="StationName,LoggedInUser,IpAddress,LastConnect"></table>
