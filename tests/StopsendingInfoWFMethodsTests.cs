/*
 * Tests the stop-sending workflow hooks on StopsendingInfoWFMethods against tickets seeded inside
 * Site.Run. The tests cover next-node routing by OP_SH_SYS, role assignment, gate checks, approval
 * stamping and running numbers, and splitting one ticket into one stop-sending ticket per step.
 * Results are read back through fresh services after each hook.
 */
using BrateRex.Qx.OperTicket.Domain;
using BrateRex.Qx.OperTicket.HelperInfo;
using BrateRex.Qx.OperTicket.Service;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.Module.Common.Service;
using System.Linq;
using Xunit;

namespace BrateRex.Qx.OperTicket.Tests
{
    public class StopsendingInfoWFMethodsTests
    {
        [Fact]
        public void department_for_the_next_node()
        {
            Site.Run(() =>
            {
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP1", COMPANY_ID = "C01", OP_SH_SYS = 12 });
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP2", COMPANY_ID = "C01" });

                var wf = new StopsendingInfoWFMethods();
                // The router returns OP_SH_SYS as text, 0 when the field is unset, and empty for
                // an unknown or null id.
                Assert.Equal("12", wf.ShowNextNodeBySharedSys("PE_Stopsending", "OP_SH_SYS", "C01", "OP1"));
                Assert.Equal("0", wf.ShowNextNodeBySharedSys("PE_Stopsending", "OP_SH_SYS", "C01", "OP2"));
                Assert.Equal("", wf.ShowNextNodeBySharedSys("PE_Stopsending", "OP_SH_SYS", "C01", "OP3"));
                Assert.Equal("", wf.ShowNextNodeBySharedSys("PE_Stopsending", "OP_SH_SYS", "C01", null));
            });
        }

        [Fact]
        public void assign_people()
        {
            Site.Run(() =>
            {
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP1", COMPANY_ID = "C01" });
                var wf = new StopsendingInfoWFMethods();
                // UpdateZZ writes OP_AU_ID and UpdateCMDUser writes OP_FL_ID.
                Assert.Equal("", wf.UpdateZZ("OP1", "C01", "U1"));
                Assert.Equal("", wf.UpdateCMDUser("OP1", "C01", "U2"));
                OP_OP_TK ticket = new OP_OP_TK_Service().GetOne(o => o.OP_OP_ID == "OP1");
                Assert.Equal("U1|U2", ticket.OP_AU_ID + "|" + ticket.OP_FL_ID);
                Assert.Equal("单据OP9不存在", wf.UpdateZZ("OP9", "C01", "U1"));
                Assert.Equal("", wf.UpdateCMDUser("OP9", "C01", "U1"));
                Assert.Equal("单据号不能为空", wf.UpdateZZ("", "C01", "U1"));
            });
        }

