<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<h2>Accounts</h2>
<table class="grid" data-read="/Home/SelectAccounts" data-columns="AuthenticatedUser,UserCategoryDisplay,StartTimeDisplay"></table>
