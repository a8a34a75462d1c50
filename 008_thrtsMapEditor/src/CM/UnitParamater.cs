/*
 * Wraps a unit parameter given at construction and returns its Name from ToString, so it reads as
 * that name.
 */
namespace thrtsMapEditor.CM
{
    public class UnitParamater
    {
        public thrts.UnitParamater Paramater { get;private set; }
        public UnitParamater(thrts.UnitParamater param)
        {
            this.Paramater = param;
        }
        public override string ToString()
        {
            return this.Paramater.Name;
        }
    }
}
