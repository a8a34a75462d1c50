/*
 * A projectile in flight: its Generator, its Target, Position and Vector, its BulletParameter, and
 * Attack, Radius and Rotation, which scripts may change. Hit and miss handlers come in add and
 * remove pairs, so a script can detach what it attached, and Vanish ends the bullet.
 */
using System;

namespace thrts
{
    /// <summary>
    /// 弾です。
    /// </summary>
    public interface IBullet
    {
        bool Exists { get; }
        ITargetObject Generator { get; }
        ITargetObject Target { get; }
        int Attack { get; set; }
        float Radius { get; set; }
        Vector3D Position { get; }
        Vector3D Vector { get; }
        float Rotation { get; set; }
        BulletParameter Parameter { get; }
        event Action<IBullet> Updating;
        event Action<IBullet> Vanished;
        void Vanish();
        void AddOnHitEvent(Action<IBullet, ITargetObject> onHit);
        void RemoveOnHitEvent(Action<IBullet, ITargetObject> onHit);
        void AddOnMissEvent(Action<IBullet> onMiss);
        void RemoveOnMissEvent(Action<IBullet> onMiss);
        void SetVector(Vector3D v);
        void SetPosition(Vector3D p);
    }
}
