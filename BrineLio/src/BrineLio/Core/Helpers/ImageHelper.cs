/*
 * Builds an HTML img element as a string for MVC views. The shorter overload passes null
 * attributes to the full one. The full overload resolves the URL against the current request, then
 * sets id, src and alt. It merges any extra attributes from an anonymous object before rendering a
 * self-closing tag.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;

namespace BrineLio.Core.Helpers
{
    public static class ImageHelper
    {
        public static string Image(this System.Web.Mvc.HtmlHelper helper, string id, string url, string alternateText)
        {
            return Image(helper, id, url, alternateText, null);
        }

        public static string Image(this System.Web.Mvc.HtmlHelper helper, string id, string url, string alternateText, object htmlAttributes)
        {
            UrlHelper urlHelper = new UrlHelper(helper.ViewContext.RequestContext);

            // Create tag builder
            var builder = new TagBuilder("img");

            // Create valid id
            builder.GenerateId(id);

            // Add attributes
            builder.MergeAttribute("src", urlHelper.Content(url));
            builder.MergeAttribute("alt", alternateText);
            // Extra attributes are merged without replacing existing keys, so an src or alt given
            // here does not override the values set above.
            builder.MergeAttributes(new System.Web.Routing.RouteValueDictionary(htmlAttributes));

            // Render tag
            return builder.ToString(TagRenderMode.SelfClosing);
        }
    }
}
