/*
 * Writes a plain-text snapshot of every unit to a dump file for debugging. InitDumpFile must run
 * first: it sets the shared static file name and creates the file with a timestamp header. Each
 * DumpUnits call then appends one block, grouping units by faction index, then by name, each group
 * ordered by KindID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;
using thrts.Game;
using thrts.Network;
using System.IO;

namespace thrts.Debug
{
	class DumpUnit
	{
		// --- members ---------------------------------------- 
		static readonly DumpUnit instance = new DumpUnit();
		/// <summary>
		/// DumpUnits writes nothing while this is empty, so it does nothing until InitDumpFile has
		/// run.
		/// </summary>
		static string dumpFileName = string.Empty;

		private DumpUnit()
		{
		}

		// --- property ---------------------------------------- 
		public static DumpUnit Instance
		{
			get
			{
				return instance;
			}
		}

		// --- method ---------------------------------------- 
		static public void InitDumpFile(string str = null)
		{
			if (str == null)
				str = DateTime.Now.ToString("yyMMdd_HHmmss");

			dumpFileName = "UnitDump_" + str + ".dat";

			// Without the append flag this creates the file, or truncates an existing one with the
			// same name.
			StreamWriter sw = new StreamWriter(dumpFileName);

			sw.WriteLine(DateTime.Now.ToString());
			sw.WriteLine();
			sw.Close();
		}

		static public void DumpUnits( IWorld world )
		{
			var um = world.UnitManager as UnitManager;

			if (um != null && 0 < dumpFileName.Length)
			{
				IEnumerable<Unit> unitQuery;

				StreamWriter sw = new StreamWriter(dumpFileName, true);

				sw.WriteLine("frame:\t"+InputPayload.DefaultFrameNum.ToString());
				sw.WriteLine("units:");

				foreach (var fIndex in um.GetAllUnits().Select(p => p.Faction.Index).Distinct())
				{
					sw.WriteLine("Faction : " + fIndex.ToString());
					// This query is lazy, so GetAllUnits is run again for each name below.
					unitQuery = um.GetAllUnits().Where(p => { return p.Faction.Index == fIndex; });

					foreach (var uName in unitQuery.Select(p => p.Name).Distinct())
					{
						sw.WriteLine(uName + "\t");
						foreach (var u in unitQuery.Where(p => p.Name == uName).OrderBy(p => p.KindID))
						{
							// A line looks like "007 :   Pos (   3.50, ..." because D03 pads the
							// ID to three digits and PadLeft(6) right-aligns each coordinate.
							sw.Write(u.UniqueID.ToString("D03"));
							sw.Write(" : ");
							sw.Write("Pos ( "); ;
							sw.Write(u.Pos.X.ToString("##0.00").PadLeft(6) + ", ");
							sw.Write(u.Pos.Y.ToString("##0.00").PadLeft(6) + ", ");
							sw.Write(u.Pos.Z.ToString("##0.00").PadLeft(6) + " )");
							sw.Write(" , ");
							sw.Write("HP ( " + u.HP + "/" + u.MaxHP + " )");
							sw.WriteLine();
						}
					}
				}
				sw.WriteLine();

				sw.Close();
			}
		}
	}
}
