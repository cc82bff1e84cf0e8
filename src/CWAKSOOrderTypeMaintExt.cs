/*
 * Adds rules to the order type maintenance screen for the negative kit quantity setting. When a
 * row is shown, the reason code field is editable only while the negative-quantity flag is set.
 * Before saving, a row with the flag set and no reason code is rejected with an error on that
 * field.
 */
using System;
using PX.Data;
using PX.Objects.SO;

namespace DordaLin
{
    public class CWAKSOOrderTypeMaintExt : PXGraphExtension<SOOrderTypeMaint>
    {

        /// <summary>
        /// Returning true keeps the extension active at all times.
        /// </summary>
        public static bool IsActive() => true;  

        #region Event Handlers

        protected virtual void _(Events.RowSelected<SOOrderType> e)
        {
            var row = e.Row;
            if (row == null) return;
            CWAKSOOrderTypeExt rowExt = row.GetExtension<CWAKSOOrderTypeExt>();
            // Passing null as the row applies the state to every row in the cache; an unset flag
            // counts as false, which disables the field.
            PXUIFieldAttribute.SetEnabled<CWAKSOOrderTypeExt.usrCWAKNegReasonCode>(e.Cache,null,rowExt.UsrCWAKUseNegQtyInKits.GetValueOrDefault());
        }

        /// <summary>
        /// The exception is thrown only when RaiseExceptionHandling returns true, meaning no
        /// subscriber handled the error; either way the field shows the message.
        /// </summary>
        protected virtual void _(Events.RowPersisting<SOOrderType> e)
        {
            var row = e.Row;
            if (row == null) return;
            CWAKSOOrderTypeExt rowExt = row.GetExtension<CWAKSOOrderTypeExt>();

            // Enforce a Reason Code for Negative Qty's In Kits
            if (rowExt.UsrCWAKUseNegQtyInKits.GetValueOrDefault() && String.IsNullOrEmpty(rowExt.UsrCWAKNegReasonCode))
            {
                // Marks the field with the error and stops the save.
                if (e.Cache.RaiseExceptionHandling<CWAKSOOrderTypeExt.usrCWAKNegReasonCode>(
                    row, rowExt.UsrCWAKNegReasonCode, new PXSetPropertyException(row,CWAKMessages.ReasonCodeRequired, PXErrorLevel.Error)))
                    throw new PXRowPersistingException(nameof(CWAKSOOrderTypeExt.UsrCWAKNegReasonCode), rowExt.UsrCWAKNegReasonCode, CWAKMessages.ReasonCodeRequired);
            } 
            
        }


        #endregion
    }


}
