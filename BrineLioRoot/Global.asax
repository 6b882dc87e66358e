<%@ Application Codebehind="src/Global.asax.cs" Inherits="BrineLioRoot.MvcApplication" Language="C#" %>
