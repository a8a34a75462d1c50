/*
 * Keeps an object's abilities in a SortedDictionary keyed by name, so enumerating Abilities yields
 * them in key order under the default string comparer. callOnVanish defaults to true on both
 * removal methods, and the max of ExtendLifetimeWithName defaults to -1.
 */
using System.Collections.Generic;

namespace thrts
{
    /// <summary>
    /// 能力を管理します。
    /// </summary>
    public interface IAbilityManager
    {
        bool AppendAbility(AbilityTemplate ability);
        bool RemoveAbility(string abilityName, bool callOnVanish = true);
        bool RemoveAllAbility(bool callOnVanish = true);
        bool ContainsAbility(string name);
        AbilityTemplate GetAbilityWithName(string Name);
        bool ExtendLifetimeWithName(int inc, string abilityName, int max = -1);
        SortedDictionary<string, AbilityTemplate> Abilities { get; }
    }
}
