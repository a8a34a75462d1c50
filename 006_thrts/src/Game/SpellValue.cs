/*
 * Holds a unit's or building's spell state, caches one effect texture, and times direct-fire
 * bullets. SpellValue wraps an optional Spell, forwards its level, range and parameter queries,
 * and falls back to fixed defaults when there is no spell. Update ticks the cooldown and then runs
 * the parameter's OnUpdate, ResetCoolTime starts a new cooldown from the current level's entry,
 * and SetSpellButtons puts the current level's button and auto-cast into the holder's button slot,
 * with a progress bar bound to GetCoolTimeRate. TextureEffectParameterValue loads its texture only
 * when Load is called. Crenelle counts a timer up and emits a bullet once the timer passes the
 * attack speed, keeping the remainder.
 */
using System;
using System.IO;
using System.Linq;
using umw;
using thrts.Game;

namespace thrts.Game
{
    /// <summary>
    /// 各特殊能力を保持しているクラスです。
    /// </summary>
    /// <typeparam name="SpellHolder">特殊能力を持つ。</typeparam>
    public class SpellValue<SpellHolder> : ISpell where SpellHolder : ITargetObject
    {
        /// <summary>
        /// Local switch for cooldown decrement; the BeDecCooltime property combines it with the
        /// spell's own flag.
        /// </summary>
        public bool beDecCooltime = true;
        /// <summary>
        /// 使用時にクールタイムを減少させるかどうか
        /// </summary>
        public bool BeDecCooltime
        {
            // With a spell, both the spell's flag and this field must be true; without a spell,
            // only this field counts.
            get { return (spell != null) ? spell.BeDecCooltime && beDecCooltime : beDecCooltime; }
            set { beDecCooltime = value; }
        }

        /// <summary>
        /// 保持者
        /// </summary>
        public SpellHolder Holder { get; private set; }

        Spell<SpellHolder> spell;

        /// <summary>
        /// そのまま編集
        /// </summary>
        public SpellParameter<SpellHolder> Parameter
        {
            get { return (spell != null) ? spell.Parameter : null; }
        }

        /// <summary>
        /// 現在のレベル
        /// </summary>
        public int Level
        {
            // With no spell this is int.MaxValue, so every later "array length > Level" test fails
            // and no per-level entry is read.
            get { return (spell != null) ? spell.Level : int.MaxValue; }
        }

        /// <summary>
        /// 最大レベル
        /// </summary>
        public int MaxLevel
        {
            get { return (spell != null) ? spell.MaxLevel : 0; }
        }

        /// <summary>
        /// 対象の最大距離
        /// </summary>
        public float MaxRange
        {
            get { return (spell != null) ? spell.MaxRange : 0; }
        }

        /// <summary>
        /// 対象の最小距離
        /// </summary>
        public float MinRange
        {
            get { return (spell != null) ? spell.MinRange : 0; }
        }

        /// <summary>
        /// 習得に必要なレベル
        /// </summary>
        public int RequireLevel
        {
            get { return (spell != null) ? spell.RequireLevel : 0; }
        }

        /// <summary>
        /// クールタイム
        /// </summary>
        public int CoolTime { get; private set; }

        /// <summary>
        /// 残りクールタイム
        /// </summary>
        public int CoolTimeCounter { get; set; }

        /// <summary>
        /// 使用してよいか
        /// </summary>
        public bool CanExec 
        {
            // Needs a spell, a holder that is not forbidden from spelling, and a counter of
            // exactly zero. DecCoolTime clamps at zero, so a running cooldown lands on zero
            // exactly.
            get { return (spell != null) ? !Holder.IsForbiddenSpelling && CoolTimeCounter == 0 : false; }
        }

        /// <summary>
        /// コンストラクタ
        /// <para>spellはnullでもよい</para>
        /// </summary>
        /// <param name="holder"></param>
        /// <param name="spell"></param>
        public SpellValue(SpellHolder holder, Spell<SpellHolder> spell)
        {
            this.Holder = holder;
            this.spell = spell;
        }

        /// <summary>
        /// 各spellのOnUpdateを見ている具合
        /// </summary>
        /// <param name="decTime"></param>
        public void Update(int decTime)
        {
            // While spelling is forbidden, the cooldown does not tick and OnUpdate is skipped, so
            // the remaining time is held where it is.
            if (Holder.IsForbiddenSpelling) return;
            DecCoolTime(decTime);
            Parameter.OnUpdate(Holder);
        }

        /// <summary>
        /// クールタイムを減算する。
        /// </summary>
        public void DecCoolTime(int decTime)
        {
            // Only a positive counter is reduced, and only when both cooldown flags allow it.
            // Example: counter 5 with decTime 8 gives -3, which is clamped to 0.
            if (BeDecCooltime && CoolTimeCounter > 0)
            {
                CoolTimeCounter -= decTime;
                if (CoolTimeCounter < 0) CoolTimeCounter = 0;
            }
        }

