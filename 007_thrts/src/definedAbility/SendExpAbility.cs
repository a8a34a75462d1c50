/*
 * An ability placed on a unit or building that records one recipient unit, dist, to receive
 * experience when that host vanishes. OnAdd subscribes OnVanishHolder to the host's vanish event,
 * and OnVanish unsubscribes it. When a unit host vanishes, each SendExpAbility on it runs its own
 * handler: it counts how many recipients canGetExp accepts and pays its recipient a share of the
 * host's Exp. For a building host, the building's Parameter.Exp is divided by Div instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace thrts.definedAbility
{
    /// <summary>対象が消滅したときに、経験値を分配する</summary>
    public class SendExpAbility : AbilityTemplate
    {
        protected IUnit dist;
        public int Div;
        public Func<IUnit,IUnit,bool> canGetExp;
        /// <summary>
        /// With a null dist, the ability gets an empty name and DurationTime -1, and canGetExp
        /// stays unset. Div starts at 1 in both cases.
        /// </summary>
        public SendExpAbility(IUnit dist , Func<IUnit,IUnit,bool> getexp)
        {
            if(dist != null)
            {
                this.dist = dist;
                this.Name = SendExpAbility.GetAbilityNameWithDist(dist);
                this.DurationTime = 30;
                this.canGetExp = getexp;
            }
            else
            {
                this.dist = null;
                this.Name = string.Empty;
                this.DurationTime = -1;
            }
            Div = 1;
        }
        public static string GetAbilityNameWithDist(IUnit dist)
        {
            // Called only with a non-null dist here, since dereferencing null would throw.
            return dist.UniqueID.ToString();
        }
        public override bool OnAdd(IUnit unit)
        {
            // Subscribes only when the host is non-null and still exists.
            if(unit!=null&&unit.Exists())
            {
                unit.AddOnVanishEvent(OnVanishHolder);
            }
            return base.OnAdd(unit);
        }
        public override bool OnVanish(IUnit unit)
        {
            if(unit!=null&&unit.Exists())
            {
                unit.RemoveOnVanishEvent(OnVanishHolder);
            }
            return base.OnVanish(unit);
        }
        public virtual void OnVanishHolder(IUnit u)
        {
            List<IUnit> ActualDist = new List<IUnit>();
            // Div is this instance's field. It is reset and recounted on every unit vanish, and
            // the building handler also reads it.
            Div=0;
            foreach(var a in u.AbilityManager.Abilities.Values)
            {
                if(a is SendExpAbility)
                {
                    var t=a as SendExpAbility;
                    // Counts and lists every recipient whose test accepts it against the vanishing
                    // unit, not only this ability's own recipient.
                    if(t.canGetExp(t.dist,u))
                    {
                        Div++;
                        ActualDist.Add(t.dist);
                    }
                }
            }
            // Pays when no recipient was accepted, or when this ability's own recipient was
            // accepted. Example: with abilities A, B and C where only A passes, A pays, while B
            // and C do nothing.
            if(Div==0||canGetExp(dist,u))
            {
                if(Div==0)
                {
                    // Fallback when nobody was accepted: every SendExpAbility on the unit counts,
                    // and all their recipients are listed.
                    var Abilities=from a in u.AbilityManager.Abilities.Values where a as SendExpAbility != null select a as SendExpAbility;
                    Div=Abilities.Count();
                    
                    foreach(var a in Abilities)
                    {
                        if(a!=null)
                        {
                            ActualDist.Add(a.dist);
                        }
                    }
                }
                
                if(Div>0 && dist !=null && dist.Exists())
                {
                    var world = dist.Faction.World;
                    int ValidNum=0;
                    foreach(var a in ActualDist)
                    {
                        // Counts listed recipients on the same team as this recipient, including
                        // this recipient itself when it is listed.
                        if(a != null && world.IsSameTeam(dist.Faction,a.Faction))
                        {
                            ValidNum++;
                        }
                    }
                    // Prevents division by zero when no listed recipient is on the same team.
                    if(ValidNum==0) { ValidNum = 1; }
                    // Example: Exp 90 with three same-team recipients gives each 30.
                    this.dist.AddExperience((int)Math.Ceiling( (double)(u.Exp / ValidNum) ));
                }                
            }
        }
        public override bool OnAdd(IBuilding building)
        {
            if(building!=null&&building.Exists())
            {
                building.AddOnVanishEvent(OnVanishHolder);
            }
            return base.OnAdd(building);
        }
        public override bool OnVanish(IBuilding building)
        {
            if(building!=null&&building.Exists())
            {
                building.RemoveOnVanishEvent(OnVanishHolder);
            }
            return base.OnVanish(building);
        }
        public virtual void OnVanishHolder(IBuilding b)
        {
            if(dist!=null&&dist.Exists())
            {
                 // Float division, then rounding up. For example, Exp 100 with Div 3 gives 34, and
                 // with Div 1 gives 100. Other recipients are not counted here.
                 dist.AddExperience((int)Math.Ceiling((float)b.Parameter.Exp/Div));
            }
        }
    }
}
