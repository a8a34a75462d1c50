/*
 * The White faction: the shared set of LotusCraft.Common under the key "White".
 */
using thrts;
using LotusCraft.Common;

namespace LotusCraft.Faction
{
    /// <summary>
    /// With the key "White", FactionNames gives the title 白 and names such as
    /// LotusCraft.White.Shot, which the fighter's bullet list uses. Each class here must keep that
    /// exact name and pass "White", so the faction's lists resolve to them.
    /// </summary>
    public class White : FactionBase
    {
        public White() : base("White") { }
    }
}

namespace LotusCraft.White
{
    public class Worker : WorkerBase
    {
        public Worker() : base(FactionNames.Of("White")) { }
    }

    public class Fighter : FighterBase
    {
        public Fighter() : base(FactionNames.Of("White")) { }
    }

    public class Headquarters : HeadquartersBase
    {
        public Headquarters() : base(FactionNames.Of("White")) { }
    }

    public class Barracks : BarracksBase
    {
        public Barracks() : base(FactionNames.Of("White")) { }
    }

    public class Shot : ShotBase
    {
    }
}
