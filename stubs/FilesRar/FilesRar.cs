// Stand-in for the RAR command line that Files.Net runs as FilesRar.exe from the site's root
// (UCFilesOper, UCFilesUpload). It takes the two forms the site gives:
//   a -r -- ARCHIVE DIR         packs DIR's files and sub-folders into ARCHIVE, leaving the
//                               archive itself out (".rar" is added where ARCHIVE has no extension)
//   x -p- -o+ -- ARCHIVE DEST   unpacks ARCHIVE into DEST, overwriting
// No package writes RAR, so it packs in the zip format: it reads only the archives it wrote.
using System;
using System.IO;
using System.IO.Compression;

class FilesRar
{
	static int Main(string[] args)
	{
		int n = Array.IndexOf(args, "--");
		if (n < 1 || args.Length != n + 3 || (args[0] != "a" && args[0] != "x"))
		{
			Console.Error.WriteLine("usage: FilesRar a -r -- ARCHIVE DIR | x -p- -o+ -- ARCHIVE DEST");
			return 1;
		}
		string archive = Path.GetFullPath(args[n + 1]);
		string dir = Path.GetFullPath(args[n + 2]).TrimEnd('/') + "/";
		if (args[0] == "a")
		{
			if (Path.GetExtension(archive) == "") archive += ".rar";
			using (ZipArchive zip = new ZipArchive(File.Create(archive), ZipArchiveMode.Create))
			{
				foreach (string sub in Directory.GetDirectories(dir, "*", SearchOption.AllDirectories))
					zip.CreateEntry(sub.Substring(dir.Length) + "/");
				foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
					if (file != archive)
						using (Stream from = File.OpenRead(file), to = zip.CreateEntry(file.Substring(dir.Length)).Open())
							from.CopyTo(to);
			}
		}
		else
		{
			using (ZipArchive zip = new ZipArchive(File.OpenRead(archive), ZipArchiveMode.Read))
				foreach (ZipArchiveEntry entry in zip.Entries)
				{
					string to = Path.Combine(dir, entry.FullName);
					Directory.CreateDirectory(Path.GetDirectoryName(to));
					if (entry.Name != "")
						using (Stream from = entry.Open(), file = File.Create(to))
							from.CopyTo(file);
				}
		}
		return 0;
	}
}
