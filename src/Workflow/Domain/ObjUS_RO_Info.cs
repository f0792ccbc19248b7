/*
 * Holds one user's id, name, US_ZYs, role and US_TM as unchecked strings.
 */
namespace BrateRex.Qx.Workflow.Domain
{
    public class ObjUS_RO_Info
    {
        public string US_ID { get; set; }
        public string US_NM { get; set; }
        public string US_ZYs { get; set; }
        public string US_ROLE { get; set; }
        public string US_TM { get; set; }
    }
}
