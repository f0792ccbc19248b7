/*
 * Tests OperTicketClass, the helper that manages operation tickets, their history and template
 * copies, and their JSA risk analyses. Each test seeds rows directly through the entity services'
 * Add calls inside Site.Run, calls one or two helper operations, and reads the tables back to see
 * what was copied, moved or deleted. Most operations return an empty string on success and a
 * message on failure. The operations that create a ticket instead return "Y|number" or
 * "N|message", so callers split on the bar. Companies C01 and C02 reuse the same numbers so the
 * tests can check that work for one company leaves the other's rows alone.
 */
using BrateRex.Qx.JSA.Domain;
using BrateRex.Qx.JSA.Service;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.Module.Common.Service;
using BrateRex.Qx.OperTicket.Domain;
using BrateRex.Qx.OperTicket.HelperInfo;
using BrateRex.Qx.OperTicket.Service;
using System.Linq;
using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.IsoCert.Service;
using BrateRex.Qx.ORM.OpenAccess;
using BrateRex.Qx.Workflow.Domain;
using Xunit;

namespace BrateRex.Qx.OperTicket.Tests
{
    /// <summary>
    /// Assertions that count whole tables, such as GetCount(o =&gt; true), hold only if each
    /// Site.Run call starts without rows left over from another test.
    /// </summary>
    public class OperTicketClassTests
    {
        /// <summary>
        /// Builds group G1 holding hazard H1 and its control CT1, plus hazard H2 holding CT2 and
        /// CT3. H2 names group G2, which has no group row, so it can only be removed directly.
        /// </summary>
        [Fact]
        public void delete_hazard_library_entries_with_their_children()
        {
            Site.Run(() =>
            {
                new LU_HA_GP_Service().Add(new LU_HA_GP { HA_GP_NO = "G1", COMPANY_ID = "C01" });
                new HA_HA_HA_Service().Add(new HA_HA_HA { HA_HA_NO = "H1", HA_GP_NO = "G1", COMPANY_ID = "C01" });
                new HA_HA_HA_Service().Add(new HA_HA_HA { HA_HA_NO = "H2", HA_GP_NO = "G2", COMPANY_ID = "C01" });
                new HA_HA_CT_Service().Add(new HA_HA_CT { HA_CT_NO = "CT1", HA_HA_NO = "H1", COMPANY_ID = "C01" });
                new HA_HA_CT_Service().Add(new HA_HA_CT { HA_CT_NO = "CT2", HA_HA_NO = "H2", COMPANY_ID = "C01" });
                new HA_HA_CT_Service().Add(new HA_HA_CT { HA_CT_NO = "CT3", HA_HA_NO = "H2", COMPANY_ID = "C01" });
                // Company C02 uses the same numbers.
                new LU_HA_GP_Service().Add(new LU_HA_GP { HA_GP_NO = "G1", COMPANY_ID = "C02" });
                new HA_HA_HA_Service().Add(new HA_HA_HA { HA_HA_NO = "H1", HA_GP_NO = "G1", COMPANY_ID = "C02" });
                new HA_HA_CT_Service().Add(new HA_HA_CT { HA_CT_NO = "CT1", HA_HA_NO = "H1", COMPANY_ID = "C02" });

                var helper = new OperTicketClass();
                Assert.Equal("", helper.DeleteCT("CT3", "C01"));
                // Deleting CT3 for C01 leaves C01's CT1 and CT2 and C02's CT1, which shares a
                // number with C01's CT1. They are read back in the order they were added.
                Assert.Equal(new[] { "CT1", "CT2", "CT1" }, System.Linq.Enumerable.Select(new HA_HA_CT_Service().GetList(o => true), o => o.HA_CT_NO));
                // Deleting group G1 must also remove hazard H1 and H1's control CT1, because
                // nothing later in the test deletes them before the zero count.
                Assert.Equal("", helper.DeleteTY("G1", "C01"));
                // H2 is deleted on its own, along with its remaining control CT2, because its
                // group G2 is never reached through DeleteTY.
                Assert.Equal("", helper.DeleteHA("H2", "C01"));
                Assert.Equal(0, new LU_HA_GP_Service().GetCount(o => o.COMPANY_ID == "C01") + new HA_HA_HA_Service().GetCount(o => o.COMPANY_ID == "C01") + new HA_HA_CT_Service().GetCount(o => o.COMPANY_ID == "C01"));
                // Every C02 row with the same numbers survives, so each delete is scoped by
                // company as well as by number.
                Assert.Equal("G1|H1|CT1", new LU_HA_GP_Service().GetOne(o => o.COMPANY_ID == "C02").HA_GP_NO + "|" + new HA_HA_HA_Service().GetOne(o => o.COMPANY_ID == "C02").HA_HA_NO + "|" + new HA_HA_CT_Service().GetOne(o => o.COMPANY_ID == "C02").HA_CT_NO);
            });
        }

        /// <summary>
        /// The state lookup takes the state number as a string and matches it with SYS_ID and
        /// GN_ST_EN against the status table.
        /// </summary>
        [Fact]
        public void state_description()
        {
            Site.Run(() =>
            {
                new LU_GN_ST_Service().Add(new LU_GN_ST { SYS_ID = "C01", GN_ST_EN = "PE_Equipment", GN_ST_ST_P = 1, GN_ST_DE = "运行", DELETEFLAG = 0 });
                new LU_GN_ST_Service().Add(new LU_GN_ST { SYS_ID = "C01", GN_ST_EN = "PE_Equipment", GN_ST_ST_P = 2, GN_ST_DE = "旧检修", DELETEFLAG = 1 });

                var helper = new OperTicketClass();
                Assert.Equal("运行", helper.GetOP_EQ_ST_One("1", "C01", "PE_Equipment").GN_ST_DE);
                // State 2 exists but has DELETEFLAG 1, so the lookup returns null instead of its
                // description.
                Assert.Null(helper.GetOP_EQ_ST_One("2", "C01", "PE_Equipment"));
                // An empty state number is handled differently: the lookup returns a non-null
                // record whose description is null, so reading GN_ST_DE here does not throw.
                Assert.Null(helper.GetOP_EQ_ST_One("", "C01", "PE_Equipment").GN_ST_DE);
            });
        }

