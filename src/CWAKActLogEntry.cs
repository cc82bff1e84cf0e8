/*
 * Hosts the cache for activity log rows with the standard save, cancel and insert actions. The
 * static LogDirect writes one row through its own new graph instance and saves it at once, so the
 * row is committed whether or not the calling graph later saves.
 */
using System;
using PX.Common;
using PX.Data;
using PX.Objects.CS;
using PX.Objects.IN;

namespace DordaLin
{
    [Serializable]
    public class CWAKActLogEntry : PXGraph<CWAKActLogEntry>
    {
        public PXCancel<CWAKActLog> Cancel;
        public PXSave<CWAKActLog> Save;
        public PXInsert<CWAKActLog> Insert;
        public PXSelect<CWAKActLog> LogRecords;


        /// <summary>
        /// Codes match the first four entries of the Category list; "T" has no constant here.
        /// </summary>
        internal class LogCategory
        {
            public static string Message = "M";
            public static string Info = "I";
            public static string Error = "E";
            public static string warning = "W";
        }

        internal static void LogDirect(string msg, string category, string sOOrderNbr, string sOOrderType, int? orderLineNbr)
        {
            // A fresh graph keeps this cache apart from any caller's, so the save below commits
            // only this record.
            CWAKActLogEntry graph = CreateInstance<CWAKActLogEntry>();

            CWAKActLog newRecord = new CWAKActLog
            {
                LogMessage = msg,
                Category = category,
                SOOrderNbr = sOOrderNbr,
                SOOrderType = sOOrderType,
                OrderLineNbr = orderLineNbr
            };

            graph.LogRecords.Insert(newRecord);
            // Without this save the row stays in the cache only and is discarded with the graph.
            graph.Actions.PressSave();
        }
    }
}
