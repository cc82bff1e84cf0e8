/*
 * Adds a hidden quick-assemble action to kit specifications and clears the last message when the
 * quantity to build changes. The action copies kit, revision, warehouse, unit and quantity from
 * the current header, saves, then in a long operation rereads the header in a new graph, stores
 * the quantity, calls CWAKKitAssemblyHelper.Assemble and saves the header again.
 */
using PX.Data;
using PX.Data.BQL.Fluent;
using PX.Objects.IN;
using PX.Objects.SO;

namespace DordaLin
{
  /// <summary>
  /// This class extends the INKitSpecMaint graph
  /// </summary>
  public class CWAKINKitSpecMaintExt : PXGraphExtension<INKitSpecMaint>
  {
    #region IsActive
    public static bool IsActive() => true;

    #endregion

    #region Actions

    #region CWAKAssembleKits
    public PXAction<INKitSpecHdr> CWAKAssembleKits;

    /// <summary>
    /// Assembles the requested quantity of the current kit in a long operation
    /// </summary>
    [PXUIField(DisplayName = "AKA Quick Assemble", Visible = false, Enabled = false)]
    [PXButton]

    public virtual System.Collections.IEnumerable cWAKAssembleKits(PXAdapter adapter)
    {
      // where we begin...
      INKitSpecHdr row = Base.Hdr.Current;
      CWAKINKitSpecHdrExt kitExt = row.GetExtension<CWAKINKitSpecHdrExt>();
      // Values are copied into locals so the background delegate uses them instead of reading
      // Base.
      int? invtID = row?.KitInventoryID;
      string revisionID = row?.RevisionID;
      int? siteID = kitExt.UsrCWAKSiteID;
      string UOM = kitExt.UsrCWAKUOM;
      // A null quantity becomes 0.
      decimal requestedQTY = kitExt.UsrCWAKQuickQty.GetValueOrDefault();

      //save changes
      Base.Actions.PressSave();

      PXLongOperation.StartOperation(Base, () => {
        INKitSpecMaint docEntry = PXGraph.CreateInstance<INKitSpecMaint>();
        // The header is reread from the database by kit and revision, so it reflects only what the
        // earlier save stored; TopFirst yields the first match.
        INKitSpecHdr target = PXSelect<
          INKitSpecHdr,
          Where<INKitSpecHdr.kitInventoryID, Equal<Required<INKitSpecHdr.kitInventoryID>>,
          And<INKitSpecHdr.revisionID, Equal<Required<INKitSpecHdr.revisionID>>>>>
          .Select(docEntry, invtID, revisionID).TopFirst;
        docEntry.Hdr.Current = target;
        //redo the quick build quantity
        CWAKINKitSpecHdrExt quickExt = target.GetExtension<CWAKINKitSpecHdrExt>();
        // Reapplied to the reread record so the later Update and save keep the requested quantity.
        quickExt.UsrCWAKQuickQty = requestedQTY;


        // A new, unsaved SOLine is passed as the demand line.
        SOLine LineDemand = new SOLine();
        //run the quick build script
        CWAKKitAssemblyHelper.AKARequest request =
          new CWAKKitAssemblyHelper.AKARequest(
            invtID, siteID, requestedQTY, UOM, revisionID, LineDemand, false);

        CWAKKitAssemblyHelper.Assemble(request, null);
        

        //update the kit specification record
        docEntry.Hdr.Update(target);
        //save
        docEntry.Actions.PressSave();
      });
      // Returns at once; assembly continues in the background operation.
      return adapter.Get();
    }
    #endregion

    #endregion

    #region Event Handlers

    protected void _(Events.FieldUpdated<CWAKINKitSpecHdrExt.usrCWAKQuickQty> e)
    {
      INKitSpecHdr row = (INKitSpecHdr)e.Row;
      if (row == null) return;
      CWAKINKitSpecHdrExt quick = row.GetExtension<CWAKINKitSpecHdrExt>();
      // Clears the message so text from an earlier run is not left beside a new quantity.
      quick.UsrCWAKMessage = "";
    }

    #endregion
  }
}
