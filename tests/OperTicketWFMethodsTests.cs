using System;
using BrateRex.Qx.JSA.Domain;
using BrateRex.Qx.JSA.Service;
using BrateRex.Qx.OperTicket.Domain;
using BrateRex.Qx.OperTicket.HelperInfo;
using BrateRex.Qx.OperTicket.Service;
using Xunit;

namespace BrateRex.Qx.OperTicket.Tests
{
    public class OperTicketWFMethodsTests
    {
        private static OP_OP_TK Ticket(string id)
        {
            return new OP_OP_TK_Service().GetOne(o => o.OP_OP_ID == id);
        }

        [Fact]
        public void W5_refuse_an_incomplete_ticket()
        {
            Site.Run(() =>
            {
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP1", COMPANY_ID = "C01", OP_OP_NM = "任务", OP_OP_ZY = "电气", OP_ST_ID = 1, OP_DO_ID = "U1", OP_ZB_ID = "U2", OP_RA_DT = DateTime.Now, OP_VF_DT = DateTime.Now });
                var wf = new OperTicketWFMethods();
                Assert.Equal("操作小组为空；提交人为空；计划结束时间为空；", wf.OP_CheckTSTypeNull("OP1", "C01"));
                Assert.Equal("操作票OP9不存在", wf.OP_CheckTSTypeNull("OP9", "C01"));
                Assert.Equal("操作票号为空", wf.OP_CheckTSTypeNull("", "C01"));
                Assert.Equal("计划结束时间为空；", wf.OP_CheckStartEndData("OP1", "C01"));
                Assert.Equal("未填写操作指令，请填写完整操作指令！", wf.OP_CheckCMD("OP1", "C01"));
                Assert.Equal("操作人未填写", wf.Check_BeforeFinish("OP1"));

                OP_OP_TK ticket = Ticket("OP1");
                ticket.OP_OP_TM = "一值";
                ticket.OP_RA_ID = "U3";
                ticket.OP_VT_DT = DateTime.Now;
                ticket.OP_DO_US = "U1";
                new OP_OP_TK_Service().Update(ticket);
                LK_OP_CMD step = Plant.Step("OP1", "A", 1, "QF1", "1", "2");
                Assert.Equal("", wf.OP_CheckTSTypeNull("OP1", "C01"));
                Assert.Equal("", wf.OP_CheckStartEndData("OP1", "C01"));
                Assert.Equal("", wf.OP_CheckCMD("OP1", "C01"));
                step.OP_OP_FI = 0;
                new LK_OP_CMD_Service().Update(step);
                Assert.Equal("操作指令未执行完，不能结束该操作票!", wf.Check_BeforeFinish("OP1"));
                step.OP_OP_FI = 1;
                new LK_OP_CMD_Service().Update(step);
                Assert.Equal("", wf.Check_BeforeFinish("OP1"));
            });
        }

        [Fact]
        public void W6_JSA_checks()
        {
            Site.Run(() =>
            {
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP1", COMPANY_ID = "C01" });
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP2", COMPANY_ID = "C01", OP_RA_NO_P = "RA1" });
                new RA_RA_RA_Service().Add(new RA_RA_RA { RA_RA_NO_P = "RA1", COMPANY_ID = "C01" });
                var wf = new OperTicketWFMethods();
                Assert.Equal("操作票未选用JSA", wf.OP_Check_JSA("OP1"));
                Assert.Equal("", wf.OP_Check_JSA("OP2"));
                Assert.Equal("未查询到操作票OP9", wf.OP_Check_JSA("OP9"));
                Assert.Equal("JSA RA1 未评定风险等级", wf.OP_Check_RiskLevel("OP2", "C01"));
                RA_RA_RA jsa = new RA_RA_RA_Service().GetOne(o => o.RA_RA_NO_P == "RA1");
                jsa.RA_RA_FX_DJ = "低";
                new RA_RA_RA_Service().Update(jsa);
                Assert.Equal("JSA RA1 未填写预控措施", wf.OP_Check_RiskLevel("OP2", "C01"));
                new LK_RA_PN_Service().Add(new LK_RA_PN { RA_NO_P = "RA1", CY_PN_NO_P = "P1" });
                Assert.Equal("", wf.OP_Check_RiskLevel("OP2", "C01"));
            });
        }

