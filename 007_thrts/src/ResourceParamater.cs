/*
 * Static data for a harvestable resource node: name, footprint size, HP, model and thumbnail
 * paths, emission colors, click area and an integer resource type. Description returns no lines by
 * default, and OnCreated is an empty hook.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace thrts
{
    public class ResourceParamater
    {
        public string Name = string.Empty;
        public int Size = 1;
        public int HP;
        public Func<IResource, IEnumerable<ColorTextLine>> Description = _ => Enumerable.Empty<ColorTextLine>();
        public string ObjectPath = string.Empty;
        public Tuple<int, Color>[] ObjectEmissionColors = new Tuple<int, Color>[0];
        public string ThumbnailPath = "";
        public int ClickedWidth;
        public int ClickedHeight;
        public int ResourceType;

        /// <summary>
        /// 1回あたりの採集量を示します。
        /// </summary>
        public int CollectPerOccurrence = 5;

        public virtual void OnCreated(IResource resource) { }
    }
}
