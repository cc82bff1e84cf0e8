/*
 * Adds a read-only "Is a Kit" flag to sales order lines, taken from the kitItem value of the
 * line's inventory item and never stored on the line.
 */
using PX.Data;
using PX.Data.BQL;
using PX.Objects.IN;
using PX.Objects.SO;

namespace DordaLin
{
  /// <summary>
  /// This class extends the SOLine cache
  /// </summary>
  public sealed class CWAKSOLineExt : PXCacheExtension<SOLine>
  {
    #region IsActive
    public static bool IsActive() => true;

    #endregion
    #region Fields
    #region UsrCWAKKitItem
    /// <summary>
    /// PXDBScalar fills the value by subquery when lines are read from the database, while
    /// PXDefault fills it from the current line's inventory ID for new rows.
    /// </summary>
    [PXBool()]
    [PXDBScalar(typeof(Search<InventoryItem.kitItem,
      Where<InventoryItem.inventoryID, Equal<SOLine.inventoryID>>>))]
    [PXDefault(typeof(Search<InventoryItem.kitItem,
      Where<InventoryItem.inventoryID,
        Equal<Current<SOLine.inventoryID>>>>),
      PersistingCheck = PXPersistingCheck.Nothing)]

    [PXUIField(DisplayName = "Is a Kit", Enabled = false)]
    public bool? UsrCWAKKitItem { get; set; }
    public abstract class usrCWAKKitItem : BqlBool.Field<usrCWAKKitItem> { }
    #endregion

    #endregion

  }
}
