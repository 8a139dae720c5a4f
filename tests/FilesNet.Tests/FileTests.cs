/*
 * Drives the running site over HTTP and checks both the pages and the files left on disk. It uses
 * three accounts: alice, a normal user confined to /files/alice/ with two files a page; reader,
 * whose grade is -1; and admin. Each test builds its own folder tree through the fixture, so tests
 * sharing the one site do not see each other's files. Refusals are read from the redirect to the
 * error page through Reply.ErrorCode.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace FilesNet.Tests
{
	/// <summary>Browse, download, edit and the file and folder operations.</summary>
	[Collection("site")]
	public class FileTests
	{
		readonly SiteFixture site;
		public FileTests(SiteFixture site) { this.site = site; }

		/// <summary>
		/// Names ending in '/' become folders and the others become text files holding "text of "
		/// plus the name; a name may include a subfolder, which must appear earlier in the list.
		/// </summary>
		void MakeFiles(string folder, params string[] names)
		{
			Directory.CreateDirectory(site.PathOf(folder));
			foreach (string name in names)
				if (name.EndsWith("/"))
					Directory.CreateDirectory(site.PathOf(folder + name));
				else
					File.WriteAllText(site.PathOf(folder + name), "text of " + name);
		}

		static string[] Checked(string body, string field)
		{
			// Returns the value attributes of inputs with the given name, so it relies on name
			// being written just before value.
			return Regex.Matches(body, "name=\"" + field + "\" value=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
		}

		[Fact]
		public void BrowseListsFoldersAndFilesPageByPage()
		{
			// With two files a page for alice, three files need two pages; the subfolder is listed
			// on the first page.
			MakeFiles("/files/alice/list/", "sub/", "see.txt", "b.txt", "c.txt");
			var alice = site.SignIn("alice", "alice123");
			var page1 = site.Get(alice, "FilesExplorer.aspx?path=/files/alice/list/").Body;
			var page2 = site.Get(alice, "FilesExplorer.aspx?path=/files/alice/list/&f=2").Body;
			Assert.Equal(new[] { "sub" }, Checked(page1, "SubDir"));
			Assert.Equal(2, Checked(page1, "SubFile").Length);
			Assert.Contains("第 1/2 页", page1);
			Assert.Contains("f=2", page1);
			Assert.Equal(new[] { "b.txt", "c.txt", "seses.txt" }, Checked(page1, "SubFile").Concat(Checked(page2, "SubFile")).OrderBy(n => n));
			// "text of " is 8 bytes and "b.txt" is 5, so the size cell reads 13.
			Assert.Contains(">13</td>", page1 + page2);	//"text of b.txt"
			// The parent link drops the trailing slash, encodes '/' as %2f and resets the listing
			// to d=1&f=1.
			Assert.Contains("<a href=\"FilesExplorer.aspx?path=%2ffiles%2falice&d=1&f=1\">返回上级目录</a>", page1);
			// FileFilter is a wildcard pattern applied to file names.
			Assert.Equal(new[] { "c.txt" }, Checked(site.Get(alice, "FilesExplorer.aspx?path=/files/alice/list/&FileFilter=c*").Body, "SubFile"));
		}

		[Fact]
		public void NormalUserStaysInsideHisRootAndSeesNoAdminPanels()
		{
			MakeFiles("/files/bob/", "secret.txt");
			var alice = site.SignIn("alice", "alice123");
			// Another user's folder shows the warning and lists no files.
			var outside = site.Get(alice, "FilesExplorer.aspx?path=/files/bob/").Body;
			Assert.Contains("不在您的管理目录", outside);
			Assert.Empty(Checked(outside, "SubFile"));
			// A path containing '..' is not used; the page falls back to alice's own folder.
			Assert.Contains("当前目录：<b>/files/alice/</b>", site.Get(alice, "FilesExplorer.aspx?path=/files/alice/../bob/").Body);
			var own = site.Get(alice, "FilesExplorer.aspx?path=/files/alice/").Body;
			Assert.DoesNotContain("不在您的管理目录", own);
			Assert.DoesNotContain("FilesCmdExec.aspx", own);
			Assert.DoesNotContain("FilesUser.aspx", own);
			// The command page, the user page and the extract option are hidden from a normal user
			// and shown to admin below.
			Assert.DoesNotContain("value=\"ext\"", own);

			var admin = site.Get(site.SignIn("admin", "admin888"), "FilesExplorer.aspx?path=/files/bob/").Body;
			Assert.Contains("FilesCmdExec.aspx?path=%2ffiles%2fbob%2f", admin);
			Assert.Contains("FilesUser.aspx", admin);
			Assert.Contains("value=\"ext\"", admin);
			Assert.Contains("secret.txt", admin);
		}

		[Fact]
		public void MissingFolderIsSaid()
		{
			var body = site.Get(site.SignIn("admin", "admin888"), "FilesExplorer.aspx?path=/files/none/").Body;
			// A missing folder is reported as missing, not as unreadable.
			Assert.Contains("该目录不存在", body);
			Assert.DoesNotContain("没有权限读取该目录", body);
		}

		[Fact]
		public void DownloadSendsTheFileAndResumesFromARange()
		{
			MakeFiles("/files/alice/down/", "d.txt");
			var alice = site.SignIn("alice", "alice123");
			var r = site.Get(alice, "FilesDown.aspx?key=" + WebUtility.UrlEncode("/files/alice/down/d.txt"));
			Assert.Equal("text of d.txt", r.Body);
			Assert.Contains("attachment; filename=d.txt", r.Message.Content.Headers.GetValues("Content-Disposition").First());

			var request = new HttpRequestMessage(HttpMethod.Get, "FilesDown.aspx?key=/files/alice/down/d.txt");
			// The file is 13 bytes, so a range from byte 8 returns bytes 8 to 12, "d.txt", with
			// status 206.
			request.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(8, null);
			var part = new Reply(alice.SendAsync(request).Result);
			Assert.Equal(HttpStatusCode.PartialContent, part.Status);
			Assert.Equal("d.txt", part.Body);

			request = new HttpRequestMessage(HttpMethod.Get, "FilesDown.aspx?key=/files/alice/down/d.txt");
			request.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(0, null);
			part = new Reply(alice.SendAsync(request).Result);
			Assert.Equal(HttpStatusCode.PartialContent, part.Status);
			// Even a range from 0 answers 206, with the full span 0-12 of 13.
			Assert.Equal("bytes 0-12/13", part.Message.Content.Headers.ContentRange.ToString());
		}

		[Fact]
		public void DownloadRefusesBadKeysOtherUsersFilesAndMissingFiles()
		{
			MakeFiles("/files/bob/", "b.txt");
			var alice = site.SignIn("alice", "alice123");
			// A key ending in '/' names a folder and is errPath, as are a drive-letter key and a
			// key with '..'. A missing file is errFilePath here, while the edit page reports
			// fileNotExist.
			Assert.Equal("errPath", site.Get(alice, "FilesDown.aspx?key=/files/alice/").ErrorCode);
			Assert.Equal("errPath", site.Get(alice, "FilesDown.aspx?key=c:/x.txt").ErrorCode);
			Assert.Equal("noFileAuthorization", site.Get(alice, "FilesDown.aspx?key=/files/bob/b.txt").ErrorCode);
			Assert.Equal("errPath", site.Get(alice, "FilesDown.aspx?key=/files/alice/../bob/b.txt").ErrorCode);
			Assert.Equal("errFilePath", site.Get(alice, "FilesDown.aspx?key=/files/alice/gone.txt").ErrorCode);
		}

		[Fact]
		public void EditShowsTheTextAndSavesIt()
		{
			MakeFiles("/files/alice/edit/", "e.txt");
			var alice = site.SignIn("alice", "alice123");
			// The edit page puts the file text inside the textarea.
			Assert.Contains(">text of e.txt</textarea>", site.Get(alice, "FilesEdit.aspx?key=/files/alice/edit/e.txt").Body);
			// Markup and Chinese text are posted so that the read-back below shows they are stored
			// exactly as sent.
			var r = site.Post(alice, "FilesEdit.aspx", "act", "saveEdit", "key", "/files/alice/edit/e.txt", "fileCont", "<b>新的内容</b>");
			Assert.Equal(HttpStatusCode.OK, r.Status);
			Assert.Contains("FilesExplorer.aspx?path=%2ffiles%2falice%2fedit%2f", r.Body);
			Assert.Equal("<b>新的内容</b>", File.ReadAllText(site.PathOf("/files/alice/edit/e.txt")));
		}

		[Fact]
		public void EditRefusesBadKeysOtherUsersFilesAndReaders()
		{
			MakeFiles("/files/bob/", "b.txt");
			var alice = site.SignIn("alice", "alice123");
			Assert.Equal("errPath", site.Get(alice, "FilesEdit.aspx?key=/files/alice/../bob/b.txt").ErrorCode);
			Assert.Equal("noFileAuthorization", site.Get(alice, "FilesEdit.aspx?key=/files/bob/b.txt").ErrorCode);
			Assert.Equal("fileNotExist", site.Get(alice, "FilesEdit.aspx?key=/files/alice/gone.txt").ErrorCode);
			MakeFiles("/files/alice/edit/", "page.aspx");
			// alice's types are txt|rar, so saving page.aspx gives errFileType and the file keeps
			// its old text.
			Assert.Equal("errFileType", site.Post(alice, "FilesEdit.aspx", "act", "saveEdit", "key", "/files/alice/edit/page.aspx", "fileCont", "x").ErrorCode);
			Assert.Equal("text of page.aspx", File.ReadAllText(site.PathOf("/files/alice/edit/page.aspx")));
			var reader = site.SignIn("reader", "reader123");
			// reader is refused even for a file inside his /files/ root, and the file is left
			// untouched.
			Assert.Equal("noFileAuthorization", site.Post(reader, "FilesEdit.aspx", "act", "saveEdit", "key", "/files/bob/b.txt", "fileCont", "x").ErrorCode);
			Assert.Equal("text of b.txt", File.ReadAllText(site.PathOf("/files/bob/b.txt")));
		}

		[Fact]
		public void CreateRenameAndDeleteFilesAndFolders()
		{
			MakeFiles("/files/alice/ops/");
			var alice = site.SignIn("alice", "alice123");
			// d and f are carried along and come back in the link to the listing, HTML-encoded as
			// &amp;.
			string oper = "FilesOper.aspx?path=/files/alice/ops/&d=1&f=2&";
			Assert.Contains("FilesExplorer.aspx?path=%2ffiles%2falice%2fops%2f&amp;d=1&amp;f=2", site.Get(alice, oper + "act=creFile&key=n.txt").Body);
			Assert.True(File.Exists(site.PathOf("/files/alice/ops/n.txt")));
			site.Get(alice, oper + "act=ren&key=n.txt&newName=m.txt");
			Assert.True(File.Exists(site.PathOf("/files/alice/ops/m.txt")));
			site.Get(alice, oper + "act=creDir&key=d");
			Assert.True(Directory.Exists(site.PathOf("/files/alice/ops/d")));
			site.Get(alice, oper + "act=renDir&key=d&newName=e");
			Assert.True(Directory.Exists(site.PathOf("/files/alice/ops/e")));
			site.Get(alice, oper + "act=del&key=m.txt");
			site.Get(alice, oper + "act=delDir&key=e");
			// Every item created or renamed above has been removed again, so the folder is empty.
			Assert.Empty(Directory.GetFileSystemEntries(site.PathOf("/files/alice/ops/")));
		}

		[Fact]
		public void OperationsRefuseWhatTheRulesForbid()
		{
			MakeFiles("/files/alice/rules/", "a.txt", "b.txt", "d/");
			var alice = site.SignIn("alice", "alice123");
			string oper = "FilesOper.aspx?path=/files/alice/rules/&";
			Assert.Equal("creFileExists", site.Get(alice, oper + "act=creFile&key=a.txt").ErrorCode);
			Assert.Equal("creDirExists", site.Get(alice, oper + "act=creDir&key=d").ErrorCode);
			Assert.Equal("renFileExist", site.Get(alice, oper + "act=ren&key=a.txt&newName=b.txt").ErrorCode);
			Assert.Equal("fileNotExist", site.Get(alice, oper + "act=del&key=gone.txt").ErrorCode);
			Assert.Equal("dirNotExist", site.Get(alice, oper + "act=delDir&key=gone").ErrorCode);
			Assert.Equal("errFileType", site.Get(alice, oper + "act=creFile&key=x.exe").ErrorCode);
			Assert.Equal("errFileType", site.Get(alice, oper + "act=ren&key=a.txt&newName=a.exe").ErrorCode);
			// '..' as a key counts as a bad path, not as a delete of the parent folder.
			Assert.Equal("errPath", site.Get(alice, oper + "act=del&key=..").ErrorCode);
			Assert.Equal("noDirAuthorization", site.Get(alice, "FilesOper.aspx?path=/files/bob/&act=creFile&key=x.txt").ErrorCode);
			// reader is refused creating anything, even inside his own root.
			Assert.Equal("noFileAuthorization", site.Get(site.SignIn("reader", "reader123"), "FilesOper.aspx?path=/files/&act=creFile&key=x.txt").ErrorCode);
			// None of the refused operations added, renamed or removed a file.
			Assert.Equal(new[] { "a.txt", "b.txt" }, Directory.GetFiles(site.PathOf("/files/alice/rules/")).Select(Path.GetFileName).OrderBy(n => n));

			MakeFiles("/files/bob/", "b.txt");
			// rules/bob/ exists so that the copied name "../bob/b.txt", pasted into rules/d/,
			// would resolve to rules/bob/b.txt; the assert shows bob's file did not arrive there.
			MakeFiles("/files/alice/rules/", "bob/");
			site.Post(alice, "FilesOper.aspx?path=/files/alice/", "act", "copy", "SubFile", "../bob/b.txt");
			site.Post(alice, "FilesOper.aspx?path=/files/alice/rules/d/", "act", "paste");
			Assert.False(File.Exists(site.PathOf("/files/alice/rules/bob/b.txt")));
		}

		[Fact]
		public void CopyOrCutThenPasteFilesAndFolders()
		{
			// admin has no root limit, so this test works directly under /files/cp/.
			MakeFiles("/files/cp/", "one.txt", "tree/", "tree/deep/", "dst/", "dst2/");
			File.WriteAllText(site.PathOf("/files/cp/tree/deep/e.txt"), "deep");
			var admin = site.SignIn("admin", "admin888");
			site.Post(admin, "FilesOper.aspx?path=/files/cp/", "act", "copy", "SubDir", "tree", "SubFile", "ones.txt");
			site.Post(admin, "FilesOper.aspx?path=/files/cp/dst/", "act", "paste");
			// Copy keeps the source and copies folders with everything inside them.
			Assert.Equal("deep", File.ReadAllText(site.PathOf("/files/cp/dst/tree/deep/e.txt")));
			Assert.True(File.Exists(site.PathOf("/files/cp/dst/one.txt")));
			Assert.True(File.Exists(site.PathOf("/files/cp/one.txt")));

			site.Post(admin, "FilesOper.aspx?path=/files/cp/", "act", "cut", "SubDir", "tree", "SubFile", "ones.txt");
			site.Post(admin, "FilesOper.aspx?path=/files/cp/dst2/", "act", "paste");
			Assert.True(File.Exists(site.PathOf("/files/cp/dst2/tree/deep/e.txt")));
			Assert.True(File.Exists(site.PathOf("/files/cp/dst2/one.txt")));
			// Cut removes the source once it has been pasted.
			Assert.False(Directory.Exists(site.PathOf("/files/cp/tree")));
			// After the cut is pasted the clipboard is empty, so the paste link is gone.
			Assert.DoesNotContain("粘贴到当前目录", site.Get(admin, "FilesExplorer.aspx?path=/files/cp/").Body);
		}

		[Fact]
		public void DeleteRemovesTheCheckedItems()
		{
			MakeFiles("/files/alice/del/", "keep.txt", "ex,e.txt", "old/", "old/x.txt");
			var alice = site.SignIn("alice", "alice123");
			site.Post(alice, "FilesOper.aspx?path=/files/alice/del/", "act", "del", "SubDir", "old", "SubFile", "esxeces.txt");
			// Only the unchecked file remains; the checked folder goes together with its content.
			Assert.Equal(new[] { "keep.txt" }, Directory.GetFileSystemEntries(site.PathOf("/files/alice/del/")).Select(Path.GetFileName));
		}
	}
}
