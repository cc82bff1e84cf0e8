// The host's part, and no more: a small company put into the host stand-in through graph caches, then
// "AKA Quick Assemble" pressed on the kit specification screen.
using System;
using DordaLin;
using PX.Data;
using PX.Objects.IN;

// Rows go in through this graph's caches and reach the in-memory database only when Persist runs
// below; the screen and viewer graphs created later read them from there.
var company = PXGraph.CreateInstance<PXGraph>();
// The cache is picked by the row's runtime type, so each call lands in the cache of that row type,
// and the inserted row becomes that cache's Current.
void Add(object row) => company.Caches[row.GetType()].Insert(row);
Add(new INSite { SiteID = 1, BranchID = company.Accessinfo.BranchID, ReceiptLocationID = 10, ShipLocationID = 11 });
Add(new INItemClass { ItemClassID = 1, NegQty = false });
Add(new INItemClass { ItemClassID = 2, NegQty = false });
Add(new InventoryItem { InventoryID = 100, InventoryCD = "BIKE", Descr = "Bike", KitItem = true, ItemClassID = 2 });
Add(new InventoryItem { InventoryID = 101, InventoryCD = "WHEEL", Descr = "Wheel", KitItem = false, ItemClassID = 1 });
Add(new InventoryItem { InventoryID = 102, InventoryCD = "FRAME", Descr = "Frame", KitItem = false, ItemClassID = 1 });
// Both components are stocked at location 11, which the warehouse row names as its ship location:
// 10 wheels and 5 frames on hand.
Add(new INLocationStatus { InventoryID = 101, SiteID = 1, LocationID = 11, QtyOnHand = 10m, QtyHardAvail = 10m });
Add(new INLocationStatus { InventoryID = 102, SiteID = 1, LocationID = 11, QtyOnHand = 5m, QtyHardAvail = 5m });
var spec = new INKitSpecHdr { KitInventoryID = 100, RevisionID = "A" };
// The extension field is set before the insert, and Insert defaults only fields that are still
// null, so the value true is kept.
spec.GetExtension<CWAKINKitSpecHdrExt>().UsrCWAKActive = true;
Add(spec);
// The specification lists 2 wheels and 1 frame per kit. A quick quantity of 3, set below,
// therefore calls for 6 wheels and 3 frames, which is within the 10 and 5 on hand.
Add(new INKitSpecStkDet { KitInventoryID = 100, RevisionID = "A", LineNbr = 1, CompInventoryID = 101, DfltCompQty = 2m, UOM = "EA" });
Add(new INKitSpecStkDet { KitInventoryID = 100, RevisionID = "A", LineNbr = 2, CompInventoryID = 102, DfltCompQty = 1m, UOM = "EA" });
company.Persist();

void PrintStock(string when)
{
    Console.WriteLine($"Stock {when}:");
    // A new graph is made on each call, so its cache holds nothing yet and the rows come straight
    // from the stored tables.
    foreach (INLocationStatus s in new PXSelect<INLocationStatus>(PXGraph.CreateInstance<PXGraph>()).Select())
        Console.WriteLine($"  item {s.InventoryID} at location {s.LocationID}: on hand {s.QtyOnHand}, available {s.QtyHardAvail}");
}

var screen = PXGraph.CreateInstance<INKitSpecMaint>();
// Select returns a result set whose implicit conversion yields its first row. That row is made the
// view's Current and is also kept in hdr for the SetValueExt calls.
INKitSpecHdr hdr = screen.Hdr.Current = screen.Hdr.Select();
screen.Hdr.Cache.SetValueExt<CWAKINKitSpecHdrExt.usrCWAKSiteID>(hdr, 1);
screen.Hdr.Cache.SetValueExt<CWAKINKitSpecHdrExt.usrCWAKUOM>(hdr, "EA");
screen.Hdr.Cache.SetValueExt<CWAKINKitSpecHdrExt.usrCWAKQuickQty>(hdr, 3m);
PrintStock("before");
screen.Actions["CWAKAssembleKits"].Press();

var viewer = PXGraph.CreateInstance<PXGraph>();
foreach (INKitRegister doc in new PXSelect<INKitRegister>(viewer).Select())
{
    Console.WriteLine($"Kit document {doc.DocType} {doc.RefNbr}: item {doc.InventoryID} rev {doc.KitRevisionID}, {doc.Qty} {doc.UOM}, warehouse {doc.SiteID}, location {doc.LocationID}, released {doc.Released}");
    foreach (INComponentTran tran in new PXSelect<INComponentTran>(viewer).Select())
        Console.WriteLine($"  line {tran.LineNbr}: {tran.TranDesc} x {tran.Qty} {tran.UOM} from location {tran.LocationID}");
}
PrintStock("after");
Console.WriteLine("Quick quantity saved on the specification: " + ((INKitSpecHdr)new PXSelect<INKitSpecHdr>(viewer).Select()).GetExtension<CWAKINKitSpecHdrExt>().UsrCWAKQuickQty);
Console.WriteLine("Log:");
foreach (CWAKActLog log in new PXSelect<CWAKActLog>(viewer).Select())
    Console.WriteLine($"  {log.RecordID} [{log.Category}] {log.LogMessage}");
