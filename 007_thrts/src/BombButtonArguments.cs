/*
 * An immutable bundle handed to BombButtonEvent and CanBombExecute: a unit, a parameter name and
 * the CreatedOnceForGame flag, all fixed by the constructor.
 */
namespace thrts
{
    public class BombButtonArguments
    {
        public IUnit FirstHiroin { get; private set; }

        public string HiroinParameterName { get; private set; }

        public bool CreatedOnceForGame { get; private set; }

        public BombButtonArguments(IUnit _1stHiroin, string hiroinParameterName, bool createdOnceForGame)
        {
            FirstHiroin = _1stHiroin;
            HiroinParameterName = hiroinParameterName;
            CreatedOnceForGame = createdOnceForGame;
        }
    }
}
