using System;
using System.IO;

namespace BrateRex.Qx.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            SiteHost site = SiteHost.Start(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site"));
            site.SignIn("U001", "张三", "C01", "D01");
            string error = site.Run(() => Console.WriteLine(System.Web.HttpContext.GetGlobalResourceObject("OPHelper.cs", "OPH_EQNoEmpty") + " " + BrateRex.Qx.Sys.BLL.LoginInfo.UserName));
            Console.WriteLine(error);
            return error == null ? 0 : 1;
        }
    }
}
