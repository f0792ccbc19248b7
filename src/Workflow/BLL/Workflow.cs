using System;
using BrateRex.Qx.Module.Common.Domain;

namespace BrateRex.Qx.Workflow.BLL
{
    public class OA_WORKFLOWNAMEBLL
    {
        public string GetUseFlowID(string flowKey, string companyCode, string departCode)
        {
            throw new NotImplementedException();
        }
    }

    public class LU_GN_STBLL
    {
        public LU_GN_ST GetWorkFlowNodeInfo(string entityId, string businessId, string nextNodeId)
        {
            throw new NotImplementedException();
        }
    }
}
