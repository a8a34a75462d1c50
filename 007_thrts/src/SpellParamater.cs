/*
 * Abstract spell definition over a holder type. It carries level bounds, per-level arrays of
 * required levels, ranges and cooldowns, one button and one auto-cast entry per level, and a
 * separate level-up button. The Default accessors pick the entry for DefaultLevel. Hooks for
 * update and level-up do nothing by default, and CanExec allows every unit by default.
 */
namespace thrts
{
    public abstract class SpellParamater<IButtonHolder>
    {
        public int DefaultLevel { get; protected set; }
        public int MaxLevel { get; protected set; }
        public bool IsPassive = false;
        public bool IsPointIndicator = false;
        public string Name { get; protected set; }
        /// <summary>
        /// The four defaults line up with the four-slot range and cooldown arrays, but nothing ties
        /// their lengths together.
        /// </summary>
        public int[] RequireLevels = new int[] { 1, 3, 5, 7 };
        public float[] MaxRanges = new float[4];
        public float[] MinRanges = new float[4];
        public int[] CoolTimes = new int[4];
        public string Description = string.Empty;
        public string[] EffectDescriptions { get; protected set; }
        public ButtonParamater<IButtonHolder>[] SpellButtons { get; set; }
        /// <summary>
        /// Indexes SpellButtons by DefaultLevel, returning null when the array is null or too
        /// short. E.g. DefaultLevel 2 needs at least three buttons.
        /// </summary>
        public ButtonParamater<IButtonHolder> DefaultSpellButton
        {
            get
            {
                return (SpellButtons != null && SpellButtons.Length > DefaultLevel) ? SpellButtons[DefaultLevel] : null;
            }
        }
        public ButtonParamater<IButtonHolder> LevelUpSpellButton { get; set; }
        public ButtonPosition ButtonPosX { get; protected set; }
        public ButtonPosition ButtonPosY { get; protected set; }
        public ButtonPosition LvUpButtonPosX { get; protected set; }
        public ButtonPosition LvUpButtonPosY { get; protected set; }
        public AutoCastParamater<IButtonHolder>[] SpellAutoCasts { get; set; }
        /// <summary>
        /// Same lookup as DefaultSpellButton, applied to SpellAutoCasts.
        /// </summary>
        public AutoCastParamater<IButtonHolder> DefaultAutoCast
        {
            get
            {
                return (SpellAutoCasts != null && SpellAutoCasts.Length > DefaultLevel) ? SpellAutoCasts[DefaultLevel] : null;
            }
        }

        public static string LevelHolderName = "スペルポイント";

        public virtual void OnUpdate(IButtonHolder holder) { }
        public virtual void OnLvUp(IFaction faction, int lv) { }
        public virtual bool CanExec(IUnit unit) { return true; }
    }
}
