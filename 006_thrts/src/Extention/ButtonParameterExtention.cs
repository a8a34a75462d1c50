/*
 * Builds a key for a button parameter by pairing the hash code of its runtime type's full name
 * with the hash code of the instance itself.
 */
using System;

namespace thrts.Extention
{
    static class ButtonParameterExtention
    {
        /// <summary>
        /// パラメータ型名のハッシュコードと、インスタンスのハッシュコードのペアを作成する
        /// </summary>
        public static Tuple<int, int> GetHash<T>(this ButtonParameter<T> param)
        {
            return Tuple.Create(
                param.GetType().FullName.GetHashCode(), param.GetHashCode());
        }
    }
}
