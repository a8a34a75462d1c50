/*
 * The contract through which scripts drive a placed building: hit points, armor, construction
 * progress, unit and technology queues, stationed units, resource collection by workers, spells,
 * auto-casts and per-building user values. Construction runs through StartConstruction,
 * UpdateProgress and CancelProgress, with events such as StartedUpdatingProgress, Completed,
 * Canceled and Updating around it. Units enter through StayUnit, alongside UnitStaying, a Func
 * that returns bool, and UnitStayed. They leave through the release, migrate and remove methods.
 * The building can also start new buildings and answer button lookups by column and row.
 */
using System;
using System.Collections.Generic;

namespace thrts
{
    /// <summary>
    /// 建物です。
    /// </summary>
    public interface IBuilding : ITargetObject
    {
        BuildingParameter Parameter { get; }
        int Size { get; }
        int HP { get; set; }
        int MaxHP { get; }
        int Armor { get; set; }
        int Crenelle { get; set; }
        IResource CollectingResource { get; set; }
        IAbilityManager AbilityManager { get; }
        BulletParameter[] ModifiedBulletParameters { get; }
        /// <summary>
        /// Looks up one entry by kind name; ModifiedBulletParameters gives the whole array.
        /// </summary>
        BulletParameter GetModifiedBulletParameter(string kindName);
        bool IsComplete { get; }
        float GetProgress { get; }
        int StayedUnitCount { get; }
        IUnit[] StayedUnits { get; }
        event Action<ITargetObject> StartedUpdatingProgress;
        event Action Canceled;
        event Action Destoroyed;
        event Action Completed;
        event Func<IBuilding, IUnit, bool> UnitStaying;
        event Action<IBuilding, IUnit> UnitStayed;
        event Action<IBuilding, IUnit> UnitReleased;
        /// <summary>
        /// Both arguments are optional: by default there is no constructor and the starting
        /// progress is 0.
        /// </summary>
        bool StartConstruction(ITargetObject constructor = null, float progress = 0f);
        event Action Updating;
        void AddCreationOfUnitQueue(string representatedName, string parameter);
        void AddCreationOfUnitQueue(string representatedName, string parameter, int concurrents);
        void CanselCreationOfUnitQueue(string parameter);
        void AddCreationOfTechnology(string representatedName, string technologyName);
        void CanselCreationOfTechnologyQueue(string technologyName);
        bool UpdateProgress(float value, ITargetObject updater = null);
        bool LvUpSpellWithName(string name);
        ISpell GetSpellWithName(string name);
        bool CancelProgress();
        int GetLevel();
        IAutoCast<IBuilding> GetIAutoCastWithName(string name);
        /// <summary>
        /// dmgType is a float array like BulletParameter.DamageBonus, ignoreArmor defaults to
        /// false, and the result is an int.
        /// </summary>
        int BeDamaged(ITargetObject src, int damage, float[] dmgType, bool ignoreArmor = false);
        Func<IBuilding, ITargetObject, float, int> SelectBullet { get; set; }
        void StartBuilding(BuildingParameter buildingParam, Point2D targetTip, bool isAppend = false);
        /// <summary>
        /// The out overload also hands back the building it creates; isAppend defaults to false on
        /// all three overloads.
        /// </summary>
        void StartBuilding(BuildingParameter buildingParam, Point2D targetTip, out IBuilding newBuilding, bool isAppend = false);
        void StartBuildingIgonorePrerequisite(BuildingParameter buildingParam, Point2D targetTip, out IBuilding newBuilding, bool isAppend = false);
        void AddOnVanishEvent(Action<IBuilding> onVanish);
        void RemoveOnVanishEvent(Action<IBuilding> onVanish);
        ButtonParameter<IBuilding> TryGetButtonParameter(ButtonPosition column, ButtonPosition row);
        bool StayUnit(IUnit u);
        void ReleaseSelectedUnit(int ID);
        void ReleaseAllUnit();
        /// <summary>
        /// A stationed unit can be moved to another target object either by unit reference or by
        /// its unique ID.
        /// </summary>
        bool MigrateStayedUnit(ITargetObject dist, IUnit u);
        bool MigrateStayedUnit(ITargetObject dist, int uniqueID);
        bool RemoveStayedUnit(IUnit unit);
        bool IsPreventedFromFindingEnemy { get; set; }
        /// <summary>
        /// A string-keyed store for arbitrary values that scripts attach to this building.
        /// </summary>
        Dictionary<string, object> UserValues { get; }
        int WorkerCount { get; set; }
        int WorkerCountRequired { get; set; }
        bool IsCollectingResources { get; set; }
        float SpeedToCorrectResource { get; set; }
        bool ProgressStopped { get; set; }
        float GetCountInProductionQueue(string kindName);
        bool HasProductionQueue();
    }
}
