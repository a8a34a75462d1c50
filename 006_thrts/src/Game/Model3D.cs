/*
 * Wraps an optional umw.ModelObject3D behind IModel3D. When no object is wrapped, MaterialCount
 * returns 0 and SetUVOffset does nothing.
 */
using thrts.GameCommon;

namespace thrts.Game
{
    /// <summary>
    /// 3Dモデルオブジェクトの表示情報
    /// </summary>
    public class Model3D : IModel3D
    {
        private umw.ModelObject3D modelObject;

        /// <summary>
        /// ModelObject3Dが生成済かどうか。生成されていなければメソッドの呼出しは無視。
        /// </summary>
        public bool Exists { get { return modelObject != null; } }

        public int MaterialCount
        {
            get
            {
                if (!Exists) return 0;
                return modelObject.MaterialCount;
            }
        }

        public Model3D(umw.ModelObject3D modelObject)
        {
            this.modelObject = modelObject;
        }

        public void SetUVOffset(int index,Vector2D uvoffset)
        {
            if (!Exists) return;
            // Copies the common Vector2D into a umw.Vector2D local, because the umw call takes its
            // argument by ref.
            umw.Vector2D uvOffset2 = new umw.Vector2D(uvoffset.X, uvoffset.Y);
            modelObject.SetUVOffset(index, ref uvOffset2);
        }
    }

}