        /// <summary>
        /// クールタイムをリセットする。
        /// </summary>
        /// <param name="coolTime">引いた後のクールタイム</param>
        public void ResetCoolTime(int coolTime = 0)
        {
            if (spell == null) return;
            // CoolTime is replaced only when CoolTimes has an entry for the current level;
            // otherwise the previous CoolTime is kept. Example: with CoolTimes {100, 80} at Level
            // 1, CoolTime becomes 80; with Level 2 it stays as it was.
            if (spell.Parameter.CoolTimes.Length > Level)
                CoolTime = spell.Parameter.CoolTimes[Level];
            // The argument is time already spent. Example: CoolTime 80 with coolTime 30 gives a
            // counter of 50.
            CoolTimeCounter = CoolTime - coolTime;
        }

        /// <summary>
        /// 残りクールタイムの割合を取得する。
        /// </summary>
        public float GetCoolTimeRate()
        {
            // Fraction of the cooldown still remaining: 1 right after a plain reset and 0 when
            // ready. A CoolTime of zero returns 0 instead of dividing. Example: 50 / 80 = 0.625.
            return (CoolTime == 0) ? 0 : (float)CoolTimeCounter / (float)CoolTime;
        }

        /// <summary>
        /// 対象のユニットに特殊能力をスキルレベルアップさせる
        /// </summary>
        /// <param name="inc">増減値</param>
        /// <returns>失敗時はfalse</returns>
        public bool LvUp(int inc = 1)
        {
            // Delegates directly, so it needs a non-null spell.
            return spell.LvUp(inc);
        }

        /// <summary>
        /// ボタンパラメータをセットする。
        /// </summary>
        public void SetSpellButtons()
        {
            if (spell == null || spell.Parameter == null) return;
            // Nothing changes unless there is a button entry for the current level.
            if (spell.Parameter.SpellButtons == null || spell.Parameter.SpellButtons.Length <= Level) return;

            AutoCastParameter<SpellHolder> autoCastP = null;
            // An auto-cast is used only if the array has a non-null entry at the current level.
            if (spell.Parameter.SpellAutoCasts != null && spell.Parameter.SpellAutoCasts.Length > Level
                && spell.Parameter.SpellAutoCasts[Level] != null)
            {
                autoCastP = spell.Parameter.SpellAutoCasts[Level];
            }

            if (Holder != null)
            {
                if (Holder is Unit)
                {
                    var u = Holder as Unit;
                    // The button slot is found by the grid position held in DefaultSpellButton.
                    UserButtonParameterHolder<IUnit>
                        h = u.GetButtonParameterHolder(
                            spell.Parameter.DefaultSpellButton.Position.Item1,
                            spell.Parameter.DefaultSpellButton.Position.Item2);
                    // The holder's slot must have one upgrade button per level up to Level;
                    // otherwise it throws an exception naming the spell.
                    if (h.UpgradeButtonParameterList.Count <= Level) throw new ArgumentOutOfRangeException(Parameter.Name + " : UpgradeButtonParameterList");
                    h.Current = h.UpgradeButtonParameterList[Level];
                    // The bar reads the cooldown live as a percentage, so 0.625 shows as 62.5. The
                    // button is then hidden only if the spell is not a point indicator, the level
                    // is 0 or below, the button is blank and there is no auto-cast action.
                    h.SetProgress(u, () => GetCoolTimeRate() * 100);
                    //h.ColorBarなどなどの相乗効果計算はなしで

                    //スキルなので、ユーザのレベルが0以下なら非表示。リキャストタイマーとエフェクトもつけて表示
                    if (!Parameter.IsPointIndicator && Level <= 0 && h.Current.Kind == ButtonKind.Blank && 
                        (autoCastP == null || autoCastP.CastAction == null))
                        h.Visible = false;
                    else
                        h.Visible = true;

                    // オートキャストボタン設定。
                    if (autoCastP != null)
                    {
                        AutoCast<IUnit> autoCaster;
                        // The auto-cast is looked up on the unit by the parameter's name; if the
                        // unit has none with that name, no auto-cast is bound.
                        if ((autoCaster = u.GetAutoCastWithName(autoCastP.Name)) != null)
                        {
                            // The found auto-cast is marked as a spell auto-cast, bound to the
                            // button, and given this level's parameter, so it follows the spell
                            // level each time buttons are set.
                            autoCaster.IsSpellAutocast = true;
                            h.SetAutoCast(u, _ => autoCaster);
                            autoCaster.SetParameter(autoCastP as AutoCastParameter<IUnit>);
                        }
                    }

                }
                // Mirrors the Unit branch for buildings. The one difference is that the visibility
                // test has no point-indicator condition.
                if (Holder is Building)
                {
                    var building = Holder as Building;
                    UserButtonParameterHolder<IBuilding>
                        h = building.GetButtonParameterHolder(
                            spell.Parameter.DefaultSpellButton.Position.Item1,
                            spell.Parameter.DefaultSpellButton.Position.Item2);
                    if (h.UpgradeButtonParameterList.Count <= Level) throw new ArgumentOutOfRangeException(Parameter.Name + " : UpgradeButtonParameterList");
                    h.Current = h.UpgradeButtonParameterList[Level];
                    h.SetProgress(building, () => GetCoolTimeRate() * 100);
                    //h.ColorBarなどなどの相乗効果計算はなしで

                    //スキルなので、ユーザのレベルが0以下なら非表示。リキャストタイマーとエフェクトもつけて表示
                    if (Level <= 0 && h.Current.Kind == ButtonKind.Blank && 
                        (autoCastP == null || autoCastP.CastAction == null))
                        h.Visible = false;
                    else
                        h.Visible = true;

                    // オートキャストボタン設定。
                    if (autoCastP != null)
                    {
                        AutoCast<IBuilding> autoCaster;
                        if ((autoCaster = building.GetAutoCastWithName(autoCastP.Name)) != null)
                        {
                            autoCaster.IsSpellAutocast = true;
                            h.SetAutoCast(building, _ => autoCaster);
                            autoCaster.SetParameter(autoCastP as AutoCastParameter<IBuilding>);
                        }
                    }
                }
            }
        }
    };
    /// <summary>
    /// エフェクトのテクスチャをキャッシュする
    /// </summary>
    internal class TextureEffectParameterValue
    {
        public TextureEffectParameter Parameter { get; private set; }
        /// <summary>
        /// テクスチャ
        /// </summary>
        public Texture Texture { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="parameter">エフェクトパラメータ</param>
        public TextureEffectParameterValue(TextureEffectParameter parameter) { this.Parameter = parameter; }

        /// <summary>
        /// リストに格納する
        /// </summary>
        public void Load()
        {
            // Without an Animation nothing is loaded and Texture stays null.
            if (Parameter.Animation != null)
            {
                this.Texture = Utls.LoadTextureDDSorPNG(Parameter.Animation.Path);
                // A missing texture is an error only when a non-empty path was given; an empty
                // path leaves Texture null without throwing.
                if (this.Texture == null && Parameter.Animation.Path != string.Empty)
                    throw new LoadException("{0} : {1} が見つかりません。",
                        Parameter.GetType().FullName, Parameter.Animation.Path);
            }
        }
    };


