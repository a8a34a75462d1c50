/*
 * Unit and building button parameters each keep a static dictionary from a sequential integer ID
 * to the instance, so a button can later be found again from that ID alone; a third generic
 * variant does not offer lookup by ID. An ID is taken and the instance registered inside
 * SetCommonParameter, just before the base setup runs. Init empties the dictionary and resets the
 * counter to 0 together, so renumbering cannot collide with entries left from a previous round.
 */
using System;
using System.Collections.Generic;

namespace thrts.Game
{
    sealed class NotUseUniqueIDUserButtonParameter<ButtonHolder>
        : UserButtonParameter<ButtonHolder>
    {
        /// <summary>
        /// Lookup by ID is not offered here: every call throws NotSupportedException.
        /// </summary>
        public override UserButtonParameter<ButtonHolder> GetButtonParameterWithUniqueID_(int uniqueID)
        {
            throw new NotSupportedException();
        }
    }

    sealed class UserUnitButtonParameter
        : UserButtonParameter<IUnit>
    {
        /// <summary>
        /// Maps each assigned ID to its unit button; filled only by SetCommonParameter and emptied
        /// by Init.
        /// </summary>
        static Dictionary<int, UserUnitButtonParameter> IDtoButtonHolder =
            new Dictionary<int, UserUnitButtonParameter>();

        public static void Init()
        {
            IDtoButtonHolder.Clear();
            uniqueButtonID = 0;
        }

        public static UserButtonParameter<IUnit> GetButtonSettedParameter(ButtonParameterHolder<IUnit> param, object caller = null)
        {
            // Hands the base helper a factory so the object it builds is a UserUnitButtonParameter
            // rather than a base instance.
            return GetButtonSettedParameter<IUnit>(
                () =>
                {
                    return new UserUnitButtonParameter();
                }, param, caller);
        }
        //<summary>
        //全ての種類のボタンに対応
        //</summary>
        public override UserButtonParameter<IUnit> GetButtonParameterWithUniqueID_(int uniqueButtonID_)
        {
            // Instance-level entry that forwards to the static lookup, so code holding only the
            // base type can resolve an ID.
            return GetButtonParameterWithUniqueID(uniqueButtonID_);
        }
        //<summary>
        //ユニット向け
        //</summary>
        public static UserUnitButtonParameter GetButtonParameterWithUniqueID(int uniqueButtonID_)
        {
            // The dictionary indexer throws KeyNotFoundException for an ID that was never assigned
            // or was cleared by Init.
            return IDtoButtonHolder[uniqueButtonID_];
        }
        protected override void SetCommonParameter(ButtonParameter<IUnit> param, object caller)
        {
            // Post-increment: the first button after Init gets ID 0 and the counter becomes 1.
            ButtonParameterID = uniqueButtonID++;
            IDtoButtonHolder.Add(ButtonParameterID, this);
            base.SetCommonParameter(param, caller);
        }
    }

    sealed class UserBuildingButtonParameter
        : UserButtonParameter<IBuilding>
    {
        static Dictionary<int, UserBuildingButtonParameter> IDtoButtonHolder =
            new Dictionary<int, UserBuildingButtonParameter>();
        public static void Init()
        {
            IDtoButtonHolder.Clear();
            uniqueButtonID = 0;
        }

        public static UserButtonParameter<IBuilding> GetButtonSettedParameter(ButtonParameterHolder<IBuilding> param, object caller = null)
        {
            return GetButtonSettedParameter<IBuilding>(
                () =>
                {
                    return new UserBuildingButtonParameter();
                }, param, caller);
        }

        public override UserButtonParameter<IBuilding> GetButtonParameterWithUniqueID_(int uniqueID)
        {
            return GetButtonParameterWithUniqueID(uniqueID);
        }

        public static UserBuildingButtonParameter GetButtonParameterWithUniqueID(int uniqueID)
        {
            return IDtoButtonHolder[uniqueID];
        }

        protected override void SetCommonParameter(ButtonParameter<IBuilding> param, object caller)
        {
            // Same numbering and registration as the unit variant, but into the building
            // dictionary.
            ButtonParameterID = uniqueButtonID++;
            IDtoButtonHolder.Add(ButtonParameterID, this);
            base.SetCommonParameter(param, caller);
        }
    }
}
