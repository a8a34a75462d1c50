/*
 * Defines stat-key and mission-mode enums, and the later MissionMode members alias the four base
 * values.
 */
using System;

namespace thrts {
	public enum MMOKey {
		MMO_STR,
		MMO_VIT,
		MMO_AGI,
		MMO_INT,
		MMO_LUC,
		MMO_REST,
		MMO_LEVEL,
	}

	public enum MissionMode{
		Story,
		Coop,
		VS,
		Single,
		// ゲーム側の呼び名
		CPU = Single,
		Twitter = Story,
		Vs2 = VS,
		Double = VS,
		Vs4 = Coop,
	}
}
