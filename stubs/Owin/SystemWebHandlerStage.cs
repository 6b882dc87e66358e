// Stand-in for Katana's default integrated-pipeline stage: OwinHandlerStageModule runs the same
// [assembly: OwinStartup] pipeline as OwinHttpModule, but just before the request handler (after
// session state is acquired), as Katana does for middleware without a stage marker. Applications
// whose sign-in notifications use the session register this module instead of OwinHttpModule.
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Owin.Security;

namespace Microsoft.Owin.Host.SystemWeb
{
    public class OwinHandlerStageModule : IHttpModule
    {
        private static readonly object sync_ = new object();
        private static OwinMiddleware pipeline_;
        private const string PassedKey = "owin.PassedThrough";

        public void Init(HttpApplication application)
        {
            lock (sync_)
            {
                if (pipeline_ == null)
                    pipeline_ = BuildPipeline();
            }
            var helper = new EventHandlerTaskAsyncHelper(RunPipeline);
            application.AddOnPostAcquireRequestStateAsync(helper.BeginEventHandler, helper.EndEventHandler);
            application.PreRequestHandlerExecute += (s, e) => SyncPrincipal(((HttpApplication)s).Context);
            application.EndRequest += (s, e) => Challenge(((HttpApplication)s).Context);
        }

        private static OwinMiddleware BuildPipeline()
        {
            var startup = System.Web.Compilation.BuildManager.GetReferencedAssemblies().Cast<Assembly>()
                .Select(a => a.GetCustomAttribute<OwinStartupAttribute>()).FirstOrDefault(a => a != null);
            var app = new global::Owin.AppBuilder();
            if (startup != null)
                startup.StartupType.GetMethod("Configuration").Invoke(Activator.CreateInstance(startup.StartupType), new object[] { app });
            return app.Build(new PassThrough());
        }

        private class PassThrough : OwinMiddleware
        {
            public PassThrough() : base(null) { }
            public override Task Invoke(IOwinContext context)
            {
                context.Environment[PassedKey] = true;
                return Task.FromResult(0);
            }
        }

        private static void SyncPrincipal(HttpContext context)
        {
            if (context.User != null)
                System.Threading.Thread.CurrentPrincipal = context.User;
        }

        private async Task RunPipeline(object sender, EventArgs e)
        {
            var application = (HttpApplication)sender;
            var owin = OwinContext.For(new HttpContextWrapper(application.Context));
            await pipeline_.Invoke(owin);
            if (!owin.Environment.ContainsKey(PassedKey))
                application.CompleteRequest();
        }

        private static void Challenge(HttpContext context)
        {
            var owin = OwinContext.For(new HttpContextWrapper(context));
            foreach (var handler in AuthenticationHandlers.All)
                if (handler.Challenge(owin))
                    return;
        }

        public void Dispose() { }
    }
}
