/*
 * Base class for the test classes. It clears the shared database before each test and offers
 * helpers to store rows, read them back and build a standard company and sales orders. Add and All
 * each go through a throwaway PXGraph, so rows are persisted at once and every read sees what was
 * saved. Company seeds one warehouse, three item classes, a bike kit spec and component stock.
 * Order enters orders through SOOrderEntry, so the screen's events run on entry.
 */
using System.Collections.Generic;
using System.Linq;
using DordaLin;
using PX.Data;
using PX.Objects.IN;
using PX.Objects.SO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DordaLin.Tests
{
    /// <summary>Each test starts on an empty host stand-in and puts in its own company.</summary>
    public abstract class HostTest
    {
        /// <summary>
        /// PXDatabase.Reset works on static shared state, which is why parallel runs are switched
        /// off for the assembly: one test's reset would wipe another test's rows.
        /// </summary>
        protected HostTest() { PXDatabase.Reset(); }

        protected static T Add<T>(T row) where T : class
        {
            var graph = PXGraph.CreateInstance<PXGraph>();
            graph.Caches[typeof(T)].Insert(row);
            // Persist writes at once, so the row is visible to any graph created later.
            graph.Persist();
            return row;
        }

        protected static List<T> All<T>() where T : class, IBqlTable, new() => new PXSelect<T>(PXGraph.CreateInstance<PXGraph>()).Select().ToList();
        protected static List<string> Logs() => All<CWAKActLog>().Select(l => l.LogMessage).ToList();
        /// <summary>
        /// Matches on item and location only, not on site, and gives null when no status row
        /// exists. SingleOrDefault throws if two sites hold the same item at the same location id.
        /// </summary>
        protected static decimal? OnHand(int item, int location) => All<INLocationStatus>().SingleOrDefault(s => s.InventoryID == item && s.LocationID == location)?.QtyOnHand;

        /// <summary>Warehouse 1 (receipt location 10, ship location 11); kit 100 of 2 x item 101 and 1 x item 102.</summary>
        protected static INKitSpecHdr Company(decimal wheels = 10m, decimal frames = 5m, bool frameNegQty = false)
        {
            Add(new INSite { SiteID = 1, BranchID = 1, ReceiptLocationID = 10, ShipLocationID = 11 });
            Add(new INItemClass { ItemClassID = 1, NegQty = false });
            // Frames get their own item class so a test can allow negative stock for frames alone.
            Add(new INItemClass { ItemClassID = 2, NegQty = frameNegQty });
            Add(new INItemClass { ItemClassID = 3, NegQty = false });
            Add(new InventoryItem { InventoryID = 100, InventoryCD = "BIKE", Descr = "Bike", KitItem = true, ItemClassID = 3 });
            Add(new InventoryItem { InventoryID = 101, InventoryCD = "WHEEL", Descr = "Wheel", KitItem = false, ItemClassID = 1 });
            Add(new InventoryItem { InventoryID = 102, InventoryCD = "FRAME", Descr = "Frame", KitItem = false, ItemClassID = 2 });
            // Component stock sits at ship location 11. With the defaults, 10 wheels at 2 per kit
            // and 5 frames at 1 per kit allow 5 bikes.
            Add(new INLocationStatus { InventoryID = 101, SiteID = 1, LocationID = 11, QtyOnHand = wheels, QtyHardAvail = wheels });
            Add(new INLocationStatus { InventoryID = 102, SiteID = 1, LocationID = 11, QtyOnHand = frames, QtyHardAvail = frames });
            var spec = new INKitSpecHdr { KitInventoryID = 100, RevisionID = "A" };
            // The spec is marked active through its extension before Add, so the flag is saved
            // with it.
            spec.GetExtension<CWAKINKitSpecHdrExt>().UsrCWAKActive = true;
            Add(new INKitSpecStkDet { KitInventoryID = 100, RevisionID = "A", LineNbr = 1, CompInventoryID = 101, DfltCompQty = 2m, UOM = "EA" });
            Add(new INKitSpecStkDet { KitInventoryID = 100, RevisionID = "A", LineNbr = 2, CompInventoryID = 102, DfltCompQty = 1m, UOM = "EA" });
            return Add(spec);
        }

        /// <summary>An open order "SO" with one line per (item, open quantity), entered on the sales order screen.</summary>
        protected static SOOrderEntry Order(string orderNbr, params (int Item, decimal Qty)[] lines)
        {
            // The order type row is created only once, so a second Order call does not insert a
            // duplicate key.
            if (SOOrderType.PK.Find(PXGraph.CreateInstance<PXGraph>(), "SO") == null) Add(new SOOrderType { OrderType = "SO" });
            var graph = PXGraph.CreateInstance<SOOrderEntry>();
            graph.Document.Insert(new SOOrder { OrderType = "SO", OrderNbr = orderNbr, Status = SOOrderStatus.Open, DefaultSiteID = 1 });
            // Line numbers run 1, 2 and so on, in argument order.
            int lineNbr = 0;
            foreach (var (item, qty) in lines)
                graph.Transactions.Insert(new SOLine { OrderType = "SO", OrderNbr = orderNbr, LineNbr = ++lineNbr, InventoryID = item, SiteID = 1, UOM = "EA", OpenQty = qty });
            graph.Save.Press();
            return graph;
        }
    }
}