        [Fact]
        public void gate_checks()
        {
            Site.Run(() =>
            {
                var wf = new StopsendingInfoWFMethods();
                // OP_OH_IS 2 blocks submission and 1 lets it through.
                Assert.Equal("操作票开工号为空，不能提交", wf.STCheckOP_OH_IS(new OP_OP_TK { OP_OH_IS = 2 }));
                Assert.Equal("", wf.STCheckOP_OH_IS(new OP_OP_TK { OP_OH_IS = 1 }));

                // OP_EndStatu holds a comma-separated list, so either 8 or 9 counts as ended.
                new T_OPTIONSCENTRAL_Service().Add(new T_OPTIONSCENTRAL { COMPANYID = "C01", STRGROUP = "OperTicket", STROPTION = "OP_EndStatu", STRVALUE = "8,9" });
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "ST1", COMPANY_ID = "C01", OP_LK_ID = "OP1" });
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP1", COMPANY_ID = "C01", OP_ST_ID = 5 });
                // ST1 is linked to OP1 through OP_LK_ID. OP1 at status 5 is not in the list, so
                // the check refuses until OP1 reaches 9.
                Assert.Equal("关联的操作票OP1尚未结束", wf.OPStatueToApp("ST1", "C01"));
                OP_OP_TK linked = new OP_OP_TK_Service().GetOne(o => o.OP_OP_ID == "OP1");
                linked.OP_ST_ID = 9;
                new OP_OP_TK_Service().Update(linked);
                Assert.Equal("", wf.OPStatueToApp("ST1", "C01"));
                Assert.Equal("单据号不能为空", wf.OPStatueToApp("", "C01"));
            });
        }

        [Fact]
        public void approval_time_and_running_number()
        {
            Site.Run(() =>
            {
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "ST1", COMPANY_ID = "C01" });
                var wf = new StopsendingInfoWFMethods();
                // STUpdateVT_DT stamps OP_VT_DT on the stored ticket.
                Assert.Equal("", wf.STUpdateVT_DT(new OP_OP_TK_Service().GetOne(o => o.OP_OP_ID == "ST1")));
                Assert.NotNull(new OP_OP_TK_Service().GetOne(o => o.OP_OP_ID == "ST1").OP_VT_DT);
                // UpdateYXId overwrites the number on every call with the next STOP count, so
                // calling it twice gives 000002.
                Assert.Equal("", wf.UpdateYXId("ST1", "C01"));
                Assert.Equal("STOP-000001", new OP_OP_TK_Service().GetOne(o => o.OP_OP_ID == "ST1").OP_OP_YX_ID);
                Assert.Equal("", wf.UpdateYXId("ST1", "C01"));
                Assert.Equal("STOP-000002", new OP_OP_TK_Service().GetOne(o => o.OP_OP_ID == "ST1").OP_OP_YX_ID);
            });
        }

        [Fact]
        public void one_stop_sending_ticket_per_step()
        {
            Site.Run(() =>
            {
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP1", COMPANY_ID = "C01", OP_OP_NM = "停送电", OP_SH_SYS = 7 });
                // Step B is added before step A but has the higher order.
                Plant.Step("OP1", "B", 2, "QF1", "1", "2");
                Plant.Step("OP1", "A", 1, "QS1", "1", "2");
                // One new ticket is created per step, ordered by CMD_ORDER, so the first new id
                // carries step A. Each copies the name and OP_SH_SYS, has OP_OP_TY 1, and holds
                // only its own step.
                Assert.Equal("", new StopsendingInfoWFMethods().ST_AddByIso("OP1", "C01"));
                var tickets = new OP_OP_TK_Service().GetList(o => o.OP_OP_ID != "OP1").OrderBy(o => o.OP_OP_ID).ToList();
                Assert.Equal(new[] { "Q_ST_OP_OP_TK-000001", "Q_ST_OP_OP_TK-000002" }, tickets.Select(o => o.OP_OP_ID));
                Assert.Equal("停送电|7|1", tickets[0].OP_OP_NM + "|" + tickets[0].OP_SH_SYS + "|" + tickets[0].OP_OP_TY);
                Assert.Equal("A", new LK_OP_CMD_Service().GetList(o => o.OP_OP_ID == tickets[0].OP_OP_ID).Single().OP_CMD_DE);
                Assert.Equal("B", new LK_OP_CMD_Service().GetList(o => o.OP_OP_ID == tickets[1].OP_OP_ID).Single().OP_CMD_DE);
                // Each new ticket is started in a PE_Stopsending workflow at node 1.
                var flow = new BrateRex.Qx.ORM.OpenAccess.BaseService<BrateRex.Qx.Workflow.Domain.OA_WORKFLOWINSTANCE>().GetOne(o => o.BUSINESS_ID == tickets[1].OP_OP_ID);
                Assert.Equal("PE_Stopsending|1", flow.ENTITY_ID + "|" + flow.NODE_ID);
            });
        }
    }
}
