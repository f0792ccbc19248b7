using System;
using System.ComponentModel.DataAnnotations;

namespace BrateRex.Qx.Workflow.Domain
{
    /// <summary>A flow of the product: the flow in force for an entity, company and department.</summary>
    public class OA_WORKFLOWNAME
    {
        [Key] public string FLOW_ID { get; set; }
        public string FLOW_KEY { get; set; }
        public string COMPANY_ID { get; set; }
        public string DEPART_CODE { get; set; }
        public int? IN_USE { get; set; }
    }

    /// <summary>The workflow instance of one business record; NODE_ID is "" once the flow has ended.</summary>
    public class OA_WORKFLOWINSTANCE
    {
        [Key] public string ENTITY_ID { get; set; }
        [Key] public string BUSINESS_ID { get; set; }
        public string COMPANY_ID { get; set; }
        public string FLOW_ID { get; set; }
        public string STARTER { get; set; }
        public string TITLE { get; set; }
        public string NODE_ID { get; set; }
        public DateTime? START_TIME { get; set; }
    }

    /// <summary>Who approved a node of an instance, and who did it for them.</summary>
    public class OA_WORKFLOWAPPROVE
    {
        [Key] public string ENTITY_ID { get; set; }
        [Key] public string BUSINESS_ID { get; set; }
        [Key] public string NODE_ID { get; set; }
        public string APPROVER { get; set; }
        public string USER_ID { get; set; }
        public string USER_NAME { get; set; }
        public DateTime? APPROVE_TIME { get; set; }
    }
}
