/*
 * The Blue faction: the shared set of LotusCraft.Common under the key "Blue".
 */
using thrts;
using LotusCraft.Common;

namespace LotusCraft.Faction
{
    /// <summary>
    /// FactionNames.Of("Blue") gives the title 青 and the full names LotusCraft.Blue.Worker,
    /// Fighter, Headquarters, Barracks and Shot. The faction's lists, the worker's build button and
    /// the fighter's bullet use those strings, so each class below must match them.
    /// </summary>
    public class Blue : FactionBase
    {
        public Blue() : base("Blue") { }
    }
}

namespace LotusCraft.Blue
{
    public class Worker : WorkerBase
    {
        public Worker() : base(FactionNames.Of("Blue")) { }
    }

    public class Fighter : FighterBase
    {
        public Fighter() : base(FactionNames.Of("Blue")) { }
    }

    public class Headquarters : HeadquartersBase
    {
        public Headquarters() : base(FactionNames.Of("Blue")) { }
    }

    public class Barracks : BarracksBase
    {
        public Barracks() : base(FactionNames.Of("Blue")) { }
    }

    public class Shot : ShotBase
    {
    }
}
