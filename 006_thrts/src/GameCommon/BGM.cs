/*
 * Keeps a static table that maps each BGMList value to a stream path and two loop points, and
 * drives one shared stream sound through it. Play looks up the entry, fades out any current track,
 * then creates, loops, fades in and starts the new one. Stop fades the current track out and
 * Release stops it at once. Both clear the shared reference, so the next Play starts fresh.
 */
using System.Collections.Generic;

using umw;

namespace thrts.GameCommon
{
	public class BGM
	{
		private static Dictionary<BGMList, BGMInformation> bgms;
		private static StreamSound bgm;

		static BGM()
		{
			bgms = new Dictionary<BGMList, BGMInformation>();
			bgm = null;

			// NONE maps to null, so Play(BGMList.NONE) does nothing and leaves any current track
			// playing.
			bgms.Add( BGMList.NONE, null );
			bgms.Add( BGMList.HAKUREI, new BGMInformation( "博麗", "BGM/Battle_Hakurei.ogg", 16.000F, 208.000F ) );
			bgms.Add( BGMList.MAHOU, new BGMInformation( "魔法の森", "BGM/Battle_MahouNoMori.ogg", 29.090F, 189.091F ) );
			bgms.Add( BGMList.HITOZATO, new BGMInformation( "人里", "BGM/Battle_Hitozato.ogg", 31.384F, 241.846F ) );
			bgms.Add( BGMList.TENKAI,  new BGMInformation( "天界", "BGM/Battle_Tenkai.ogg", 6.620F, 153.931F ) );
			bgms.Add( BGMList.TAIYO,  new BGMInformation( "太陽の畑", "BGM/Battle_TaiyouNoHatake.ogg", 12.229F, 171.210F ) );
			bgms.Add( BGMList.SENKAI, new BGMInformation( "仙界", "BGM/Battle_Senkai.ogg", 8.000F, 248.000F ) );
			bgms.Add( BGMList.CHIKURIN, new BGMInformation( "竹林", "BGM/Battle_Chikurin.ogg", 16.500F, 180.000F ) );
			bgms.Add( BGMList.YOUKAI, new BGMInformation( "妖怪の山", "BGM/Battle_YoukaiNoYama.ogg", 19.741F, 238.064F ) );
			bgms.Add( BGMList.KOUMA, new BGMInformation( "紅魔館", "BGM/Battle_Kouma.ogg", 35.200F, 236.800F ) );
			bgms.Add( BGMList.KYOUTO, new BGMInformation( "旧都", "BGM/Battle_Kyuuto.ogg", 71.111F, 241.777F ) );
			bgms.Add( BGMList.HITOZATO_NIGHT, new BGMInformation( "人里(夜)", "BGM/Battle_HitozatoYoru.ogg", 14.222F, 213.3333F ) );
			bgms.Add( BGMList.MUGENKAN_GATE, new BGMInformation( "夢幻館の門", "BGM/Battle_MugenkanGate.ogg", 29.538F, 197.538F ) );

			bgms.Add( BGMList.STORY_1, new BGMInformation( "ストーリー1", "BGM/Boushuen_Story1.ogg", 12.521F, 68.869F) );
			bgms.Add( BGMList.STORY_2, new BGMInformation( "ストーリー2", "BGM/Boushuen_Story2.ogg", 14.222F, 85.333F ) );
			bgms.Add( BGMList.STORY_3, new BGMInformation( "ストーリー3", "BGM/Boushuen_Story3.ogg", 6.382F, 72.255F ) );
			bgms.Add( BGMList.WIN, new BGMInformation( "Win", "BGM/Boushuen_Win.ogg", 5.538F, 35.076F) );
			bgms.Add( BGMList.LOSE, new BGMInformation( "Lose", "BGM/Boushuen_Lose.ogg", 2.0F, 26.0F ) );
		}

		public static void Play( BGMList list )
		{
			// The indexer throws KeyNotFoundException for any BGMList value not added in the
			// static constructor.
			var i = bgms[list];
			if ( i != null )
			{
				// The old stream is faded rather than stopped, so both tracks overlap during the
				// 2.0 fade before the reference is replaced.
				if ( bgm != null ) { bgm.FadeOut( 2.0F ); }
				bgm = SoundManager.CreateStreamSound( i.Path, 1.0F );
				bgm.SetLoop( i.LoopStart, i.LoopEnd );
				bgm.FadeIn( 2.0F, 1.0F );
				bgm.Play( 0 );
			}
		}

		public static void Stop()
		{
			if ( bgm != null )
			{
				bgm.FadeOut( 2.0F );
				// The reference is dropped while the fade is still running, so nothing here can
				// reach that sound again.
				bgm = null;
			}
		}

		public static void Release()
		{
			if ( bgm != null )
			{
				// Unlike Stop, this ends playback immediately with no fade.
				bgm.Stop();
				bgm = null;
			}
		}
	}

	/// <summary>
	/// Name is stored but not read by the code here.
	/// </summary>
	class BGMInformation
	{
		public string Name;
		public string Path;
		public float LoopStart;
		public float LoopEnd;

		public BGMInformation( string name, string path, float loopStart, float loopEnd )
		{
			Name = name;
			Path = path;
			LoopStart = loopStart;
			LoopEnd = loopEnd;
		}
	}
}
