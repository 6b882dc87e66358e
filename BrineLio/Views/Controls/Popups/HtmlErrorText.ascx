<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<BrineLio.Models.Misc.ErrorData>" %>
<div class="popup error"><p><%= Model.Message %></p><button type="button" onclick="this.parentNode.remove()">Close</button></div>
