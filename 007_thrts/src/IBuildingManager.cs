/*
 * Manages all buildings. It finds them by predicate, tests whether a building kind fits at a grid
 * cell given as two ints or as a Point2D, creates one by parameter name, and hands targets to a
 * group of buildings.
 */
using System;
using System.Collections.Generic;

namespace thrts
{
    /// <summary>
    /// 建物を管理します。
    /// </summary>
    public interface IBuildingManager
    {
        IEnumerable<IBuilding> GetBuildings(Func<IBuilding, bool> predicate);
        bool IsCreatableArea(BuildingParameter buildingParam, int gridX, int gridY, IFaction faction = null);
        bool IsCreatableArea(BuildingParameter buildingParam, Point2D grid, IFaction faction = null);
        /// <summary>
        /// Takes two factions, camp and belongto, plus a starting progress.
        /// </summary>
        IBuilding Create(string parameter, IFaction camp, int gridX, int gridY, float progress, IFaction belongto);
        void SelectTarget(IEnumerable<IBuilding> buildings, Vector2D target, bool isAppend);
        void SelectTarget(IEnumerable<IBuilding> buildings, ITargetObject target, bool isAppend);
    }
}
