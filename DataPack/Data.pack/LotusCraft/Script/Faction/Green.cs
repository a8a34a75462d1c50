/*
 * The Green faction: the shared set of LotusCraft.Common under the key "Green".
 */
using thrts;
using LotusCraft.Common;

namespace LotusCraft.Faction
{
    /// <summary>
    /// The key "Green" yields the title 緑 and the full class names the faction's unit and building
    /// lists use. Renaming a class here, or passing a different key to any constructor, breaks that
    /// link. Shot just inherits ShotBase's close, instant attack.
    /// </summary>
    public class Green : FactionBase
    {
        public Green() : base("Green") { }
    }
}

namespace LotusCraft.Green
{
    public class Worker : WorkerBase
    {
        public Worker() : base(FactionNames.Of("Green")) { }
    }

    public class Fighter : FighterBase
    {
        public Fighter() : base(FactionNames.Of("Green")) { }
    }

    public class Headquarters : HeadquartersBase
    {
        public Headquarters() : base(FactionNames.Of("Green")) { }
    }

    public class Barracks : BarracksBase
    {
        public Barracks() : base(FactionNames.Of("Green")) { }
    }

    public class Shot : ShotBase
    {
    }
}
