using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;

namespace BrineLio.Core.Helpers
{
    public static class HtmlHelpers
    {
        /// <summary>
        /// Throws if input is null. Returns input unchanged when it fits; otherwise keeps length
        /// characters and adds "...", for example "abcdef" with length 3 gives "abc...". A negative
        /// length throws.
        /// </summary>
        public static string Truncate(this HtmlHelper helper, string input, int length)
        {
            if (input.Length <= length)
                return input;
            else
                return input.Substring(0, length) + "...";
        }

        // Gets the proper html attributes for textboxes
        public static object TextBoxHtmlAttributes(bool hasPermission, string baseClass, string id)
        {
            // Without permission the box is both disabled and readonly and gets the
            // k-state-disabled class. Note the two spaces before the class name.
            if (!hasPermission)
                return new { @class = baseClass + "  k-state-disabled ", id, disabled = "disabled", @readonly="readonly" };
            else
                return new { @class = baseClass, id };
        }

        // Gets the proper html attributes for textboxes
        // Some textboxes need a second level of permissions. For instance, to disable the field
        // "Where in Policy" we need the view permission and the admin permissison.
        // This function makes it possibe to enable only the first level of permissions.
        public static object TextBoxHtmlAttributes(bool hasPermission, bool secondaryPermission, string baseClass, string id)
        {
            // With only the first permission the box stays enabled but readonly. The disabled
            // styling is used only when the first permission is missing, whatever
            // secondaryPermission is.
            if (hasPermission)
            {
                if (secondaryPermission)
                {
                    return new { @class = baseClass, id };
                }
                else
                {
                    return new { @class = baseClass, id, @readonly = "readonly" };
                }
            }
            else
            {
                return new { @class = baseClass + "  k-state-disabled ", id, disabled = "disabled", @readonly="readonly" };
            }
        }
    }
}
