/*
 * Tests OPHelper against a seeded database. Each body runs inside Site.Run, adds only the rows its
 * case needs through the BaseService subclasses or through Plant.Seed and Plant.Step, then checks
 * what the helper binds into RadComboBox controls, returns as a message or writes back. Messages
 * are compared literally and an empty string means success, so rewording a message fails a test.
 * Steps and Texts flatten the results, so a whole order or list is checked in one assertion.
 */
using System.Linq;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.Module.Common.Service;
using BrateRex.Qx.OperTicket.Domain;
using BrateRex.Qx.OperTicket.HelperInfo;
using BrateRex.Qx.OperTicket.Service;
using BrateRex.Qx.VPP.Domain;
using BrateRex.Qx.VPP.Service;
using Telerik.Web.UI;
using Xunit;

namespace BrateRex.Qx.OperTicket.Tests
{
    public class OPHelperTests
    {
        /// <summary>
        /// Returns the item texts in list order, so one assertion covers both content and order,
        /// including a leading blank item.
        /// </summary>
        private static string[] Texts(RadComboBox box)
        {
            return box.Items.Select(i => i.Text).ToArray();
        }

        /// <summary>
        /// Pick lists must keep only the company's rows; C02's verb and the deleted type are seeded
        /// to prove that they drop out.
        /// </summary>
        [Fact]
        public void pick_lists_of_the_company()
        {
            Site.Run(() =>
            {
                new LU_OP_VB_Service().Add(new LU_OP_VB { OP_VB_ID = "VB1", OP_VB_NM = "拉开", COMPANY_ID = "C01" });
                new LU_OP_VB_Service().Add(new LU_OP_VB { OP_VB_ID = "VB9", OP_VB_NM = "其他公司", COMPANY_ID = "C02" });
                new CM_EQ_TY_Service().Add(new CM_EQ_TY { EQ_TY_TY_P = "KG", EQ_TY_DE = "开关", COMPANY_ID = "C01", DELETEFLAG = 0 });
                // DELETEFLAG 1 marks a type that must not be offered.
                new CM_EQ_TY_Service().Add(new CM_EQ_TY { EQ_TY_TY_P = "OLD", EQ_TY_DE = "已删除", COMPANY_ID = "C01", DELETEFLAG = 1 });
                // Inserted as 2 before 1, so the expected 编辑, 执行 order proves the list is sorted
                // by OP_ST_OR and not by insertion.
                new LU_OP_ST_Service().Add(new LU_OP_ST { OP_ST_ID = "2", OP_ST_NM = "执行", COMPANY_ID = "C01", OP_ST_OR = 2 });
                new LU_OP_ST_Service().Add(new LU_OP_ST { OP_ST_ID = "1", OP_ST_NM = "编辑", COMPANY_ID = "C01", OP_ST_OR = 1 });
                new LU_OP_RO_Service().Add(new LU_OP_RO { OP_RO_ID = "RO1", OP_RO_DE = "值长", COMPANYID = "C01" });

                var vb = new RadComboBox();
                OPHelper.BindOP_VB(vb, false, "C01");
                Assert.Equal(new[] { "拉开" }, Texts(vb));
                Assert.Equal("VB1", vb.Items[0].Value);
                var ty = new RadComboBox();
                // With the flag true, a (无) item comes first with a null Value, so choosing it
                // selects nothing.
                OPHelper.BindEQ_TY(ty, true, "C01");
                Assert.Equal(new[] { "(无)", "开关" }, Texts(ty));
                Assert.Null(ty.Items[0].Value);
                var st = new RadComboBox();
                new OPHelper().BindCMD_ST(st, true, "C01");
                Assert.Equal(new[] { "(无)", "编辑", "执行" }, Texts(st));
                var ro = new RadComboBox();
                // LU_OP_RO names its company column COMPANYID, not COMPANY_ID, yet it is filtered
                // the same way.
                OPHelper.BindOP_RO(ro, false, "C01");
                Assert.Equal("RO1", ro.Items.Single().Value);
            });
        }

