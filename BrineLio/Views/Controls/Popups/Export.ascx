<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<BrineLio.Models.Misc.Export>" %>
<form class="popup export" data-target="<%= Model.ExptTarget %>">
    <h3>Export <%= Model.ExptTargetDisplay %></h3>
    <label><input type="radio" name="expMode" value="0" <%= Model.ExptMode == Proxy.Common.Enums.ExportMode.New ? "checked" : "" %> /> Shown columns</label>
    <label><input type="radio" name="expMode" value="1" <%= Model.ExptMode == Proxy.Common.Enums.ExportMode.All ? "checked" : "" %> /> All columns</label>
    <label><input type="radio" name="expType" value="<%= 1 - Model.CsvValue %>" <%= Model.ExptTo == Proxy.Common.Enums.ExportTo.ExcelXSSF ? "checked" : "" %> /> Excel</label>
    <label><input type="radio" name="expType" value="<%= Model.CsvValue %>" <%= Model.ExptTo == Proxy.Common.Enums.ExportTo.CSV ? "checked" : "" %> /> CSV</label>
    <label><input type="radio" name="expPage" value="<%= Model.CurrentPageValue %>" <%= Model.ExptPage == Proxy.Common.Enums.ExportPage.FirstPage ? "checked" : "" %> /> Current page</label>
    <label><input type="radio" name="expPage" value="<%= 1 - Model.CurrentPageValue %>" <%= Model.ExptPage == Proxy.Common.Enums.ExportPage.AllPages ? "checked" : "" %> /> All pages</label>
    <button type="submit">Export</button> <button type="button" onclick="this.parentNode.remove()">Cancel</button>
</form>
