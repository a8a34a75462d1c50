/*
 * Button parameter for a queue entry: it stores a hover-text function and a queue unique ID and
 * always sits at position (0, 0).
 */
using System;
using System.Collections.Generic;
using thrts.Extention;

namespace thrts.Game
{
    class QueueButtonParameter<ButtonHolder> : ButtonParameter<ButtonHolder>
    {
        #region プロパティ

        public int UniqueIDofQueue { get; protected set; }

        #endregion
        #region コンストラクタ

        public QueueButtonParameter(Func<IFaction, IEnumerable<ColorTextLine>> mouseOverTextFunc, int uniqueIDofQueue)
        {
            MouseOverTextFunc = mouseOverTextFunc;

            UniqueIDofQueue = uniqueIDofQueue;

            // The literal 0 is converted to ButtonPosition for both coordinates.
            Position = Tuple.Create<ButtonPosition, ButtonPosition>(0, 0);
        }

        #endregion
    }
}