        [Fact]
        public void pick_lists_that_follow_the_equipment_type()
        {
            Site.Run(() =>
            {
                new LU_OP_VB_Service().Add(new LU_OP_VB { OP_VB_ID = "VB1", OP_VB_NM = "拉开", COMPANY_ID = "C01" });
                new LU_OP_VB_Service().Add(new LU_OP_VB { OP_VB_ID = "VB2", OP_VB_NM = "合上", COMPANY_ID = "C01" });
                // Only VB2 is linked to type KG, so VB1 must not be offered even though it belongs
                // to C01.
                new LK_EQ_TY_VB_Service().Add(new LK_EQ_TY_VB { TY_VB_TY_ID = "KG", TY_VB_VB_ID = "VB2" });
                // The type's only transition runs from 1 to 2, and both ends are looked up by
                // GN_ST_ST_P among the PE_Equipment statuses, which gives 运行 and 检修.
                new LK_EQ_TY_ST_Service().Add(new LK_EQ_TY_ST { TY_ST_TY_ID = "KG", EQ_FR_ST = "1", EQ_TO_ST = "2" });
                new LU_GN_ST_Service().Add(new LU_GN_ST { SYS_ID = "C01", GN_ST_EN = "PE_Equipment", GN_ST_ST_P = 1, GN_ST_DE = "运行", DELETEFLAG = 0 });
                new LU_GN_ST_Service().Add(new LU_GN_ST { SYS_ID = "C01", GN_ST_EN = "PE_Equipment", GN_ST_ST_P = 2, GN_ST_DE = "检修", DELETEFLAG = 0 });

                var helper = new OPHelper();
                var vb = new RadComboBox();
                helper.BindVB_TY_ID(vb, "KG", false, "C01");
                Assert.Equal(new[] { "合上" }, Texts(vb));
                var st = new RadComboBox();
                helper.BindST_TY_ID(st, "KG", true, "C01", "PE_Equipment");
                Assert.Equal(new[] { "(无)", "运行", "检修" }, Texts(st));
                // The index is 2 because the blank item sits at 0, and Value is the status number
                // as text.
                Assert.Equal("2", st.Items[2].Value);
                // Rebinding the same box for a type with no transitions must leave it empty, so
                // the bind clears the old items first.
                helper.BindST_TY_ID(st, "NONE", false, "C01", "PE_Equipment");
                Assert.Empty(st.Items);
            });
        }

        [Fact]
        public void equipment_of_an_operation_type_and_of_a_map()
        {
            Site.Run(() =>
            {
                new CM_EQ_MA_Service().Add(new CM_EQ_MA { EQ_MA_NO_P = "QF1", COMPANY_ID = "C01" });
                new CM_EQ_MA_Service().Add(new CM_EQ_MA { EQ_MA_NO_P = "QF2", COMPANY_ID = "C01" });
                new LK_OP_TY_EQ_Service().Add(new LK_OP_TY_EQ { OP_TY_TY_ID = "T1", OP_TY_EQ_ID = "QF2" });
                new LK_MA_EL_Service().Add(new LK_MA_EL { MA_EL_MA_ID = "M1", MA_EL_EQ_ID = "QF1" });
                new LK_MA_EL_Service().Add(new LK_MA_EL { MA_EL_MA_ID = "M1", MA_EL_EQ_ID = "QF2" });

                var helper = new OPHelper();
                // Only QF2 is linked to T1, so QF1 must not appear even though it is the same
                // company's equipment.
                Assert.Equal(new[] { "QF2" }, helper.GetEL_ListByOP_TY("T1").Select(e => e.EQ_MA_NO_P));
                Assert.Equal(new[] { "QF1", "QF2" }, helper.GetEL_ListByMAP_ID("M1").Select(e => e.EQ_MA_NO_P));
                // An unknown map yields an empty list, not null.
                Assert.Empty(helper.GetEL_ListByMAP_ID("M2"));
            });
        }

        /// <summary>
        /// Joins each step's id and CMD_ORDER in order, so A at 1 and C at 2 give A1,C2 and a
        /// reorder is compared as one string.
        /// </summary>
        private static string Steps(string ticket)
        {
            return string.Join(",", new LK_OP_CMD_Service().GetList(o => o.OP_OP_ID == ticket)
                .OrderBy(o => o.CMD_ORDER).Select(o => o.OP_CMD_ID + o.CMD_ORDER));
        }

        [Fact]
        public void move_a_step_of_a_ticket_and_of_a_template()
        {
            Site.Run(() =>
            {
                foreach (string id in new[] { "A", "B", "C", "D", "E" })
                {
                    // Position in ABCDE plus one, so both the ticket and the template start as A1
                    // to E5.
                    int order = "ABCDE".IndexOf(id) + 1;
                    new LK_OP_CMD_Service().Add(new LK_OP_CMD { OP_CMD_ID = id, OP_OP_ID = "OP1", CMD_ORDER = order });
                    new LK_TP_CMD_Service().Add(new LK_TP_CMD { TP_CMD_ID = id, TP_OP_ID = "TP1", CMD_ORDER = order });
                }
                var helper = new OPHelper();
                // Moves B from 2 to 4: C and D each shift up one, to 2 and 3, and the others keep
                // their orders. The arguments are the new order as text, the step and the ticket.
                helper.UpdateOrderOnOperTicket("4", "B", "OP1");
                Assert.Equal("A1,C2,D3,B4,E5", Steps("OP1"));
                // Moving D from 3 to 1 pushes its predecessors A and C down one and leaves B and E
                // alone.
                helper.UpdateOrderOnOperTicket("1", "D", "OP1");
                Assert.Equal("D1,A2,C3,B4,E5", Steps("OP1"));

                // The ticket moves left the template's rows untouched, so D still starts at 4 and
                // lands at 2, pushing B and C down.
                helper.UpdateOrderOnOP_Template("2", "D", "TP1");
                Assert.Equal("A1,D2,B3,C4,E5", string.Join(",", new LK_TP_CMD_Service().GetList(o => o.TP_OP_ID == "TP1")
                    .OrderBy(o => o.CMD_ORDER).Select(o => o.TP_CMD_ID + o.CMD_ORDER)));
            });
        }

