// Stand-in for the host ERP framework (its own screens' graphs): not the real framework. Only the
// views, actions and behaviour that the package's jobs run through.
using System;
using System.Collections;
using System.Linq;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.IN;

namespace PX.Objects.IN
{
    public class INKitSpecMaint : PXGraph<INKitSpecMaint>
    {
        public PXSelect<INKitSpecHdr> Hdr;
        public PXSave<INKitSpecHdr> Save;
    }

    public class INItemClassMaint : PXGraph<INItemClassMaint>
    {
        public PXSelect<INItemClass> itemclass;
        public PXSave<INItemClass> Save;
    }

    /// <summary>Kit assembly: component lines built from the kit specification, release moves the stock.</summary>
    public class KitAssemblyEntry : PXGraph<KitAssemblyEntry>
    {
        public PXSave<INKitRegister> Save;
        public PXSelect<INKitRegister, Where<INKitRegister.docType, Equal<Optional<INKitRegister.docType>>>> Document;
        public PXSelect<INComponentTran, Where<INComponentTran.docType, Equal<Current<INKitRegister.docType>>,
            And<INComponentTran.refNbr, Equal<Current<INKitRegister.refNbr>>>>> Components;
        public PXAction<INKitRegister> releaseFromHold;
        public PXAction<INKitRegister> release;

        protected virtual void _(Events.RowUpdated<INKitRegister> e)
        {
            INKitRegister doc = e.Row;
            if (doc.KitRevisionID == e.OldRow.KitRevisionID && doc.Qty == e.OldRow.Qty) return;
            foreach (INComponentTran tran in Components.Select()) Components.Delete(tran);
            int lineNbr = doc.KitLineNbr ?? 0;
            foreach (INKitSpecStkDet comp in PXSelect<INKitSpecStkDet, Where<INKitSpecStkDet.kitInventoryID, Equal<Required<INKitSpecStkDet.kitInventoryID>>,
                And<INKitSpecStkDet.revisionID, Equal<Required<INKitSpecStkDet.revisionID>>>>>.Select(this, doc.InventoryID, doc.KitRevisionID))
                Components.Insert(new INComponentTran
                {
                    DocType = doc.DocType, RefNbr = doc.RefNbr, LineNbr = ++lineNbr, InventoryID = comp.CompInventoryID, SiteID = doc.SiteID,
                    UOM = comp.UOM, Qty = comp.DfltCompQty * doc.Qty, TranDesc = InventoryItem.PK.Find(this, comp.CompInventoryID)?.Descr
                });
        }

        public virtual IEnumerable ReleaseFromHold(PXAdapter adapter)
        {
            Document.Current.Hold = false;
            Document.Update(Document.Current);
            Persist();
            return adapter.Get();
        }

        /// <summary>Production takes the components out and puts the kit in; disassembly does the reverse.</summary>
        public virtual IEnumerable Release(PXAdapter adapter)
        {
            INKitRegister doc = Document.Current;
            if (doc.Hold != false || doc.Released == true || IsDirty) throw new PXException("The document must be saved and off hold to be released.");
            decimal sign = doc.DocType == INDocType.Disassembly ? -1m : 1m;
            foreach (INComponentTran tran in Components.Select()) Move(tran.InventoryID, tran.SubItemID, tran.SiteID, tran.LocationID, -sign * tran.Qty);
            Move(doc.InventoryID, null, doc.SiteID, doc.LocationID, sign * doc.Qty);
            doc.Released = true;
            Document.Update(doc);
            Persist();
            return adapter.Get();
        }

        void Move(int? inventoryID, int? subItemID, int? siteID, int? locationID, decimal? qty)
        {
            var status = INLocationStatus.PK.Find(this, inventoryID, subItemID, siteID, locationID) ?? (INLocationStatus)Caches[typeof(INLocationStatus)].Insert(
                new INLocationStatus { InventoryID = inventoryID, SubItemID = subItemID, SiteID = siteID, LocationID = locationID, QtyOnHand = 0m, QtyHardAvail = 0m });
            status.QtyOnHand += qty;
            status.QtyHardAvail += qty;
            var item = InventoryItem.PK.Find(this, inventoryID);
            if (status.QtyOnHand < 0m && INItemClass.PK.Find(this, item?.ItemClassID)?.NegQty != true)
                throw new PXException($"Updating item '{item?.InventoryCD}' would make the quantity on hand negative.");
            Caches[typeof(INLocationStatus)].Update(status);
        }
    }
}

