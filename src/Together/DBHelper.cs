using System;
using System.Data;

namespace BrateRex.Qx.Together
{
    public static class DBHelper
    {
        public static DataSet QueryToDataSet(string sql)
        {
            throw new NotImplementedException();
        }

        public static string UpdataToDatabase(string sql)
        {
            throw new NotImplementedException();
        }
    }
}
