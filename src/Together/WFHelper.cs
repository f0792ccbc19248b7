using System;

namespace BrateRex.Qx.Together
{
    public static class WFHelper
    {
        public static void StartNew(string flowCode, string businessId, bool flag, string companyId, string userId, object extra, string title)
        {
            throw new NotImplementedException();
        }

        public static string AutoApproveWorkFlow(string flowCode, string businessId, string step, string approveUser, string userId, string userName, string userId2, string userName2, string companyId, string wfVersion, int mode)
        {
            throw new NotImplementedException();
        }
    }
}
