/*
 * Wraps a resource parameter set at construction, and ToString gives its Name so the wrapper reads
 * as that name.
 */
namespace thrtsMapEditor.CM
{
    class ResourceParamater
    {
        public thrts.ResourceParamater Paramater { get; private set; }
        public ResourceParamater(thrts.ResourceParamater param)
        {
            Paramater = param;
        }
        public override string ToString()
        {
            return Paramater.Name;
        }
    }
}
