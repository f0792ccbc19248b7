using System.Linq;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.Module.Common.Service;
using BrateRex.Qx.ORM.OpenAccess;
using BrateRex.Qx.Workflow.Domain;

namespace BrateRex.Qx.Workflow.BLL
{
    public class OA_WORKFLOWNAMEBLL
    {
        /// <summary>
        /// The flow in use for an entity in a company: the department's own when it has one, else
        /// the company's; null when none is in use.
        /// </summary>
        public string GetUseFlowID(string flowKey, string companyCode, string departCode)
        {
            var flows = new BaseService<OA_WORKFLOWNAME>().GetList(o => o.FLOW_KEY == flowKey && o.COMPANY_ID == companyCode && o.IN_USE == 1
                && (o.DEPART_CODE == departCode || string.IsNullOrEmpty(o.DEPART_CODE)));
            OA_WORKFLOWNAME flow = flows.FirstOrDefault(o => o.DEPART_CODE == departCode) ?? flows.FirstOrDefault();
            return flow == null ? null : flow.FLOW_ID;
        }
    }

    public class LU_GN_STBLL
    {
        /// <summary>
        /// The status row of a node of the entity's flow: the node id is the status number, in the
        /// company of the record's workflow instance. Null when there is none.
        /// </summary>
        public LU_GN_ST GetWorkFlowNodeInfo(string entityId, string businessId, string nextNodeId)
        {
            int node;
            if (!int.TryParse(nextNodeId, out node)) return null;
            OA_WORKFLOWINSTANCE instance = new BaseService<OA_WORKFLOWINSTANCE>().GetOne(o => o.ENTITY_ID == entityId && o.BUSINESS_ID == businessId);
            string company = instance == null ? null : instance.COMPANY_ID;
            return new LU_GN_ST_Service().GetOne(o => o.GN_ST_EN == entityId && o.GN_ST_ST_P == node && (company == null || o.SYS_ID == company));
        }
    }
}
