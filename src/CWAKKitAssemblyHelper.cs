/*
 * Builds and releases kit assembly documents for sales order lines, and estimates how many kits
 * current stock can make. Assemble inserts a header on a KitAssemblyEntry graph and stamps the
 * source sales line onto its extension. It then edits the component lines the graph holds, saves,
 * takes the document off hold and releases it, all inside one transaction scope. The outcome is
 * returned in an AKAResponse instead of being thrown. AssembleKits wraps Assemble for a kit
 * specification and logs the outcome. GetAvailableForAssemblyKitQuantity works from the kit's
 * stock components, and both paths share the site and item-site lookups at the end.
 */
using PX.Common;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects;
using PX.Objects.CS;
using PX.Objects.IN;
using PX.Objects.SO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DordaLin
{
    public class CWAKKitAssemblyHelper
    {
        /// <summary>
        /// Result of Assemble. isSuccess and returnRefNbr are set only after the release and
        /// ts.Complete() have both run; on any exception the other fields keep their defaults,
        /// apart from errorMessage.
        /// </summary>
        internal class AKAResponse
        {
            public bool isSuccess;
            public string finalMessage;
            public string returnRefNbr = string.Empty;
            public bool isSaveOkay = false;
            public bool isReleaseOkay = false;
            /// <summary>
            /// Set after the save but before release, so a failure during release still carries it;
            /// AssembleKits logs it on success and on failure.
            /// </summary>
            public string logReferenceInfo = string.Empty;
            /// <summary>
            /// Holds only the inner exception's message, so it stays empty when the caught
            /// exception has no inner exception.
            /// </summary>
            public string errorMessage = string.Empty;
        }

        /// <summary>
        /// Input for Assemble. The constructor never sets DocType or TranDocType, so they stay
        /// production unless a caller changes them through the setters afterwards.
        /// </summary>
        internal class AKARequest
        {
            public decimal? RequestedQty { get; set; }
            public int? InventoryID { get; set; }
            public int? SiteID { get; set; }
            public string RevisionID { get; set; }
            public string UOM { get; set; }
            /// <summary>
            /// Assemble reads this only through null-conditionals, so a null line gives log entries
            /// with empty order fields and no order type for the negative-quantity check.
            /// </summary>
            public SOLine SourceSOLine { get; set; }
            /// <summary>
            /// Copied onto the header extension's UsrCWAKAutoMode field.
            /// </summary>
            public bool KitAutoMode { get; set; }
            public string DocType { get; set; } = INDocType.Production;
            public string TranDocType { get; set; } = INDocType.Production;

            /// <summary>
            /// Parameter order is inventory, site, qty, UOM, revision, line, mode; AssembleKits
            /// passes its arguments in that order.
            /// </summary>
            public AKARequest(int? inventoryID, int? siteID, decimal? requestedQty, string UOM, string revisionID, SOLine sourceSOLine, bool kitAutoMode)
            {
                this.InventoryID = inventoryID;
                this.SiteID = siteID;
                this.RequestedQty = requestedQty;
                this.RevisionID = revisionID;
                this.UOM = UOM;
                this.SourceSOLine = sourceSOLine;
                this.KitAutoMode = kitAutoMode;
            }
        }

        /// <summary>
        /// Uses the given graph or creates one. Every exception is caught and reported through the
        /// response. The transaction is then disposed without Complete, so the header, lines and
        /// release are not committed.
        /// </summary>
        internal static AKAResponse Assemble(AKARequest request, KitAssemblyEntry graph = null)
        {
            // Keeps the last problem the checks below noted. Those checks only log; they never
            // stop the save. reason is written to the trace only when an exception occurs.
            string reason = string.Empty; // Debugging
            AKAResponse akaResponse = new AKAResponse();
            // Starts as failed so that any path into the catch block returns a failure.
            akaResponse.isSuccess = false;

            try
            {
                if (graph == null)
                {
                    graph = PXGraph.CreateInstance<KitAssemblyEntry>();
                }

                var producedItem = GetInventory(request.InventoryID, graph);
                // Used only for logReferenceInfo, and null when the item is not found.
                var producedItemCode = producedItem?.InventoryCD?.Trim();
                // The site lookup also filters on the current branch, so a site in another branch
                // yields null and leaves only the item-site default for the location.
                INSite siteInfo = GetSiteInfo(graph, request.SiteID, graph.Accessinfo.BranchID);
                // Its default receipt location takes precedence over the site's receipt location
                // when the header is built.
                INItemSite itemSiteInfo = GetItemSiteInfo(graph, request.SiteID, request.InventoryID);

                // Everything from the header insert through release commits only when
                // ts.Complete() is reached.
                using (PXTransactionScope ts = new PXTransactionScope())
                {
                    /* Begin Header */
                    INKitRegister header = graph.Document.Insert(new INKitRegister
                    {
                        DocType = request.DocType,
                        TranDocType = request.TranDocType,
                        InventoryID = request.InventoryID,
                        TranDate = graph.Accessinfo.BusinessDate,
                        BranchID = graph.Accessinfo.BranchID,
                        TranBranchID = graph.Accessinfo.BranchID,
                        SiteID = request.SiteID,
                        LocationID = itemSiteInfo?.DfltReceiptLocationID ?? siteInfo?.ReceiptLocationID,
                        UOM = request.UOM
                    });

                    // Revision and quantity are applied through Update after the insert, so the
                    // graph handles them as a change to the inserted row. The loop below only
                    // edits component lines already present in graph.Components; it inserts none
                    // itself.
                    header.KitRevisionID = request.RevisionID;
                    header.Qty = request.RequestedQty;
                    header = graph.Document.Update(header);
                    // The extension fields are set on the updated row, and then the row is made
                    // Current and updated again so they go through the cache.
                    CWAKINKitRegisterExt ext = header.GetExtension<CWAKINKitRegisterExt>();
                    ext.UsrCWAKSOOrderNbr = request.SourceSOLine?.OrderNbr;
                    ext.UsrCWAKSOOrderType = request.SourceSOLine?.OrderType;
                    ext.UsrCWAKSOLineNbr = request.SourceSOLine?.LineNbr;
                    ext.UsrCWAKAutoMode = request.KitAutoMode;
                    graph.Document.Current = header;
                    header = graph.Document.Update(header);

                    // A missing location is logged and recorded in reason, but processing
                    // continues to the lines and the save.
                    if (header.LocationID == null)
                    {
                        reason = "Assembly - Header Location ID is blank";
                        CWAKActLogEntry.LogDirect("Assembly - Header Location ID is blank - SO [" + request.SourceSOLine?.OrderType?.Trim() + ": " + request.SourceSOLine?.OrderNbr?.Trim() + "]", CWAKActLogEntry.LogCategory.Error, request.SourceSOLine?.OrderNbr, request.SourceSOLine?.OrderType, request.SourceSOLine?.LineNbr);
                    }
                    else
                    {
                        CWAKActLogEntry.LogDirect("Assembly - Header Created - SO [" + request.SourceSOLine?.OrderType?.Trim() + ": " + request.SourceSOLine?.OrderNbr?.Trim() + "]", CWAKActLogEntry.LogCategory.Info, request.SourceSOLine?.OrderNbr, request.SourceSOLine?.OrderType, request.SourceSOLine?.LineNbr);
                    }
                    /* End Header */

                    /* Begin Assembly Lines */
                    foreach (INComponentTran line in graph.Components.Select())
                    {
                        var componentItemSiteInfo = GetItemSiteInfo(graph, line.SiteID, line.InventoryID);
                        var componentSiteInfo = GetSiteInfo(graph, line.SiteID, graph.Accessinfo.BranchID);
                        // Mirrors the header: the item-site default ship location first, then the
                        // site's ship location. Components use ship locations, while the header
                        // uses receipt locations.
                        line.LocationID = componentItemSiteInfo?.DfltShipLocationID ?? componentSiteInfo?.ShipLocationID;

                        if (line.LocationID == null)
                        {
                            reason = "Line location ID is blank for [" + line.TranDesc?.Trim() + "]";
                            CWAKActLogEntry.LogDirect("Line location ID is blank for [" + line.TranDesc?.Trim() + "] - SO [" + request.SourceSOLine?.OrderType?.Trim() + ": " + request.SourceSOLine?.OrderNbr?.Trim() + "]", CWAKActLogEntry.LogCategory.Error, request.SourceSOLine?.OrderNbr, request.SourceSOLine?.OrderType, request.SourceSOLine?.LineNbr);
                        }

                        // Returns 0 when there is no stock record for that inventory, sub-item,
                        // site and location, so a null location always counts as a shortage for
                        // any positive line quantity.
                        decimal? lAvailableQty = GetLineAvailableQty(graph, line.InventoryID, line.SubItemID, line.SiteID, line.LocationID);

                        // Looked up again for every line. Without a source line or order type,
                        // soOrderTypeExt is null and negative quantities are never allowed.
                        var soOrderType = SOOrderType.PK.Find(graph, request.SourceSOLine?.OrderType);
                        CWAKSOOrderTypeExt soOrderTypeExt = soOrderType?.GetExtension<CWAKSOOrderTypeExt>();
                        var kitItem = InventoryItem.PK.Find(graph, line.InventoryID);
                        var kitItemClass = INItemClass.PK.Find(graph, kitItem.ItemClassID);
                        // Negative stock is used only when the order type allows it, the
                        // component's item class allows it, and stock is short. For example,
                        // available 3 against a line quantity of 5 with both flags on takes the
                        // reason-code path. With either flag off, the same numbers take the
                        // shortage branch below. A null line quantity makes the comparison false,
                        // so neither branch runs.
                        bool isNegativeQty = soOrderTypeExt?.UsrCWAKUseNegQtyInKits == true && kitItemClass.NegQty == true && lAvailableQty < line.Qty;

                        if (isNegativeQty)
                        {
                            // Without a configured reason code, the line goes ahead with none and
                            // the problem is only logged.
                            if (!string.IsNullOrEmpty(soOrderTypeExt.UsrCWAKNegReasonCode))
                            {
                                line.ReasonCode = soOrderTypeExt.UsrCWAKNegReasonCode;
                            }
                            else
                            {
                                reason = "Negative Qty Reason Code is blank for [" + line.TranDesc?.Trim() + "]";
                                CWAKActLogEntry.LogDirect("Negative Qty Reason Code is blank for [" + line.TranDesc?.Trim() + "] - SO [" + request.SourceSOLine?.OrderType?.Trim() + ": " + request.SourceSOLine?.OrderNbr?.Trim() + "]", CWAKActLogEntry.LogCategory.Error, request.SourceSOLine?.OrderNbr, request.SourceSOLine?.OrderType, request.SourceSOLine?.LineNbr);
                            }
                        }
                        else if (!(soOrderTypeExt?.UsrCWAKUseNegQtyInKits == true && kitItemClass.NegQty == true) && lAvailableQty < line.Qty)
                        {
                            // Shortage where negative stock is not allowed: it is logged only, and
                            // the line is still updated and saved.
                            reason = "Not enough qty on hand for [" + line.TranDesc?.Trim() + "]";
                            CWAKActLogEntry.LogDirect("Not enough qty on hand for [" + line.TranDesc?.Trim() + "] - SO [" + request.SourceSOLine?.OrderType?.Trim() + ": " + request.SourceSOLine?.OrderNbr?.Trim() + "]", CWAKActLogEntry.LogCategory.Error, request.SourceSOLine?.OrderNbr, request.SourceSOLine?.OrderType, request.SourceSOLine?.LineNbr);
                        }

                        // Pushes the location and reason code set above into the graph's cache.
                        graph.Components.Update(line);
                        CWAKActLogEntry.LogDirect(string.Format("Assembly - Line Nbr {0} has been successfully added - SO [{1}: {2}]", line.LineNbr, request.SourceSOLine?.OrderType?.Trim(), request.SourceSOLine?.OrderNbr?.Trim()), CWAKActLogEntry.LogCategory.Info, request.SourceSOLine?.OrderNbr, request.SourceSOLine?.OrderType, request.SourceSOLine?.LineNbr);
                    }
                    /* End Assembly Lines */

                    //Save/Release
                    graph.Actions.PressSave();
                    // Read after PressSave, once the save has run, for use in the release log and
                    // the response.
                    string assemblyRefNbr = header.RefNbr;
                    string assemblyDocType = header.DocType;
                    akaResponse.logReferenceInfo = $"{producedItemCode} qty of {request.RequestedQty}";

                    // Release from hold comes before release in this order; both run inside the
                    // same transaction scope as the save.
                    graph.releaseFromHold.Press();
                    graph.release.Press();
                    CWAKActLogEntry.LogDirect("Assembly - Assembly has been Released - Assembly [" + assemblyDocType + ": " + assemblyRefNbr + "] - SO [" + request.SourceSOLine?.OrderType?.Trim() + ": " + request.SourceSOLine?.OrderNbr?.Trim() + "]", CWAKActLogEntry.LogCategory.Info, request.SourceSOLine?.OrderNbr, request.SourceSOLine?.OrderType, request.SourceSOLine?.LineNbr);

                    ts.Complete();
                    akaResponse.isSuccess = true;
                    akaResponse.returnRefNbr = assemblyRefNbr;
                }
            }
            catch (Exception e)
            {
                // Only the inner exception's message reaches the response, while e.Message goes to
                // the trace and the activity log.
                string finalMessage = e.InnerException?.Message ?? "";
                PXTrace.WriteError("Error creating assembly [" + e.Message + "] [" + finalMessage + "]");
                PXTrace.WriteError(reason);
                akaResponse.errorMessage = finalMessage;
                CWAKActLogEntry.LogDirect("Error creating assembly [" + e.Message + "] [" + finalMessage + "] - SO [" + request.SourceSOLine?.OrderType?.Trim() + ": " + request.SourceSOLine?.OrderNbr?.Trim() + "]", CWAKActLogEntry.LogCategory.Error, request.SourceSOLine?.OrderNbr, request.SourceSOLine?.OrderType, request.SourceSOLine?.LineNbr);
            }

            return akaResponse;
        }

        internal static InventoryItem GetInventory(int? invtID, PXGraph graph)
        {
            return InventoryItem.PK.Find(graph, invtID);
        }

        internal static decimal? GetLineAvailableQty(KitAssemblyEntry graph, int? inventoryID, int? subItemID, int? siteID, int? locationID)
        {
            // Looked up by inventory, sub-item, site and location together. No stock record there,
            // or no location, counts as nothing available.
            INLocationStatus locStockHardAvailInfo = INLocationStatus.PK.Find(graph, inventoryID, subItemID, siteID, locationID);
            // For example, QtyHardAvail 7 returns 7, and a record with a null QtyHardAvail returns
            // 0.
            return locStockHardAvailInfo?.QtyHardAvail ?? 0m;
        }

        /// <summary>
        /// Matches on inventory, site and location only, with no sub-item, and SelectSingle returns
        /// the first matching row.
        /// </summary>
        internal static INLocationStatus GetStockStatusInfo(int? invtID, int? siteID, int? locationID, PXGraph graph)
        {
            return new PXSelect<INLocationStatus, Where<INLocationStatus.inventoryID, Equal<Required<INLocationStatus.inventoryID>>,
            And<INLocationStatus.siteID, Equal<Required<INLocationStatus.siteID>>,
            And<INLocationStatus.locationID, Equal<Required<INLocationStatus.locationID>>>>>>(graph).SelectSingle(invtID, siteID, locationID);
        }

        /// <summary>
        /// Requests count kits of the specification's kit item and revision on a fresh graph.
        /// fromSOLine is dereferenced directly in the log calls, so it must not be null. Returns
        /// the graph's UID whether assembly succeeded or failed.
        /// </summary>
        internal static object AssembleKits(INKitSpecHdr kit, decimal? count, int? siteID, string UOM, SOLine fromSOLine, bool kitAutoMode)
        {
            CWAKActLogEntry.LogDirect("Auto Assembly Started - SO [" + fromSOLine?.OrderType?.Trim() + ": " + fromSOLine?.OrderNbr?.Trim() + "]", CWAKActLogEntry.LogCategory.Info, fromSOLine.OrderNbr, fromSOLine.OrderType, fromSOLine.LineNbr);
            AKARequest request = new AKARequest(kit.KitInventoryID, siteID, count, UOM, kit.RevisionID, fromSOLine, kitAutoMode);
            var kaGraph = PXGraph.CreateInstance<KitAssemblyEntry>();
            AKAResponse response = Assemble(request, kaGraph);

            if (response.isSuccess)
            {
                CWAKActLogEntry.LogDirect("Kit assembled " + response.logReferenceInfo + " - SO [" + fromSOLine?.OrderType?.Trim() + ": " + fromSOLine?.OrderNbr?.Trim() + "]", CWAKActLogEntry.LogCategory.Info, fromSOLine.OrderNbr, fromSOLine.OrderType, fromSOLine.LineNbr);
            }
            else
            {
                CWAKActLogEntry.LogDirect("Failed Kit assembled " + response.logReferenceInfo + " - SO [" + fromSOLine?.OrderType?.Trim() + ": " + fromSOLine?.OrderNbr?.Trim() + "]", CWAKActLogEntry.LogCategory.Error, fromSOLine.OrderNbr, fromSOLine.OrderType, fromSOLine.LineNbr);
            }

            return kaGraph.UID;
        }

        /// <summary>
        /// Returns how many whole kits the stock on hand allows, in the sales line's unit. Returns
        /// 0 when the item has no kit specification or no stock components, or when any component
        /// has no stock record or not enough stock for one kit.
        /// </summary>
        internal static decimal? GetAvailableForAssemblyKitQuantity(PXGraph graph, PXCache sender, SOLine line)
        {
            // Uses the specification returned by GetKitSpecification, the first row in descending
            // RevisionID order.
            INKitSpecHdr kit = GetKitSpecification(graph, line.InventoryID);
            // count stays null until the first component is read. A kit with no stock components
            // therefore reaches the conversion with null, and GetValueOrDefault turns it into 0.
            decimal? count = null;

            if (kit == null)
                return 0m;

            PXResultset<INKitSpecStkDet> comps = GetKitComponents(graph, kit);

            foreach (INKitSpecStkDet res in comps)
            {
                INSite siteInfo = GetSiteInfo(graph, line.SiteID, graph.Accessinfo.BranchID);
                INItemSite itemSiteInfo = GetItemSiteInfo(graph, line.SiteID, res.CompInventoryID);
                int? shipLocationId = siteInfo?.ShipLocationID;
                // When an item-site record exists, its default ship location replaces the site's
                // even if that default is null. This differs from the ?? fallback in Assemble.
                if (itemSiteInfo != null)
                    shipLocationId = itemSiteInfo.DfltShipLocationID;
                var status = GetStockStatusInfo(res.CompInventoryID, line.SiteID, shipLocationId, graph);
                if (status == null)
                    return 0m;

                // Kits this component allows. For example, 17 on hand at 4 per kit gives 4.25. A
                // null QtyOnHand gives null, which the next check turns into 0.
                decimal? qty = status.QtyOnHand / res.DfltCompQty;

                if (qty.GetValueOrDefault() == 0)
                    return 0m;
                // Fewer than one kit's worth, such as 3 on hand at 4 per kit (0.75), also returns
                // 0.
                if (Math.Floor(qty.Value) == 0)
                    return 0m;

                // Keeps the smallest whole count across components. For example, components
                // allowing 4 and 2 kits give 2.
                count = count.HasValue ? Math.Min(count.Value, Math.Floor(qty.Value)) : Math.Floor(qty.Value);

            }

            // Converts the count from the kit item's base unit into the line's UOM without
            // rounding. For example, 20 kits against a UOM worth 10 base units gives 2.
            return INUnitAttribute.ConvertFromBase(sender, line.InventoryID, line.UOM, count.GetValueOrDefault(), INPrecision.NOROUNDING);
        }

        /// <summary>
        /// Descending order on RevisionID makes SelectSingle return the revision that sorts
        /// highest.
        /// </summary>
        internal static INKitSpecHdr GetKitSpecification(PXGraph graph, int? inventoryID)
        {
            return new PXSelect<INKitSpecHdr, Where<INKitSpecHdr.kitInventoryID, Equal<Required<INKitSpecHdr.kitInventoryID>>>, OrderBy<Desc<INKitSpecHdr.revisionID>>>(graph).SelectSingle(inventoryID);
        }

        internal static PXResultset<INKitSpecStkDet> GetKitComponents(PXGraph graph, INKitSpecHdr kit)
        {
            // Reads only stock components for that kit item and revision; rows of other types are
            // not part of the estimate.
            return new PXSelect<INKitSpecStkDet, Where<INKitSpecStkDet.kitInventoryID, Equal<Required<INKitSpecStkDet.kitInventoryID>>, And<INKitSpecStkDet.revisionID, Equal<Required<INKitSpecStkDet.revisionID>>>>>(graph).Select(kit.KitInventoryID, kit.RevisionID);
        }

        /// <summary>
        /// Returns null when the site does not belong to the given branch.
        /// </summary>
        internal static INSite GetSiteInfo(PXGraph graph, int? siteID, int? branchID)
            => SelectFrom<INSite>.Where<INSite.siteID.IsEqual<P.AsInt>.And<INSite.branchID.IsEqual<P.AsInt>>>.View.Select(graph, siteID, branchID).TopFirst;

        /// <summary>
        /// Per-item settings at a site; null when the item has no record at that site.
        /// </summary>
        internal static INItemSite GetItemSiteInfo(PXGraph graph, int? siteID, int? inventoryID)
            => SelectFrom<INItemSite>.Where<INItemSite.siteID.IsEqual<P.AsInt>.And<INItemSite.inventoryID.IsEqual<P.AsInt>>>.View.Select(graph, siteID, inventoryID).TopFirst;

    }
}
