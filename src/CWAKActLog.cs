/*
 * Defines the database table for activity log rows: an identity key, a status, a category from a
 * fixed list of codes, a reference to a sales order and line, a message of up to 500 characters,
 * and the standard audit columns. The framework fills the audit columns on insert and update, so
 * callers set only the descriptive fields. CWAKActLogEntry.LogDirect is the shown writer of these
 * rows, and the nested PK class lets code load one row by its identity value.
 */
using System;
using PX.Data;
using PX.Data.ReferentialIntegrity.Attributes;

namespace DordaLin
{
    [Serializable]
    [PXCacheName("CWAKActLog")]
    public class CWAKActLog : PXBqlTable, PX.Data.IBqlTable
    {
        #region RecordID
        public abstract class recordID : PX.Data.BQL.BqlInt.Field<recordID> { }

        /// <summary>
        /// The database generates this value when the row is saved, so a newly inserted row has no
        /// final identifier until it is persisted.
        /// </summary>
        [PXDBIdentity(IsKey = true)]
        public virtual int? RecordID { get; set; }
        #endregion
        #region Status
        public abstract class status : PX.Data.BQL.BqlString.Field<status> { }

        /// <summary>
        /// Holds up to two characters and has no list of allowed values, so the database accepts
        /// any short code.
        /// </summary>
        [PXDBString(2, InputMask = "")]
        [PXUIField(DisplayName = "Status")]
        public virtual String Status { get; set; }
        #endregion
        #region Category
        public abstract class category : PX.Data.BQL.BqlString.Field<category> { }

        /// <summary>
        /// The list maps the stored code to the text shown in the UI: a row saved with "E" is
        /// displayed as Error. The column allows three characters, but each listed code uses one.
        /// </summary>
        [PXDBString(3, InputMask = "")]
        [PXUIField(DisplayName = "Category")]
        [PXStringList(new[] { "M", "I", "E", "W","T" }, new[] { "Message", "Info", "Error", "Warning", "Trigger" })]
        public virtual String Category { get; set; }
        #endregion
        #region SOOrderNbr
        public abstract class sOOrderNbr : PX.Data.BQL.BqlString.Field<sOOrderNbr> { }

        [PXDBString(30, InputMask = "")]
        [PXUIField(DisplayName = "Order Nbr")]
        public virtual String SOOrderNbr { get; set; }
        #endregion
        #region SOOrderType
        public abstract class sOOrderType : PX.Data.BQL.BqlString.Field<sOOrderType> { }

        /// <summary>
        /// Together with SOOrderNbr, identifies the order the message refers to; either may be null
        /// for a log row not tied to an order.
        /// </summary>
        [PXDBString(3, InputMask = "")]
        [PXUIField(DisplayName = "Order Type")]
        public virtual String SOOrderType { get; set; }
        #endregion
        #region OrderLineNbr
        public abstract class orderLineNbr : PX.Data.BQL.BqlInt.Field<orderLineNbr> { }

        /// <summary>
        /// A nullable plain column rather than a key, so many log rows can point at the same order
        /// line.
        /// </summary>
        [PXDBInt()]
        [PXUIField(DisplayName = "Line Nbr")]
        public virtual int? OrderLineNbr { get; set; }
        #endregion
        #region LogMessage
        public abstract class logMessage : PX.Data.BQL.BqlString.Field<logMessage> { }

        [PXDBString(500, InputMask = "")]
        [PXUIField(DisplayName = "Log Message")]
        public virtual String LogMessage { get; set; }
        #endregion
        #region CreatedByID
        public abstract class createdByID : PX.Data.BQL.BqlGuid.Field<createdByID> { }

        /// <summary>
        /// Set by the framework on insert from the current user, like the other created fields
        /// below.
        /// </summary>
        [PXDBCreatedByID()]
        public virtual Guid? CreatedByID { get; set; }
        #endregion
        #region CreatedByScreenID
        public abstract class createdByScreenID : PX.Data.BQL.BqlString.Field<createdByScreenID> { }

        [PXDBCreatedByScreenID()]
        public virtual String CreatedByScreenID { get; set; }
        #endregion
        #region CreatedDateTime
        public abstract class createdDateTime : PX.Data.BQL.BqlDateTime.Field<createdDateTime> { }

        [PXDBCreatedDateTime()]
        public virtual DateTime? CreatedDateTime { get; set; }
        #endregion
        #region LastModifiedByID
        public abstract class lastModifiedByID : PX.Data.BQL.BqlGuid.Field<lastModifiedByID> { }

        /// <summary>
        /// Set by the framework on every update; on insert it matches the created values.
        /// </summary>
        [PXDBLastModifiedByID()]
        public virtual Guid? LastModifiedByID { get; set; }
        #endregion
        #region LastModifiedByScreenID
        public abstract class lastModifiedByScreenID : PX.Data.BQL.BqlString.Field<lastModifiedByScreenID> { }

        [PXDBLastModifiedByScreenID()]
        public virtual String LastModifiedByScreenID { get; set; }
        #endregion
        #region LastModifiedDateTime
        public abstract class lastModifiedDateTime : PX.Data.BQL.BqlDateTime.Field<lastModifiedDateTime> { }

        [PXDBLastModifiedDateTime()]
        public virtual DateTime? LastModifiedDateTime { get; set; }
        #endregion
        /// <summary>
        /// Find returns the row whose RecordID matches, or null when none does.
        /// </summary>
        public class PK : PrimaryKeyOf<CWAKActLog>.By<recordID>
        {
            public static CWAKActLog Find(PXGraph graph, int? recordID) => FindBy(graph, recordID);
        }
    }
}