        [Fact]
        public void execution_state_label()
        {
            var helper = new OPHelper();
            Assert.Equal("未执行", helper.GetExecutionState("0"));
            Assert.Equal("已执行", helper.GetExecutionState("1"));
            Assert.Equal("已跳过", helper.GetExecutionState("2"));
            Assert.Equal("", helper.GetExecutionState("9"));
            Assert.Equal("", helper.GetExecutionState(null));
        }

        [Fact]
        public void close_order_gaps()
        {
            Site.Run(() =>
            {
                // Orders 2 and 5 leave gaps, and renumbering must give 1 and 2 in the same
                // relative order.
                Plant.Step("OP1", "A", 2, null, null, null);
                Plant.Step("OP1", "B", 5, null, null, null);
                new LK_TP_CMD_Service().Add(new LK_TP_CMD { TP_CMD_ID = "T1", TP_OP_ID = "TP1", CMD_ORDER = 3 });
                var helper = new OPHelper();
                Assert.Equal("", helper.DeleteOrderOnOperTicket("OP1"));
                Assert.Equal("A1,B2", Steps("OP1"));
                Assert.Equal("", helper.DeleteOrderOnOP_Template("TP1"));
                // A lone template step at 3 becomes 1.
                Assert.Equal(1, new LK_TP_CMD_Service().GetOne(o => o.TP_CMD_ID == "T1").CMD_ORDER);

                // The trigger aborts every update on LK_TP_CMD. The step already holds 1, yet a
                // failure is expected, so the helper writes each row whether or not its order
                // changes, and it reports the error as text instead of throwing.
                Oracle.StandIn.OracleDatabase.Execute("CREATE TRIGGER refuse BEFORE UPDATE ON LK_TP_CMD BEGIN SELECT RAISE(ABORT, 'refused'); END");
                try
                {
                    Assert.StartsWith("重排操作票 TP1 的顺序号失败：", helper.DeleteOrderOnOP_Template("TP1"));
                }
                finally
                {
                    // Dropped in finally, so the trigger is removed even when the assertion fails.
                    Oracle.StandIn.OracleDatabase.Execute("DROP TRIGGER refuse");
                }
            });
        }

        [Fact]
        public void prerequisite_steps_of_a_step()
        {
            Site.Run(() =>
            {
                // Two rules for QF1 going to 2, in groups 1 and 2, each naming a step that must
                // come first.
                new LK_ES_ES_Service().Add(new LK_ES_ES { EQ_MA_NO_P = "QF1", STATE_ID = 2, BS_GROUP = "1", EQ_MA_NO_P2 = "QS1", STATE_ID2 = 2, ES_OP_DE = "拉开QS1" });
                new LK_ES_ES_Service().Add(new LK_ES_ES { EQ_MA_NO_P = "QF1", STATE_ID = 2, BS_GROUP = "2", EQ_MA_NO_P2 = "QS2", STATE_ID2 = 2, ES_OP_DE = "拉开QS2" });
                var helper = new OPHelper();
                // With no steps, only group 1's step is named, and each message ends with a
                // newline.
                Assert.Equal("★检修【QF1】，须先有以下操作步骤：【拉开QS1】\n", helper.CheckWithOpEquipmentAndStateID("OP1", "QF1", "2", "检修"));
                Plant.Step("OP1", "A", 1, "QS1", "1", "1");
                // Once the ticket has a step on QS1, the message moves on to group 2's step.
                Assert.Equal("★检修【QF1】，须先有以下操作步骤：【拉开QS2】\n", helper.CheckWithOpEquipmentAndStateID("OP1", "QF1", "2", "检修"));
                Plant.Step("OP1", "B", 2, "QS2", "1", "2");
                Assert.Equal("", helper.CheckWithOpEquipmentAndStateID("OP1", "QF1", "2", "检修"));
                // Equipment with no rule passes.
                Assert.Equal("", helper.CheckWithOpEquipmentAndStateID("OP1", "QF9", "2", "检修"));
            });
        }

        [Fact]
        public void log_an_equipment_status_change()
        {
            Site.Run(() =>
            {
                var helper = new OPHelper();
                var time = new System.DateTime(2026, 12, 1, 8, 30, 0);
                // The identical second call also returns success but adds no row, as Single below
                // shows.
                Assert.Equal("", helper.AddRecordAboutEqStatue("PE_OperTicket", "QF1", time, 2, 1, "C01"));
                Assert.Equal("", helper.AddRecordAboutEqStatue("PE_OperTicket", "QF1", time, 2, 1, "C01"));
                PA_EQSTATUS logged = new PA_EQSTATUS_Service().GetList(o => o.EQUIPID == "QF1").Single();
                Assert.Equal(time, logged.CHANGETIME);
                Assert.Equal(2, logged.NEWSTATUS);
                // An empty equipment code is refused with a message, not an exception.
                Assert.Equal("设备编码不能为空", helper.AddRecordAboutEqStatue("PE_OperTicket", "", time, 2, 1, "C01"));
            });
        }

