/*
 * The effects and sounds the factions name, and the one resource the map holds.
 */
using thrts;

namespace LotusCraft.Effect
{
    /// <summary>
    /// Shown where a shot or a strike lands.
    /// </summary>
    public class Hit : TextureEffectParameter
    {
        public Hit()
        {
            Time = 15;
            Animation = new TextureAnimation { Path = "LotusCraft/Image/Effect/hit", Width = 64, Height = 64, Count = new Point2D(1, 1), FrameCount = 1, FrameTime = 15 };
        }
    }

    /// <summary>
    /// Shown on a unit that regenerates.
    /// </summary>
    public class Heal : TextureEffectParameter
    {
        public Heal()
        {
            Time = 20;
            Animation = new TextureAnimation { Path = "LotusCraft/Image/Effect/heal", Width = 64, Height = 64, Count = new Point2D(1, 1), FrameCount = 1, FrameTime = 20 };
        }
    }
}

namespace LotusCraft.Sound
{
    /// <summary>
    /// Played where a strike lands.
    /// </summary>
    public class Hit : SoundEffectParameter
    {
        public Hit() : base("LotusCraft/Sound/hit.wav", 4) { }
    }

    /// <summary>
    /// Played when a fighter is ready.
    /// </summary>
    public class Trained : SoundEffectParameter
    {
        public Trained() : base("LotusCraft/Sound/trained.wav", 2) { }
    }
}

namespace LotusCraft.Resource
{
    /// <summary>
    /// The one resource: crystal, resource index 0, mined by workers five at a time.
    /// </summary>
    public class Crystal : ResourceParameter
    {
        public Crystal()
        {
            Name = "クリスタル";
            HP = 1500;
            ResourceType = LotusCraft.Common.SharedNames.CrystalIndex;
            Size = 2;
            CollectPerOccurrence = 5;
            ClickedWidth = 64;
            ClickedHeight = 64;
            ThumbnailPath = "LotusCraft/Image/Thumbnail/crystal";
            ObjectPath = "LotusCraft/3D/Resource/crystal.x";
            Description = resource => new ColorTextLine[] { "クリスタル", "働き手が採掘します。" };
        }
    }
}
