/*
 * Adds kit assembly to sales order entry, so that a kit item whose stock falls short of the open
 * order quantity is assembled before shipping or on request. Create Shipment and Create Kits
 * collect the current order's lines and pass them to AssembleMissingKits, which groups them, works
 * out each group's shortage, checks the license and component availability, and hands the quantity
 * to CWAKKitAssemblyHelper. In mass processing, each order is made current in turn and the graph
 * is cleared afterwards. A shared dictionary carries the remaining hard-available quantity per
 * item and warehouse from one order to the next. Two further actions open the kit log panel and a
 * kit dashboard, and event handlers extend the availability text and default the kit flag on
 * lines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.CS;
using PX.Objects.SO;
using PX.Objects.IN;
using AlvinixLicensing;

namespace DordaLin
{
    /// <summary>
    /// IsActive returns true unconditionally, so the extension is loaded on every sales order
    /// graph.
    /// </summary>
    public class CWAKSOOrderEntryExt : PXGraphExtension<SOOrderEntry>
    {
        #region Internal helper classes

        /// <summary>
        /// Unbound parameter row behind the Create Kits dialog; it is never saved.
        /// </summary>
        [Serializable]
        [PXHidden]
        public class CWAKKitParams : PXBqlTable, IBqlTable
        {
            #region SiteID
            public abstract class siteID : PX.Data.BQL.BqlInt.Field<siteID>
            {
            }

            [PX.Objects.SO.OrderSiteSelector]
            [PXInt]
            [PXUIField(DisplayName = "Warehouse ID", Required = true)]
            public virtual int? SiteID { get; set; }
            #endregion
        }
        #endregion

        /// <summary>
        /// Read-only log entries for the currently selected line, newest first by record ID.
        /// </summary>
        [PXReadOnlyView]
        public SelectFrom<CWAKActLog>.Where<CWAKActLog.sOOrderType.IsEqual<SOLine.orderType.FromCurrent>
            .And<CWAKActLog.sOOrderNbr.IsEqual<SOLine.orderNbr.FromCurrent>
            .And<CWAKActLog.orderLineNbr.IsEqual<SOLine.lineNbr.FromCurrent>>>>
            .OrderBy<CWAKActLog.recordID.Desc>.View CWAKActLog;

        /// <summary>
        /// Backs the Kit Logs panel opened with AskExt.
        /// </summary>
        public PXFilter<CWAKActLog> CWAKKitLog;
        /// <summary>
        /// Holds the warehouse chosen in the Create Kits dialog; cWAKCreateKits reads it and copies
        /// it into the graph used by the long operation.
        /// </summary>
        public PXFilter<CWAKKitParams> CWAKKitparams;

        public PXAction<SOOrder> CWAKCreateKits;
        public PXAction<SOOrder> CWAKViewKitLog;
        public PXAction<SOOrder> CWAKViewKits;

        public static bool IsActive() => true;

        #region Actions
        /// <summary>
        /// Stands in for the base Create Shipment action: it assembles missing kits first, then
        /// hands off to Base.CreateShipmentIssue.
        /// </summary>
        [PXUIField(DisplayName = "Create Shipment", MapEnableRights = PXCacheRights.Select)]
        [PXButton(CommitChanges = true)]
        public virtual IEnumerable CreateShipmentIssue(PXAdapter adapter,
            [PXDate] DateTime? shipDate,
            [PXInt] int? siteID)
        {
            // Pending edits are saved so the lines and quantities read afterwards match the stored
            // order.
            if (Base.IsDirty)
                Base.Save.Press();

            // Only an interactive user is asked; answering Yes continues, and AssembleMissingKits
            // then logs a warning per group instead of assembling.
            if (CWLicensingMaint.CheckLicense(Base, "ADVKIT", "24R1.1.002.0001") == false
                && adapter.MassProcess == false)
            {
                if (Base.Document.Ask("Advanced Kitting License",
                    "No License Key found.  Kits will not be automatically disassembled.  Do you want to proceed?",
                    MessageButtons.YesNo, MessageIcon.Warning) == WebDialogResult.No)
                    return adapter.Get();
            }

            // Assembly runs only when the shipment dialog was confirmed with a warehouse, or during
            // mass processing. Otherwise the base action shows its dialog first and this action
            // runs again.
            if (IsSiteIDSpecifiedOnDialogBox() || adapter.MassProcess)
            {
                // The quantity map outlives the loop, so stock counted as used by one order is no
                // longer offered to the next order for the same item and warehouse.
                if (adapter.MassProcess)
                {
                    IEnumerable<SOOrder> selectedOrders = adapter.Get<SOOrder>();
                    Dictionary<(int? InventoryID, int? SiteID), decimal?> availableQtyMap = new Dictionary<(int?, int?), decimal?>();
                    foreach (SOOrder order in selectedOrders)
                    {
                        // GetCurrentSOLines reads the lines of Document.Current, so the order must
                        // be made current first.
                        Base.Document.Current = order;
                        IEnumerable<SOLine> lines = GetCurrentSOLines();
                        // A null siteID here makes ProcessAllLines true, so lines at every
                        // warehouse are considered.
                        AssembleMissingKits(Base, lines, siteID, true, availableQtyMap, true);
                        // Clearing the caches keeps one order's lines from appearing among the
                        // next order's lines.
                        Base.Clear();
                    }
                }
                else
                {
                    // Only lines at the warehouse chosen in the shipment dialog pass the site
                    // filter, since isMassProcess is false.
                    IEnumerable<SOLine> lines = GetCurrentSOLines();
                    AssembleMissingKits(Base, lines,
                        Base.soparamfilter.Current.SiteID, false, null, true);
                }
            }

            return Base.CreateShipmentIssue(adapter, shipDate, siteID);
        }

        /// <summary>
        /// Runs in manual mode: the shortage is measured against kit documents already registered
        /// for the order rather than against stock on hand.
        /// </summary>
        [PXUIField(DisplayName = "Create Kits", MapEnableRights = PXCacheRights.Update)]
        [PXButton(CommitChanges = true)]
        public virtual IEnumerable cWAKCreateKits(PXAdapter adapter)
        {
            if (Base.IsDirty)
                Base.Save.Press();

            // Without a license nothing is assembled, in mass processing as well; the dialog's
            // answer is not used.
            if (CWLicensingMaint.CheckLicense(Base, "ADVKIT", "24R1.1.002.0001") == false)
            {
                Base.Document.Ask("Advanced Kitting License",
                    "No License Key found.  Kits can not be created.",
                    MessageButtons.OKCancel, MessageIcon.Warning);
                return adapter.Get();
            }

            if (!adapter.MassProcess)
            {
                // Prefills the dialog with GetPreferedSiteID when no warehouse has been chosen
                // yet.
                if (!CWAKKitparams.Current.SiteID.HasValue)
                    CWAKKitparams.Current.SiteID = GetPreferedSiteID();

                // A cancelled or closed dialog assembles nothing.
                if (adapter.ExternalCall && CWAKKitparams.AskExt(true) != WebDialogResult.OK)
                    return adapter.Get();

                // A separate graph carries the order and the chosen warehouse into the background
                // operation instead of the page's own graph.
                var graph = PXGraph.CreateInstance<SOOrderEntry>();
                graph.Document.Current = Base.Document.Current;

                var graphExt = graph.GetExtension<CWAKSOOrderEntryExt>();
                graphExt.CWAKKitparams.Current.SiteID = CWAKKitparams.Current.SiteID;

                // StartOperation runs the assembly asynchronously, so the action returns at once.
                PXLongOperation.StartOperation(Base, delegate
                {
                    IEnumerable<SOLine> lines = graphExt.GetCurrentSOLines();
                    graphExt.AssembleMissingKits(graph, lines, graphExt.CWAKKitparams.Current.SiteID,
                        false, null, false);
                });
            }
            else
            {
                IEnumerable<SOOrder> selectedOrders = adapter.Get<SOOrder>();
                Dictionary<(int? InventoryID, int? SiteID), decimal?> availableQtyMap = new Dictionary<(int?, int?), decimal?>();
                foreach (SOOrder order in selectedOrders)
                {
                    Base.Document.Current = order;
                    IEnumerable<SOLine> lines = GetCurrentSOLines();
                    // With no site and isMassProcess true, every line of each selected order is
                    // considered.
                    AssembleMissingKits(Base, lines, null, true, availableQtyMap, false);
                    Base.Clear();
                }
            }

            return adapter.Get();
        }

        [PXUIField(DisplayName = "Kit Logs", MapEnableRights = PXCacheRights.Select)]
        [PXButton(CommitChanges = true)]
        public virtual IEnumerable cWAKViewKitLog(PXAdapter adapter)
        {
            // Opens the kit log panel; the result of the dialog is not used.
            CWAKKitLog.AskExt();
            return adapter.Get();
        }

        [PXUIField(DisplayName = "Generated Kits", MapEnableRights = PXCacheRights.Select)]
        [PXButton(CommitChanges = true)]
        public virtual IEnumerable cWAKViewKits(PXAdapter adapter)
        {
            // Does nothing when no line is selected or the line has no item.
            var currentLine = Base.Transactions.Current;
            if (currentLine?.InventoryID == null) return adapter.Get();

            const string screenID = "CWAKSO01";
            PX.Dashboards.LayoutMaint graph;

            // Creating the graph inside this scope ties it to the dashboard screen ID.
            using (new PXScreenIDScope(screenID))
            {
                graph = PXGraph.CreateInstance<PX.Dashboards.LayoutMaint>(screenID);
            }

            // Builds the dashboard URL from its site map entry, appending the trimmed order type
            // and number, e.g. "...&ParamOrderType=SO&ParamOrderNbr=000123".
            var url = new StringBuilder(PXSiteMap.Provider.FindSiteMapNodeByScreenID(screenID).Url)
                .Append("&ParamOrderType=").Append(currentLine.OrderType.Trim())
                .Append("&ParamOrderNbr=").Append(currentLine.OrderNbr.Trim())
                .ToString();

            // The redirect exception opens the dashboard in a new window.
            throw new PXRedirectRequiredException(url, graph, PXBaseRedirectException.WindowMode.NewWindow, string.Empty);
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// For kit items with a warehouse, appends the quantity that could still be assembled, e.g.
        /// "..., Available for assembly 3.0000 EA"; a null quantity prints 0.0000.
        /// </summary>
        protected virtual void SOLine_Availability_FieldSelecting(PXCache sender,
            PXFieldSelectingEventArgs e)
        {
            SOLine line = (SOLine)e.Row;

            if (line?.InventoryID == null || line?.SiteID == null || !ItemIsKit(sender.Graph, line.InventoryID))
                return;

            decimal? qty = CWAKKitAssemblyHelper.GetAvailableForAssemblyKitQuantity(Base, sender, line);

            e.ReturnValue = $"{e.ReturnValue}, Available for assembly {qty.GetValueOrDefault():0.0000} {line.UOM}";
        }

        //DefaultValue for field CWAKKitItem when the inventory ID changes
        protected virtual void _(Events.FieldUpdated<SOLine, SOLine.inventoryID> e)
        {
            SOLine row = e.Row;
            if (row == null) return;

            // Computes the kit flag's default for the new item and stores it with SetValue, which
            // raises no further field events.
            e.Cache.RaiseFieldDefaulting<CWAKSOLineExt.usrCWAKKitItem>(row, out object newValue);
            e.Cache.SetValue<CWAKSOLineExt.usrCWAKKitItem>(row, newValue);
        }

        protected virtual void _(Events.RowUpdated<SOOrder> e)
        {
            if (e.Row == null) return;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Per group of lines, works out the shortage: in auto mode it is open quantity minus
        /// hard-available stock, in manual mode open quantity minus kits already registered for the
        /// order. It then asks the helper to assemble that shortage.
        /// </summary>
        private void AssembleMissingKits(SOOrderEntry graph, IEnumerable<SOLine> lines,
            int? siteID, bool isMassProcess, Dictionary<(int? InventoryID, int? SiteID), decimal?> availableQtyMap, bool kitAutoMode)
        {
            // Lines with the same item, warehouse and UOM are handled together; two lines of 2 EA
            // and 3 EA of one kit at one warehouse become one group with open quantity 5.
            var groupedLines = lines.GroupBy(l => (l.InventoryID, l.SiteID, l.UOM));

            foreach (var group in groupedLines)
            {
                // Parsed as (wrong site AND not processing all lines) OR not an active kit; either
                // condition skips the group.
                if (group.Key.SiteID != siteID && !ProcessAllLines(isMassProcess, siteID)
                    || !ItemIsKitAndSetupForAutoAssemble(graph, group.Key.InventoryID))
                    continue;

                // The first line stands for the whole group in lookups, assembly and logging.
                SOLine line = group.First();

                SOOrderType soOrderType = Base.soordertype.Current;
                CWAKSOOrderTypeExt soOrderTypeExt = soOrderType.GetExtension<CWAKSOOrderTypeExt>();

                InventoryItem item = InventoryItem.PK.Find(Base, line.InventoryID);
                INItemClass itemClass = INItemClass.PK.Find(Base, item.ItemClassID);
                CWAKINItemClassExt itemClassExt = itemClass.GetExtension<CWAKINItemClassExt>();
                bool isNegKitsAllowed = itemClassExt.UsrCWAKAllowNegKit ?? false;
                // Kits whose item class allows negative kit quantities are never assembled here.
                if (isNegKitsAllowed) continue;

                decimal? openQtyRemaining = group.Sum(l => l.OpenQty);
                decimal? newNegativeQty = 0m;

                if (kitAutoMode)
                {
                    decimal? availableQty = GetLineAvailableQty(line, isMassProcess, availableQtyMap);
                    // Example in mass processing: 10 available and 4 open stores 6 in the map and
                    // assembles nothing; a later order for 8 then gets a shortage of 8 - 6 = 2.
                    if (availableQty >= openQtyRemaining)
                    {
                        //If we are processing the batch of the shipments
                        if (isMassProcess) availableQtyMap[(line.InventoryID, line.SiteID)] = 
                                availableQty - openQtyRemaining;
                        continue;
                    }
                    newNegativeQty = openQtyRemaining - availableQty;
                }
                else
                {
                    // Matches only on order, kit item and manual mode, not on warehouse or UOM.
                    var allocatedKits = PXSelect<INKitRegister,
                        Where<CWAKINKitRegisterExt.usrCWAKSOOrderType, Equal<P.AsString>,
                        And<CWAKINKitRegisterExt.usrCWAKSOOrderNbr, Equal<P.AsString>,
                        And<INKitRegister.kitInventoryID, Equal<P.AsInt>,
                        And<CWAKINKitRegisterExt.usrCWAKAutoMode, Equal<P.AsBool>>>>>>
                        .Select(graph, line.OrderType, line.OrderNbr, line.InventoryID, false).RowCast<INKitRegister>().ToList();

                    decimal? sumAllocated = allocatedKits.Sum(k =>
                    {
                        // Production documents add to the allocated quantity and others subtract,
                        // e.g. production 5 and disassembly 2 give 3; with 4 open the shortage is
                        // 1.
                        decimal multiplier = k.DocType == INDocType.Production ? 1m : -1m;
                        return multiplier * k.Qty;
                    });

                    newNegativeQty = openQtyRemaining - sumAllocated;
                    // More kits registered than open quantity means no shortage rather than a
                    // negative one.
                    if (newNegativeQty < 0m) newNegativeQty = 0m;
                }

                if (newNegativeQty == 0m) continue;

                // Checked again per group, so a missing license is recorded in the kit log instead
                // of stopping the caller.
                if (!CWLicensingMaint.CheckLicense(Base, "ADVKIT", "24R1.1.002.0001"))
                {
                    CWAKActLogEntry.LogDirect("No valid Advanced Kitting license found.  No kits assembled.  Please contact your administrator.",
                        CWAKActLogEntry.LogCategory.warning, line?.OrderNbr?.Trim(), line?.OrderType?.Trim(), null);
                    continue;
                }

                // A component shortfall stops assembly unless the order type allows negative
                // quantities in kits.
                if (!IsPossibleToAssembleMissingKits(line, newNegativeQty) && !soOrderTypeExt.UsrCWAKUseNegQtyInKits.GetValueOrDefault())
                {
                    CWAKActLogEntry.LogDirect("SO " +
                        line?.OrderNbr?.Trim() + " not enough qty available for Item:" + GetInventoryCD(line.InventoryID),
                        CWAKActLogEntry.LogCategory.Info, line?.OrderNbr?.Trim(), line?.OrderType?.Trim(), null);
                    continue;
                }

                INKitSpecHdr kitSpec = CWAKKitAssemblyHelper.GetKitSpecification(graph, line.InventoryID);
                if (kitSpec == null) continue;

                object result = CWAKKitAssemblyHelper.AssembleKits(
                    kitSpec, newNegativeQty, line.SiteID, line.UOM, line, kitAutoMode);

                if (result != null)
                {
                    // Waits until the operation identified by the returned object has finished
                    // before the next group is handled.
                    PXLongOperation.WaitCompletion(result);
                }

                if (isMassProcess)
                {
                    // The shortage was just assembled and all existing stock was counted as used,
                    // so nothing is left for later orders.
                    availableQtyMap[(line.InventoryID, line.SiteID)] = 0m;
                }
            }
        }

        private string GetInventoryCD(int? invtID)
        {
            return CWAKKitAssemblyHelper.GetInventory(invtID, Base)?.InventoryCD?.Trim();
        }

        /// <summary>
        /// In mass processing, the running balance in the map takes precedence; the live
        /// hard-available quantity, in the line's UOM, is used only the first time an item and
        /// warehouse pair is seen.
        /// </summary>
        private decimal? GetLineAvailableQty(SOLine line, bool isMassProcess, Dictionary<(int? InventoryID, int? SiteID), decimal?> availableQtyMap)
        {
            var availability = Base.ItemAvailabilityExt.FetchWithLineUOM(line, line?.Completed != true, line.CostCenterID);

            if (isMassProcess)
            {
                var key = (line.InventoryID, line.SiteID);
                return availableQtyMap.ContainsKey(key) ? availableQtyMap[key] : availability.QtyHardAvail;
            }

            return availability.QtyHardAvail;
        }

        private bool IsPossibleToAssembleMissingKits(SOLine line, decimal? qtyToAssemble)
        {
            decimal? availableForKitAssemblyQty = CWAKKitAssemblyHelper.GetAvailableForAssemblyKitQuantity(Base, Base.Transactions.Cache, line);
            // A null quantity on either side makes the lifted comparison false, which counts as
            // not possible.
            return qtyToAssemble <= availableForKitAssemblyQty;
        }

        private bool ItemIsKit(PXGraph graph, int? inventoryID)
        {
            InventoryItem invt = CWAKKitAssemblyHelper.GetInventory(inventoryID, graph);

            // A missing item or a null KitItem flag gives false.
            return invt?.KitItem == true;
        }

        private bool ItemIsKitAndSetupForAutoAssemble(PXGraph graph, int? inventoryID)
        {
            InventoryItem invt = CWAKKitAssemblyHelper.GetInventory(inventoryID, graph);

            if (invt == null) return false;
            // A null KitItem flag does not stop here; the specification check below decides.
            if (invt.KitItem == false) return false;

            var kitSpec = CWAKKitAssemblyHelper.GetKitSpecification(graph, inventoryID);
            // A kit item with no specification gives a null record here, and the result is false.
            // Otherwise it is true only when the extension is marked active.
            var kitSpecExt = kitSpec?.GetExtension<CWAKINKitSpecHdrExt>();
            if (kitSpecExt?.UsrCWAKActive == true) return true;

            return false;
        }

        private bool ProcessAllLines(bool massProcess, int? siteID)
        {
            // True only when mass processing without a warehouse, e.g. (true, null) gives true and
            // (true, 5) gives false.
            return (massProcess && !siteID.HasValue);
        }


        private bool IsSiteIDSpecifiedOnDialogBox()
        {
            // The dialog counts as answered only when it was confirmed with OK and a warehouse was
            // chosen.
            return Base.soparamfilter.View.Answer == WebDialogResult.OK && Base.soparamfilter.Current?.SiteID.HasValue == true;
        }

        private IEnumerable<SOLine> GetCurrentSOLines()
        {
            return Base.Transactions.Select().FirstTableItems;
        }

        /// <summary>
        /// Returns the single warehouse on the order that has open lines, no open shipments and is
        /// visible to the user. Otherwise it returns the order's default warehouse if that is one
        /// of the order's warehouses, and null if not.
        /// </summary>
        private int? GetPreferedSiteID()
        {
            int? pSiteId = null;

            var result = PXSelectJoin<SOOrderSite,
                         InnerJoin<INSite,
                         On<SOOrderSite.FK.Site>>,
                         Where<SOOrderSite.orderType, Equal<Current<SOOrder.orderType>>,
                         And<SOOrderSite.orderNbr, Equal<Current<SOOrder.orderNbr>>,
                         And<SOOrderSite.openLineCntr, Greater<int0>,
                         And<SOOrderSite.openShipmentCntr, Equal<int0>,
                         And<Match<INSite, Current<AccessInfo.userName>>>>>>>>
                         .Select(Base);

            // With zero or several qualifying warehouses, the default-warehouse lookup below
            // decides.
            if (result.Count == 1)
                pSiteId = result.FirstTableItems.FirstOrDefault().SiteID;
            else
            {
                // Assigning the result set to SOOrderSite takes its first row, or null when there
                // is none.
                SOOrderSite defSite = PXSelectJoin<SOOrderSite,
                    InnerJoin<INSite,
                    On<SOOrderSite.FK.Site>>,
                    Where<SOOrderSite.orderType, Equal<Current<SOOrder.orderType>>,
                    And<SOOrderSite.orderNbr, Equal<Current<SOOrder.orderNbr>>,
                    And<SOOrderSite.siteID, Equal<Current<SOOrder.defaultSiteID>>,
                    And<Match<INSite, Current<AccessInfo.userName>>>>>>>
                    .Select(Base);

                if (defSite != null)
                {
                    pSiteId = defSite.SiteID;
                }
            }

            return pSiteId;
        }

        #endregion
    }
}
