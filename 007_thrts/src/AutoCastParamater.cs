/*
 * Abstract auto-cast definition over a holder type: name, cast interval, default on/off, button
 * position, a CastAction that returns a bool for a holder, and an OnToggle hook that does nothing
 * by default.
 */
using System;

namespace thrts
{
    public abstract class AutoCastParamater<IButtonHolder>
    {
        public string Name { get; protected set; }
        public int CastInterval { get; protected set; }
        public bool DefaultAutoCastEnable { get; protected set; }
        public bool IsSpellAutocast = false;
        public Func<IButtonHolder, bool> CastAction { get; set; }
        public ButtonPosition ButtonPosX { get; protected set; }
        public ButtonPosition ButtonPosY { get; protected set; }
        public bool IsButtonSetup;

        public virtual void OnToggle(IButtonHolder holder, bool flag) { }
    }
}
