/*
 * Persists a string-to-string dictionary to "story.dat" in the working directory as a binary file.
 * The layout is a 4-byte entry count followed by key and value pairs, each string stored as a
 * 4-byte byte length and its UTF-16 little-endian bytes. Integers use BitConverter, so byte order
 * follows the machine. Load clears the dictionary and reads it back, leaving it empty when the
 * file is absent.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace thrts
{
	class SaveStory
	{
		public static Dictionary<string, string> SaveData { get; private set; }

		static SaveStory()
		{
			SaveData = new Dictionary<string, string>();
		}

		public static void Save()
		{
			var expoter = new List<byte[]>();
			expoter.Add(BitConverter.GetBytes(SaveData.Count));
			foreach (var data in SaveData)
			{
				expoter.Add(ExportString(data.Key));
				expoter.Add(ExportString(data.Value));
			}
			{
				// Concatenates all chunks in order and overwrites any existing file.
				var array = expoter.SelectMany(a => a).ToArray();
				File.WriteAllBytes("story.dat",array);
			}
		}

		public static void Load()
		{
			SaveData.Clear();
			if(File.Exists("story.dat") == false)
			{
				return;
			}
			var array = File.ReadAllBytes("story.dat");
			int point = 0;
			int count = BitConverter.ToInt32(array, point);
			point += 4;
			for(int i = 0;i < count;++i)
			{
				int length = 0;
				var key = ImportString(array, point,out length);
				point += length;
				var value = ImportString(array, point,out length);
				point += length;

				// Add throws if the file contains a duplicate key.
				SaveData.Add(key, value);
			}
		}

		/// <summary>
		/// 文字列は長さ＋unicode
		/// </summary>
		private static byte[] ExportString(string s)
		{
			var exporter = new List<byte[]>();
			var array = Encoding.Unicode.GetBytes(s);
			exporter.Add(BitConverter.GetBytes(array.Count()));
			exporter.Add(array);
			return exporter.SelectMany(a => a).ToArray();
		}

		private static string ImportString(byte[] buffer, int startIndex, out int length)
		{
			int len = 0;
			try
			{
				len = BitConverter.ToInt32(buffer, startIndex);
				var str = Encoding.Unicode.GetString(buffer, startIndex + 4, len);
				// Reports the bytes consumed so the caller can advance; "ab" encodes to 4 bytes,
				// so length is 8.
				length = 4 + len;

				return str;
			}
			catch(Exception e)
			{
				// On any read failure, wraps the error with the length, offset and a hex dump of
				// the whole buffer.
				var bufferString = string.Empty;
				foreach(var b in buffer)
				{
					bufferString += b.ToString("X2") + ",";
				}
				throw new Exception(string.Format("ImportStringError len={0}, startIndex={1} buf={2}", len, startIndex, bufferString),e);
			}
		}
	}
}
