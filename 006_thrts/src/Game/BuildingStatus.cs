/*
 * Building stages from planned through construction to built; None is zero.
 */
namespace thrts.Game
{
    enum BuildingStatus
    {
        None,
        ConstructionPlanned,
        UnderConstruction,
        Build,
    }
}
