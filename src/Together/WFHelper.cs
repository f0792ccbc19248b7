using System;
using System.Linq;
using BrateRex.Qx.Module.Common.Service;
using BrateRex.Qx.ORM.OpenAccess;
using BrateRex.Qx.Sys.BLL;
using BrateRex.Qx.Workflow.BLL;
using BrateRex.Qx.Workflow.Domain;

namespace BrateRex.Qx.Together
{
    /// <summary>
    /// Starts and moves the workflow instance of a business record. The nodes of an entity's flow
    /// are its statuses in LU_GN_ST (GN_ST_EN = entity), in the order of their numbers, starting at 1.
    /// </summary>
    public static class WFHelper
    {
        private static readonly BaseService<OA_WORKFLOWINSTANCE> Instances = new BaseService<OA_WORKFLOWINSTANCE>();

        /// <summary>Starts the flow in use for a saved record at node 1; a running instance is left as it is.</summary>
        public static void StartNew(string flowCode, string businessId, bool flag, string companyId, string userId, object extra, string title)
        {
            if (Instances.GetOne(o => o.ENTITY_ID == flowCode && o.BUSINESS_ID == businessId) != null) return;
            Instances.Add(new OA_WORKFLOWINSTANCE
            {
                ENTITY_ID = flowCode,
                BUSINESS_ID = businessId,
                COMPANY_ID = companyId,
                FLOW_ID = new OA_WORKFLOWNAMEBLL().GetUseFlowID(flowCode, companyId, LoginInfo.DepartCode),
                STARTER = userId,
                TITLE = title,
                NODE_ID = "1",
                START_TIME = DateTime.Now
            });
        }

        /// <summary>
        /// Approves the instance's current node (step) for approveUser, done by userId, and moves it
        /// to the next node. "" on success, else why not.
        /// </summary>
        public static string AutoApproveWorkFlow(string flowCode, string businessId, string step, string approveUser, string userId, string userName, string userId2, string userName2, string companyId, string wfVersion, int mode)
        {
            OA_WORKFLOWINSTANCE instance = Instances.GetOne(o => o.ENTITY_ID == flowCode && o.BUSINESS_ID == businessId);
            if (instance == null) return "流程实例" + businessId + "不存在";
            if (instance.NODE_ID != step) return "流程" + businessId + "的当前节点不是" + step;
            new BaseService<OA_WORKFLOWAPPROVE>().Add(new OA_WORKFLOWAPPROVE
            {
                ENTITY_ID = flowCode,
                BUSINESS_ID = businessId,
                NODE_ID = step,
                APPROVER = approveUser,
                USER_ID = userId,
                USER_NAME = userName,
                APPROVE_TIME = DateTime.Now
            });
            int node = int.Parse(step);
            var next = new LU_GN_ST_Service().GetList(o => o.GN_ST_EN == flowCode && o.SYS_ID == companyId && o.GN_ST_ST_P > node)
                .OrderBy(o => o.GN_ST_ST_P).FirstOrDefault();
            instance.NODE_ID = next == null ? "" : next.GN_ST_ST_P.ToString();
            Instances.Update(instance);
            return "";
        }
    }
}
