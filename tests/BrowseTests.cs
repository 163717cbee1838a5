/*
 * Checks the explorer listing as signed-in normal users see it: paging, the file filter and
 * confinement to the user's root folder. Each test makes its own user and folder on the shared
 * site, and reads the listed files back from the page's SubFile checkbox values.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace FilesNet.Tests
{
    [Collection("site")]
    public class BrowseTests
    {
        readonly Site site;
        public BrowseTests(Site site) { this.site = site; }

        /// <summary>
        /// Returns the value of every SubFile input in page order, or an empty array when the page
        /// lists no files.
        /// </summary>
        static string[] Files(string page)
        {
            return Regex.Matches(page, "name=\"SubFile\" value=\"([^\"]+)\"").Select(m => m.Groups[1].Value).ToArray();
        }

        /// <summary>
        /// Creates the user with root "/name/", then writes each file with its own name as its
        /// contents.
        /// </summary>
        Browser UserWithFiles(string user, params string[] names)
        {
            var browser = site.AddUser(user, "/" + user + "/");
            foreach (var name in names) File.WriteAllText(site.PathOf(user + "/" + name), name);
            return browser;
        }

        [Fact]
        public void FilesArePagedByTheUsersPageSize()
        {
            var browser = UserWithFiles("pager", "a1.txt", "b2.txt", "c3.txt", "d4.txt", "f5.txt");
            var first = Files(Browser.Text(browser.Get("FilesExplorer.aspx?path=/pager/")));
            var second = Files(Browser.Text(browser.Get("FilesExplorer.aspx?path=/pager/&f=2")));
            Assert.Equal(3, first.Length);
            Assert.Equal(2, second.Length);
            // Sorting the two pages together must give all five names, so no file is lost or shown
            // on both pages.
            Assert.Equal(new[] { "a1.txt", "b2.txt", "c3.txt", "d4.txt", "f5.txt" }, first.Concat(second).OrderBy(n => n));
            Assert.Equal(first, Files(Browser.Text(browser.Get("FilesExplorer.aspx?path=/pager/&d=0&f=0"))));
        }

        [Fact]
        public void FileFilterListsOnlyMatchingFiles()
        {
            var browser = UserWithFiles("filter", "a1.txt", "b2.htm");
            Assert.Equal(new[] { "a1.txt" }, Files(Browser.Text(browser.Get("FilesExplorer.aspx?path=/filter/&FileFilter=*.txt"))));
        }

        [Fact]
        public void UserIsKeptInsideItsRoot()
        {
            var browser = UserWithFiles("rooted", "a1.txt");
            var page = Browser.Text(browser.Get("FilesExplorer.aspx?path=/"));
            Assert.Contains("当前目录：/rooted/", page);
            Assert.Equal(new[] { "a1.txt" }, Files(page));
            // The site root lists the skin folder, so its absence shows that the user got its own
            // folder instead of the root.
            Assert.DoesNotContain("[skin]", page);
            Directory.CreateDirectory(site.PathOf("rootedsibling"));
            var sibling = site.AddUser("rootedsib", "/rooted");
            // The root "/rooted" is a string prefix of "/rootedsibling/", yet asking for the
            // sibling must still leave the user in "/rooted/".
            Assert.Contains("当前目录：/rooted/", Browser.Text(sibling.Get("FilesExplorer.aspx?path=/rootedsibling/")));
        }
    }
}
