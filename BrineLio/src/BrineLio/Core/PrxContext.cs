/*
 * Wraps the current ASP.NET HttpContext and caches one wrapper per request in HttpContext.Items,
 * so Current returns the same instance throughout a request. Its properties pass through request
 * and user data, while GatewayManager is kept in session state so it lasts across requests.
 */
using Proxy.SDK;
using System.Security.Principal;
using System.Web;
using System.Web.Routing;

namespace BrineLio.Core
{
	public class PrxContext
	{
		private HttpContext m_httpContext = null;

		public HttpContext HttpContext
		{
			get
			{
				return m_httpContext;
			}
		}

		public PrxContext(HttpContext httpContext)
		{
			m_httpContext = httpContext;
		}

		public static PrxContext Current
		{
			get
			{
				string PRX_CONTEXT = "prx_context";

				// Throws if there is no current HttpContext; otherwise the first call in a request
				// creates and stores the wrapper.
				PrxContext context = HttpContext.Current.Items[PRX_CONTEXT] as PrxContext;

				if (context == null)
				{
					context = new PrxContext(HttpContext.Current);

					HttpContext.Current.Items.Add(PRX_CONTEXT, context);
				}

				return context;
			}
		}

		public string ApplicationPath
		{
			get
			{
				return this.m_httpContext.Request.ApplicationPath;
			}
		}

		public IPrincipal User
		{
			get
			{
				return this.m_httpContext.User;
			}
		}

		public string UserName
		{
			get
			{
				// Throws when User is null.
				return this.m_httpContext.User.Identity.Name;
			}
		}

		public RequestContext RequestContext
		{
			get
			{
				return this.m_httpContext.Request.RequestContext;
			}
		}

		public string RequestPath
		{
			get
			{
				return this.m_httpContext.Request.Path;
			}
		}
		
		public GatewayManager GatewayManager
		{
			get
			{
				// A missing manager is only logged; the getter still returns null, so callers must
				// check.
				if (this.m_httpContext.Session["GATEWAYMANAGER"] == null)
				{
					SiteManager.PrxLog.WriteWarning("GatewayManager Instance is null");
				}
				
				return (GatewayManager)this.m_httpContext.Session["GATEWAYMANAGER"];
			}

			set
			{
				this.m_httpContext.Session["GATEWAYMANAGER"] = value;
			}
		}
	}
}
