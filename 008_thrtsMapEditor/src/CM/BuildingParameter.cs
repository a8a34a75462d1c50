/*
 * Wraps a thrts.BuildingParameter; ToString returns its Name so list controls show building names.
 */
namespace thrtsMapEditor.CM
{
    class BuildingParameter
    {
        public thrts.BuildingParameter Parameter { get; private set; }

        public BuildingParameter(thrts.BuildingParameter param)
        {
            Parameter = param;
        }

        public override string ToString()
        {
            return Parameter.Name;
        }
    }
}
