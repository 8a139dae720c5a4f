using System;
using System.Linq;
using System.Net;
using Xunit;

namespace FilesNet.Tests
{
	[Collection("site")]
	public class SignInTests
	{
		readonly SiteFixture site;
		public SignInTests(SiteFixture site) { this.site = site; }

		[Fact]
		public void SignInPageShowsItsFormWithoutTheCodeField()
		{
			var r = site.Get(site.NewClient(), "FilesLogin.aspx");
			Assert.Equal(HttpStatusCode.OK, r.Status);
			Assert.Contains("name=\"UserName\"", r.Body);
			Assert.Contains("name=\"UserPwd\"", r.Body);
			// EnableLoginCode is "0" in the fixture, so the code field is absent.
			Assert.DoesNotContain("LoginCode", r.Body);
		}

		[Fact]
		public void SignInLandsOnTheDefaultFolderAndSetsTheCookie()
		{
			var cookies = new CookieContainer();
			var client = site.NewClient(cookies);
			var r = site.Post(client, "FilesLogin.aspx", "UserName", "alice", "UserPwd", "alice123");
			Assert.Equal(HttpStatusCode.Found, r.Status);
			Assert.EndsWith("FilesExplorer.aspx?path=/files/alice/", r.Location);
			var cookie = cookies.GetCookies(new Uri(site.BaseUrl))["RalroZoFilesNetInfo"];
			// The cookie carries the password as uppercase MD5 hex and must be HttpOnly.
			Assert.Contains("SpbUserPwd=" + SiteFixture.Md5("alice123"), cookie.Value);
			Assert.True(cookie.HttpOnly);
			Assert.Equal(HttpStatusCode.OK, site.Get(client, "FilesExplorer.aspx?path=/files/alice/").Status);

			// A relative ref is followed after sign-in. An absolute ref to another host is ignored
			// in favour of the default folder.
			Assert.EndsWith("/FilesUser.aspx?p=2", site.Post(site.NewClient(), "FilesLogin.aspx?ref=FilesUser.aspx%3Fp%3D2", "UserName", "alice", "UserPwd", "alice123").Location);
			Assert.EndsWith("FilesExplorer.aspx?path=/files/alice/", site.Post(site.NewClient(), "FilesLogin.aspx?ref=http%3A%2F%2Fexample.com%2F", "UserName", "alice", "UserPwd", "alice123").Location);
		}

		[Fact]
		public void WrongPasswordOrUnknownUserIsRefused()
		{
			// A wrong password and an unknown user get the same code.
			Assert.Equal("errLoginIn", site.Post(site.NewClient(), "FilesLogin.aspx", "UserName", "alice", "UserPwd", "wrong1").ErrorCode);
			Assert.Equal("errLoginIn", site.Post(site.NewClient(), "FilesLogin.aspx", "UserName", "nobody", "UserPwd", "alice123").ErrorCode);
		}

		[Fact]
		public void MissingDatabaseIsSaid()
		{
			string db = System.IO.Path.Combine(site.Root, "App_Data", "FilesNet.db");
			// The moved database must come back, or every later test in the collection fails.
			System.IO.File.Move(db, db + ".away");
			try
			{
				Assert.Equal("errOpenDB", site.Post(site.NewClient(), "FilesLogin.aspx", "UserName", "alice", "UserPwd", "alice123").ErrorCode);
			}
			finally
			{
				System.IO.File.Move(db + ".away", db);
			}
		}

		[Fact]
		public void TheCookieAloneSignsInANewSession()
		{
			var cookies = new CookieContainer();
			// A cookie whose hash matches starts a session with no sign-in post. A wrong hash is
			// sent to sign in.
			cookies.Add(new Uri(site.BaseUrl), new Cookie("RalroZoFilesNetInfo", "SpbUserId=alice&SpbUserPwd=" + SiteFixture.Md5("alice123")));
			var r = site.Get(site.NewClient(cookies), "FilesExplorer.aspx?path=/files/alice/");
			Assert.Equal(HttpStatusCode.OK, r.Status);
			Assert.Contains("当前目录：<b>/files/alice/</b>", r.Body);

			var bad = new CookieContainer();
			bad.Add(new Uri(site.BaseUrl), new Cookie("RalroZoFilesNetInfo", "SpbUserId=alice&SpbUserPwd=" + SiteFixture.Md5("other")));
			Assert.Contains("FilesLogin.aspx?ref=", site.Get(site.NewClient(bad), "FilesExplorer.aspx").Location);
		}

		[Fact]
		public void SignOutEndsTheSessionTheCookieAndTheClipboard()
		{
			var cookies = new CookieContainer();
			var client = site.NewClient(cookies);
			site.Post(client, "FilesLogin.aspx", "UserName", "alice", "UserPwd", "alice123");
			// The copy puts an entry on the clipboard. Signing out must clear it along with the
			// session and cookie.
			site.Post(client, "FilesOper.aspx?path=/files/alice/", "act", "copy", "SubFile", "x.txt");
			Assert.Contains("粘贴到当前目录", site.Get(client, "FilesExplorer.aspx?path=/files/alice/").Body);

			Assert.Equal(HttpStatusCode.OK, site.Get(client, "FilesLoginOut.aspx").Status);
			Assert.Null(cookies.GetCookies(new Uri(site.BaseUrl))["RalroZoFilesNetInfo"]);
			Assert.Contains("FilesLogin.aspx?ref=", site.Get(client, "FilesExplorer.aspx").Location);

			site.Post(client, "FilesLogin.aspx", "UserName", "alice", "UserPwd", "alice123");
			Assert.DoesNotContain("粘贴到当前目录", site.Get(client, "FilesExplorer.aspx?path=/files/alice/").Body);
		}
	}
}
