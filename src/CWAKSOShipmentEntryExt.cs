/*
 * When a shipment is saved, sales orders removed from it get their automatically built, not yet
 * disassembled production kit assemblies reversed. Persist collects the deleted order-shipment
 * links before running the base save. For each such order, it finds matching kit registers and
 * builds a disassembly document in a separate kit assembly graph. Component locations are copied
 * from the original assembly, and the document is released. The source register is then flagged as
 * disassembled, with each register handled in its own transaction.
 */
using System.Collections.Generic;
using PX.Common;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.IN;
using PX.Objects.SO;
using AlvinixLicensing;

namespace DordaLin
{
    public class CWAKSOShipmentEntryExt : PXGraphExtension<SOShipmentEntry>
    {
        #region Selects
        public SelectFrom<INKitRegister>.View
            CWAKKitRegister;
        #endregion
        #region Event

        public static bool IsActive() => true;
        
        [PXOverride]
        public virtual void Persist(System.Action baseMethod)
        {
            // Licensing Additional Feature
            bool licenseNotPresent = !CWLicensingMaint.CheckLicense(Base, "ADVKIT", "24R1.1.002.0001");
            // If the license check fails, the user is asked whether to continue. Answering No
            // returns before the base save, so nothing is saved. Answering Yes saves the shipment
            // but skips all disassembly.
            if (licenseNotPresent)
            {
                bool skip = (Base.Document.Ask("Advanced Kitting License", "No License Key found.  Kits will not be automatically disassembled.  Do you want to proceed?",
                    MessageButtons.YesNo, MessageIcon.Question) == WebDialogResult.No);
                if (skip) { return; }
            }

            // The deleted rows are gathered into a list before the base save runs, so the removed
            // orders are known afterwards.
            List<SOOrderShipment> deletedLines = new List<SOOrderShipment>();
            foreach (SOOrderShipment line in Base.Caches[typeof(SOOrderShipment)].Deleted)
            {
                deletedLines.Add(line);
            }

            baseMethod.Invoke();

            // Licensing Additional Feature
            if (licenseNotPresent) { return; }

            if (deletedLines.Count == 0) { return; }

            // The kit graph is created once and reused for every register; it is cleared before
            // each one to drop the previous document.
            KitAssemblyEntry entry = null;

            foreach (var line in deletedLines)
            {
                // Matches production registers tied to the removed order's type and number that
                // are in auto mode and whose disassembled flag is false or null.
                var items = SelectFrom<INKitRegister>.Where<CWAKINKitRegisterExt.usrCWAKSOOrderType.IsEqual<P.AsString>.And<CWAKINKitRegisterExt.usrCWAKSOOrderNbr.IsEqual<P.AsString>.And<CWAKINKitRegisterExt.usrCWAKAutoMode.IsEqual<True>.And<CWAKINKitRegisterExt.usrCWAKDisassembled.IsEqual<False>.Or<CWAKINKitRegisterExt.usrCWAKDisassembled.IsNull>>>>.And<INKitRegister.docType.IsEqual<INDocType.production>>>.View.Select(Base, line.OrderType, line.OrderNbr).FirstTableItems;
                if (items == null) { continue; }
                foreach (var item in items)
                {
                    CWAKINKitRegisterExt kitRegister = item.GetExtension<CWAKINKitRegisterExt>();
                    if (entry == null) { entry = PXGraph.CreateInstance<KitAssemblyEntry>(); }
                    entry.Clear();
                    // The disassembly document and the source register's flag commit together. If
                    // any step throws, Complete is skipped and the whole scope is rolled back.
                    using (PXTransactionScope ts = new PXTransactionScope())
                    {
                        SOOrderType orderType = SelectFrom<SOOrderType>.Where<SOOrderType.orderType.IsEqual<P.AsString>>.View.Select(entry, line.OrderType);

                        INKitRegister newDocument = new INKitRegister();
                        newDocument.DocType = INDocType.Disassembly;
                        newDocument.TranDocType = INDocType.Disassembly;
                        newDocument.InventoryID = item.InventoryID;
                        newDocument.TranDate = entry.Accessinfo.BusinessDate;
                        newDocument.BranchID = entry.Accessinfo.BranchID;
                        newDocument.SiteID = item.SiteID;
                        newDocument.LocationID = item.LocationID;
                        newDocument.UOM = item.UOM;
                        // The reason code for the disassembly comes from the order type's
                        // extension field.
                        newDocument.ReasonCode = orderType.GetExtension<CWAKSOOrderTypeExt>().UsrCWAKNegReasonCode;
                        // Inserted first so the graph applies defaults; revision and quantity are
                        // then set through Update, and the component lines read below are those
                        // the graph holds afterwards.
                        INKitRegister copy = entry.Document.Insert(newDocument);

                        copy.KitRevisionID = item.KitRevisionID;
                        copy.Qty = item.Qty;
                        copy = entry.Document.Update(copy);

                        INComponentTran[] components = entry.Components.SelectMain();
                        for (int i = 0; i < components.Length; i++)
                        {
                            INComponentTran specTran = components[i];
                            // Finds the original register's component line for the same item,
                            // excluding its kit line number. Its location is copied so stock
                            // returns to the location it was taken from.
                            INComponentTran componentTran = SelectFrom<INComponentTran>.Where<INComponentTran.docType.IsEqual<P.AsString>.And<INComponentTran.refNbr.IsEqual<P.AsString>>.And<INComponentTran.lineNbr.IsNotEqual<P.AsInt>>.And<INComponentTran.inventoryID.IsEqual<P.AsInt>>>.View.Select(Base, item.DocType, item.RefNbr, item.KitLineNbr, specTran.InventoryID);
                            specTran.LocationID = componentTran.LocationID;
                            entry.Components.Update(specTran);
                        }

                        // Links the new document to the same order and line in auto mode, not yet
                        // disassembled.
                        CWAKINKitRegisterExt extension = copy.GetExtension<CWAKINKitRegisterExt>();
                        extension.UsrCWAKSOOrderNbr = line.OrderNbr;
                        extension.UsrCWAKSOOrderType = line.OrderType;
                        extension.UsrCWAKSOLineNbr = kitRegister.UsrCWAKSOLineNbr;
                        extension.UsrCWAKAutoMode = true;
                        extension.UsrCWAKDisassembled = false;

                        // Save, release from hold, then release; this order is required because
                        // release acts on the saved document.
                        entry.Document.Current = copy;
                        copy = entry.Document.Update(copy);
                        entry.Actions.PressSave();
                        entry.releaseFromHold.Press();
                        entry.release.Press();

                        // Flags the source register so the selection above no longer matches it on
                        // later saves.
                        kitRegister.UsrCWAKDisassembled = true;
                        PXCache<INKitRegister>.Update(Base, item);
                        ts.Complete();
                    }
                }
            }
        }
        #endregion
    }
}
