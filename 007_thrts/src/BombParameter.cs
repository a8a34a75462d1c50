/*
 * Data for one bomb: name and text, four resource costs, a button, and the selection image and
 * text. It also holds two string dictionaries of cut-in data, one for the 800 variant and one for
 * the 1280 variant.
 */
using System.Collections.Generic;

namespace thrts
{
    /// <summary>ボム用のパラメータ</summary>
    public class BombParameter
    {
        public string Name = string.Empty;
        public string Description = string.Empty;

        /// <summary>使うために必要なリソースの数</summary>
        public int[] Costs = new int[4];

        public ButtonParameter<IBomb> ButtonParameter = null;
        public string ImageOnSelection = string.Empty;
        public string DescriptionOnSelection = string.Empty;
        public Dictionary<string, string> BombCutin800 = new Dictionary<string, string>();
        public Dictionary<string, string> BombCutin1280 = new Dictionary<string, string>();
    }
}
