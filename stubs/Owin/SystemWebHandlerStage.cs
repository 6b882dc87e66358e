// Stand-in for Katana's default integrated-pipeline stage: OwinHandlerStageModule runs the same
// [assembly: OwinStartup] pipeline as OwinHttpModule, but just before the request handler (after
// session state is acquired), as Katana does for middleware without a stage marker. Applications
// whose sign-in notifications use the session register this module instead of OwinHttpModule.
using System.Web;

namespace Microsoft.Owin.Host.SystemWeb
{
    public class OwinHandlerStageModule : OwinHttpModule
    {
        protected override void AddPipelineStage(HttpApplication application, EventHandlerTaskAsyncHelper helper)
        {
            application.AddOnPostAcquireRequestStateAsync(helper.BeginEventHandler, helper.EndEventHandler);
        }
    }
}
