using System.Web.Mvc;
using Xunit;

namespace BrineLioRoot.Tests
{
    public partial class HomeControllerTests
    {
        [Fact]
        public void HeadlessChromiumIsASupportedChrome()
        {
            var result = (JsonResult)m_Site.Controller("Mozilla/5.0 (X11; Linux x86_64) AppleWebKit/537.36 (KHTML, like Gecko) HeadlessChrome/156.0.0.0 Safari/537.36").DisplayBanner(false, false);

            Assert.DoesNotContain("is not supported", (string)result.Data);
        }
    }
}