        [Fact]
        public void W9_who_signs_with_roles_kept_distinct()
        {
            Site.Run(() =>
            {
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP1", COMPANY_ID = "C01", OP_DO_ID = "U1" });
                var wf = new OperTicketWFMethods();
                Assert.Equal("", wf.OP_UpdateJHUser("OP1", "C01", "U2"));
                Assert.Equal("同一人员不能同时担任两个角色", wf.OP_UpdateZBUser_SJA("OP1", "C01", "U2"));
                Assert.Null(Ticket("OP1").OP_ZB_ID);
                Assert.Equal("", wf.OP_UpdateZBUser_SJA("OP1", "C01", "U3"));
                Assert.Equal("同一人员不能同时担任两个角色", wf.OP_UpdateJHUser_SJA("OP1", "C01", "U1"));
                Assert.Equal("", wf.OP_UpdateJHUser_SJA("OP1", "C01", "U4"));
                Assert.Equal("", wf.OP_UpdateZZTime("OP1", "C01", "U5"));
                Assert.Equal("", wf.OP_UpdateFLUser("OP1", "C01", "U6"));
                OP_OP_TK ticket = Ticket("OP1");
                Assert.Equal("U4|U3|U5|U6", ticket.OP_JH_ID + "|" + ticket.OP_ZB_ID + "|" + ticket.OP_ZZ_ID + "|" + ticket.OP_FL_ID);
                Assert.NotNull(ticket.OP_ZZ_DT);
                Assert.Equal("", wf.OP_UpdateZZTime_SJA("OP1", "C01", "U5"));
                Assert.Equal("", wf.OP_CheckPerson(ticket));
                Assert.Equal("", wf.OP_UpdateZBUser("OP1", "C01", "U1"));
                Assert.Equal("同一人员不能同时担任两个角色", wf.OP_CheckPerson(Ticket("OP1")));
                Assert.Equal("同一人员不能同时担任两个角色", wf.OP_UpdateZZTime_SJA("OP1", "C01", "U5"));
                Assert.Equal("操作票OP9不存在", wf.OP_UpdateJHUser("OP9", "C01", "U2"));
            });
        }

        [Fact]
        public void W10_stamp_start_and_end()
        {
            Site.Run(() =>
            {
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP1", COMPANY_ID = "C01" });
                var wf = new OperTicketWFMethods();
                DateTime before = DateTime.Now.AddSeconds(-1);
                Assert.Equal("", wf.OP_FillInStartTime("OP1", "C01"));
                Assert.Equal("", wf.OP_FillInEndTime("OP1", "C01"));
                Assert.True(Ticket("OP1").OP_VF_DT >= before);
                Assert.True(Ticket("OP1").OP_VT_DT >= Ticket("OP1").OP_VF_DT);
                Assert.Equal("操作票OP9不存在", wf.OP_FillInEndTime("OP9", "C01"));
            });
        }

        [Fact]
        public void W11_limit_operator_changes()
        {
            Site.Run(() =>
            {
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP1", COMPANY_ID = "C01" });
                var wf = new OperTicketWFMethods();
                for (int i = 0; i < 3; i++)
                {
                    Assert.Equal("", wf.OP_ChangeOperator("OP1", "C01"));
                    Assert.Equal("", wf.OP_UpdateChangeNumber("OP1", "C01", "U1"));
                }
                Assert.Equal("已变更了三次操作人，不能再变更操作人了！", wf.OP_ChangeOperator("OP1", "C01"));
                Assert.Equal("", wf.OP_OperatorStatus("OP1", "C01"));
                OP_OP_TK ticket = Ticket("OP1");
                ticket.OP_DL_ID = 1;
                new OP_OP_TK_Service().Update(ticket);
                Assert.Equal("操作票已手机端下载，必须上传后才可变更负责人！", wf.OP_OperatorStatus("OP1", "C01"));
            });
        }
    }
}
