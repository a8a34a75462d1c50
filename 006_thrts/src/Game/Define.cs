/*
 * Shared game constants and lookup data: single-bit object masks for classifying objects, timing
 * and speed values, life-bar and MP-bar colors, and a table of faction colors. The static
 * constructor fills the faction color table once and then copies it into a second array of
 * umw.Color, so both arrays hold the same component values at each index.
 */
using umw;

namespace thrts.Game
{
	class Define
	{
		#region  定数

		public const int PriorityCuorsor = 0x40000009;

		/// <summary>
		/// Sets the length of both faction color arrays, so a valid faction color index runs from 0
		/// to 12.
		/// </summary>
		public const int FactionMax = 13;

		/// <summary>資源オブジェクトのビットマスク</summary>
		public const ushort ResourceObjectMask = 4;		// (byte)b00000100

		/// <summary>建築物のビットマスク</summary>
		public const ushort BuildingMask = 8;			// (byte)b00001000

		/// <summary>建築中オブジェクトのビットマスク</summary>
		public const ushort ConstructionSiteMask = 16;		// (byte)b00010000

		/// <summary>建築予定オブジェクトのビットマスク</summary>
		public const ushort ConstructionPlannedSiteMask = 32;		// (byte)b00100000

		/// <summary>ユニットオブジェクトのビットマスク</summary>
		public const ushort UnitObjectMask = 64;		// (byte)b01000000

		/// <summary>
		/// 選択マスク
		/// </summary>
		public const ushort SelectedObjectMask = 128;	// (byte)b10000000

		/// <summary>地面との衝突判定を行う相手ののビットマスク</summary>
		public const ushort CollisionObjectNormalMask = 256;		// (byte)b0000000100000000

		/// <summary>地面との衝突判定を行う相手ののビットマスク</summary>
		public const ushort CollisionObjectLayer1Mask = 512;		// (byte)b0000001000000000

		/// <summary>地面との衝突判定を行う相手ののビットマスク</summary>
		public const ushort CollisionObjectMask = 768;		// (byte)b0000001100000000

		/// <summary>セレクターマスク</summary>
		public const ushort SelectorMask = 512;		// (byte)b0000001000000000

		/// <summary>膠着判定のビットマスク</summary>
		public const ushort StayedMask = 1024;		// (byte)b0000010000000000

		/// <summary>True Sightから視界から消えうせるフレーム数</summary>
		public const int ViewRangeLeavingTime = 60;

		/// <summary>地形からの高さタイプの速さ</summary>
		public const float GroundToFlySpeed = 8;

		#endregion
		#region プロパティ

		/// <summary>
		/// Faction colors indexed by faction number, left null until the static constructor assigns
		/// it.
		/// </summary>
		public static Color[] Colors = null;

		/// <summary>
		/// Holds the same faction colors as Colors, converted component by component into
		/// umw.Color.
		/// </summary>
		public static umw.Color[] ColorsUMW = null;

		/// <summary>不可の発見状態の色</summary>
		public static umw.Color LifeBarNone = new umw.Color(0.5f, 0.5f, 0.5f, 1.0f);

		/// <summary>粘土相当の発見状態の色</summary>
		public static umw.Color LifeBarClay = new umw.Color(206f / 255, 38f / 255, 38f / 255, 1.0f);

		/// <summary>布相当の発見状態の色</summary>
		public static umw.Color LifeBarCloth = new umw.Color(0f / 255, 211f / 255, 255f / 255, 1.0f);

		/// <summary>紙相当の発見状態の色</summary>
		public static umw.Color LifeBarPaper = new umw.Color(0f / 255, 200f / 255, 0f / 255, 1.0f);

		/// <summary>ヒーロー相当の発見状態の色</summary>
		public static umw.Color LifeBarHero = new umw.Color(1, 1, 1, 1);

		/// <summary>
		/// Color of the MP bar: red and green at half intensity, blue at full.
		/// </summary>
		public static umw.Color MPBar = new umw.Color(0.5f, 0.5f, 1, 1);

		/// <summary>自ユニットの体力の色</summary>
		public static umw.Color LifeBarSelf = new umw.Color(14f / 255, 106f / 255, 0f / 255, 1.0f);

		/// <summary>友軍ユニットの体力の色</summary>
		public static umw.Color LifeBarAlly = new umw.Color(0f / 255, 39f / 255, 230f/ 255, 1.0f);

		/// <summary>敵ユニットの体力の色</summary>
		public static umw.Color LifeBarEnemy = new umw.Color(139f / 255, 0f / 255, 46f / 255, 1.0f);

		/// <summary>
		/// Background of the bars: black at 50% alpha.
		/// </summary>
		public static umw.Color LifeBarBack = new umw.Color(0, 0, 0, 0.5f);

		#endregion
		#region メソッド

		/// <summary>
		/// Runs once before the first access to any static member, so Colors and ColorsUMW are
		/// filled before anyone reads them.
		/// </summary>
		static Define()
		{
            // Components are written as value/255 so each 0–255 channel maps into 0–1; for
            // example, 55/255f is about 0.216.
            Colors = new Color[FactionMax];
            Colors[0] = new Color(255 / 255f, 0 / 255f, 0 / 255f, 1.0f);    // red
            Colors[1] = new Color(0 / 255f, 55 / 255f, 255 / 255f, 1.0f);   // blue
            Colors[2] = new Color(28 / 255f, 230 / 255f, 185 / 255f, 1.0f);    // green
            Colors[3] = new Color(84 / 255f, 0 / 255f, 129 / 255f, 1.0f);   // violet
            Colors[4] = new Color(255 / 255f, 252 / 255f, 1 / 255f, 1.0f);  // yellow
            Colors[5] = new Color(254 / 255f, 138 / 255f, 14 / 255f, 1.0f);  // orange
            Colors[6] = new Color(32 / 255f, 192 / 255f, 0 / 255f, 1.0f);  // std green
            Colors[7] = new Color(229 / 255f, 91 / 255f, 176 / 255f, 1.0f); // pink
            Colors[8] = new Color(149 / 255f, 150 / 255f, 151 / 255f, 1.0f);  // gray
            Colors[9] = new Color(126 / 255f, 191 / 255f, 241 / 255f, 1.0f);   // light blue
            Colors[10] = new Color(16 / 255f, 98 / 255f, 70 / 255f, 1.0f);   // s green
            Colors[11] = new Color(78 / 255f, 42 / 255f, 004 / 255f, 1.0f);   // brown
            Colors[12] = new Color(128 / 255f, 128 / 255f, 128 / 255f, 1.0f); // gray

            ColorsUMW = new umw.Color[FactionMax];
            // Copies R, G, B and A of every entry, so index i in ColorsUMW always matches index i
            // in Colors.
            for (int i = 0; i < FactionMax; ++i)
            {
                ColorsUMW[i] = new umw.Color(Colors[i].R, Colors[i].G, Colors[i].B, Colors[i].A);
            }

		}

		#endregion

	}
}