        /// <summary>
        /// ManualInitData caches simulated states per user and map, and ManualLogicCheck checks an
        /// interlock against them. When the check passes it moves the equipment to the target
        /// state, and a refusal leaves states unchanged.
        /// </summary>
        [Fact]
        public void simulated_interlock_for_steps_typed_by_hand()
        {
            Site.Run(() =>
            {
                Plant.Seed();
                // Option X is read back later through the same cache, keyed by user.
                new T_OPTIONSCENTRAL_Service().Add(new T_OPTIONSCENTRAL { COMPANYID = "C01", STRGROUP = "OperTicket", STROPTION = "X", STRVALUE = "1" });
                Plant.Step("OP1", "A", 1, "QF1", "1", "1");
                Plant.Step("OP1", "B", 2, "QS1", "1", "1");
                // QF2 is in no step, its schematic code differs from its number, its type has no wording.
                new CM_EQ_MA_Service().Add(new CM_EQ_MA { EQ_MA_NO_P = "QF2", EQ_MA_RN = "RN-QF2", COMPANY_ID = "C01", EQ_MA_DE = "2号开关", EQ_MA_TY = "PT", EQ_MA_EL_ST = 1 });
                // C02's rule on the same schematic code has no logic and stays out of C01's cache.
                new LK_EQ_ES_Service().Add(new LK_EQ_ES { EQ_MA_NO_P = "RN-QF2", EQ_FR_ST = "1", EQ_TO_ST = "2", OP_CMD_DE = "断开*", COMPANYID = "C02" });
                // QF2's rule is found through EQ_MA_RN, and its LOGIC requires QS1 to be in state
                // 2.
                new LK_EQ_ES_Service().Add(new LK_EQ_ES { EQ_MA_NO_P = "RN-QF2", EQ_FR_ST = "1", EQ_TO_ST = "2", LOGIC = "QS1=2", OP_CMD_DE = "断开*", COMPANYID = "C01" });
                var helper = new OPHelper();
                helper.ManualInitData("C01", "OP1", "U001", "OP", "M1");
                // Only equipment that appears in the ticket's steps is cached.
                Assert.Equal(new[] { "QF1", "QS1" }, helper.GetListCM_EQ_MA("U001", "M1").Select(e => e.EQ_MA_NO_P));
                // QF2 is checked even though it is not cached, and QS1, still at 1, blocks it; the
                // message uses QS1's description and the name of state 2.
                Assert.Equal("设备【QS1】【1号刀闸】不在【检修】位置，不满足操作条件", helper.ManualLogicCheck("OP1", "QF2", "1", "2", "C01", "U001", "M1"));
                Assert.Equal(2, helper.GetListLU_GN_ST("U001").Count);
                Assert.Equal("X", helper.GetListT_OPTIONSCENTRAL("U001").Single().STROPTION);

                Assert.Equal("设备【QS1】【1号刀闸】不在【检修】位置，不满足操作条件", helper.ManualLogicCheck("OP1", "QF1", "1", "2", "C01", "U001", "M1"));
                // The refusal left QS1 at 1.
                Assert.Equal("1", helper.GetCurrentEQState("QS1", "C01", "U001", "M1"));
                // QS1's own move passes and sets its simulated state to 2, which unblocks QF2 and
                // QF1 below.
                Assert.Equal("", helper.ManualLogicCheck("OP1", "QS1", "1", "2", "C01", "U001", "M1"));
                Assert.Equal("2", helper.GetCurrentEQState("QS1", "C01", "U001", "M1"));
                Assert.Equal("", helper.ManualLogicCheck("OP1", "QF2", "1", "2", "C01", "U001", "M1"));
                Assert.Equal("", helper.ManualLogicCheck("OP1", "QF1", "1", "2", "C01", "U001", "M1"));
                Assert.Equal("2", helper.GetCurrentEQState("QF1", "C01", "U001", "M1"));
                // Setting cached equipment returns 1 and overwrites its state, while equipment
                // that is not cached returns 2.
                Assert.Equal(1, helper.ManuaSetEQState("QF1", "1", "U001", "M1", "C01"));
                Assert.Equal("1", helper.GetCurrentEQState("QF1", "C01", "U001", "M1"));
                Assert.Equal(2, helper.ManuaSetEQState("QF9", "1", "U001", "M1", "C01"));
                // QS1 going back from 2 to 1 has no command for type DZ, which gives a different
                // message that names the type.
                Assert.Equal("设备【QS1】，设备类型【DZ】未设置该状态变化的操作指令", helper.ManualLogicCheck("OP1", "QS1", "2", "1", "C01", "U001", "M1"));
            });
        }

