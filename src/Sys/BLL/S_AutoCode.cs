using System;
using System.Data;
using System.Text.RegularExpressions;
using Oracle.StandIn;

namespace BrateRex.Qx.Sys.BLL
{
    /// <summary>
    /// Running numbers: one counter per key for all companies, kept in the database, so that
    /// every number is unique in the database.
    /// </summary>
    public class S_AutoCode
    {
        private static readonly object Gate = new object();

        /// <summary>
        /// The next number of the counter, as "{key without Q_Root_}-{sequence}"; "" when it fails.
        /// The company has no counter of its own.
        /// </summary>
        public string GetRecNewID(string rootKey, string companyId)
        {
            if (string.IsNullOrEmpty(rootKey)) return string.Empty;
            lock (Gate)
            {
                OracleDatabase.Execute("CREATE TABLE IF NOT EXISTS S_AUTOCODE (ROOTKEY TEXT PRIMARY KEY, SEQ INTEGER)");
                OracleDatabase.Execute("INSERT OR IGNORE INTO S_AUTOCODE (ROOTKEY, SEQ) VALUES (@p0, 0)", rootKey);
                OracleDatabase.Execute("UPDATE S_AUTOCODE SET SEQ = SEQ + 1 WHERE ROOTKEY = @p0", rootKey);
                DataTable table = OracleDatabase.Query("SELECT SEQ FROM S_AUTOCODE WHERE ROOTKEY = @p0", rootKey);
                long sequence = Convert.ToInt64(table.Rows[0][0]);
                return Regex.Replace(rootKey, "^Q_Root_", "", RegexOptions.IgnoreCase) + "-" + sequence.ToString("000000");
            }
        }
    }
}
