/*
 * Tracks the technologies of one game. Technologies maps a registered name to its Technology, and
 * TechedKinds records which parameter types have been completed: target-only kinds hold a list of
 * holder UniqueIDs, general kinds hold null. AddTechnology registers an entry, CompleteTech marks
 * its kind as acquired, and RemoveTechnologyWithName undoes both. InitButtonStatus reads
 * TechedKinds to pick which of a building's technologies get ReplaceButton called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;
namespace thrts.Game
{
    /// <summary>
    /// ゲームスコープ単位で生存する。技術の管理を行う。
    /// </summary>
    class TechnologyManager
    {
        //技術名に対して技術を保存する
        public Dictionary<string,Technology<ITargetObject>> Technologies = new Dictionary<string,Technology<ITargetObject>>();

        //文字列に対して取ってあるかを保存する
        //取ってあれば文字列名で取っている。
        //対象を持つものであれば、intの持ち主であるUniqueIDが含まれている。
        public Dictionary<string, List<int>> TechedKinds = new Dictionary<string, List<int>>();

        /// <summary>
        /// 完了した技術を取得済みとして登録する。
        /// </summary>
        /// <param name="name">技術名</param>
        public void CompleteTech(string name)
        {
            if (!this.Technologies.ContainsKey(name) || this.Technologies[name] == null)
            {
                return;
            }

            // Kinds are keyed by the parameter's runtime type name rather than the technology
            // name, so every level of one parameter class shares one entry; an incomplete
            // technology records nothing.
            if (Technologies[name].IsComplete)
            {
                string key = Technologies[name].Parameter.GetType().FullName;
                if (!TechedKinds.ContainsKey(key)) //クラスに対して取っているかどうか
                {
                    if (!Technologies[name].Parameter.DoesOnlyTarget) //汎用技術だったら、適応対象盛り込まない
                    {
                        // A general kind stores null instead of a list, so readers must test
                        // DoesOnlyTarget before touching the list, as InitButtonStatus does.
                        TechedKinds.Add(key, null);
                    }
                    else //適応対象に対してのみ蛍光技術かどうか
                    {
                        if (Technologies[name].Holder != null)
                        {
                            TechedKinds.Add(key, new List<int>() { Technologies[name].Holder.UniqueID });

                        }
                        else
                        {
                            // A target-only technology without a holder still marks the kind as
                            // acquired, but adds no holder ID.
                            TechedKinds.Add(key, new List<int>());
                        }
                    }
                }
                else //より高度な取得
                {
                    // When the kind already exists, only a target-only technology with a holder
                    // adds anything: its holder's ID.
                    if (Technologies[name].Parameter.DoesOnlyTarget && Technologies[name].Holder != null)
                    {
                        TechedKinds[key].Add(Technologies[name].Holder.UniqueID);
                    }
                }
            }
        }

        /// <summary>
        /// 新たに構築者、技術パラメータから実体化します。
        /// </summary>
        /// <param name="param">技術パラメータ</param>
        /// <param name="holder">構築者</param>
        /// <returns>登録された技術名。登録されなければnull</returns>
        public string AddTechnology(TechnologyParameter<ITargetObject> param, ITargetObject holder)
        {
            if (param == null)
            {
                return null;
            }
            string name = param.Name;
            // Target-only parameters get the holder's UniqueID appended, so one parameter can be
            // registered once per holder. Name N with holder 12 becomes N12, and a null holder
            // keeps the bare name.
            if (param.DoesOnlyTarget && holder != null)
            {
                name += holder.UniqueID;
            }
            // A name that is already present is rejected with null rather than replaced.
            if (Technologies.ContainsKey(name))
            {
                return null;
            }
            Technology<ITargetObject> tech = new Technology<ITargetObject>(param, holder);
            Technologies.Add(name, tech);
            if (tech.IsComplete)
            {
                tech.OnCompleteTech();
            }
            return name;
        }

        /// <summary>
        /// クラス名から特定のTechtを発見して、取得する
        /// </summary>
        /// <param name="className">クラス名</param>
        /// <returns>クラス名にふくまれるTechをすべて取得</returns>
        public IEnumerable<Technology<ITargetObject>> GetTechsOfObject(string className)
        {
            // Returns only technologies that are not in progress and whose TechTargets contain
            // className exactly; the query is lazy, so it reflects the dictionary at enumeration
            // time.
            return Technologies.Values
                .Where(a => !a.InProgress && a.Parameter.TechTargets.Any(__ => __ == className));
        }

        /// <summary>
        /// 技術を名前から取得する。
        /// </summary>
        /// <param name="name">技術名</param>
        /// <returns>技術オブジェクト</returns>
        public Technology<ITargetObject> GetTechnologyWithName(string name)
        {
            if (Technologies.ContainsKey(name))
            {
                return Technologies[name];
            }
            return null;
        }

        /// <summary>
        /// 技術を名前から削除する。
        /// </summary>
        /// <param name="name">技術名</param>
        /// <returns>技術が削除されればtrue</returns>
        public bool RemoveTechnologyWithName(string name)
        {
            if (Technologies.ContainsKey(name))
            {
                if (Technologies[name] != null)
                {
                    string key = Technologies[name].Parameter.GetType().FullName;
                    if (TechedKinds.ContainsKey(key))
                    {
                        // For a target-only kind with recorded holders, only this holder's ID is
                        // dropped and the kind stays. Otherwise, for a general kind or an empty ID
                        // list, the whole kind entry is removed.
                        if (Technologies[name].Parameter.DoesOnlyTarget && TechedKinds[key].Count() > 0)
                        {
                            if (Technologies[name].Holder != null)
                            {
                                TechedKinds[key].Remove(Technologies[name].Holder.UniqueID);
                            }
                        }
                        else
                        {
                            TechedKinds.Remove(key);
                        }
                    }

                }
                // The entry is removed even when its value is null; in that case TechedKinds is
                // left unchanged.
                return Technologies.Remove(name);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 種類別のボタンの総入れ替えを行う。
        /// </summary>
        /// <param name="target">対象</param>
        public void InitButtonStatus(ITargetObject target)
        {
            // Only buildings are handled; any other target leaves the buttons unchanged.
            if (target is Building)
            {
                Building building = target as Building;
                // A parameter qualifies when its kind is acquired and, for target-only kinds, this
                // building's ID is recorded. This pass takes the qualifying parameters with
                // NextLevel above 0, in ascending NextLevel order.
                foreach (var param in building.Parameter.TechnologyParams.Where((a) =>
                {
                    if (TechedKinds.ContainsKey(a.GetType().FullName) &&
                        (!a.DoesOnlyTarget || TechedKinds[a.GetType().FullName].Contains(target.UniqueID))
                        )
                    {
                        return a.NextLevel > 0;
                    }
                    else
                    {
                        return false;
                    }
                })
                .OrderBy(a => a.NextLevel)
                )
                {
                    // The lookup name is built the same way AddTechnology builds it, so only
                    // technologies registered for this building are found.
                    string name = param.Name;
                    if (param.DoesOnlyTarget)
                    {
                        name += target.UniqueID;
                    }

                    if (Technologies.ContainsKey(name))
                    {
                        Technologies[name].ReplaceButton(building);
                    }
                }
                //条件が解除しているかを確認
                foreach (var param in building.Parameter.TechnologyParams.Where((a) =>
                {
                    // This second pass takes the acquired parameters with NextLevel 0 or below, in
                    // declaration order, so their ReplaceButton calls run after all of the first
                    // pass.
                    if (TechedKinds.ContainsKey(a.GetType().FullName) &&
                       (!a.DoesOnlyTarget || TechedKinds[a.GetType().FullName].Contains(target.UniqueID))
                       )
                    {
                        return a.NextLevel <= 0;
                    }
                    else
                    {
                        return false;
                    }
                }))
                {
                    string name = param.Name;
                    if (param.DoesOnlyTarget)
                    {
                        name += target.UniqueID;
                    }

                    if (Technologies.ContainsKey(name))
                    {
                        Technologies[name].ReplaceButton(building);
                    }
                }


            }
        }
    }
}
