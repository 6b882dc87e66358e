<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<div class="popup print-template"><h3><%: SiteManager.ProductName() %></h3><div class="print-content"></div>
    <button type="button" onclick="window.print()">Print</button> <button type="button" onclick="this.parentNode.remove()">Close</button></div>
