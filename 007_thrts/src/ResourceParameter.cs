/*
 * Definition data for a resource object: durability, click size, thumbnail, type number, name, a
 * description function, size, a collect amount, model path and emission colors. OnCreated is an
 * empty virtual hook that receives the resource.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace thrts
{
    /// <summary>リソース用のパラメータ</summary>
    public class ResourceParameter
    {
        ///<summary>建物の耐久値</summary>
        public int HP = 0;

        ///<summary>建物の横幅の大きさ</summary>
        public int ClickedWidth = 0;
        ///<summary>建物の縦の大きさ</summary>
        public int ClickedHeight = 0;

        public string ThumbnailPath = "";

        public int ResourceType;

        public string Name = string.Empty;
        /// <summary>
        /// The default returns an empty sequence, so callers get no lines rather than null.
        /// </summary>
        public Func<IResource, IEnumerable<ColorTextLine>> Description = resource => Enumerable.Empty<ColorTextLine>();

        public int Size = 1;
        /// <summary>
        /// Defaults to 5.
        /// </summary>
        public int CollectPerOccurrence = 5;

        /// <summary>モデルパス</summary>
        public string ObjectPath = string.Empty;
        public Tuple<int, Color>[] ObjectEmissionColors = new Tuple<int, Color>[] { };

        /// <summary>リソースが生成されたときに呼び出される</summary>
        public virtual void OnCreated(IResource resource)
        { }
    }
}
