/*
 * Enumerates building placement failure reasons; None is the zero default.
 */
namespace thrts.Game
{
    enum BuildingFailedCode
    {
        None,
        OutOfArea,
        OutOfFieldOfVision,
        NotFlat,
        HasObstacle,
        NotOnResource,
    }
}
