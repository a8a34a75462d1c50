/*
 * Describes the materials and map-tip shape lists used when producing a map's COLLADA file. Create
 * picks a per-map configuration subclass for a MapKind, and those subclasses fill in the lists.
 */
using System.Collections.Generic;

namespace thrts.GameCommon
{
    /// <summary>
    /// マップファイルになる COLLADA ファイルを作る際に使用する材質を記したファイルです。
    /// </summary>
    public class MapFileConfiguration
    {
        /// <summary>
        /// 材質です。
        /// </summary>
        public class Material
        {
            /// <summary>
            /// Three texture names for one material, all defaulting to empty strings.
            /// </summary>
            public string Color = string.Empty;
            public string Normal = string.Empty;
            public string Specular = string.Empty;

            public Material(string color = "", string normal = "", string specular = "")
            {
                this.Color = color;
                this.Normal = normal;
                this.Specular = specular;
            }
        }

        public Material ShallowFog;
        /// <summary>
        /// Top and side material lists for map tips; they start empty so subclasses can add
        /// entries.
        /// </summary>
        public List<Material> MapTipTop = new List<Material>();
        public List<Material> MapTipSide = new List<Material>();
        /// <summary>
        /// The shape lists hold plain strings rather than Material entries.
        /// </summary>
        public List<string> MapTipShape0 = new List<string>();
        public List<string> MapTipShape1 = new List<string>();

        /// <summary>
        /// Each call builds a new instance; MahouNoMori shares the Taiyou type. Any kind not listed
        /// returns null, so callers must handle a missing configuration.
        /// </summary>
        public static MapFileConfiguration Create(MapKind c)
        {
            switch (c)
            {
                case MapKind.Hakurei: return new MapFileConfigurationHakurei();
                case MapKind.Hitozato: return new MapFileConfigurationHitozato();
                case MapKind.Tenkai: return new MapFileConfigurationTenkai();
                case MapKind.Taiyou: return new MapFileConfigurationTaiyou();
                case MapKind.MahouNoMori: return new MapFileConfigurationTaiyou();
                case MapKind.Kyuuto_Senkai: return new MapFileConfigurationKyuutoSenkai();
                case MapKind.Chikurin: return new MapFileConfigurationChikurin();
                case MapKind.YoukaiNoYama: return new MapFileConfigurationYoukaiNoYama();
                case MapKind.Koumakan: return new MapFileConfigurationKoumakan();
                default: return null;
            }
        }
    }
}
