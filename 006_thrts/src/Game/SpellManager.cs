/*
 * Tracks named spells, the holders they apply to, and an experience total that drives an overall
 * level. Registration links both ways: a new spell gets every known holder, and a new holder is
 * given to every known spell. The overall level is the sum of the levels of spells whose Parameter
 * is not a point indicator. The spell under LevelHolderName is the pool that LvUp fills and that
 * LevelUpWithName spends into other spells. AddExp steps the level to match the LevelUpExp
 * thresholds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace thrts.Game
{
    public class SpellManager<SpellHolder, ISpellHolder>
        where SpellHolder : ITargetObject 
        where ISpellHolder : ITargetObject
    {
        public int ExperiencePoint { get; internal set; }
        private IFaction faction;
        public Dictionary<string, Spell<ISpellHolder>> Spells { get; private set; }


        /// <summary>
        /// AppendSpell and AppendHolder both lock Spells before holders, always in that order.
        /// </summary>
        private HashSet<ISpellHolder> holders = new HashSet<ISpellHolder>();

        /// <summary>
        /// LevelUpExp[n] is the experience needed for overall level n; levels 0 and 1 need none.
        /// </summary>
        public int[] LevelUpExp = new int[] { 0, 0, 60, 200, 500, 1200, 2400, 4000, 6000, 8300, 11000, 14500 };
        public SpellManager(IFaction faction = null)
        {
            ExperiencePoint = 0;
            Spells = new Dictionary<string, Spell<ISpellHolder>>();
            this.faction = faction;
        }

        public bool AppendSpell(Spell<ISpellHolder> spell)
        {
            // A spell with no name or named "未設定" is refused with false rather than an exception.
            if (spell.Name == null || spell.Name.Equals("未設定"))
            {
                return false;
            }

            lock (Spells)
            {
                if (Spells.ContainsKey(spell.Name))
                {
                    throw new LoadException("同名のスペルが既に登録されています" + spell.Name);
                }

                lock (holders)
                {
                    // Gives the new spell every holder registered earlier, so those holders are
                    // not left without its values.
                    holders.ForEach(a => spell.AppendHolder(a));
                }
                Spells.Add(spell.Name, spell);
            }

            // Only when the new summed level is above 1, experience is reset to that level's
            // threshold; e.g. a total of 3 sets ExperiencePoint to 200. LvUp(0) adds nothing but
            // still runs the units' OnLvUp on success.
            if (spell.Level != 0)
            {
                int lvl = GetLevel();
                if (lvl > 1)
                {
                    LvUp(0);
                    ExperiencePoint = LevelUpExp[lvl];
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true for any non-null holder, even one already registered; only a new holder is
        /// handed to the spells.
        /// </summary>
        public bool AppendHolder(ISpellHolder holder)
        {
            if (holder == null)
            {
                return false;
            }
            lock (Spells)
            {
                bool exist;
                lock (holders)
                {
                    if (exist = !holders.Contains(holder))
                    {
                        holders.Add(holder);
                    }
                }
                if (exist)
                {
                    Spells.Values.ForEach(a => a.AppendHolder(holder));
                }
            }
            return true;
        }

        /// <summary>
        /// With a null holder, each registered holder that no longer exists is cleared from every
        /// spell, then every spell updates with null. A registered holder is updated, or cleared if
        /// gone. An unregistered holder is ignored.
        /// </summary>
        public void Update(int decTime, ISpellHolder holder)
        {
            if (holder == null)
            {
                foreach (var item in holders)
                {
                    ISpellHolder isp = item;
                    if (!isp.Exists())
                    {
                        Spells.Values.Where(a => !(a == null)).ForEach(a => a.RemoveSpellValue(item));
                    }
                }

                Spells.Values.Where(a => !(a == null)).ForEach(a => a.Update(decTime, holder));
            }
            else if (holders.Contains(holder))
            {
                if (holder.Exists())
                {
                    Spells.Values.Where(a => !(a == null)).ForEach(a => a.Update(decTime, holder));
                }
                else
                {
                    Spells.Values.Where(a => !(a == null)).ForEach(a => a.RemoveSpellValue(holder));
                }
            }
        }

        /// <summary>
        /// A null holder is forwarded as null; a registered holder only while it exists.
        /// </summary>
        public void DecCoolTime(ISpellHolder holder, int decTime)
        {
            if (holder == null)
            {
                Spells.Values.Where(a => !(a == null)).ForEach(a=>a.DecCoolTime(holder, decTime));
            }
            else if (holders.Contains(holder))
            {
                if (holder.Exists())
                {
                    Spells.Values.Where(a => !(a == null)).ForEach(a => a.DecCoolTime(holder, decTime));
                }
            }
        }
        public Spell<ISpellHolder> GetSpellWithName(string name)
        {
            if (name == null)
            {
                return null;
            }

            Spell<ISpellHolder> spell = null;
            Spells.TryGetValue(name, out spell);
            return spell;
        }
        public ISpell GetSpellWithName(string name, ISpellHolder holder)
        {
            if (name == null)
            {
                return null;
            }

            Spell<ISpellHolder> spell = null;
            Spells.TryGetValue(name, out spell);
            if (spell == null)
            {
                return null;
            }
            return spell.GetSpellValue(holder);
        }

        public ISpell GetSpellWithParameterName(string parameterName, ISpellHolder holder)
        {
            if (parameterName == null)
            {
                return null;
            }
            // Matches on the full type name of each spell's Parameter and takes the first hit in
            // enumeration order; with no hit, the default pair has a null Value.
            KeyValuePair<string, Spell<ISpellHolder>> i = Spells.Where(a => a.Value.Parameter.GetType().FullName == parameterName).FirstOrDefault();
            if (i.Value == null)
            {
                return null;
            }

            return i.Value.GetSpellValue(holder);
        }

        /// <summary>
        /// Moves inc points from the pool spell into the named spell. It returns false before any
        /// change if the pool holds fewer than inc, and it refunds the pool if the target's LvUp
        /// fails. Without a pool spell, the target is raised at no cost.
        /// </summary>
        public bool LevelUpWithName(string name, int inc = 1)
        {
            var a = true;
            Spell<ISpellHolder> level = null;
            Spells.TryGetValue(SpellParameter<SpellHolder>.LevelHolderName, out level);

            if (level != null && level.Level < inc)
            {
                return false;
            }

            Spell<ISpellHolder> spell = null;
            Spells.TryGetValue(name, out spell);
            if (spell == null)
            {
                return false;
            }

            if (level != null)
            {
                a &= level.LvDown(inc);
            }
            if (a && !spell.LvUp(inc))
            {
                if (level != null)
                {
                    level.LvUp(inc);
                }
                a = false;
            }
            if (a)
            {
                spell.Parameter.OnLvUp(faction, spell.Level);
            }

            return a;
        }

        /// <summary>
        /// Fails if there is no pool spell, or if the summed level plus inc would exceed the pool's
        /// MaxLevel. On success, each Unit holder gets OnLvUp.
        /// </summary>
        public bool LvUp(int inc = 1)
        {
            Spell<ISpellHolder> level = null;
            Spells.TryGetValue(SpellParameter<SpellHolder>.LevelHolderName, out level);
            if (level == null)
            {
                return false;
            }
            int lvUpCost = GetLevel();
            if (lvUpCost + inc > level.MaxLevel)
            {
                return false;
            }

            if (level.LvUp(inc))
            {
                holders.OfType<Unit>().ForEach(a => a.OnLvUp());
                return true;
            }
            return false;
        }

        public int GetLevel()
        {
            if (Spells == null)
            {
                return 0;
            }
            return Spells.Where(a =>
                !(a.Value == null) && !a.Value.Parameter.IsPointIndicator).Select(a =>
                a.Value).Sum(a => a.Level);
        }

        public void AddExp(ISpellHolder holder, int exp)
        {
            if (exp == 0)
            {
                return;
            }

            int level = GetLevel();
            // At level 11 or above no experience is gained, since there is no next threshold.
            if (level + 1 >= LevelUpExp.Length)
            {
                return;
            }
            ExperiencePoint += exp;

            // Steps down while experience is below the current threshold, then up while it reaches
            // the next. e.g. level 2 at 150 plus 60 gives 210, which passes LevelUpExp[3] = 200
            // but not 500, so one LvUp runs. The counter moves even if LvUp fails.
            while (level > 0 && ExperiencePoint < LevelUpExp[level])
            {
                LvUp(-1);
                --level;
            }
            while (level + 1 < LevelUpExp.Length && ExperiencePoint >= LevelUpExp[level + 1])
            {
                LvUp();
                ++level;
            }
        }

        public void InitSpellButtonStatus(ISpellHolder holder)
        {
            if (Spells == null)
            {
                return;
            }
            Spells.Where(a => !(a.Value == null)).Select(a => a.Value).ForEach(a => a.InitSpellButtonStatus(holder));
        }
    }
}
