/*
 * The Red faction: the shared set of LotusCraft.Common under the key "Red".
 */
using thrts;
using LotusCraft.Common;

namespace LotusCraft.Faction
{
    /// <summary>
    /// The key "Red" turns into the title 赤 and into LotusCraft.Red.&lt;kind&gt;, the names by
    /// which the faction and its fighter and worker find these classes. Every constructor must pass
    /// "Red", and Shot adds nothing to ShotBase.
    /// </summary>
    public class Red : FactionBase
    {
        public Red() : base("Red") { }
    }
}

namespace LotusCraft.Red
{
    public class Worker : WorkerBase
    {
        public Worker() : base(FactionNames.Of("Red")) { }
    }

    public class Fighter : FighterBase
    {
        public Fighter() : base(FactionNames.Of("Red")) { }
    }

    public class Headquarters : HeadquartersBase
    {
        public Headquarters() : base(FactionNames.Of("Red")) { }
    }

    public class Barracks : BarracksBase
    {
        public Barracks() : base(FactionNames.Of("Red")) { }
    }

    public class Shot : ShotBase
    {
    }
}
