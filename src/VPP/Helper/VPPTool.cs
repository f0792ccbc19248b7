using System.Collections.Generic;
using System.Web;
using BrateRex.Qx.VPP.Domain;

namespace BrateRex.Qx.VPP.Helper
{
    public static class VPPTool
    {
        /// <summary>
        /// Keeps the control's unsaved steps of a map for a user in the session; null clears them.
        /// </summary>
        public static void SetListOP_CMD(List<OP_CMD> list, string mapId, string accessIdentity)
        {
            HttpContext.Current.Session[string.Format("VPP|OP_CMD|{0}|{1}", mapId, accessIdentity)] = list;
        }
    }
}
