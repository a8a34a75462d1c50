/*
 * Pairs a display name with a BGMList value; ToString returns the name, so list controls show it.
 */
using thrts;

namespace thrtsMapEditor.CM.Parameters
{
    public class BGMParameter
    {
        public string Name;
        public BGMList BGM;
        public BGMParameter(string name, BGMList bgm)
        {
            Name = name;
            BGM = bgm;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
