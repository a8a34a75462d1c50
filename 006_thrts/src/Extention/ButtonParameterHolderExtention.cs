/*
 * Builds a key for a button holder by adding up the hash pairs of all its upgrade parameters plus
 * its current one.
 */
using System;
using System.Linq;
using thrts.Extention;

namespace thrts.Extention
{
    internal static class ButtonParameterHolderExtention
    {
        /// <summary>
        /// ボタンパラメータからキー(Dictionaryの値の取得、及び比較に使われるオブジェクト)として使われる値に変換し、取得します
        /// </summary>
        public static Tuple<int, int> UpgradeButtonKey<T>(this ButtonParameterHolder<T> buttonParameterholder)
        {
            // The pairs are added item by item, so hashes (1,2) and (3,4) give (4,6). Order
            // doesn't change the key, and an empty upgrade list leaves only Current's hash.
            return buttonParameterholder.UpgradeButtonParameterList
                .EndWith(buttonParameterholder.Current)
                .Aggregate(Tuple.Create(0, 0), (s, b) => Tuple.Create(s.Item1 + b.GetHash().Item1, s.Item2 + b.GetHash().Item2));
        }
    }
}
