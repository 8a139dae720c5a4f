/*
 * Runs one copy of the site for the whole "site" test collection and gives tests the helpers to
 * reach it. The constructor copies web/ to a scratch folder, adds a second skin that differs only
 * in its login title, lists both skins in web.config and makes the user folders. It then picks a
 * loopback port, runs start.sh with the port and web root in environment variables, waits until
 * the login page answers 200, and only then adds the test users with sqlite3. Requests go through
 * HttpClients that do not follow redirects and come back as Reply objects; Dispose stops the
 * process and deletes the copy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace FilesNet.Tests
{
	/// <summary>
	/// Starts the site as start.sh does, on a free loopback port and a scratch copy of web/, with
	/// users of each grade and a second skin; stops it and removes the copy at the end.
	/// </summary>
	public sealed class SiteFixture : IDisposable
	{
		public readonly string Root;
		public readonly string BaseUrl;
		readonly Process _site;
		readonly StringBuilder _log = new StringBuilder();

		public SiteFixture()
		{
			string repo = AppDomain.CurrentDomain.BaseDirectory;
			// Walks up from the test binaries until it finds the folder that holds start.sh.
			while (!File.Exists(Path.Combine(repo, "start.sh")))
				repo = Path.GetDirectoryName(repo.TrimEnd('/'));
			Root = Path.Combine(Path.GetTempPath(), "filesnet-" + Guid.NewGuid().ToString("N"));
			// Files ending in .db are left out, so the scratch copy starts without the database
			// files of web/.
			Copy(Path.Combine(repo, "web"), Root);
			// The test skin is a copy of default with a changed login title, so tests can tell
			// which skin served a page.
			Copy(Path.Combine(Root, "skin", "default"), Path.Combine(Root, "skin", "test"));
			File.WriteAllText(Path.Combine(Root, "skin", "test", "FilesLogin.ascx"),
				File.ReadAllText(Path.Combine(Root, "skin", "test", "FilesLogin.ascx")).Replace("Files.Net 登录", "SECOND-SKIN 登录"));
			// Entries are label|folder pairs separated by ';', and their order gives the ids: 0
			// for default and 1 for test.
			SetAppSetting("FilesSkins", "默认|default;测试|test");
			Directory.CreateDirectory(Path.Combine(Root, "files", "alice"));
			Directory.CreateDirectory(Path.Combine(Root, "files", "bob"));

			var listener = new TcpListener(IPAddress.Loopback, 0);
			// Port 0 lets the OS pick a free port; the listener is then stopped so the site can
			// bind that port.
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			BaseUrl = "http://127.0.0.1:" + port + "/";

			var info = new ProcessStartInfo("bash", "\"" + Path.Combine(repo, "start.sh") + "\"")
			{ UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			info.EnvironmentVariables["FILESNET_PORT"] = port.ToString();
			info.EnvironmentVariables["FILESNET_WEBROOT"] = Root;
			_site = Process.Start(info);
			// Output arrives on other threads, so writes to the log are locked; the same lock is
			// taken to read the log for the start-up error.
			_site.OutputDataReceived += (s, e) => { lock (_log) _log.AppendLine(e.Data); };
			_site.ErrorDataReceived += (s, e) => { lock (_log) _log.AppendLine(e.Data); };
			_site.BeginOutputReadLine();
			_site.BeginErrorReadLine();
			try
			{
				// If the start fails, the exception carries everything start.sh printed.
				WaitFor(() => Get(NewClient(), "FilesLogin.aspx").Status == HttpStatusCode.OK, 120, "the site to start");
			}
			catch (Exception e)
			{
				lock (_log) throw new Exception("start.sh said:\n" + _log, e);
			}

			// alice: normal user inside /files/alice/ (txt and rar only, 1 KB uploads, 2 files a page); reader: read-only
			Sql("insert into FilesUser values ('alice','" + Md5("alice123") + "',0,'txt|rar','/files/alice/','/files/alice/',1024,2,2);" +
				"insert into FilesUser values ('reader','" + Md5("reader123") + "',-1,'*','/files/','/files/',1024,20,20);");
		}

		public void Dispose()
		{
			if (!_site.HasExited)
			{
				// SIGTERM lets start.sh end the site; up to 30 s are allowed before the copy is
				// deleted.
				Process.Start("kill", "-TERM " + _site.Id).WaitForExit();
				_site.WaitForExit(30000);
			}
			Directory.Delete(Root, true);
		}

		public static string Md5(string s)
		{
			using (var md5 = System.Security.Cryptography.MD5.Create())
				return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("X2")));
		}

		public void Sql(string sql)
		{
			// The statements are fed to sqlite3 on standard input, and a non-zero exit fails the
			// test.
			var p = Process.Start(new ProcessStartInfo("sqlite3", "\"" + Path.Combine(Root, "App_Data", "FilesNet.db") + "\"")
			{ UseShellExecute = false, RedirectStandardInput = true });
			p.StandardInput.Write(sql);
			p.StandardInput.Close();
			p.WaitForExit();
			Assert.Equal(0, p.ExitCode);
		}

		public void SetAppSetting(string key, string value)
		{
			string config = Path.Combine(Root, "web.config");
			// Only a setting already written in web.config as key followed by value is changed;
			// the key is used as part of a regex pattern.
			File.WriteAllText(config, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(config),
				"key=\"" + key + "\" value=\"[^\"]*\"", "key=\"" + key + "\" value=\"" + value + "\""));
		}

		/// <summary>
		/// The leading '/' is trimmed because Path.Combine would otherwise return the second path
		/// alone; "/files/a.txt" gives Root/files/a.txt.
		/// </summary>
		public string PathOf(string virtualPath) { return Path.Combine(Root, virtualPath.TrimStart('/')); }

		public HttpClient NewClient(CookieContainer cookies = null)
		{
			// Redirects are not followed, so tests see the 302 and its Location; a new cookie
			// container means a new session.
			var handler = new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = cookies ?? new CookieContainer() };
			return new HttpClient(handler) { BaseAddress = new Uri(BaseUrl), Timeout = TimeSpan.FromSeconds(60) };
		}

		/// <summary>A new session signed in as the user (the sign-in itself is checked by SignInTests).</summary>
		public HttpClient SignIn(string user, string password)
		{
			var client = NewClient();
			var r = Post(client, "FilesLogin.aspx", "UserName", user, "UserPwd", password);
			// A good sign-in answers 302 with a Location pointing to FilesExplorer.aspx.
			Assert.Equal(HttpStatusCode.Found, r.Status);
			Assert.Contains("FilesExplorer.aspx", r.Location);
			return client;
		}

		public Reply Get(HttpClient client, string url) { return new Reply(client.GetAsync(url).Result); }

		public Reply Post(HttpClient client, string url, params string[] fields)
		{
			// fields alternate name and value; the integer division drops an odd last entry.
			var pairs = Enumerable.Range(0, fields.Length / 2).Select(i => new System.Collections.Generic.KeyValuePair<string, string>(fields[2 * i], fields[2 * i + 1]));
			return new Reply(client.PostAsync(url, new FormUrlEncodedContent(pairs)).Result);
		}

		public static void WaitFor(Func<bool> done, int seconds, string what)
		{
			// An exception from done counts as not yet done and is rethrown once the deadline
			// passes; the check repeats every 300 ms.
			var until = DateTime.Now.AddSeconds(seconds);
			while (true)
			{
				try { if (done()) return; }
				catch (Exception) { if (DateTime.Now > until) throw; }
				if (DateTime.Now > until) throw new TimeoutException("waited " + seconds + " s for " + what);
				Thread.Sleep(300);
			}
		}

		static void Copy(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string file in Directory.GetFiles(from))
				if (!file.EndsWith(".db"))
					File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
			foreach (string dir in Directory.GetDirectories(from))
				Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
		}
	}

	/// <summary>What the site answered.</summary>
	public sealed class Reply
	{
		public readonly HttpStatusCode Status;
		public readonly string Location;
		public readonly string Body;
		public readonly byte[] Bytes;
		public readonly HttpResponseMessage Message;

		public Reply(HttpResponseMessage message)
		{
			Message = message;
			Status = message.StatusCode;
			// The Location is unescaped so that ErrorCode and the tests can match plain text.
			Location = message.Headers.Location == null ? "" : Uri.UnescapeDataString(message.Headers.Location.OriginalString);
			// The whole body is read at once and kept both as bytes and as UTF-8 text.
			Bytes = message.Content.ReadAsByteArrayAsync().Result;
			Body = Encoding.UTF8.GetString(Bytes);
		}

		/// <summary>The error code of a redirect to FilesErrInfo.aspx, else null.</summary>
		public string ErrorCode
		{
			get
			{
				// Matches the code anywhere in Location, taking word characters only.
				var m = System.Text.RegularExpressions.Regex.Match(Location, @"FilesErrInfo\.aspx\?e=(\w+)");
				return m.Success ? m.Groups[1].Value : null;
			}
		}
	}

	/// <summary>
	/// Every test class marked with the site collection shares this one SiteFixture, and those
	/// classes run one after another.
	/// </summary>
	[CollectionDefinition("site")]
	public class SiteCollection : ICollectionFixture<SiteFixture> {}
}
