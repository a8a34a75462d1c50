/*
 * Holds a name alongside a BGMList value and returns that name from ToString, so the object reads
 * as the name.
 */
namespace thrtsMapEditor.CM.Paramaters
{
    public class BGMParameter
    {
        public string Name;

        public thrts.BGMList BGM;

        public BGMParameter(string name, thrts.BGMList bgm)
        {
            this.Name = name;
            this.BGM = bgm;
        }

        public override string ToString()
        {
            return this.Name;
        }
    }

}
