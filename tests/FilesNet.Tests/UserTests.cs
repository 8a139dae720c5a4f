/*
 * Drives the user-administration pages and a user's own profile page over HTTP, checking page
 * HTML, redirect targets and error codes. Tests insert rows straight into the FilesUser table with
 * site.Sql when they need users the pages would not create. New sign-ins then confirm that saved
 * changes take effect. Listed scrapes user IDs from the list page, and AddForm supplies a valid
 * add-user form whose fields a test can override one at a time. The shared collection fixture
 * keeps accounts between tests, so each test uses its own user names.
 */
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace FilesNet.Tests
{
	/// <summary>User management (admins) and the user's own profile.</summary>
	[Collection("site")]
	public class UserTests
	{
		readonly SiteFixture site;
		public UserTests(SiteFixture site) { this.site = site; }

		static string[] Listed(string body)
		{
			// Captures the value of every input named UserID in page order, and gives an empty
			// array when there are none.
			return Regex.Matches(body, "name=\"UserID\" value=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
		}

		string[] AddForm(string id, string pwd = "secret1", string root = "/files/new/", string dir = "/files/new/")
		{
			// Returns alternating name/value pairs as site.Post takes them. The defaults are
			// valid, so a validation test changes just the field under test.
			return new[] { "UserID", id, "UserPwd", pwd, "UserType", "Normal", "UserFileType", "txt", "UserRootDir", root,
				"UserDefaultDir", dir, "MaxFileSize", "100", "DirPageSize", "10", "FilePageSize", "10" };
		}

		[Fact]
		public void UsersAreListedPageByPageAndDeleted()
		{
			// Makes 21 names, pg00 to pg20. That is more than the 20 rows page 1 is asserted to
			// hold, so the list must spill onto page 2.
			var names = Enumerable.Range(0, 21).Select(i => "pg" + i.ToString("00")).ToArray();
			site.Sql(string.Concat(names.Select(n => "insert into FilesUser values ('" + n + "','x',0,'*','/files/','/files/',1024,20,20);")));
			var admin = site.SignIn("admin", "admin888");
			site.Get(admin, "FilesLoginOut.aspx");	//forgets the cached user count
			// Signing in again gives a fresh session, so the listing reflects the rows just
			// inserted.
			admin = site.SignIn("admin", "admin888");
			var page1 = site.Get(admin, "FilesUser.aspx").Body;
			var page2 = site.Get(admin, "FilesUser.aspx?p=2").Body;
			Assert.Equal(20, Listed(page1).Length);
			// The two pages must not overlap and together must hold every inserted name.
			Assert.Empty(Listed(page1).Intersect(Listed(page2)));
			Assert.Empty(names.Except(Listed(page1).Concat(Listed(page2))));
			Assert.Contains("FilesUser.aspx?p=2\">下一页", page1);
			// The expected HTML includes literal newlines between cells, so whitespace changes in
			// the page template break this check.
			Assert.Contains("<td>alice</td>\n<td>普通用户</td><td>txt|rar</td>\n<td>/files/alice/</td><td>1</td>", page1 + page2);
			Assert.Contains("<td>reader</td>\n<td>只读用户</td>", page1 + page2);

			// One POST with the IDs joined by commas deletes them all, while other accounts such
			// as alice remain.
			site.Post(admin, "FilesUser.aspx", "UserID", string.Join(",", names));
			var after = Listed(site.Get(admin, "FilesUser.aspx").Body);
			Assert.Empty(names.Intersect(after));
			Assert.Contains("alice", after);
		}

		[Fact]
		public void OnlyAdminsManageUsers()
		{
			var alice = site.SignIn("alice", "alice123");
			Assert.Equal("noUserAuthorization", site.Get(alice, "FilesUser.aspx").ErrorCode);
			Assert.Equal("noUserAuthorization", site.Post(alice, "FilesUserAdd.aspx", AddForm("mallory")).ErrorCode);
			Assert.Equal("noUserAuthorization", site.Get(alice, "FilesUserModify.aspx?id=admin").ErrorCode);
			// The refused add must not have created the account, so signing in as it fails.
			Assert.Equal("errLoginIn", site.Post(site.NewClient(), "FilesLogin.aspx", "UserName", "mallory", "UserPwd", "secret1").ErrorCode);
		}

		[Fact]
		public void AddedUserCanSignIn()
		{
			var admin = site.SignIn("admin", "admin888");
			// The p=1 query value is carried through to the redirect back to the same list page.
			var r = site.Post(admin, "FilesUserAdd.aspx?p=1", AddForm("dave"));
			Assert.EndsWith("FilesUser.aspx?p=1", r.Location);
			Assert.EndsWith("FilesExplorer.aspx?path=/files/new/", site.Post(site.NewClient(), "FilesLogin.aspx", "UserName", "dave", "UserPwd", "secret1").Location);
		}

		[Fact]
		public void AddUserSaysWhatIsWrongWithTheForm()
		{
			var admin = site.SignIn("admin", "admin888");
			// Each post breaks one field: "ab" is too short, "a-b-c" has special characters, and
			// "files/" lacks a leading slash. "/files/../" climbs upward, "/other/" lies outside
			// the root, and "ALICE" clashes with an existing name despite the different case.
			Assert.Contains("用户名只能由3到12个英文或2-6个中文组成", site.Post(admin, "FilesUserAdd.aspx", AddForm("ab")).Body);
			Assert.Contains("用户名称含有特殊字符", site.Post(admin, "FilesUserAdd.aspx", AddForm("a-b-c")).Body);
			Assert.Contains("用户密码不正确", site.Post(admin, "FilesUserAdd.aspx", AddForm("erin", pwd: "123")).Body);
			Assert.Contains("用户管理目录不正确", site.Post(admin, "FilesUserAdd.aspx", AddForm("erin", root: "files/")).Body);
			Assert.Contains("用户默认目录不正确", site.Post(admin, "FilesUserAdd.aspx", AddForm("erin", dir: "/files/../")).Body);
			Assert.Contains("用户默认目录必须是用户管理目录的一部分", site.Post(admin, "FilesUserAdd.aspx", AddForm("erin", dir: "/other/")).Body);
			Assert.Contains("已存在", site.Post(admin, "FilesUserAdd.aspx", AddForm("ALICE")).Body);
			// A rejected form is shown again with the entered user ID kept.
			Assert.Contains("value=\"erin\"", site.Post(admin, "FilesUserAdd.aspx", AddForm("erin", pwd: "123")).Body);
		}

		[Fact]
		public void ModifyUserShowsTheFormFilledAndSavesIt()
		{
			// The stored size is 2048, yet the form shows "2", so the displayed value is the
			// stored one divided by 1024.
			site.Sql("insert into FilesUser values ('frank','" + SiteFixture.Md5("frank123") + "',0,'txt','/files/','/files/',2048,20,20);");
			var admin = site.SignIn("admin", "admin888");
			var form = site.Get(admin, "FilesUserModify.aspx?id=frank&p=1").Body;
			Assert.Contains("value=\"Normal\" checked", form);
			Assert.Contains("name=\"MaxFileSize\" size=\"8\" value=\"2\"", form);
			// This first save fails because the default folder /files/ is not inside the new root
			// /files/bob/.
			Assert.Contains("默认目录必须是", site.Post(admin, "FilesUserModify.aspx", "UserID", "frank", "UserType", "ReadOnly",
				"UserFileType", "*", "UserRootDir", "/files/bob/", "UserDefaultDir", "/files/", "MaxFileSize", "5").Body);
			// An empty UserPwd keeps the old password; frank still signs in with it below.
			var r = site.Post(admin, "FilesUserModify.aspx?p=1", "UserID", "frank", "UserPwd", "", "UserType", "ReadOnly",
				"UserFileType", "*", "UserRootDir", "/files/bob/", "UserDefaultDir", "/files/bob/", "MaxFileSize", "5");
			Assert.EndsWith("FilesUser.aspx?p=1", r.Location);
			form = site.Get(admin, "FilesUserModify.aspx?id=frank").Body;
			Assert.Contains("value=\"ReadOnly\" checked", form);
			Assert.Contains("value=\"/files/bob/\"", form);
			Assert.EndsWith("path=/files/bob/", site.Post(site.NewClient(), "FilesLogin.aspx", "UserName", "frank", "UserPwd", "frank123").Location);
			// An unknown ID and an ID containing a quote fail with different error codes.
			Assert.Equal("userNotExist", site.Get(admin, "FilesUserModify.aspx?id=nobody").ErrorCode);
			Assert.Equal("errUserID", site.Get(admin, "FilesUserModify.aspx?id=a'b").ErrorCode);
		}

		[Fact]
		public void ProfileNeedsTheOldPasswordAndSavesTheNewOne()
		{
			site.Sql("insert into FilesUser values ('carol','" + SiteFixture.Md5("carol123") + "',0,'txt','/files/','/files/',2048,20,20);");
			System.IO.Directory.CreateDirectory(site.PathOf("/files/carol/"));
			var carol = site.SignIn("carol", "carol123");
			var form = site.Get(carol, "FilesUserConfig.aspx").Body;
			Assert.Contains("我的资料：carol", form);
			Assert.Contains("普通用户", form);
			string[] fields = { "UserType", "Normal", "UserFileType", "txt", "UserRootDir", "/files/", "UserDefaultDir", "/files/carol/",
				"MaxFileSize", "2", "DirPageSize", "5", "FilePageSize", "5", "UserPwd", "carol456", "UserPwdOld", "wrong12" };
			// A wrong UserPwdOld, the last pair in the array, refuses the whole change.
			Assert.Contains("修改资料失败", site.Post(carol, "FilesUserConfig.aspx", fields).Body);
			fields[fields.Length - 1] = "carol123";
			// Index 7 holds UserDefaultDir; index 9, changed below, holds MaxFileSize.
			fields[7] = "/other/";
			Assert.Contains("用户默认目录必须是用户管理目录的一部分", site.Post(carol, "FilesUserConfig.aspx", fields).Body);
			fields[7] = "/files/carol/";
			// Asking for 500 has no effect: after saving, the field is read-only and still shows
			// 2, so users cannot raise their own limit.
			fields[9] = "500";
			Assert.Contains("修改资料成功！请牢记您的新密码", site.Post(carol, "FilesUserConfig.aspx", fields).Body);
			// The new default folder takes effect in the current session without signing in again.
			Assert.Contains("当前目录：<b>/files/carol/</b>", site.Get(carol, "FilesExplorer.aspx").Body);
			Assert.Contains("name=\"MaxFileSize\" readonly size=\"8\" value=\"2\"", site.Get(carol, "FilesUserConfig.aspx").Body);
			// The old password no longer works, and the new one does.
			Assert.Equal("errLoginIn", site.Post(site.NewClient(), "FilesLogin.aspx", "UserName", "carol", "UserPwd", "carol123").ErrorCode);
			site.SignIn("carol", "carol456");
		}
	}
}