namespace PX.Objects.SO
{
    public class SOOrderTypeMaint : PXGraph<SOOrderTypeMaint>
    {
        public PXSelect<SOOrderType> soordertype;
        public PXSave<SOOrderType> Save;
    }

    public class ItemStatus { public decimal? QtyOnHand, QtyHardAvail; }

    public class SOOrderEntry : PXGraph<SOOrderEntry>
    {
        public PXSave<SOOrder> Save;
        public PXSelect<SOOrder, Where<SOOrder.orderType, Equal<Optional<SOOrder.orderType>>>> Document;
        public PXSelect<SOLine, Where<SOLine.orderType, Equal<Current<SOOrder.orderType>>, And<SOLine.orderNbr, Equal<Current<SOOrder.orderNbr>>>>> Transactions;
        public PXSelect<SOOrderType, Where<SOOrderType.orderType, Equal<Current<SOOrder.orderType>>>> soordertype;
        public PXFilter<SOParamFilter> soparamfilter;
        public PXAction<SOOrder> createShipmentIssue;
        public SOOrderEntry ItemAvailabilityExt => this;

        internal override void CurrentChanged(PXCache cache)
        {
            if (cache.GetItemType() == typeof(SOOrder)) soordertype.Current = soordertype.SelectSingle();
        }

        /// <summary>The hard-available and on-hand quantity of the line's item at its warehouse, in the line's unit.</summary>
        public ItemStatus FetchWithLineUOM(SOLine line, bool excludeCurrent, int? costCenterID)
        {
            // The excludeCurrent and costCenterID arguments are ignored in this stub, so the
            // result sums every location of the line's warehouse, whereas the framework takes both
            // into account.
            var rows = PXSelect<INLocationStatus, Where<INLocationStatus.inventoryID, Equal<Required<INLocationStatus.inventoryID>>,
                And<INLocationStatus.siteID, Equal<Required<INLocationStatus.siteID>>>>>.Select(this, line.InventoryID, line.SiteID);
            decimal InLineUnit(decimal qty) => INUnitAttribute.ConvertFromBase(Transactions.Cache, line.InventoryID, line.UOM, qty, INPrecision.NOROUNDING);
            return new ItemStatus { QtyOnHand = InLineUnit(rows.Sum(r => r.QtyOnHand ?? 0m)), QtyHardAvail = InLineUnit(rows.Sum(r => r.QtyHardAvail ?? 0m)) };
        }

        protected virtual void SOLine_Availability_FieldSelecting(PXCache sender, PXFieldSelectingEventArgs e)
        {
            if (e.Row is not SOLine line || line.InventoryID == null || line.SiteID == null) return;
            var status = FetchWithLineUOM(line, true, line.CostCenterID);
            e.ReturnValue = $"On Hand {status.QtyOnHand:0.0000} {line.UOM}, Available {status.QtyHardAvail:0.0000} {line.UOM}";
        }

        /// <summary>Asks for the ship date and warehouse unless mass processing; then one shipment linked to each order.</summary>
        public virtual IEnumerable CreateShipmentIssue(PXAdapter adapter, [PXDate] DateTime? shipDate, [PXInt] int? siteID)
        {
            if (!adapter.MassProcess)
            {
                if (soparamfilter.AskExt() != WebDialogResult.OK) return adapter.Get();
                shipDate = soparamfilter.Current.ShipDate;
                siteID = soparamfilter.Current.SiteID;
            }
            var orders = adapter.Get<SOOrder>().ToList();
            var entry = CreateInstance<PXGraph>();
            // All the listed orders go into one shipment, inserted on a plain PXGraph in this
            // stub, whereas the framework builds shipments through its shipment entry graph.
            var shipment = (SOShipment)entry.Caches[typeof(SOShipment)].Insert(new SOShipment { SiteID = siteID, ShipDate = shipDate ?? Accessinfo.BusinessDate });
            foreach (SOOrder order in orders)
                entry.Caches[typeof(SOOrderShipment)].Insert(new SOOrderShipment { ShipmentNbr = shipment.ShipmentNbr, OrderType = order.OrderType, OrderNbr = order.OrderNbr, SiteID = siteID });
            entry.Persist();
            foreach (SOOrder order in orders) SyncOrderSites(order.OrderType, order.OrderNbr);
            return orders;
        }