        /// <summary>
        /// Seeds a ticket in status 5 with one step, a hazard link on that step, and one row each
        /// in the remark, tip and hazard-note tables, then archives it.
        /// </summary>
        [Fact]
        public void archive_a_ticket_to_history()
        {
            Site.Run(() =>
            {
                // The discipline code DQ is resolved through this lookup row; the history header
                // stores the description, not the code.
                new LU_SA_ZY_Service().Add(new LU_SA_ZY { LU_CODE = "DQ", LU_DESC = "电气", COMPANYID = "C01" });
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP1", COMPANY_ID = "C01", OP_OP_NM = "任务", OP_OP_ZY = "DQ", OP_ST_ID = 5 });
                Plant.Step("OP1", "A", 1, "QF1", "1", "2");
                new LK_OCMD_HA_Service().Add(new LK_OCMD_HA { OCMD_CMD_ID = "A", OCMD_HA_ID = "H1" });
                new LK_OP_SE_Service().Add(new LK_OP_SE { OP_SE_RE_ID = "S1", OP_SE_OP_ID = "OP1", OP_SE_SE_DE = "备注" });
                new LK_OP_TE_Service().Add(new LK_OP_TE { OP_TE_RE_ID = "T1", OP_TE_OP_ID = "OP1", OP_TE_SE_DE = "提示" });
                new LK_OP_HA_Service().Add(new LK_OP_HA { OP_HA_RE_ID = "HA1", OP_HA_OP_ID = "OP1", OP_HA_HA_DE = "触电" });
                var helper = new OperTicketClass();
                // The ticket's status is compared, as a string, with the list of allowed statuses
                // passed in. Status 5 is not in {"6"}, so nothing is moved.
                Assert.Equal("操作票当前状态不允许转为历史票", helper.OP_ChangeToHistory("OP1", new System.Collections.Generic.List<string> { "6" }));
                // An unknown ticket is reported by its number, even though the allowed list would
                // have accepted status 5.
                Assert.Equal("未能查询到编号为OP9的操作票！", helper.OP_ChangeToHistory("OP9", new System.Collections.Generic.List<string> { "5" }));
                // Hazard notes are archived by their own call, made here before the ticket itself
                // is archived.
                Assert.Equal("", helper.HA_ChangeToHistory("OP1", "C01"));
                Assert.Equal("", helper.OP_ChangeToHistory("OP1", new System.Collections.Generic.List<string> { "5" }));

                // Archiving moves the ticket rather than copying it: the live header is gone and a
                // history header with the same number takes its place.
                Assert.Null(new OP_OP_TK_Service().GetOne(o => o.OP_OP_ID == "OP1"));
                OP_HI_TK history = new OP_HI_TK_Service().GetOne(o => o.HI_OP_ID == "OP1");
                Assert.Equal("任务|电气|5", history.HI_OP_NM + "|" + history.HI_OP_ZY_DE + "|" + history.HI_ST_ID);
                // The history step keeps the live step number A, and its hazard link is rewritten
                // into the history link table under that same number.
                Assert.Equal("A", new LK_HI_CMD_Service().GetList(o => o.HI_OP_ID == "OP1").Single().HI_CMD_ID);
                Assert.Equal("H1", new LK_HCMD_HA_Service().GetList(o => o.HCMD_CMD_ID == "A").Single().HCMD_HA_ID);
                Assert.Equal("备注", new LK_OP_HI_SE_Service().GetList(o => o.HI_SE_OP_ID == "OP1").Single().HI_SE_SE_DE);
                Assert.Equal("提示", new LK_OP_HI_TE_Service().GetList(o => o.HI_TE_OP_ID == "OP1").Single().HI_TE_SE_DE);
                Assert.Equal("触电", new LK_OP_HI_HA_Service().GetList(o => o.OP_HA_OP_ID == "OP1").Single().OP_HA_HA_DE);
                // No live step, step-hazard link, remark, tip or hazard-note row may remain, so
                // the two archive calls together empty every live child table of the ticket.
                Assert.Equal(0, new LK_OP_CMD_Service().GetCount(o => true) + new LK_OCMD_HA_Service().GetCount(o => true)
                    + new LK_OP_SE_Service().GetCount(o => true) + new LK_OP_TE_Service().GetCount(o => true) + new LK_OP_HA_Service().GetCount(o => true));
            });
        }

