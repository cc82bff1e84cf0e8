/*
 * Stores on inventory register documents the sales order type, number and line, plus flags for
 * automatic creation and disassembly, all read-only. CWAKINKitRegisterExt maps its fields to these
 * columns through BqlField, so changing a column's type or length here also affects that
 * extension.
 */
using PX.Data;
using PX.Data.BQL;
using PX.Objects.IN;

namespace DordaLin
{
  /// <summary>
  /// This class extends the INRegister cache
  /// </summary>
  public sealed class CWAKINRegisterExt : PXCacheExtension<INRegister>
  {
    #region IsActive
    public static bool IsActive() => true;

    #endregion

    #region Fields
    #region UsrCWAKSOOrderNbr
    /// <summary>
    /// Up to 15 characters; the kit register extension declares the same length.
    /// </summary>
    [PXDBString(15)]
    [PXUIField(DisplayName = "SO Order Nbr", Enabled = false)]
    public string UsrCWAKSOOrderNbr { get; set; }
    public abstract class usrCWAKSOOrderNbr : BqlString.Field<usrCWAKSOOrderNbr> { }
    #endregion

    #region UsrCWAKSOOrderType
    /// <summary>
    /// Two characters, matching the order type field on the kit register extension.
    /// </summary>
    [PXDBString(2)]
    [PXUIField(DisplayName = "Sales Order Type", Enabled = false)]
    public string UsrCWAKSOOrderType { get; set; }
    public abstract class usrCWAKSOOrderType : BqlString.Field<usrCWAKSOOrderType> { }
    #endregion

    #region UsrCWAKSOLineNbr
    [PXDBInt()]
    [PXUIField(DisplayName = "SO Line Nbr", Enabled = false)]
    public int? UsrCWAKSOLineNbr { get; set; }
    public abstract class usrCWAKSOLineNbr : BqlInt.Field<usrCWAKSOLineNbr> { }
    #endregion

    #region UsrCWAKAutoMode
    [PXDBBool()]
    [PXUIField(DisplayName = "Auto Created", Enabled = false)]
    public bool? UsrCWAKAutoMode { get; set; }
    public abstract class usrCWAKAutoMode : BqlBool.Field<usrCWAKAutoMode> { }
    #endregion

    #region UsrCWAKDisassembled
    /// <summary>
    /// New rows start as false, and PersistingCheck.Nothing lets a null value save without an
    /// error.
    /// </summary>
    [PXDBBool()]
    [PXDefault(false, PersistingCheck = PXPersistingCheck.Nothing)]
    [PXUIField(DisplayName = "Auto Disassembled", Enabled = false)]
    public bool? UsrCWAKDisassembled { get; set; }
    public abstract class usrCWAKDisassembled : BqlBool.Field<usrCWAKDisassembled> { }
    #endregion

    #endregion
  }
}