        [Fact]
        public void start_states_against_the_live_equipment()
        {
            Site.Run(() =>
            {
                // C02's QF1 stands in 检修; C01's steps are checked against C01's QF1 alone.
                new CM_EQ_MA_Service().Add(new CM_EQ_MA { EQ_MA_NO_P = "QF1", COMPANY_ID = "C02", EQ_MA_DE = "1号开关", EQ_MA_EL_ST = 2 });
                Plant.Seed();
                // QS1 goes from 1 to 2, then QF1 goes from 2 to 1 and back to 2.
                var steps = new System.Collections.Generic.List<LK_OP_CMD>
                {
                    Plant.Step("OP1", "A", 1, "QS1", "1", "2"),
                    Plant.Step("OP1", "B", 2, "QF1", "2", "1"),
                    Plant.Step("OP1", "C", 3, "QF1", "1", "2"),
                };
                var helper = new OPHelper();
                helper.ManualInitData("C01", "OP1", "U001", "OP", "M1");
                // C01's QF1 stands in 运行 while its first step starts from 检修, so one numbered line
                // reports it; the third step starts where the second ends and is not reported.
                Assert.Equal("1、设备【QF1】【1号开关】当前状态【运行】与操作票初始状态【检修】不一致", helper.CheckOP_CMD_State(steps, "U001"));
                // QS1's step alone matches the live state.
                Assert.Equal("", helper.CheckOP_CMD_State(steps.Take(1).ToList(), "U001"));
            });
        }

        [Fact]
        public void hazard_names_of_a_step()
        {
            Site.Run(() =>
            {
                new LU_CMD_HA_Service().Add(new LU_CMD_HA { CMD_HA_ID = "H1", CMD_HA_DE = "触电", COMPANYID = "C01" });
                new LU_CMD_HA_Service().Add(new LU_CMD_HA { CMD_HA_ID = "H2", CMD_HA_DE = "电弧灼伤", COMPANYID = "C01" });
                new LK_OCMD_HA_Service().Add(new LK_OCMD_HA { OCMD_CMD_ID = "A", OCMD_HA_ID = "H1" });
                new LK_OCMD_HA_Service().Add(new LK_OCMD_HA { OCMD_CMD_ID = "A", OCMD_HA_ID = "H2" });
                var helper = new OPHelper();
                // Hazard names are joined with a full-width comma, in link order.
                Assert.Equal("触电，电弧灼伤", helper.GetDangerous("A"));
                // A step without hazards gives an empty string.
                Assert.Equal("", helper.GetDangerous("B"));
            });
        }

        [Fact]
        public void add_a_step_to_a_ticket()
        {
            Site.Run(() =>
            {
                Plant.Seed();
                // The source file is written under PE_TPOperTicket, and the test expects the
                // helper to place a copy under PE_OperTicket.
                string source = new System.Web.UI.Page().Server.MapPath("/VisualProjectAsset/PE_TPOperTicket/");
                System.IO.Directory.CreateDirectory(source);
                System.IO.File.WriteAllText(source + "qs1.png", "image");
                var helper = new OPHelper();
                // Each ref receives the id that the helper generates for the new step.
                string first = null, second = null, refused = null;
                Assert.Equal("", helper.AddCommandToOperTicket(ref first, "OP1", "C01", "QS1", "VB1", "1", "2", "检修", "拉开QS1", null, 0));
                Assert.Equal("", helper.AddCommandToOperTicket(ref second, "OP1", "C01", "QF1", "VB1", "1", "2", "检修", "断开QF1", "1", 0, 1, strCMDImg: "qs1.png"));
                Assert.NotEqual(first, second);
                // New steps are appended and take orders 1 and 2.
                Assert.Equal(first + "1," + second + "2", Steps("OP1"));
                LK_OP_CMD step = new LK_OP_CMD_Service().GetOne(o => o.OP_CMD_ID == second);
                // The stored path is relative: the ticket folder, then the ticket, the step id and
                // a suffix joined by underscores.
                Assert.StartsWith("OP1/OP1_" + second + "_", step.OP_CMD_IMG);
                Assert.True(System.IO.File.Exists(new System.Web.UI.Page().Server.MapPath("/VisualProjectAsset/PE_OperTicket/" + step.OP_CMD_IMG)));
                Assert.Null(new LK_OP_CMD_Service().GetOne(o => o.OP_CMD_ID == first).OP_CMD_IMG);

                new LK_ES_ES_Service().Add(new LK_ES_ES { EQ_MA_NO_P = "QF2", STATE_ID = 2, BS_GROUP = "1", EQ_MA_NO_P2 = "QS2", STATE_ID2 = 2, ES_OP_DE = "拉开QS2" });
                // A prerequisite rule makes the add refuse with the same text that
                // CheckWithOpEquipmentAndStateID gives, and the ticket still has only its two
                // steps.
                Assert.Equal("★检修【QF2】，须先有以下操作步骤：【拉开QS2】\n", helper.AddCommandToOperTicket(ref refused, "OP1", "C01", "QF2", "VB1", "1", "2", "检修", "断开QF2", null, 0));
                Assert.Equal(2, new LK_OP_CMD_Service().GetCount(o => o.OP_OP_ID == "OP1"));
            });
        }

