/*
 * Picks the highest-numbered DataNN.pack present, from Data05 down to Data01, and registers it as
 * a FileManager root, followed by every lower-numbered pack, Data.pack, the MOD folder and the
 * working directory, in that order. It then empties the script cache, compiles the MOD folder
 * sources and the .cs files found under Data.pack, drops null results and loads the rest into the
 * cache.
 */
namespace thrts
{
	using System.IO;
	using System.Linq;
	using thrts.Script;
	using umw;

	public class VersionDefault
	{
		public static void LoadDefault()
		{
			// Only the highest pack is tested; each branch then lists every lower pack by name.
			// For example, with Data05.pack absent but Data03.pack present, the third branch
			// registers Data03 through Data.pack, then MOD/ and ./.
			if(File.Exists("Data05.pack"))
			{
				FileManager.SetRootDirectories(new[]
				{
					new PathAndKey("Data05.pack", "PACK_KEY_PLACEHOLDER"),
					new PathAndKey("Data04.pack", "PACK_KEY_PLACEHOLDER"),
					new PathAndKey("Data03.pack", "PACK_KEY_PLACEHOLDER"),
					new PathAndKey("Data02.pack", "PACK_KEY_PLACEHOLDER"),
					new PathAndKey("Data01.pack", "PACK_KEY_PLACEHOLDER"),
					new PathAndKey("Data00.pack", "PACK_KEY_PLACEHOLDER"),
					new PathAndKey("Data.pack", "PACK_KEY_PLACEHOLDER"),
					new PathAndKey("MOD/"),
					new PathAndKey("./"),
				});

			}
			else if (File.Exists("Data04.pack"))
			{
				FileManager.SetRootDirectories(new[]
				{
					new PathAndKey("Data04.pack", "PACK_KEY_PLACEHOLDER"),
					new PathAndKey("Data03.pack", "PACK_KEY_PLACEHOLDER"),
					new PathAndKey("Data02.pack", "PACK_KEY_PLACEHOLDER"),
					new PathAndKey("Data01.pack", "PACK_KEY_PLACEHOLDER"),
					new PathAndKey("Data00.pack", "PACK_KEY_PLACEHOLDER"),
					new PathAndKey("Data.pack", "PACK_KEY_PLACEHOLDER"),
					new PathAndKey("MOD/"),
					new PathAndKey("./"),
				});

			}
			else if(File.Exists("Data03.pack"))
			{
				FileManager.SetRootDirectories(new[]
				{
					new PathAndKey("Data03.pack", "PACK_KEY_PLACEHOLDER"),
					new PathAndKey("Data02.pack", "PACK_KEY_PLACEHOLDER"),
					new PathAndKey("Data01.pack", "PACK_KEY_PLACEHOLDER"),
					new PathAndKey("Data00.pack", "PACK_KEY_PLACEHOLDER"),
					new PathAndKey("Data.pack", "PACK_KEY_PLACEHOLDER"),
					new PathAndKey("MOD/"),
					new PathAndKey("./"),
				});
			}
			else if (File.Exists("Data02.pack"))
			{
				FileManager.SetRootDirectories(new[]
				{
					new PathAndKey("Data02.pack", "PACK_KEY_PLACEHOLDER"),
					new PathAndKey("Data01.pack", "PACK_KEY_PLACEHOLDER"),
					new PathAndKey("Data00.pack", "PACK_KEY_PLACEHOLDER"),
					new PathAndKey("Data.pack", "PACK_KEY_PLACEHOLDER"),
					new PathAndKey("MOD/"),
					new PathAndKey("./"),
				});
			}
			else if (File.Exists("Data01.pack"))
			{
				FileManager.SetRootDirectories(new[]
				{
					new PathAndKey("Data01.pack", "PACK_KEY_PLACEHOLDER"),
					new PathAndKey("Data00.pack", "PACK_KEY_PLACEHOLDER"),
					new PathAndKey("Data.pack", "PACK_KEY_PLACEHOLDER"),
					new PathAndKey("MOD/"),
					new PathAndKey("./"),
				});
			}
			else
			{
				// Reached when none of Data01 to Data05 exist; Data00.pack is listed here without
				// its own existence test.
				FileManager.SetRootDirectories(new[]
				{
					new PathAndKey("Data00.pack", "PACK_KEY_PLACEHOLDER"),
					new PathAndKey("Data.pack", "PACK_KEY_PLACEHOLDER"),
					new PathAndKey("MOD/"),
					new PathAndKey("./"),
				});
			}


			// Emptied first, so scripts from an earlier load are not kept alongside the ones
			// compiled below.
			Cache.Clear();

			// Both compilations pass an empty sequence as their first argument. StartWith prepends
			// the MOD build, so the array runs MOD first, then base, and ExceptNull removes
			// whichever compile returned null, leaving zero, one or two assemblies.
			var assemblies = new[] 
			{
				Script.Script.CompileFile(Enumerable.Empty<string>().AsEnumerable<string>(), FileManager.EnumerateFiles("./Data.pack", "*.cs", SearchOption.AllDirectories).ToArray()), 
			}.
			StartWith(Script.Script.Compile(Enumerable.Empty<string>(), "MOD\\")).
			ExceptNull().
			ToArray();

			// Receives the assemblies in that MOD-then-base order.
			Cache.Load(assemblies);
		}
	}
}
