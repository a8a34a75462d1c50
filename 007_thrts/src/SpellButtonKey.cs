/*
 * A value type that pairs a spell name with a level to identify a spell button. It declares no
 * Equals, so the inherited struct equality compares both fields, and keys with the same name and
 * level match. The default value has a null name and level 0.
 */
namespace thrts
{
    /// <summary>
    /// スペルボタンのキーを表す値オブジェクト
    /// </summary>
	public struct SpellButtonKey 
	{
        // Spell
        private string spellName;
        private int spellLevel;

        /// <summary>
        /// スペル名
        /// </summary>
        public string SpellName
        {
            get { return spellName; }
            set { spellName = value; }
        }

        /// <summary>
        /// スペルレベル。
        /// </summary>
        public int SpellLevel
        {
            get { return spellLevel; }
            set { spellLevel = value; }
        }

        /// <summary>
        /// SpellButtonKey コンストラクタ
        /// </summary>
        public SpellButtonKey(string spellName, int spellLevel)
        {
            this.spellName = spellName;
            this.spellLevel = spellLevel;
        }
    }

}
