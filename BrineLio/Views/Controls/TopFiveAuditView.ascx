<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<h2>Audits</h2>
<form class="filter" data-grid="dashAudits"><%= Html.DropDownList("eventId", (SelectList)ViewData["AuditFilter"]) %></form>
<table class="grid" id="dashAudits" data-read="/Home/SelectAudits" data-columns="StartTimeDisplay,EventTypeDisplay,UserDisplay"></table>
<form method="post" action="/Home/MoreAuditData"><%= Html.AntiForgeryToken() %><button type="submit">More...</button></form>
