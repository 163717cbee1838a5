/*
 * Drives FilesOper, FilesEdit, FilesUpload and FilesDown as the admin or as new normal users, and
 * checks the result on disk under the site copy. Operations go in as GET query strings or form
 * posts whose act field picks the operation. Copy and cut keep the checked items in the session,
 * and a later paste post to another path applies them. Refusals are read from the redirect to
 * FilesErrInfo.aspx and its e code. Each test uses its own folder and user names because the site
 * and its files are shared with the other classes of the "site" collection.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using Xunit;

namespace FilesNet.Tests
{
    [Collection("site")]
    public class FileOperTests
    {
        readonly Site site;
        public FileOperTests(Site site) { this.site = site; }

        /// <summary>
        /// Creates the folder under the site root if needed and returns its full path; nested names
        /// such as "sibcopy/a" create their parents too.
        /// </summary>
        string Folder(string name)
        {
            Directory.CreateDirectory(site.PathOf(name));
            return site.PathOf(name);
        }

        [Fact]
        public void CreateRenameAndDeleteFilesAndFolders()
        {
            string dir = Folder("ops");
            var admin = Browser.Admin(site);
            // creFile and creDir take the new name from key; ren and renDir also take newName; del
            // and delDir remove the item named by key.
            Assert.Contains("操作已完成", Browser.Text(admin.Get("FilesOper.aspx?path=/ops/&act=creFile&key=a.txt")));
            admin.Get("FilesOper.aspx?path=/ops/&act=creDir&key=d");
            Assert.True(File.Exists(dir + "/a.txt") && Directory.Exists(dir + "/d"));
            admin.Get("FilesOper.aspx?path=/ops/&act=ren&key=a.txt&newName=b.txt");
            admin.Get("FilesOper.aspx?path=/ops/&act=renDir&key=d&newName=e");
            Assert.Equal(new[] { "b.txt" }, Directory.GetFiles(dir).Select(Path.GetFileName));
            Assert.Equal(new[] { "e" }, Directory.GetDirectories(dir).Select(Path.GetFileName));
            admin.Get("FilesOper.aspx?path=/ops/&act=del&key=b.txt");
            admin.Get("FilesOper.aspx?path=/ops/&act=delDir&key=e");
            Assert.Empty(Directory.GetFileSystemEntries(dir));
        }

        [Fact]
        public void CreatingAFileThatExistsKeepsItAndShowsAnError()
        {
            File.WriteAllText(Folder("exists") + "/a.txt", "kept");
            var response = Browser.Admin(site).Get("FilesOper.aspx?path=/exists/&act=creFile&key=a.txt");
            Assert.StartsWith("/FilesErrInfo.aspx?e=", Browser.Location(response));
            Assert.Equal("kept", File.ReadAllText(site.PathOf("exists/a.txt")));
        }

        [Fact]
        public void CreatingAFileInAReadOnlyFolderLeavesItReadOnly()
        {
            var dir = new DirectoryInfo(Folder("readonly"));
            dir.Attributes |= FileAttributes.ReadOnly;
            Browser.Admin(site).Get("FilesOper.aspx?path=/readonly/&act=creFile&key=a.txt");
            // Refresh rereads the attributes after the request. The flag is saved and cleared
            // before asserting, so a failing assertion still leaves a folder that the site's
            // cleanup can delete.
            dir.Refresh();
            var attributes = dir.Attributes;
            dir.Attributes &= ~FileAttributes.ReadOnly;
            Assert.True(File.Exists(dir.FullName + "/a.txt"));
            Assert.True(attributes.HasFlag(FileAttributes.ReadOnly));
        }

        /// <summary>
        /// Shared body of the copy and cut tests: a file with a comma in its name and a nested
        /// folder are checked in one post and pasted into a second folder; the source must survive
        /// only for copy.
        /// </summary>
        void CheckedItems(string act)
        {
            string from = Folder(act + "from"), to = Folder(act + "to");
            File.WriteAllText(from + "/a,e.txt", "file");
            Directory.CreateDirectory(from + "/sub/deep");
            File.WriteAllText(from + "/sub/deep/b.txt", "deep");
            var admin = Browser.Admin(site);
            admin.Post("FilesOper.aspx?path=/" + act + "from/", "act", act, "SubDir", "sub", "SubFile", "aecmaeslf.txt");
            // The explorer shows a paste button once the session holds checked items.
            Assert.Contains("value=\"paste\"", Browser.Text(admin.Get("FilesExplorer.aspx?path=/" + act + "to/")));
            // A file with the posted SubFile name is put in the target with other contents before
            // the paste; the checks after it look only at a,e.txt, the nested file and the source.
            File.WriteAllText(to + "/aecmaeslf.txt", "other");
            admin.Post("FilesOper.aspx?path=/" + act + "to/", "act", "paste");
            Assert.Equal("file", File.ReadAllText(to + "/a,e.txt"));
            Assert.Equal("deep", File.ReadAllText(to + "/sub/deep/b.txt"));
            Assert.Equal(act == "copy", File.Exists(from + "/a,e.txt"));
            Assert.Equal(act == "copy", Directory.Exists(from + "/sub"));
        }

        [Fact]
        public void CopyThenPasteCopiesFilesAndFoldersWithTheirContents() { CheckedItems("copy"); }

        [Fact]
        public void CutThenPasteMovesThem() { CheckedItems("cut"); }

        [Fact]
        public void CopyPastesAFolderIntoASiblingThatStartsWithItsNameButNotIntoItself()
        {
            string dir = Folder("sibcopy");
            File.WriteAllText(Folder("sibcopy/a") + "/f.txt", "f");
            Folder("sibcopy/ab");
            var admin = Browser.Admin(site);
            admin.Post("FilesOper.aspx?path=/sibcopy/", "act", "copy", "SubDir", "a");
            // "ab" starts with "a", so a paste target that only shares the folder's leading
            // letters must still receive the folder.
            admin.Post("FilesOper.aspx?path=/sibcopy/ab/", "act", "paste");
            // Pasting the folder into itself must create nothing, so a/a must be absent.
            admin.Post("FilesOper.aspx?path=/sibcopy/a/", "act", "paste");
            Assert.Equal("f", File.ReadAllText(dir + "/ab/a/f.txt"));
            Assert.False(Directory.Exists(dir + "/a/a"));
        }

        [Fact]
        public void DeleteRemovesAllCheckedItems()
        {
            string dir = Folder("delchecked");
            File.WriteAllText(dir + "/a.txt", "");
            File.WriteAllText(dir + "/b.txt", "");
            File.WriteAllText(dir + "/c.txt", "");
            Directory.CreateDirectory(dir + "/sub/deep");
            // SubFile and SubDir may repeat in one post, each value one checked item; c.txt is
            // left unchecked and must be all that remains.
            Browser.Admin(site).Post("FilesOper.aspx?path=/delchecked/", "act", "del", "SubDir", "sub", "SubFile", "a.txt", "SubFile", "b.txt");
            Assert.Equal(new[] { "c.txt" }, Directory.GetFileSystemEntries(dir).Select(Path.GetFileName));
        }

        [Fact]
        public void EditShowsTheTextEncodedAndSavesItByteForByte()
        {
            File.WriteAllText(Folder("edit") + "/a.htm", "<i>old</i>");
            var admin = Browser.Admin(site);
            // The textarea must hold the file HTML-encoded, so the markup shows as text inside it.
            Assert.Contains("&lt;i&gt;old&lt;/i&gt;</textarea>", Browser.Text(admin.Get("FilesEdit.aspx?key=/edit/a.htm")));
            string text = "<b>新的</b>\r\nline & more";
            Assert.Contains("已保存", Browser.Text(admin.Post("FilesEdit.aspx", "act", "saveEdit", "key", "/edit/a.htm", "fileCont", text)));
            // The saved bytes must equal the UTF-8 bytes of the posted text, CRLF and all;
            // Encoding.UTF8.GetBytes adds no byte-order mark, so none may be written.
            Assert.Equal(System.Text.Encoding.UTF8.GetBytes(text), File.ReadAllBytes(site.PathOf("edit/a.htm")));
        }

        [Fact]
        public void UserCannotEditOutsideItsRoot()
        {
            File.WriteAllText(Folder("private") + "/a.txt", "TOPSECRET");
            var browser = site.AddUser("editor", "/editor/");
            var page = Browser.Text(browser.Get("FilesEdit.aspx?key=/private/a.txt"));
            Assert.Contains("该文件不在你的管理目录内", page);
            Assert.DoesNotContain("TOPSECRET", page);
            // The key starts inside the user's root and climbs out with "..", and the other
            // folder's file must stay unchanged.
            browser.Post("FilesEdit.aspx", "act", "saveEdit", "key", "/editor/../private/a.txt", "fileCont", "changed");
            Assert.Equal("TOPSECRET", File.ReadAllText(site.PathOf("private/a.txt")));
        }

        [Fact]
        public void UserFileOperationsStayInsideItsRoot()
        {
            File.WriteAllText(Folder("others") + "/a.txt", "theirs");
            var user = site.AddUser("operator", "/operator/");
            Folder("operator/others");
            Folder("operator/sub/deep");
            // Four tries to reach outside /operator/: a path that climbs out, a checked name that
            // climbs out, a paste of that cut item, and deleting ".." from sub/deep, which would
            // name sub. Afterwards the other file and sub/deep must both still exist.
            user.Get("FilesOper.aspx?path=/operator/../others/&act=del&key=a.txt");
            user.Post("FilesOper.aspx?path=/operator/", "act", "cut", "SubFile", "../others/a.txt");
            user.Post("FilesOper.aspx?path=/operator/sub/", "act", "paste");
            user.Post("FilesOper.aspx?path=/operator/sub/deep/", "act", "del", "SubDir", "..");
            Assert.Equal("theirs", File.ReadAllText(site.PathOf("others/a.txt")));
            Assert.True(Directory.Exists(site.PathOf("operator/sub/deep")));
        }

        /// <summary>
        /// Builds the upload form: a path field plus one part per file, named file1, file2 and so
        /// on by the prefix increment, each holding Size bytes of 'x' under the given file name.
        /// </summary>
        static MultipartFormDataContent Upload(string path, params (string Name, int Size)[] files)
        {
            var form = new MultipartFormDataContent { { new StringContent(path), "path" } };
            int i = 0;
            foreach (var f in files)
                form.Add(new ByteArrayContent(Enumerable.Repeat((byte)'x', f.Size).ToArray()), "file" + ++i, f.Name);
            return form;
        }

        [Fact]
        public void UploadSavesEveryFile()
        {
            string dir = Folder("up");
            var page = Browser.Text(Browser.Admin(site).Post("FilesUpload.aspx", Upload("/up/", ("a.txt", 10), ("b.bin", 20))));
            // Splitting on the success cell gives one more piece than there are cells, so this
            // requires exactly two.
            Assert.Equal(2, page.Split("<td>√</td>").Length - 1);
            Assert.Contains("<td>/up/a.txt</td>", page);
            Assert.Equal(10, new FileInfo(dir + "/a.txt").Length);
            Assert.Equal(20, new FileInfo(dir + "/b.bin").Length);
        }

        [Fact]
        public void UploadKeepsAUserToItsFileTypesAndSize()
        {
            // The user may upload only txt files, with a size limit of 100. Only the 10-byte
            // ok.txt may be kept; no.exe and the 500-byte big.txt must be refused.
            var browser = site.AddUser("uploader", "/uploader/", "txt", 100);
            var page = Browser.Text(browser.Post("FilesUpload.aspx", Upload("/uploader/", ("ok.txt", 10), ("no.exe", 10), ("big.txt", 500))));
            Assert.Equal(new[] { "ok.txt" }, Directory.GetFiles(site.PathOf("uploader")).Select(Path.GetFileName));
            Assert.Contains("上传成功 1 个，失败 2 个", page);
        }

        [Fact]
        public void DownloadSendsTheFileInsideTheUsersRootOnly()
        {
            // Bytes 0 and 255 check that the body comes back unchanged rather than as text.
            File.WriteAllBytes(Folder("down") + "/a.bin", new byte[] { 0, 1, 2, 255 });
            var admin = Browser.Admin(site);
            var response = admin.Get("FilesDown.aspx?key=/down/a.bin");
            Assert.Equal(new byte[] { 0, 1, 2, 255 }, response.Content.ReadAsByteArrayAsync().Result);
            Assert.Contains("filename=a.bin", response.Content.Headers.GetValues("Content-Disposition").Single());
            Assert.StartsWith("/FilesErrInfo.aspx?e=errPath", Browser.Location(admin.Get("FilesDown.aspx?key=/down/")));
            var user = site.AddUser("downer", "/downer/");
            Assert.StartsWith("/FilesErrInfo.aspx?e=noFileAuthorization", Browser.Location(user.Get("FilesDown.aspx?key=/down/a.bin")));
        }

        [Fact]
        public void PackAFolderAndUnpackTheArchive()
        {
            string dir = Folder("pack"), to = Folder("unpack");
            File.WriteAllText(dir + "/a.txt", "A");
            Directory.CreateDirectory(dir + "/sub");
            File.WriteAllText(dir + "/sub/b.txt", "B");
            var admin = Browser.Admin(site);
            admin.Get("FilesOper.aspx?path=/pack/&act=rar&key=pack");
            // WaitFor holds the test until the archiver has made a non-empty pack.rar. A file can
            // have bytes before it is complete, so the test also sleeps half a second before
            // copying it.
            Site.WaitFor(() => File.Exists(dir + "/pack.rar") && new FileInfo(dir + "/pack.rar").Length > 0);
            System.Threading.Thread.Sleep(500);
            // The archive is unpacked in a second folder, so the unpacked files can't be confused
            // with the packed originals.
            File.Copy(dir + "/pack.rar", to + "/pack.rar");
            admin.Post("FilesOper.aspx?path=/unpack/", "act", "ext", "SubFile", "pack.rar");
            Site.WaitFor(() => File.Exists(to + "/sub/b.txt") && File.Exists(to + "/a.txt"));
            System.Threading.Thread.Sleep(500);
            Assert.Equal("A", File.ReadAllText(to + "/a.txt"));
            Assert.Equal("B", File.ReadAllText(to + "/sub/b.txt"));
        }

        [Fact]
        public void PackingWithoutTheArchiverShowsAnError()
        {
            Folder("nopack");
            // With the archiver renamed, the pack request must fail. The finally block restores it
            // so later tests on the shared site can still pack.
            File.Move(site.PathOf("FilesRar.exe"), site.PathOf("FilesRar.off"));
            try
            {
                var response = Browser.Admin(site).Get("FilesOper.aspx?path=/nopack/&act=rar&key=nopack");
                Assert.StartsWith("/FilesErrInfo.aspx?e=errRar", Browser.Location(response));
            }
            finally { File.Move(site.PathOf("FilesRar.off"), site.PathOf("FilesRar.exe")); }
        }

        [Fact]
        public void UserCannotUnpack()
        {
            var user = site.AddUser("unpacker", "/unpacker/");
            // No pack.rar exists in this folder; only the refusal code of the redirect is checked.
            var response = user.Post("FilesOper.aspx?path=/unpacker/", "act", "ext", "SubFile", "pack.rar");
            Assert.StartsWith("/FilesErrInfo.aspx?e=noRarExtAuthorization", Browser.Location(response));
        }
    }
}
