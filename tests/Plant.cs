using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.Module.Common.Service;
using BrateRex.Qx.OperTicket.Domain;
using BrateRex.Qx.OperTicket.Service;
using BrateRex.Qx.VPP.Domain;
using System.Collections.Generic;

namespace BrateRex.Qx.OperTicket.Tests
{
    /// <summary>
    /// A small plant of company C01: states 1 运行 and 2 检修; breaker QF1 (type KG) and
    /// disconnector QS1 (type DZ), both running, each its own schematic code; wording for 1->2 of
    /// both types; QF1 may leave 1 for 2 only when QS1 is in 2 (logic "QS1=2").
    /// </summary>
    public static class Plant
    {
        public static void Seed()
        {
            var states = new LU_GN_ST_Service();
            states.Add(new LU_GN_ST { SYS_ID = "C01", GN_ST_EN = "PE_Equipment", GN_ST_ST_P = 1, GN_ST_DE = "运行", DELETEFLAG = 0, CUR_VER = 1 });
            states.Add(new LU_GN_ST { SYS_ID = "C01", GN_ST_EN = "PE_Equipment", GN_ST_ST_P = 2, GN_ST_DE = "检修", DELETEFLAG = 0, CUR_VER = 1 });
            var equipment = new CM_EQ_MA_Service();
            equipment.Add(new CM_EQ_MA { EQ_MA_NO_P = "QF1", EQ_MA_RN = "QF1", COMPANY_ID = "C01", EQ_MA_DE = "1号开关", EQ_MA_TY = "KG", EQ_MA_EL_ST = 1 });
            equipment.Add(new CM_EQ_MA { EQ_MA_NO_P = "QS1", EQ_MA_RN = "QS1", COMPANY_ID = "C01", EQ_MA_DE = "1号刀闸", EQ_MA_TY = "DZ", EQ_MA_EL_ST = 1 });
            new LK_EQ_TY_ST_Service().Add(new LK_EQ_TY_ST { TY_ST_TY_ID = "KG", EQ_FR_ST = "1", EQ_TO_ST = "2", OP_CMD_DE = "断开*" });
            new LK_EQ_TY_ST_Service().Add(new LK_EQ_TY_ST { TY_ST_TY_ID = "DZ", EQ_FR_ST = "1", EQ_TO_ST = "2", OP_CMD_DE = "拉开*" });
            new LK_EQ_ES_Service().Add(new LK_EQ_ES { EQ_MA_NO_P = "QF1", EQ_FR_ST = "1", EQ_TO_ST = "2", LOGIC = "QS1=2", COMPANYID = "C01" });
        }

        /// <summary>A JSA RA1 with one piece of equipment, one step, one hazard and one control.</summary>
        public static void Jsa()
        {
            new BrateRex.Qx.JSA.Service.RA_RA_RA_Service().Add(new BrateRex.Qx.JSA.Domain.RA_RA_RA { RA_RA_NO_P = "RA1", COMPANY_ID = "C01", RA_RA_DE = "停电作业分析", RA_RA_FX_DJ = "中" });
            new BrateRex.Qx.JSA.Service.LK_RA_EQ_Service().Add(new BrateRex.Qx.JSA.Domain.LK_RA_EQ { RA_EQ_RA_ID = "RA1", RA_EQ_EQ_ID = "QF1" });
            new BrateRex.Qx.JSA.Service.LK_RA_ST_Service().Add(new BrateRex.Qx.JSA.Domain.LK_RA_ST { RA_RA_NO = "RA1", WK_ST_NO = 1, WK_ST_DE = "停电" });
            new BrateRex.Qx.JSA.Service.LK_RA_HA_Service().Add(new BrateRex.Qx.JSA.Domain.LK_RA_HA { RA_RA_NO = "RA1", RA_ST_NO = "1", RA_HA_NO = "H1", RA_HA_HA_NO = "G1", RA_HA_DE = "触电" });
            new BrateRex.Qx.JSA.Service.LK_RA_CT_Service().Add(new BrateRex.Qx.JSA.Domain.LK_RA_CT { RA_HA_HA_NO = "G1", RA_HA_CT_NO = "C1", RA_HA_CT_DE = "验电" });
        }

        /// <summary>The diagram of map M1 as the VPP control hands it over: QF1 and QS1, not yet painted.</summary>
        public static List<VPPElement> Diagram()
        {
            return new List<VPPElement>
            {
                new VPPElement { EQ_MA_NO = "QF1", EQ_MA_NAME = "1号开关", EQ_TY_TY_P = "KG", MA_TY_TY_ID = "KG", sid = "e1" },
                new VPPElement { EQ_MA_NO = "QS1", EQ_MA_NAME = "1号刀闸", EQ_TY_TY_P = "DZ", MA_TY_TY_ID = "DZ", sid = "e2" },
            };
        }

        public static LK_OP_CMD Step(string ticket, string id, int order, string equipment, string from, string to)
        {
            var step = new LK_OP_CMD { OP_CMD_ID = id, OP_OP_ID = ticket, CMD_ORDER = order, EQ_MA_NO_P = equipment, EQ_FR_ST = from, EQ_TO_ST = to, OP_CMD_IS = 1, COMPANY_ID = "C01", OP_CMD_DE = id };
            new LK_OP_CMD_Service().Add(step);
            return step;
        }
    }
}
