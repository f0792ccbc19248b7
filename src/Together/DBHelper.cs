using System;
using System.Data;
using Oracle.StandIn;

namespace BrateRex.Qx.Together
{
    /// <summary>
    /// Runs SQL as it is given, on the product's database.
    /// </summary>
    public static class DBHelper
    {
        public static DataSet QueryToDataSet(string sql)
        {
            var set = new DataSet();
            set.Tables.Add(OracleDatabase.Query(sql));
            return set;
        }

        /// <summary>Runs a statement: "" on success, else the error text.</summary>
        public static string UpdataToDatabase(string sql)
        {
            try
            {
                OracleDatabase.Execute(sql);
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
