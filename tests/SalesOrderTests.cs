/*
 * Covers the kitting extension on the sales order screen and the helper it calls. Open reloads a
 * saved order in a fresh SOOrderEntry, so checks read persisted values. The tests trace the
 * availability text, how many kits the components can build, and the kit flag on lines. They also
 * cover the licence dialogs on creating kits and shipments, and the per-line kit log and kit
 * redirect. Direct AssembleKits calls link the kit document to the sales line and use the order
 * type's reason code for negative components.
 */
using System;
using System.Linq;
using PX.Data;
using PX.Objects.IN;
using PX.Objects.SO;
using Xunit;

namespace DordaLin.Tests
{
    public class SalesOrderTests : HostTest
    {
        const string LicenceQuestion = "No License Key found.  Kits will not be automatically disassembled.  Do you want to proceed?";

        static SOOrderEntry Open(string orderNbr)
        {
            var graph = PXGraph.CreateInstance<SOOrderEntry>();
            graph.Document.Current = graph.Document.Select("SO").First(o => o.OrderNbr == orderNbr);
            return graph;
        }

        [Fact]
        public void AvailabilityAddsAssemblyQuantityOnKitLinesOnly()
        {
            Company(wheels: 10m, frames: 4m);
            var graph = Order("000001", (100, 1m), (101, 1m));
            var lines = graph.Transactions.Select().ToList();

            // Wheels 10 / 2 = 5 and frames 4 / 1 = 4 allow 4 bikes, so the kit line adds the
            // assembly figure of 4. The wheel line is not a kit and gets no such part.
            Assert.Equal("On Hand 0.0000 EA, Available 0.0000 EA, Available for assembly 4.0000 EA", graph.Transactions.Cache.GetStateExt(lines[0], "Availability").Value);
            Assert.Equal("On Hand 10.0000 EA, Available 10.0000 EA", graph.Transactions.Cache.GetStateExt(lines[1], "Availability").Value);
        }

        [Fact]
        public void AvailableForAssemblyTakesScarcestWholeKitsAndZeroWithoutStock()
        {
            Company(wheels: 7m, frames: 5m);
            Add(new INUnit { InventoryID = 100, FromUnit = "PAIR", UnitRate = 2m });
            var graph = PXGraph.CreateInstance<SOOrderEntry>();
            decimal? Available(string uom = "EA", int item = 100) => CWAKKitAssemblyHelper.GetAvailableForAssemblyKitQuantity(graph, graph.Transactions.Cache, new SOLine { InventoryID = item, SiteID = 1, UOM = uom });

            // 7 wheels make 3 whole kits (3.5 rounded down) and 5 frames make 5, so the answer is
            // 3.
            Assert.Equal(3m, Available());
            // With rate 2, the 3 whole kits in EA come out as 1.5 PAIR, so whole kits are counted
            // before the unit conversion.
            Assert.Equal(1.5m, Available("PAIR"));
            Add(new INItemSite { InventoryID = 102, SiteID = 1, DfltShipLocationID = 12 });
            // Once frames default to location 12, which has no stock row, they count as zero and
            // no kit can be built.
            Assert.Equal(0m, Available());
            Add(new INLocationStatus { InventoryID = 102, SiteID = 1, LocationID = 12, QtyOnHand = 0.5m });
            // Half a frame still makes no whole kit, and a spec without component lines also gives
            // 0.
            Assert.Equal(0m, Available());
            Add(new INKitSpecHdr { KitInventoryID = 103, RevisionID = "A" });
            Assert.Equal(0m, Available(item: 103));
        }

        [Fact]
        public void KitFlagFollowsItemAndIsReadBack()
        {
            Company();
            var graph = Order("000001", (100, 1m), (100, 1m));
            var lines = graph.Transactions.Select().ToList();
            // The kit flag follows the item: it is set for kit 100 on insert, cleared when the
            // line changes to item 101, and both values survive saving.
            Assert.True(lines[0].GetExtension<CWAKSOLineExt>().UsrCWAKKitItem);

            lines[1].InventoryID = 101;
            graph.Transactions.Update(lines[1]);
            Assert.False(lines[1].GetExtension<CWAKSOLineExt>().UsrCWAKKitItem);
            graph.Save.Press();

            Assert.Equal(new bool?[] { true, false }, Open("000001").Transactions.Select().Select(l => l.GetExtension<CWAKSOLineExt>().UsrCWAKKitItem));
        }

