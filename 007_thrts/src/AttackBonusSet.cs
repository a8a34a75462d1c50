/*
 * Static tables of six attack multipliers. Hero differs from None only at index 4, where it is
 * 2.0. Reset replaces both arrays with new copies of these starting values.
 */
namespace thrts
{
    /// <summary>単位種別ごとの攻撃ボーナス倍率</summary>
    public class AttackBonusSet
    {
        public static float[] None = new float[] { 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f };
        public static float[] Hero = new float[] { 1.0f, 1.0f, 1.0f, 1.0f, 2.0f, 1.0f };

        public static void Reset()
        {
            AttackBonusSet.None = new float[] { 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f };
            AttackBonusSet.Hero = new float[] { 1.0f, 1.0f, 1.0f, 1.0f, 2.0f, 1.0f };
        }
    }
}
