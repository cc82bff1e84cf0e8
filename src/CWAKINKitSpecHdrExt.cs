/*
 * Adds quick-assembly settings to kit specifications: a stored enabling flag, a stored last-run
 * message and a stored quantity to build, plus unbound warehouse and unit fields. The maintenance
 * graph extension reads these when its quick-assemble action runs and clears the message whenever
 * the quantity changes.
 */
using PX.Data;
using PX.Data.BQL;
using PX.Objects.IN;

namespace DordaLin
{
  /// <summary>
  /// This class extends the INKitSpecHdr cache
  /// </summary>
  public sealed class CWAKINKitSpecHdrExt : PXCacheExtension<INKitSpecHdr>
  {
    #region IsActive
    public static bool IsActive() => true;

    #endregion

    #region Fields
    #region UsrCWAKActive
    [PXDBBool()]
    [PXUIField(DisplayName = "Allow Auto Kit Assembly")]
    public bool? UsrCWAKActive { get; set; }
    public abstract class usrCWAKActive : BqlBool.Field<usrCWAKActive> { }
    #endregion

    #region UsrCWAKMessage
    [PXDBString(400)]
    [PXUIField(DisplayName = "AKA Last Message")]
    public string UsrCWAKMessage { get; set; }
    public abstract class usrCWAKMessage : BqlString.Field<usrCWAKMessage> { }
    #endregion

    #region UsrCWAKQuickQty
    /// <summary>
    /// A null value is read as 0 by the quick-assemble action.
    /// </summary>
    [PXDBDecimal()]
    [PXUIField(DisplayName = "AKA Qty to build")]
    public decimal? UsrCWAKQuickQty { get; set; }
    public abstract class usrCWAKQuickQty : BqlDecimal.Field<usrCWAKQuickQty> { }
    #endregion

    #region UsrCWAKSiteID

    /// <summary>
    /// Unbound: the value lives only in the cache and is never saved, so it is lost once the record
    /// is reloaded.
    /// </summary>
    [PXInt()]
    public int? UsrCWAKSiteID { get; set; }
    public abstract class usrCWAKSiteID : BqlInt.Field<usrCWAKSiteID> { }
    #endregion

    #region UsrCWAKUOM

    /// <summary>
    /// Unbound like the warehouse field; the action reads it from the current header before
    /// starting.
    /// </summary>
    [PXString()]
    public string UsrCWAKUOM { get; set; }
    public abstract class usrCWAKUOM : BqlString.Field<usrCWAKUOM> { }
    #endregion
    #endregion
  }
}
