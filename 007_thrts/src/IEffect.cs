/*
 * A placed effect. It extends IEffectCommon with position, rotation, scale, an optional link to a
 * target object or bullet, flags for stopping when that link is removed, and visibility flags.
 */
namespace thrts
{
    /// <summary>
    /// エフェクトです。
    /// </summary>
    public interface IEffect : IEffectCommon
    {
        Vector3D Pos { get; set; }
        void SetRotation(Vector3D rot);
        void SetScale(Vector3D scale);
        void StopRoot();
        ITargetObject RelatedTargetObject { get; set; }
        IBullet RelatedBullet { get; set; }
        bool StopWhenRelatedObjectIsRemoved { get; set; }
        bool StopRootWhenRelatedObjectIsRemoved { get; set; }
        bool IsShownToOnlyAlly { get; set; }
        bool IsShownInFog { get; set; }
    }
}
