/*
 * Checks the error page's message and back link, the notice it gives for a request with a
 * non-loopback Host, and the skin cookie set by FilesSkinSet.aspx.
 */
using System.Linq;
using System.Net;
using Xunit;

namespace FilesNet.Tests
{
    [Collection("site")]
    public class SiteTests
    {
        readonly Site site;
        public SiteTests(Site site) { this.site = site; }

        [Fact]
        public void ErrorPageSaysWhatTheCodeMeansAndLinksBack()
        {
            var page = Browser.Text(new Browser(site).Get("FilesErrInfo.aspx?e=errPath&ref=FilesExplorer.aspx"));
            Assert.Contains("你访问的路径不正确", page);
            Assert.Contains("href=\"FilesExplorer.aspx\"", page);
        }

        [Fact]
        public void HostWithoutLicenceGetsTheTrialNoticeAndLoopbackThePage()
        {
            var browser = new Browser(site);
            // The connection is the same and only the Host header differs: the remote name gets
            // the notice instead of the error text, and loopback gets the reverse.
            var remote = browser.Get("FilesErrInfo.aspx?e=errPath", "files.example.org");
            Assert.Equal(HttpStatusCode.OK, remote.StatusCode);
            Assert.Contains("已超过系统试用期", Browser.Text(remote));
            Assert.DoesNotContain("你访问的路径不正确", Browser.Text(remote));
            var local = Browser.Text(browser.Get("FilesErrInfo.aspx?e=errPath"));
            Assert.Contains("你访问的路径不正确", local);
            Assert.DoesNotContain("已超过系统试用期", local);
        }

        [Fact]
        public void SkinChoiceSetsTheCookieClampedToTheSkinsThereAre()
        {
            // Skin 5 is asked for, and the cookie must come back as skin=0.
            var response = new Browser(site).Get("FilesSkinSet.aspx?act=setSkin&id=5");
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            Assert.Contains(response.Headers.GetValues("Set-Cookie"), c => c.StartsWith("FilesNetInfo=skin=0;"));
        }
    }
}