        /// <summary>
        /// UpdateRANewRiskAssess takes the source JSA number, the company and the target JSA
        /// number, and overwrites the target's contents with the source's.
        /// </summary>
        [Fact]
        public void overwrite_a_JSA_from_another()
        {
            Site.Run(() =>
            {
                new RA_RA_RA_Service().Add(new RA_RA_RA { RA_RA_NO_P = "RA1", COMPANY_ID = "C01", RA_RA_DE = "源分析", RA_RA_FX_DJ = "高" });
                new RA_RA_RA_Service().Add(new RA_RA_RA { RA_RA_NO_P = "RA2", COMPANY_ID = "C01", RA_RA_DE = "旧分析" });
                new LK_RA_EQ_Service().Add(new LK_RA_EQ { RA_EQ_RA_ID = "RA1", RA_EQ_EQ_ID = "QF1" });
                new LK_RA_EQ_Service().Add(new LK_RA_EQ { RA_EQ_RA_ID = "RA2", RA_EQ_EQ_ID = "QF9" });
                new LK_RA_ST_Service().Add(new LK_RA_ST { RA_RA_NO = "RA1", WK_ST_NO = 1, WK_ST_DE = "停电" });
                new LK_RA_ST_Service().Add(new LK_RA_ST { RA_RA_NO = "RA2", WK_ST_NO = 1, WK_ST_DE = "旧步骤" });
                new LK_RA_HA_Service().Add(new LK_RA_HA { RA_RA_NO = "RA1", RA_ST_NO = "1", RA_HA_NO = "H1", RA_HA_HA_NO = "G1", RA_HA_DE = "触电" });
                new LK_RA_HA_Service().Add(new LK_RA_HA { RA_RA_NO = "RA2", RA_ST_NO = "1", RA_HA_NO = "H1", RA_HA_HA_NO = "G0", RA_HA_DE = "旧危害" });
                // RA2 also has a hazard under step 2, which RA1 has no counterpart for; the
                // assertions show it is kept.
                new LK_RA_HA_Service().Add(new LK_RA_HA { RA_RA_NO = "RA2", RA_ST_NO = "2", RA_HA_NO = "H1", RA_HA_HA_NO = "G2", RA_HA_DE = "步骤2危害" });
                new LK_RA_CT_Service().Add(new LK_RA_CT { RA_HA_HA_NO = "G1", RA_HA_CT_NO = "C1", RA_HA_NO = "H1", RA_HA_CT_DE = "验电" });
                new LK_RA_CT_Service().Add(new LK_RA_CT { RA_HA_HA_NO = "G0", RA_HA_CT_NO = "C1", RA_HA_NO = "H1", RA_HA_CT_DE = "旧措施" });
                // A third JSA holds the same library hazard and control.
                new LK_RA_HA_Service().Add(new LK_RA_HA { RA_RA_NO = "RA3", RA_ST_NO = "1", RA_HA_NO = "H1", RA_HA_HA_NO = "G3", RA_HA_DE = "触电" });
                // RA3's rows share library hazard H1 and control C1 with the other JSAs. The final
                // count shows that its control under group number G3 is untouched, so cleanup goes
                // by RA_HA_HA_NO and not by those shared numbers.
                new LK_RA_CT_Service().Add(new LK_RA_CT { RA_HA_HA_NO = "G3", RA_HA_CT_NO = "C1", RA_HA_NO = "H1", RA_HA_CT_DE = "验电" });

                Assert.Equal("", new OperTicketClass().UpdateRANewRiskAssess("RA1", "C01", "RA2"));
                RA_RA_RA target = new RA_RA_RA_Service().GetOne(o => o.RA_RA_NO_P == "RA2");
                // The description and risk level come from RA1, and the creator field becomes
                // U001, a value that no row in this test supplies.
                Assert.Equal("源分析|高|U001", target.RA_RA_DE + "|" + target.RA_RA_FX_DJ + "|" + target.RA_RA_CR_ID);
                // Equipment and steps are replaced, not merged: RA2's QF9 and its old step are
                // gone and only RA1's entries remain.
                Assert.Equal("QF1", new LK_RA_EQ_Service().GetList(o => o.RA_EQ_RA_ID == "RA2").Single().RA_EQ_EQ_ID);
                Assert.Equal("停电", new LK_RA_ST_Service().GetList(o => o.RA_RA_NO == "RA2").Single().WK_ST_DE);
                // The step-1 hazard copied into RA2 gets a new group number instead of RA1's G1,
                // so the two JSAs never share control rows.
                LK_RA_HA hazard = new LK_RA_HA_Service().GetList(o => o.RA_RA_NO == "RA2" && o.RA_ST_NO == "1").Single();
                Assert.Equal("触电", hazard.RA_HA_DE);
                Assert.NotEqual("G1", hazard.RA_HA_HA_NO);
                // The copied control hangs off that new group number, while RA2's old group G0 and
                // its control are removed.
                Assert.Equal("验电", new LK_RA_CT_Service().GetList(o => o.RA_HA_HA_NO == hazard.RA_HA_HA_NO).Single().RA_HA_CT_DE);
                Assert.Null(new LK_RA_CT_Service().GetOne(o => o.RA_HA_HA_NO == "G0"));
                // RA1 keeps its single hazard, so the overwrite only reads the source.
                Assert.Equal(1, new LK_RA_HA_Service().GetCount(o => o.RA_RA_NO == "RA1"));
                Assert.Equal("步骤2危害", new LK_RA_HA_Service().GetOne(o => o.RA_RA_NO == "RA2" && o.RA_ST_NO == "2").RA_HA_DE);
                Assert.Equal(1, new LK_RA_CT_Service().GetCount(o => o.RA_HA_HA_NO == "G3"));
            });
        }

