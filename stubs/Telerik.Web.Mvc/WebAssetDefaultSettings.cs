// Stand-in for Telerik.Web.Mvc: callers use this type only to find the assembly and its version,
// which names the folder of the Telerik scripts (~/Scripts/<major.minor.build>/).
namespace Telerik.Web.Mvc
{
    public static class WebAssetDefaultSettings
    {
    }
}