        protected override void PersistCore()
        {
            base.PersistCore();
            if (Document.Current != null) SyncOrderSites(Document.Current.OrderType, Document.Current.OrderNbr);
        }

        /// <summary>One SOOrderSite row per warehouse of the order's lines: its open lines and its shipments.</summary>
        internal static void SyncOrderSites(string orderType, string orderNbr)
        {
            var graph = CreateInstance<PXGraph>();
            var sites = graph.Caches[typeof(SOOrderSite)];
            var shipments = SelectFrom<SOOrderShipment>.Where<SOOrderShipment.orderType.IsEqual<P.AsString>.And<SOOrderShipment.orderNbr.IsEqual<P.AsString>>>.View.Select(graph, orderType, orderNbr);
            foreach (var lines in PXSelect<SOLine, Where<SOLine.orderType, Equal<Required<SOLine.orderType>>, And<SOLine.orderNbr, Equal<Required<SOLine.orderNbr>>>>>
                .Select(graph, orderType, orderNbr).GroupBy(l => l.SiteID))
                sites.Update(new SOOrderSite
                {
                    OrderType = orderType, OrderNbr = orderNbr, SiteID = lines.Key,
                    OpenLineCntr = lines.Count(l => l.OpenQty > 0m && l.Completed != true),
                    OpenShipmentCntr = shipments.Count(s => s.SiteID == lines.Key)
                });
            graph.Persist();
        }
    }

    public class SOShipmentEntry : PXGraph<SOShipmentEntry>
    {
        public PXSave<SOShipment> Save;
        public PXSelect<SOShipment> Document;
        public PXSelect<SOOrderShipment, Where<SOOrderShipment.shipmentNbr, Equal<Current<SOShipment.shipmentNbr>>>> OrderList;

        protected override void PersistCore()
        {
            var orders = Caches[typeof(SOOrderShipment)].Inserted.Concat(Caches[typeof(SOOrderShipment)].Deleted).Cast<SOOrderShipment>().ToList();
            base.PersistCore();
            foreach (var o in orders) SOOrderEntry.SyncOrderSites(o.OrderType, o.OrderNbr);
        }
    }

    /// <summary>The create-shipments processing screen.</summary>
    public class SOCreateShipment : PXGraph<SOCreateShipment>
    {
        public PXFilter<SOOrderFilter> Filter;
        public OrdersView Orders;
        public PXAction<SOOrderFilter> processAll;

        public class OrdersView : PXFilteredProcessing<SOOrder, SOOrderFilter>
        {
            public OrdersView(PXGraph graph) : base(graph) { }
            public override PXResultset<SOOrder> Select(params object[] pars) => ((SOCreateShipment)Graph).GetSelectCommand(((SOCreateShipment)Graph).Filter.Current).Select(pars);
        }

        public virtual PXSelectBase<SOOrder> GetSelectCommand(SOOrderFilter filter) =>
            (PXSelectBase<SOOrder>)Override(nameof(GetSelectCommand), (Func<SOOrderFilter, PXSelectBase<SOOrder>>)SelectCommand, filter);
        protected virtual PXSelectBase<SOOrder> SelectCommand(SOOrderFilter filter) =>
            new SelectFrom<SOOrder>.Where<SOOrder.status.IsEqual<SOOrderStatus.open>>.View(this);

        /// <summary>Runs the chosen workflow action once on a sales order graph, in mass processing, on the listed orders.</summary>
        public virtual IEnumerable ProcessAll(PXAdapter adapter)
        {
            Filter.Cache.RaiseRowSelected(Filter.Current);
            var orders = Orders.Select().FirstTableItems.Cast<object>().ToList();
            var entry = CreateInstance<SOOrderEntry>();
            entry.Actions[Orders.WorkflowAction.Split('$')[1]].Press(new PXAdapter(entry.Document) { MassProcess = true, Rows = orders, Arguments = Orders.Parameters });
            return adapter.Get();
        }
    }
}

namespace PX.Dashboards
{
    public class LayoutMaint : PXGraph<LayoutMaint> { }
}
