// Stand-in for Microsoft.Owin.Host.SystemWeb: runs the [assembly: OwinStartup] class once and the
// OWIN pipeline on every request, before MVC; a request the pipeline answers goes no further.
// At the end of each request the sign-in handlers it reached may turn a 401 or a sign-out into a redirect.
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using System.Web.Compilation;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Owin;

namespace Microsoft.Owin.Host.SystemWeb
{
    public class OwinHttpModule : IHttpModule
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
            AddPipelineStage(application, new EventHandlerTaskAsyncHelper(RunPipeline));
            application.PreRequestHandlerExecute += (s, e) => SyncPrincipal(((HttpApplication)s).Context);
            application.EndRequest += (s, e) => Challenge(((HttpApplication)s).Context);
        }

        /// <summary>Runs the pipeline at authentication, before MVC.</summary>
        protected virtual void AddPipelineStage(HttpApplication application, EventHandlerTaskAsyncHelper helper)
        {
            // Katana runs the pipeline at PreHandlerExecute unless stage markers move it; here it
            // always runs at AuthenticateRequest.
            application.AddOnAuthenticateRequestAsync(helper.BeginEventHandler, helper.EndEventHandler);
            application.PostAuthenticateRequest += (s, e) => SyncPrincipal(((HttpApplication)s).Context);
        }

        private static OwinMiddleware BuildPipeline()
        {
            // Only the OwinStartup attribute is consulted; Katana also honours the owin:appStartup
            // setting and a class named Startup.
            var startup = BuildManager.GetReferencedAssemblies().Cast<Assembly>()
                .Select(a => a.GetCustomAttribute<OwinStartupAttribute>()).FirstOrDefault(a => a != null);
            var app = new AppBuilder();
            if (startup != null)
            {
                object instance = Activator.CreateInstance(startup.StartupType);
                startup.StartupType.GetMethod("Configuration").Invoke(instance, new object[] { app });
            }
            return app.Build(new PassThrough());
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

        private static void Challenge(HttpContext context) => AuthenticationHandlers.Challenge(OwinContext.For(new HttpContextWrapper(context)));

        public void Dispose() { }

        private class PassThrough : OwinMiddleware
        {
            public PassThrough() : base(null) { }
            public override Task Invoke(IOwinContext context)
            {
                context.Environment[PassedKey] = true;
                return Task.FromResult(0);
            }
        }
    }
}
