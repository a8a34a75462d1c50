/*
 * What a unit button command carries to NetworkCommandExecutor.ExecButton: the units it is given to,
 * and, as the button needs, the faction and the tip to build on, the position, or the target.
 */
using System.Collections.Generic;

namespace thrts.Network
{
    class NetworkUnitButtonCommandArgs
    {
        public IEnumerable<int> UnitID { get; private set; }
        public byte FactionID { get; private set; }
        public Point2D Point { get; private set; }
        public umw.Vector2D Position { get; private set; }
        public RowTargetID RowTargetID { get; private set; }

        public NetworkUnitButtonCommandArgs(IEnumerable<int> unitID, byte? factionID = null, Point2D? point = null, umw.Vector2D? position = null, RowTargetID? rowTargetID = null)
        {
            this.UnitID = unitID;
            this.FactionID = factionID ?? 0;
            this.Point = point ?? new Point2D();
            this.Position = position ?? new umw.Vector2D();
            this.RowTargetID = rowTargetID ?? new RowTargetID();
        }
    }
}
