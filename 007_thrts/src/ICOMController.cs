/*
 * The handle a COM receives in OnInitialize and OnUpdate. It supplies the world, faction and
 * difficulty, random numbers and debug output. It also answers queries over its own and enemy
 * units and buildings, finds enemy buildings on a path between two points, and checks for
 * obstacles to building.
 */
using System;
using System.Collections.Generic;

namespace thrts
{
    /// <summary>
    /// COM から操作するためのコントローラです。
    /// </summary>
    public interface ICOMController
    {
        IWorld World { get; }
        IFaction Faction { get; }
        bool DebugMode { get; set; }
        COMDifficulty Difficulty { get; }
        int NextRand();
        int NextRand(int max);
        int NextRand(int min, int max);
        double NextRandDouble();
        /// <summary>
        /// Takes a composite format string and its arguments, as string.Format does, after an int.
        /// </summary>
        void WriteLine(int ind, string format, params object[] arg);
        IEnumerable<IUnit> GetMyUnits(Func<IUnit, bool> predicate);
        IEnumerable<IUnit> GetEnemyUnits(Func<IUnit, bool> predicate);
        IEnumerable<IBuilding> GetMyBuildings(Func<IBuilding, bool> predicate);
        IEnumerable<IBuilding> GetEnemyBuildings(Func<IBuilding, bool> predicate);
        IEnumerable<IBuilding> GetEnemyBuildingsOnPathway(Vector2D start, Vector2D end);
        bool HasObstacleToBuild(BuildingParameter buildingParam, Point2D gridPos, int size);
    }
}
