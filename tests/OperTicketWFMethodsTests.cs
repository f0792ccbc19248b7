/*
 * Tests the operator-ticket workflow hooks on OperTicketWFMethods. Each test seeds tickets,
 * command steps, users and options through the services inside Site.Run, calls one or more hooks,
 * and compares the returned message. An empty string means the check passed; any other text is the
 * message the workflow would show. Tests that care about what a hook wrote reload the ticket with
 * Ticket rather than trusting the object they passed in. Option rows in group OperTicket for
 * company C01 switch hooks onto other branches, so they must be added before the call they affect.
 */
using System;
using BrateRex.Qx.JSA.Domain;
using BrateRex.Qx.JSA.Service;
using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.IsoCert.Service;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.Module.Common.Service;
using BrateRex.Qx.Permit.Domain;
using BrateRex.Qx.Permit.Serivce;
using System.Linq;
using BrateRex.Qx.OperTicket.Domain;
using BrateRex.Qx.OperTicket.HelperInfo;
using BrateRex.Qx.OperTicket.Service;
using BrateRex.Qx.Together;
using Xunit;

namespace BrateRex.Qx.OperTicket.Tests
{
    public class OperTicketWFMethodsTests
    {
        /// <summary>
        /// Reads the ticket back through a fresh service, so assertions see what the hooks stored
        /// rather than an object held by the test.
        /// </summary>
        private static OP_OP_TK Ticket(string id)
        {
            return new OP_OP_TK_Service().GetOne(o => o.OP_OP_ID == id);
        }

        [Fact]
        public void refuse_an_incomplete_ticket()
        {
            Site.Run(() =>
            {
                // The ticket has a performer, a ZB user and both dates, but no team, no raiser and
                // no OP_VT_DT. Those three gaps are exactly the three messages expected next,
                // joined in that fixed order with each one ending in its separator.
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP1", COMPANY_ID = "C01", OP_OP_NM = "任务", OP_OP_ZY = "电气", OP_ST_ID = 1, OP_DO_ID = "U1", OP_ZB_ID = "U2", OP_RA_DT = DateTime.Now, OP_VF_DT = DateTime.Now });
                var wf = new OperTicketWFMethods();
                Assert.Equal("操作小组为空；提交人为空；计划结束时间为空；", wf.OP_CheckTSTypeNull("OP1", "C01"));
                // An unknown id or an empty id returns a single message with no trailing
                // separator, unlike the accumulated field list.
                Assert.Equal("操作票OP9不存在", wf.OP_CheckTSTypeNull("OP9", "C01"));
                Assert.Equal("操作票号为空", wf.OP_CheckTSTypeNull("", "C01"));
                Assert.Equal("计划结束时间为空；", wf.OP_CheckStartEndData("OP1", "C01"));
                // No command step exists yet, so the command check fails. The finish check fails
                // on the empty OP_DO_US before it ever looks at steps.
                Assert.Equal("未填写操作指令，请填写完整操作指令！", wf.OP_CheckCMD("OP1", "C01"));
                Assert.Equal("操作人未填写", wf.Check_BeforeFinish("OP1"));

                OP_OP_TK ticket = Ticket("OP1");
                ticket.OP_OP_TM = "一值";
                ticket.OP_RA_ID = "U3";
                ticket.OP_VT_DT = DateTime.Now;
                ticket.OP_DO_US = "U1";
                // Setting OP_OP_TM, OP_RA_ID and OP_VT_DT clears the three field messages, and
                // OP_DO_US clears the operator message. The update must be saved, because the
                // hooks reread the stored row.
                new OP_OP_TK_Service().Update(ticket);
                // One stored step for OP1 is enough to satisfy OP_CheckCMD. The returned row is
                // kept so its finished flag can be toggled below.
                LK_OP_CMD step = Plant.Step("OP1", "A", 1, "QF1", "1", "2");
                Assert.Equal("", wf.OP_CheckTSTypeNull("OP1", "C01"));
                Assert.Equal("", wf.OP_CheckStartEndData("OP1", "C01"));
                Assert.Equal("", wf.OP_CheckCMD("OP1", "C01"));
                // OP_OP_FI 0 leaves the step unfinished, which blocks closing the ticket. Setting
                // it back to 1 lets Check_BeforeFinish pass.
                step.OP_OP_FI = 0;
                new LK_OP_CMD_Service().Update(step);
                Assert.Equal("操作指令未执行完，不能结束该操作票!", wf.Check_BeforeFinish("OP1"));
                step.OP_OP_FI = 1;
                new LK_OP_CMD_Service().Update(step);
                Assert.Equal("", wf.Check_BeforeFinish("OP1"));
            });
        }

