/*
 * Keeps a building's list of rally points; each point is either a fixed map position or a tracked
 * target object. SetTarget replaces or appends points and enables the rally. Update makes tracked
 * points follow their targets and clears any target that has disappeared or, for enemies, is no
 * longer visible, leaving the last copied position. CheckRemoved runs Update and disables the
 * rally once no points remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;

namespace thrts.Game
{
    /// <summary>
    /// 集合地ポイント
    /// </summary>
    class RallyPoint
    {
        /// <summary>
        /// ポイントが有効か
        /// </summary>
        public bool Enable { get; private set; }
        /// <summary>
        /// ポイントの配列
        /// </summary>
        public List<Point> Points { get; private set; }
        /// <summary>
        /// 親の施設
        /// </summary>
        public Building Building { get; private set; }

        public RallyPoint(Building building)
        {
            Building = building;
            Enable = false;
            Points = new List<Point>();
        }

        /// <summary>
        /// 集結地を配置する
        /// </summary>
        /// <param name="target">集結地</param>
        /// <param name="append">現在の集結地を維持するか</param>
        public void SetTarget(Vector2D target, bool append)
        {
            if (!append)
            {
                Points.Clear();
            }

            Point rallyPoint = new Point();
            rallyPoint.TargetPosition = target;
            // Coordinates are truncated toward zero; for example, (12.7, -3.4) becomes (12, -3).
            rallyPoint.TargetPosition.X = (int)rallyPoint.TargetPosition.X;
            rallyPoint.TargetPosition.Y = (int)rallyPoint.TargetPosition.Y;
            Points.Add(rallyPoint);

            Enable = true;
        }

        /// <summary>
        /// 集結地を配置する
        /// </summary>
        /// <param name="target">集結地</param>
        /// <param name="append">現在の集結地を維持するか</param>
        public void SetTarget(ITargetObject target, bool append)
        {
            // A null or non-existent target is ignored entirely, so the existing points are kept
            // even when append is false.
            if (target != null && target.Exists())
            {
                if (!append)
                {
                    Points.Clear();
                }

                Point rallyPoint = new Point();
                rallyPoint.Target = target;
                Points.Add(rallyPoint);

                Enable = true;
            }
        }

        /// <summary>
        /// 更新する
        /// </summary>
        public void Update()
        {
            foreach (var point in Points)
            {
                if (point.Target != null && point.Target.Exists())
                {
                    // Point is a class, so these writes update the stored point in place.
                    point.TargetPosition.X = point.Target.Pos.X;
                    point.TargetPosition.Y = point.Target.Pos.Y;
                }
	    	    if (point.Target != null && point.Target.Exists() && !Building.World.IsSameTeam(point.Target.Faction, Building.Faction))
            	{
                    // Checks enemy targets against the building's faction visibility by 32-unit
                    // map tile; for example, X of 100 is tile 3. Once the target is out of sight,
                    // the point keeps only the last position copied.
                    int i = (int)( point.Target.Pos.X / 32f );
                    int j = (int)( point.Target.Pos.Y / 32f );
                    if (!Building.World.Map_.BeSeen(Building.Faction,i, j))
                	{
                        point.Target = null;
                	}
            	}
            	// Clears a vanished target, which turns the point into a fixed position.
            	if (point.Target != null && !point.Target.Exists())
            	{
                    point.Target = null;
            	}
            }
        }
        /// <summary>
        /// 存在しないオブジェクトがあった場合に削除する
        /// </summary>
        public void CheckRemoved()
        {
            Update();
            Points.RemoveAll(a => a.Target != null && !a.Target.Exists());
            // The rally is disabled only when no point remains.
            if (Points.Count() == 0)
            {
				Enable = false;
            }
        }

        /// <summary>
        /// 集結地点
        /// </summary>
        public class Point
        {
            /// <summary>
            /// Holds either the fixed position or the last position copied from Target by Update.
            /// </summary>
            public Vector2D TargetPosition;
            public ITargetObject Target;
        }

    }
}
