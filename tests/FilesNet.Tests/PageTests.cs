/*
 * Checks the pages around the file views: the sign-in code image and its check, the admin list of
 * recorded exceptions, the error page's message table and back link, the skin cookie, and the
 * admin command page. Changes to web.config are undone in finally and waited out, because every
 * test in the collection shares the one site.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace FilesNet.Tests
{
	/// <summary>Sign-in code, recent errors, the error page, the skin switch and the command page.</summary>
	[Collection("site")]
	public class PageTests
	{
		readonly SiteFixture site;
		public PageTests(SiteFixture site) { this.site = site; }

		[Fact]
		public void SignInCodeIsAGifAndIsCheckedWhenEnabled()
		{
			var image = site.Get(site.NewClient(), "FilesRndCode.aspx?n=4&ftcolor=255&bgcolor=16777215");
			Assert.Equal("image/gif", image.Message.Content.Headers.ContentType.MediaType);
			// Every GIF file begins with the ASCII bytes GIF8.
			Assert.Equal("GIF8", Encoding.ASCII.GetString(image.Bytes, 0, 4));

			site.SetAppSetting("EnableLoginCode", "1");
			try
			{
				// Editing web.config makes the site reload, so the login form is polled for up to
				// 150 s until the code field appears.
				SiteFixture.WaitFor(() => site.Get(site.NewClient(), "FilesLogin.aspx").Body.Contains("name=\"LoginCode\""), 150, "the code field");
				var client = site.NewClient();
				site.Get(client, "FilesRndCode.aspx?n=4");
				// The client fetched a code image first, so its session holds a code; both a wrong
				// code and a missing code are refused, even with the right password.
				Assert.Equal("errLoginCode", site.Post(client, "FilesLogin.aspx", "UserName", "admin", "UserPwd", "admin888", "LoginCode", "1").ErrorCode);
				Assert.Equal("errLoginCode", site.Post(client, "FilesLogin.aspx", "UserName", "admin", "UserPwd", "admin888").ErrorCode);
			}
			finally
			{
				site.SetAppSetting("EnableLoginCode", "0");
				// Waits for the field to disappear so that later sign-ins in other tests need no
				// code.
				SiteFixture.WaitFor(() => !site.Get(site.NewClient(), "FilesLogin.aspx").Body.Contains("LoginCode"), 150, "the code field to go");
			}
		}

		[Fact]
		public void RecentErrorsAreListedToAdminsAndCleared()
		{
			var alice = site.SignIn("alice", "alice123");
			// The missing file makes the download page store an exception, which admin then sees
			// together with the page name and the key.
			site.Get(alice, "FilesDown.aspx?key=/files/alice/no-such-file.txt");
			Assert.Equal("noUserAuthorization", site.Get(alice, "FilesLastErrors.aspx").ErrorCode);

			var admin = site.SignIn("admin", "admin888");
			var list = site.Get(admin, "FilesLastErrors.aspx").Body;
			Assert.Contains("<td>FilesDown.aspx</td>", list);
			Assert.Contains("no-such-file.txt", list);
			var cleared = site.Post(admin, "FilesLastErrors.aspx", "act", "ClearExceptions").Body;
			Assert.DoesNotContain("no-such-file.txt", cleared);
			Assert.Contains("目前暂时没有任何异常信息", cleared);
		}

		[Fact]
		public void ErrorPageKnowsEveryCodeTheCodeGives()
		{
			string repo = AppDomain.CurrentDomain.BaseDirectory;
			// Climbs from the test binaries to the folder that holds src, then collects every
			// literal code passed to ShowErrorInfo.
			while (!Directory.Exists(Path.Combine(repo, "src")))
				repo = Path.GetDirectoryName(repo.TrimEnd('/'));
			var codes = Directory.GetFiles(Path.Combine(repo, "src"), "*.cs", SearchOption.AllDirectories)
				.SelectMany(f => Regex.Matches(File.ReadAllText(f), "ShowErrorInfo\\(\"(\\w+)\"\\)").Cast<Match>().Select(m => m.Groups[1].Value))
				.Distinct().ToList();
			// Guards against a scan that matched nothing.
			Assert.True(codes.Count > 25);
			var r = site.Get(site.NewClient(), "FilesErrInfo.aspx?e=noSuchCode&ref=FilesUser.aspx%3Fp%3D2");
			// The error page must hold a message entry (tab, code, colon, space, quote) for each
			// code found.
			Assert.DoesNotContain(codes, c => !r.Body.Contains("\t" + c + ": \""));
			Assert.Contains("发生了未知的错误", r.Body);
			Assert.Contains("<a href=\"FilesUser.aspx?p=2\">返回</a>", r.Body);
			// A relative ref is kept as the back link; an absolute one to another host is replaced
			// by FilesExplorer.aspx.
			Assert.Contains("<a href=\"FilesExplorer.aspx\">返回</a>", site.Get(site.NewClient(), "FilesErrInfo.aspx?e=errPath&ref=http%3A%2F%2Fexample.com%2F").Body);
			// The unknown code is placed in a double-quoted script string and escaped the way
			// Str.JsParamEnc does it.
			Assert.Contains("var errType = \"a\\\"\\x3C/script\\x3E\";", site.Get(site.NewClient(), "FilesErrInfo.aspx?e=a%22%3C/script%3E").Body);
		}

		[Fact]
		public void SkinSwitchSetsTheCookieWithinTheListedSkins()
		{
			Assert.Contains("FilesSkinSet.aspx?act=setSkin&amp;id=1\">皮肤:测试", site.Get(site.SignIn("admin", "admin888"), "FilesExplorer.aspx").Body);
			var cookies = new CookieContainer();
			var client = site.NewClient(cookies);
			var request = new HttpRequestMessage(HttpMethod.Get, "FilesSkinSet.aspx?act=setSkin&id=7");
			request.Headers.Referrer = new Uri(site.BaseUrl + "FilesLogin.aspx?ref=x");
			// With two skins listed, id 7 is clamped to 1 and the reply redirects back to the
			// Referer.
			Assert.EndsWith("/FilesLogin.aspx?ref=x", new Reply(client.SendAsync(request).Result).Location);
			Assert.Equal("skin=1", cookies.GetCookies(new Uri(site.BaseUrl))["FilesNetInfo"].Value);
			Assert.Contains("SECOND-SKIN 登录", site.Get(client, "FilesLogin.aspx").Body);

			// Without a Referer the reply goes to FilesExplorer.aspx, and -3 is clamped to 0, the
			// default skin.
			Assert.EndsWith("FilesExplorer.aspx", site.Get(client, "FilesSkinSet.aspx?act=setSkin&id=-3").Location);
			Assert.Equal("skin=0", cookies.GetCookies(new Uri(site.BaseUrl))["FilesNetInfo"].Value);
			Assert.Contains("Files.Net 登录", site.Get(client, "FilesLogin.aspx").Body);
		}

		[Fact]
		public void CommandPageHoldsTheFormsForTheFolder()
		{
			// Without a sign-in, the command page sends the user to the login page.
			Assert.Contains("FilesLogin.aspx?ref=", site.Get(site.NewClient(), "FilesCmdExec.aspx?path=/files/").Location);
			var body = site.Get(site.SignIn("admin", "admin888"), "FilesCmdExec.aspx?path=/files/").Body;
			foreach (string act in new[] { "creFile", "creDir", "rar" })
				Assert.Contains("action=\"FilesOper.aspx\"><input type=\"hidden\" name=\"act\" value=\"" + act + "\"><input type=\"hidden\" name=\"path\" value=\"/files/\">", body);
		}
	}
}
