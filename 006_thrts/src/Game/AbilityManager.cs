/*
 * Keeps the abilities attached to one object and drives them each tick. AppendAbility calls OnAdd
 * and parks a new ability in a pending map, and Update moves it into the sorted active map before
 * anything runs. Removal is deferred: RemoveAbility only queues a name, and FlushAbilities applies
 * the queue but does nothing while the nowUpdating flag is set, so neither map changes while
 * Update enumerates it. Update wraps each pass in SetNowUpdating and ResetNowUpdating, and every
 * reset ends in a flush.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace thrts.Game
{
    class AbilityManager : IAbilityManager
    {
        /// <summary>
        /// Computed once; Enum.GetValues returns the members sorted by value, so Update applies the
        /// orders in that sequence.
        /// </summary>
        private static readonly AbilityOrder[] abilityOrders = Enum.GetValues(typeof(AbilityOrder)).Cast<AbilityOrder>().ToArray();

        /// <summary>
        /// Target passed to every OnAdd, UpdateStatus and OnVanish call; its existence is checked
        /// only when it implements ITargetObject.
        /// </summary>
        private object distObject;
        private bool nowUpdating;

        public SortedDictionary<string, AbilityTemplate> Abilities { get { return abilities; }}
        /// <summary>
        /// Active abilities keyed by Name; because the map is sorted, updates and ModifyBullet
        /// visit them in key order.
        /// </summary>
        private SortedDictionary<string, AbilityTemplate> abilities = new SortedDictionary<string, AbilityTemplate>();
        /// <summary>
        /// Abilities whose OnAdd has already run but which only become active at the next Update.
        /// </summary>
        private Dictionary<string, AbilityTemplate> mayAppendAbilities = new Dictionary<string, AbilityTemplate>();
        /// <summary>
        /// Removal queue mapping a name to whether OnVanish should run; the first request for a
        /// name decides that flag.
        /// </summary>
        private Dictionary<string, bool> removedAbilities = new Dictionary<string, bool>();
        /// <summary>
        /// Holds the name being flushed, so if an ability's OnVanish asks to remove itself,
        /// RemoveAbility returns true instead of queuing it again, which would make the flush loop
        /// call OnVanish a second time.
        /// </summary>
        private HashSet<string> flushedAbilities = new HashSet<string>();

        public AbilityManager(object o)
        {
            distObject = o;

            if (abilities == null)
                abilities = new SortedDictionary<string, AbilityTemplate>();
            if (mayAppendAbilities == null)
                mayAppendAbilities = new Dictionary<string, AbilityTemplate>();

        }

        /// <summary>
        /// Returns false, without calling OnAdd, for null, a negative DurationTime, a name already
        /// active or pending, or a target that no longer exists; a name queued for removal still
        /// blocks a new ability of that name until the flush.
        /// </summary>
        public bool AppendAbility(AbilityTemplate ability)
        {
            if (ability == null || ability.DurationTime < 0) //  パラメータチェック
            {
                return false;
            }

            // 既にアビリティが付いているかチェック
            if (abilities.Keys.Contains(ability.Name) || mayAppendAbilities.Keys.Contains(ability.Name))
            {
                return false;
            }

            if (!IsValidDistObject())  // もし、畜生体が有効でなかったら
            {
                return false;
            }

            ability.OnAdd(distObject);

            mayAppendAbilities.Add(ability.Name, ability);
            
            return true;
        }

        /// <summary>
        /// Returns false only when the name is neither active nor pending; otherwise the name waits
        /// in the queue until the next FlushAbilities and stays visible to ContainsAbility and
        /// GetAbilityWithName until then.
        /// </summary>
        public bool RemoveAbility(string abilityName, bool callOnVanish = true)
        {

            // そのようなアビリティはありません
            if (!ContainsAbility(abilityName))
            {
                return false;
            }

            // 既に消失済みでした
            if (flushedAbilities.Contains(abilityName))
            {
                return true;
            }

            // 消失予定データに載せる
            if (!removedAbilities.ContainsKey(abilityName))
                removedAbilities.Add(abilityName, callOnVanish);

            return true;
        }

        // 消失処理を使いたい時はこれを呼んで下さい
        public void SetNowUpdating()
        {
            nowUpdating = true;
        }

        // 消失処理が終わったらこれを呼んで下さい
        public void ResetNowUpdating()
        {
            // The flag is a plain bool, not a count, so any reset ends the bracket and flushes
            // even if an outer caller also set it.
            nowUpdating = false;
            FlushAbilities();
        }

        // 消失を実際に消失させる
        public bool FlushAbilities()
        {
            // False tells the caller nothing was removed; the queue is kept for the flush at the
            // end of the bracket.
            if (nowUpdating) return false;

            // Taking First on each pass instead of using a foreach lets OnVanish callbacks queue
            // further removals, which this same loop then handles.
            while (removedAbilities.Any())
            {
                var remd = removedAbilities.First();

                // 消失データから削除
                removedAbilities.Remove(remd.Key);

                // 消失判定
                flushedAbilities.Add(remd.Key);

                // アビリティを削除する
                if (mayAppendAbilities.ContainsKey(remd.Key))
                {
                    // OnVanish runs before the entry leaves the map, so the ability can still be
                    // found by name inside its own callback.
                    if (remd.Value) mayAppendAbilities[remd.Key].OnVanish(distObject);
                    mayAppendAbilities.Remove(remd.Key);
                }

                if (abilities.ContainsKey(remd.Key))
                {
                    if (remd.Value) abilities[remd.Key].OnVanish(distObject);
                    abilities.Remove(remd.Key);
                }

                flushedAbilities.Remove(remd.Key);
            }

            return true;
        }

        #region IAbilityManager メンバー

        // 所有しているアビリティを全部消化する
        public bool RemoveAllAbility(bool callOnVanish = true)
        {

            // 付与予定アビリティを全部消化
            mayAppendAbilities.Keys.ForEach(a => RemoveAbility(a, callOnVanish));

            // 所有しているアビリティを全部消化
            abilities.Keys.ForEach(a => RemoveAbility(a, callOnVanish));

            // 消失
            FlushAbilities();

            return true;
        }

        /// <summary>
        /// Pending abilities count, and so do queued removals until they are flushed.
        /// </summary>
        public bool ContainsAbility(string name)
        {
            return abilities.Keys.Contains(name) ||
                mayAppendAbilities.Keys.Contains(name);
        }

        /// <summary>
        /// Active abilities are checked before pending ones; returns null when neither map holds
        /// the name.
        /// </summary>
        public AbilityTemplate GetAbilityWithName(string name)
        {
            if (abilities.ContainsKey(name))
                return abilities[name];

            if (mayAppendAbilities.ContainsKey(name))
                return mayAppendAbilities[name];
            return null;
        }

        /// <summary>
        /// アビリティの効果時間を延長する
        /// </summary>
        public bool ExtendLifetimeWithName(int inc, string abilityName, int max = -1)
        {
            if (!ContainsAbility(abilityName))
                return false;
            else if (abilities.Keys.Contains(abilityName))
                abilities[abilityName].ExtendLifetime(inc, max);

            return true;
        }

        /// <summary>
        /// Returns false without doing anything when the target no longer exists; otherwise it
        /// activates pending abilities, runs UpdateStatus once per order, then counts down
        /// durations.
        /// </summary>
        public bool Update()
        {
            // 畜生体が永久に存在しない
            if (!IsValidDistObject())
            {
                return false;
            }

            // 付与予定アビリティを実際に付与する
            if (mayAppendAbilities.Count > 0)
            {
                SetNowUpdating();

                foreach (var ma in mayAppendAbilities)
                {
                    // 消失判定
                    if (removedAbilities.ContainsKey(ma.Key))
                    {
                        continue;
                    }

                    // Add would throw on a duplicate key, but AppendAbility keeps active and
                    // pending names disjoint.
                    abilities.Add(ma.Key, ma.Value);
                }

                // 消失予定のものは FlushAbilities で OnVanish されるまで残す
                mayAppendAbilities = mayAppendAbilities.Where(ma => removedAbilities.ContainsKey(ma.Key)).ToDictionary(ma => ma.Key, ma => ma.Value);

                ResetNowUpdating();
            }

            // With no active abilities, the per-order passes and the duration countdown are
            // skipped entirely.
            if (abilities.Count < 1)
            {
                return true;
            }

            // アビリティ順序ごとの状態更新
            foreach (AbilityOrder abilityOrder in abilityOrders)
            {
                SetNowUpdating();

                foreach (var ab in abilities.Keys)
                {
                    // The target is rechecked before every ability, so once it stops existing the
                    // remaining abilities in this pass are skipped.
                    if (IsValidDistObject() == false)
                    {
                        continue;
                    }

                    if (removedAbilities.ContainsKey(ab)) continue;

                    var tempAb = abilities[ab];
                    tempAb.UpdateStatus(distObject, abilityOrder);
                }

                ResetNowUpdating();
            }


            // remove処理 と DecDurationTime
            SetNowUpdating();
            foreach (var ab in abilities.Keys)
            {
                if (IsValidDistObject() == false)
                {
                    continue;
                }

                if (removedAbilities.ContainsKey(ab)) continue;

                var tempAb = abilities[ab];
                tempAb.DecDurationTime();
                // An ability expires only when DurationTime falls below zero after the decrement;
                // zero still counts as live, matching AppendAbility, which accepts zero.
                if (tempAb.DurationTime < 0)
                {
                    // Queued with OnVanish enabled; the actual removal happens at the
                    // ResetNowUpdating after this loop.
                    RemoveAbility(ab, true);
                }
            }
            ResetNowUpdating();

            return true;
        }

        void UpdateDecTimeAndRemove()
        {
            var abilitiesCount = abilities.Keys.Count();

            for (int i = 0; i < abilitiesCount; ++i)
            {
                string ab = String.Empty;
                try
                {
                    ab = abilities.Keys.ElementAt(i);
                }
                catch (Exception ex)
                {
                    var x = distObject as Unit;

                    if (x != null)
                    { throw new Exception(String.Format("{0},{1},{2}", x.Parameter.GetType().FullName, abilitiesCount, i), ex); }

                    throw new Exception(String.Format("{0},{1}", abilitiesCount, i), ex);
                }

                var tempAb = abilities[ab];
                tempAb.DecDurationTime();

                if (tempAb.DurationTime < 1)
                {
                    abilities.Remove(ab);
                    tempAb.OnVanish(distObject);
                    i--; // 消失したので
                }
                abilitiesCount = abilities.Keys.Count();
            }
        }

        /// <summary>
        /// Queues every active and pending ability with OnVanish enabled and then flushes; does
        /// nothing and returns false when the target is gone.
        /// </summary>
        public bool OnVanish()
        {
            // 畜生体が永久に存在しない
            if (!IsValidDistObject())
            {
                return false;
            }

            foreach (var ab in abilities.Keys)
            {
                RemoveAbility(ab);
            }
            foreach (var ab in mayAppendAbilities.Keys)
            {
                RemoveAbility(ab);
            }

            FlushAbilities();

            return true;
        }

        /// <summary>
        /// Only active abilities may change the bullet, one after another in key order; pending
        /// ones take no part.
        /// </summary>
        public bool ModifyBullet(Bullet bullet)
        {
            foreach (AbilityTemplate ability in abilities.Values)
            {
                ability.ModifyBullet(bullet);
            }
            return true;
        }
        #endregion

        /// <summary>
        /// True for any distObject that does not implement ITargetObject, including null, since the
        /// is test fails for null; otherwise the result of Exists.
        /// </summary>
        public bool IsValidDistObject()
        {
            return !(distObject is ITargetObject) || ((ITargetObject)distObject).Exists();
        }
    }
}