        [Fact]
        public void CreateKitsStopsAtLicenceQuestion()
        {
            Company();
            var graph = Open(Order("000001", (100, 5m)).Document.Current.OrderNbr);

            var question = Assert.Throws<PXDialogRequiredException>(() => graph.Actions["CWAKCreateKits"].Press());
            Assert.Equal("No License Key found.  Kits can not be created.", question.Message);
            // After OK, pressing the action again ends without any kit document.
            graph.Document.View.Answer = WebDialogResult.OK;
            graph.Actions["CWAKCreateKits"].Press();
            Assert.Empty(All<INKitRegister>());
        }

        [Fact]
        public void KitLogsListCurrentLineNewestFirst()
        {
            Company();
            var graph = Open(Order("000001", (100, 1m), (100, 1m)).Document.Current.OrderNbr);
            // Rows for another line and another order are written so that the view's filter on the
            // current order and line can be checked.
            CWAKActLogEntry.LogDirect("first", "I", "000001", "SO", 1);
            CWAKActLogEntry.LogDirect("other line", "I", "000001", "SO", 2);
            CWAKActLogEntry.LogDirect("other order", "I", "000002", "SO", 1);
            CWAKActLogEntry.LogDirect("second", "I", "000001", "SO", 1);
            graph.Transactions.Current = graph.Transactions.Select().First();

            Assert.Throws<PXDialogRequiredException>(() => graph.Actions["CWAKViewKitLog"].Press());
            graph.GetExtension<CWAKSOOrderEntryExt>().CWAKKitLog.View.Answer = WebDialogResult.OK;
            graph.Actions["CWAKViewKitLog"].Press();

            Assert.Equal(new[] { "second", "first" }, graph.GetExtension<CWAKSOOrderEntryExt>().CWAKActLog.Select().Select(l => l.LogMessage));
        }

        [Fact]
        public void GeneratedKitsRedirectsForCurrentLineOnly()
        {
            Company();
            var graph = Open(Order("000001", (100, 1m)).Document.Current.OrderNbr);
            // With no current line, the action does nothing.
            graph.Actions["CWAKViewKits"].Press();

            graph.Transactions.Current = graph.Transactions.Select().First();
            var redirect = Assert.Throws<PXRedirectRequiredException>(() => graph.Actions["CWAKViewKits"].Press());
            Assert.Equal("~/Main?ScreenId=CWAKSO01&ParamOrderType=SO&ParamOrderNbr=000001", redirect.Url);
        }

        [Fact]
        public void CreateShipmentAsksLicenceThenWarnsShortKitGroupsAndShips()
        {
            Company();
            Add(new InventoryItem { InventoryID = 103, InventoryCD = "TRIKE", KitItem = true, ItemClassID = 3 });
            var trike = new INKitSpecHdr { KitInventoryID = 103, RevisionID = "A" };
            trike.GetExtension<CWAKINKitSpecHdrExt>().UsrCWAKActive = true;
            Add(trike);
            // Trikes are stocked, 10 at location 10, while bikes are not, so the order mixes a
            // stocked kit with one that would have to be built.
            Add(new INLocationStatus { InventoryID = 103, SiteID = 1, LocationID = 10, QtyOnHand = 10m, QtyHardAvail = 10m });
            var graph = Open(Order("000001", (100, 6m), (103, 2m)).Document.Current.OrderNbr);
            var ship = graph.Actions["createShipmentIssue"];

            Assert.Equal(LicenceQuestion, Assert.Throws<PXDialogRequiredException>(() => ship.Press()).Message);
            // No cancels the whole action, leaving no shipment and no log.
            graph.Document.View.Answer = WebDialogResult.No;
            ship.Press();
            Assert.Empty(All<SOShipment>());
            Assert.Empty(Logs());

            graph.Document.View.Answer = WebDialogResult.Yes;
            // Yes moves on to the shipment parameter dialog. Cancel there also leaves nothing, and
            // OK ships the order with a single no-licence warning.
            Assert.Throws<PXDialogRequiredException>(() => ship.Press());
            graph.soparamfilter.Current.SiteID = 1;
            graph.soparamfilter.View.Answer = WebDialogResult.Cancel;
            ship.Press();
            Assert.Empty(Logs());
            Assert.Empty(All<SOShipment>());
            graph.soparamfilter.View.Answer = WebDialogResult.OK;
            ship.Press();

            Assert.Equal("No valid Advanced Kitting license found.  No kits assembled.  Please contact your administrator.", Assert.Single(Logs()));
            Assert.Equal("000001", Assert.Single(All<CWAKActLog>()).SOOrderNbr);
            var shipment = Assert.Single(All<SOShipment>());
            Assert.Equal(("000001", shipment.ShipmentNbr), (Assert.Single(All<SOOrderShipment>()).OrderNbr, Assert.Single(All<SOOrderShipment>()).ShipmentNbr));
        }

