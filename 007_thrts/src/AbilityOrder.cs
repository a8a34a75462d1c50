/*
 * Ranks ability kinds by value from 0 to 4, with OtherExecs numbered last.
 */
namespace thrts
{
    ///<summary>
    /// 能力の処理順序
    /// </summary>
	public enum AbilityOrder : int
    {
		ConstDecParam = 0,
        ConstIncParam = 1,
        RateDecParam = 2,
        RateIncParam = 3,
        OtherExecs = 4
    }
}
