using System.Web;

namespace BrateRex.Qx.Sys.BLL
{
    /// <summary>
    /// The signed-in user, as the sign-in page stores it in the session.
    /// </summary>
    public static class LoginInfo
    {
        private static string Read(string key)
        {
            HttpContext context = HttpContext.Current;
            return context == null || context.Session == null ? null : context.Session[key] as string;
        }

        public static string UserId { get { return Read("UserId"); } }
        public static string UserName { get { return Read("UserName"); } }
        public static string CompanyCode { get { return Read("CompanyCode"); } }
        public static string DepartCode { get { return Read("DepartCode"); } }
    }
}
