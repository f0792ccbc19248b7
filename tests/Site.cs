using System;
using System.IO;
using BrateRex.Qx.Example;
using Oracle.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrateRex.Qx.OperTicket.Tests
{
    /// <summary>
    /// Runs each test inside a request of a hosted copy of the example's site, on an empty database,
    /// signed in as user U001 of company C01. The test's lambda crosses into the site's AppDomain,
    /// so it must capture nothing.
    /// </summary>
    public static class Site
    {
        private static SiteHost host;

        public static void Run(Action test)
        {
            if (host == null)
            {
                host = SiteHost.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site"));
                host.SignIn("U001", "张三", "C01", "D01");
            }
            string error = host.Run(Empty) ?? host.Run(test);
            if (error != null) throw new Exception(error);
        }

        private static void Empty()
        {
            foreach (System.Data.DataRow table in OracleDatabase.Query("SELECT name FROM sqlite_master WHERE type = 'table'").Rows)
                OracleDatabase.Execute("DELETE FROM " + table[0]);
        }
    }
}
