/*
 * Wraps an unselectable obstacle parameter set at construction, and ToString returns its Name so
 * the wrapper reads as that name.
 */
namespace thrtsMapEditor.CM
{
    class UnselectableObstacleParamater
    {
        public thrts.UnselectableObstacleParamater Paramater { get; private set; }
        public UnselectableObstacleParamater(thrts.UnselectableObstacleParamater param)
        {
            Paramater = param;
        }
        public override string ToString()
        {
            return Paramater.Name;
        }
    }
}
