/*
 * Base for button parameters that sit at the default ButtonPosition on both axes and always report
 * themselves executable; StayCanselButtonParameter fixes the holder type to IUnit.
 */
using System;
using umw;
namespace thrts.Game
{
    class SystemButtonParameter<ButtonHolder> : ButtonParameter<ButtonHolder>
    {
        public Action<ButtonHolder> PushButtonEvent { get; protected set; }
        public Point2D ButtonPosition { get; protected set; }

        public SystemButtonParameter()
        {
            this.Position = Tuple.Create(default(ButtonPosition), default(ButtonPosition));
            this.CanExecute = (faction, all, one) => new ExecutableInfo(true);
        }
    }
    class StayCanselButtonParameter : SystemButtonParameter<IUnit>
    {
    }
}
