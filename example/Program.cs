/*
 * Hosts the site, signs a user in, then runs two actions inside requests: Seed writes a company's
 * states, two devices, a prerequisite rule and a three-step ticket, and Jobs reorders and lists
 * that ticket's steps and runs two checks on it. SiteHost carries each action into a request, and
 * RequestRunner runs it there with the signed-in user's session values. The exit code is 0 when
 * both actions succeed and 1 otherwise.
 */
using System;
using System.IO;
using System.Linq;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.Module.Common.Service;
using BrateRex.Qx.OperTicket.Domain;
using BrateRex.Qx.OperTicket.HelperInfo;
using BrateRex.Qx.OperTicket.Service;

namespace BrateRex.Qx.Example
{
    /// <summary>
    /// Hosts the site, signs user U001 of company C01 in, seeds a small plant and runs a few jobs
    /// inside a request, printing their results.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The first argument names the folder holding the site's web.config; without one, the
            // "site" folder next to the program is used.
            SiteHost site = SiteHost.Start(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site"));
            // SignIn must come before Run, because each request copies these values into its
            // session only when they are already set.
            site.SignIn("U001", "张三", "C01", "D01");
            // Jobs runs only when Seed returns null; the first error text, from an exception or a
            // status of 400 or more, ends the run.
            string error = site.Run(Seed) ?? site.Run(Jobs);
            if (error != null) Console.WriteLine(error);
            return error == null ? 0 : 1;
        }

        /// <summary>Two breakers with their states, a prerequisite rule, and a ticket of three steps.</summary>
        private static void Seed()
        {
            var states = new LU_GN_ST_Service();
            states.Add(new LU_GN_ST { SYS_ID = "C01", GN_ST_EN = "PE_Equipment", GN_ST_ST_P = 1, GN_ST_DE = "运行", DELETEFLAG = 0, CUR_VER = 1 });
            states.Add(new LU_GN_ST { SYS_ID = "C01", GN_ST_EN = "PE_Equipment", GN_ST_ST_P = 2, GN_ST_DE = "检修", DELETEFLAG = 0, CUR_VER = 1 });
            var equipment = new CM_EQ_MA_Service();
            equipment.Add(new CM_EQ_MA { EQ_MA_NO_P = "QF1", COMPANY_ID = "C01", EQ_MA_DE = "1号主变开关", EQ_MA_TY = "KG", EQ_MA_EL_ST = 1 });
            equipment.Add(new CM_EQ_MA { EQ_MA_NO_P = "QS1", COMPANY_ID = "C01", EQ_MA_DE = "1号主变刀闸", EQ_MA_TY = "DZ", EQ_MA_EL_ST = 1 });
            // QF1 may go to maintenance only after QS1 has been opened (state 2) in the same ticket.
            new LK_ES_ES_Service().Add(new LK_ES_ES { EQ_MA_NO_P = "QF1", STATE_ID = 2, BS_GROUP = "1", EQ_MA_NO_P2 = "QS1", STATE_ID2 = 2, ES_OP_DE = "拉开1号主变刀闸QS1" });
            new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP-0001", COMPANY_ID = "C01", OP_OP_NM = "1号主变由运行转检修", OP_OP_ZY = "电气" });
            var steps = new LK_OP_CMD_Service();
            steps.Add(new LK_OP_CMD { OP_CMD_ID = "CMD-1", OP_OP_ID = "OP-0001", CMD_ORDER = 1, OP_CMD_DE = "检查1号主变负荷已转移" });
            steps.Add(new LK_OP_CMD { OP_CMD_ID = "CMD-2", OP_OP_ID = "OP-0001", CMD_ORDER = 2, OP_CMD_DE = "断开1号主变开关QF1" });
            steps.Add(new LK_OP_CMD { OP_CMD_ID = "CMD-3", OP_OP_ID = "OP-0001", CMD_ORDER = 3, OP_CMD_DE = "核对设备名称编号" });
        }

        private static void Jobs()
        {
            var helper = new OPHelper();
            // The new position is passed as text ("2"), along with the step id and its ticket.
            Console.WriteLine("移动步骤 CMD-3 到第 2 步：" + helper.UpdateOrderOnOperTicket("2", "CMD-3", "OP-0001"));
            // Reads the ticket's steps again after the move and prints them in CMD_ORDER order.
            foreach (LK_OP_CMD step in new LK_OP_CMD_Service().GetList(o => o.OP_OP_ID == "OP-0001").OrderBy(o => o.CMD_ORDER))
                Console.WriteLine("  " + step.CMD_ORDER + ". " + step.OP_CMD_DE);
            // Asks whether QF1 may go to state "2" (检修) in ticket OP-0001; the seeded rule ties
            // this to QS1 in state 2. Trailing whitespace is trimmed before printing.
            Console.WriteLine("前置步骤检查：" + helper.CheckWithOpEquipmentAndStateID("OP-0001", "QF1", "2", "检修").TrimEnd());
            Console.WriteLine("提交前检查：" + new OperTicketWFMethods().OP_CheckTSTypeNull("OP-0001", "C01"));
        }
    }
}
