    
/*
 * Base class for timed effects attached to units, buildings and bullets. The public entry points
 * UpdateStatus, OnAdd and OnVanish take an untyped object, test which interfaces it implements,
 * and forward it to the matching virtual overload. Each overload's default does nothing and
 * returns true, so a subclass overrides only the targets it handles. DurationTime is a plain
 * counter: ExtendLifetime raises it, optionally up to a cap, and DecDurationTime lowers it by one
 * per call.
 */
namespace thrts
{
    /// <summary>アビリティクラスの雛形</summary>
    public class AbilityTemplate 
    {
        public string Name { get; protected set; }
        public int DurationTime { get; set; }
        public bool IsModifyBullet { get; set; }
        public bool IsVanished { get; protected set; }

        /// <summary>
        /// Protected, so only subclasses create instances. It starts with an empty name, zero
        /// duration and both flags false, and a subclass such as SendExpAbility then overwrites
        /// Name and DurationTime.
        /// </summary>
        protected AbilityTemplate()
        {
            this.Name = string.Empty;
            this.DurationTime = 0;
            this.IsModifyBullet = false;
            this.IsVanished = false;
        }

        /// <summary>アビリティの継続時間を伸ばす</summary>
        public bool ExtendLifetime(int inc, int max = -1)
        {
            // inc is added as given, so a negative inc shortens the duration with no lower bound.
            this.DurationTime += inc;
            // A max of zero or less, including the default -1, means no cap. Example: duration 20,
            // inc 15, max 30 gives 35, which is clamped to 30.
            if(max > 0 && this.DurationTime > max)
            {
                this.DurationTime = max;
            }
            // Returns true for every input.
            return true;
        }
        
        /// <summary>アビリティの効果を実行</summary>
        public bool UpdateStatus(object o, AbilityOrder order)
        {
            // A null object is the only input that returns false. Any other object returns true,
            // even one that matches none of the interfaces.
            if (o == null) { return false; }
            if (o is ITargetObject) 
            {
                var ts = (o as ITargetObject);
                               
                // The IUnit and IBuilding tests are independent, so an object implementing both
                // interfaces gets both handlers.
                if(ts is IUnit)
                {
                    this.ExecUnitAbility((ts as IUnit), order);
                }
                if(ts is IBuilding)
                {
                    this.ExecBuildingAbility((ts as IBuilding), order);
                }
                
            }
            // IBullet is tested outside the ITargetObject block, so a bullet need not be a target
            // object. An object that is both can get a target handler and the bullet handler.
            if(o is IBullet)
            {
                this.ExecBulletAbility((o as IBullet), order);
            }
            return true;
        }

        /// <summary>呼び出し元が弾丸</summary>
        public virtual bool ModifyBullet(IBullet bullet)
        {
            return true;
        }
 
        /// <summary>呼び出し元が弾丸</summary>
        public virtual bool ExecBulletAbility(IBullet bullet, AbilityOrder order)
        {
            return true;
        }
        

        /// <summary>呼び出し元が単位</summary>
        public virtual bool ExecUnitAbility(IUnit unit, AbilityOrder order)
        {
            return true;
        }
        
        /// <summary>呼び出し元が建物</summary>
        public virtual bool ExecBuildingAbility(IBuilding building, AbilityOrder order)
        {
            return true;
        }

        /// <summary>アビリティが加えられたときの処理</summary>
        public bool OnAdd(object o)
        {
            // Unlike UpdateStatus and OnVanish, there is no null check and no ITargetObject
            // requirement here. A null o fails every is test, and the method still returns true.
            if(o is IUnit)
            {
                // The cast gives the argument the static type IUnit, so overload resolution picks
                // the virtual OnAdd(IUnit) rather than calling this OnAdd(object) again. The other
                // two branches work the same way.
                this.OnAdd((o as IUnit));
            }
            if(o is IBuilding)
            {
                this.OnAdd((o as IBuilding));
            }
            if(o is IBullet)
            {
                this.OnAdd((o as IBullet));
            }
            return true;
        }

        /// <summary>呼び出し元が単位</summary>
        public virtual bool OnAdd(IUnit unit)
        {
            return true;
        }
        
        /// <summary>呼び出し元が建物</summary>
        public virtual bool OnAdd(IBuilding building)
        {
            return true;
        }

        /// <summary>呼び出し元が弾丸</summary>
        public virtual bool OnAdd(IBullet bullet)
        {
            return true;
        }

        /// <summary>アビリティが消えたときの処理</summary>
        public bool OnVanish(object o)
        {
            // Same dispatch rules as UpdateStatus: null gives false, and target and bullet
            // handlers are chosen independently.
            if(o == null) { return false;}
            if(o is ITargetObject) 
            {
                var ts = (o as ITargetObject);
                               
                if(ts is IUnit)
                {
                    this.OnVanish((ts as IUnit));
                }
                if(ts is IBuilding)
                {
                    this.OnVanish((ts as IBuilding));
                }
            }
            if(o is IBullet)
            {
                this.OnVanish((o as IBullet));
            }
            return true;
        }

        /// <summary>呼び出し元が弾丸</summary>
        public virtual bool OnVanish(IBullet bullet)
        {
            return true;
        }

        /// <summary>呼び出し元が単位</summary>
        public virtual bool OnVanish(IUnit unit)
        {
            return true;
        }
        
        /// <summary>呼び出し元が建物</summary>
        public virtual bool OnVanish(IBuilding building)
        {
            return true;
        }
        
        /// <summary>継続時間を１減らす</summary>
        public virtual void DecDurationTime()
        {
            // Each call subtracts one, with no floor, so the value can go below zero.
            this.DurationTime -= 1;
        }

    }
}
