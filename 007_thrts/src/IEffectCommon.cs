/*
 * The operations every effect supports: move it and stop it.
 */
namespace thrts
{
    /// <summary>
    /// エフェクト共通の操作です。
    /// </summary>
    public interface IEffectCommon
    {
        void SetPosition(Vector3D pos);
        void Stop();
    }
}
