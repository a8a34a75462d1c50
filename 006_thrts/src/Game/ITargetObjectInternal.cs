/*
 * Defines RELEASEMODE and an internal interface exposing one read-only Point2D, MaptipPos.
 */
#define RELEASEMODE // リリースモード規定値

using System.Reflection.Emit;
using System.Runtime.Remoting;
using umw.Extentions;
using umw;

namespace thrts.Game
{
    //オブジェクトに対する関数をまとめたインターフェイス
    interface ITargetObjectInternal
    {
        umw.Point2D MaptipPos { get; }
    }
}
