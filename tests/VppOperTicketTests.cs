/*
 * Tests VppOperTicket through the IVPPQuery interface, on a seeded plant and a diagram whose
 * element states mirror equipment states. Opened seeds the plant and ticket OP1 and loads the
 * diagram into the object. After that, clicks, undo, saves and replays change both the element
 * states and OP1's stored LK_OP_CMD steps, so each test checks the diagram and the Steps listing
 * together. Click and Steps build the event and the comparable step text these tests share.
 */
using System.Collections.Generic;
using System.Linq;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.Module.Common.Service;
using BrateRex.Qx.OperTicket.Domain;
using BrateRex.Qx.OperTicket.HelperInfo;
using BrateRex.Qx.OperTicket.Service;
using BrateRex.Qx.VPP.Domain;
using Xunit;

namespace BrateRex.Qx.OperTicket.Tests
{
    /// <summary>VppOperTicket, called as the VPP control calls it: through IVPPQuery.</summary>
    public class VppOperTicketTests
    {
        [Fact]
        public void counts_per_equipment_and_ticket_states()
        {
            Site.Run(() =>
            {
                // Executing is set to 5, the default status counted when no list is passed.
                new T_OPTIONSCENTRAL_Service().Add(new T_OPTIONSCENTRAL { COMPANYID = "C01", STRGROUP = "OperTicket", STROPTION = "Executing", STRVALUE = "5" });
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP1", COMPANY_ID = "C01", OP_ST_ID = 5, OP_OP_TY = 0 });
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP2", COMPANY_ID = "C01", OP_ST_ID = 3, OP_OP_TY = 0 });
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP3", COMPANY_ID = "C01", OP_ST_ID = 5, OP_OP_TY = 1 });
                Plant.Step("OP1", "A", 1, "QF1", "1", "2");
                Plant.Step("OP1", "B", 2, "QF1", "2", "1");
                Plant.Step("OP1", "C", 3, "QS1", "1", "2");
                Plant.Step("OP2", "D", 1, "QF1", "1", "2");
                Plant.Step("OP3", "E", 1, "QF1", "1", "2");
                IVPPQuery vpp = new VppOperTicket();
                var elements = new List<VPPElement>();

                // With no status list, only tickets at status 5 with OP_OP_TY 0 are counted. That
                // is OP1's two QF1 steps and one QS1 step; OP3 has type 1 and is left out.
                Dictionary<string, int> executing = vpp.GetEqDynamicsCount(null, null, null, "C01", null, ref elements);
                Assert.Equal("QF1=2,QS1=1", string.Join(",", executing.OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value)));
                // Passing 3,5 also counts OP2's step, which raises QF1 to 3.
                Dictionary<string, int> given = vpp.GetEqDynamicsCount("3,5", null, null, "C01", null, ref elements);
                Assert.Equal("QF1=3,QS1=1", string.Join(",", given.OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value)));

                new LK_GR_ST_Service().Add(new LK_GR_ST { COMPANYID = "C01", GN_ST_EN = "PE_OperTicket", GN_ST_ST_P = "5", GR_NM = "执行中", GR_ST_ID = 2 });
                new LK_GR_ST_Service().Add(new LK_GR_ST { COMPANYID = "C01", GN_ST_EN = "PE_OperTicket", GN_ST_ST_P = "1", GR_NM = "编辑", GR_ST_ID = 1 });
                // The states come back with 1 first, even though 5 was added first.
                Assert.Equal("1=编辑,5=执行中", string.Join(",", vpp.GetStates("C01").Select(s => s.Key + "=" + s.Value)));
            });
        }

        /// <summary>
        /// Builds a click for ticket OP1 by U001 on map M1, asking the given equipment to move to
        /// the target state.
        /// </summary>
        private static VPP_Clicking_EventArgs Click(string equipment, string target)
        {
            return new VPP_Clicking_EventArgs { EQ_NO = equipment, TargetStateId = target, CompanyId = "C01", CodeId = "OP1", UserId = "U001", MapId = "M1" };
        }

        /// <summary>
        /// Lists OP1's stored steps as order:description in CMD_ORDER order, so a whole sequence
        /// can be compared in one assertion.
        /// </summary>
        private static string Steps()
        {
            return string.Join(",", new LK_OP_CMD_Service().GetList(o => o.OP_OP_ID == "OP1").OrderBy(o => o.CMD_ORDER)
                .Select(o => o.CMD_ORDER + ":" + o.OP_CMD_DE));
        }

        /// <summary>Plant, ticket OP1 "1号开关停电", and the diagram loaded by the control.</summary>
        private static IList<VPPElement> Opened(IVPPQuery vpp)
        {
            Plant.Seed();
            // Demolition 9 is stored for C01 before the diagram is loaded.
            new T_OPTIONSCENTRAL_Service().Add(new T_OPTIONSCENTRAL { COMPANYID = "C01", STRGROUP = "OperTicket", STROPTION = "Demolition", STRVALUE = "9" });
            new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP1", COMPANY_ID = "C01", OP_OP_NM = "1号开关停电" });
            IList<VPPElement> diagram = Plant.Diagram();
            // A1 is the access identity. It reappears in the session key the save test uses.
            vpp.InitMapList(diagram, "C01", "OP1", "A1", "U001", "M1");
            return diagram;
        }

        [Fact]
        public void load_or_refresh_the_diagram_and_its_title()
        {
            Site.Run(() =>
            {
                IVPPQuery vpp = new VppOperTicket();
                IList<VPPElement> diagram = Opened(vpp);
                // diagram[0] follows QF1 and diagram[1] follows QS1, and both start at 1.
                Assert.Equal("1|1", diagram[0].STATE_ID + "|" + diagram[1].STATE_ID);
                Assert.Equal("1号开关停电", vpp.GetOperateTitle("OP1", "C01"));
                Plant.Step("OP1", "A", 1, "QS1", "1", "2");
                // Refreshing applies OP1's stored steps, so QS1's element moves to the step's
                // target 2.
                vpp.RefreshData(diagram, new VPP_Refresh_EventArgs { CompanyId = "C01", CodeId = "OP1", UserId = "U001", MapId = "M1" });
                Assert.Equal("1|2", diagram[0].STATE_ID + "|" + diagram[1].STATE_ID);
            });
        }

        [Fact]
        public void click_equipment_to_generate_and_store_its_steps()
        {
            Site.Run(() =>
            {
                IVPPQuery vpp = new VppOperTicket();
                IList<VPPElement> diagram = Opened(vpp);
                // A free-text step with no equipment takes order 1, so generated steps follow it.
                Plant.Step("OP1", "A", 1, null, null, null);
                // QF1 may not move while QS1 is not in the required position. A refused click
                // leaves the element state unchanged.
                Assert.Equal("设备【QS1】【1号刀闸】不在【检修】位置，不满足操作条件", vpp.CheckingAndChangeMap(diagram, Click("QF1", "2")).Error);
                Assert.Equal(1, diagram[0].STATE_ID);

                OrdersInfo opened = vpp.CheckingAndChangeMap(diagram, Click("QS1", "2"));
                Assert.Equal("", opened.Error);
                // A click yields one generated step whose key is description, equipment with a
                // trailing asterisk, from state, to state and 1. The element moves to the target
                // state.
                Assert.Equal("拉开1号刀闸|QS1*|1|2|1", opened.Info.Single().Key);
                Assert.Equal(2, diagram[1].STATE_ID);
                Assert.Equal("", vpp.CheckingAndChangeMap(diagram, Click("QF1", "2")).Error);
                // Generated steps are stored after the existing step, and the first returned info
                // ID is the stored OP_CMD_ID.
                Assert.Equal("1:A,2:拉开1号刀闸,3:断开1号开关", Steps());
                Assert.Equal(opened.Info[0].ID, new LK_OP_CMD_Service().GetOne(o => o.CMD_ORDER == 2).OP_CMD_ID);

                // Equipment with no diagram element is refused.
                Assert.Equal("在示意图的元素中未找到设备【QF9】的对应关系", vpp.CheckingAndChangeMap(diagram, Click("QF9", "2")).Error);
            });
        }

        [Fact]
        public void the_step_list()
        {
            Site.Run(() =>
            {
                Plant.Seed();
                Plant.Step("OP1", "B", 2, "QF1", "2", "1");
                Plant.Step("OP1", "A", 1, "QS1", "1", "2");
                IVPPQuery vpp = new VppOperTicket();
                var steps = new List<KeyValue>();
                vpp.InitCmdList(ref steps, "OP1");
                // InitCmdList orders by CMD_ORDER, so A comes first although it was added second.
                // Its key joins description, equipment, from, to and 1; IsOk is 1 for the first
                // step and 0 for the second.
                Assert.Equal("A|QS1|1|2|1=1,B|QF1|2|1|1=0", string.Join(",", steps.Select(k => k.Key + "=" + k.IsOk)));
                Assert.Equal("A", steps[0].ID);
                var again = new List<KeyValue>();
                vpp.RefreshCmdList(ref again, "OP1");
                Assert.Equal(2, again.Count);
            });
        }

        [Fact]
        public void undo_a_step()
        {
            Site.Run(() =>
            {
                IVPPQuery vpp = new VppOperTicket();
                IList<VPPElement> diagram = Opened(vpp);
                vpp.CheckingAndChangeMap(diagram, Click("QS1", "2"));
                vpp.CheckingAndChangeMap(diagram, Click("QF1", "2"));
                var steps = new List<KeyValue>();
                vpp.InitCmdList(ref steps, "OP1");

                // Only the last index can be undone. Undoing index 1 deletes the QF1 step, drops
                // it from the list and puts QF1's element back to 1, which makes index 0 the last
                // one.
                Assert.Equal("只能撤销最后一步操作", vpp.UndoOperate(diagram, steps, new VPP_Cancel_EventArgs { CodeId = "OP1", DelectIndex = 0 }));
                Assert.Equal("", vpp.UndoOperate(diagram, steps, new VPP_Cancel_EventArgs { CodeId = "OP1", DelectIndex = 1 }));
                Assert.Equal("1:拉开1号刀闸", Steps());
                Assert.Equal(1, steps.Count);
                Assert.Equal(1, diagram[0].STATE_ID);
                Assert.Equal("", vpp.UndoOperate(diagram, steps, new VPP_Cancel_EventArgs { CodeId = "OP1", DelectIndex = 0 }));
                Assert.Equal("", Steps());
            });
        }

        [Fact]
        public void save_the_control_steps()
        {
            Site.Run(() =>
            {
                IVPPQuery vpp = new VppOperTicket();
                Opened(vpp);
                Plant.Step("OP1", "A", 1, null, null, null);
                // Session list keyed by map M1 and access identity A1. A successful save clears
                // it.
                System.Web.HttpContext.Current.Session["VPP|OP_CMD|M1|A1"] = new List<OP_CMD>();
                var save = new GloblaButtonClicked_EventArgs { ButtonText = "保存操作指令", CodeId = "OP1", CompanyId = "C01", UserId = "U001", MapId = "M1", AccessIdentity = "A1" };
                var steps = new List<OP_CMD>
                {
                    new OP_CMD { OP_CMD_DE = "拉开1号刀闸|QS1*|1|2|1", CMD_ORDER = 1 },
                    new OP_CMD { OP_CMD_DE = "检查1号刀闸|QS1|1|2|0", CMD_ORDER = 2 },
                };
                // Saved steps follow the existing step A. The trailing 1 or 0 in each description
                // becomes OP_CMD_IS, so the check step is stored with 0.
                NotiInfo saved = vpp.GloblaButtonClicked(steps, save);
                Assert.Equal(NotiIcon.info, saved.Icon);
                Assert.Equal("保存操作指令成功", saved.Info);
                Assert.Equal("1:A,2:拉开1号刀闸,3:检查1号刀闸", Steps());
                Assert.Equal(0, new LK_OP_CMD_Service().GetOne(o => o.CMD_ORDER == 3).OP_CMD_IS);
                Assert.Null(System.Web.HttpContext.Current.Session["VPP|OP_CMD|M1|A1"]);

                // A step whose from state differs from QF1's current state is still saved, but the
                // result carries the error icon and lists the conflict. A null list with the same
                // button reports the conflict alone.
                NotiInfo conflict = vpp.GloblaButtonClicked(new List<OP_CMD> { new OP_CMD { OP_CMD_DE = "合上1号开关|QF1|2|1|1", CMD_ORDER = 1 } }, save);
                Assert.Equal(NotiIcon.error, conflict.Icon);
                Assert.Equal("保存操作指令成功，但以下设备状态冲突：1、设备【QF1】【1号开关】当前状态【运行】与操作票初始状态【检修】不一致", conflict.Info);
                Assert.Equal("设备状态冲突：1、设备【QF1】【1号开关】当前状态【运行】与操作票初始状态【检修】不一致", vpp.GloblaButtonClicked(null, save).Info);
                // Any other button text returns null.
                Assert.Null(vpp.GloblaButtonClicked(null, new GloblaButtonClicked_EventArgs { ButtonText = "其他" }));
            });
        }

        [Fact]
        public void replay_a_ticket()
        {
            Site.Run(() =>
            {
                Plant.Seed();
                Plant.Step("OP1", "A", 1, "QS1", "1", "2");
                Plant.Step("OP1", "B", 2, "QF1", "1", "2");
                Plant.Step("OP1", "C", 3, "QS1", "2", "1");
                IVPPQuery vpp = new VppOperTicket();
                IList<VPPElement> diagram = Plant.Diagram();
                diagram[1].STATE_ID = 2;
                // InitPlayBack resets the elements to the ticket's starting states, which undoes
                // the forced 2 on QS1.
                vpp.InitPlayBack(diagram, "OP1");
                Assert.Equal("1|1", diagram[0].STATE_ID + "|" + diagram[1].STATE_ID);

                // The first frame is the diagram's starting state, followed by one snapshot per
                // step in order. For example, after step B, QF1 is 2 and QS1 is 1.
                Dictionary<OP_CMD, IList<VPPElement>> frames = vpp.PlayBack("OP1", "C01", diagram);
                Assert.Equal("图纸初始状态,A,B,C", string.Join(",", frames.Keys.Select(k => k.OP_CMD_DE)));
                Assert.Equal("1|1,1|2,2|1,1|1", string.Join(",", frames.Values.Select(f => f[0].STATE_ID + "|" + f[1].STATE_ID)));
                OP_CMD second = frames.Keys.ElementAt(2);
                Assert.Equal("e1|2", second.SID + "|" + second.CMD_ORDER);
                // The element changed by a frame's step is flagged Changed. An unknown ticket
                // gives null.
                Assert.True(frames[second][0].Changed);
                Assert.Null(vpp.PlayBack("OP9", "C01", diagram));
            });
        }

        [Fact]
        public void equipment_to_flash()
        {
            Site.Run(() =>
            {
                new CM_EQ_MA_Service().Add(new CM_EQ_MA { EQ_MA_NO_P = "QS1", COMPANY_ID = "C01", EQ_MA_LO = "L7", DELETEFLAG = 0 });
                Plant.Step("OP1", "A", 1, "QS1", "1", "2");
                Plant.Step("OP1", "B", 2, "QF1", "1", "2");
                // Step C is marked as a check with OP_CMD_IS 0 and is left out. QS1 keeps its
                // first step's target 2 and order 1, with location L7 from its equipment row. QF1
                // has no equipment row, so its location is empty.
                LK_OP_CMD check = Plant.Step("OP1", "C", 3, "QS1", "2", "2");
                check.OP_CMD_IS = 0;
                new LK_OP_CMD_Service().Update(check);
                IVPPQuery vpp = new VppOperTicket();
                Assert.Equal("QS1|L7|2|1,QF1||2|2", string.Join(",", vpp.GetFlashSheet("OP1", "C01").Select(f => f.EQ_ID + "|" + f.LO_ID + "|" + f.EQ_TO_ST + "|" + f.Order)));
                Assert.Null(vpp.GetFlashSheet("", "C01"));
            });
        }

        [Fact]
        public void add_or_edit_a_step_by_hand()
        {
            Site.Run(() =>
            {
                // PE_Equipment states 0 and 1 carry the action words in REMARK. The LK_EQ_ST row
                // gives QS1 a check text for state 1.
                new LU_GN_ST_Service().Add(new LU_GN_ST { SYS_ID = "C01", GN_ST_EN = "PE_Equipment", GN_ST_ST_P = 0, GN_ST_DE = "分", REMARK = "拉开" });
                new LU_GN_ST_Service().Add(new LU_GN_ST { SYS_ID = "C01", GN_ST_EN = "PE_Equipment", GN_ST_ST_P = 1, GN_ST_DE = "合", REMARK = "合上" });
                new CM_EQ_MA_Service().Add(new CM_EQ_MA { EQ_MA_NO_P = "QS1", COMPANY_ID = "C01" });
                new LK_EQ_ST_Service().Add(new LK_EQ_ST { TY_ST_EQ_ID = "QS1", TY_ST_ST_ID = 1, OP_CMD = "检查QS1已合上", OP_CMD_OR = 1 });
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP1", COMPANY_ID = "C01" });
                IVPPQuery vpp = new VppOperTicket();
                // GetNewOrder is one past the highest stored order: 1 when there are none and 3
                // after two.
                Assert.Equal(1, vpp.GetNewOrder("OP1"));
                // Flag 0 with text adds a free-text step, and empty text is refused.
                Assert.Equal("", vpp.AddCmdData("C01", "OP1", "通知值长", null, null, null, "0"));
                Assert.Equal("请填写指令描述!", vpp.AddCmdData("C01", "OP1", "", null, null, null, "0"));
                // With no text, flag 1 and equipment, the equipment's check text is added as a
                // check step with OP_CMD_IS 0 and EQ_FR_ST 1. Equipment without a check item is
                // refused.
                Assert.Equal("", vpp.AddCmdData("C01", "OP1", null, null, "QS1", "1", "1"));
                Assert.Equal("此设备没有检查项！", vpp.AddCmdData("C01", "OP1", null, null, "QS9", "1", "1"));
                Assert.Equal("1:通知值长,2:检查QS1已合上", Steps());
                Assert.Equal(3, vpp.GetNewOrder("OP1"));
                LK_OP_CMD check = new LK_OP_CMD_Service().GetOne(o => o.CMD_ORDER == 2);
                Assert.Equal("QS1|1|0", check.EQ_MA_NO_P + "|" + check.EQ_FR_ST + "|" + check.OP_CMD_IS);

                string first = new LK_OP_CMD_Service().GetOne(o => o.CMD_ORDER == 1).OP_CMD_ID;
                // Editing step 1 by its id with the text 拉开QS1 stores equipment QS1, from 1 and to
                // 0 with OP_CMD_IS 1. Target 0 matches the state whose REMARK is 拉开.
                Assert.Equal("", vpp.AddCmdData("C01", "OP1", "拉开QS1", first, null, null, "0"));
                LK_OP_CMD edited = new LK_OP_CMD_Service().GetOne(o => o.OP_CMD_ID == first);
                Assert.Equal("拉开QS1|QS1|1|0|1", edited.OP_CMD_DE + "|" + edited.EQ_MA_NO_P + "|" + edited.EQ_FR_ST + "|" + edited.EQ_TO_ST + "|" + edited.OP_CMD_IS);

                // With OP_Check_TP 1, a ticket that has OP_TP_ID set refuses manual steps.
                new T_OPTIONSCENTRAL_Service().Add(new T_OPTIONSCENTRAL { COMPANYID = "C01", STRGROUP = "OperTicket", STROPTION = "OP_Check_TP", STRVALUE = "1" });
                OP_OP_TK ticket = new OP_OP_TK_Service().GetOne(o => o.OP_OP_ID == "OP1");
                ticket.OP_TP_ID = "TP1";
                new OP_OP_TK_Service().Update(ticket);
                Assert.Equal("此操作票已引用典型票，不允许手动增加指令！", vpp.AddCmdData("C01", "OP1", "通知值长", null, null, null, "0"));
            });
        }

        [Fact]
        public void reorder_steps()
        {
            Site.Run(() =>
            {
                Plant.Step("OP1", "O1", 1, "QS1", "1", "2");
                LK_OP_CMD before = Plant.Step("OP1", "P1", 2, "QS1", "1", "2");
                LK_OP_CMD after = Plant.Step("OP1", "P2", 3, "QS1", "1", "2");
                Plant.Step("OP1", "O2", 4, "QF1", "1", "2");
                // P1 and P2 become check steps, with P1 at OP_IS_AF 0 and P2 at 1.
                before.OP_CMD_IS = 0;
                before.OP_IS_AF = 0;
                after.OP_CMD_IS = 0;
                after.OP_IS_AF = 1;
                new LK_OP_CMD_Service().Update(new[] { before, after });
                IVPPQuery vpp = new VppOperTicket();
                // AutoOrder puts P1 before its operation step and moves P2 to the end.
                Assert.Equal("", vpp.AutoOrder("C01", "OP1"));
                Assert.Equal("1:P1,2:O1,3:O2,4:P2", Steps());

                // Direction 1 moves P2 one place earlier and -1 moves P1 one place later. O1 is
                // not a check step and cannot be moved.
                Assert.Equal("", vpp.MoveCMDOrder("C01", "OP1", "P2", "1"));
                Assert.Equal("1:P1,2:O1,3:P2,4:O2", Steps());
                Assert.Equal("", vpp.MoveCMDOrder("C01", "OP1", "P1", "-1"));
                Assert.Equal("1:O1,2:P1,3:P2,4:O2", Steps());
                Assert.Equal("指令不可以移动顺序！", vpp.MoveCMDOrder("C01", "OP1", "O1", "-1"));
            });
        }
    }
}