        [Fact]
        public void edit_a_step()
        {
            Site.Run(() =>
            {
                Plant.Step("OP1", "A", 1, "QF1", "1", "2");
                Plant.Step("OP1", "B", 2, "QS1", "1", "2");
                var options = new T_OPTIONSCENTRAL_Service();
                // OP_UpDateCMD set to 1 forbids changing a step's instruction text.
                options.Add(new T_OPTIONSCENTRAL { COMPANYID = "C01", STRGROUP = "OperTicket", STROPTION = "OP_UpDateCMD", STRVALUE = "1" });
                var helper = new OPHelper();
                // Changing A's text is refused, and the row keeps its text.
                Assert.Equal("操作步骤的指令内容不能修改", helper.UpdateCommandToOperTicket("OP1", "A", "VB1", "1", "2", "检修", "新内容", null));
                Assert.Equal("A", new LK_OP_CMD_Service().GetOne(o => o.OP_CMD_ID == "A").OP_CMD_DE);
                // Keeping the text A lets the other fields change, and order 2 moves A after B.
                Assert.Equal("", helper.UpdateCommandToOperTicket("OP1", "A", "VB2", "1", "2", "检修", "A", "2", 0, "备注"));
                LK_OP_CMD step = new LK_OP_CMD_Service().GetOne(o => o.OP_CMD_ID == "A");
                Assert.Equal("VB2|备注", step.CMD_VB_ID + "|" + step.OP_CMD_RE);
                Assert.Equal("B1,A2", Steps("OP1"));

                // Switching the option to 0 allows the same text change that was refused before.
                options.Update(new T_OPTIONSCENTRAL { COMPANYID = "C01", STRGROUP = "OperTicket", STROPTION = "OP_UpDateCMD", STRVALUE = "0" });
                Assert.Equal("", helper.UpdateCommandToOperTicket("OP1", "A", "VB2", "1", "2", "检修", "新内容", null));
                Assert.Equal("新内容", new LK_OP_CMD_Service().GetOne(o => o.OP_CMD_ID == "A").OP_CMD_DE);
            });
        }

        /// <summary>
        /// Builds a DataTable with text columns named after the sheet headers the import reads.
        /// </summary>
        private static System.Data.DataTable Table(params string[] columns)
        {
            var table = new System.Data.DataTable();
            foreach (string column in columns) table.Columns.Add(column);
            return table;
        }

