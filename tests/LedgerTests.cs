/*
 * Checks ValuableLedger's counts by driving it directly with plain ids. It moves valuables into
 * and out of carts and the haul box, sells and destroys them, and checks what repeated, late and
 * unregistered calls do.
 */
using Xunit;

namespace EvreVan.REPO.ValuableTracker.Tests;

public sealed class LedgerTests
{
    [Fact]
    public void Snapshot_CountsValuablesMovedThroughCartBoxSaleAndLoss()
    {
        ValuableLedger ledger = new();
        for (int id = 1; id <= 6; id++)
        {
            ledger.Register(id);
        }

        ledger.SetInCart(1, true);
        ledger.SetInCart(2, true);
        ledger.SetInCart(2, false);
        ledger.SetInBox(3, true);
        ledger.SetInBox(4, true);
        ledger.MarkSold(4);
        ledger.MarkDestroyed(5);

        TrackerSnapshot snapshot = ledger.CreateSnapshot();
        // Id 1 is in a cart, id 3 is in the box and id 4 is sold. Id 2 left its cart, so it is
        // available again, and id 6 was never touched.
        Assert.Equal((6, 1, 1, 1, 1), (snapshot.Total, snapshot.Sold, snapshot.InCart, snapshot.InBox, snapshot.Destroyed));
        // Collected is 3: sold id 4, carted id 1 and boxed id 3. AccountedFor adds destroyed id 5
        // to make 4.
        Assert.Equal((3, 4), (snapshot.Collected, snapshot.AccountedFor));
        Assert.True(ledger.IsActive(2));
        Assert.False(ledger.IsActive(4));
    }

    [Fact]
    public void SoldAndDestroyedAreFinal_SoldWins_UnknownIdsAreIgnored()
    {
        ValuableLedger ledger = new();
        for (int id = 1; id <= 4; id++)
        {
            ledger.Register(id);
        }

        ledger.MarkSold(1);
        ledger.MarkDestroyed(2);
        ledger.MarkDestroyed(3);
        ledger.SetInBox(4, true);
        foreach (int id in new[] { 1, 3 })
        {
            ledger.SetInCart(id, true);
            ledger.SetInBox(id, true);
        }

        ledger.MarkDestroyed(1);
        ledger.MarkSold(2);
        // Leaving a cart that it is not in, or registering again, keeps a valuable in the box.
        ledger.SetInCart(4, false);
        ledger.Register(4);
        ledger.SetInCart(9, true);
        ledger.MarkSold(9);

        TrackerSnapshot snapshot = ledger.CreateSnapshot();
        // Sold is 2 because destroying sold id 1 changes nothing, while selling destroyed id 2
        // turns it sold. Id 3 stays destroyed despite the cart and box calls, so InCart is 0. Id 4
        // is the only one in the box. Id 9 was never registered, so it adds nothing to Total.
        Assert.Equal((4, 2, 0, 1, 1), (snapshot.Total, snapshot.Sold, snapshot.InCart, snapshot.InBox, snapshot.Destroyed));
        Assert.False(ledger.Contains(9));
    }
}
