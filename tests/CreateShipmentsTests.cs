/*
 * Runs the create-shipments processing screen with the kitting package, starting each test on a
 * fresh company from HostTest. Screen sets the filter's action and warehouse, and the chosen
 * action decides which filter fields show and which open orders are listed. The create-kits action
 * keeps only orders with a kit line. Because CheckLicense always returns false here, kit creation
 * stops at a dialog, and shipping still goes ahead with a logged warning. Removing an order from a
 * shipment asks before saving.
 */
using System.Linq;
using PX.Data;
using PX.Objects.AR;
using PX.Objects.IN;
using PX.Objects.SO;
using Xunit;

namespace DordaLin.Tests
{
    public class CreateShipmentsTests : HostTest
    {
        /// <summary>
        /// Every screen built here works on warehouse 1, and the action string alone decides what
        /// the processing view lists.
        /// </summary>
        static SOCreateShipment Screen(string action)
        {
            var screen = PXGraph.CreateInstance<SOCreateShipment>();
            screen.Filter.Current.Action = action;
            screen.Filter.Current.SiteID = 1;
            return screen;
        }

        [Fact]
        public void CreateKitsActionShowsSiteListsKitOrdersAndStopsAtLicence()
        {
            Company();
            Add(new Customer { BAccountID = 7 });
            Order("000001", (100, 1m));
            Order("000002", (101, 1m));
            var withCustomer = Order("000003", (100, 1m));
            withCustomer.Document.Current.CustomerID = 7;
            withCustomer.Document.Update(withCustomer.Document.Current);
            withCustomer.Save.Press();
            var closed = Order("000004", (100, 1m));
            closed.Document.Current.Status = "C";
            closed.Document.Update(closed.Document.Current);
            closed.Save.Press();

            var screen = Screen("SO301000$CWAKCreateKits");
            screen.Filter.Cache.RaiseRowSelected(screen.Filter.Current);
            Assert.True(screen.Filter.Cache.GetStateExt(screen.Filter.Current, "ShipmentDate").Visible);
            Assert.True(screen.Filter.Cache.GetStateExt(screen.Filter.Current, "SiteID").Visible);
            // The processing view is bound to the chosen workflow action, and it passes the
            // filter's site, 1, as its second parameter.
            Assert.Equal(("SO301000$CWAKCreateKits", (object)1), (screen.Orders.WorkflowAction, screen.Orders.Parameters[1]));
            // Order 000002 holds only item 101, which is not a kit, and 000004 is closed, so only
            // 000001 and 000003 are listed. A customer on the order does not filter it out.
            Assert.Equal(new[] { "000001", "000003" }, screen.Orders.Select().Select(o => o.OrderNbr));

            var other = Screen("SO301000$createChildOrders");
            other.Filter.Cache.RaiseRowSelected(other.Filter.Current);
            Assert.False(other.Filter.Cache.GetStateExt(other.Filter.Current, "SiteID").Visible);
            // Another action hides the site field and lists every open order, kit or not. The
            // closed 000004 still stays out.
            Assert.Equal(new[] { "000001", "000002", "000003" }, other.Orders.Select().Select(o => o.OrderNbr));

            // Processing all under the create-kits action is refused by the licence dialog before
            // any kit document is written.
            Assert.Equal("No License Key found.  Kits can not be created.",
                Assert.Throws<PXDialogRequiredException>(() => screen.Actions["processAll"].Press()).Message);
            Assert.Empty(All<INKitRegister>());
        }

        [Fact]
        public void CreateShipmentActionCarriesAvailabilityFromOrderToOrder()
        {
            Company();
            Add(new INLocationStatus { InventoryID = 100, SiteID = 1, LocationID = 10, QtyOnHand = 4m, QtyHardAvail = 4m });
            Order("000001", (100, 3m));
            Order("000002", (100, 3m));

            Screen("SO301000$createShipmentIssue").Actions["processAll"].Press();

            // Four kits on hand at location 10 cover the first order's 3 and leave 1 for the
            // second order's 3. So only 000002 is short and gets the no-licence warning, and both
            // orders are still shipped.
            var warning = Assert.Single(All<CWAKActLog>());
            Assert.Equal(("000002", "No valid Advanced Kitting license found.  No kits assembled.  Please contact your administrator."), (warning.SOOrderNbr, warning.LogMessage));
            Assert.Equal(new[] { "000001", "000002" }, All<SOOrderShipment>().Select(s => s.OrderNbr));
        }

        [Fact]
        public void RemovingOrderFromShipmentAsksLicenceBeforeSaving()
        {
            Company();
            Add(new SOShipment { ShipmentNbr = "000001", SiteID = 1 });
            Add(new SOOrderShipment { ShipmentNbr = "000001", OrderType = "SO", OrderNbr = "000001", SiteID = 1 });
            var graph = PXGraph.CreateInstance<SOShipmentEntry>();
            graph.Document.Current = graph.Document.Select().First();
            graph.OrderList.Delete(graph.OrderList.Select().First());

            // Deleting the order link does not reach the database by itself. The licence question
            // comes on Save: No keeps the link, while Yes removes it without creating any
            // disassembly document.
            Assert.Equal("No License Key found.  Kits will not be automatically disassembled.  Do you want to proceed?",
                Assert.Throws<PXDialogRequiredException>(() => graph.Save.Press()).Message);
            graph.Document.View.Answer = WebDialogResult.No;
            graph.Save.Press();
            Assert.Single(All<SOOrderShipment>());

            graph.Document.View.Answer = WebDialogResult.Yes;
            graph.Save.Press();
            Assert.Empty(All<SOOrderShipment>());
            Assert.Empty(All<INKitRegister>());
        }
    }
}
