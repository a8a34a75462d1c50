/*
 * The Black faction: the shared set of LotusCraft.Common under the key "Black".
 */
using thrts;
using LotusCraft.Common;

namespace LotusCraft.Faction
{
    /// <summary>
    /// Every name the faction lists, such as LotusCraft.Black.Barracks, is built from "Black", so
    /// these classes must keep this namespace and their names and pass the same key, or the lists
    /// point at missing classes. Shot adds nothing to ShotBase.
    /// </summary>
    public class Black : FactionBase
    {
        public Black() : base("Black") { }
    }
}

namespace LotusCraft.Black
{
    public class Worker : WorkerBase
    {
        public Worker() : base(FactionNames.Of("Black")) { }
    }

    public class Fighter : FighterBase
    {
        public Fighter() : base(FactionNames.Of("Black")) { }
    }

    public class Headquarters : HeadquartersBase
    {
        public Headquarters() : base(FactionNames.Of("Black")) { }
    }

    public class Barracks : BarracksBase
    {
        public Barracks() : base(FactionNames.Of("Black")) { }
    }

    public class Shot : ShotBase
    {
    }
}
