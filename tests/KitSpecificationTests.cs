/*
 * Drives the kit specification screen's quick-assemble action and checks the assembly document,
 * its component lines, stock at each location and the activity log. QuickAssemble picks the one
 * spec Company stores. It sets site, unit and quantity through SetValueExt so the extension's
 * field events run, and then presses the action. The tests cover a released build, a rollback on
 * short stock, and negative stock together with a second warehouse.
 */
using System.Linq;
using PX.Data;
using PX.Objects.IN;
using Xunit;

namespace DordaLin.Tests
{
    public class KitSpecificationTests : HostTest
    {
        static INKitSpecMaint QuickAssemble(decimal qty, int site = 1)
        {
            var screen = PXGraph.CreateInstance<INKitSpecMaint>();
            INKitSpecHdr hdr = screen.Hdr.Current = screen.Hdr.Select();
            screen.Hdr.Cache.SetValueExt<CWAKINKitSpecHdrExt.usrCWAKSiteID>(hdr, site);
            screen.Hdr.Cache.SetValueExt<CWAKINKitSpecHdrExt.usrCWAKUOM>(hdr, "EA");
            screen.Hdr.Cache.SetValueExt<CWAKINKitSpecHdrExt.usrCWAKQuickQty>(hdr, qty);
            screen.Actions["CWAKAssembleKits"].Press();
            return screen;
        }

        [Fact]
        public void QuickAssembleBuildsReleasesMovesStockAndLogs()
        {
            Company();
            // Frames get a default ship location, 12, holding 4. Wheels have no item-site row, so
            // they come from the warehouse ship location, 11.
            Add(new INItemSite { InventoryID = 102, SiteID = 1, DfltShipLocationID = 12 });
            Add(new INLocationStatus { InventoryID = 102, SiteID = 1, LocationID = 12, QtyOnHand = 4m, QtyHardAvail = 4m });

            QuickAssemble(3m);

            var doc = Assert.Single(All<INKitRegister>());
            // The built kits land at the warehouse receipt location, 10.
            Assert.Equal(("P", 100, "A", 1, "EA", 3m, 10, true), (doc.DocType, doc.InventoryID.Value, doc.KitRevisionID, doc.SiteID.Value, doc.UOM, doc.Qty.Value, doc.LocationID.Value, doc.Released.Value));
            Assert.Equal(new[] { (101, 6m, 11, "Wheel"), (102, 3m, 12, "Frame") },
                All<INComponentTran>().Where(t => t.RefNbr == doc.RefNbr).Select(t => (t.InventoryID.Value, t.Qty.Value, t.LocationID.Value, t.TranDesc)));
            // Stock after 3 bikes: wheels 10 - 6 = 4 at location 11. Frames stay at 5 at location
            // 11 and drop to 4 - 3 = 1 at location 12. Bikes reach 3 at location 10.
            Assert.Equal((4m, 5m, 1m, 3m), (OnHand(101, 11), OnHand(102, 11), OnHand(102, 12), OnHand(100, 10)));
            Assert.Equal(3m, Assert.Single(All<INKitSpecHdr>()).GetExtension<CWAKINKitSpecHdrExt>().UsrCWAKQuickQty);
            var logs = Logs();
            Assert.Equal(4, logs.Count);
            Assert.StartsWith("Assembly - Header Created", logs[0]);
            // The two component lines are logged as line numbers 2 and 3.
            Assert.StartsWith("Assembly - Line Nbr 2 has been successfully added", logs[1]);
            Assert.StartsWith("Assembly - Line Nbr 3 has been successfully added", logs[2]);
            Assert.StartsWith("Assembly - Assembly has been Released - Assembly [P: " + doc.RefNbr + "]", logs[3]);
        }

        [Fact]
        public void ShortStockRollsBackAndQuantityChangeEmptiesMessage()
        {
            Company(frames: 2m);

            var screen = QuickAssemble(3m);

            // Two frames cannot cover 3 bikes. Nothing is saved, stock stays as it was, and a
            // single error line is logged.
            Assert.Empty(All<INKitRegister>());
            Assert.Empty(All<INComponentTran>());
            Assert.Equal((10m, 2m, null), (OnHand(101, 11), OnHand(102, 11), OnHand(100, 10)));
            Assert.StartsWith("Error creating assembly", Assert.Single(Logs()));

            var hdr = screen.Hdr.Current;
            hdr.GetExtension<CWAKINKitSpecHdrExt>().UsrCWAKMessage = "Last result";
            // Changing the quick quantity clears the message to an empty string.
            screen.Hdr.Cache.SetValueExt<CWAKINKitSpecHdrExt.usrCWAKQuickQty>(hdr, 1m);
            Assert.Equal("", hdr.GetExtension<CWAKINKitSpecHdrExt>().UsrCWAKMessage);
        }

        [Fact]
        public void MissingStockRecordCountsAsNoStockAndSiteOfOtherBranchLeavesHeaderLocationBlank()
        {
            Company(frameNegQty: true);
            Add(new INItemSite { InventoryID = 102, SiteID = 1, DfltShipLocationID = 12 });

            // Location 12 has no status row, which counts as zero stock. Frames allow negative
            // quantity, so the build still releases, takes frames to -3 and logs a warning.
            QuickAssemble(3m);

            Assert.True(Assert.Single(All<INKitRegister>()).Released);
            Assert.Equal((4m, -3m, 3m), (OnHand(101, 11), OnHand(102, 12), OnHand(100, 10)));
            Assert.Contains(Logs(), l => l.StartsWith("Not enough qty on hand for [Frame]"));

            Add(new INSite { SiteID = 2, BranchID = 2, ShipLocationID = 21 });
            Add(new INItemSite { InventoryID = 101, SiteID = 2, DfltShipLocationID = 21 });
            Add(new INItemSite { InventoryID = 102, SiteID = 2, DfltShipLocationID = 21 });
            Add(new INLocationStatus { InventoryID = 101, SiteID = 2, LocationID = 21, QtyOnHand = 2m, QtyHardAvail = 2m });

            // Site 2 is in branch 2 and has no receipt location. The header location is logged as
            // blank, and the one kit is still built from the 2 wheels at location 21.
            QuickAssemble(1m, 2);

            Assert.Equal(2, All<INKitRegister>().Count(d => d.Released == true));
            Assert.Contains(Logs(), l => l.StartsWith("Assembly - Header Location ID is blank"));
        }
    }
}
