/*
 * Adds a stored boolean to item classes, shown as "Allow Negative Kit Qty"; the item class graph
 * extension lets users edit it only while the class itself allows negative quantities.
 */
using PX.Data;
using PX.Data.BQL;
using PX.Objects.IN;

namespace DordaLin
{
  /// <summary>
  /// This class extends the INItemClass cache
  /// </summary>
  public sealed class CWAKINItemClassExt : PXCacheExtension<INItemClass>
  {
    #region IsActive
    public static bool IsActive() => true;

    #endregion
    #region Fields
    #region UsrCWAKAllowNegKit
    [PXDBBool()]
    [PXUIField(DisplayName = "Allow Negative Kit Qty")]
    public bool? UsrCWAKAllowNegKit { get; set; }
    public abstract class usrCWAKAllowNegKit : BqlBool.Field<usrCWAKAllowNegKit> { }
    #endregion


    #endregion

  }
}