        /// <summary>
        /// CopyFromHistory takes the source history number, the target ticket, the company and an
        /// equipment entity key. HA_DeleteThenCopyFromHistory takes the target first and the source
        /// second.
        /// </summary>
        [Fact]
        public void load_a_history_ticket_into_a_ticket()
        {
            Site.Run(() =>
            {
                Plant.Seed();
                new OP_HI_TK_Service().Add(new OP_HI_TK { HI_OP_ID = "HI1", HI_OP_NM = "历史任务", HI_MAP_ID = "M1", COMPANY_ID = "C01" });
                // History steps are added out of order (order 2 before order 1), so the check on
                // descriptions shows the copy follows CMD_ORDER, not insertion order.
                new LK_HI_CMD_Service().Add(new LK_HI_CMD { HI_OP_ID = "HI1", HI_CMD_ID = "H-B", HI_CMD_DE = "断开QF1", EQ_MA_NO_P = "QF1", EQ_FR_ST = "1", EQ_TO_ST = "2", CMD_ORDER = 2, OP_CMD_IS = 1 });
                new LK_HI_CMD_Service().Add(new LK_HI_CMD { HI_OP_ID = "HI1", HI_CMD_ID = "H-A", HI_CMD_DE = "拉开QS1", EQ_MA_NO_P = "QS1", EQ_FR_ST = "1", EQ_TO_ST = "2", CMD_ORDER = 1, OP_CMD_IS = 1 });
                // The hazard link belongs to history step H-B, which becomes OP1's second step, so
                // the link must follow that step to its new number.
                new LK_HCMD_HA_Service().Add(new LK_HCMD_HA { HCMD_CMD_ID = "H-B", HCMD_HA_ID = "HZ1" });
                new LK_OP_HI_SE_Service().Add(new LK_OP_HI_SE { HI_SE_RE_ID = "S1", HI_SE_OP_ID = "HI1", HI_SE_SE_DE = "历史备注" });
                new LK_OP_HI_TE_Service().Add(new LK_OP_HI_TE { HI_TE_RE_ID = "T1", HI_TE_OP_ID = "HI1", HI_TE_SE_DE = "历史提示" });
                new LK_OP_HI_HA_Service().Add(new LK_OP_HI_HA { OP_HA_RE_ID = "A1", OP_HA_OP_ID = "HI1", OP_HA_HA_DE = "历史危险点" });
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP1", COMPANY_ID = "C01" });
                // OP1 already holds step OLD and remark S0. The single-row checks show both are
                // replaced by the copy, not merged with it.
                Plant.Step("OP1", "OLD", 1, "QF1", "2", "1");
                new LK_OP_SE_Service().Add(new LK_OP_SE { OP_SE_RE_ID = "S0", OP_SE_OP_ID = "OP1", OP_SE_SE_DE = "旧备注" });

                var helper = new OperTicketClass();
                Assert.Equal("", helper.CopyFromHistory("HI1", "OP1", "C01", "PE_Equipment"));
                Assert.Equal("", helper.HA_DeleteThenCopyFromHistory("OP1", "HI1", "C01"));
                // The ticket header takes the history ticket's name and map number.
                Assert.Equal("历史任务|M1", new OP_OP_TK_Service().GetOne(o => o.OP_OP_ID == "OP1").OP_OP_NM + "|" + new OP_OP_TK_Service().GetOne(o => o.OP_OP_ID == "OP1").OP_MAP_ID);
                var steps = new LK_OP_CMD_Service().GetList(o => o.OP_OP_ID == "OP1").OrderBy(o => o.CMD_ORDER).ToList();
                Assert.Equal("拉开QS1|断开QF1", string.Join("|", steps.Select(o => o.OP_CMD_DE)));
                // steps[1] is the copy of H-B (order 2), and its hazard link now points at the
                // copy's step number.
                Assert.Equal("HZ1", new LK_OCMD_HA_Service().GetList(o => o.OCMD_CMD_ID == steps[1].OP_CMD_ID).Single().OCMD_HA_ID);
                Assert.Equal("历史备注", new LK_OP_SE_Service().GetList(o => o.OP_SE_OP_ID == "OP1").Single().OP_SE_SE_DE);
                Assert.Equal("历史提示", new LK_OP_TE_Service().GetList(o => o.OP_TE_OP_ID == "OP1").Single().OP_TE_SE_DE);
                Assert.Equal("历史危险点", new LK_OP_HA_Service().GetList(o => o.OP_HA_OP_ID == "OP1").Single().OP_HA_HA_DE);
                // An empty source number is rejected with a message, and the ticket keeps what it
                // had.
                Assert.Equal("未获取到模板、历史票或源操作票的编号", helper.CopyFromHistory("", "OP1", "C01", "PE_Equipment"));
                // A refused step is reported even when a later step is added.
                new LK_ES_ES_Service().Add(new LK_ES_ES { EQ_MA_NO_P = "QF1", STATE_ID = 2, BS_GROUP = "1", EQ_MA_NO_P2 = "QS2", STATE_ID2 = 2, ES_OP_DE = "拉开QS2" });
                // The rule says QF1 may reach state 2 only after QS2 reaches state 2 in group 1.
                // The QS2 step comes at order 3, after the QF1 step at order 2, so the QF1 step is
                // refused. The result lists it with its prerequisite and ends with two line
                // breaks.
                new LK_HI_CMD_Service().Add(new LK_HI_CMD { HI_OP_ID = "HI1", HI_CMD_ID = "H-C", HI_CMD_DE = "拉开QS2", EQ_MA_NO_P = "QS2", EQ_FR_ST = "1", EQ_TO_ST = "2", CMD_ORDER = 3, OP_CMD_IS = 1 });
                Assert.Equal("以下操作步骤未能添加：★检修【QF1】，须先有以下操作步骤：【拉开QS2】\n\n", helper.CopyFromHistory("HI1", "OP1", "C01", "PE_Equipment"));
            });
        }

