using System;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;

namespace BrateRex.Qx.Example
{
    /// <summary>
    /// Hosts the site in this process (Debian's xsp4 does not start with Mono 6.8) and runs code
    /// inside its requests, with a session and the signed-in user, as a page of the product would.
    /// </summary>
    public class SiteHost : MarshalByRefObject
    {
        internal static Action Pending;
        internal static string Error;
        internal static string[] User;

        /// <summary>
        /// Lays out a copy of the site folder with this program's assemblies in its bin, and starts it.
        /// </summary>
        public static SiteHost Start(string siteFolder)
        {
            string root = Path.Combine(Path.GetTempPath(), "operticket-site-" + Guid.NewGuid().ToString("N"));
            string bin = Path.Combine(root, "bin");
            Directory.CreateDirectory(bin);
            Directory.CreateDirectory(Path.Combine(root, "App_Data"));
            File.Copy(Path.Combine(siteFolder, "web.config"), Path.Combine(root, "web.config"));
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                if (file.EndsWith(".dll") || file.EndsWith(".exe") || file.EndsWith(".sql"))
                    File.Copy(file, Path.Combine(bin, Path.GetFileName(file)));
            return (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", root);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Signs a user in: the session values that the product's sign-in page stores, put into each request's session.
        /// </summary>
        public void SignIn(string userId, string userName, string companyCode, string departCode)
        {
            User = new[] { userId, userName, companyCode, departCode };
        }

        /// <summary>Runs the action inside a request; returns null, or the text of the exception it threw.</summary>
        public string Run(Action action)
        {
            Pending = action;
            Error = null;
            var request = new Request();
            HttpRuntime.ProcessRequest(request);
            request.Done.WaitOne();
            return Error;
        }

        private class Request : SimpleWorkerRequest
        {
            public readonly ManualResetEvent Done = new ManualResetEvent(false);

            public Request() : base("run.axd", "", TextWriter.Null) { }

            public override void EndOfRequest()
            {
                base.EndOfRequest();
                Done.Set();
            }

            public override void SendStatus(int statusCode, string statusDescription)
            {
                if (statusCode >= 400 && Error == null) Error = statusCode + " " + statusDescription;
                base.SendStatus(statusCode, statusDescription);
            }
        }
    }

    /// <summary>The handler of run.axd: the pending action, after the sign-in's session values.</summary>
    public class RequestRunner : IHttpHandler, IRequiresSessionState
    {
        public bool IsReusable { get { return false; } }

        public void ProcessRequest(HttpContext context)
        {
            if (SiteHost.User != null)
            {
                context.Session["UserId"] = SiteHost.User[0];
                context.Session["UserName"] = SiteHost.User[1];
                context.Session["CompanyCode"] = SiteHost.User[2];
                context.Session["DepartCode"] = SiteHost.User[3];
            }
            try
            {
                SiteHost.Pending();
            }
            catch (Exception ex)
            {
                SiteHost.Error = ex.ToString();
            }
        }
    }
}
