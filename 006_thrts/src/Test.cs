/*
 * Runs a mission script headlessly or on screen and can record unit statistics to a CSV file.
 * Initialize parses the command line, compiles the input script, picks the named non-abstract
 * class deriving from thrts.Mission, starts the engine and adds an offline battle scene. Calculate
 * must follow a successful Initialize, because it reads the scene that Initialize creates.
 * Calculate steps the engine up to the frame limit and snapshots units each frame. It then writes
 * one column pair per type and faction, holding count and HP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Core = umw.Core;
using Point2D = umw.Point2D;
using FileManager = umw.FileManager;

namespace thrts
{
	static class TestExtention
	{
		/// <summary>
		/// Yields ancestors nearest first by recursing up the chain, and yields nothing for a type
		/// with no base type.
		/// </summary>
		public static IEnumerable<Type> BaseTypes(this Type type)
		{
			if (type.BaseType != null)
			{
				yield return type.BaseType;
				foreach (var baseType in type.BaseType.BaseTypes())
					yield return baseType;
			}
		}
	}
	class Test
	{
		string input = string.Empty;
		string class_ = string.Empty;
		string output = string.Empty;
		bool highspeed = false;
		bool rendering = true;
		/// <summary>
		/// Default frame limit, kept when the -f value does not parse as an integer.
		/// </summary>
		int frame = 900;

		Game.Battle scene = null;

		List<FrameData> framedata = new List<FrameData>();

		public Test() {}

		public bool Initialize()
		{
			var cp = new Renlenix.Common.CommandParser();
			cp.Argument("i", "in", "input file", 3, (__p, v) => input = v);
			cp.Argument("c", "class", "class", 3, (__p, v) => class_ = v);
			cp.Argument("o", "out", "output file", 3, (__p, v) => output = v);
			cp.Argument("h", "highspeed", "IsHighSpeedMode(y/n)", 3, (__p, v) => highspeed = v == "y");
			cp.Argument("r", "rendering", "IsRendering(y/n)", 3, (__p, v) => rendering = v == "y");
			int parsedFrame = 0;
			// An unparsable value such as "abc" fails TryParse, so frame is assigned its own
			// current value.
			cp.Argument("f", "frame", "MaxFrame", 3, (__p, v) => frame = int.TryParse(v, out parsedFrame) ? parsedFrame : frame);
			cp.Parse();

			Console.WriteLine("Input = {0}", input);
			Console.WriteLine("Class = {0}", class_);

			//初期化をする前に解像度だけ取得
			int width = 0; int height = 0;
			// Any other resolution leaves width and height at 0 and skips screen configuration.
			if(Config.Instance.ConfigRoot.BasicSetting.DisplaySetting.Resolution == Setting_ReaderWriter.Resolution._800x600){
				width = 800; height = 600; Game.ScreenConfiguration.InitializeAs800();
			} else if(Config.Instance.ConfigRoot.BasicSetting.DisplaySetting.Resolution == Setting_ReaderWriter.Resolution._1280x720){
				width = 1280; height = 720; Game.ScreenConfiguration.InitializeAs1280();
			}

			var newasm = thrts.Script.Script.CompileFile(Enumerable.Empty<string>(), new string[] { input });
			if (newasm == null)
				return false;

			// Ancestors are matched by their full-name string, so any ancestor named thrts.Mission
			// qualifies.
			var types = newasm.GetTypes().Where(a => !a.IsAbstract && a.IsClass && a.BaseTypes().Any(__ => __.FullName == "thrts.Mission"));
			// class_ must be the namespace-qualified name; if it does not match, the method
			// returns false before the engine starts.
			var type = types.FirstOrDefault(a => a.FullName == this.class_);
			if (type == null)
				return false;

			if (!umw.Core.Initialize("とうほう☆ストラテジー テスト", new umw.Point2D(width, height), false))
			{
				MessageBox.Show("初期化に失敗しました。");
				return false;
			}

			if (highspeed)
			{
				Core.TargetFPS = 3600;
			}
			else
			{
				Core.TargetFPS = 30;
			}

			if (rendering)
			{
				Core.IsRendering = true;
			}
			else
			{
				Core.IsRendering = false;
			}

			// データベースのパスの追加
			FileManager.SetRootDirectories(new string[] { "Data.pack/" });

			// スクリプトファイルの読み込み
			thrts.Script.Cache.Load(new thrts.Script.ModCompileParameter[] { new thrts.Script.ModCompileParameter("Data.pack/") });

			var mi = newasm.CreateInstance(type.FullName) as thrts.Mission;
			scene = new Game.BattleOffline(mi, new Game.InitializeParameter(), false, Game.BattleOffline.ReturnTarget.Title);
			Core.AddScene(scene);

			return true;
		}

		public void Calculate()
		{
			// Stops when DoEvent returns false or the world time reaches frame; frames at time 0
			// are not recorded.
			while (Core.DoEvent() && scene.World.CurrentTime < frame)
			{
				//	umw update
				Core.Update();

				if (scene.World.CurrentTime > 0)
				{
					var units = scene.World.UnitManager_.GetAllUnits();
					FrameData f = new FrameData(units.ToArray());
					framedata.Add(f);
				}
			}

			if (output != string.Empty)
			{
				// Tuples compare by value, so Distinct merges repeats. The second OrderBy is
				// stable, so rows sort by faction string first and by type second:
				// (B,0),(A,1),(A,0) becomes A(0),B(0),A(1).
				var arr = framedata.SelectMany((a) => a.Data.Select(__ => new Tuple<string, string>(__.Item1, __.Item2))).Distinct().OrderBy(a => a.Item1).OrderBy(a => a.Item2).ToArray();

				List<string> writer = new List<string>();

				string line = string.Empty;

				foreach (var item in arr)
				{
					// Each header ends in two commas, so it spans the count and HP columns.
					line += item.Item1 + "(" + item.Item2 + "),,";
				}

				writer.Add(line);

				foreach (var fd in framedata)
				{
					line = string.Empty;
					foreach (var item in arr)
					{
						var m = fd.Data.Where(a => a.Item1 == item.Item1 && a.Item2 == item.Item2).FirstOrDefault();
						if (m == null)
						{
							// A group absent in this frame still fills both of its columns.
							line += "0,0,";
							continue;
						}
						line += m.Item3.ToString() + "," + m.Item4.ToString() + ",";
					}
					writer.Add(line);
				}

				System.IO.File.WriteAllLines(output, writer.ToArray());
			}

			Core.FinalizeCore();
		}

		class FrameData
		{
			public Tuple<string, string, int, int>[] Data { get; private set; }
			public FrameData(Game.Unit[] units)
			{
				// One group per parameter type and faction index.
				var a = units.GroupBy(c => c.Parameter.GetType().FullName + "_" + c.Faction_.Index);
				// Item3 is the unit count and Item4 is the summed HP of the group.
				var b = a.Select(c => new Tuple<string, string, int, int>(c.First().Parameter.GetType().FullName, c.First().Faction_.Index.ToString(), c.Count(), c.Sum(__ => __.HP)));
				Data = b.ToArray();
			}
		}
	}
}
