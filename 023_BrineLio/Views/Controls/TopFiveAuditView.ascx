<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<h2>Audits</h2>
<table class="grid" data-read="/Home/SelectAudits" data-columns="StartTimeDisplay,EventTypeDisplay,UserDisplay"></table>