        [Fact]
        public void import_templates_from_three_tables()
        {
            Site.Run(() =>
            {
                Plant.Seed();
                new LU_OP_TY_Service().Add(new LU_OP_TY { OP_TY_ID = "R", OP_TY_NM = "倒闸操作", COMPANY_ID = "C01" });
                new LU_SA_ZY_Service().Add(new LU_SA_ZY { LU_CODE = "DQ", LU_DESC = "电气专业", COMPANYID = "C01" });
                new LU_SA_JZ_Service().Add(new LU_SA_JZ { LU_CODE = "2", LU_DESC = "2号机组", COMPANYID = "C01" });
                new C_TYPE_Service().Add(new C_TYPE { LU_CODE = "CG1", LU_DESC = "典型操作", ENTITY_ID = "OP_Template", COMPANYID = "C01" });
                new LU_OP_VB_Service().Add(new LU_OP_VB { OP_VB_ID = "VB1", OP_VB_NM = "拉开", COMPANY_ID = "C01" });
                new C_USER_Service().Add(new C_USER { US_CODE = "U1", US_NAME = "李四", US_COMPANY = "C01" });
                // The header texts are the names by which the import reads each cell.
                var steps = Table("操作票流水号", "操作票类型", "操作任务名称", "专业", "指令顺序", "操作指令描述", "是否为操作指令", "设备编码", "操作动作", "初始状态", "目标状态",
                    "备注", "机组", "类别", "是否关键步骤", "编写人", "初审人", "审核人", "批准人", "编写时间", "初审时间", "批准时间", "审核时间", "版本号");
                // The cells hold shortened forms of the lookup descriptions, and the expected ids
                // show that they still resolve; for example, the type cell resolves to R.
                steps.Rows.Add("TP1", "倒闸", "1号开关停电", "电气", "1", "拉开QS1", "是", "QS1", "拉开", "运行", "检修", "", "2号", "典型", "是", "李四", "", "李四", "", "2026-12-01", "", "", "", "V1");
                // A second TP1 row is a second step, and its empty header cells do not overwrite
                // what the first row set.
                steps.Rows.Add("TP1", System.DBNull.Value, "1号开关停电", System.DBNull.Value, "2", "检查QS1", "否", "QS1", "", "", "", "", "2号", "典型", "否", "", "", "", "", "", "", "", "", "V1");
                // Names that match nothing leave fields empty instead of failing the import; only
                // the to-state 检修 resolves.
                steps.Rows.Add("TP2", "未知类型", "查不到的模板", "未知专业", "1", "步骤", "是", "QF1", "未知动作", "未知状态", "检修", "", "9号", "未知", "否", "", "", "", "", "", "", "", "", "V1");
                var risks = Table("操作票流水号", "主要操作风险");
                risks.Rows.Add("TP1", "误拉刀闸");
                // The repeated risk is stored only once.
                risks.Rows.Add("TP1", "误拉刀闸");
                var measures = Table("操作票流水号", "需采取的控制措施");
                measures.Rows.Add("TP1", "核对设备编号");

                Assert.Equal("导入成功！", new OPHelper().SaveExcelOpTp(steps, risks, measures, "C01"));
                OP_TP_TK first = new OP_TP_TK_Service().GetOne(o => o.TP_OP_ID == "TP1");
                // The same person's name resolves to the user code U1 in both user fields.
                Assert.Equal("R|DQ|2|CG1|U1|U1", first.TP_TY_ID + "|" + first.TP_OP_ZY + "|" + first.TP_OP_JZ + "|" + first.TP_OP_CG + "|" + first.TP_OP_AG_US + "|" + first.TP_OP_RD_ID);
                Assert.Equal(new System.DateTime(2026, 12, 1), first.TP_OP_AG_DT);
                var firstSteps = new LK_TP_CMD_Service().GetList(o => o.TP_OP_ID == "TP1").OrderBy(o => o.CMD_ORDER).ToList();
                // 是 becomes 1 for both OP_CMD_IS and the key flag, and the verb and states resolve
                // to VB1, 1 and 2.
                Assert.Equal("拉开QS1|VB1|1|2|1|1", firstSteps[0].TP_CMD_DE + "|" + firstSteps[0].CMD_VB_ID + "|" + firstSteps[0].EQ_FR_ST + "|" + firstSteps[0].EQ_TO_ST + "|" + firstSteps[0].OP_CMD_IS + "|" + firstSteps[0].TP_CMD_IS_KEY);
                // 否 becomes 0.
                Assert.Equal("检查QS1|0", firstSteps[1].TP_CMD_DE + "|" + firstSteps[1].OP_CMD_IS);
                Assert.Equal("误拉刀闸", new LK_OP_TP_SE_Service().GetList(o => o.TP_SE_OP_ID == "TP1").Single().TP_SE_SE_DE);
                Assert.Equal("核对设备编号", new LK_OP_TP_TE_Service().GetList(o => o.TP_TE_OP_ID == "TP1").Single().TP_TE_SE_DE);
                // The import also opens a workflow instance for TP1 under entity PE_TPOperTicket.
                Assert.Equal("PE_TPOperTicket", new BrateRex.Qx.ORM.OpenAccess.BaseService<BrateRex.Qx.Workflow.Domain.OA_WORKFLOWINSTANCE>().GetOne(o => o.BUSINESS_ID == "TP1").ENTITY_ID);

                OP_TP_TK second = new OP_TP_TK_Service().GetOne(o => o.TP_OP_ID == "TP2");
                Assert.Equal("查不到的模板||||", second.TP_OP_NM + "|" + second.TP_TY_ID + "|" + second.TP_OP_ZY + "|" + second.TP_OP_JZ + "|" + second.TP_OP_CG);
                LK_TP_CMD unmatched = new LK_TP_CMD_Service().GetList(o => o.TP_OP_ID == "TP2").Single();
                Assert.Equal("||2", unmatched.CMD_VB_ID + "|" + unmatched.EQ_FR_ST + "|" + unmatched.EQ_TO_ST);
            });
        }

