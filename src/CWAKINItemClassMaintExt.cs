/*
 * Ties the kit negative-quantity flag to the item class's own NegQty setting: the flag is editable
 * only while NegQty is true and is forced back to false when NegQty is turned off.
 */
using PX.Data;
using PX.Objects.IN;

namespace DordaLin
{
  /// <summary>
  /// This class extends the INItemClassMaint graph
  /// </summary>
  public class CWAKINItemClassMaintExt : PXGraphExtension<INItemClassMaint>
  {
    #region IsActive
    public static bool IsActive() => true;

    #endregion

    #region Event Handlers
    protected virtual void _(Events.RowSelected<INItemClass> e)
    {
      if (e.Row == null) return;

      // A null row applies the enabled state to the field for every row in the cache, not just
      // e.Row.
      PXUIFieldAttribute.SetEnabled<CWAKINItemClassExt.usrCWAKAllowNegKit>(e.Cache, null, e.Row.NegQty == true);
    }

    protected virtual void _(Events.FieldUpdated<INItemClass, INItemClass.negQty> e)
    {
      INItemClass row = e.Row;
      if (row == null) return;

      if (!(bool)e.NewValue)
      {
        // SetValueExt raises the field's update events, unlike a plain property assignment.
        e.Cache.SetValueExt<CWAKINItemClassExt.usrCWAKAllowNegKit>(row, false);
      }
    }

    #endregion
  }
}
