/*
 * Wraps a building parameter, fixed at construction, and returns its Name from ToString so the
 * wrapper reads as that name.
 */
namespace thrtsMapEditor.CM
{
    class BuildingParamater
    {
        public thrts.BuildingParamater Paramater { get;private set; }
        public BuildingParamater(thrts.BuildingParamater param)
        {
            Paramater = param;
        }
        public override string ToString()
        {
            return Paramater.Name;
        }
    }
}
