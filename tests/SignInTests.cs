/*
 * Checks sign-in, the session check that sends a visitor to FilesLogin.aspx and back, sign-out,
 * and the picture code on a site of its own with EnableLoginCode set. The admin signs in with the
 * default admin and admin888 from Browser.SignIn.
 */
using System.Collections.Generic;
using System.Net;
using Xunit;

namespace FilesNet.Tests
{
    [Collection("site")]
    public class SignInTests
    {
        readonly Site site;
        public SignInTests(Site site) { this.site = site; }

        [Fact]
        public void AdminSignsInAndLandsOnTheSiteRoot()
        {
            var browser = new Browser(site);
            // Follow walks the redirects after the sign-in post; the admin lands on the site root,
            // whose listing shows the skin folder.
            var (url, page) = browser.Follow(browser.SignIn());
            Assert.Equal("/FilesExplorer.aspx?path=%2F", url);
            Assert.Contains("[skin]", page);
            Assert.Contains("FilesExplorer.aspx", page);
        }

        [Fact]
        public void WrongPasswordEndsAtErrLoginIn()
        {
            var browser = new Browser(site);
            var (url, page) = browser.Follow(browser.SignIn("admin", "admin999"));
            Assert.StartsWith("/FilesErrInfo.aspx?e=errLoginIn", url);
            Assert.Contains("用户名或密码错误", page);
        }

        [Fact]
        public void EmptyUserNameLeavesTheFormOnScreen()
        {
            // An empty user name gives a 200 with the form again instead of a redirect.
            var response = new Browser(site).SignIn("", "admin888");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("name=\"UserName\"", Browser.Text(response));
        }

        [Fact]
        public void SessionCheckSendsToSignInAndBack()
        {
            var browser = new Browser(site);
            var response = browser.Get("FilesExplorer.aspx?path=/skin/");
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            string signIn = Browser.Location(response);
            Assert.StartsWith("/FilesLogin.aspx?ref=", signIn);
            // Posting the sign-in to the redirect's own URL, with its ref, must send the visitor
            // back to the page it first asked for.
            response = browser.Post(signIn, "UserName", "admin", "UserPwd", "admin888");
            Assert.Equal("/FilesExplorer.aspx?path=/skin/", Browser.Location(response));
            Assert.Contains("[default]", Browser.Text(browser.Get(Browser.Location(response))));
        }

        [Fact]
        public void SignOutEndsTheSessionAndForgetsCopiedItems()
        {
            var browser = new Browser(site);
            browser.SignIn();
            browser.Post("FilesOper.aspx?path=/", "act", "copy", "SubDir", "skin");
            Assert.Contains("value=\"paste\"", Browser.Text(browser.Get("FilesExplorer.aspx?path=/")));
            Assert.Contains("重新登录", Browser.Text(browser.Get("FilesLoginOut.aspx")));
            // After sign-out the explorer redirects to sign-in. A new sign-in must start with no
            // copied items, so the paste button is gone.
            Assert.StartsWith("/FilesLogin.aspx", Browser.Location(browser.Get("FilesExplorer.aspx")));
            browser.SignIn();
            Assert.DoesNotContain("value=\"paste\"", Browser.Text(browser.Get("FilesExplorer.aspx?path=/")));
        }
    }

    /// <summary>
    /// The Web.config of this copy has EnableLoginCode set to 1. As a class fixture outside the
    /// "site" collection, it runs its own server apart from the shared one.
    /// </summary>
    public class LoginCodeSite : Site
    {
        public LoginCodeSite() : base(new Dictionary<string, string> { ["EnableLoginCode"] = "1" }) { }
    }

    public class LoginCodeTests : IClassFixture<LoginCodeSite>
    {
        readonly Site site;
        public LoginCodeTests(LoginCodeSite site) { this.site = site; }

        [Fact]
        public void PictureCodeIsAGifAndAWrongCodeEndsAtErrLoginCode()
        {
            var browser = new Browser(site);
            var picture = browser.Get("FilesRndCode.aspx?n=4");
            Assert.Equal("image/gif", picture.Content.Headers.ContentType.MediaType);
            // The first four bytes must be the GIF signature.
            Assert.Equal("GIF8", System.Text.Encoding.ASCII.GetString(picture.Content.ReadAsByteArrayAsync().Result, 0, 4));
            // A LoginCode of "1" is posted without reading the picture. The sign-in must end at
            // errLoginCode even though the name and password are right.
            var response = browser.Post("FilesLogin.aspx", "UserName", "admin", "UserPwd", "admin888", "LoginCode", "1");
            Assert.StartsWith("/FilesErrInfo.aspx?e=errLoginCode", Browser.Location(response));
        }
    }
}
