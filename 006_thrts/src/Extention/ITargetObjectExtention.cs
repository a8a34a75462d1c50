/*
 * Extension helpers that pack an ITargetObject's kind and unique IDs into one key and test whether
 * its button can be used.
 */
namespace thrts.Extention
{
	/// <summary>
	/// ITargetObject で使える拡張メソッドです。
	/// </summary>
	internal static class ITargetObjectExtention
	{
		public static long GetTargetID( this ITargetObject target )
		{
			// KindID goes into the upper 32 bits and UniqueID is added below it, so KindID 2 and
			// UniqueID 5 give 2·2^32 + 5 = 8589934597.
			return (((long)target.KindID) << 32) + target.UniqueID;
		}

		/// <summary>
		/// ボタンを使える状態かどうか (存在していて、スペルを禁じられていない)。
		/// </summary>
		public static bool UpgradeButtonEnabled( this ITargetObject target )
		{
			return target.Exists() && !target.IsForbiddenSpelling;
		}
	}
}
