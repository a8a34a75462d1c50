/*
 * Base class for a computer opponent. OnInitialize runs when the opponent is created and OnUpdate
 * runs every frame; both receive the ICOMController and do nothing unless overridden.
 */
namespace thrts
{
    /// <summary>
    /// COM動作を記述するクラスです。
    /// </summary>
    public class COM
    {

        /// <summary>
        /// Numbered 0 for units and 1 for buildings.
        /// </summary>
        public enum ObjectType
        {
            /// <summary>
            /// ユニット
            /// </summary>
            Unit = 0,
            /// <summary>
            /// 建物
            /// </summary>
            Building = 1
        }

        /// <summary>
        /// COM作成時に呼ばれます。
        /// </summary>
        public virtual void OnInitialize(ICOMController com)
        { return; }

        /// <summary>
        /// 毎フレーム呼ばれます。
        /// </summary>
        public virtual void OnUpdate(ICOMController com)
        { return; }
    }
}
