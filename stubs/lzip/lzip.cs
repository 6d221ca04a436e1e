// Stand-in for the lzip plugin (zip archives): hands the work to System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;

public static class lzip
{
	/// <summary>
	/// Extracts every entry of the archive under outPath, overwriting files already there.
	/// Returns 1 on success, -1 when the archive cannot be opened, -2 when extraction fails;
	/// progress[0] counts the files written.
	/// </summary>
	public static int decompress_File(string zipArchive, string outPath = null, int[] progress = null, byte[] FileBuffer = null, ulong[] proc = null, string password = null)
	{
		ZipArchive archive;
		try
		{
			archive = FileBuffer != null ? new ZipArchive(new MemoryStream(FileBuffer), ZipArchiveMode.Read) : ZipFile.OpenRead(zipArchive);
		}
		catch (Exception)
		{
			return -1;
		}

		using (archive)
		{
			try
			{
				string root = Path.GetFullPath(outPath ?? Path.GetDirectoryName(Path.GetFullPath(zipArchive)));
				Directory.CreateDirectory(root);
				foreach (var entry in archive.Entries)
				{
					string name = entry.FullName.Replace('\\', '/');
					string target = Path.GetFullPath(Path.Combine(root, name.Replace('/', Path.DirectorySeparatorChar)));
					if (!target.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
					{
						return -2;
					}
					if (name.EndsWith("/"))
					{
						Directory.CreateDirectory(target);
						continue;
					}
					Directory.CreateDirectory(Path.GetDirectoryName(target));
					entry.ExtractToFile(target, true);
					if (progress != null && progress.Length > 0)
					{
						progress[0]++;
					}
				}
				return 1;
			}
			catch (Exception)
			{
				return -2;
			}
		}
	}

	/// <summary>
	/// Zips the files under sourceDir (paths relative to it) into zipArchive, replacing it.
	/// Level 0 stores, 1 to 5 compress fast, higher levels compress best. Returns 1, or -1 on failure.
	/// </summary>
	public static int compressDir(string sourceDir, int levelOfCompression, string zipArchive)
	{
		try
		{
			var level = levelOfCompression <= 0 ? CompressionLevel.NoCompression : levelOfCompression <= 5 ? CompressionLevel.Fastest : CompressionLevel.Optimal;
			if (File.Exists(zipArchive))
			{
				File.Delete(zipArchive);
			}
			ZipFile.CreateFromDirectory(sourceDir, zipArchive, level, false);
			return 1;
		}
		catch (Exception)
		{
			return -1;
		}
	}
}