        /// <summary>
        /// CopyFromHistory2 loads from another live ticket. It also copies the source ticket's JSA
        /// content into the JSA linked to the target ticket.
        /// </summary>
        [Fact]
        public void load_another_live_ticket_into_a_ticket()
        {
            Site.Run(() =>
            {
                Plant.Seed();
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "SRC", COMPANY_ID = "C01", OP_OP_NM = "源任务", OP_RA_NO_P = "RA1" });
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP1", COMPANY_ID = "C01", OP_RA_NO_P = "RA2" });
                new RA_RA_RA_Service().Add(new RA_RA_RA { RA_RA_NO_P = "RA1", COMPANY_ID = "C01", RA_RA_DE = "源分析" });
                new RA_RA_RA_Service().Add(new RA_RA_RA { RA_RA_NO_P = "RA2", COMPANY_ID = "C01" });
                Plant.Step("SRC", "S-A", 1, "QS1", "1", "2");
                new LK_OCMD_HA_Service().Add(new LK_OCMD_HA { OCMD_CMD_ID = "S-A", OCMD_HA_ID = "HZ1" });
                new LK_OP_SE_Service().Add(new LK_OP_SE { OP_SE_RE_ID = "S1", OP_SE_OP_ID = "SRC", OP_SE_SE_DE = "源备注" });
                // This is OP1's own step; the single-row check shows it is replaced by the copied
                // step.
                Plant.Step("OP1", "OLD", 1, "QF1", "2", "1");

                Assert.Equal("", new OperTicketClass().CopyFromHistory2("SRC", "OP1", "C01", "PE_Equipment"));
                LK_OP_CMD copy = new LK_OP_CMD_Service().GetList(o => o.OP_OP_ID == "OP1").Single();
                Assert.Equal("S-A|QS1", copy.OP_CMD_DE + "|" + copy.EQ_MA_NO_P);
                // The copied step gets a new number, so the source and target steps remain
                // separate rows.
                Assert.NotEqual("S-A", copy.OP_CMD_ID);
                Assert.Equal("HZ1", new LK_OCMD_HA_Service().GetList(o => o.OCMD_CMD_ID == copy.OP_CMD_ID).Single().OCMD_HA_ID);
                // The source step's link stays in place; the copy adds a second link for the new
                // step.
                Assert.Equal(1, new LK_OCMD_HA_Service().GetCount(o => o.OCMD_CMD_ID == "S-A"));
                Assert.Equal("源备注", new LK_OP_SE_Service().GetList(o => o.OP_SE_OP_ID == "OP1").Single().OP_SE_SE_DE);
                Assert.Equal("源任务", new OP_OP_TK_Service().GetOne(o => o.OP_OP_ID == "OP1").OP_OP_NM);
                // The target keeps its own JSA number RA2, whose description is overwritten from
                // RA1, the JSA of SRC.
                Assert.Equal("源分析", new RA_RA_RA_Service().GetOne(o => o.RA_RA_NO_P == "RA2").RA_RA_DE);
            });
        }

        /// <summary>
        /// OP_ChangeToTemplate takes the ticket number, a list of allowed states (empty here, and
        /// still accepted) and a value that ends up in the template's TP_RA_ID.
        /// </summary>
        [Fact]
        public void turn_a_ticket_into_a_template()
        {
            Site.Run(() =>
            {
                Plant.Jsa();
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP1", COMPANY_ID = "C01", OP_OP_NM = "任务", OP_RA_NO_P = "RA1", OP_OH_IS = 1 });
                Plant.Step("OP1", "A", 1, "QF1", "1", "2");
                new LK_OCMD_HA_Service().Add(new LK_OCMD_HA { OCMD_CMD_ID = "A", OCMD_HA_ID = "HZ1" });
                new LK_OP_SE_Service().Add(new LK_OP_SE { OP_SE_RE_ID = "S1", OP_SE_OP_ID = "OP1", OP_SE_SE_DE = "备注" });
                new LK_OP_TE_Service().Add(new LK_OP_TE { OP_TE_RE_ID = "T1", OP_TE_OP_ID = "OP1", OP_TE_SE_DE = "提示" });
                new LK_OP_HA_Service().Add(new LK_OP_HA { OP_HA_RE_ID = "HA1", OP_HA_OP_ID = "OP1", OP_HA_HA_DE = "触电" });
                var helper = new OperTicketClass();
                Assert.Equal("", helper.OP_ChangeToTemplate("OP1", new System.Collections.Generic.List<string>(), "U001"));
                // The template is found through FR_OP_ID, the number of the ticket it came from.
                // HA_ChangeToTemplate needs the template number, so it can only run after the
                // template header exists.
                OP_TP_TK template = new OP_TP_TK_Service().GetOne(o => o.FR_OP_ID == "OP1");
                Assert.Equal("", helper.HA_ChangeToTemplate("OP1", template.TP_OP_ID, "C01"));

                Assert.Equal("任务|U001|1", template.TP_OP_NM + "|" + template.TP_RA_ID + "|" + template.OP_OH_IS);
                LK_TP_CMD step = new LK_TP_CMD_Service().GetList(o => o.TP_OP_ID == template.TP_OP_ID).Single();
                Assert.Equal("A|QF1", step.TP_CMD_DE + "|" + step.EQ_MA_NO_P);
                Assert.Equal("HZ1", new LK_TCMD_HA_Service().GetList(o => o.TCMD_CMD_ID == step.TP_CMD_ID).Single().TCMD_HA_ID);
                Assert.Equal("备注", new LK_OP_TP_SE_Service().GetList(o => o.TP_SE_OP_ID == template.TP_OP_ID).Single().TP_SE_SE_DE);
                Assert.Equal("提示", new LK_OP_TP_TE_Service().GetList(o => o.TP_TE_OP_ID == template.TP_OP_ID).Single().TP_TE_SE_DE);
                // Hazard notes are copied to the template and also stay on the ticket, unlike
                // archiving, which empties the live tables.
                Assert.Equal("触电", new LK_OP_TP_HA_Service().GetList(o => o.OP_HA_OP_ID == template.TP_OP_ID).Single().OP_HA_HA_DE);
                Assert.Equal("触电", new LK_OP_HA_Service().GetList(o => o.OP_HA_OP_ID == "OP1").Single().OP_HA_HA_DE);
                // The template gets its own template-JSA number, whose row carries the description
                // of the ticket's JSA RA1.
                Assert.Equal("停电作业分析", new RA_TP_RA_Service().GetOne(o => o.RA_TP_NO_P == template.TP_RA_NO_P).RA_TP_DE);
                // Turning a ticket into a template keeps the live ticket.
                Assert.NotNull(new OP_OP_TK_Service().GetOne(o => o.OP_OP_ID == "OP1"));
            });
        }

        /// <summary>
        /// Chains three copies, each under a new number: RA1 into a template JSA, that template
        /// into a live JSA, and that live JSA into another live one.
        /// </summary>
        [Fact]
        public void copy_a_JSA_under_a_new_number()
        {
            Site.Run(() =>
            {
                Plant.Jsa();
                // Sets up three workflow definitions for PE_RiskAssess: one for the whole company,
                // one for department D01, and a D01 one with IN_USE 0.
                new BaseService<OA_WORKFLOWNAME>().Add(new OA_WORKFLOWNAME { FLOW_ID = "RA-V1", FLOW_KEY = "PE_RiskAssess", COMPANY_ID = "C01", IN_USE = 1 });
                new BaseService<OA_WORKFLOWNAME>().Add(new OA_WORKFLOWNAME { FLOW_ID = "RA-D01", FLOW_KEY = "PE_RiskAssess", COMPANY_ID = "C01", DEPART_CODE = "D01", IN_USE = 1 });
                new BaseService<OA_WORKFLOWNAME>().Add(new OA_WORKFLOWNAME { FLOW_ID = "RA-OLD", FLOW_KEY = "PE_RiskAssess", COMPANY_ID = "C01", DEPART_CODE = "D01", IN_USE = 0 });
                var helper = new OperTicketClass();
                string template, live, copy;
                Assert.Equal("", helper.AddNewTPRiskAssess("RA1", "C01", out template));
                Assert.Equal("", helper.AddNewRiskAssess(template, "C01", out live));
                Assert.Equal("", helper.AddRANewRiskAssess(live, "C01", out copy));
                // Skip(1) drops RA1, so this only checks that the three generated numbers differ
                // from one another.
                Assert.Equal(3, new[] { "RA1", template, live, copy }.Skip(1).Distinct().Count());

                RA_TP_RA templateJsa = new RA_TP_RA_Service().GetOne(o => o.RA_TP_NO_P == template);
                // The generated JSAs record RA-D01, the in-use department definition, not the
                // company-wide RA-V1 or the unused RA-OLD.
                Assert.Equal("停电作业分析|RA-D01", templateJsa.RA_TP_DE + "|" + templateJsa.RA_WF_VE);
                LK_RA_TP_HA templateHazard = new LK_RA_TP_HA_Service().GetList(o => o.RA_TP_RA_NO == template).Single();
                // The template control is found through the template hazard's group number, so the
                // hazard and its control are copied as a pair.
                Assert.Equal("验电", new LK_RA_TP_CT_Service().GetList(o => o.RA_TP_HA_HA_NO == templateHazard.RA_TP_HA_HA_NO).Single().RA_TP_HA_CT_DE);
                // Both live JSAs must still carry the equipment, step, hazard and control after
                // two further copies.
                foreach (string number in new[] { live, copy })
                {
                    Assert.Equal("停电作业分析|RA-D01", new RA_RA_RA_Service().GetOne(o => o.RA_RA_NO_P == number).RA_RA_DE + "|" + new RA_RA_RA_Service().GetOne(o => o.RA_RA_NO_P == number).RA_WF_VE);
                    Assert.Equal("QF1", new LK_RA_EQ_Service().GetList(o => o.RA_EQ_RA_ID == number).Single().RA_EQ_EQ_ID);
                    Assert.Equal("停电", new LK_RA_ST_Service().GetList(o => o.RA_RA_NO == number).Single().WK_ST_DE);
                    LK_RA_HA hazard = new LK_RA_HA_Service().GetList(o => o.RA_RA_NO == number).Single();
                    Assert.Equal("验电", new LK_RA_CT_Service().GetList(o => o.RA_HA_HA_NO == hazard.RA_HA_HA_NO).Single().RA_HA_CT_DE);
                }
            });
        }

        [Fact]
        public void load_a_template_into_a_ticket()
        {
            Site.Run(() =>
            {
                Plant.Seed();
                new OP_TP_TK_Service().Add(new OP_TP_TK { TP_OP_ID = "TP1", TP_OP_NM = "模板任务", TP_MAP_ID = "M1", COMPANY_ID = "C01" });
                new LK_TP_CMD_Service().Add(new LK_TP_CMD { TP_CMD_ID = "T-B", TP_OP_ID = "TP1", TP_CMD_DE = "断开QF1", EQ_MA_NO_P = "QF1", EQ_FR_ST = "1", EQ_TO_ST = "2", CMD_ORDER = 2, OP_CMD_IS = 1 });
                new LK_TP_CMD_Service().Add(new LK_TP_CMD { TP_CMD_ID = "T-A", TP_OP_ID = "TP1", TP_CMD_DE = "拉开QS1", EQ_MA_NO_P = "QS1", EQ_FR_ST = "1", EQ_TO_ST = "2", CMD_ORDER = 1, OP_CMD_IS = 1 });
                new LK_TCMD_HA_Service().Add(new LK_TCMD_HA { TCMD_CMD_ID = "T-B", TCMD_HA_ID = "HZ1" });
                new LK_OP_TP_SE_Service().Add(new LK_OP_TP_SE { TP_SE_RE_ID = "S1", TP_SE_OP_ID = "TP1", TP_SE_SE_DE = "模板备注" });
                new LK_OP_TP_TE_Service().Add(new LK_OP_TP_TE { TP_TE_RE_ID = "T1", TP_TE_OP_ID = "TP1", TP_TE_SE_DE = "模板提示" });
                new LK_OP_TP_HA_Service().Add(new LK_OP_TP_HA { OP_HA_RE_ID = "A1", OP_HA_OP_ID = "TP1", OP_HA_HA_DE = "模板危险点" });
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP1", COMPANY_ID = "C01" });
                Plant.Step("OP1", "OLD", 1, "QF1", "2", "1");

                var helper = new OperTicketClass();
                Assert.Equal("", helper.CopyFromTemplate("TP1", "OP1", "C01", "PE_Equipment"));
                Assert.Equal("", helper.HA_DeleteAndCopyFromTemplate("TP1", "OP1", "C01"));
                var steps = new LK_OP_CMD_Service().GetList(o => o.OP_OP_ID == "OP1").OrderBy(o => o.CMD_ORDER).ToList();
                Assert.Equal("拉开QS1|断开QF1", string.Join("|", steps.Select(o => o.OP_CMD_DE)));
                Assert.Equal("HZ1", new LK_OCMD_HA_Service().GetList(o => o.OCMD_CMD_ID == steps[1].OP_CMD_ID).Single().OCMD_HA_ID);
                Assert.Equal("模板备注", new LK_OP_SE_Service().GetList(o => o.OP_SE_OP_ID == "OP1").Single().OP_SE_SE_DE);
                Assert.Equal("模板提示", new LK_OP_TE_Service().GetList(o => o.OP_TE_OP_ID == "OP1").Single().OP_TE_SE_DE);
                Assert.Equal("模板危险点", new LK_OP_HA_Service().GetList(o => o.OP_HA_OP_ID == "OP1").Single().OP_HA_HA_DE);
                Assert.Equal("模板任务|M1", new OP_OP_TK_Service().GetOne(o => o.OP_OP_ID == "OP1").OP_OP_NM + "|" + new OP_OP_TK_Service().GetOne(o => o.OP_OP_ID == "OP1").OP_MAP_ID);
            });
        }

        /// <summary>
        /// GetCopyOperTicket answers "Y|number" on success, so the new ticket is read through
        /// result[1].
        /// </summary>
        [Fact]
        public void duplicate_a_ticket_as_a_new_draft()
        {
            Site.Run(() =>
            {
                Plant.Jsa();
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP1", COMPANY_ID = "C01", OP_OP_NM = "任务", OP_ST_ID = 7, OP_RA_NO_P = "RA1", OP_DO_ID = "U1" });
                Plant.Step("OP1", "A", 1, "QF1", "1", "2");
                new LK_OCMD_HA_Service().Add(new LK_OCMD_HA { OCMD_CMD_ID = "A", OCMD_HA_ID = "HZ1" });
                new LK_OP_TE_Service().Add(new LK_OP_TE { OP_TE_RE_ID = "T1", OP_TE_OP_ID = "OP1", OP_TE_SE_DE = "提示" });

                string[] result = new OperTicketClass().GetCopyOperTicket("OP1", "C01").Split('|');
                Assert.Equal("Y", result[0]);
                OP_OP_TK copy = new OP_OP_TK_Service().GetOne(o => o.OP_OP_ID == result[1]);
                // The copy restarts in status 1 from status 7, keeps the name and doer, and is
                // marked with OP_OP_CP = 1.
                Assert.Equal("任务|1|U1|1", copy.OP_OP_NM + "|" + copy.OP_ST_ID + "|" + copy.OP_DO_ID + "|" + copy.OP_OP_CP);
                // The copy is linked to a new JSA copy instead of sharing RA1.
                Assert.NotEqual("RA1", copy.OP_RA_NO_P);
                Assert.Equal("停电作业分析", new RA_RA_RA_Service().GetOne(o => o.RA_RA_NO_P == copy.OP_RA_NO_P).RA_RA_DE);
                LK_OP_CMD step = new LK_OP_CMD_Service().GetList(o => o.OP_OP_ID == copy.OP_OP_ID).Single();
                // The copied step keeps its description, with OP_CMD_IS set to 0.
                Assert.Equal("A|0", step.OP_CMD_DE + "|" + step.OP_CMD_IS);
                Assert.Equal("HZ1", new LK_OCMD_HA_Service().GetList(o => o.OCMD_CMD_ID == step.OP_CMD_ID).Single().OCMD_HA_ID);
                Assert.Equal("提示", new LK_OP_TE_Service().GetList(o => o.OP_TE_OP_ID == copy.OP_OP_ID).Single().OP_TE_SE_DE);
                // A workflow instance is started for the new ticket: entity PE_OperTicket, node 1,
                // the ticket name as title. The starter U001 comes from no row written here.
                OA_WORKFLOWINSTANCE flow = new BaseService<OA_WORKFLOWINSTANCE>().GetOne(o => o.BUSINESS_ID == copy.OP_OP_ID);
                Assert.Equal("PE_OperTicket|1|U001|任务", flow.ENTITY_ID + "|" + flow.NODE_ID + "|" + flow.STARTER + "|" + flow.TITLE);
                // An unknown source ticket fails with "N|" and a fixed message prefix; only the
                // prefix is checked, since error detail follows it.
                Assert.StartsWith("N|复制操作票失败：", new OperTicketClass().GetCopyOperTicket("OP9", "C01"));
                // The same in company C02: its own number and its own workflow instance.
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP2", COMPANY_ID = "C02", OP_OP_NM = "乙任务" });
                // OP2 has no JSA link and no steps, and copying it still succeeds.
                string[] other = new OperTicketClass().GetCopyOperTicket("OP2", "C02").Split('|');
                Assert.NotEqual(result[1], other[1]);
                // The workflow instance is created under the source ticket's company, and the copy
                // keeps the C02 ticket's name.
                Assert.Equal("C02|乙任务", new BaseService<OA_WORKFLOWINSTANCE>().GetOne(o => o.BUSINESS_ID == other[1]).COMPANY_ID + "|" + new OP_OP_TK_Service().GetOne(o => o.OP_OP_ID == other[1]).OP_OP_NM);
            });
        }

        /// <summary>
        /// Shared seed for the last two tests. TP1 is a one-step template with TP_EQ_NO QF1, and
        /// its step text contains XXX. ISO1 is a C01 isolation point whose description replaces
        /// that XXX when a ticket is built for it.
        /// </summary>
        private static void Template()
        {
            Plant.Seed();
            new OP_TP_TK_Service().Add(new OP_TP_TK { TP_OP_ID = "TP1", TP_OP_NM = "停电操作", TP_TY_ID = "R", COMPANY_ID = "C01", TP_EQ_NO = "QF1", OP_OH_IS = 1 });
            new LK_TP_CMD_Service().Add(new LK_TP_CMD { TP_CMD_ID = "T-A", TP_OP_ID = "TP1", TP_CMD_DE = "拉开XXX隔离刀闸", EQ_MA_NO_P = "QS1", EQ_FR_ST = "1", EQ_TO_ST = "2", CMD_ORDER = 1, OP_CMD_IS = 1 });
            new SA_IS_PO_Service().Add(new SA_IS_PO { IS_PO_NO_P = "ISO1", COMPANY_ID = "C01", IS_PO_DE = "1号炉" });
            // TP2: its first step is refused, since QF1 may go to 检修 only after QS2; its second step passes.
            new LK_ES_ES_Service().Add(new LK_ES_ES { EQ_MA_NO_P = "QF1", STATE_ID = 2, BS_GROUP = "1", EQ_MA_NO_P2 = "QS2", STATE_ID2 = 2, ES_OP_DE = "拉开QS2" });
            new OP_TP_TK_Service().Add(new OP_TP_TK { TP_OP_ID = "TP2", TP_OP_NM = "顺序有误", COMPANY_ID = "C01" });
            new LK_TP_CMD_Service().Add(new LK_TP_CMD { TP_CMD_ID = "T-1", TP_OP_ID = "TP2", TP_CMD_DE = "断开QF1", EQ_MA_NO_P = "QF1", EQ_FR_ST = "1", EQ_TO_ST = "2", CMD_ORDER = 1, OP_CMD_IS = 1 });
            new LK_TP_CMD_Service().Add(new LK_TP_CMD { TP_CMD_ID = "T-2", TP_OP_ID = "TP2", TP_CMD_DE = "拉开QS1", EQ_MA_NO_P = "QS1", EQ_FR_ST = "1", EQ_TO_ST = "2", CMD_ORDER = 2, OP_CMD_IS = 1 });
        }

        [Fact]
        public void new_ticket_from_a_template()
        {
            Site.Run(() =>
            {
                Template();
                new LU_GN_ST_Service().Add(new LU_GN_ST { SYS_ID = "C01", GN_ST_EN = "PE_OperTicket", GN_ST_ST_P = 1, GN_ST_DE = "编辑" });
                new LU_GN_ST_Service().Add(new LU_GN_ST { SYS_ID = "C01", GN_ST_EN = "PE_OperTicket", GN_ST_ST_P = 3, GN_ST_DE = "审核" });
                var helper = new OperTicketClass();
                // With only a template and a company, the header and step are copied as they are.
                // The name, TP_EQ_NO as OP_EQ_NO, the template number and OP_OH_IS carry over, and
                // XXX is left in the step text.
                string[] plain = helper.AddFromTemplate("TP1", "C01").Split('|');
                Assert.Equal("Y", plain[0]);
                OP_OP_TK ticket = new OP_OP_TK_Service().GetOne(o => o.OP_OP_ID == plain[1]);
                Assert.Equal("停电操作|QF1|TP1|1", ticket.OP_OP_NM + "|" + ticket.OP_EQ_NO + "|" + ticket.OP_TP_ID + "|" + ticket.OP_OH_IS);
                Assert.Equal("拉开XXX隔离刀闸", new LK_OP_CMD_Service().GetList(o => o.OP_OP_ID == plain[1]).Single().OP_CMD_DE);
                // With no options set, the workflow instance starts at node 1.
                Assert.Equal("1", new BaseService<OA_WORKFLOWINSTANCE>().GetOne(o => o.BUSINESS_ID == plain[1]).NODE_ID);

                new T_OPTIONSCENTRAL_Service().Add(new T_OPTIONSCENTRAL { COMPANYID = "C01", STRGROUP = "OperTicket", STROPTION = "ST_AddOPByStatu", STRVALUE = "U9" });
                // With isolation point ISO1, the point's description is prefixed to the name
                // ("1号炉" + "停电操作" gives "1号炉停电操作"), OP_EQ_NO becomes ISO1, and XXX in the step
                // becomes the same description.
                string[] isolated = helper.AddFromTemplate("TP1", "C01", "ISO1").Split('|');
                ticket = new OP_OP_TK_Service().GetOne(o => o.OP_OP_ID == isolated[1]);
                Assert.Equal("1号炉停电操作|ISO1", ticket.OP_OP_NM + "|" + ticket.OP_EQ_NO);
                Assert.Equal("拉开1号炉隔离刀闸", new LK_OP_CMD_Service().GetList(o => o.OP_OP_ID == isolated[1]).Single().OP_CMD_DE);
                // With ST_AddOPByStatu set, the instance is placed at node 3, and one approval
                // record for node 1 names the option's value U9 as approver and U001 as user.
                Assert.Equal("3", new BaseService<OA_WORKFLOWINSTANCE>().GetOne(o => o.BUSINESS_ID == isolated[1]).NODE_ID);
                OA_WORKFLOWAPPROVE approval = new BaseService<OA_WORKFLOWAPPROVE>().GetList(o => o.BUSINESS_ID == isolated[1]).Single();
                Assert.Equal("1|U9|U001", approval.NODE_ID + "|" + approval.APPROVER + "|" + approval.USER_ID);

                new T_OPTIONSCENTRAL_Service().Add(new T_OPTIONSCENTRAL { COMPANYID = "C01", STRGROUP = "OperTicket", STROPTION = "OPIsApprove", STRVALUE = "1" });
                string[] approved = helper.AddFromTemplate("TP1", "C01").Split('|');
                // With OPIsApprove also set to 1, a call without an isolation point starts at node
                // 1.
                Assert.Equal("1", new BaseService<OA_WORKFLOWINSTANCE>().GetOne(o => o.BUSINESS_ID == approved[1]).NODE_ID);
                Assert.Equal("N|未获取到模板、历史票或源操作票的编号", helper.AddFromTemplate("", "C01"));
                // A missing template and an unknown template give the same "N|" message, so the
                // text cannot tell the two apart.
                Assert.Equal("N|未获取到模板、历史票或源操作票的编号", helper.AddFromTemplate("TP9", "C01"));
                // TP2's refused first step makes the whole add fail, returning "N|" followed by
                // the refusal text.
                Assert.Equal("N|以下操作步骤未能添加：★检修【QF1】，须先有以下操作步骤：【拉开QS2】\n\n", helper.AddFromTemplate("TP2", "C01"));
            });
        }

        /// <summary>
        /// AddOperTicket takes a template, an intake number, an isolation point, a doer id and
        /// name, two values stored in OP_OP_JZ and OP_OP_XK, and a company. It returns "" on
        /// success or a report line per isolation point.
        /// </summary>
        [Fact]
        public void one_ticket_per_isolation_point_and_intake_number()
        {
            Site.Run(() =>
            {
                Template();
                var helper = new OperTicketClass();
                Assert.Equal("", helper.AddOperTicket("TP1", "IC1", "ISO1", "U1", "李四", "2", "RO1", "C01"));
                // The ticket is found by intake number, and as with AddFromTemplate its name
                // carries the isolation point's description as a prefix.
                OP_OP_TK ticket = new OP_OP_TK_Service().GetOne(o => o.OP_IC_NO == "IC1");
                Assert.Equal("1号炉停电操作|U1|李四|2|RO1", ticket.OP_OP_NM + "|" + ticket.OP_DO_ID + "|" + ticket.OP_DO_US + "|" + ticket.OP_OP_JZ + "|" + ticket.OP_OP_XK);
                // Repeating the same intake number and isolation point reports the existing
                // ticket's number and adds nothing, which the count of one confirms.
                Assert.Equal("隔离点：ISO1已生成操作票:" + ticket.OP_OP_ID + "，自动过滤不在生成！\n", helper.AddOperTicket("TP1", "IC1", "ISO1", "U1", "李四", "2", "RO1", "C01"));
                Assert.Equal(1, new OP_OP_TK_Service().GetCount(o => true));
                // An empty template gives ISO1's failure report; only its start is fixed, since
                // detail follows.
                Assert.StartsWith("隔离点：ISO1生成操作票失败！", helper.AddOperTicket("", "IC1", "ISO1", "U1", "李四", "2", "RO1", "C01"));
                // Under the new intake number IC2 the duplicate check does not apply. TP2's
                // refusal is appended as detail: the refusal text with its two line breaks, then
                // one more that ends the isolation point's report.
                Assert.Equal("隔离点：ISO1生成操作票失败！详情：以下操作步骤未能添加：★检修【QF1】，须先有以下操作步骤：【拉开QS2】\n\n\n", helper.AddOperTicket("TP2", "IC2", "ISO1", "U1", "李四", "2", "RO1", "C01"));
            });
        }
    }
}