    /// <summary>
    /// 直射型の弾の、射出管理を行うクラスです。
    /// </summary>
    class Crenelle
    {
        /// <summary>
        /// 弾の仕様の選択
        /// </summary>
        public Func<ITargetObject, float, BulletParameter> SelectBullet { get; private set; }
        /// <summary>
        /// 射撃が可能か。
        /// </summary>
        public bool IsOpen;
        /// <summary>
        /// 再使用までのタイマ
        /// </summary>
        public int Timer;
        /// <summary>
        /// 射撃者
        /// </summary>
        public ITargetObject Generator { get; private set; }
        /// <summary>
        /// 目標
        /// </summary>
        public ITargetObject Target;
        /// <summary>
        /// 修正済みの発射する弾
        /// </summary>
        public ModifiedBulletParameter BulletParam;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="generator">射撃者（記初期位置）</param>
        /// <param name="timer">射撃者のクールタイムの段階</param>
        /// <param name="target">目標</param>
        /// <param name="bulletParam">発射する弾の仕様</param>
        public Crenelle(Func<ITargetObject, float, BulletParameter> selectBullet, 
            ITargetObject generator, int timer = 0, ITargetObject target = null, ModifiedBulletParameter bulletParam = null) 
        {
            SelectBullet = selectBullet;
            Timer = timer;
            Target = target;
            Generator = generator;
            BulletParam = bulletParam;
            // A new crenelle starts open, so IncTimer counts from the start.
            IsOpen = true;
        }

        /// <summary>
        /// スタンなどが入って一時的にでも行動不能状態の時、再使用のためのカウントを止める。
        /// </summary>
        public void IncTimer()
        {
            // The timer only runs while open, and it stops at int.MaxValue so the increment cannot
            // overflow.
            if (IsOpen && Timer != int.MaxValue)
                Timer++; 
        }

        /// <summary>
        /// ターゲットを割り当て、弾の射出準備をする。
        /// </summary>
        /// <param name="target"></param>
        public void AssingnTarget(ITargetObject target, ModifiedBulletParameter bulletParam)
        {
            Target = target;
            BulletParam = bulletParam;
        }

        /// <summary>
        /// 射撃を行い、興味のあった時のみ使用してください。
        /// </summary>
        public Bullet ShootBullet(BulletManager manager, ITargetObject gen)
        {
            // A null shooter falls back to Generator, and the bullet starts at that shooter's
            // position.
            if (gen == null) gen = Generator;
            // Fires only when Timer is strictly greater than AttackSpeed. BulletParam must already
            // be set, by the constructor or by AssingnTarget.
            if (!(Timer > BulletParam.AttackSpeed)) return null;
            
            Bullet blt = manager.Create(BulletParam, gen, Target, gen.Pos);
            // The remainder is kept so that a late shot does not push the next one back. Example:
            // AttackSpeed 30 and Timer 31 fire and leave Timer at 1. If Create returns null, Timer
            // is unchanged and the next call tries again.
            if (blt != null) Timer %= BulletParam.AttackSpeed;
            return blt;
        }
    };
}
