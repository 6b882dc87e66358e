<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.ProxyMenu>" %>
<ul class="menu <%: Model.MenuClass %>">
<% foreach (var link in Model.MenuLinks) { if (!link.IsEnabled && link.HideWhenDisabled) continue; %>
    <li class="<%: link.Class %>">
        <% if (link.LinkAction == "Toggle") { %><button type="button" class="toggle" onclick="this.closest('ul').classList.toggle('collapsed')"><%: link.LinkText %></button><% } else if (link.IsEnabled) { %><a href="<%: Url.Action(link.LinkAction, link.LinkController) %>"><%: link.LinkText %></a><% } else { %><span class="disabled"><%: link.LinkText %></span><% } %>
        <% if (link.SubMenuLinks != null) { %>
        <ul class="submenu">
            <% foreach (var sub in link.SubMenuLinks) { if (!sub.IsEnabled && sub.HideWhenDisabled) continue; %>
            <li class="<%: sub.Class %>"><% if (sub.IsEnabled) { %><a href="<%: Url.Action(sub.LinkAction, sub.LinkController) %>"><%: sub.LinkText %></a><% } else { %><span class="disabled"><%: sub.LinkText %></span><% } %></li>
            <% } %>
        </ul>
        <% } %>
    </li>
<% } %>
</ul>
<a href="#" class="about" data-action="<%: Url.Action("About", "Home") %>" data-method="get">About</a>
<script src="/Scripts/proxy.popups.js" data-suspend-warning="<%= ViewData["AutoSuspendWarning"] %>" data-suspend-timeout="<%= ViewData["AutoSuspendTimeout"] %>" data-logout-timeout="<%= ViewData["AutoLogoutTimeout"] %>"></script>