        [Fact]
        public void JSA_checks()
        {
            Site.Run(() =>
            {
                // OP1 has no OP_RA_NO_P, so it reports that no JSA was chosen. OP2 points at RA1,
                // which exists for the same company.
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP1", COMPANY_ID = "C01" });
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP2", COMPANY_ID = "C01", OP_RA_NO_P = "RA1" });
                new RA_RA_RA_Service().Add(new RA_RA_RA { RA_RA_NO_P = "RA1", COMPANY_ID = "C01" });
                var wf = new OperTicketWFMethods();
                Assert.Equal("操作票未选用JSA", wf.OP_Check_JSA("OP1"));
                Assert.Equal("", wf.OP_Check_JSA("OP2"));
                Assert.Equal("未查询到操作票OP9", wf.OP_Check_JSA("OP9"));
                // The risk check tests the level first and the control measures second. An
                // RA_RA_FX_DJ value moves it on to the measures message, and one LK_RA_PN row for
                // RA1 clears it.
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
        public void who_signs_with_roles_kept_distinct()
        {
            Site.Run(() =>
            {
                // OP_DO_ID U1 is the only role filled at the start. It takes part in the
                // distinct-role checks below.
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP1", COMPANY_ID = "C01", OP_DO_ID = "U1" });
                var wf = new OperTicketWFMethods();
                // The plain update writes U2 as JH user without any role check. The _SJA variants
                // then refuse anyone who already holds another role on the ticket.
                Assert.Equal("", wf.OP_UpdateJHUser("OP1", "C01", "U2"));
                Assert.Equal("同一人员不能同时担任两个角色", wf.OP_UpdateZBUser_SJA("OP1", "C01", "U2"));
                // A refused assignment writes nothing, so OP_ZB_ID stays null.
                Assert.Null(Ticket("OP1").OP_ZB_ID);
                Assert.Equal("", wf.OP_UpdateZBUser_SJA("OP1", "C01", "U3"));
                // U1 is refused because it is already the performer. U4 is accepted and replaces
                // U2 as JH user, which also frees U2.
                Assert.Equal("同一人员不能同时担任两个角色", wf.OP_UpdateJHUser_SJA("OP1", "C01", "U1"));
                Assert.Equal("", wf.OP_UpdateJHUser_SJA("OP1", "C01", "U4"));
                // OP_UpdateZZTime also stamps OP_ZZ_DT, as the NotNull assertion after the
                // read-back shows.
                Assert.Equal("", wf.OP_UpdateZZTime("OP1", "C01", "U5"));
                Assert.Equal("", wf.OP_UpdateFLUser("OP1", "C01", "U6"));
                OP_OP_TK ticket = Ticket("OP1");
                Assert.Equal("U4|U3|U5|U6", ticket.OP_JH_ID + "|" + ticket.OP_ZB_ID + "|" + ticket.OP_ZZ_ID + "|" + ticket.OP_FL_ID);
                Assert.NotNull(ticket.OP_ZZ_DT);
                // Re-assigning U5 to the role it already holds is not a clash.
                Assert.Equal("", wf.OP_UpdateZZTime_SJA("OP1", "C01", "U5"));
                Assert.Equal("", wf.OP_CheckPerson(ticket));
                // The unchecked ZB update lets U1 hold two roles. After that, OP_CheckPerson and
                // even the same U5 _SJA call report the clash, because they judge the whole ticket
                // and not just the incoming user.
                Assert.Equal("", wf.OP_UpdateZBUser("OP1", "C01", "U1"));
                Assert.Equal("同一人员不能同时担任两个角色", wf.OP_CheckPerson(Ticket("OP1")));
                Assert.Equal("同一人员不能同时担任两个角色", wf.OP_UpdateZZTime_SJA("OP1", "C01", "U5"));
                Assert.Equal("操作票OP9不存在", wf.OP_UpdateJHUser("OP9", "C01", "U2"));
            });
        }

        [Fact]
        public void stamp_start_and_end()
        {
            Site.Run(() =>
            {
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP1", COMPANY_ID = "C01" });
                var wf = new OperTicketWFMethods();
                // One second of slack keeps the lower bound below the stamp written by
                // OP_FillInStartTime, even across clock granularity.
                DateTime before = DateTime.Now.AddSeconds(-1);
                Assert.Equal("", wf.OP_FillInStartTime("OP1", "C01"));
                Assert.Equal("", wf.OP_FillInEndTime("OP1", "C01"));
                // The start hook writes OP_VF_DT and the end hook writes OP_VT_DT. Because end
                // runs after start, its stamp is not earlier.
                Assert.True(Ticket("OP1").OP_VF_DT >= before);
                Assert.True(Ticket("OP1").OP_VT_DT >= Ticket("OP1").OP_VF_DT);
                Assert.Equal("操作票OP9不存在", wf.OP_FillInEndTime("OP9", "C01"));
            });
        }

        [Fact]
        public void limit_operator_changes()
        {
            Site.Run(() =>
            {
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP1", COMPANY_ID = "C01" });
                var wf = new OperTicketWFMethods();
                // Each round checks first and then records the change with OP_UpdateChangeNumber.
                // After three recorded changes the fourth check refuses.
                for (int i = 0; i < 3; i++)
                {
                    Assert.Equal("", wf.OP_ChangeOperator("OP1", "C01"));
                    Assert.Equal("", wf.OP_UpdateChangeNumber("OP1", "C01", "U1"));
                }
                Assert.Equal("已变更了三次操作人，不能再变更操作人了！", wf.OP_ChangeOperator("OP1", "C01"));
                // The change count does not affect OP_OperatorStatus. Only OP_DL_ID 1, which marks
                // a handset download, makes it refuse.
                Assert.Equal("", wf.OP_OperatorStatus("OP1", "C01"));
                OP_OP_TK ticket = Ticket("OP1");
                ticket.OP_DL_ID = 1;
                new OP_OP_TK_Service().Update(ticket);
                Assert.Equal("操作票已手机端下载，必须上传后才可变更负责人！", wf.OP_OperatorStatus("OP1", "C01"));
            });
        }

        /// <summary>
        /// Stores a company C01 setting in group OperTicket under the given option name, which the
        /// hooks look up by that name.
        /// </summary>
        private static void Option(string name, string value)
        {
            new T_OPTIONSCENTRAL_Service().Add(new T_OPTIONSCENTRAL { COMPANYID = "C01", STRGROUP = "OperTicket", STROPTION = name, STRVALUE = value });
        }

        [Fact]
        public void equipment_to_its_target_states_when_a_ticket_ends()
        {
            Site.Run(() =>
            {
                Plant.Seed();
                // QS1 goes from 1 to 2, while QF1's step keeps start and target equal at 1.
                Plant.Step("OP1", "A", 1, "QS1", "1", "2");
                Plant.Step("OP1", "B", 2, "QF1", "1", "1");
                // Each equipment's EQ_MA_EL_ST takes its step's target. Only QS1 leaves a
                // PA_EQSTATUS row, holding old 1 and new 2; the unchanged QF1 logs nothing, which
                // Single proves.
                new OperTicketWFMethods().UpdateEquipmentStWhenEnd("OP1", "C01");
                Assert.Equal(2, new CM_EQ_MA_Service().GetOne("QS1", "C01").EQ_MA_EL_ST);
                Assert.Equal(1, new CM_EQ_MA_Service().GetOne("QF1", "C01").EQ_MA_EL_ST);
                PA_EQSTATUS logged = new PA_EQSTATUS_Service().GetList(o => true).Single();
                Assert.Equal("QS1|1|2", logged.EQUIPID + "|" + logged.OLDSTATUS + "|" + logged.NEWSTATUS);
            });
        }

        [Fact]
        public void running_numbers()
        {
            Site.Run(() =>
            {
                var tickets = new OP_OP_TK_Service();
                // OP1 and OP2 carry identical numbering fields, so every scheme below gives them
                // the same prefix and one shared counter. OP3 carries none of these fields.
                foreach (string id in new[] { "OP1", "OP2" })
                    tickets.Add(new OP_OP_TK { OP_OP_ID = id, COMPANY_ID = "C01", OP_OP_NM = "任务", OP_TY_ID = "R", OP_RO_ID = "RO1", OP_OP_ZY = "DQ", OP_OP_JZ = "2", OP_OP_XK = "L3" });
                tickets.Add(new OP_OP_TK { OP_OP_ID = "OP3", COMPANY_ID = "C01", OP_OP_NM = "任务" });
                var wf = new OperTicketWFMethods();
                System.Func<string, string> number = id => new OP_OP_TK_Service().GetOne(o => o.OP_OP_ID == id).OP_OP_YX_ID;

                Assert.Equal("", wf.Check_AfterRaised("PE_OperTicket", "OP1"));
                Assert.Equal("", wf.Check_AfterRaised("PE_OperTicket", "OP2"));
                // This scheme gives OP_OP_TK_ + OP_RO_ID + _ + OP_OP_ZY + - + a six-digit count,
                // so the second ticket with the same prefix gets 000002.
                Assert.Equal("OP_OP_TK_RO1_DQ-000001", number("OP1"));
                Assert.Equal("OP_OP_TK_RO1_DQ-000002", number("OP2"));
                Assert.Equal("专业或岗位为空", wf.Check_AfterRaised("PE_OperTicket", "OP3"));

                // This scheme joins OP_OP_JZ 2, OP_OP_XK L3, OP_TY_ID R and OP_OP_ZY DQ. The count
                // restarts at 000001 because the prefix is new.
                Assert.Equal("", wf.OP_CreateOPNB("OP1"));
                Assert.Equal("OP_OP_TK_2_L3_R_DQ-000001", number("OP1"));
                Assert.Equal("机组为空", wf.OP_CreateOPNB("OP3"));

                // The specialty-only scheme gives OP_OP_TK_DQ-000001. Once OP_Rec_YXID_ZY is set
                // to RG, a DQ ticket is numbered under Other instead.
                Assert.Equal("", wf.OP_CreateOPZY("OP1"));
                Assert.Equal("OP_OP_TK_DQ-000001", number("OP1"));
                Option("OP_Rec_YXID_ZY", "RG");
                Assert.Equal("", wf.OP_CreateOPZY("OP2"));
                Assert.Equal("OP_OP_TK_Other-000001", number("OP2"));

                // Specialty then unit gives OP_OP_TK_DQ_2-000001.
                Assert.Equal("", wf.OP_CreateZYandJZ("OP1"));
                Assert.Equal("OP_OP_TK_DQ_2-000001", number("OP1"));

                Assert.Equal("", wf.OP_CreatByXKonCode("OP1"));
                // This scheme puts OP_OP_XK first, then the table name with ZHY and today's
                // two-digit day of month, then the count.
                Assert.Equal("L3-OP_OP_TK_ZHY" + System.DateTime.Now.Day.ToString("00") + "-000001", number("OP1"));
                Assert.Equal("负荷号为空", wf.OP_CreatByXKonCode("OP3"));

                // CreateOperTicketNoByJZType leaves an existing number alone. Only after
                // OP_OP_YX_ID is cleared does it write its own R2-2.
                Assert.Equal("", wf.CreateOperTicketNoByJZType("OP2", "C01"));
                Assert.Equal("OP_OP_TK_Other-000001", number("OP2"));
                OP_OP_TK second = tickets.GetOne(o => o.OP_OP_ID == "OP2");
                second.OP_OP_YX_ID = null;
                tickets.Update(second);
                Assert.Equal("", wf.CreateOperTicketNoByJZType("OP2", "C01"));
                Assert.Equal("R2-2", number("OP2"));
            });
        }

        [Fact]
        public void equipment_and_isolation_checks()
        {
            Site.Run(() =>
            {
                Plant.Seed();
                // Reign 1 turns on the reset-position check used by OP_Check_EQReign.
                Option("Reign", "1");
                Plant.Step("OP1", "A", 1, "QS1", "1", "2");
                LK_OP_CMD step = Plant.Step("OP1", "B", 2, "QF1", "1", "2");
                var wf = new OperTicketWFMethods();
                // The check passes while no step names a HA_EQ_ID.
                Assert.Equal("", wf.OP_Check_EQReign("OP1", "C01"));
                step.HA_EQ_ID = "QF1";
                new LK_OP_CMD_Service().Update(step);
                CM_EQ_MA breaker = new CM_EQ_MA_Service().GetOne("QF1", "C01");
                breaker.EQ_MA_EL_ST = 2;
                new CM_EQ_MA_Service().Update(breaker);
                // With step B's HA_EQ_ID set to QF1 and the breaker at state 2, the check reports
                // QF1 with its description as not reset. Each entry ends in CRLF.
                Assert.Equal("设备【QF1】【1号开关】不在复位状态\r\n", wf.OP_Check_EQReign("OP1", "C01"));

                // IC1 is a C01 isolation card in state 3, with a point on QS1 whose original state
                // is 1.
                new SA_SA_IC_Service().Add(new SA_SA_IC { SA_IC_NO_P = "IC1", COMPANY_ID = "C01", SA_IC_ST = 3 });
                new LK_IC_IS_Service("C01").Add(new LK_IC_IS { IC_IS_IC_NO = "IC1", IC_IS_PO_NO = "QS1", IC_FR_ST = "1", IC_IS_ST = "1" });
                // Company C02's card on the same equipment number is none of this ticket's business.
                new SA_SA_IC_Service().Add(new SA_SA_IC { SA_IC_NO_P = "IC2", COMPANY_ID = "C02", SA_IC_ST = 3 });
                new LK_IC_IS_Service("C02").Add(new LK_IC_IS { IC_IS_IC_NO = "IC2", IC_IS_PO_NO = "QS1", IC_FR_ST = "1", IC_IS_ST = "1" });
                new T_OPTIONSCENTRAL_Service().Add(new T_OPTIONSCENTRAL { COMPANYID = "C02", STRGROUP = "OperTicket", STROPTION = "OP_Phone_ICST2", STRVALUE = "3" });
                // Without C01's own OP_Phone_ICST2 option, the download check passes. The C02
                // option and C02 card are ignored.
                Assert.Equal("", wf.OP_Before_Download("OP1", "C01"));
                Option("OP_Phone_ICST2", "3");
                // Once C01's OP_Phone_ICST2 equals the card state 3, the check compares step A's
                // target state on QS1 with the isolation point's original state. It reports the
                // mismatch, naming the step, the target state, the card and the original state.
                Assert.Equal("指令A,“A”,目标状态：检修，隔离点IC1，原始状态：运行，不一致；", wf.OP_Before_Download("OP1", "C01"));
            });
        }

        [Fact]
        public void linked_permit_book_record()
        {
            Site.Run(() =>
            {
                new C_USER_Service().Add(new C_USER { US_CODE = "U1", US_NAME = "李四", US_COMPANY = "C01" });
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP1", COMPANY_ID = "C01", OP_OP_NM = "任务", OP_DO_ID = "U1" });
                var wf = new OperTicketWFMethods();
                // The second call with status 4 updates the same SA_PE_LI row instead of adding
                // one, as Single shows. The responsible name is looked up from C_USER by OP_DO_ID.
                Assert.Equal("", wf.Add_OperTicketBook("OP1", "3", "C01"));
                Assert.Equal("", wf.Add_OperTicketBook("OP1", "4", "C01"));
                SA_PE_LI book = new SA_PE_LI_Service().GetList(o => true).Single();
                Assert.Equal("OP1|4|任务|李四", book.SD_NO + "|" + book.SD_STATUS + "|" + book.SD_TITLE + "|" + book.SD_GZFZ_USER);
            });
        }

        [Fact]
        public void choose_the_next_branch()
        {
            Site.Run(() =>
            {
                // OP_TSTypeId marks TS as the type that sends OP1 down branch 1. OP2, which has no
                // type, gets 0.
                Option("OP_TSTypeId", "TS");
                Option("OP_EndStatu", "9");
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP1", COMPANY_ID = "C01", OP_TY_ID = "TS", OP_OP_ZY = "DQ", OP_TP_ID = "TP1", OP_OP_CP = 2, OP_ST_ID = 1 });
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP2", COMPANY_ID = "C01", OP_ST_ID = 1 });
                var wf = new OperTicketWFMethods();
                Assert.Equal("1|0", wf.ShowNextNodeByOPType("PE_OperTicket", "", "C01", "OP1") + "|" + wf.ShowNextNodeByOPType("PE_OperTicket", "", "C01", "OP2"));
                // The type and specialty routers return the ticket's own value, or empty when it
                // is unset. The template router returns 1 when OP_TP_ID is set, and the copy
                // router returns OP_OP_CP or 0.
                Assert.Equal("TS|", wf.ShowNextNodeByOPSType("PE_OperTicket", "", "C01", "OP1") + "|" + wf.ShowNextNodeByOPSType("PE_OperTicket", "", "C01", "OP2"));
                Assert.Equal("DQ|", wf.ShowNextNodeByOPSZY("PE_OperTicket", "", "C01", "OP1") + "|" + wf.ShowNextNodeByOPSZY("PE_OperTicket", "", "C01", "OP2"));
                Assert.Equal("1|0", wf.OP_ShowOPByTemplate("PE_OperTicket", "", "C01", "OP1") + "|" + wf.OP_ShowOPByTemplate("PE_OperTicket", "", "C01", "OP2"));
                Assert.Equal("2|0", wf.OP_CopyChooseRoute("PE_OperTicket", "", "C01", "OP1") + "|" + wf.OP_CopyChooseRoute("PE_OperTicket", "", "C01", "OP2"));
                Assert.Equal("操作票OP9不存在", wf.OP_ShowOPByTemplate("PE_OperTicket", "", "C01", "OP9"));

                Plant.Step("OP1", "A", 1, "QF1", "1", "2");
                // OP_ShowNextByID returns 1 while OP1 alone has a step on QF1. It returns 0 once
                // OP2, which is not at the end status 9, also has a step on that equipment.
                Assert.Equal("1", wf.OP_ShowNextByID("OP1"));
                Plant.Step("OP2", "B", 1, "QF1", "2", "1");
                Assert.Equal("0", wf.OP_ShowNextByID("OP1"));
            });
        }

        [Fact]
        public void approvers_for_the_next_node_as_JSON()
        {
            Site.Run(() =>
            {
                // U1 and U2 are in group 5, and only U1 has specialty DQ and post RO1. U3 is in no
                // group and never appears.
                new C_USER_Service().Add(new C_USER { US_CODE = "U1", US_NAME = "李四", US_COMPANY = "C01", US_PEZY_ID = "DQ" });
                new C_USER_Service().Add(new C_USER { US_CODE = "U2", US_NAME = "王五", US_COMPANY = "C01" });
                new C_USER_Service().Add(new C_USER { US_CODE = "U3", US_NAME = "赵六", US_COMPANY = "C01" });
                foreach (string user in new[] { "U1", "U2" })
                    new BrateRex.Qx.ORM.OpenAccess.BaseService<LK_US_GR>().Add(new LK_US_GR { US_GR_GR_ID = "5", US_GR_US_ID = user, COMPANYID = "C01" });
                new LU_SA_ZY_Service().Add(new LU_SA_ZY { LU_CODE = "DQ", LU_DESC = "电气", COMPANYID = "C01", DELETEFLAG = 0 });
                new LU_PE_RO_Service().Add(new LU_PE_RO { PE_RO_ID = "RO1", PE_RO_DE = "值长", COMPANYID = "C01", ORDER_ID = 1 });
                new LK_US_ST_Service().Add(new LK_US_ST { US_ST_ST_ID = "RO1", US_ST_US_ID = "U1", COMPANYID = "C01" });
                // Node 2 of PE_OperTicket names group 5 as its approvers. The ticket's OP_OP_XK
                // RO1 selects the post.
                new LU_GN_ST_Service().Add(new LU_GN_ST { SYS_ID = "C01", GN_ST_EN = "PE_OperTicket", GN_ST_ST_P = 2, GN_ST_DE = "审核", GN_AP_RL = "5" });
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP1", COMPANY_ID = "C01", OP_OP_XK = "RO1" });
                WFHelper.StartNew("PE_OperTicket", "OP1", true, "C01", "U001", null, "任务");
                var wf = new OperTicketWFMethods();

                // Only group-5 members who hold the ticket's post are listed, grouped under the
                // post description. AppUsers holds code, name and specialty; Specialty holds code
                // and description joined by a bar.
                Assert.Equal("[{\"GroupName\":\"值长\",\"AppUsers\":\"U1,李四,DQ\",\"Specialty\":\"DQ|电气\"}]", wf.SetAppUserWithOP("PE_OperTicket", "OP1", "2", null));
                // The specialty list shows every group-5 member. A user with no post falls under a
                // separate group that comes first.
                Assert.Equal("[{\"GroupName\":\"其他\",\"AppUsers\":\"U2,王五,\",\"Specialty\":\"\"},{\"GroupName\":\"值长\",\"AppUsers\":\"U1,李四,DQ\",\"Specialty\":\"DQ|电气\"}]",
                    wf.GetZYUserForWorkFlow("PE_OperTicket", "OP1", "2", "C01"));
                // Returns the user who started the flow, U001, with an empty group name.
                Assert.Equal("[{\"GroupName\":\"\",\"AppUsers\":\"U001,张三,\",\"Specialty\":\"\"}]", wf.SetAppUserWithLoginUserID("PE_OperTicket", "OP1", "2", "C01"));
                Assert.Equal(new[] { "U1", "U2" }, wf.GetUserListWithJueShe("5", "C01").Select(u => u.US_CODE).OrderBy(c => c));
                // An unknown group gives null rather than an empty list. A node with no approver
                // row gives an empty JSON array.
                Assert.Null(wf.GetUserListWithJueShe("x", "C01"));
                Assert.Equal("[]", wf.SetAppUserWithOP("PE_OperTicket", "OP1", "9", "C01"));
            });
        }

        [Fact]
        public void clash_with_other_open_tickets()
        {
            Site.Run(() =>
            {
                Option("OP_EndStatu", "9");
                Option("Executing", "5");
                // OP3 is at the end status 9, so its step on QF1 does not clash with OP1.
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP1", COMPANY_ID = "C01", OP_ST_ID = 1 });
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP2", COMPANY_ID = "C01", OP_ST_ID = 3 });
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP3", COMPANY_ID = "C01", OP_ST_ID = 9 });
                Plant.Step("OP1", "A", 1, "QF1", "1", "2");
                Plant.Step("OP3", "C", 1, "QF1", "2", "1");
                var wf = new OperTicketWFMethods();
                Assert.Equal("", wf.OP_ZL_SB_VerifyInitial("OP1"));
                Plant.Step("OP2", "B", 1, "QF1", "2", "1");
                // OP2 at state 3 is open, so OP_ZL_SB_VerifyInitial names it. OP_ZL_SB_Verify
                // counts only tickets at the Executing status 5, so it passes until OP2 is moved
                // there.
                Assert.Equal("操作票OP2正在操作设备【QF1】", wf.OP_ZL_SB_VerifyInitial("OP1"));
                Assert.Equal("", wf.OP_ZL_SB_Verify("OP1"));
                OP_OP_TK other = Ticket("OP2");
                other.OP_ST_ID = 5;
                new OP_OP_TK_Service().Update(other);
                Assert.Equal("操作票OP2正在操作设备【QF1】", wf.OP_ZL_SB_Verify("OP1"));
            });
        }

        [Fact]
        public void shift_log_entries()
        {
            Site.Run(() =>
            {
                // T1 maps to unit 02 and T9 to 09. All three shifts belong to T1.
                Oracle.StandIn.OracleDatabase.Execute("INSERT INTO lu_retype (ty_no, ty_unit) VALUES ('T1', '02')");
                Oracle.StandIn.OracleDatabase.Execute("INSERT INTO lu_retype (ty_no, ty_unit) VALUES ('T9', '09')");
                foreach (string shift in new[] { "S07", "S09", "S08" })
                    Oracle.StandIn.OracleDatabase.Execute("INSERT INTO c_shiftinfo (si_code, si_retype) VALUES (@p0, 'T1')", shift);
                new CM_EQ_MA_Service().Add(new CM_EQ_MA { EQ_MA_NO_P = "QF1", COMPANY_ID = "C01", EQ_MA_DE = "1号开关" });
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP1", COMPANY_ID = "C01", OP_OP_NM = "张三's 任务", OP_EQ_NO = "QF1", OP_OP_JZ = "2" });
                var wf = new OperTicketWFMethods();
                System.DateTime before = System.DateTime.Now.AddSeconds(-2);

                // Each hook writes one C_RECORD row. The rows are read back in insert order.
                Assert.Equal("", wf.AddDutyLog("OP1", "C01"));
                Assert.Equal("", wf.AddEndDutyLog("OP1", "C01"));
                var rows = Oracle.StandIn.OracleDatabase.Query("SELECT re_sicode, re_content, re_unit, re_raiser, re_time, re_event FROM C_RECORD ORDER BY rowid").Rows;
                Assert.Equal(2, rows.Count);
                // The start row takes shift S09, unit 02 from T1, raiser U001 and event 066. Its
                // content joins the ticket id, the equipment description and the ticket name, and
                // the apostrophe in the name survives the write.
                Assert.Equal("S09|操作票：发出 OP1 1号开关 张三's 任务|02|U001|066", rows[0][0] + "|" + rows[0][1] + "|" + rows[0][2] + "|" + rows[0][3] + "|" + rows[0][5]);
                Assert.Equal("操作票：执行 OP1 1号开关 张三's 任务 完毕。", rows[1][1]);
                Assert.InRange(System.Convert.ToDateTime(rows[0][4]), before, System.DateTime.Now.AddSeconds(2));

                // TmCode maps 0 to 08, 3 to 03, 8 to 13 and 9 to 14, and any other input to an
                // empty string.
                Assert.Equal("08|03|13|14|", wf.TmCode("0") + "|" + wf.TmCode("3") + "|" + wf.TmCode("8") + "|" + wf.TmCode("9") + "|" + wf.TmCode("X"));
            });
        }
    }
}
