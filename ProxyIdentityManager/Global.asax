<%@ Application Codebehind="src/Global.asax.cs" Inherits="ProxyIdentityManager.MvcApplication" Language="C#" %>
