using System.Linq;
using System.Web.Mvc;
using BrineLio.Controllers;
using BrineLio.Core;
using Proxy.Common.Enums;
using Proxy.Entity.Web;
using Xunit;

namespace BrineLio.Tests
{
    [Collection("Console")]
    public class ConsoleTests
    {
        private readonly Database m_Db;

        public ConsoleTests(Database db)
        {
            m_Db = db;
        }

        [Fact]
        public void SignInBuildsTheSessionAndHomeShowsTheDashboard()
        {
            var console = new Console("alice@corp.example.com");
            Assert.Equal("~/Views/Account/LogOn.aspx", ((ViewResult)console.Request<HomeController>("Home").Index()).ViewName);

            GatewayContext gateway = console.SignIn();

            Assert.Equal(UserCategoryEnum.SystemAdministrator, gateway.UserCategory);
            Assert.Equal("~/Views/Home/Index.aspx", ((ViewResult)console.Request<HomeController>("Home").Index()).ViewName);
        }
    }
}
