using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace FilesNet.Tests
{
    /// <summary>
    /// Tests in the "site" collection share one Site fixture, and xUnit runs them one after
    /// another. Users added here persist across tests, so each test uses its own user ids.
    /// </summary>
    [Collection("site")]
    public class UserTests
    {
        readonly Site site;
        public UserTests(Site site) { this.site = site; }


        /// <summary>
        /// Posts the add-user form with the fixed password "password1" and file type "txt". The
        /// root and default directories fall back to "/id/", so Add(admin, "added") sends "/added/"
        /// for both. The raw response is returned so callers can check either the redirect or the
        /// error text.
        /// </summary>
        static System.Net.Http.HttpResponseMessage Add(Browser admin, string id, string root = null, string defaultDir = null)
        {
            return admin.Post("FilesUserAdd.aspx?p=1", "UserID", id, "UserPwd", "password1", "UserFileType", "txt",
                "UserRootDir", root ?? "/" + id + "/", "UserDefaultDir", defaultDir ?? "/" + id + "/", "MaxFileSize", "50", "DirPageSize", "10", "FilePageSize", "10");
        }

        /// <summary>
        /// Collects the value of every input named UserID, one per listed user row, in page order.
        /// </summary>
        static string[] Listed(string page)
        {
            return Regex.Matches(page, "name=\"UserID\" value=\"([^\"]+)\"").Select(m => m.Groups[1].Value).ToArray();
        }

        static string[] Pages(Browser admin)
        {
            // Reads the total page count from the pager on page 1, then fetches pages 1 through
            // that count. If the pager text is missing, the group is empty and int.Parse throws.
            int count = int.Parse(Regex.Match(Browser.Text(admin.Get("FilesUser.aspx?p=1")), "第 1/(\\d+) 页").Groups[1].Value);
            return Enumerable.Range(1, count).Select(p => Browser.Text(admin.Get("FilesUser.aspx?p=" + p))).ToArray();
        }

        static int Count(Browser admin)
        {
            // Parses the total user count that page 1 of the list shows.
            return int.Parse(Regex.Match(Browser.Text(admin.Get("FilesUser.aspx?p=1")), "共 (\\d+) 个用户").Groups[1].Value);
        }

        bool SignsIn(string id, string password)
        {
            // A fresh Browser keeps this sign-in separate from the caller's session. Success means
            // a redirect to the explorer page.
            return Browser.Location(new Browser(site).SignIn(id, password)).StartsWith("/FilesExplorer.aspx");
        }

        [Fact]
        public void AdminAddsAUserWhoCanThenSignIn()
        {
            var admin = Browser.Admin(site);
            Assert.Equal("/FilesUser.aspx?p=1", Browser.Location(Add(admin, "added")));
            Assert.True(SignsIn("added", "password1"));
            // "ab" is two characters, below the three-character minimum, so the form is shown
            // again with the error and no account exists.
            var page = Browser.Text(Add(admin, "ab"));
            Assert.Contains("用户名只能由3到12个英文", page);
            Assert.False(SignsIn("ab", "password1"));
            // The default directory "/sibling/" does not lie under the root "/sib", so the add is
            // rejected.
            Assert.Contains("用户默认目录必须是用户管理目录的一部分", Browser.Text(Add(admin, "sibling", "/sib", "/sibling/")));
        }

        [Fact]
        public void ListIsPagedAndDeletesTheCheckedUsers()
        {
            var admin = new Browser(site);
            admin.Get("FilesLoginOut.aspx");
            admin.SignIn();
            foreach (var id in new[] { "listed1", "listed2", "listed3" }) Add(admin, id);
            var pages = Pages(admin).Select(Listed).ToList();
            // Every page except the last must hold exactly two users.
            Assert.True(pages.Count > 1);
            Assert.All(pages.Take(pages.Count - 1), l => Assert.Equal(2, l.Length));
            // Equal distinct and total counts mean that no user appears on two pages.
            Assert.Equal(pages.SelectMany(l => l).Distinct().Count(), pages.Sum(l => l.Length));
            Assert.Contains("listed3", pages.Last());
            Assert.Contains("admin", Listed(Browser.Text(admin.Get("FilesUser.aspx?p=1"))));
            int before = Count(admin);
            // Repeating the UserID field checks two boxes. Posting the list form deletes both
            // users, so the count drops by exactly 2.
            admin.Post("FilesUser.aspx?p=1", "UserID", "listed1", "UserID", "listed2");
            Assert.Equal(before - 2, Count(admin));
            Assert.False(SignsIn("listed1", "password1"));
            Assert.False(SignsIn("listed2", "password1"));
            Assert.True(SignsIn("listed3", "password1"));
        }

        [Fact]
        public void AdminChangesAUsersRootAndFileTypes()
        {
            var admin = Browser.Admin(site);
            Add(admin, "changed");
            Assert.Contains("value=\"/changed/\"", Browser.Text(admin.Get("FilesUserModify.aspx?id=changed&p=1")));
            var response = admin.Post("FilesUserModify.aspx?p=1", "UserID", "changed", "UserPwd", "", "UserFileType", "txt|jpg",
                "UserRootDir", "/moved/", "UserDefaultDir", "/moved/", "MaxFileSize", "50", "DirPageSize", "10", "FilePageSize", "10");
            Assert.Equal("/FilesUser.aspx?p=1", Browser.Location(response));
            var pages = string.Concat(Pages(admin));
            // The list row must show, in order, the id, the role, the file types (with the pipe
            // escaped) and the new root.
            Assert.Matches("<td>changed</td>\\s*<td>普通用户</td>\\s*<td>txt\\|jpg</td>\\s*<td>/moved/</td>", pages);
            // An unknown id redirects to the error page instead of showing an empty form.
            Assert.StartsWith("/FilesErrInfo.aspx?e=userNotExist", Browser.Location(admin.Get("FilesUserModify.aspx?id=nobody&p=1")));
        }

        [Fact]
        public void UserChangesItsPasswordOnlyWithTheRightOldOne()
        {
            Add(Browser.Admin(site), "config");
            var user = new Browser(site);
            user.SignIn("config", "password1");
            Assert.Contains("用户名：config", Browser.Text(user.Get("FilesUserConfig.aspx")));
            string[] form = { "UserPwd", "password2", "UserDefaultDir", "/config/", "MaxFileSize", "99999", "DirPageSize", "10", "FilePageSize", "10" };
            // A wrong old password makes the whole update fail, and password1 still works
            // afterwards.
            Assert.Contains("修改资料失败", Browser.Text(user.Post("FilesUserConfig.aspx", form.Concat(new[] { "UserPwdOld", "wrongpass" }).ToArray())));
            Assert.True(SignsIn("config", "password1"));
            Assert.Contains("修改资料成功", Browser.Text(user.Post("FilesUserConfig.aspx", form.Concat(new[] { "UserPwdOld", "password1" }).ToArray())));
            Assert.True(SignsIn("config", "password2"));
            Assert.False(SignsIn("config", "password1"));
            // The user submitted MaxFileSize 99999, but the fifth cell of the admin list still
            // shows 50.
            Assert.Matches("<td>config</td>(\\s*<td>[^<]*</td>){3}\\s*<td>50</td>", string.Concat(Pages(Browser.Admin(site))));
        }

        [Fact]
        public void NormalUserCannotManageUsers()
        {
            var user = site.AddUser("normal", "/normal/");
            // A user without admin rights who opens the list is redirected to the authorization
            // error.
            Assert.StartsWith("/FilesErrInfo.aspx?e=noUserAuthorization", Browser.Location(user.Get("FilesUser.aspx")));
        }
    }
}
