/*
 * Uploads files and runs the site's pack and unpack operations over HTTP as signed-in users, then
 * checks both the returned HTML and the files on disk. Upload builds the multipart form that
 * FilesUpload.aspx reads, and File and Zip make the payloads. ZipNames reads back an archive's
 * entry list. Packing and unpacking finish after the request returns, so those tests poll the disk
 * with SiteFixture.WaitFor rather than asserting at once. The class shares the "site" collection
 * fixture, so its folders and accounts carry over between tests.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using Xunit;

namespace FilesNet.Tests
{
	/// <summary>Upload, and packing and unpacking through the FilesRar.exe stand-in.</summary>
	[Collection("site")]
	public class UploadTests
	{
		readonly SiteFixture site;
		public UploadTests(SiteFixture site) { this.site = site; }

		/// <summary>
		/// Blocks on .Result so each test stays synchronous. The RarExtract part is left out
		/// entirely when not requested rather than sent as false. Each file becomes its own
		/// "upFiles" part carrying its file name.
		/// </summary>
		Reply Upload(HttpClient client, string path, bool rarExtract, params Tuple<string, byte[]>[] files)
		{
			var form = new MultipartFormDataContent();
			form.Add(new StringContent(path), "path");
			if (rarExtract)
				form.Add(new StringContent("true"), "RarExtract");
			foreach (var file in files)
				form.Add(new ByteArrayContent(file.Item2), "upFiles", file.Item1);
			return new Reply(client.PostAsync("FilesUpload.aspx", form).Result);
		}

		/// <summary>
		/// The payload is size ASCII 'x' characters, so File("big.txt", 1024) is exactly 1024
		/// bytes.
		/// </summary>
		static Tuple<string, byte[]> File(string name, int size) { return Tuple.Create(name, Encoding.ASCII.GetBytes(new string('x', size))); }

		static byte[] Zip(params string[] names)
		{
			// The stream is read only after the using block disposes the archive, because
			// ZipArchive writes its central directory on dispose; reading it inside the block
			// would give an incomplete archive.
			var stream = new MemoryStream();
			using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
				foreach (string name in names)
					using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
						writer.Write("in " + name);
			return stream.ToArray();
		}

		/// <summary>
		/// Names are sorted so comparisons do not depend on entry order. Folder entries such as
		/// "in/" are listed too.
		/// </summary>
		static string[] ZipNames(string file)
		{
			using (var zip = ZipFile.OpenRead(file))
				return zip.Entries.Select(e => e.FullName).OrderBy(n => n).ToArray();
		}

		[Fact]
		public void UploadSavesAllowedFilesAndListsTheOutcome()
		{
			Directory.CreateDirectory(site.PathOf("/files/alice/up/"));
			var alice = site.SignIn("alice", "alice123");
			// Only u.txt is expected on disk. The 1024-byte file's size comes back in red in the
			// result table.
			var r = Upload(alice, "/files/alice/up/", false, File("u.txt", 10), File("big.txt", 1024), File("bad.exe", 10));
			Assert.Contains("<td>u.txt</td><td>/files/alice/up/u.txt</td>", r.Body);
			Assert.Contains("<font color='#FF3333'>1024</font>", r.Body);
			Assert.Contains("成功 1 个，失败 1 个", r.Body);
			Assert.Equal(new[] { "u.txt" }, Directory.GetFiles(site.PathOf("/files/alice/up/")).Select(Path.GetFileName));
			// The result page drops the upload form, and a non-admin's upload form has no
			// RarExtract option.
			Assert.DoesNotContain("formUpload", r.Body);
			Assert.DoesNotContain("name=\"RarExtract\"", site.Get(alice, "FilesUpload.aspx?path=/files/alice/up/").Body);
		}

		[Fact]
		public void UploadRefusesReadersAndOtherUsersFolders()
		{
			// The two refusals give different codes: a read-only user is refused outright, and a
			// normal user is refused in another user's folder.
			Assert.Equal("noFileAuthorization", Upload(site.SignIn("reader", "reader123"), "/files/", false, File("r.txt", 5)).ErrorCode);
			Assert.Equal("noDirAuthorization", Upload(site.SignIn("alice", "alice123"), "/files/bob/", false, File("r.txt", 5)).ErrorCode);
			// The refused upload must also leave nothing behind on disk.
			Assert.False(System.IO.File.Exists(site.PathOf("/files/bob/r.txt")));
		}

		[Fact]
		public void PackAFolderThenUnpackTheArchiveElsewhere()
		{
			// The folder names contain spaces. They go as %20 in the GET query but as plain spaces
			// in the POST URL further down.
			Directory.CreateDirectory(site.PathOf("/files/rar/src dir/in/"));
			Directory.CreateDirectory(site.PathOf("/files/rar/dst dir/"));
			System.IO.File.WriteAllText(site.PathOf("/files/rar/src dir/a.txt"), "a");
			System.IO.File.WriteAllText(site.PathOf("/files/rar/src dir/in/b.txt"), "b");
			var admin = site.SignIn("admin", "admin888");
			Assert.Contains("压缩任务已开始", site.Get(admin, "FilesOper.aspx?act=rar&path=/files/rar/src%20dir/&key=p.rar").Body);
			string archive = site.PathOf("/files/rar/src dir/p.rar");
			// The archive is written inside the folder being packed, with entry paths relative to
			// that folder.
			SiteFixture.WaitFor(() => ZipNames(archive).SequenceEqual(new[] { "a.txt", "in/", "in/b.txt" }), 30, "the archive");

			// The archive is copied to a second folder so the unpacked files cannot be mistaken
			// for the originals.
			System.IO.File.Copy(archive, site.PathOf("/files/rar/dst dir/p.rar"));
			Assert.Equal("noRarExtAuthorization", site.Post(site.SignIn("alice", "alice123"), "FilesOper.aspx?path=/files/alice/", "act", "ext", "SubFile", "p.rar").ErrorCode);
			site.Post(admin, "FilesOper.aspx?path=/files/rar/dst dir/", "act", "ext", "SubFile", "p.rar");
			// Reading in/b.txt proves the nested folder was recreated, not just the top-level
			// file.
			SiteFixture.WaitFor(() => System.IO.File.ReadAllText(site.PathOf("/files/rar/dst dir/in/b.txt")) == "b", 30, "the unpacked files");
		}

		[Fact]
		public void AdminUploadUnpacksArchivesWhenAsked()
		{
			Directory.CreateDirectory(site.PathOf("/files/up rar/"));
			var admin = site.SignIn("admin", "admin888");
			// Only an admin's upload form offers the unpack option.
			Assert.Contains("name=\"RarExtract\"", site.Get(admin, "FilesUpload.aspx?path=/files/up%20rar/").Body);
			// The archive holds a nested entry, and each entry's text is "in " plus its name,
			// which the wait below checks.
			Upload(admin, "/files/up rar/", true, Tuple.Create("z.rar", Zip("z1.txt", "sub/z2.txt")));
			SiteFixture.WaitFor(() => System.IO.File.ReadAllText(site.PathOf("/files/up rar/sub/z2.txt")) == "in sub/z2.txt", 30, "the unpacked upload");
		}
	}
}
