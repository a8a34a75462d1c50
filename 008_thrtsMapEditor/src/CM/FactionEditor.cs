/*
 * Manages the editor's thirteen faction slots. Each slot is a bindable FactionInfomation record
 * that holds an enabled flag, a controllable flag, a chosen faction parameter and a team. The
 * slots can be reached through the named properties Faction0 to Faction12 or, in slot order,
 * through the Factions array. Every slot starts on the core's first faction parameter, with both
 * flags false and team Unknown. Changing a slot's faction at once prunes units and buildings
 * through the global core instance. RemoveDisableFactions resets every slot whose faction type is
 * not allowed by any mission in the core's mission list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace thrtsMapEditor.CM
{
    class FactionEditor : PropertyChangedClass
    {
        /// <summary>
        /// Source of the faction parameter list and mission text, and of the cursor and mouse
        /// handling used by SetEvents.
        /// </summary>
        Core core;

        public FactionInfomation Faction0 { get; private set; }
        public FactionInfomation Faction1 { get; private set; }
        public FactionInfomation Faction2 { get; private set; }
        public FactionInfomation Faction3 { get; private set; }
        public FactionInfomation Faction4 { get; private set; }
        public FactionInfomation Faction5 { get; private set; }
        public FactionInfomation Faction6 { get; private set; }
        public FactionInfomation Faction7 { get; private set; }
        public FactionInfomation Faction8 { get; private set; }
        public FactionInfomation Faction9 { get; private set; }
        public FactionInfomation Faction10 { get; private set; }
        public FactionInfomation Faction11 { get; private set; }
        public FactionInfomation Faction12 { get; private set; }
        /// <summary>
        /// Holds the same thirteen objects as the named properties, so a change made through either
        /// path is seen by both.
        /// </summary>
        public FactionInfomation[] Factions { get; private set; }

        /// <summary>
        /// Team1 to Team8 take the values 0 to 7; Unknown is -1 and marks a slot with no team.
        /// </summary>
        public enum Team
        {
            Unknown = -1,
            Team1 = 0,
            Team2 = 1,
            Team3 = 2,
            Team4 = 3,
            Team5 = 4,
            Team6 = 5,
            Team7 = 6,
            Team8 = 7,
        }

        public class FactionInfomation : PropertyChangedClass
        {
            private bool isEnabled = false;
            public bool IsEnabled
            {
                get
                {
                    return isEnabled;
                }
                set
                {
                    isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }

            private bool isControlable;
            public bool IsControlable
            {
                get
                {
                    return isControlable;
                }
                set
                {
                    isControlable = value;
                    OnPropertyChanged("IsControlable");
                }
            }

            private FactionParameter faction;
            public FactionParameter Faction
            {
                get
                {
                    return faction;
                }
                set
                {
                    faction = value;
                    // The new faction is stored first, and then units and buildings are pruned
                    // through the shared core instance; when no instance is set, only the value is
                    // stored and the change is announced.
                    if (Core.Instance != null)
                    {
                        Core.Instance.UnitManager.RemoveDisableUnits();
                        Core.Instance.BuildingManager.RemoveDisableBuildings();
                    }
                    OnPropertyChanged("Faction");
                }
            }

            private FactionEditor.Team team = FactionEditor.Team.Unknown;
            public FactionEditor.Team Team
            {
                get
                {
                    return team;
                }
                set
                {
                    team = value;
                    OnPropertyChanged("Team");
                }
            }
        }

        /// <summary>
        /// Needs core.Factions to have at least one entry. Each of the thirteen faction assignments
        /// goes through the Faction setter, so pruning runs for every slot whenever Core.Instance
        /// is already set.
        /// </summary>
        public FactionEditor(Core core)
        {
            this.core = core;
            this.Faction0 = new FactionInfomation() { Faction = this.core.Factions[0] };
            this.Faction1 = new FactionInfomation() { Faction = this.core.Factions[0] };
            this.Faction2 = new FactionInfomation() { Faction = this.core.Factions[0] };
            this.Faction3 = new FactionInfomation() { Faction = this.core.Factions[0] };
            this.Faction4 = new FactionInfomation() { Faction = this.core.Factions[0] };
            this.Faction5 = new FactionInfomation() { Faction = this.core.Factions[0] };
            this.Faction6 = new FactionInfomation() { Faction = this.core.Factions[0] };
            this.Faction7 = new FactionInfomation() { Faction = this.core.Factions[0] };
            this.Faction8 = new FactionInfomation() { Faction = this.core.Factions[0] };
            this.Faction9 = new FactionInfomation() { Faction = this.core.Factions[0] };
            this.Faction10 = new FactionInfomation() { Faction = this.core.Factions[0] };
            this.Faction11 = new FactionInfomation() { Faction = this.core.Factions[0] };
            this.Faction12 = new FactionInfomation() { Faction = this.core.Factions[0] };
            this.Factions = new FactionInfomation[]
            {
                this.Faction0,
                this.Faction1,
                this.Faction2,
                this.Faction3,
                this.Faction4,
                this.Faction5,
                this.Faction6,
                this.Faction7,
                this.Faction8,
                this.Faction9,
                this.Faction10,
                this.Faction11,
                this.Faction12,
            };
        }

        /// <summary>
        /// This editor registers no drag handlers of its own; it only restores the default
        /// mouse-move handling and resets the cursor.
        /// </summary>
        public void SetEvents() 
        {
            this.core.SetDefaultMouseMoveEvent();
            this.core.Cursor.Reset();
        }

        public void RemoveDisableFactions()
        {
            // An empty mission string returns early and leaves every slot as it is.
            if (this.core.Mission == string.Empty)
            {
                return;
            }
            // The mission string is a newline-separated list; for example "A\n\nB\n" splits into
            // "A", "", "B", "", and the filter then keeps only A and B.
            string[] missions = this.core.Mission.Split('\n');
            missions = missions.Where(d => d != string.Empty).ToArray();
            if (missions.Count() == 0)
            {
                return;
            }

            // Missions are matched by full type name against the script cache, and each matched
            // entry is created only while SelectMany is enumerated. The allowed set is the union
            // of the faction type names that the missions return.
            var scriptInfos = thrts.Script.Cache.MissionInstance.Where(d => missions.Contains(d.FullName)).ToArray();
            IEnumerable<thrts.Mission> instances = scriptInfos.Select(d => d.Create());
            var enableFactions = instances.SelectMany(d => d.GetEnableFactions()).ToArray();

            foreach (var faction in this.Factions)
            {
                // Slots with no faction or no parameter are skipped and keep their settings.
                if (faction.Faction != null && faction.Faction.Parameter != null)
                {
                    if (!enableFactions.Contains(faction.Faction.Parameter.GetType().FullName))
                    {
                        // A rejected slot goes back to the core's first faction, which runs the
                        // pruning in the setter, and is then made uncontrollable, disabled and
                        // teamless.
                        faction.Faction = this.core.Factions[0];
                        faction.IsControlable = false;
                        faction.IsEnabled = false;
                        faction.Team = Team.Unknown;
                    }
                }
            }
        }
    }
}
