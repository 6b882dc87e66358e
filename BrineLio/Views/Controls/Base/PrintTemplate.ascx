<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<div class="print-template"><h1><%: SiteManager.ProductName() %></h1><div class="print-content"></div></div>