        [Fact]
        public void read_a_free_text_step_into_equipment_and_states()
        {
            Site.Run(() =>
            {
                // REMARK lists, joined by &, the verbs that lead to state 0, and 合上 leads to state
                // 1.
                new LU_GN_ST_Service().Add(new LU_GN_ST { SYS_ID = "C01", GN_ST_EN = "PE_Equipment", GN_ST_ST_P = 0, GN_ST_DE = "分", REMARK = "拉开&断开" });
                new LU_GN_ST_Service().Add(new LU_GN_ST { SYS_ID = "C01", GN_ST_EN = "PE_Equipment", GN_ST_ST_P = 1, GN_ST_DE = "合", REMARK = "合上" });
                new CM_EQ_MA_Service().Add(new CM_EQ_MA { EQ_MA_NO_P = "QS-101", COMPANY_ID = "C01" });
                // The description is set only on the returned object; ExplainLK_OP_CMD reads it
                // from there and saves the whole step.
                LK_OP_CMD open = Plant.Step("OP1", "A", 1, null, null, null);
                open.OP_CMD_DE = "拉开QS-101隔离刀闸";
                LK_OP_CMD check = Plant.Step("OP1", "B", 2, null, null, null);
                check.OP_CMD_DE = "检查QS-101已合上";
                var helper = new OPHelper();
                helper.ExplainLK_OP_CMD(open);
                helper.ExplainLK_OP_CMD(check);

                LK_OP_CMD saved = new LK_OP_CMD_Service().GetOne(o => o.OP_CMD_ID == "A");
                // 拉开 sets the target to 0 and the other state, 1, as the start, extracts QS-101
                // with its hyphen, and marks the step as an operation.
                Assert.Equal("QS-101|1|0|1", saved.EQ_MA_NO_P + "|" + saved.EQ_FR_ST + "|" + saved.EQ_TO_ST + "|" + saved.OP_CMD_IS);
                saved = new LK_OP_CMD_Service().GetOne(o => o.OP_CMD_ID == "B");
                // A check step keeps the equipment, takes the checked state as its start, has no
                // target and is not an operation.
                Assert.Equal("QS-101|1||0", saved.EQ_MA_NO_P + "|" + saved.EQ_FR_ST + "|" + saved.EQ_TO_ST + "|" + saved.OP_CMD_IS);
                CM_EQ_MA equipment = new CM_EQ_MA_Service().GetOne("QS-101", "C01");
                // Equipment with no description or schematic code gets its number in both fields.
                Assert.Equal("QS-101|QS-101", equipment.EQ_MA_DE + "|" + equipment.EQ_MA_RN);
            });
        }

        [Fact]
        public void interlock_and_wording_on_the_diagram()
        {
            Site.Run(() =>
            {
                Plant.Seed();
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP1", COMPANY_ID = "C01", OP_OP_NM = "1号开关停电" });
                new BrateRex.Qx.IsoCert.Service.SA_IS_PO_Service().Add(new BrateRex.Qx.IsoCert.Domain.SA_IS_PO { IS_PO_NO_P = "P1", IS_PO_EQ = "G1", IS_PO_DE = "1号炉隔离点", COMPANY_ID = "C01" });
                LK_OP_CMD step = Plant.Step("OP1", "A", 1, "QS1", "1", "2");
                // Ties the step to isolation point G1, saved with Update because Plant.Step has
                // already stored the step.
                step.HA_EQ_ID = "G1";
                new LK_OP_CMD_Service().Update(step);
                System.Collections.Generic.IList<VPPElement> diagram = Plant.Diagram();
                var helper = new OPHelper();
                // Fills STATE_ID on the passed elements in place and loads the ticket title and
                // isolation points for that user and map.
                helper.VPPInitData(diagram, "C01", "OP1", "U001", "M1");
                Assert.Equal("1号开关停电", helper.GetOPTitle());
                Assert.Equal("1|2", diagram[0].STATE_ID + "|" + diagram[1].STATE_ID);
                // Isolation points come from the steps' HA_EQ_ID, with the description taken from
                // SA_IS_PO.
                Assert.Equal("G1|1号炉隔离点", string.Join(",", helper.GetListGWinfo("U001", "M1").Select(g => g.HA_EQ_ID + "|" + g.HA_EQ_DES)));

                // The check reads states from the passed list, so editing diagram[1], which holds
                // QS1 here, decides the outcome.
                diagram[1].STATE_ID = 1;
                Assert.Equal("设备【QS1】【1号刀闸】不在【检修】位置，不满足操作条件", helper.VPPLogicCheck(ref diagram, "QF1", "1", "2", "C01", "U001", "M1"));
                diagram[1].STATE_ID = 2;
                Assert.Equal("", helper.VPPLogicCheck(ref diagram, "QF1", "1", "2", "C01", "U001", "M1"));
                OrdersInfo orders = helper.SyntheticOPCMD("QF1", "KG", "1", "2", "U001", "G1", "1号炉隔离点", "M1");
                Assert.Equal("", orders.Error);
                // One order, whose Key joins with | the wording, the equipment and isolation point
                // joined by *, the from and to states, and a 1.
                Assert.Equal("断开1号开关|QF1*G1|1|2|1", orders.Info.Single().Key);
                // A transition with no command is reported in Error, with both states named.
                Assert.Equal("设备【QS1】【1号刀闸】，设备类型【DZ】未设置从检修->运行的操作指令", helper.SyntheticOPCMD("QS1", "DZ", "2", "1", "U001", "", "", "M1").Error);

                // An empty list replaces the cached isolation points for that user and map.
                helper.SetListGWinfo(new System.Collections.Generic.List<GWinfo>(), "U001", "M1");
                Assert.Empty(helper.GetListGWinfo("U001", "M1"));
            });
        }
    }
}
