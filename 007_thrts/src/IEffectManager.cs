/*
 * Creates texture, model and plain effects from a parameter name at a position, with an optional
 * owning faction that defaults to null. It also draws a coloured line with a blend mode.
 */
using System;

namespace thrts
{
    /// <summary>
    /// エフェクトを管理します。
    /// </summary>
    public interface IEffectManager
    {
        ITextureEffect CreateTextureEffect(string parameter, Vector3D pos, IFaction belongto = null);
        ITextureEffect CreateTextureEffect(string parameter, Vector3D pos, Vector3D velocity, IFaction belongto = null);
        IEffect CreateEffect(string parameter, Vector3D pos, IFaction belongto = null);
        IModelEffect CreateModelEffect(string parameter, Vector3D pos, IFaction belongto = null);
        /// <summary>
        /// Marked obsolete with error set to false, so callers get a warning, not an error; the
        /// overload above takes the same arguments without the faction.
        /// </summary>
        [Obsolete("factionを削ってください。", false)]
        IEffect CreateEffect(string parameter, IFaction faction, Vector3D pos, IFaction belongto = null);
        void DrawLine(Vector3D startPos, Color startColor, Vector3D endPos, Color endColor, AlphaBlend alphaBlend);
    }
}
