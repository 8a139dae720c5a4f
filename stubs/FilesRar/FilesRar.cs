// Stand-in for FilesRar.exe, the WinRAR console program that Files.Net starts (FilesOper act=rar and
// act=ext, UCFilesUpload with RarExtract). It hands the work on to bsdtar (libarchive-tools):
//   a -r -- <archive> <folder>       packs the folder, leaving out the archive itself. No served package
//                                    writes RAR, so the archive is a zip file under the .rar name.
//   x -p- -o+ -- <archive> <folder>  unpacks into the folder, overwriting (bsdtar reads zip and real RAR).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

static class FilesRar
{
	static int Main(string[] args)
	{
		int sep = Array.IndexOf(args, "--");
		if (args.Length == 0 || sep < 0 || args.Length != sep + 3 || (args[0] != "a" && args[0] != "x"))
		{
			Console.Error.WriteLine("usage: FilesRar a -r -- <archive> <folder> | FilesRar x -p- -o+ -- <archive> <folder>");
			return 2;
		}
		string archive = Path.GetFullPath(args[sep + 1]), folder = Path.GetFullPath(args[sep + 2]);
		if (args[0] == "x")
			return BsdTar("-x", "-f", archive, "-C", folder);

		List<string> entries = Directory.EnumerateFileSystemEntries(folder)
			.Where(e => Path.GetFullPath(e) != archive).Select(Path.GetFileName).ToList();
		string tmp = Path.GetTempFileName();
		entries.InsertRange(0, new[] { "--format", "zip", "-c", "-f", tmp, "-C", folder });
		int rc = BsdTar(entries.ToArray());
		if (rc == 0)
		{
			using (FileStream from = File.OpenRead(tmp), to = File.Create(archive))
				from.CopyTo(to);
		}
		File.Delete(tmp);
		return rc;
	}

	static int BsdTar(params string[] args)
	{
		ProcessStartInfo info = new ProcessStartInfo("bsdtar", string.Join(" ", args.Select(a => "\"" + a.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"")));
		info.UseShellExecute = false;
		using (Process p = Process.Start(info))
		{
			p.WaitForExit();
			return p.ExitCode;
		}
	}
}
