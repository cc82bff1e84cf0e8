/*
 * Extends the shipment-creation processing screen so that a kit-creation action can list and
 * process sales orders. The RowSelected handler shows, hides or enables filter and grid fields for
 * the chosen action. It then binds that action, with a date and site, as the workflow action run
 * on the selected orders. The GetSelectCommand override swaps in its own order query for the kit
 * action and defers to the base query for every other action. Both handlers key off the same
 * action identifier, held in a field.
 */
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.AR;
using PX.Objects.CS;
using PX.Objects.IN;
using PX.Objects.SO;

namespace DordaLin
{
  public class CWAKSOCreateShipmentExt : PXGraphExtension<PX.Objects.SO.SOCreateShipment>
  {
      /// <summary>
      /// Compared with the filter's Action in both handlers, so it must equal the action name the
      /// filter holds exactly, or the kit branches are never taken.
      /// </summary>
      private readonly string ActionCreateKits = "SO301000$CWAKCreateKits";

      public delegate PXSelectBase<SOOrder> GetSelectCommandDelegate(SOOrderFilter filter);

        #region Event

        public static bool IsActive() => true;
        /// <summary>
        /// Runs each time the filter row is selected and recomputes all visibility flags from the
        /// current Action value.
        /// </summary>
        public virtual void _(Events.RowSelected<SOOrderFilter> e, PXRowSelected baseMethod)
        {
            SOOrderFilter cwakRow = e.Row;
            if (cwakRow == null) return;

            // The kit action shares the shipment-date and site criteria with createShipmentIssue,
            // so both get the same filter fields and the same parameters.
            bool siteCriteriaVisible = (cwakRow.Action == "SO301000$createShipmentIssue")
                || (cwakRow.Action == ActionCreateKits);
      bool orderCriteriaVisible = cwakRow.Action == "SO301000$createChildOrders";
      // True for createChildOrders or processExpiredOrder. For createChildOrders, the scheduled
      // order date is shown and editable, while the date selector, carrier and ship-via fields are
      // disabled and hidden.
      bool schedProcessingVisible = orderCriteriaVisible || (cwakRow.Action == "SO301000$processExpiredOrder");

      PXUIFieldAttribute.SetVisible<SOOrderFilter.shipmentDate>(e.Cache, null, siteCriteriaVisible);
            PXUIFieldAttribute.SetVisible<SOOrderFilter.siteID>(e.Cache, null, siteCriteriaVisible);
            PXUIFieldAttribute.SetVisible<PX.Objects.SO.SOOrder.shipSeparately>(Base.Orders.Cache, null, siteCriteriaVisible);

      PXUIFieldAttribute.SetVisible<SOOrderFilter.schedOrderDate>(e.Cache, null, orderCriteriaVisible);
      PXUIFieldAttribute.SetEnabled<SOOrderFilter.schedOrderDate>(e.Cache, null, orderCriteriaVisible);
      PXUIFieldAttribute.SetEnabled<SOOrderFilter.dateSel>(e.Cache, null, !schedProcessingVisible);

      PXUIFieldAttribute.SetVisible<SOOrderFilter.carrierPluginID>(e.Cache, null, !schedProcessingVisible);
      PXUIFieldAttribute.SetEnabled<SOOrderFilter.carrierPluginID>(e.Cache, null, !schedProcessingVisible);
      PXUIFieldAttribute.SetVisible<SOOrderFilter.shipVia>(e.Cache, null, !schedProcessingVisible);
      PXUIFieldAttribute.SetEnabled<SOOrderFilter.shipVia>(e.Cache, null, !schedProcessingVisible);

      PXUIFieldAttribute.SetVisible<PX.Objects.SO.SOOrder.minSchedOrderDate>(Base.Orders.Cache, null, schedProcessingVisible);
      PXUIFieldAttribute.SetVisible<PX.Objects.SO.SOOrder.requestDate>(Base.Orders.Cache, null, !schedProcessingVisible);
      PXUIFieldAttribute.SetVisible<PX.Objects.SO.SOOrder.shipDate>(Base.Orders.Cache, null, !schedProcessingVisible);
      PXUIFieldAttribute.SetVisible<PX.Objects.SO.SOOrder.expireDate>(Base.Orders.Cache, null, schedProcessingVisible);

      // With no action chosen, no workflow action is bound.
      if (!string.IsNullOrEmpty(cwakRow.Action))
            {
                // The first parameter depends on the action: ShipmentDate for site-criteria
                // actions (including the kit action), SchedOrderDate for createChildOrders, and
                // EndDate otherwise. SiteID is always passed second.
                Base.Orders.SetProcessWorkflowAction(cwakRow.Action, new object[] { siteCriteriaVisible ? cwakRow.ShipmentDate : orderCriteriaVisible ? cwakRow.SchedOrderDate : cwakRow.EndDate , cwakRow.SiteID });
            }
        }
   
        [PXOverride]
        public virtual PXSelectBase<SOOrder> GetSelectCommand(SOOrderFilter filter, GetSelectCommandDelegate baseMethod)
        {
            // Only the kit action gets the custom query; every other action keeps the base
            // selection.
            if (filter.Action == ActionCreateKits)
            {
                // Selects open orders whose customer is absent or passes the current user's Match
                // restriction. Each order must also have at least one line whose inventory item
                // has a kit specification header with usrCWAKActive set. Orders without a customer
                // still pass through the IsNull branch.
                PXSelectBase<SOOrder> cwakSelect = new SelectFrom<PX.Objects.SO.SOOrder>
                    .LeftJoin<Carrier>.On<PX.Objects.SO.SOOrder.FK.Carrier>
                    .LeftJoin<Customer>.On<PX.Objects.SO.SOOrder.FK.Customer>.SingleTableOnly
                    .Where<Brackets<PX.Objects.AR.Customer.bAccountID.IsNull.Or<Match<PX.Objects.AR.Customer, AccessInfo.userName.FromCurrent>>>
                        .And<PX.Objects.SO.SOOrder.status.IsEqual<PX.Objects.SO.SOOrderStatus.open>>
                        .And<Exists<SelectFrom<PX.Objects.SO.SOLine>
                            .InnerJoin<InventoryItem>.On<PX.Objects.SO.SOLine.FK.InventoryItem>
                            .InnerJoin<INKitSpecHdr>.On<InventoryItem.inventoryID.IsEqual<INKitSpecHdr.kitInventoryID>>
                            .Where<PX.Objects.SO.SOLine.orderType.IsEqual<PX.Objects.SO.SOOrder.orderType>
                                .And<PX.Objects.SO.SOLine.orderNbr.IsEqual<PX.Objects.SO.SOOrder.orderNbr>>
                                .And<CWAKINKitSpecHdrExt.usrCWAKActive.IsEqual<True>>>>>>
                    .View(Base);
                return cwakSelect;
            }
            else
            {
                return baseMethod.Invoke(filter);
            }
        }
        #endregion
    }
}
