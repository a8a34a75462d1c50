/*
 * Holds the winner value that Battle.GetResult reads from the world.
 */
using thrts.GameCommon;
using thrts.Script;
using Setting_ReaderWriter;

namespace thrts.Game
{
    class BattleResult
    {
        public int Winner { get; private set; }

        public BattleResult(int winner)
        {
            this.Winner = winner;
        }
    }
}
