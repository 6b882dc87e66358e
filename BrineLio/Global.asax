<%@ Application Codebehind="src/Global.asax.cs" Inherits="BrineLio.MvcApplication" Language="C#" %>