        [Fact]
        public void AssembleKitsBehindLicenceLinksKitToSalesLine()
        {
            var spec = Company();
            var line = Order("000001", (100, 2m)).Transactions.Select().First();

            // Called directly, the helper builds and releases the kits even though CheckLicense
            // always returns false here, and it returns a Guid.
            object uid = CWAKKitAssemblyHelper.AssembleKits(spec, 2m, 1, "EA", line, true);

            Assert.IsType<Guid>(uid);
            var doc = Assert.Single(All<INKitRegister>());
            Assert.True(doc.Released);
            var ext = doc.GetExtension<CWAKINKitRegisterExt>();
            Assert.Equal(("SO", "000001", 1, true), (ext.UsrCWAKSOOrderType, ext.UsrCWAKSOOrderNbr, ext.UsrCWAKSOLineNbr.Value, ext.UsrCWAKAutoMode.Value));
            var logs = Logs();
            Assert.StartsWith("Auto Assembly Started - SO [SO: 000001]", logs.First());
            Assert.StartsWith("Kit assembled BIKE qty of 2 - SO [SO: 000001]", logs.Last());
        }

        [Fact]
        public void AssembleUsesOrderTypeReasonCodeForNegativeComponents()
        {
            var spec = Company(frames: 1m, frameNegQty: true);
            var orderType = new SOOrderType { OrderType = "SO" };
            orderType.GetExtension<CWAKSOOrderTypeExt>().UsrCWAKUseNegQtyInKits = true;
            orderType.GetExtension<CWAKSOOrderTypeExt>().UsrCWAKNegReasonCode = "NEG";
            Add(orderType);
            var line = Order("000001", (100, 3m)).Transactions.Select().First();

            CWAKKitAssemblyHelper.AssembleKits(spec, 3m, 1, "EA", line, true);

            var trans = All<INComponentTran>();
            // The order type allows negative quantities, so the frame line, short by 2, carries
            // the type's reason code NEG and frame stock goes to 1 - 3 = -2. The fully covered
            // wheel line has no reason code.
            Assert.Equal((null, "NEG"), (trans.Single(t => t.InventoryID == 101).ReasonCode, trans.Single(t => t.InventoryID == 102).ReasonCode));
            Assert.Equal(-2m, OnHand(102, 11));
            Assert.True(Assert.Single(All<INKitRegister>()).Released);

            // The second scenario starts over on an empty database. The earlier spec object is
            // reused, since Company stores the same spec again.
            PXDatabase.Reset();
            Company(frames: 1m, frameNegQty: true);
            var flagOnly = new SOOrderType { OrderType = "SO" };
            flagOnly.GetExtension<CWAKSOOrderTypeExt>().UsrCWAKUseNegQtyInKits = true;
            Add(flagOnly);
            CWAKKitAssemblyHelper.AssembleKits(spec, 3m, 1, "EA", Order("000001", (100, 3m)).Transactions.Select().First(), true);
            // With the flag set but no reason code, the missing code is logged for the frame.
            Assert.Contains(Logs(), l => l.StartsWith("Negative Qty Reason Code is blank for [Frame]"));
        }
    }
}
