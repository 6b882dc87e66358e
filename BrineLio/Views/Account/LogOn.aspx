<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title><%: SiteManager.ProductName() %></title><link href="/Content/site.css" rel="stylesheet" /></head>
<body>
    <h1><%: SiteManager.ProductName() %></h1>
    <%-- Signed in at the identity manager, not yet at the gateway: completes the log-on (LogonController.CompleteLogOn). --%>
    <form id="logon" method="post" action="/Logon/CompleteLogOn">
        <%= Html.AntiForgeryToken() %>
        <input type="hidden" name="ct" id="ct" />
        <input type="hidden" name="co" value="0" />
        <input type="hidden" name="wrc" id="wrc" value="0" />
        <input type="hidden" name="uach" value="" />
        <p>Signing in...</p>
        <noscript><button type="submit">Continue</button></noscript>
    </form>
    <script>
        document.getElementById('ct').value = -new Date().getTimezoneOffset();
        document.getElementById('wrc').value = window.WebSocket && document.createElement('canvas').getContext ? 1 : 0; // the in-browser connection window
        document.getElementById('logon').submit();
    </script>
</body>
</html>
