/*
 * Describes one selectable scenario: name, text, mode, and team and player counts. A scenario
 * script overrides the virtual methods to list factions, maps, computer opponents and bombs. Each
 * default returns a new empty collection. OnInitialize has an empty body. Update is an iterator,
 * so an override can yield to pause and later resume where it left off.
 */
using System.Collections;
using System.Collections.Generic;

namespace thrts
{
    /// <summary>
    /// <para>シナリオのタイトルで表示される、選択可能なシナリオマップの内容</para>
    /// </summary>
    /// <see cref="MissionSelector"/>
    public class Mission
    {
        public string Name = string.Empty;
        public string Description = string.Empty;
        public MissionMode Mode;
        /// <summary>
        /// Defaults to one player per team.
        /// </summary>
        public int TheNumberOfMaximumSelectablePlayersInTeam = 1;
        /// <summary>
        /// No initializer, so it starts at 0, as does PreparatoryPeriodTime.
        /// </summary>
        public int TheNumberOfSelectableTeams;

        /// <summary>選択可能なテクノロジーツリー名を返すスクリプトを記述してください<summary>
        public virtual string[] GetSelectableFactions()
        {
            return new string[] { };
        }

        public virtual string[] GetEnableFactions()
        {
            return new string[] { };
        }

        /// <summary>選択可能なマップ名を返すスクリプトを記述してください<summary>
        public virtual string[] GetSelectableMaps()
        {
            return new string[] { };
        }

        /// <returns>選択できるCOMのパスを返してください<returns>
        public virtual Dictionary<string, string> GetCOMs()
        {
            // A new empty dictionary on each call, so callers may change it freely.
            return new Dictionary<string, string>();
        }

        public virtual string[] GetSelectableBombs()
        {
            return new string[] { };
        }

        /// <summary>マップを表示済みかどうか<summary>
        public bool HasMapSeen = false;

        /// <summary>準備画面での書き換わるキーワードたち</summary>
        public Dictionary<string, string> ReplacedKeywordsOnMap = new Dictionary<string, string>();

        /// <summary>ミッション開始前に準備フェーズがどのくらいあるか<summary>
        public int PreparatoryPeriodTime;

        /// <summary>
        /// 最初に呼び出されます。
        /// </summary>
        public virtual void OnInitialize(IWorld world)
        {
        }

        /// <summary>毎フレーム、呼び出されうち続けられます</summary>
        public virtual IEnumerable Update(IWorld world)
        {
            // The default yields true once and then ends.
            yield return true;
        }
    }
}
