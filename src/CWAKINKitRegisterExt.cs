/*
 * Shows sales order link fields and automation flags on kit assembly documents, all read-only.
 * Each field maps through BqlField to the matching column of CWAKINRegisterExt, so reading or
 * writing here uses the same stored columns as that extension.
 */
using PX.Data;
using PX.Data.BQL;
using PX.Objects.IN;

namespace DordaLin
{
  /// <summary>
  /// This class extends the INKitRegister cache
  /// </summary>
  public sealed class CWAKINKitRegisterExt : PXCacheExtension<INKitRegister>
  {
    #region IsActive
    public static bool IsActive() => true;

    #endregion

    #region Fields
    #region UsrCWAKSOOrderNbr
    /// <summary>
    /// Length 15 must match the INRegister column this maps to.
    /// </summary>
    [PXDBString(15, BqlField = typeof(CWAKINRegisterExt.usrCWAKSOOrderNbr))]
    [PXUIField(DisplayName = "Sales Order Nbr", Enabled = false)]
    public string UsrCWAKSOOrderNbr { get; set; }
    public abstract class usrCWAKSOOrderNbr : BqlString.Field<usrCWAKSOOrderNbr> { }
    #endregion

    #region UsrCWAKSOOrderType
    /// <summary>
    /// Length 2 matches usrCWAKSOOrderType on the register extension.
    /// </summary>
    [PXDBString(2, BqlField = typeof(CWAKINRegisterExt.usrCWAKSOOrderType))]
    [PXUIField(DisplayName = "Sales Order Type", Enabled = false)]
    public string UsrCWAKSOOrderType { get; set; }
    public abstract class usrCWAKSOOrderType : BqlString.Field<usrCWAKSOOrderType> { }
    #endregion

    #region UsrCWAKSOLineNbr
    /// <summary>
    /// Maps to the register's line number column; it carries no default, so it stays null until
    /// set.
    /// </summary>
    [PXDBInt(BqlField = typeof(CWAKINRegisterExt.usrCWAKSOLineNbr))]
    [PXUIField(DisplayName = "Sales Line Nbr", Enabled = false)]
    public int? UsrCWAKSOLineNbr { get; set; }
    public abstract class usrCWAKSOLineNbr : BqlInt.Field<usrCWAKSOLineNbr> { }
    #endregion

    #region UsrCWAKAutoMode
    /// <summary>
    /// Maps to the register's auto-created flag; it has no default here, so it stays null until
    /// set.
    /// </summary>
    [PXDBBool(BqlField = typeof(CWAKINRegisterExt.usrCWAKAutoMode))]
    [PXUIField(DisplayName = "Auto Created", Enabled = false)]
    public bool? UsrCWAKAutoMode { get; set; }
    public abstract class usrCWAKAutoMode : BqlBool.Field<usrCWAKAutoMode> { }
    #endregion

    #region UsrCWAKDisassembled
    /// <summary>
    /// Defaults to false on new rows, and PersistingCheck.Nothing lets a row save even when the
    /// value is null.
    /// </summary>
    [PXDBBool(BqlField = typeof(CWAKINRegisterExt.usrCWAKDisassembled))]
    [PXDefault(false, PersistingCheck = PXPersistingCheck.Nothing)]
    [PXUIField(DisplayName = "Auto Disassembled", Enabled = false)]
    public bool? UsrCWAKDisassembled { get; set; }
    public abstract class usrCWAKDisassembled : BqlBool.Field<usrCWAKDisassembled> { }
    #endregion

    #endregion
  }
}
