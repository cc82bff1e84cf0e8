/*
 * Adds to sales order types a stored flag for using negative quantity in kits and a stored reason
 * code for that case, editable on the order type.
 */
using PX.Data;
using PX.Data.BQL;
using PX.Objects.CS;
using PX.Objects.SO;

namespace DordaLin
{
  /// <summary>
  /// This class extends the SOOrderType cache
  /// </summary>
  public sealed class CWAKSOOrderTypeExt : PXCacheExtension<SOOrderType>
  {
    #region IsActive
    public static bool IsActive() => true;

    #endregion

    #region Fields
    #region UsrCWAKUseNegQtyInKits
    [PXDBBool()]
    [PXUIField(DisplayName = "Use Negative Quantity in Kits")]
    public bool? UsrCWAKUseNegQtyInKits { get; set; }
    public abstract class usrCWAKUseNegQtyInKits : BqlBool.Field<usrCWAKUseNegQtyInKits> { }
    #endregion

    #region UsrCWAKNegReasonCode
    /// <summary>
    /// Up to 20 Unicode characters.
    /// </summary>
    [PXDBString(20, IsUnicode = true, BqlField = typeof(CWAKSOOrderTypeExt.usrCWAKNegReasonCode))]
    [PXSelector(typeof(Search<ReasonCode.reasonCodeID, 
      Where<ReasonCode.usage, Equal<ReasonCodeUsages.assemblyDisassembly>>>))]
    [PXUIField(DisplayName = "Negative Qty Reason Code")]
    public string UsrCWAKNegReasonCode { get; set; }
    public abstract class usrCWAKNegReasonCode : BqlString.Field<usrCWAKNegReasonCode> { }
    #endregion

    #endregion

  }
}
