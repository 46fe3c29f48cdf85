/*
 * Reads a whole file into memory: leading slashes are stripped so the path is relative to the
 * working directory, and the file is copied in 16 KB chunks until Read returns 0.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

public class OggSong
{
	public static MemoryStream Load(string oggFile, bool localContent = true)
	{
		oggFile = oggFile.TrimStart(new char[]
		{
			'/'
		});
		FileStream fileStream = System.IO.File.OpenRead(oggFile);
		MemoryStream memoryStream = new MemoryStream();
		OggSong.CopyStream(fileStream, memoryStream);
		fileStream.Close();
		return memoryStream;
	}

	public static void CopyStream(Stream input, Stream output)
	{
		byte[] buffer = new byte[16384];
		int count;
		while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
		{
			output.Write(buffer, 0, count);
		}
	}
}
