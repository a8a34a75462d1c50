/*
 * Reads the embedded DefaultSetting.xml resource into a string on first use and caches it for
 * every later read.
 */
using System.IO;

namespace Setting_ReaderWriter
{
	/// <summary>
	/// 初期設定. config.xml と同じ形式の XML (DefaultSetting.xml) を埋め込みリソースとして持ちます.
	/// </summary>
	internal static class DefaultSetting
	{
		static string @default;

		internal static string Default
		{
			get
			{
				// Null marks the not-yet-loaded state; after the first read the resource stream is
				// never opened again.
				if (@default == null)
				{
					using (var stream = typeof(DefaultSetting).Assembly.GetManifestResourceStream("Setting_ReaderWriter.DefaultSetting.xml"))
					using (var reader = new StreamReader(stream))
					{
						@default = reader.ReadToEnd();
					}
				}
				return @default;
			}
		}
	}
}
