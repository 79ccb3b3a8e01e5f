/*
 * Lists the states a tracked valuable can end up in.
 */
namespace EvreVan.REPO.ValuableTracker;

internal enum ValuableStatus
{
    Available,
    InCart,
    InBox,
    Sold,
    Destroyed,
}
