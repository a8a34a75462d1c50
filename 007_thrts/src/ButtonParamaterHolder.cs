/*
 * Pairs a current button with the buttons it can be upgraded to.
 */
using System.Linq;
using System.Collections.Generic;

namespace thrts
{
    public class ButtonParamaterHolder<ButtonHolder>
    {
        public ButtonParamater<ButtonHolder> Current { get; private set; }

        /// <summary>
        /// Delegates with an empty upgrade list.
        /// </summary>
        public ButtonParamaterHolder(ButtonParamater<ButtonHolder> current)
            : this(current, Enumerable.Empty<ButtonParamater<ButtonHolder>>())
        { }

        public ButtonParamaterHolder(ButtonParamater<ButtonHolder> current, IEnumerable<ButtonParamater<ButtonHolder>> upgradeButtonParamater)
        {
            this.Current = current;
            // ToList copies the sequence when the holder is built, so later changes to the source
            // do not reach this list. A null sequence makes ToList throw.
            this.UpgradeButtonParamaterList = upgradeButtonParamater.ToList();
        }

        public List<ButtonParamater<ButtonHolder>> UpgradeButtonParamaterList { get; private set; }
    }
}
