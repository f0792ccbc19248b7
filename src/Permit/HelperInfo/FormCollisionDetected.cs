using System.Collections.Generic;
using System.Linq;
using BrateRex.Qx.OperTicket.Domain;
using BrateRex.Qx.OperTicket.Service;
using BrateRex.Qx.Together;

namespace BrateRex.Qx.Permit.HelperInfo
{
    public class FormCollisionDetected
    {
        /// <summary>
        /// Whether another open ticket of the company operates equipment of this ticket: "" when
        /// none does, else which ticket and equipment. At the first review (mode 0) every ticket
        /// not yet ended (option OP_EndStatu) counts; on start (mode 1) the tickets being executed
        /// (option Executing).
        /// </summary>
        public string OP_TK_CDetected(string billNo, int mode)
        {
            var tickets = new OP_OP_TK_Service();
            var steps = new LK_OP_CMD_Service();
            OP_OP_TK ticket = tickets.GetOne(o => o.OP_OP_ID == billNo);
            if (ticket == null) return "";
            List<string> equipment = steps.GetList(o => o.OP_OP_ID == billNo && o.EQ_MA_NO_P != null).Select(o => o.EQ_MA_NO_P).Distinct().ToList();
            List<string> states = Helper.getConfig_ST(ticket.COMPANY_ID, mode == 1 ? "Executing" : "OP_EndStatu");
            List<string> others = tickets.GetList(o => o.COMPANY_ID == ticket.COMPANY_ID && o.OP_OP_ID != billNo
                && states.Contains(o.OP_ST_ID + "") == (mode == 1)).Select(o => o.OP_OP_ID).ToList();
            return string.Join("；", steps.GetList(o => others.Contains(o.OP_OP_ID) && equipment.Contains(o.EQ_MA_NO_P))
                .Select(o => "操作票" + o.OP_OP_ID + "正在操作设备【" + o.EQ_MA_NO_P + "】").Distinct().ToArray());
        }
    }
}
