/*
 * Adds sequence helpers as extension methods in the System.Linq namespace. Several of them wrap
 * standard operators such as Any, Where, Concat and Intersect. ForEach runs immediately, while Zip
 * and ToSequence are iterator methods whose bodies run only when the result is enumerated.
 */
using System.Collections.Generic;

namespace System.Linq
{
	/// <summary>
	/// シーケンスの補助メソッド (ForEach, IsEmpty, IsSingle, ExceptNull, StartWith, EndWith, Intersect, Zip, ToSequence)。
	/// System.Linq に置くので、using System.Linq のあるファイルからそのまま使えます。
	/// </summary>
	internal static class EnumerableExtentionsForNeetpia
	{
		/// <summary>各要素に action を実行します。</summary>
		public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
		{
			foreach (var item in source)
			{
				// Runs eagerly, unlike the helpers that return sequences; an exception from action
				// stops the loop partway.
				action(item);
			}
		}

		/// <summary>要素がひとつもなければ true。</summary>
		public static bool IsEmpty<T>(this IEnumerable<T> source)
		{
			return !source.Any();
		}

		/// <summary>条件を満たす要素がひとつもなければ true。</summary>
		public static bool IsEmpty<T>(this IEnumerable<T> source, Func<T, bool> predicate)
		{
			return !source.Any(predicate);
		}

		/// <summary>要素がちょうどひとつなら true。</summary>
		public static bool IsSingle<T>(this IEnumerable<T> source)
		{
			// Take(2) stops after two items, so a long or endless sequence is not walked fully: 0
			// items gives false, 1 gives true, and 2 or more gives false.
			return source.Take(2).Count() == 1;
		}

		/// <summary>条件を満たす要素がちょうどひとつなら true。</summary>
		public static bool IsSingle<T>(this IEnumerable<T> source, Func<T, bool> predicate)
		{
			return source.Where(predicate).Take(2).Count() == 1;
		}

		/// <summary>null の要素を除きます。</summary>
		public static IEnumerable<T> ExceptNull<T>(this IEnumerable<T> source)
		{
			return source.Where(a => a != null);
		}

		/// <summary>先頭に要素を付け足します。</summary>
		public static IEnumerable<T> StartWith<T>(this IEnumerable<T> source, params T[] values)
		{
			// The values come first: [3, 4].StartWith(1, 2) yields 1, 2, 3, 4.
			return values.Concat(source);
		}

		/// <summary>末尾に要素を付け足します。</summary>
		public static IEnumerable<T> EndWith<T>(this IEnumerable<T> source, params T[] values)
		{
			return source.Concat(values);
		}

		/// <summary>equals と hash で等しいとみなす要素の積集合。</summary>
		public static IEnumerable<T> Intersect<T>(this IEnumerable<T> first, IEnumerable<T> second, Func<T, T, bool> equals, Func<T, int> hash)
		{
			// The hash function must return equal codes for items that equals considers equal,
			// because the standard Intersect buckets by hash before comparing.
			return first.Intersect(second, new FuncEqualityComparer<T>(equals, hash));
		}

		class FuncEqualityComparer<T> : IEqualityComparer<T>
		{
			readonly Func<T, T, bool> equals;
			readonly Func<T, int> hash;

			public FuncEqualityComparer(Func<T, T, bool> equals, Func<T, int> hash)
			{
				this.equals = equals;
				this.hash = hash;
			}

			public bool Equals(T x, T y) { return equals(x, y); }

			public int GetHashCode(T obj) { return hash(obj); }
		}

		/// <summary>三つのシーケンスを先頭から組にします (短いものに合わせる)。</summary>
		public static IEnumerable<TResult> Zip<T1, T2, T3, TResult>(this IEnumerable<T1> first, IEnumerable<T2> second, IEnumerable<T3> third, Func<T1, T2, T3, TResult> resultSelector)
		{
			using (var e1 = first.GetEnumerator())
			using (var e2 = second.GetEnumerator())
			using (var e3 = third.GetEnumerator())
			{
				// Pairing ends when any sequence runs out, e.g. lengths 3, 5 and 2 give 2 results;
				// with short-circuit &&, later enumerators are not advanced once an earlier one
				// ends.
				while (e1.MoveNext() && e2.MoveNext() && e3.MoveNext())
				{
					yield return resultSelector(e1.Current, e2.Current, e3.Current);
				}
			}
		}

		/// <summary>ひとつの値を要素ひとつのシーケンスにします。</summary>
		public static IEnumerable<T> ToSequence<T>(this T value)
		{
			// Because this is an iterator, every enumeration of the result yields value again.
			yield return value;
		}
	}
}
