/*
 * Draws a two-color bar that compares the military power of the first two teams. OnFirstUpdate
 * must run first: it collects the non-neutral factions, their distinct team numbers in ascending
 * order, and a team-to-slot map that sizes and indexes the score arrays. OnUpdate re-sums each
 * team's MilitaryPower periodically. DrawActor splits the bar in proportion to those totals, or
 * shows a plain black bar during the preparatory period.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;
namespace thrts.Game
{
	using Vector2D = umw.Vector2D;
	using CenterPosition = umw.CenterPosition;
	using Color = umw.Color;
	using AlphaBlend = umw.AlphaBlend;
	using RectF = umw.RectF;
	internal class MilitaryPowerBar : Actor2D
	{
		private World world;

		private int time;

		private int[] teamScores;

		private int[] teamScoresPast;

		private Faction[] factions;

		private int[] teams;

		private Texture smoke;

		private Dictionary<int, int> teamToIndex = new Dictionary<int, int>();

		public MilitaryPowerBar(World world, int drawingPriority)
		{
			this.world = world;
			base.DrawingPriority = drawingPriority;
		}

		public override void OnFirstUpdate()
		{
			factions = world.Factions_.Where((Faction a) => !a.IsNeutral).ToArray();
			teams = factions.Select((Faction a) => a.Team).Distinct()
				.OrderBy((int a) => a)
				.ToArray();
			teams.Select((int v, int i) => Tuple.Create(v, i)).ForEach(delegate(Tuple<int, int> a)
			{
				teamToIndex.Add(a.Item1, a.Item2);
			});
			teamScores = new int[teams.Count()];
			teamScoresPast = new int[teams.Count()];
			smoke = Utls.LoadTextureDDSorPNG("System/UI/Smoke");
		}

		public override void OnUpdate()
		{
			if (world.CanProgressGames())
			{
				// The % applies before the *, so this holds whenever time is a multiple of 30.
				// time only advances while the game can progress, so paused frames are not
				// counted.
				if (time % 30 * 10 == 0)
				{
					for (int i = 0; i < teamScores.Length; i++)
					{
						teamScoresPast[i] = teamScores[i];
						teamScores[i] = 0;
					}
					foreach (Faction faction in world.Factions_)
					{
						if (!faction.IsNeutral)
						{
							teamScores[teamToIndex[faction.Team]] += faction.MilitaryPower;
						}
					}
				}
				time++;
			}
		}

		protected override void DrawActor()
		{
			if (world.UIScene.ShowUI)
			{
				Vector2D fiftyBarPosition;
				Vector2D fiftyBarSize;
				int displayWidth = Core.DisplaySize.X;
				// Only an exact 1280-pixel width uses the 1280 layout; every other width uses the
				// 800 layout. Both branches trim 2 pixels from the top and bottom, plus 16 or 8
				// pixels of width.
				if (displayWidth == 1280)
				{
					fiftyBarPosition = UIDefinition.FiftyBarPosition1280;
					fiftyBarSize = UIDefinition.FiftyBarSize1280;
					fiftyBarSize.X = fiftyBarSize.X - 16f;
					fiftyBarPosition.Y = fiftyBarPosition.Y + 2f;
					fiftyBarSize.Y = fiftyBarSize.Y - 4f;
				}
				else
				{
					fiftyBarPosition = UIDefinition.FiftyBarPosition800;
					fiftyBarSize = UIDefinition.FiftyBarSize800;
					fiftyBarSize.X = fiftyBarSize.X - 8f;
					fiftyBarPosition.Y = fiftyBarPosition.Y + 2f;
					fiftyBarSize.Y = fiftyBarSize.Y - 4f;
				}
				if (world.Mission.PreparatoryPeriodTime >= world.CurrentTime)
				{
					DrawRectangle(new Vector2D(fiftyBarPosition.X, fiftyBarPosition.Y), Vector2D.Zero, CenterPosition.Center, 0f, new Vector2D(1f, 1f), new RectF(0f, 0f, fiftyBarSize.X, fiftyBarSize.Y), null, umw.Color.Black, AlphaBlend.Alpha, base.DrawingPriority);
				}
				else
				{
					float leftRatio = 1f;
					float rightRatio = 1f;
					// Only slots 0 and 1, the two lowest team numbers, are compared, and with
					// fewer than two teams nothing is drawn. Scores of 300 and 100 give ratios
					// 0.75 and 0.25, and a zero total splits 0.5/0.5.
					if (teamScores.Length >= 2)
					{
						int totalScore = teamScores[0] + teamScores[1];
						leftRatio = (totalScore > 0) ? ((float)teamScores[0] / (float)totalScore) : 0.5f;
						rightRatio = (totalScore > 0) ? ((float)teamScores[1] / (float)totalScore) : 0.5f;
						// Red is anchored at the bar's left edge and blue at its right edge, each
						// stretching the smoke texture to width*ratio by height, so the two meet
						// at the split point.
						DrawRectangle(new Vector2D(fiftyBarPosition.X - fiftyBarSize.X / 2f, fiftyBarPosition.Y), Vector2D.Zero, CenterPosition.UpperLeft, 0f, new Vector2D(fiftyBarSize.X * leftRatio / smoke.Size.X, fiftyBarSize.Y / smoke.Size.Y), new RectF(0f, 0f, smoke.Size.X, smoke.Size.Y), smoke, umw.Color.Red, AlphaBlend.Alpha, base.DrawingPriority);
						DrawRectangle(new Vector2D(fiftyBarPosition.X + fiftyBarSize.X / 2f, fiftyBarPosition.Y), Vector2D.Zero, CenterPosition.UpperRight, 0f, new Vector2D(fiftyBarSize.X * rightRatio / smoke.Size.X, fiftyBarSize.Y / smoke.Size.Y), new RectF(0f, 0f, smoke.Size.X, smoke.Size.Y), smoke, umw.Color.Blue, AlphaBlend.Alpha, base.DrawingPriority);
					}
				}
			}
		}
	}
}
