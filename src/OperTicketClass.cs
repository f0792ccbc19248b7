using System;
using System.Collections.Generic;
using System.Linq;
using BrateRex.Qx.OperTicket.Service;
using BrateRex.Qx.OperTicket.Domain;
using BrateRex.Qx.Module.Common.Service;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.Sys.BLL;
using BrateRex.Qx.Safety.WorkFlow.Service;
using BrateRex.Qx.Safety.WorkFlow.Domain;
using BrateRex.Qx.JSA.Domain;
using BrateRex.Qx.JSA.Service;
using BrateRex.Qx.Permit.Domain;
using BrateRex.Qx.Permit.Serivce;
using BrateRex.Qx.Doc.Domain;
using BrateRex.Qx.Doc.Service;
using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.Extensions;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Linq.Expressions;
using BrateRex.Qx.Outage.Service;
using BrateRex.Qx.Outage.Domain;
using BrateRex.Qx.Workflow;
using BrateRex.Qx.Workflow.BLL;
using BrateRex.Qx.Together;
using BrateRex.Qx.IsoCert.Service;

namespace BrateRex.Qx.OperTicket.HelperInfo
{
    /// <summary>
    /// 操作票
    /// </summary>
    public class OperTicketClass : System.Web.UI.Page
    {
        /// <summary>
        /// Live ticket header rows. Most methods look these up by OP_OP_ID alone; AddOperTicket
        /// looks them up by template, accepting number, isolation point and company. All reads,
        /// updates, adds and deletes of live headers in this class go through this one instance.
        /// </summary>
        private OP_OP_TK_Service _OP_OP_TK_Service = new OP_OP_TK_Service();
        /// <summary>
        /// History header rows: OP_ChangeToHistory adds them under the live ticket's id, and
        /// CopyFromHistory reads them back by HI_OP_ID.
        /// </summary>
        private OP_HI_TK_Service _OP_HI_TK_Service = new OP_HI_TK_Service();
        /// <summary>
        /// Live step rows, tied to a ticket through OP_OP_ID. The archive, copy and clone methods
        /// read, add and delete through this instance; the copy methods sort by CMD_ORDER in memory
        /// after reading.
        /// </summary>
        private LK_OP_CMD_Service _LK_OP_CMD_Service = new LK_OP_CMD_Service();
        /// <summary>
        /// History step rows, written when a ticket is archived and read back, sorted by CMD_ORDER,
        /// by CopyFromHistory.
        /// </summary>
        private LK_HI_CMD_Service _LK_HI_CMD_Service = new LK_HI_CMD_Service();
        /// <summary>
        /// Hazard rows of a live ticket, tied through OP_HA_OP_ID; only the HA_ methods below read
        /// or write them.
        /// </summary>
        private LK_OP_HA_Service _LK_OP_HA_Service = new LK_OP_HA_Service();
        /// <summary>
        /// History copy of the hazard rows: HA_ChangeToHistory fills it and
        /// HA_DeleteThenCopyFromHistory reads it.
        /// </summary>
        private LK_OP_HI_HA_Service _LK_OP_HI_HA_Service = new LK_OP_HI_HA_Service();
        /// <summary>
        /// Template copy of the hazard rows: HA_ChangeToTemplate fills it and
        /// HA_DeleteAndCopyFromTemplate reads it.
        /// </summary>
        private LK_OP_TP_HA_Service _LK_OP_TP_HA_Service = new LK_OP_TP_HA_Service();
        /// <summary>
        /// Template header rows. OP_ChangeToTemplate adds them; CopyFromTemplate and
        /// AddFromTemplate read them by TP_OP_ID.
        /// </summary>
        private OP_TP_TK_Service _OP_TP_TK_Service = new OP_TP_TK_Service();
        /// <summary>
        /// Template step rows, tied through TP_OP_ID. OP_ChangeToTemplate writes them with fresh
        /// step ids, and both template copy methods read them sorted by CMD_ORDER.
        /// </summary>
        private LK_TP_CMD_Service _LK_TP_CMD_Service = new LK_TP_CMD_Service();
        /// <summary>
        /// Status lookup, used only by GetOP_EQ_ST_One, which turns a step's target status number
        /// into its GN_ST_DE text.
        /// </summary>
        private LU_GN_ST_Service _LU_GN_ST_Service = new LU_GN_ST_Service();

        /// <summary>
        /// HA_HA_CT rows, the lowest level of the delete cascade DeleteTY, then DeleteHA, then
        /// DeleteCT. Rows are always matched by number together with COMPANY_ID.
        /// </summary>
        private HA_HA_CT_Service _HA_HA_CT_Service = new HA_HA_CT_Service();
        /// <summary>
        /// HA_HA_HA rows: DeleteHA finds them by HA_HA_NO and DeleteTY by HA_GP_NO.
        /// </summary>
        private HA_HA_HA_Service _HA_HA_HA_Service = new HA_HA_HA_Service();
        /// <summary>
        /// LU_HA_GP rows. DeleteTY removes one only after every HA_HA_HA row in its group has been
        /// deleted without a message.
        /// </summary>
        private LU_HA_GP_Service _LU_HA_GP_Service = new LU_HA_GP_Service();

        //生成操作票用的
        private LU_SA_ZY_Service _LU_SA_ZY_Service_com = new LU_SA_ZY_Service();
        /// <summary>
        /// Together with _LU_SA_ZY_Service_com, turns a ticket's OP_OP_ZY and OP_OP_TM codes into
        /// descriptions when the ticket is archived or turned into a template. Both lookups match
        /// within the ticket's own company.
        /// </summary>
        private LU_US_DE_Service _LU_US_DE_Service_com = new LU_US_DE_Service();

        //备注和指示
        private LK_OP_SE_Service _LK_OP_SE_Service = new LK_OP_SE_Service();
        /// <summary>
        /// Reminder rows of a live ticket, tied through OP_TE_OP_ID. GetCopyOperTicket copies these
        /// rows but not the remark rows.
        /// </summary>
        private LK_OP_TE_Service _LK_OP_TE_Service = new LK_OP_TE_Service();
        /// <summary>
        /// History remark rows, keyed by HI_SE_OP_ID. Each row gets its own record number from
        /// s_auto when moved.
        /// </summary>
        private LK_OP_HI_SE_Service _LK_OP_HI_SE_Service = new LK_OP_HI_SE_Service();
        /// <summary>
        /// History reminder rows, keyed by HI_TE_OP_ID.
        /// </summary>
        private LK_OP_HI_TE_Service _LK_OP_HI_TE_Service = new LK_OP_HI_TE_Service();
        /// <summary>
        /// Template remark rows, keyed by TP_SE_OP_ID.
        /// </summary>
        private LK_OP_TP_SE_Service _LK_OP_TP_SE_Service = new LK_OP_TP_SE_Service();
        /// <summary>
        /// Template reminder rows, keyed by TP_TE_OP_ID.
        /// </summary>
        private LK_OP_TP_TE_Service _LK_OP_TP_TE_Service = new LK_OP_TP_TE_Service();

        /// <summary>
        /// Links from a live step (OCMD_CMD_ID) to a hazard measure (OCMD_HA_ID). They carry no
        /// ticket id, so the code finds and deletes them only through the step ids of a ticket,
        /// which must be captured before or while the steps themselves are deleted.
        /// </summary>
        private LK_OCMD_HA_Service _LK_OCMD_HA_Service = new LK_OCMD_HA_Service();
        /// <summary>
        /// Template step-to-hazard links, keyed by the template step id that OP_ChangeToTemplate
        /// issues.
        /// </summary>
        private LK_TCMD_HA_Service _LK_TCMD_HA_Service = new LK_TCMD_HA_Service();
        /// <summary>
        /// History step-to-hazard links. OP_ChangeToHistory keeps the original live step id here,
        /// and that id is also the history step's HI_CMD_ID, which is how CopyFromHistory finds a
        /// step's links.
        /// </summary>
        private LK_HCMD_HA_Service _LK_HCMD_HA_Service = new LK_HCMD_HA_Service();

        /// <summary>
        /// Validates and adds individual steps. CopyFromTemplate and CopyFromHistory2 call
        /// CheckWithOpEquipmentAndStateID and build the step themselves; CopyFromHistory and
        /// AddFromTemplate let AddCommandToOperTicket do both.
        /// </summary>
        OPHelper opHelperClass = new OPHelper();
        /// <summary>
        /// Issues new record numbers through GetRecNewID, given a string naming the table and a
        /// company code. CopyFromTemplate and CopyFromHistory2 create a local S_AutoCode that
        /// shadows this field for their whole body.
        /// </summary>
        S_AutoCode s_auto = new S_AutoCode();

        #region 历史记录方法

        /// <summary>
        /// 归档时生成历史记录
        /// </summary>
        /// <param name="strOP_ID">操作票ID</param>
        public string OP_ChangeToHistory
            (string strOP_ID, List<string> stList)
        {
            // Archives a live ticket in this order. It checks the ticket's status against stList,
            // writes an OP_HI_TK header with resolved descriptions, copies the steps to LK_HI_CMD,
            // moves their hazard links and deletes the live steps. It then moves remarks and
            // reminders and deletes the ticket row last. Returns empty on success or the first
            // message met.
            string strMessage = string.Empty;
            try
            {
                // The ticket is looked up by id alone, not by company; the company of the found
                // row then drives the description lookups and the record numbers of the moved
                // remarks and reminders.
                OP_OP_TK OP_OP_TK_One = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strOP_ID);

                if (OP_OP_TK_One == null)
                {
                    // The message is two resource strings around the requested id. It is returned
                    // before anything is written.
                    strMessage = GetGlobalResourceObject("OperTicketClass.cs", "OTC_CanNotSearch") as string + strOP_ID + GetGlobalResourceObject("OperTicketClass.cs", "OTC_Op") as string;
                    return strMessage; 
                }

                string strCompanyID = OP_OP_TK_One.COMPANY_ID;

                // The status is compared as text. OP_ST_ID 3 becomes "3" and must equal one of the
                // stList entries exactly, so stList {"3","4"} lets it through while {"4"} returns
                // OTC_CanNotTurn before any write.
                string strST_ID = OP_OP_TK_One.OP_ST_ID.ToString();
                string curStage = stList.Where(a => a == strST_ID).FirstOrDefault();
                if (curStage == null)
                {
                    strMessage = GetGlobalResourceObject("OperTicketClass.cs", "OTC_CanNotTurn") as string;
                    return strMessage;
                }

                // Both codes are optional. When a code is empty, or no lookup row matches it in
                // the ticket's company, its description stays empty and the archive goes on.
                string strZY = OP_OP_TK_One.OP_OP_ZY;
                string strTM = OP_OP_TK_One.OP_OP_TM;
                string strZY_DESC = string.Empty;
                string strTM_DESC = string.Empty;
                if (!string.IsNullOrEmpty(strZY))
                {
                    LU_SA_ZY LU_SA_ZY_One = _LU_SA_ZY_Service_com.GetOne(a => a.LU_CODE == strZY && a.COMPANYID == strCompanyID);
                    if (LU_SA_ZY_One != null)
                    {
                        strZY_DESC = LU_SA_ZY_One.LU_DESC;
                    }
                }
                if (!string.IsNullOrEmpty(strTM))
                {
                    LU_US_DE LU_US_DE_One = _LU_US_DE_Service_com.GetOne(a => a.DE_CODE == strTM && a.DE_COMPANY == strCompanyID);
                    if (LU_US_DE_One != null)
                        strTM_DESC = LU_US_DE_One.DE_NAME;
                }

                string strOP_RO_ID = OP_OP_TK_One.OP_RO_ID;
                // LU_OP_RO is read as a related object; when it is null the role description is
                // stored as an empty string while the role id is still kept.
                string strOP_RO_DesC = OP_OP_TK_One.LU_OP_RO == null ? "" : OP_OP_TK_One.LU_OP_RO.OP_RO_DE;

                #region 转化操作票

                // The history header reuses the live ticket id as HI_OP_ID, so the history steps,
                // remarks and reminders written below, and CopyFromHistory later, all find it by
                // that same id.
                OP_HI_TK HistoryEntity = new OP_HI_TK();

                HistoryEntity.HI_OP_ID = strOP_ID;
                HistoryEntity.HI_OP_NM = OP_OP_TK_One.OP_OP_NM;
                HistoryEntity.HI_AU_ID = OP_OP_TK_One.OP_AU_ID;
                HistoryEntity.HI_RA_DT = OP_OP_TK_One.OP_RA_DT;
                HistoryEntity.HI_RA_ID = OP_OP_TK_One.OP_RA_ID;
                HistoryEntity.HI_ST_ID = OP_OP_TK_One.OP_ST_ID;
                HistoryEntity.HI_TY_ID = OP_OP_TK_One.OP_TY_ID;
                HistoryEntity.HI_VF_DT = OP_OP_TK_One.OP_VF_DT;
                HistoryEntity.HI_VT_DT = OP_OP_TK_One.OP_VT_DT;
                HistoryEntity.OP_WF_VE = OP_OP_TK_One.OP_WF_VE;
                HistoryEntity.HI_MAP_ID = OP_OP_TK_One.OP_MAP_ID;
                HistoryEntity.HI_OP_WE = OP_OP_TK_One.OP_OP_WE;
                // History stores both codes and their looked-up descriptions, so reading an
                // archived ticket does not depend on the lookup tables still holding those codes.
                HistoryEntity.HI_OP_ZY = strZY;
                HistoryEntity.HI_OP_ZY_DE = strZY_DESC;
                HistoryEntity.HI_OP_TM = strTM;
                HistoryEntity.HI_OP_TM_DE = strTM_DESC;
                HistoryEntity.COMPANY_ID = strCompanyID;
                HistoryEntity.HI_DO_US = OP_OP_TK_One.OP_DO_US;

                HistoryEntity.HI_RO_ID = strOP_RO_ID;
                HistoryEntity.HI_RO_DE = strOP_RO_DesC;

                // The header is the first write. If anything after it throws or returns a message,
                // the header stays in history while the live ticket row also remains.
                _OP_HI_TK_Service.Add(HistoryEntity);

                List<LK_HI_CMD> lk_hi_cmd_list = new List<LK_HI_CMD>();

                //步骤列表
                IList<LK_OP_CMD> lk_op_cmd_list = _LK_OP_CMD_Service.GetList(a => a.OP_OP_ID == strOP_ID);
                // A ticket with no steps skips the step and hazard-link move, and goes straight to
                // remarks and reminders.
                if (lk_op_cmd_list.FirstOrDefault() != null)
                {
                    foreach (LK_OP_CMD item in lk_op_cmd_list)
                    {
                        LK_HI_CMD lk_hi_cmd_one = new LK_HI_CMD();
                        // History steps keep the live step id as HI_CMD_ID instead of getting a
                        // new number; the history hazard links below depend on this.
                        lk_hi_cmd_one.HI_OP_ID = strOP_ID;
                        lk_hi_cmd_one.HI_CMD_ID = item.OP_CMD_ID;
                        lk_hi_cmd_one.HI_CMD_DE = item.OP_CMD_DE;
                        lk_hi_cmd_one.HI_OP_DT = item.OP_OP_DT;
                        lk_hi_cmd_one.HI_OP_FI = item.OP_OP_FI;
                        lk_hi_cmd_one.HI_OP_KEY = item.OP_OP_KEY;
                        lk_hi_cmd_one.EQ_MA_NO_P = item.EQ_MA_NO_P;
                        lk_hi_cmd_one.EQ_FR_ST = item.EQ_FR_ST;
                        lk_hi_cmd_one.EQ_TO_ST = item.EQ_TO_ST;
                        lk_hi_cmd_one.CMD_ORDER = item.CMD_ORDER;
                        lk_hi_cmd_one.CMD_VB_ID = item.CMD_VB_ID;
                        lk_hi_cmd_one.OP_CMD_IB_ID = item.OP_CMD_IB_ID;
                        lk_hi_cmd_one.OP_CMD_IA_ID = item.OP_CMD_IA_ID;
                        lk_hi_cmd_one.OP_CMD_IS = item.OP_CMD_IS;
                        lk_hi_cmd_one.LK_LOGIC = item.LK_LOGIC;
                        lk_hi_cmd_one.HA_EQ_ID = item.HA_EQ_ID;
                        lk_hi_cmd_list.Add(lk_hi_cmd_one);
                    }
                    if (lk_hi_cmd_list != null)
                        _LK_HI_CMD_Service.Add(lk_hi_cmd_list);


                    //安措CMD.
                    List<string> lk_op_cmd_list_ID = lk_op_cmd_list.Select(o => o.OP_CMD_ID).ToList();
                    IList<LK_OCMD_HA> lkOcmdhaList = _LK_OCMD_HA_Service.GetList(o => lk_op_cmd_list_ID.Contains(o.OCMD_CMD_ID));
                    List<LK_HCMD_HA> lHcmdhaList = new List<LK_HCMD_HA>();
                    foreach (LK_OCMD_HA ocmdha in lkOcmdhaList)
                    {
                        LK_HCMD_HA new_hcmd_ha = new LK_HCMD_HA();
                        new_hcmd_ha.HCMD_CMD_ID = ocmdha.OCMD_CMD_ID;
                        new_hcmd_ha.HCMD_HA_ID = ocmdha.OCMD_HA_ID;
                        lHcmdhaList.Add(new_hcmd_ha);
                    }
                    if (lHcmdhaList != null)
                    {
                        _LK_HCMD_HA_Service.Add(lHcmdhaList);
                        _LK_OCMD_HA_Service.Delete(lkOcmdhaList);
                    }
                    // Live steps are deleted only after both their history copies and their hazard
                    // links have been saved, so the ids used above are still valid while they are
                    // needed.
                    _LK_OP_CMD_Service.Delete(lk_op_cmd_list);
                }

                // Remarks, then reminders, are moved. A message from either ends the archive
                // before the ticket row is deleted, so the header, steps and links already in
                // history stay while the live ticket row remains.
                strMessage = SE_ChangeToHistory(strOP_ID, strCompanyID);
                if (!string.IsNullOrEmpty(strMessage))
                    return strMessage;

                strMessage = TE_ChangeToHistory(strOP_ID, strCompanyID);
                if (!string.IsNullOrEmpty(strMessage))
                    return strMessage;

                // Deleting the live ticket row is the last write, reached only when both moves
                // above returned empty.
                _OP_OP_TK_Service.Delete(OP_OP_TK_One);
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception becomes the returned message. Rows written or deleted before it
                // are not restored.
                strMessage = ex.Message;
            }
            return strMessage;
        }

        /// <summary>
        /// 归档时生成模板
        /// </summary>
        /// <param name="strOP_ID">操作票ID</param>
        public string OP_ChangeToTemplate(string strOP_ID, List<string> stList, string Conversion = "")
        {
            // Copies a live ticket into a new template and leaves the source unchanged. It writes
            // a new OP_TP_TK header with a fresh number, a copy of the ticket's risk assessment,
            // the steps with fresh ids and their hazard links, then remarks and reminders.
            // Conversion is stored as the template's TP_RA_ID. Returns empty on success or the
            // first message.
            string strMessage = string.Empty;
            try
            {
                String newop_id = "";
                #region 操作票信息
                // The source is looked up by ticket id alone. The template inherits this ticket's
                // company, which also selects the number series and lookups below.
                OP_OP_TK OP_OP_TK_One = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strOP_ID);

                if (OP_OP_TK_One == null)
                {
                    strMessage = GetGlobalResourceObject("OperTicketClass.cs", "OTC_CanNotSearch") as string + strOP_ID + GetGlobalResourceObject("OperTicketClass.cs", "OTC_Op") as string;
                    return strMessage; 
                }

                string strCompanyID = OP_OP_TK_One.COMPANY_ID;


                // The profession and team descriptions are looked up as in OP_ChangeToHistory; the
                // template stores the profession code as TP_OP_ZY.
                string strZY = OP_OP_TK_One.OP_OP_ZY;
                string strZY_DESC = string.Empty;
                string strTM = OP_OP_TK_One.OP_OP_TM;
                string strTM_DESC = string.Empty;

                if (!string.IsNullOrEmpty(strZY))
                {
                    LU_SA_ZY LU_SA_ZY_One = _LU_SA_ZY_Service_com.GetOne(a => a.LU_CODE == strZY && a.COMPANYID == strCompanyID);
                    if (LU_SA_ZY_One != null)
                    {
                        strZY_DESC = LU_SA_ZY_One.LU_DESC;
                    }
                }
                if (!string.IsNullOrEmpty(strTM))
                {
                    LU_US_DE LU_US_DE_One = _LU_US_DE_Service_com.GetOne(a => a.DE_CODE == strTM && a.DE_COMPANY == strCompanyID);
                    if (LU_US_DE_One != null)
                        strTM_DESC = LU_US_DE_One.DE_NAME;
                }


                OP_TP_TK OP_TP_TK_new = new OP_TP_TK();
                // The template number is issued before anything is written, and every step and
                // remark row below is tied to it.
                newop_id = s_auto.GetRecNewID("Q_Root_OP_TP_TK", strCompanyID);

                OP_TP_TK_new.TP_OP_ID = newop_id;
                OP_TP_TK_new.TP_OP_NM = OP_OP_TK_One.OP_OP_NM;

                // The template's registration date is the moment of conversion, not the ticket's
                // OP_RA_DT.
                OP_TP_TK_new.TP_RA_DT = DateTime.Now;
                OP_TP_TK_new.TP_RA_ID = Conversion;

                OP_TP_TK_new.TP_TY_ID = OP_OP_TK_One.OP_TY_ID;
                OP_TP_TK_new.TP_MAP_ID = OP_OP_TK_One.OP_MAP_ID;
                OP_TP_TK_new.TP_OP_ZY = strZY;
                OP_TP_TK_new.COMPANY_ID = strCompanyID;
                OP_TP_TK_new.OP_OH_IS = OP_OP_TK_One.OP_OH_IS;

                // FR_OP_ID records the source ticket id on the template; DELETEFLAG starts at 0.
                OP_TP_TK_new.FR_OP_ID = strOP_ID;
                OP_TP_TK_new.DELETEFLAG = 0;
                OP_TP_TK_new.OP_FT_NB = OP_OP_TK_One.OP_FT_NB;
                string strTPRARE = "";
                // An assessment is cloned only when the ticket has an assessment number.
                // AddNewTPRiskAssess returns the new template assessment number in strTPRARE, or
                // empty when no source assessment matches in this company.
                if (!string.IsNullOrEmpty(OP_OP_TK_One.OP_RA_NO_P))
                {
                    strMessage = AddNewTPRiskAssess(OP_OP_TK_One.OP_RA_NO_P, strCompanyID, out strTPRARE);
                    if (!string.IsNullOrEmpty(strMessage))
                    {
                        // A failed assessment clone returns before the template header is added,
                        // but assessment rows that AddNewTPRiskAssess wrote before it failed stay.
                        return strMessage;                    
                    }
                }
                 // strTPRARE is empty when the ticket had no assessment number or no matching
                 // assessment, so the template then carries none.
                 OP_TP_TK_new.TP_RA_NO_P = strTPRARE;
                // The header is added before its steps. A later message or exception leaves a
                // template with only part of its content.
                _OP_TP_TK_Service.Add(OP_TP_TK_new);
                #endregion



                List<LK_TP_CMD> lk_tp_cmd_list = new List<LK_TP_CMD>();
                List<LK_TCMD_HA> lk_tcmd_ha_list = new List<LK_TCMD_HA>();
                //步骤列表
                IList<LK_OP_CMD> lk_op_cmd_list = _LK_OP_CMD_Service.GetList(a => a.OP_OP_ID == strOP_ID);
                if (lk_op_cmd_list.FirstOrDefault() != null)
                {
                    // Each old step id is paired with the new template step id as the steps are
                    // copied.
                    List<KeyValuePair<string, string>> CommandID_P = new List<KeyValuePair<string,string>>();
                    foreach (LK_OP_CMD _LK_OP_CMD_One in lk_op_cmd_list)
                    {
                        LK_TP_CMD TP_CMD_new = new LK_TP_CMD();
                        TP_CMD_new.TP_OP_ID = newop_id;
                        // Each template step gets a new number instead of reusing the live step
                        // id, unlike the history move, so several templates can come from one
                        // ticket.
                        string new_cmd_id = s_auto.GetRecNewID("Q_Root_LK_TP_CMD", strCompanyID);
                        KeyValuePair<string, string> kp = new KeyValuePair<string, string>(_LK_OP_CMD_One.OP_CMD_ID, new_cmd_id);
                        CommandID_P.Add(kp);
                        TP_CMD_new.TP_CMD_ID = new_cmd_id;
                        TP_CMD_new.TP_CMD_DE = _LK_OP_CMD_One.OP_CMD_DE;
                        TP_CMD_new.EQ_MA_NO_P = _LK_OP_CMD_One.EQ_MA_NO_P;
                        TP_CMD_new.EQ_FR_ST = _LK_OP_CMD_One.EQ_FR_ST;
                        TP_CMD_new.EQ_TO_ST = _LK_OP_CMD_One.EQ_TO_ST;
                        TP_CMD_new.CMD_ORDER = _LK_OP_CMD_One.CMD_ORDER;
                        TP_CMD_new.CMD_VB_ID = _LK_OP_CMD_One.CMD_VB_ID;
                        TP_CMD_new.OP_CMD_IB_ID = _LK_OP_CMD_One.OP_CMD_IB_ID;
                        TP_CMD_new.OP_CMD_IA_ID = _LK_OP_CMD_One.OP_CMD_IA_ID;
                        TP_CMD_new.OP_CMD_IS = _LK_OP_CMD_One.OP_CMD_IS;
                        TP_CMD_new.LK_LOGIC = _LK_OP_CMD_One.LK_LOGIC;
                        TP_CMD_new.TP_CMD_RE = _LK_OP_CMD_One.OP_CMD_RE;
                        TP_CMD_new.TP_CMD_IS_KEY = _LK_OP_CMD_One.OP_CMD_IS_KEY;
                        lk_tp_cmd_list.Add(TP_CMD_new);

                        // Hazard links are read per live step and re-pointed to the new template
                        // step id; each live link gives exactly one template link.
                        IList<LK_OCMD_HA> list = _LK_OCMD_HA_Service.GetList(o => o.OCMD_CMD_ID == _LK_OP_CMD_One.OP_CMD_ID);
                        foreach (LK_OCMD_HA ocmdha in list)
                        {
                            LK_TCMD_HA tcmdha = new LK_TCMD_HA();
                            tcmdha.TCMD_CMD_ID = new_cmd_id;
                            tcmdha.TCMD_HA_ID = ocmdha.OCMD_HA_ID;
                            lk_tcmd_ha_list.Add(tcmdha);
                        }
                    }
                    if (lk_tp_cmd_list != null)
                    {
                        // Steps and links are saved in two batches after the loop, steps first.
                        _LK_TP_CMD_Service.Add(lk_tp_cmd_list);
                    }
                    if (lk_tcmd_ha_list != null)
                    {
                        _LK_TCMD_HA_Service.Add(lk_tcmd_ha_list);
                    }
                }

                // Remarks, then reminders, are copied under the new template id. The first message
                // is returned, and the source rows are left in place either way.
                strMessage = SE_ChangeToTemplate(strOP_ID, newop_id, strCompanyID);
                if (!string.IsNullOrEmpty(strMessage))
                    return strMessage;

                strMessage = TE_ChangeToTemplate(strOP_ID, newop_id, strCompanyID);
                if (!string.IsNullOrEmpty(strMessage))
                    return strMessage;
            }
            catch (Exception ex)
            {
                strMessage = ex.Message;
            }
            return strMessage;
        }

        /// <summary>
        /// Clones a live risk assessment (RA_RA_RA found by raNo in strCompanyID) into a template
        /// assessment (RA_TP_RA) under a new number returned in strCode. It then copies the
        /// equipment links, the steps, each step's hazards and each hazard's contents into the
        /// template link tables. Returns empty on success. On an exception it returns the
        /// OTC_CopyJSAError text followed by the exception message, with strCode emptied.
        /// </summary>
        public string AddNewTPRiskAssess(string raNo, string strCompanyID, out string strCode)
        {
            string strMessage = "";
           
            // Service objects are created per call rather than taken from fields; the source child
            // tables are read through SC<...>.I.
            RA_TP_RA_Service _RA_TP_RA_Service = new RA_TP_RA_Service();
            RA_RA_RA_Service _RA_RA_RA_Service = new RA_RA_RA_Service();
            LK_RA_TP_EQ_Service _LK_RA_TP_EQ_Service = new LK_RA_TP_EQ_Service();
            LK_RA_TP_ST_Service _LK_RA_TP_ST_Service = new LK_RA_TP_ST_Service();
            LK_RA_TP_HA_Service _LK_RA_TP_HA_Service = new LK_RA_TP_HA_Service();
            LK_RA_TP_CT_Service _LK_RA_TP_CT_Service = new LK_RA_TP_CT_Service();
            try
            {
                // The new number is issued under the logged-in user's company code, while the
                // source lookup below filters by the strCompanyID argument.
                string newRaNo = s_auto.GetRecNewID("Q_Root_RA_TP_RA", LoginInfo.CompanyCode);
                strCode = newRaNo;
                RA_RA_RA entity = _RA_RA_RA_Service.GetOne(o => o.RA_RA_NO_P == raNo && o.COMPANY_ID == strCompanyID);
                // If no source assessment matches, no rows are written, strCode is emptied and ""
                // is returned.
                if (entity == null) strCode = string.Empty;
                if (entity != null)
                {
                    RA_TP_RA newRA_TP_RA = new RA_TP_RA();
                    newRA_TP_RA.RA_TP_NO_P = newRaNo;
                    newRA_TP_RA.RA_TP_DE = entity.RA_RA_DE;
                    newRA_TP_RA.RA_TP_TY = entity.RA_RA_TY;
                    newRA_TP_RA.RA_TP_AP_TY = entity.RA_AP_TY;
                    newRA_TP_RA.RA_OT_OI = entity.RA_RA_OI;
                    newRA_TP_RA.RA_TP_OP_ID = entity.RA_OP_ID;
                    newRA_TP_RA.RA_TP_VT_SDT = entity.RA_RA_VT_SDT;
                    newRA_TP_RA.RA_TP_VT_DT = entity.RA_RA_VT_DT;
                    newRA_TP_RA.RA_TP_LV = entity.RA_RA_LV;
                    newRA_TP_RA.MJ_TP_LV_ID = entity.MJ_LV_ID;
                    newRA_TP_RA.RA_TP_ZY_ID = entity.RA_ZY_ID;
                    newRA_TP_RA.RA_OT_OR = entity.RA_RA_OR;
                    newRA_TP_RA.RA_OT_JZ = entity.RA_RA_JZ;
                    newRA_TP_RA.RA_TP_AR = entity.RA_RA_AR;
                    newRA_TP_RA.RA_TP_EQ_NO = entity.RA_RA_EQ_NO;
                    newRA_TP_RA.RA_TP_EQ_DESC = entity.RA_RA_EQ_DESC;
                    newRA_TP_RA.RA_TP_LO_NO = entity.RA_RA_LO_NO;
                    newRA_TP_RA.RA_TP_LO_NAME = entity.RA_RA_LO_NAME;
                    newRA_TP_RA.RA_TP_EQ_TY_ID = entity.RA_EQ_TY_ID;
                    newRA_TP_RA.RA_TP_FX_DJ = entity.RA_RA_FX_DJ;

                    // The template keeps the source's company. Creator and creation time come from
                    // the current login, and the workflow version is looked up fresh for
                    // PE_RiskAssess under the login's company and department instead of being
                    // copied.
                    newRA_TP_RA.COMPANY_ID = entity.COMPANY_ID;
                    newRA_TP_RA.RA_TP_CR_ID = LoginInfo.UserId;
                    newRA_TP_RA.RA_TP_CR_DA = DateTime.Now;
                    newRA_TP_RA.DELETEFLAG = 0;
                    newRA_TP_RA.RA_WF_VE = new OA_WORKFLOWNAMEBLL().GetUseFlowID("PE_RiskAssess", LoginInfo.CompanyCode, LoginInfo.DepartCode);

                    _RA_TP_RA_Service.Add(newRA_TP_RA);


                    //LK_RA_TP_EQ
                    IList<LK_RA_EQ> lkraeqList = SC<LK_RA_EQ_Service>.I.GetList(o => o.RA_EQ_RA_ID == raNo);
                    // Equipment links are read by raNo alone, without a company filter. They are
                    // written one at a time, each pointing at the new template number.
                    foreach (LK_RA_EQ item in lkraeqList)
                    {
                        LK_RA_TP_EQ lkratpeq = new LK_RA_TP_EQ();
                        lkratpeq.RA_TP_EQ_RA_ID = newRaNo;
                        lkratpeq.RA_TP_EQ_EQ_ID = item.RA_EQ_EQ_ID;
                        _LK_RA_TP_EQ_Service.Add(lkratpeq);
                    }
                    //LK_RA_TP_ST
                    IList<LK_RA_ST> lkrastList = SC<LK_RA_ST_Service>.I.GetList(o => o.RA_RA_NO == raNo);
                    // Steps keep their WK_ST_NO, so the template has the same step numbers. Each
                    // step's hazards are matched by RA_ST_NO as text; for example, WK_ST_NO 2
                    // finds hazards whose RA_ST_NO is "2".
                    foreach (LK_RA_ST item in lkrastList)
                    {
                        LK_RA_TP_ST lkratpst = new LK_RA_TP_ST();
                        lkratpst.WK_ST_NO = item.WK_ST_NO;
                        lkratpst.RA_TP_RA_NO = newRaNo;
                        lkratpst.WK_ST_DE = item.WK_ST_DE;
                        lkratpst.WK_ST_OR = item.WK_ST_OR;
                        _LK_RA_TP_ST_Service.Add(lkratpst);



                        //LK_RA_TP_HA
                        IList<LK_RA_HA> lkraphaList = SC<LK_RA_HA_Service>.I.GetList(o => o.RA_RA_NO == raNo && o.RA_ST_NO == item.WK_ST_NO.ToString());

                        // Each hazard gets a new RA_TP_HA_HA_NO from s_auto, held in guid. Its
                        // contents are then found by the old hazard number and saved under guid,
                        // so the contents follow their hazard into the template.
                        foreach (LK_RA_HA lkratpha in lkraphaList)
                        {
                            LK_RA_TP_HA NewLkratpha = new LK_RA_TP_HA();
                            string guid = s_auto.GetRecNewID("Q_Root_LK_RA_TP_HA", LoginInfo.CompanyCode);
                            NewLkratpha.RA_TP_RA_NO = newRaNo;
                            NewLkratpha.RA_TP_HA_NO = lkratpha.RA_HA_NO;
                            NewLkratpha.RA_TP_HA_DE = lkratpha.RA_HA_DE;
                            NewLkratpha.RA_TP_ST_NO = lkratpha.RA_ST_NO;
                            NewLkratpha.RA_TP_HA_HA_NO = guid;
                            NewLkratpha.RA_TP_HA_LH_INO = lkratpha.RA_HA_LH_INO;
                            NewLkratpha.RA_TP_HA_SV_INO = lkratpha.RA_HA_SV_INO;
                            NewLkratpha.RA_TP_HA_LH_FNO = lkratpha.RA_HA_LH_FNO;
                            NewLkratpha.RA_TP_HA_SV_FNO = lkratpha.RA_HA_SV_FNO;
                            NewLkratpha.RA_TP_HA_LV_INO = lkratpha.RA_HA_LV_INO;
                            NewLkratpha.RA_TP_HA_LV_FNO = lkratpha.RA_HA_LV_FNO;
                            NewLkratpha.RA_TP_HA_HA_OR = lkratpha.RA_HA_HA_OR;
                            NewLkratpha.RA_TP_HA_FX = lkratpha.RA_HA_FX;
                            _LK_RA_TP_HA_Service.Add(NewLkratpha);


                            //LK_RA_TP_CT
                            IList<LK_RA_CT> lkractList = SC<LK_RA_CT_Service>.I.GetList(o => o.RA_HA_HA_NO == lkratpha.RA_HA_HA_NO);

                            // Contents carry RA_HA_NO, order and type fields across unchanged;
                            // only the hazard link field is replaced with the new number.
                            foreach (LK_RA_CT lkract in lkractList)
                            {
                                LK_RA_TP_CT lkratpct = new LK_RA_TP_CT();
                                lkratpct.RA_TP_HA_HA_NO = guid;
                                lkratpct.RA_TP_HA_CT_NO = lkract.RA_HA_CT_NO;
                                lkratpct.RA_TP_HA_CT_DE = lkract.RA_HA_CT_DE;
                                lkratpct.RA_TP_HA_CT_OR = lkract.RA_HA_CT_OR;
                                lkratpct.RA_TP_CT_SD_TY = lkract.RA_CT_SD_TY; ;
                                lkratpct.RA_TP_CT_SD_SUBTY = lkract.RA_CT_SD_SUBTY;
                                lkratpct.RA_TP_HA_NO = lkract.RA_HA_NO;
                                _LK_RA_TP_CT_Service.Add(lkratpct);


                            }
                        }
                    }
                }
                // An empty message is returned both when the whole tree was copied and when no
                // source assessment was found; callers tell the two apart by whether strCode is
                // empty.
                return strMessage;
            }
            catch (Exception ex)
            {
                // On any exception strCode is cleared. Rows already added before the throw,
                // including the new header, stay.
                strCode = string.Empty;
                strMessage = GetGlobalResourceObject("OperTicketClass.cs", "OTC_CopyJSAError") as string + ex.Message;
                return strMessage;
            }
        }

        /// <summary>
        /// Reverse of AddNewTPRiskAssess: clones a template assessment (RA_TP_RA found by raNo and
        /// strCompanyID) into a new live RA_RA_RA with a new number in strCode. It copies equipment
        /// links, steps, hazards per step and contents per hazard. CopyFromTemplate and
        /// AddFromTemplate call it when the template has an assessment number and store strCode on
        /// the ticket.
        /// </summary>
        public string AddNewRiskAssess(string raNo, string strCompanyID, out string strCode)
        {
            string strMessage = "";
           
            RA_TP_RA_Service _RA_TP_RA_Service = new  RA_TP_RA_Service();
            RA_RA_RA_Service _RA_RA_RA_Service = new  RA_RA_RA_Service();
            LK_RA_TP_EQ_Service _LK_RA_TP_EQ_Service = new  LK_RA_TP_EQ_Service();
            LK_RA_TP_ST_Service _LK_RA_TP_ST_Service = new  LK_RA_TP_ST_Service();
            LK_RA_TP_HA_Service _LK_RA_TP_HA_Service = new  LK_RA_TP_HA_Service();
            LK_RA_TP_CT_Service _LK_RA_TP_CT_Service = new  LK_RA_TP_CT_Service();
            try
            {
                // As with the template copy, the number is issued before the source lookup, and an
                // unmatched source writes nothing and empties strCode.
                string newRaNo = s_auto.GetRecNewID("Q_Root_RA_RA_RA", LoginInfo.CompanyCode);
                strCode = newRaNo;
                RA_TP_RA entity = _RA_TP_RA_Service.GetOne(o => o.RA_TP_NO_P == raNo && o.COMPANY_ID == strCompanyID);
                if (entity == null) strCode = string.Empty;
                if (entity != null)
                {
                    RA_RA_RA newRA_RA_RA = new RA_RA_RA();
                    newRA_RA_RA.RA_RA_NO_P = newRaNo;
                    newRA_RA_RA.RA_RA_DE = entity.RA_TP_DE;
                    newRA_RA_RA.RA_RA_TY = entity.RA_TP_TY;
                    newRA_RA_RA.RA_AP_TY = entity.RA_TP_AP_TY;
                    newRA_RA_RA.RA_RA_OI = entity.RA_OT_OI;
                    newRA_RA_RA.RA_OP_ID = entity.RA_TP_OP_ID;
                    newRA_RA_RA.RA_RA_VT_SDT = entity.RA_TP_VT_SDT;
                    newRA_RA_RA.RA_RA_VT_DT = entity.RA_TP_VT_DT;
                    newRA_RA_RA.RA_RA_LV = entity.RA_TP_LV;
                    newRA_RA_RA.MJ_LV_ID = entity.MJ_TP_LV_ID;
                    newRA_RA_RA.RA_ZY_ID = entity.RA_TP_ZY_ID;
                    newRA_RA_RA.RA_RA_OR = entity.RA_OT_OR;
                    newRA_RA_RA.RA_RA_JZ = entity.RA_OT_JZ;
                    newRA_RA_RA.RA_RA_AR = entity.RA_TP_AR;
                    newRA_RA_RA.RA_RA_EQ_NO = entity.RA_TP_EQ_NO;
                    newRA_RA_RA.RA_RA_EQ_DESC = entity.RA_TP_EQ_DESC;
                    newRA_RA_RA.RA_RA_LO_NO = entity.RA_TP_LO_NO;
                    newRA_RA_RA.RA_RA_LO_NAME = entity.RA_TP_LO_NAME;
                    newRA_RA_RA.RA_EQ_TY_ID = entity.RA_TP_EQ_TY_ID;
                    newRA_RA_RA.RA_RA_FX_DJ = entity.RA_TP_FX_DJ;

                    newRA_RA_RA.COMPANY_ID = entity.COMPANY_ID;
                    newRA_RA_RA.RA_RA_CR_ID = LoginInfo.UserId;
                    newRA_RA_RA.RA_RA_CR_DA = DateTime.Now;
                    newRA_RA_RA.DELETEFLAG = 0;
                    // The workflow version is looked up fresh for PE_RiskAssess under the login's
                    // company and department, not taken from the template.
                    newRA_RA_RA.RA_WF_VE = new OA_WORKFLOWNAMEBLL().GetUseFlowID("PE_RiskAssess", LoginInfo.CompanyCode, LoginInfo.DepartCode);

                    _RA_RA_RA_Service.Add(newRA_RA_RA);


                    //LK_RA_TP_EQ
                    IList<LK_RA_TP_EQ> lkratpeqList = _LK_RA_TP_EQ_Service.GetList(o => o.RA_TP_EQ_RA_ID == raNo);
                    // Equipment links and steps are saved one row at a time as they are read, each
                    // pointing at newRaNo.
                    foreach (LK_RA_TP_EQ item in lkratpeqList)
                    {
                        LK_RA_EQ lkraeq = new LK_RA_EQ();
                        lkraeq.RA_EQ_RA_ID = newRaNo;
                        lkraeq.RA_EQ_EQ_ID = item.RA_TP_EQ_EQ_ID;
                        SC<LK_RA_EQ_Service>.I.Add(lkraeq);
                    }
                    // Hazards and contents are gathered in these lists and saved in two batches
                    // after all steps. An exception inside the loop therefore saves none of them,
                    // while the header, equipment links and steps already saved stay.
                    List<LK_RA_HA> LK_RA_HAList = new List<LK_RA_HA>();
                    List<LK_RA_CT> LK_RA_CTList = new List<LK_RA_CT>();
                    //LK_RA_TP_ST
                    IList<LK_RA_TP_ST> lkratpstList = _LK_RA_TP_ST_Service.GetList(o => o.RA_TP_RA_NO == raNo);
                    foreach (LK_RA_TP_ST item in lkratpstList)
                    {
                        LK_RA_ST lkrast = new LK_RA_ST();
                        lkrast.WK_ST_NO = item.WK_ST_NO;
                        lkrast.RA_RA_NO = newRaNo;
                        lkrast.WK_ST_DE = item.WK_ST_DE;
                        lkrast.WK_ST_OR = item.WK_ST_OR;
                        SC<LK_RA_ST_Service>.I.Add(lkrast);



                        //LK_RA_TP_HA
                        IList<LK_RA_TP_HA> lkratphaList = _LK_RA_TP_HA_Service.GetList(o => o.RA_TP_RA_NO == raNo && o.RA_TP_ST_NO == item.WK_ST_NO.ToString());
                        // Template hazards of the step are matched by RA_TP_ST_NO as text (step 4
                        // matches "4"). Each copy gets a new RA_HA_HA_NO from s_auto under the
                        // login's company.
                        foreach (LK_RA_TP_HA lkratpha in lkratphaList)
                        {

                            LK_RA_HA newlkratpha = new LK_RA_HA();
                            string guid = s_auto.GetRecNewID("Q_Root_LK_RA_HA", LoginInfo.CompanyCode);
                            newlkratpha.RA_RA_NO = newRaNo;
                            newlkratpha.RA_HA_NO = lkratpha.RA_TP_HA_NO;
                            newlkratpha.RA_HA_DE = lkratpha.RA_TP_HA_DE;
                            newlkratpha.RA_ST_NO = lkratpha.RA_TP_ST_NO;
                            newlkratpha.RA_HA_HA_NO = guid;
                            newlkratpha.RA_HA_LH_INO = lkratpha.RA_TP_HA_LH_INO;
                            newlkratpha.RA_HA_SV_INO = lkratpha.RA_TP_HA_SV_INO;
                            newlkratpha.RA_HA_LH_FNO = lkratpha.RA_TP_HA_LH_FNO;
                            newlkratpha.RA_HA_SV_FNO = lkratpha.RA_TP_HA_SV_FNO;
                            newlkratpha.RA_HA_LV_INO = lkratpha.RA_TP_HA_LV_INO;
                            newlkratpha.RA_HA_LV_FNO = lkratpha.RA_TP_HA_LV_FNO;
                            newlkratpha.RA_HA_HA_OR = lkratpha.RA_TP_HA_HA_OR;
                            newlkratpha.RA_HA_FX = lkratpha.RA_TP_HA_FX;
                            LK_RA_HAList.Add(newlkratpha);


                            //LK_RA_TP_CT
                            IList<LK_RA_TP_CT> lkrattctList = _LK_RA_TP_CT_Service.GetList(o => o.RA_TP_HA_HA_NO == lkratpha.RA_TP_HA_HA_NO);

                            // Contents are found by the template hazard number and stored under
                            // the new hazard number held in guid, keeping each content under its
                            // own copied hazard.
                            foreach (LK_RA_TP_CT lkratct in lkrattctList)
                            {
                                LK_RA_CT lkractnew = new LK_RA_CT();
                                lkractnew.RA_HA_HA_NO = guid;
                                lkractnew.RA_HA_CT_NO = lkratct.RA_TP_HA_CT_NO;
                                lkractnew.RA_HA_CT_DE = lkratct.RA_TP_HA_CT_DE;
                                lkractnew.RA_HA_CT_OR = lkratct.RA_TP_HA_CT_OR;
                                 lkractnew.RA_CT_SD_TY = lkratct.RA_TP_CT_SD_TY; ;
                                lkractnew.RA_CT_SD_SUBTY = lkratct.RA_TP_CT_SD_SUBTY;
                                lkractnew.RA_HA_NO = lkratct.RA_TP_HA_NO;
                                LK_RA_CTList.Add(lkractnew);


                            }
                        }
                    }
                    if (LK_RA_HAList != null)
                    {
                        // Hazards are added before the contents that point at them.
                        SC<LK_RA_HA_Service>.I.Add(LK_RA_HAList);
                    }
                    if (LK_RA_CTList != null)
                    {
                        SC<LK_RA_CT_Service>.I.Add(LK_RA_CTList);
                    }
                }
                return strMessage;
            }
            catch (Exception ex)
            {
                strCode = string.Empty;
                strMessage = GetGlobalResourceObject("OperTicketClass.cs", "OTC_CopyJSAError") as string + ex.Message;
                return strMessage;
            }
        }
        /// <summary>
        /// Clones a live assessment into another live assessment under a new number in strCode. It
        /// copies the header fields, equipment links, steps, hazards per step with new hazard
        /// numbers and contents per hazard. It then copies the LK_RA_PN rows, which neither
        /// template clone carries. GetCopyOperTicket uses it so the copied ticket owns a separate
        /// assessment.
        /// </summary>
        public string AddRANewRiskAssess(string raNo, string strCompanyID, out string strCode)
        {
            string strMessage = "";
           
            RA_RA_RA_Service _RA_RA_RA_Service = new RA_RA_RA_Service();
            LK_RA_EQ_Service _LK_RA_EQ_Service = new LK_RA_EQ_Service();
            LK_RA_ST_Service _LK_RA_ST_Service = new LK_RA_ST_Service();
            LK_RA_HA_Service _LK_RA_HA_Service = new LK_RA_HA_Service();
            LK_RA_CT_Service _LK_RA_CT_Service = new LK_RA_CT_Service();
            try
            {
                // As in the two template clones, the number is issued before the source is found,
                // and it is cleared from strCode when no source matches.
                string newRaNo = s_auto.GetRecNewID("Q_Root_RA_RA_RA", LoginInfo.CompanyCode);
                strCode = newRaNo;
                RA_RA_RA entity = _RA_RA_RA_Service.GetOne(o => o.RA_RA_NO_P == raNo && o.COMPANY_ID == strCompanyID);
                if (entity == null) strCode = string.Empty;
                if (entity != null)
                {
                    RA_RA_RA newRA_RA_RA = new RA_RA_RA();
                    newRA_RA_RA.RA_RA_NO_P = newRaNo;
                    newRA_RA_RA.RA_RA_DE = entity.RA_RA_DE;
                    newRA_RA_RA.RA_RA_TY = entity.RA_RA_TY;
                    newRA_RA_RA.RA_AP_TY = entity.RA_AP_TY;
                    newRA_RA_RA.RA_RA_OI = entity.RA_RA_OI;
                    newRA_RA_RA.RA_OP_ID = entity.RA_OP_ID;
                    newRA_RA_RA.RA_RA_VT_SDT = entity.RA_RA_VT_SDT;
                    newRA_RA_RA.RA_RA_VT_DT = entity.RA_RA_VT_DT;
                    newRA_RA_RA.RA_RA_LV = entity.RA_RA_LV;
                    newRA_RA_RA.MJ_LV_ID = entity.MJ_LV_ID;
                    newRA_RA_RA.RA_ZY_ID = entity.RA_ZY_ID;
                    newRA_RA_RA.RA_RA_OR = entity.RA_RA_OR;
                    newRA_RA_RA.RA_RA_JZ = entity.RA_RA_JZ;
                    newRA_RA_RA.RA_RA_AR = entity.RA_RA_AR;
                    newRA_RA_RA.RA_RA_EQ_NO = entity.RA_RA_EQ_NO;
                    newRA_RA_RA.RA_RA_EQ_DESC = entity.RA_RA_EQ_DESC;
                    newRA_RA_RA.RA_RA_LO_NO = entity.RA_RA_LO_NO;
                    newRA_RA_RA.RA_RA_LO_NAME = entity.RA_RA_LO_NAME;
                    newRA_RA_RA.RA_EQ_TY_ID = entity.RA_EQ_TY_ID;
                    newRA_RA_RA.RA_RA_FX_DJ = entity.RA_RA_FX_DJ;
                    newRA_RA_RA.COMPANY_ID = entity.COMPANY_ID;

                    newRA_RA_RA.RA_RA_CR_ID = LoginInfo.UserId;
                    newRA_RA_RA.RA_RA_CR_DA = DateTime.Now;
                    newRA_RA_RA.DELETEFLAG = 0;
                    newRA_RA_RA.RA_WF_VE = new OA_WORKFLOWNAMEBLL().GetUseFlowID("PE_RiskAssess", LoginInfo.CompanyCode, LoginInfo.DepartCode);

                    _RA_RA_RA_Service.Add(newRA_RA_RA);


                    //LK_RA_EQ
                    IList<LK_RA_EQ> lkraeqList = _LK_RA_EQ_Service.GetList(o => o.RA_EQ_RA_ID == raNo);
                    // Source rows are read through the local services and the copies written
                    // through SC<...>.I one row at a time, each tied to newRaNo.
                    foreach (LK_RA_EQ item in lkraeqList)
                    {
                        LK_RA_EQ lkraeq = new LK_RA_EQ();
                        lkraeq.RA_EQ_RA_ID = newRaNo;
                        lkraeq.RA_EQ_EQ_ID = item.RA_EQ_EQ_ID;
                        SC<LK_RA_EQ_Service>.I.Add(lkraeq);
                    }
                    //LK_RA_ST
                    IList<LK_RA_ST> lkratpstList = _LK_RA_ST_Service.GetList(o => o.RA_RA_NO == raNo);
                    foreach (LK_RA_ST item in lkratpstList)
                    {
                        LK_RA_ST lkrast = new LK_RA_ST();
                        lkrast.WK_ST_NO = item.WK_ST_NO;
                        lkrast.RA_RA_NO = newRaNo;
                        lkrast.WK_ST_DE = item.WK_ST_DE;
                        lkrast.WK_ST_OR = item.WK_ST_OR;
                        SC<LK_RA_ST_Service>.I.Add(lkrast);


                        //LK_RA_HA
                        IList<LK_RA_HA> lkratphaList = _LK_RA_HA_Service.GetList(o => o.RA_RA_NO == raNo && o.RA_ST_NO == item.WK_ST_NO.ToString());
                        // Hazards of the step are found by RA_RA_NO and the step number as text.
                        // Each copy gets a new RA_HA_HA_NO, and its contents are re-read by the
                        // source hazard number and written under the new one.
                        foreach (LK_RA_HA lkratpha in lkratphaList)
                        {

                            LK_RA_HA newlkratpha = new LK_RA_HA();
                            string guid = s_auto.GetRecNewID("Q_Root_LK_RA_HA", LoginInfo.CompanyCode);
                            newlkratpha.RA_RA_NO = newRaNo;
                            newlkratpha.RA_HA_NO = lkratpha.RA_HA_NO;
                            newlkratpha.RA_HA_DE = lkratpha.RA_HA_DE;
                            newlkratpha.RA_ST_NO = lkratpha.RA_ST_NO;
                            newlkratpha.RA_HA_HA_NO = guid;
                            newlkratpha.RA_HA_LH_INO = lkratpha.RA_HA_LH_INO;
                            newlkratpha.RA_HA_SV_INO = lkratpha.RA_HA_SV_INO;
                            newlkratpha.RA_HA_LH_FNO = lkratpha.RA_HA_LH_FNO;
                            newlkratpha.RA_HA_SV_FNO = lkratpha.RA_HA_SV_FNO;
                            newlkratpha.RA_HA_LV_INO = lkratpha.RA_HA_LV_INO;
                            newlkratpha.RA_HA_LV_FNO = lkratpha.RA_HA_LV_FNO;
                            newlkratpha.RA_HA_HA_OR = lkratpha.RA_HA_HA_OR;
                            newlkratpha.RA_HA_FX = lkratpha.RA_HA_FX;
                            SC<LK_RA_HA_Service>.I.Add(newlkratpha);


                            //LK_RA_CT
                            IList<LK_RA_CT> lkrattctList = _LK_RA_CT_Service.GetList(o => o.RA_HA_HA_NO == lkratpha.RA_HA_HA_NO);

                            foreach (LK_RA_CT lkratct in lkrattctList)
                            {
                                LK_RA_CT lkractnew = new LK_RA_CT();
                                lkractnew.RA_HA_HA_NO = guid;
                                lkractnew.RA_HA_CT_NO = lkratct.RA_HA_CT_NO;
                                lkractnew.RA_HA_CT_DE = lkratct.RA_HA_CT_DE;
                                lkractnew.RA_HA_CT_OR = lkratct.RA_HA_CT_OR;
                                lkractnew.RA_CT_SD_TY = lkratct.RA_CT_SD_TY; ;
                                lkractnew.RA_CT_SD_SUBTY = lkratct.RA_CT_SD_SUBTY;
                                lkractnew.RA_HA_NO = lkratct.RA_HA_NO;
                                SC<LK_RA_CT_Service>.I.Add(lkractnew);


                            }
                        }
                    }


                    //LK_RA_PN
                    IList<LK_RA_PN> lkrapn = SC<LK_RA_PN_Service>.I.GetList(o => o.RA_NO_P == raNo);
                    // LK_RA_PN rows are copied last, after all steps, with their CY_PN fields
                    // unchanged and RA_NO_P set to the new number.
                    foreach (var item in lkrapn)
                    {
                        LK_RA_PN NewLkPn = new LK_RA_PN();
                        NewLkPn.RA_NO_P = newRaNo;
                        NewLkPn.CY_PN_NO_P = item.CY_PN_NO_P;
                        NewLkPn.CY_PN_DE = item.CY_PN_DE;
                        NewLkPn.CY_PN_OR = item.CY_PN_OR;
                        SC<LK_RA_PN_Service>.I.Add(NewLkPn);
                    }
                }
                return strMessage;
            }
            catch (Exception ex)
            {
                strCode = string.Empty;
                strMessage = GetGlobalResourceObject("OperTicketClass.cs", "OTC_CopyJSAError") as string + ex.Message;
                return strMessage;
            }
        }


        /// <summary>
        /// 转换安措内容到历史记录
        /// </summary>
        /// <param name="strOP_ID">编制号</param>
        /// <param name="strCompanyID">公司ID</param>
        /// <returns>执行结果</returns>
        public string HA_ChangeToHistory(string strOP_ID, string strCompanyID)
        {
            // Moves a live ticket's hazard rows into LK_OP_HI_HA under the same ticket id, giving
            // each a new record number, then deletes the live rows. With no hazard rows it writes
            // nothing and returns empty; an exception is returned as its message.
            string strMessage = string.Empty;
            try
            {
                List<LK_OP_HI_HA> LK_OP_HI_HA_list = new List<LK_OP_HI_HA>();

                IList<LK_OP_HA> LK_OP_HA_one = _LK_OP_HA_Service.GetList(a => a.OP_HA_OP_ID == strOP_ID);
                if (LK_OP_HA_one.FirstOrDefault() != null)
                {
                    foreach (LK_OP_HA item in LK_OP_HA_one)
                    {
                        LK_OP_HI_HA LK_OP_HA_new = new LK_OP_HI_HA();
                        LK_OP_HA_new.OP_HA_RE_ID = s_auto.GetRecNewID("Q_Root_LK_OP_HI_HA", strCompanyID);
                        LK_OP_HA_new.OP_HA_OP_ID = strOP_ID;
                        LK_OP_HA_new.OP_HA_HA_ID = item.OP_HA_HA_ID;
                        LK_OP_HA_new.OP_HA_HA_DE = item.OP_HA_HA_DE;
                        LK_OP_HA_new.OP_HA_CT_ID = item.OP_HA_CT_ID;
                        LK_OP_HA_new.OP_HA_CT_DE = item.OP_HA_CT_DE;
                        LK_OP_HI_HA_list.Add(LK_OP_HA_new);
                    }
                    if (LK_OP_HI_HA_list != null)
                        _LK_OP_HI_HA_Service.Add(LK_OP_HI_HA_list);
                    // The live rows are deleted only after the history batch add returns, so an
                    // exception in the add leaves them in place.
                    _LK_OP_HA_Service.Delete(LK_OP_HA_one);
                }
            }
            catch (Exception ex)
            {
                strMessage = ex.Message;
            }
            return strMessage;
        }

        /// <summary>
        /// 转换备注内容到历史记录
        /// </summary>
        /// <param name="strOP_ID">编制号</param>
        /// <param name="strCompanyID">公司ID</param>
        /// <returns>执行结果</returns>
        public string SE_ChangeToHistory(string strOP_ID, string strCompanyID)
        {
            // Moves a ticket's remark rows into LK_OP_HI_SE, each with a new HI_SE_RE_ID and the
            // same ticket id, then deletes the originals. OP_ChangeToHistory calls it before the
            // reminder move and stops on its message.
            string strMessage = string.Empty;
            try
            {
                List<LK_OP_HI_SE> LK_OP_HI_SE_list = new List<LK_OP_HI_SE>();
                IList<LK_OP_SE> LK_OP_SE_one = _LK_OP_SE_Service.GetList(a => a.OP_SE_OP_ID == strOP_ID);
                if (LK_OP_SE_one.FirstOrDefault() != null)
                {
                    foreach (LK_OP_SE item in LK_OP_SE_one)
                    {
                        string strRE_ID = s_auto.GetRecNewID("Q_Root_LK_OP_HI_SE", strCompanyID);
                        string strSE_DESC = item.OP_SE_SE_DE;

                        LK_OP_HI_SE LK_OP_HI_SE_one = new LK_OP_HI_SE();
                        LK_OP_HI_SE_one.HI_SE_RE_ID = strRE_ID;
                        LK_OP_HI_SE_one.HI_SE_OP_ID = strOP_ID;
                        LK_OP_HI_SE_one.HI_SE_SE_DE = strSE_DESC;
                        LK_OP_HI_SE_list.Add(LK_OP_HI_SE_one);
                    }
                    if (LK_OP_HI_SE_list != null)
                    {
                        _LK_OP_HI_SE_Service.Add(LK_OP_HI_SE_list);
                    }
                    // The delete follows the add, so an exception while adding leaves the live
                    // remarks untouched, and the message then stops the archive.
                    _LK_OP_SE_Service.Delete(LK_OP_SE_one);
                }
            }
            catch (Exception ex)
            {
                strMessage = ex.Message;
            }
            return strMessage;
        }

        /// <summary>
        /// 转换提醒内容到历史记录
        /// </summary>
        /// <param name="strOP_ID">编制号</param>
        /// <param name="strCompanyID">公司ID</param>
        /// <returns>执行结果</returns>
        public string TE_ChangeToHistory(string strOP_ID, string strCompanyID)
        {
            // Same move as the remark version, for reminder rows into LK_OP_HI_TE. A non-empty
            // result stops OP_ChangeToHistory before the ticket row is deleted.
            string strMessage = string.Empty;
            try
            {
                List<LK_OP_HI_TE> LK_OP_HI_TE_list = new List<LK_OP_HI_TE>();
                IList<LK_OP_TE> LK_OP_TE_one = _LK_OP_TE_Service.GetList(a => a.OP_TE_OP_ID == strOP_ID);
                if (LK_OP_TE_one.FirstOrDefault() != null)
                {
                    foreach (LK_OP_TE item in LK_OP_TE_one)
                    {
                        string strRE_ID = s_auto.GetRecNewID("Q_Root_LK_OP_HI_TE", strCompanyID);
                        string strSE_DESC = item.OP_TE_SE_DE;

                        LK_OP_HI_TE LK_OP_HI_TE_one = new LK_OP_HI_TE();
                        LK_OP_HI_TE_one.HI_TE_RE_ID = strRE_ID;
                        LK_OP_HI_TE_one.HI_TE_OP_ID = strOP_ID;
                        LK_OP_HI_TE_one.HI_TE_SE_DE = strSE_DESC;
                        LK_OP_HI_TE_list.Add(LK_OP_HI_TE_one);
                    }
                    if (LK_OP_HI_TE_list != null)
                    {
                        _LK_OP_HI_TE_Service.Add(LK_OP_HI_TE_list);
                    }
                    _LK_OP_TE_Service.Delete(LK_OP_TE_one);
                }
            }
            catch (Exception ex)
            {
                strMessage = ex.Message;
            }
            return strMessage;
        }
        /// <summary>
        /// 转换安措内容到模板
        /// </summary>
        /// <param name="strOP_ID">编制号</param>
        /// <param name="strCompanyID">公司ID</param>
        /// <returns>执行结果</returns>
        public string HA_ChangeToTemplate(string strOP_ID, string NewTP_ID, string strCompanyID)
        {
            // Copies a ticket's hazard rows to LK_OP_TP_HA under the new template id NewTP_ID,
            // each with a fresh record number. Unlike the history move, the source rows are kept.
            string strMessage = string.Empty;
            try
            {
                List<LK_OP_TP_HA> LK_OP_TP_HA_list = new List<LK_OP_TP_HA>();

                IList<LK_OP_HA> LK_OP_HA_one = _LK_OP_HA_Service.GetList(a => a.OP_HA_OP_ID == strOP_ID);
                if (LK_OP_HA_one.FirstOrDefault() != null)
                {
                    foreach (LK_OP_HA item in LK_OP_HA_one)
                    {
                        LK_OP_TP_HA LK_OP_HA_new = new LK_OP_TP_HA();
                        LK_OP_HA_new.OP_HA_RE_ID = s_auto.GetRecNewID("Q_Root_LK_OP_TP_HA", strCompanyID);
                        LK_OP_HA_new.OP_HA_OP_ID = NewTP_ID;
                        LK_OP_HA_new.OP_HA_HA_ID = item.OP_HA_HA_ID;
                        LK_OP_HA_new.OP_HA_HA_DE = item.OP_HA_HA_DE;
                        LK_OP_HA_new.OP_HA_CT_ID = item.OP_HA_CT_ID;
                        LK_OP_HA_new.OP_HA_CT_DE = item.OP_HA_CT_DE;
                        LK_OP_TP_HA_list.Add(LK_OP_HA_new);
                    }
                    if (LK_OP_TP_HA_list != null)
                        _LK_OP_TP_HA_Service.Add(LK_OP_TP_HA_list);
                }
            }
            catch (Exception ex)
            {
                strMessage = ex.Message;
            }
            return strMessage;
        }

        /// <summary>
        /// 转换备注内容到模板
        /// </summary>
        /// <param name="strOP_ID">编制号</param>
        /// <param name="strCompanyID">公司ID</param>
        /// <returns>执行结果</returns>
        public string SE_ChangeToTemplate(string strOP_ID, string NewTP_ID, string strCompanyID)
        {
            // Copies a ticket's remarks to LK_OP_TP_SE under NewTP_ID with new record numbers and
            // keeps the originals. OP_ChangeToTemplate calls it before the reminder copy.
            string strMessage = string.Empty;
            try
            {
                List<LK_OP_TP_SE> LK_OP_TP_SE_list = new List<LK_OP_TP_SE>();
                IList<LK_OP_SE> LK_OP_SE_one = _LK_OP_SE_Service.GetList(a => a.OP_SE_OP_ID == strOP_ID);
                if (LK_OP_SE_one.FirstOrDefault() != null)
                {
                    foreach (LK_OP_SE item in LK_OP_SE_one)
                    {
                        string strRE_ID = s_auto.GetRecNewID("Q_Root_LK_OP_HI_SE", strCompanyID);
                        string strSE_DESC = item.OP_SE_SE_DE;

                        LK_OP_TP_SE LK_OP_TP_SE_one = new LK_OP_TP_SE();
                        LK_OP_TP_SE_one.TP_SE_RE_ID = strRE_ID;
                        LK_OP_TP_SE_one.TP_SE_OP_ID = NewTP_ID;
                        LK_OP_TP_SE_one.TP_SE_SE_DE = strSE_DESC;
                        LK_OP_TP_SE_list.Add(LK_OP_TP_SE_one);
                    }
                    if (LK_OP_TP_SE_list != null)
                    {
                        _LK_OP_TP_SE_Service.Add(LK_OP_TP_SE_list);
                    }
                }
            }
            catch (Exception ex)
            {
                strMessage = ex.Message;
            }
            return strMessage;
        }

        /// <summary>
        /// 转换提醒内容到模板
        /// </summary>
        /// <param name="strOP_ID">编制号</param>
        /// <param name="strCompanyID">公司ID</param>
        /// <returns>执行结果</returns>
        public string TE_ChangeToTemplate(string strOP_ID, string NewTP_ID, string strCompanyID)
        {
            // Copies a ticket's reminders to LK_OP_TP_TE under NewTP_ID with new record numbers
            // and keeps the originals.
            string strMessage = string.Empty;
            try
            {
                List<LK_OP_TP_TE> LK_OP_TP_TE_list = new List<LK_OP_TP_TE>();
                IList<LK_OP_TE> LK_OP_TE_one = _LK_OP_TE_Service.GetList(a => a.OP_TE_OP_ID == strOP_ID);
                if (LK_OP_TE_one.FirstOrDefault() != null)
                {
                    foreach (LK_OP_TE item in LK_OP_TE_one)
                    {
                        string strRE_ID = s_auto.GetRecNewID("Q_Root_LK_OP_TP_TE", strCompanyID);
                        string strSE_DESC = item.OP_TE_SE_DE;

                        LK_OP_TP_TE LK_OP_TP_TE_one = new LK_OP_TP_TE();
                        LK_OP_TP_TE_one.TP_TE_RE_ID = strRE_ID;
                        LK_OP_TP_TE_one.TP_TE_OP_ID = NewTP_ID;
                        LK_OP_TP_TE_one.TP_TE_SE_DE = strSE_DESC;
                        LK_OP_TP_TE_list.Add(LK_OP_TP_TE_one);
                    }
                    if (LK_OP_TP_TE_list != null)
                    {
                        _LK_OP_TP_TE_Service.Add(LK_OP_TP_TE_list);
                    }
                }
            }
            catch (Exception ex)
            {
                strMessage = ex.Message;
            }
            return strMessage;
        }
        #endregion

        #region 操作票复制方法

        /// <summary>
        /// 从操作票模板复制到操作票中
        /// </summary>
        /// <param name="strTP_OP_ID">模板ID</param>
        /// <param name="strOP_OP_ID">当前操作票ID</param>
        /// <returns>执行结果</returns>
        public string CopyFromTemplate(string strTP_OP_ID, string strOP_OP_ID, string strCompanyID, string strEQ_EntityID)
        {
            // Fills an existing ticket from a template. It updates header fields and clones the
            // template's assessment, then copies the steps with their hazard links, then remarks
            // and reminders. Each kind of child row is replaced only when the template has rows of
            // that kind. Returns empty on success, an OTC_CanNotAdd message listing the steps that
            // failed the check, or another message.
            string strMessage = string.Empty;

            try
            {
                // This local s_auto is used for the rest of the method in place of the field.
                S_AutoCode s_auto = new S_AutoCode();

                string strMAP_ID = string.Empty;

                // An empty template id goes straight to the else branch and returns
                // OTC_CanNotObtain.
                if (!string.IsNullOrEmpty(strTP_OP_ID))
                {
                    OP_TP_TK OP_TP_TK_New = _OP_TP_TK_Service.GetOne(a => a.TP_OP_ID == strTP_OP_ID);
                    // When the template header or the ticket is not found, the header update is
                    // skipped, but the step, remark and reminder copies below still run by id.
                    if (OP_TP_TK_New != null)
                    {
                        strMAP_ID = OP_TP_TK_New.TP_MAP_ID;

                        OP_OP_TK OP_OP_TK_Curent = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strOP_OP_ID);

                        if (OP_OP_TK_Curent != null)
                        {
                            OP_OP_TK_Curent.OP_MAP_ID = strMAP_ID;

                            // The ticket name is overwritten only when the template has one, and
                            // the type only when the ticket has none; the map and template id are
                            // always set.
                            if(!string.IsNullOrEmpty(OP_TP_TK_New.TP_OP_NM))
                             OP_OP_TK_Curent.OP_OP_NM = OP_TP_TK_New.TP_OP_NM;
                            OP_OP_TK_Curent.OP_TP_ID = strTP_OP_ID;
                            if (string.IsNullOrEmpty(OP_OP_TK_Curent.OP_TY_ID))
                            {
                                OP_OP_TK_Curent.OP_TY_ID = OP_TP_TK_New.TP_TY_ID;
                            }
                            string strRECOde = "";
                            // strRECOde stays empty when the template has no assessment number or
                            // AddNewRiskAssess finds no source. That empty value then replaces the
                            // ticket's OP_RA_NO_P.
                            if (!string.IsNullOrEmpty(OP_TP_TK_New.TP_RA_NO_P))
                            {
                                strMessage = AddNewRiskAssess(OP_TP_TK_New.TP_RA_NO_P, strCompanyID, out strRECOde);
                                if (!string.IsNullOrEmpty(strMessage))
                                {
                                    return strMessage;
                                }
                            }
                            OP_OP_TK_Curent.OP_RA_NO_P = strRECOde;
                            OP_OP_TK_Curent.OP_FT_NB = OP_TP_TK_New.OP_FT_NB;
                            OP_OP_TK_Curent.OP_OP_CK_CD = OP_TP_TK_New.TP_OP_CK_CD;////带入模板禁令编码
                            _OP_OP_TK_Service.Update(OP_OP_TK_Curent);
                        }
                    }

                    #region 命令复制
                    // Template steps are sorted by CMD_ORDER in memory after GetList, so they are
                    // checked, numbered and saved in template order.
                    IOrderedEnumerable<LK_TP_CMD> lk_tp_cmd_list = _LK_TP_CMD_Service.GetList(a => a.TP_OP_ID == strTP_OP_ID).OrderBy(o => o.CMD_ORDER);


                    // If the template has no steps, the ticket keeps its current steps and links.
                    if (lk_tp_cmd_list.FirstOrDefault() != null)
                    {
                        // The ticket's existing steps are deleted first. Their hazard links are
                        // then deleted through ids taken from the list, which was read before the
                        // delete.
                        IList<LK_OP_CMD> _lk_op_cmd_list = _LK_OP_CMD_Service.GetList(a => a.OP_OP_ID == strOP_OP_ID);
                        if (_lk_op_cmd_list.FirstOrDefault() != null)
                        {
                            _LK_OP_CMD_Service.Delete(_lk_op_cmd_list);
                            List<string> lk_op_cmd_list_ID = _lk_op_cmd_list.Select(o => o.OP_CMD_ID).ToList();
                            _LK_OCMD_HA_Service.Delete(o => lk_op_cmd_list_ID.Contains(o.OCMD_CMD_ID));
                        }

                        List<LK_OP_CMD> newLkOpCmdList = new List<LK_OP_CMD>();//lk_op_cmd新集合
                        List<LK_OCMD_HA> newLkOcmdHaList = new List<LK_OCMD_HA>();//lk_ocmd_ha新集合
                        
                        foreach (LK_TP_CMD _lk_tp_cmd_One in lk_tp_cmd_list)
                        {
                            string EQ_MA_NO_P = _lk_tp_cmd_One.EQ_MA_NO_P;
                            string TP_CMD_DE = _lk_tp_cmd_One.TP_CMD_DE;
                            string CMD_VB_ID = _lk_tp_cmd_One.CMD_VB_ID;
                            string EQ_FR_ST = _lk_tp_cmd_One.EQ_FR_ST;
                            string EQ_TO_ST = _lk_tp_cmd_One.EQ_TO_ST;
                            string TP_CMD_ST_ID = _lk_tp_cmd_One.TP_CMD_ST_ID;
                            string ISTEMP = _lk_tp_cmd_One.ISTEMP == null ? "" : _lk_tp_cmd_One.ISTEMP.ToString();
                            string EQ_TO_ST_DESC = string.Empty;
                            string TP_CMD_RE = _lk_tp_cmd_One.TP_CMD_RE;
                            int? TP_CMD_IS = _lk_tp_cmd_One.OP_CMD_IS;
                            int? IS_DATE = _lk_tp_cmd_One.IS_DATE;
                            int? TP_CMD_IS_KEY = _lk_tp_cmd_One.TP_CMD_IS_KEY;

                            // The target status description is looked up only when a target status
                            // is set. It goes to the check with the equipment number and status,
                            // and stays empty otherwise.
                            if (!string.IsNullOrEmpty(EQ_TO_ST))
                            {
                                LU_GN_ST LU_EQ_ST_One = GetOP_EQ_ST_One(EQ_TO_ST, strCompanyID, strEQ_EntityID);
                                if (LU_EQ_ST_One != null)
                                {
                                    EQ_TO_ST_DESC = LU_EQ_ST_One.GN_ST_DE;
                                }
                            }

                            string strCommandID = string.Empty;
                            // A non-empty check result skips this step and adds the text plus a
                            // newline to strMessage, while the remaining steps still go on. For
                            // example, three steps where the second fails give two new steps and
                            // one line of text.
                            string strErrorMessage = opHelperClass.CheckWithOpEquipmentAndStateID(strOP_OP_ID, EQ_MA_NO_P, EQ_TO_ST, EQ_TO_ST_DESC);
                            if (!string.IsNullOrEmpty(strErrorMessage))
                            {
                                strMessage += strErrorMessage + "\n";
                            }
                            else
                            {
                                // Only a step that passes the check uses up a new number. OP_OP_FI
                                // starts at 0 and OP_OP_DT is the copy time.
                                strCommandID = s_auto.GetRecNewID("Q_Root_LK_OP_CMD", strCompanyID);
                                LK_OP_CMD lk_op_cmd_new = new LK_OP_CMD();
                                lk_op_cmd_new.OP_CMD_ID = strCommandID;
                                lk_op_cmd_new.OP_OP_ID = strOP_OP_ID;
                                lk_op_cmd_new.EQ_MA_NO_P = EQ_MA_NO_P;
                                lk_op_cmd_new.CMD_VB_ID = CMD_VB_ID;
                                lk_op_cmd_new.EQ_FR_ST = EQ_FR_ST;
                                lk_op_cmd_new.EQ_TO_ST = EQ_TO_ST;
                                lk_op_cmd_new.OP_CMD_DE = TP_CMD_DE;
                                lk_op_cmd_new.OP_CMD_IS = TP_CMD_IS;
                                lk_op_cmd_new.OP_CMD_IS_KEY = TP_CMD_IS_KEY;
                                lk_op_cmd_new.OP_CMD_RE = TP_CMD_RE;
                                lk_op_cmd_new.IS_DATE = IS_DATE;
                                lk_op_cmd_new.OP_CMD_ST_ID = TP_CMD_ST_ID;
                                lk_op_cmd_new.ISTEMP = _lk_tp_cmd_One.ISTEMP;
                                lk_op_cmd_new.OP_OP_DT = DateTime.Now;
                                lk_op_cmd_new.OP_OP_FI = 0;
                                lk_op_cmd_new.CMD_ORDER = _lk_tp_cmd_One.CMD_ORDER;
                                lk_op_cmd_new.COMPANY_ID = strCompanyID;
                                newLkOpCmdList.Add(lk_op_cmd_new);
                            }
                            // A step that was not added gets no hazard links.
                            if (string.IsNullOrEmpty(strCommandID)) continue;
                            //安措

                            IList<LK_TCMD_HA> lktcmdhaList = _LK_TCMD_HA_Service.GetList(o => o.TCMD_CMD_ID == _lk_tp_cmd_One.TP_CMD_ID);
                            // Each template hazard link of the step becomes a live link under the
                            // new step id.
                            foreach (LK_TCMD_HA item in lktcmdhaList)
                            {
                                LK_OCMD_HA lkocmdha = new LK_OCMD_HA();
                                lkocmdha.OCMD_CMD_ID = strCommandID;
                                lkocmdha.OCMD_HA_ID = item.TCMD_HA_ID;
                                newLkOcmdHaList.Add(lkocmdha);
                            }
                        }
                        if (newLkOcmdHaList != null)
                        {
                            // Links are saved before the steps they point to, and both batches are
                            // saved even when some steps failed the check.
                            _LK_OCMD_HA_Service.Add(newLkOcmdHaList);
                        }
                        if (newLkOpCmdList != null)
                        {
                            _LK_OP_CMD_Service.Add(newLkOpCmdList);
                        }
                        
                        // Any check failure ends the method here with OTC_CanNotAdd plus the
                        // gathered lines. This happens after the passing steps are saved and
                        // before remarks and reminders are copied.
                        if (!string.IsNullOrEmpty(strMessage))
                        {
                            return GetGlobalResourceObject("OperTicketClass.cs", "OTC_CanNotAdd") as string + strMessage;
                        }
                    }

                    #endregion

                    // Remarks, then reminders. These two take the ticket id first and the template
                    // id second, the opposite of HA_DeleteAndCopyFromTemplate.
                    strMessage = SE_DeleteThenCopyFromTemplate(strOP_OP_ID, strTP_OP_ID, strCompanyID);
                    if (!string.IsNullOrEmpty(strMessage))
                        return strMessage;

                    strMessage = TE_DeleteThenCopyFromTemplate(strOP_OP_ID, strTP_OP_ID, strCompanyID);
                    if (!string.IsNullOrEmpty(strMessage))
                        return strMessage;
                }
                else
                {
                    return GetGlobalResourceObject("OperTicketClass.cs", "OTC_CanNotObtain") as string;
                }

            }
            catch (Exception ex)
            {
                // The exception text is returned as is; writes made before it stay.
                return ex.Message;
            }
            return strMessage;
        }

        /// <summary>
        /// 从操作票模板复制到操作票中
        /// </summary>
        /// <param name="strTP_OP_ID">模板ID</param>
        /// <param name="strOP_OP_ID">当前操作票ID</param>
        /// <returns>执行结果</returns>
        public string HA_DeleteAndCopyFromTemplate(string strTP_OP_ID, string strOP_OP_ID, string strCompanyID)
        {
            // Replaces a ticket's hazard rows with copies of a template's, but only when the
            // template has any. The ticket's existing LK_OP_HA rows are deleted, then each
            // template row is added with a new record number. Takes the template id first and the
            // ticket id second.
            string strMessage = string.Empty;
            try
            {
                IList<LK_OP_TP_HA> LK_OP_TP_HA_one = _LK_OP_TP_HA_Service.GetList(a => a.OP_HA_OP_ID == strTP_OP_ID);

                List<LK_OP_HA> LK_OP_HA_list = new List<LK_OP_HA>();

                if (LK_OP_TP_HA_one.FirstOrDefault() != null)
                {
                    IList<LK_OP_HA> ck_LK_OP_HA_One = _LK_OP_HA_Service.GetList(a => a.OP_HA_OP_ID == strOP_OP_ID);
                    if (ck_LK_OP_HA_One.FirstOrDefault() != null)
                    {
                        // The delete runs before the add, so an exception in the add leaves the
                        // ticket with no hazard rows.
                        _LK_OP_HA_Service.Delete(ck_LK_OP_HA_One);
                    }

                    foreach (LK_OP_TP_HA item in LK_OP_TP_HA_one)
                    {
                        LK_OP_HA LK_OP_HA_new = new LK_OP_HA();
                        LK_OP_HA_new.OP_HA_RE_ID = s_auto.GetRecNewID("Q_Root_LK_OP_HA", strCompanyID);
                        LK_OP_HA_new.OP_HA_OP_ID = strOP_OP_ID;
                        LK_OP_HA_new.OP_HA_HA_ID = item.OP_HA_HA_ID;
                        LK_OP_HA_new.OP_HA_HA_DE = item.OP_HA_HA_DE;
                        LK_OP_HA_new.OP_HA_CT_ID = item.OP_HA_CT_ID;
                        LK_OP_HA_new.OP_HA_CT_DE = item.OP_HA_CT_DE;
                        LK_OP_HA_list.Add(LK_OP_HA_new);
                    }
                    if (LK_OP_HA_list != null)
                        _LK_OP_HA_Service.Add(LK_OP_HA_list);
                }
            }
            catch (Exception ex)
            {
                strMessage = ex.Message;
            }
            return strMessage;
        }

        /// <summary>
        /// 从操作票模板复制到操作票中
        /// </summary>
        /// <param name="strTP_OP_ID">模板ID</param>
        /// <param name="strOP_OP_ID">当前操作票ID</param>
        /// <returns>执行结果</returns>
        public string SE_DeleteThenCopyFromTemplate(string strOP_OP_ID, string strTP_OP_ID, string strCompanyID)
        {
            // Replaces a ticket's remarks with the template's when the template has at least one;
            // with none, the ticket's remarks are kept. Takes the ticket id first, then the
            // template id.
            string strMessage = string.Empty;
            try
            {
                IList<LK_OP_TP_SE> LK_OP_TP_SE_one = _LK_OP_TP_SE_Service.GetList(a => a.TP_SE_OP_ID == strTP_OP_ID);

                List<LK_OP_SE> LK_OP_SE_list = new List<LK_OP_SE>();

                if (LK_OP_TP_SE_one.FirstOrDefault() != null)
                {
                    IList<LK_OP_SE> ck_LK_OP_SE_One = _LK_OP_SE_Service.GetList(a => a.OP_SE_OP_ID == strOP_OP_ID);
                    if (ck_LK_OP_SE_One.FirstOrDefault() != null)
                    {
                        _LK_OP_SE_Service.Delete(ck_LK_OP_SE_One);
                    }

                    foreach (LK_OP_TP_SE item in LK_OP_TP_SE_one)
                    {
                        LK_OP_SE LK_OP_SE_new = new LK_OP_SE();
                        LK_OP_SE_new.OP_SE_RE_ID = s_auto.GetRecNewID("Q_Root_LK_OP_SE", strCompanyID);
                        LK_OP_SE_new.OP_SE_OP_ID = strOP_OP_ID;
                        LK_OP_SE_new.OP_SE_SE_DE = item.TP_SE_SE_DE;
                        LK_OP_SE_list.Add(LK_OP_SE_new);
                    }
                    if (LK_OP_SE_list != null)
                        _LK_OP_SE_Service.Add(LK_OP_SE_list);
                }
            }
            catch (Exception ex)
            {
                strMessage = ex.Message;
            }
            return strMessage;
        }

        /// <summary>
        /// 从操作票模板复制到操作票中
        /// </summary>
        /// <param name="strTP_OP_ID">模板ID</param>
        /// <param name="strOP_OP_ID">当前操作票ID</param>
        /// <returns>执行结果</returns>
        public string TE_DeleteThenCopyFromTemplate(string strOP_OP_ID, string strTP_OP_ID, string strCompanyID)
        {
            // Same replace-if-present rule as the remark copy, for reminder rows from LK_OP_TP_TE
            // into LK_OP_TE, ticket id first.
            string strMessage = string.Empty;
            try
            {
                IList<LK_OP_TP_TE> LK_OP_TP_TE_one = _LK_OP_TP_TE_Service.GetList(a => a.TP_TE_OP_ID == strTP_OP_ID);

                List<LK_OP_TE> LK_OP_TE_list = new List<LK_OP_TE>();

                if (LK_OP_TP_TE_one.FirstOrDefault() != null)
                {
                    IList<LK_OP_TE> ck_LK_OP_TE_One = _LK_OP_TE_Service.GetList(a => a.OP_TE_OP_ID == strOP_OP_ID);
                    if (ck_LK_OP_TE_One.FirstOrDefault() != null)
                    {
                        _LK_OP_TE_Service.Delete(ck_LK_OP_TE_One);
                    }

                    foreach (LK_OP_TP_TE item in LK_OP_TP_TE_one)
                    {
                        LK_OP_TE LK_OP_TE_new = new LK_OP_TE();
                        LK_OP_TE_new.OP_TE_RE_ID = s_auto.GetRecNewID("Q_Root_LK_OP_TE", strCompanyID);
                        LK_OP_TE_new.OP_TE_OP_ID = strOP_OP_ID;
                        LK_OP_TE_new.OP_TE_SE_DE = item.TP_TE_SE_DE;
                        LK_OP_TE_list.Add(LK_OP_TE_new);
                    }
                    if (LK_OP_TE_list != null)
                        _LK_OP_TE_Service.Add(LK_OP_TE_list);
                }
            }
            catch (Exception ex)
            {
                strMessage = ex.Message;
            }
            return strMessage;
        }
        /// <summary>
        /// 从操作票备份历史复制到操作票中
        /// </summary>
        /// <param name="strHI_OP_ID">历史ID</param>
        /// <param name="strOP_OP_ID">当前操作票ID</param>
        /// <param name="strCompanyID">公司ID</param>
        /// <returns>重复</returns>
        public string CopyFromHistory(string strHI_OP_ID, string strOP_OP_ID, string strCompanyID, string strEQ_EntityID)
        {
            // Fills an existing ticket from an archived history record. It takes the map and name
            // from OP_HI_TK, then adds steps from LK_HI_CMD through AddCommandToOperTicket, their
            // hazard links from LK_HCMD_HA, and remarks and reminders from the history tables.
            // Unlike CopyFromTemplate, it clones no assessment and leaves the template id and type
            // alone.
            string strMessage = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(strHI_OP_ID))
                {
                    OP_HI_TK OP_HI_TK_New = _OP_HI_TK_Service.GetOne(a => a.HI_OP_ID == strHI_OP_ID);
                    if (OP_HI_TK_New != null)
                    {
                        string strMAP_ID = OP_HI_TK_New.HI_MAP_ID;

                        OP_OP_TK OP_OP_TK_Curent = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strOP_OP_ID);
                        if (OP_OP_TK_Curent != null)
                        {
                            OP_OP_TK_Curent.OP_MAP_ID = strMAP_ID;
                            if (!string.IsNullOrEmpty(OP_HI_TK_New.HI_OP_NM))
                                OP_OP_TK_Curent.OP_OP_NM = OP_HI_TK_New.HI_OP_NM;
                            _OP_OP_TK_Service.Update(OP_OP_TK_Curent);
                        }
                    }
                    // History steps are sorted by CMD_ORDER in memory. With none, the ticket's
                    // current steps stay.
                    IOrderedEnumerable<LK_HI_CMD> LK_HI_CMD_list = _LK_HI_CMD_Service.GetList(a => a.HI_OP_ID == strHI_OP_ID).OrderBy(o => o.CMD_ORDER);


                    if (LK_HI_CMD_list.FirstOrDefault() != null)
                    {
                        IList<LK_OP_CMD> CK_LK_OP_CMD_Old = _LK_OP_CMD_Service.GetList(a => a.OP_OP_ID == strOP_OP_ID);

                        if (CK_LK_OP_CMD_Old.FirstOrDefault() != null)
                        {
                            // The old steps are deleted before their hazard links are looked up.
                            // The lookup still finds the links because it uses the step ids taken
                            // from the list already in memory.
                            _LK_OP_CMD_Service.Delete(CK_LK_OP_CMD_Old);
                            List<string> lk_op_cmd_list_ID = CK_LK_OP_CMD_Old.Select(o => o.OP_CMD_ID).ToList();
                            IList<LK_OCMD_HA> lkOcmdhaList = _LK_OCMD_HA_Service.GetList(o => lk_op_cmd_list_ID.Contains(o.OCMD_CMD_ID));
                            _LK_OCMD_HA_Service.Delete(lkOcmdhaList);
                        }

                        foreach (LK_HI_CMD _lk_hi_cmd_One in LK_HI_CMD_list)
                        {

                            string EQ_MA_NO_P = _lk_hi_cmd_One.EQ_MA_NO_P;
                            string HI_CMD_DE = _lk_hi_cmd_One.HI_CMD_DE;
                            string CMD_VB_ID = _lk_hi_cmd_One.CMD_VB_ID;
                            string EQ_FR_ST = _lk_hi_cmd_One.EQ_FR_ST;
                            string EQ_TO_ST = _lk_hi_cmd_One.EQ_TO_ST;
                            string HI_CMD_RE = _lk_hi_cmd_One.HI_CMD_RE;
                            string EQ_TO_ST_DESC = string.Empty;
                            int? TP_CMD_IS = _lk_hi_cmd_One.OP_CMD_IS;
                            int? IS_DATE = _lk_hi_cmd_One.IS_DATE;
                            if (!string.IsNullOrEmpty(EQ_TO_ST))
                            {
                                LU_GN_ST LU_EQ_ST_One = GetOP_EQ_ST_One(EQ_TO_ST, strCompanyID, strEQ_EntityID);
                                if (LU_EQ_ST_One != null)
                                {
                                    EQ_TO_ST_DESC = LU_EQ_ST_One.GN_ST_DE;
                                }
                            }
                            string ISTEMP = _lk_hi_cmd_One.ISTEMP == null?"":_lk_hi_cmd_One.ISTEMP.ToString();
                            string strCommandID = string.Empty;
                            // AddCommandToOperTicket both validates and saves the step, and
                            // reports the new step id back through ref strCommandID; an empty id
                            // afterwards means the step was not added. The key flag is passed as 0
                            // and the last two arguments as null.
                            string strCmdMessage = opHelperClass.AddCommandToOperTicket(ref strCommandID, strOP_OP_ID, strCompanyID, EQ_MA_NO_P, CMD_VB_ID, EQ_FR_ST, EQ_TO_ST, EQ_TO_ST_DESC, HI_CMD_DE, ISTEMP, IS_DATE, TP_CMD_IS, HI_CMD_RE, 0, null, null);

                            if (!string.IsNullOrEmpty(strCmdMessage))
                            {
                                // The method stops only when "Error" appears after the first
                                // character of the message. Any other message is collected as a
                                // warning and the loop goes on.
                                if (strCmdMessage.IndexOf("Error") > 0)
                                {
                                    return strCmdMessage;
                                }
                                strMessage = strMessage + strCmdMessage + "\n";
                            }
                            // A step that was not added gets no hazard links.
                            if (string.IsNullOrEmpty(strCommandID)) continue;

                            //安措
                            IList<LK_HCMD_HA> lkhciHaList = _LK_HCMD_HA_Service.GetList(o => o.HCMD_CMD_ID == _lk_hi_cmd_One.HI_CMD_ID);
                            // History links are found by the history step id, which is the
                            // original live step id, and saved under the new step id in one batch
                            // per step.
                            List<LK_OCMD_HA> lkocmdhanew = new List<LK_OCMD_HA>();
                            foreach (LK_HCMD_HA item in lkhciHaList)
                            {
                                LK_OCMD_HA lkocmdha = new LK_OCMD_HA();
                                lkocmdha.OCMD_CMD_ID = strCommandID;
                                lkocmdha.OCMD_HA_ID = item.HCMD_HA_ID;
                                lkocmdhanew.Add(lkocmdha);
                            }
                            if (lkocmdhanew != null)
                            {
                                _LK_OCMD_HA_Service.Add(lkocmdhanew);
                            }
                        }

                        // Warnings from any step end the method with OTC_CanNotAdd before remarks
                        // and reminders are copied, although the steps that were added stay.
                        if (!string.IsNullOrEmpty(strMessage))
                        {
                            return GetGlobalResourceObject("OperTicketClass.cs", "OTC_CanNotAdd") as string + strMessage;
                        }
                    }

                    // Remarks and reminders come from the history tables, ticket id first; each
                    // replaces the ticket's rows only when the history record has some.
                    strMessage = SE_DeleteThenCopyFromHistory(strOP_OP_ID, strHI_OP_ID, strCompanyID);
                    if (!string.IsNullOrEmpty(strMessage))
                        return strMessage;

                    strMessage = TE_DeleteThenCopyFromHistory(strOP_OP_ID, strHI_OP_ID, strCompanyID);
                    if (!string.IsNullOrEmpty(strMessage))
                        return strMessage;
                }
                else
                {
                    return GetGlobalResourceObject("OperTicketClass.cs", "OTC_CanNotObtain") as string;
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return strMessage;
        }



        /// <summary>
        /// 从操作票历史复制到操作票中
        /// </summary>
        /// <param name="strHI_OP_ID">历史ID</param>
        /// <param name="strOP_OP_ID">当前操作票ID</param>
        /// <returns>执行结果</returns>
        public string CopyFromHistory2(string strHI_OP_ID, string strOP_OP_ID, string strCompanyID, string strEQ_EntityID)
        {
            // Fills a ticket from another live ticket whose id is passed as strHI_OP_ID. It copies
            // the map and name, then steps checked as in CopyFromTemplate, their hazard links, and
            // remarks and reminders from the live tables. Finally it copies the source's
            // assessment content onto the target's existing assessment.
            string strMessage = string.Empty;
            try
            {
                // Local s_auto, as in CopyFromTemplate.
                S_AutoCode s_auto = new S_AutoCode();

                if (!string.IsNullOrEmpty(strHI_OP_ID))
                {
                    // oldRaNo holds the source ticket's assessment number and newRaNo the
                    // target's. Both stay empty when either ticket is not found, and both must be
                    // non-empty for the assessment update at the end.
                    string oldRaNo = string.Empty;
                    string newRaNo = string.Empty;
                    OP_OP_TK OP_HI_TK_New = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strHI_OP_ID);
                    if (OP_HI_TK_New != null)
                    {
                        oldRaNo = OP_HI_TK_New.OP_RA_NO_P;
                        string strMAP_ID = OP_HI_TK_New.OP_MAP_ID;

                        OP_OP_TK OP_OP_TK_Curent = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strOP_OP_ID);
                        if (OP_OP_TK_Curent != null)
                        {
                            newRaNo = OP_OP_TK_Curent.OP_RA_NO_P;
                            OP_OP_TK_Curent.OP_MAP_ID = strMAP_ID;
                            if (!string.IsNullOrEmpty(OP_HI_TK_New.OP_OP_NM))
                                OP_OP_TK_Curent.OP_OP_NM = OP_HI_TK_New.OP_OP_NM;
                            _OP_OP_TK_Service.Update(OP_OP_TK_Curent);
                        }
                    }
                    // Source steps are read from the live step table by the source ticket id and
                    // sorted by CMD_ORDER.
                    IOrderedEnumerable<LK_OP_CMD> LK_OP_CMD_list = _LK_OP_CMD_Service.GetList(a => a.OP_OP_ID == strHI_OP_ID).OrderBy(o => o.CMD_ORDER);


                    if (LK_OP_CMD_list.FirstOrDefault() != null)
                    {
                        // Target step ids are captured before the predicate delete, so the
                        // target's hazard links can still be found by id afterwards.
                        List<string> lk_op_cmd_list_ID = _LK_OP_CMD_Service.GetList(a => a.OP_OP_ID == strOP_OP_ID).Select(o => o.OP_CMD_ID).ToList();
                        _LK_OP_CMD_Service.Delete(a => a.OP_OP_ID == strOP_OP_ID);
                        _LK_OCMD_HA_Service.Delete(o => lk_op_cmd_list_ID.Contains(o.OCMD_CMD_ID));
                       
                        List<LK_OP_CMD> newLkOpCmdList = new List<LK_OP_CMD>();
                        List<LK_OCMD_HA> newLkOcmdHaList = new List<LK_OCMD_HA>();

                        foreach (LK_OP_CMD _lk_hi_cmd_One in LK_OP_CMD_list)
                        {

                            string EQ_MA_NO_P = _lk_hi_cmd_One.EQ_MA_NO_P;
                            string EQ_TO_ST = _lk_hi_cmd_One.EQ_TO_ST;
                            string EQ_TO_ST_DESC = string.Empty;
                            if (!string.IsNullOrEmpty(EQ_TO_ST))
                            {
                                LU_GN_ST LU_EQ_ST_One = GetOP_EQ_ST_One(EQ_TO_ST, strCompanyID, strEQ_EntityID);
                                if (LU_EQ_ST_One != null)
                                {
                                    EQ_TO_ST_DESC = LU_EQ_ST_One.GN_ST_DE;
                                }
                            }
                            string strCommandID = string.Empty;
                            // Check failures are collected as in CopyFromTemplate. Passing steps
                            // get new numbers and take their fields from the source step.
                            string strErrorMessage = opHelperClass.CheckWithOpEquipmentAndStateID(strOP_OP_ID, EQ_MA_NO_P, EQ_TO_ST, EQ_TO_ST_DESC);
                            if (!string.IsNullOrEmpty(strErrorMessage))
                            {
                                strMessage += strErrorMessage + "\n";
                            }
                            else
                            {
                                strCommandID = s_auto.GetRecNewID("Q_Root_LK_OP_CMD", strCompanyID);
                                LK_OP_CMD lk_op_cmd_new = new LK_OP_CMD();
                                lk_op_cmd_new.OP_CMD_ID = strCommandID;
                                lk_op_cmd_new.OP_OP_ID = strOP_OP_ID;
                                lk_op_cmd_new.EQ_MA_NO_P = EQ_MA_NO_P;
                                lk_op_cmd_new.CMD_VB_ID = _lk_hi_cmd_One.CMD_VB_ID;
                                lk_op_cmd_new.EQ_FR_ST = _lk_hi_cmd_One.EQ_FR_ST;
                                lk_op_cmd_new.EQ_TO_ST = EQ_TO_ST;
                                lk_op_cmd_new.OP_CMD_DE = _lk_hi_cmd_One.OP_CMD_DE;
                                lk_op_cmd_new.OP_CMD_IS = _lk_hi_cmd_One.OP_CMD_IS;
                                lk_op_cmd_new.OP_CMD_IS_KEY = _lk_hi_cmd_One.OP_CMD_IS_KEY;
                                lk_op_cmd_new.OP_CMD_RE = _lk_hi_cmd_One.OP_CMD_RE;
                                lk_op_cmd_new.IS_DATE = _lk_hi_cmd_One.IS_DATE;
                                lk_op_cmd_new.OP_CMD_ST_ID = _lk_hi_cmd_One.OP_CMD_ST_ID;
                                lk_op_cmd_new.ISTEMP = _lk_hi_cmd_One.ISTEMP;
                                lk_op_cmd_new.OP_OP_DT = DateTime.Now;
                                lk_op_cmd_new.OP_OP_FI = 0;
                                lk_op_cmd_new.CMD_ORDER = _lk_hi_cmd_One.CMD_ORDER;
                                lk_op_cmd_new.COMPANY_ID = strCompanyID;
                                newLkOpCmdList.Add(lk_op_cmd_new);
                            }
                            // A step that was not added gets no hazard links.
                            if (string.IsNullOrEmpty(strCommandID)) continue;

                            // Source links are found by the source step id; the target's old links
                            // were already deleted above through the target's ids.
                            IList<LK_OCMD_HA> LkOcmdhaList = _LK_OCMD_HA_Service.GetList(o => o.OCMD_CMD_ID == _lk_hi_cmd_One.OP_CMD_ID);
                            foreach (LK_OCMD_HA ocmdhaone in LkOcmdhaList)
                            {
                                LK_OCMD_HA lkocmdhanew = new LK_OCMD_HA();
                                lkocmdhanew.OCMD_CMD_ID = strCommandID;
                                lkocmdhanew.OCMD_HA_ID = ocmdhaone.OCMD_HA_ID;
                                newLkOcmdHaList.Add(lkocmdhanew);
                            }
                        }


                        if (newLkOcmdHaList != null)
                        {
                            _LK_OCMD_HA_Service.Add(newLkOcmdHaList);
                        }


                        if (newLkOpCmdList != null)
                        {
                            _LK_OP_CMD_Service.Add(newLkOpCmdList);
                        }

                        // Check failures end the method here, so remarks, reminders and the
                        // assessment are left unchanged.
                        if (!string.IsNullOrEmpty(strMessage))
                        {
                            return GetGlobalResourceObject("OperTicketClass.cs", "OTC_CanNotAdd") as string + strMessage;
                        }
                    }

                    // The *2 variants read remarks and reminders from the live tables under the
                    // source ticket id.
                    strMessage = SE_DeleteThenCopyFromHistory2(strOP_OP_ID, strHI_OP_ID, strCompanyID);
                    if (!string.IsNullOrEmpty(strMessage))
                        return strMessage;

                    strMessage = TE_DeleteThenCopyFromHistory2(strOP_OP_ID, strHI_OP_ID, strCompanyID);
                    if (!string.IsNullOrEmpty(strMessage))
                        return strMessage;

                    // Assessment content is copied only when both tickets have an assessment
                    // number. The target keeps its own number and receives the source's header
                    // fields and child rows through UpdateRANewRiskAssess.
                    if (!string.IsNullOrEmpty(newRaNo)&&!string.IsNullOrEmpty(oldRaNo))
                    {
                        strMessage = UpdateRANewRiskAssess(oldRaNo, strCompanyID, newRaNo);
                        if (!string.IsNullOrEmpty(strMessage))
                            return strMessage;
                    }
                }
                else
                {
                    return GetGlobalResourceObject("OperTicketClass.cs", "OTC_CanNotObtain") as string;
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return strMessage;
        }
        /// <summary>
        /// 根据已有作业安措编号复制到新生成的作业安措里
        /// </summary>
        /// <param name="raHI_No">源作业安措编号</param>
        /// <param name="strCompanyID">公司ID</param>
        /// <param name="strRA_NO">目标作业安措编号</param>
        /// <returns>执行结果</returns>
        public string UpdateRANewRiskAssess(string raHI_No, string strCompanyID, string strRA_NO)
        {
            // Overwrites an existing live assessment (strRA_NO) with the content of another
            // (raHI_No), both looked up in strCompanyID. It copies the header fields, then
            // equipment links, steps, and each step's hazards with their contents. Each child kind
            // is replaced only when the source has rows of it, so an empty kind in the source
            // leaves the target's rows as they were. Returns empty, or the OTC_CopyJSAError text
            // and the exception message.
            string strMessage = "";

            RA_RA_RA_Service _RA_RA_RA_Service = new RA_RA_RA_Service();
            LK_RA_EQ_Service _LK_RA_EQ_Service = new LK_RA_EQ_Service();
            LK_RA_ST_Service _LK_RA_ST_Service = new LK_RA_ST_Service();
            LK_RA_HA_Service _LK_RA_HA_Service = new LK_RA_HA_Service();
            LK_RA_CT_Service _LK_RA_CT_Service = new LK_RA_CT_Service();
            try
            {
                // If no target assessment is found, nothing changes and empty is returned.
                RA_RA_RA curratra = _RA_RA_RA_Service.GetOne(o => o.RA_RA_NO_P == strRA_NO && o.COMPANY_ID == strCompanyID);
                if (curratra != null)
                {
                    // The source header is looked up by raHI_No in the same company; its fields
                    // are copied onto the loaded target row, which is then updated in place.
                    var currentEntity = _RA_RA_RA_Service.GetOne(o => o.RA_RA_NO_P == raHI_No && o.COMPANY_ID == strCompanyID);
                    curratra.RA_RA_DE = currentEntity.RA_RA_DE;
                    curratra.RA_RA_TY = currentEntity.RA_RA_TY;
                    curratra.RA_AP_TY = currentEntity.RA_AP_TY;
                    curratra.RA_RA_OI = currentEntity.RA_RA_OI;
                    curratra.RA_OP_ID = currentEntity.RA_OP_ID;
                    curratra.RA_RA_VT_SDT = currentEntity.RA_RA_VT_SDT;
                    curratra.RA_RA_VT_DT = currentEntity.RA_RA_VT_DT;
                    curratra.RA_RA_LV = currentEntity.RA_RA_LV;
                    curratra.MJ_LV_ID = currentEntity.MJ_LV_ID;
                    curratra.RA_ZY_ID = currentEntity.RA_ZY_ID;
                    curratra.RA_RA_OR = currentEntity.RA_RA_OR;
                    curratra.RA_RA_JZ = currentEntity.RA_RA_JZ;
                    curratra.RA_RA_AR = currentEntity.RA_RA_AR;
                    curratra.RA_RA_EQ_NO = currentEntity.RA_RA_EQ_NO;
                    curratra.RA_RA_EQ_DESC = currentEntity.RA_RA_EQ_DESC;
                    curratra.RA_RA_LO_NO = currentEntity.RA_RA_LO_NO;
                    curratra.RA_RA_LO_NAME = currentEntity.RA_RA_LO_NAME;
                    curratra.RA_EQ_TY_ID = currentEntity.RA_EQ_TY_ID;
                    curratra.RA_RA_FX_DJ = currentEntity.RA_RA_FX_DJ;
                    curratra.COMPANY_ID = currentEntity.COMPANY_ID;

                    // Creator and creation time are reset to the current login and now. RA_RA_NO_P
                    // and RA_WF_VE are not assigned, so the target keeps its number and workflow
                    // version.
                    curratra.RA_RA_CR_ID = LoginInfo.UserId;
                    curratra.RA_RA_CR_DA = DateTime.Now;
                    curratra.DELETEFLAG = 0;


                    _RA_RA_RA_Service.Update(curratra);


                    //LK_RA_EQ
                    IList<LK_RA_EQ> ralkraeqList = _LK_RA_EQ_Service.GetList(o => o.RA_EQ_RA_ID == raHI_No);
                    // The target's equipment links are deleted and rewritten only when the source
                    // has at least one.
                    if (ralkraeqList.Count > 0)
                    {
                        _LK_RA_EQ_Service.Delete(o => o.RA_EQ_RA_ID == strRA_NO);

                        foreach (LK_RA_EQ item in ralkraeqList)
                        {
                            LK_RA_EQ lkraeq = new LK_RA_EQ();
                            lkraeq.RA_EQ_RA_ID = strRA_NO;
                            lkraeq.RA_EQ_EQ_ID = item.RA_EQ_EQ_ID;
                            SC<LK_RA_EQ_Service>.I.Add(lkraeq);
                        }
                    }
                    //LK_RA_ST
                    IList<LK_RA_ST> lkratpstList = _LK_RA_ST_Service.GetList(o => o.RA_RA_NO == raHI_No);
                    // When the source has any steps, all target steps are deleted, then each
                    // source step is re-added under the target number.
                    if (lkratpstList.Count > 0)
                    {
                        _LK_RA_ST_Service.Delete(o => o.RA_RA_NO == strRA_NO);
                        foreach (LK_RA_ST item in lkratpstList)
                        {
                            LK_RA_ST lkrast = new LK_RA_ST();
                            lkrast.WK_ST_NO = item.WK_ST_NO;
                            lkrast.RA_RA_NO = strRA_NO;
                            lkrast.WK_ST_DE = item.WK_ST_DE;
                            lkrast.WK_ST_OR = item.WK_ST_OR;
                            SC<LK_RA_ST_Service>.I.Add(lkrast);

                            #region 重新写安措

                            // The target's hazards of a step are replaced only when the source
                            // step has hazards. Target hazards under step numbers the source
                            // lacks, or whose source step has none, are not deleted here.
                            IList<LK_RA_HA> lkraphaList = _LK_RA_HA_Service.GetList(o => o.RA_RA_NO == raHI_No && o.RA_ST_NO == item.WK_ST_NO.ToString());
                            if (lkraphaList.Count > 0)
                            {
                                string strST_NO = item.WK_ST_NO.ToString();
                                // ha_list holds the target's current hazard numbers for this step,
                                // so their contents can be deleted before the hazards themselves;
                                // deleting the hazards first would leave no numbers to find those
                                // contents by.
                                var ha_list = _LK_RA_HA_Service.GetList(o => o.RA_RA_NO == strRA_NO && o.RA_ST_NO == strST_NO).Select(o => o.RA_HA_HA_NO);

                                #region 安措内容处理

                                _LK_RA_CT_Service.Delete(o => ha_list.Contains(o.RA_HA_HA_NO));

                                #endregion

                                _LK_RA_HA_Service.Delete(o => o.RA_RA_NO == strRA_NO && o.RA_ST_NO == strST_NO);

                                foreach (LK_RA_HA lkratpha in lkraphaList)
                                {

                                    LK_RA_HA newlkratpha = new LK_RA_HA();
                                    // Uses the s_auto field, and passes the logged-in user's
                                    // company; the number is unique across companies.
                                    string guid = s_auto.GetRecNewID("Q_Root_LK_RA_HA", LoginInfo.CompanyCode);
                                    newlkratpha.RA_RA_NO = strRA_NO;
                                    newlkratpha.RA_HA_NO = lkratpha.RA_HA_NO;
                                    newlkratpha.RA_HA_DE = lkratpha.RA_HA_DE;
                                    newlkratpha.RA_ST_NO = lkratpha.RA_ST_NO;
                                    newlkratpha.RA_HA_HA_NO = guid;
                                    newlkratpha.RA_HA_LH_INO = lkratpha.RA_HA_LH_INO;
                                    newlkratpha.RA_HA_SV_INO = lkratpha.RA_HA_SV_INO;
                                    newlkratpha.RA_HA_LH_FNO = lkratpha.RA_HA_LH_FNO;
                                    newlkratpha.RA_HA_SV_FNO = lkratpha.RA_HA_SV_FNO;
                                    newlkratpha.RA_HA_LV_INO = lkratpha.RA_HA_LV_INO;
                                    newlkratpha.RA_HA_LV_FNO = lkratpha.RA_HA_LV_FNO;
                                    newlkratpha.RA_HA_HA_OR = lkratpha.RA_HA_HA_OR;
                                    newlkratpha.RA_HA_FX = lkratpha.RA_HA_FX;
                                    SC<LK_RA_HA_Service>.I.Add(newlkratpha);


                                    // Contents are read by the source hazard number and written
                                    // under the new number in guid.
                                    IList<LK_RA_CT> lkractList = _LK_RA_CT_Service.GetList(o => o.RA_HA_HA_NO == lkratpha.RA_HA_HA_NO);

                                    foreach (LK_RA_CT lkract in lkractList)
                                    {
                                        LK_RA_CT lkractnew = new LK_RA_CT();
                                        lkractnew.RA_HA_HA_NO = guid;
                                        lkractnew.RA_HA_CT_NO = lkract.RA_HA_CT_NO;
                                        lkractnew.RA_HA_CT_DE = lkract.RA_HA_CT_DE;
                                        lkractnew.RA_HA_CT_OR = lkract.RA_HA_CT_OR;
                                        lkractnew.RA_CT_SD_TY = lkract.RA_CT_SD_TY; 
                                        lkractnew.RA_CT_SD_SUBTY = lkract.RA_CT_SD_SUBTY;
                                        lkractnew.RA_HA_NO = lkract.RA_HA_NO;
                                        SC<LK_RA_CT_Service>.I.Add(lkractnew);


                                    }
                                }
                            }
                            #endregion
                        }
                    }
                }

                return strMessage;
            }
            catch (Exception ex)
            {

                strMessage = GetGlobalResourceObject("OperTicketClass.cs", "OTC_CopyJSAError") as string + ex.Message;
                return strMessage;
            }
        }





        /// <summary>
        /// 从操作票备份历史复制到操作票中
        /// </summary>
        /// <param name="strOP_OP_ID">操作票ID</param>
        /// <param name="strHI_OP_ID">历史中操作票的ID</param>
        /// <param name="strCompanyID">公司ID</param>
        /// <returns>执行结果</returns>
        public string HA_DeleteThenCopyFromHistory(string strOP_OP_ID, string strHI_OP_ID, string strCompanyID)
        {
            // Replaces a ticket's hazard rows with a history record's LK_OP_HI_HA rows, only when
            // the history has any, and gives each copy a new record number. Takes the ticket id
            // first.
            string strMessage = string.Empty;
            try
            {
                IList<LK_OP_HI_HA> LK_OP_HI_HA_one = _LK_OP_HI_HA_Service.GetList(a => a.OP_HA_OP_ID == strHI_OP_ID);

                List<LK_OP_HA> LK_OP_HA_list = new List<LK_OP_HA>();
                if (LK_OP_HI_HA_one.FirstOrDefault() != null)
                {
                    IList<LK_OP_HA> ck_LK_OP_HA_One = _LK_OP_HA_Service.GetList(a => a.OP_HA_OP_ID == strOP_OP_ID);
                    if (ck_LK_OP_HA_One.FirstOrDefault() != null)
                    {
                        _LK_OP_HA_Service.Delete(ck_LK_OP_HA_One);
                    }

                    foreach (LK_OP_HI_HA item in LK_OP_HI_HA_one)
                    {
                        LK_OP_HA LK_OP_HA_new = new LK_OP_HA();
                        LK_OP_HA_new.OP_HA_RE_ID = s_auto.GetRecNewID("Q_Root_LK_OP_HA", strCompanyID);
                        LK_OP_HA_new.OP_HA_OP_ID = strOP_OP_ID;
                        LK_OP_HA_new.OP_HA_HA_ID = item.OP_HA_HA_ID;
                        LK_OP_HA_new.OP_HA_HA_DE = item.OP_HA_HA_DE;
                        LK_OP_HA_new.OP_HA_CT_ID = item.OP_HA_CT_ID;
                        LK_OP_HA_new.OP_HA_CT_DE = item.OP_HA_CT_DE;
                        LK_OP_HA_list.Add(LK_OP_HA_new);
                    }
                    if (LK_OP_HA_list != null)
                        _LK_OP_HA_Service.Add(LK_OP_HA_list);
                }
            }
            catch (Exception ex)
            {
                strMessage = ex.Message;
            }
            return strMessage;
        }

        /// <summary>
        /// 从操作票备份历史复制到操作票中
        /// </summary>
        /// <param name="strHI_OP_ID">历史ID</param>
        /// <param name="strOP_OP_ID">当前操作票ID</param>
        /// <param name="strCompanyID">公司ID</param>
        /// <returns>重复</returns>
        public string SE_DeleteThenCopyFromHistory(string strOP_OP_ID, string strHI_OP_ID, string strCompanyID)
        {
            // Replaces a ticket's remarks with the history record's LK_OP_HI_SE rows when there
            // are any. The ticket's existing remarks are deleted before the copies are added, so
            // an exception in the add leaves none.
            string strMessage = string.Empty;
            try
            {
                IList<LK_OP_HI_SE> LK_OP_HI_SE_one = _LK_OP_HI_SE_Service.GetList(a => a.HI_SE_OP_ID == strHI_OP_ID);

                List<LK_OP_SE> LK_OP_SE_list = new List<LK_OP_SE>();

                if (LK_OP_HI_SE_one.FirstOrDefault() != null)
                {
                    IList<LK_OP_SE> CK_LK_OP_SE_One = _LK_OP_SE_Service.GetList(a => a.OP_SE_OP_ID == strOP_OP_ID);

                    if (CK_LK_OP_SE_One.FirstOrDefault() != null)
                    {
                        _LK_OP_SE_Service.Delete(CK_LK_OP_SE_One);
                    }

                    foreach (LK_OP_HI_SE item in LK_OP_HI_SE_one)
                    {
                        LK_OP_SE LK_OP_SE_One = new LK_OP_SE();

                        LK_OP_SE_One.OP_SE_RE_ID = s_auto.GetRecNewID("Q_Root_LK_OP_SE", strCompanyID);
                        LK_OP_SE_One.OP_SE_OP_ID = strOP_OP_ID;
                        LK_OP_SE_One.OP_SE_SE_DE = item.HI_SE_SE_DE;

                        LK_OP_SE_list.Add(LK_OP_SE_One);
                    }
                    if (LK_OP_SE_list != null)
                        _LK_OP_SE_Service.Add(LK_OP_SE_list);
                }
            }
            catch (Exception ex)
            {
                strMessage = ex.Message;
            }
            return strMessage;
        }

        /// <summary>
        /// 从操作票备份历史复制到操作票中
        /// </summary>
        /// <param name="strHI_OP_ID">历史ID</param>
        /// <param name="strOP_OP_ID">当前操作票ID</param>
        /// <param name="strCompanyID">公司ID</param>
        /// <returns>重复</returns>
        public string SE_DeleteThenCopyFromHistory2(string strOP_OP_ID, string strHI_OP_ID, string strCompanyID)
        {
            // Same as the history remark copy, but the source is the live remark table under
            // strHI_OP_ID; CopyFromHistory2 uses it to copy between live tickets.
            string strMessage = string.Empty;
            try
            {
                IList<LK_OP_SE> LK_OP_HI_SE_one = _LK_OP_SE_Service.GetList(a => a.OP_SE_OP_ID == strHI_OP_ID);

                List<LK_OP_SE> LK_OP_SE_list = new List<LK_OP_SE>();

                if (LK_OP_HI_SE_one.FirstOrDefault() != null)
                {
                    IList<LK_OP_SE> CK_LK_OP_SE_One = _LK_OP_SE_Service.GetList(a => a.OP_SE_OP_ID == strOP_OP_ID);

                    if (CK_LK_OP_SE_One.FirstOrDefault() != null)
                    {
                        // If both ids are equal, this deletes the very rows just read. The copies
                        // are still built from the list in memory and saved with new record
                        // numbers.
                        _LK_OP_SE_Service.Delete(CK_LK_OP_SE_One);
                    }

                    foreach (LK_OP_SE item in LK_OP_HI_SE_one)
                    {
                        LK_OP_SE LK_OP_SE_One = new LK_OP_SE();

                        LK_OP_SE_One.OP_SE_RE_ID = s_auto.GetRecNewID("Q_Root_LK_OP_SE", strCompanyID);
                        LK_OP_SE_One.OP_SE_OP_ID = strOP_OP_ID;
                        LK_OP_SE_One.OP_SE_SE_DE = item.OP_SE_SE_DE;

                        LK_OP_SE_list.Add(LK_OP_SE_One);
                    }
                    if (LK_OP_SE_list != null)
                        _LK_OP_SE_Service.Add(LK_OP_SE_list);
                }
            }
            catch (Exception ex)
            {
                strMessage = ex.Message;
            }
            return strMessage;
        }

        /// <summary>
        /// 从操作票备份历史复制到操作票中
        /// </summary>
        /// <param name="strHI_OP_ID">历史ID</param>
        /// <param name="strOP_OP_ID">当前操作票ID</param>
        /// <param name="strCompanyID">公司ID</param>
        /// <returns>重复</returns>
        public string TE_DeleteThenCopyFromHistory(string strOP_OP_ID, string strHI_OP_ID, string strCompanyID)
        {
            // Replaces a ticket's reminders with the history record's LK_OP_HI_TE rows when there
            // are any, deleting the ticket's reminders first.
            string strMessage = string.Empty;
            try
            {
                IList<LK_OP_HI_TE> LK_OP_HI_TE_one = _LK_OP_HI_TE_Service.GetList(a => a.HI_TE_OP_ID == strHI_OP_ID);

                List<LK_OP_TE> LK_OP_TE_list = new List<LK_OP_TE>();

                if (LK_OP_HI_TE_one.FirstOrDefault() != null)
                {
                    IList<LK_OP_TE> CK_LK_OP_TE_One = _LK_OP_TE_Service.GetList(a => a.OP_TE_OP_ID == strOP_OP_ID);

                    if (CK_LK_OP_TE_One.FirstOrDefault() != null)
                    {
                        _LK_OP_TE_Service.Delete(CK_LK_OP_TE_One);
                    }

                    foreach (LK_OP_HI_TE item in LK_OP_HI_TE_one)
                    {
                        LK_OP_TE LK_OP_TE_One = new LK_OP_TE();

                        LK_OP_TE_One.OP_TE_RE_ID = s_auto.GetRecNewID("Q_Root_LK_OP_TE", strCompanyID);
                        LK_OP_TE_One.OP_TE_OP_ID = strOP_OP_ID;
                        LK_OP_TE_One.OP_TE_SE_DE = item.HI_TE_SE_DE;

                        LK_OP_TE_list.Add(LK_OP_TE_One);
                    }
                    if (LK_OP_TE_list != null)
                        _LK_OP_TE_Service.Add(LK_OP_TE_list);
                }
            }
            catch (Exception ex)
            {
                strMessage = ex.Message;
            }
            return strMessage;
        }
        /// <summary>
        /// 从操作票备份历史复制到操作票中
        /// </summary>
        /// <param name="strHI_OP_ID">历史ID</param>
        /// <param name="strOP_OP_ID">当前操作票ID</param>
        /// <param name="strCompanyID">公司ID</param>
        /// <returns>重复</returns>
        public string TE_DeleteThenCopyFromHistory2(string strOP_OP_ID, string strHI_OP_ID, string strCompanyID)
        {
            // Live-to-live reminder replace used by CopyFromHistory2. It reads LK_OP_TE rows under
            // the source ticket id and writes them under the target with new record numbers.
            string strMessage = string.Empty;
            try
            {
                IList<LK_OP_TE> LK_OP_HI_TE_one = _LK_OP_TE_Service.GetList(a => a.OP_TE_OP_ID == strHI_OP_ID);

                List<LK_OP_TE> LK_OP_TE_list = new List<LK_OP_TE>();

                if (LK_OP_HI_TE_one.FirstOrDefault() != null)
                {
                    IList<LK_OP_TE> CK_LK_OP_TE_One = _LK_OP_TE_Service.GetList(a => a.OP_TE_OP_ID == strOP_OP_ID);

                    if (CK_LK_OP_TE_One.FirstOrDefault() != null)
                    {
                        _LK_OP_TE_Service.Delete(CK_LK_OP_TE_One);
                    }

                    foreach (LK_OP_TE item in LK_OP_HI_TE_one)
                    {
                        LK_OP_TE LK_OP_TE_One = new LK_OP_TE();

                        LK_OP_TE_One.OP_TE_RE_ID = s_auto.GetRecNewID("Q_Root_LK_OP_TE", strCompanyID);
                        LK_OP_TE_One.OP_TE_OP_ID = strOP_OP_ID;
                        LK_OP_TE_One.OP_TE_SE_DE = item.OP_TE_SE_DE;

                        LK_OP_TE_list.Add(LK_OP_TE_One);
                    }
                    if (LK_OP_TE_list != null)
                        _LK_OP_TE_Service.Add(LK_OP_TE_list);
                }
            }
            catch (Exception ex)
            {
                strMessage = ex.Message;
            }
            return strMessage;
        }
        /// <summary>
        /// 根据参数查询操作票步骤状态
        /// </summary>
        /// <param name="strEQ_ST_ID">状态参数</param>
        /// <param name="strCompanyID">公司ID</param>
        /// <param name="strEntityID">实体ID</param>
        public LU_GN_ST GetOP_EQ_ST_One(string strEQ_ST_ID, string strCompanyID, string strEntityID)
        {
            // Starts from a new, unfilled LU_GN_ST, so an empty strEQ_ST_ID returns that instance
            // rather than null. Every caller in this class calls it only with a non-empty value.
            LU_GN_ST LU_EQ_ST_One = new LU_GN_ST();
            if (!string.IsNullOrEmpty(strEQ_ST_ID))
            {
                // The status is matched as an int against GN_ST_ST_P, so strEQ_ST_ID must parse as
                // an int; it must also match the entity, the company as SYS_ID, and DELETEFLAG 0.
                // Whatever GetOne returns replaces the default instance.
                LU_EQ_ST_One = _LU_GN_ST_Service.GetOne(a => a.GN_ST_EN == strEntityID && a.SYS_ID == strCompanyID && a.DELETEFLAG == 0 && a.GN_ST_ST_P == int.Parse(strEQ_ST_ID));
            }
            return LU_EQ_ST_One;
        }
        #endregion

        #region 历史记录编辑

        /// <param name="CT_NO">措施编号</param>
        /// <param name="strCompanyID">公司ID</param>
        /// <returns>执行结果</returns>
        public string DeleteCT(string strCT_NO, string strCompanyID)
        {
            // Deletes one HA_HA_CT row by number and company. A missing row is not an error and
            // returns empty.
            string strMessage = string.Empty;
            try
            {
                HA_HA_CT hClass = _HA_HA_CT_Service.GetOne(a => a.HA_CT_NO == strCT_NO && a.COMPANY_ID == strCompanyID);
                if (hClass != null)
                {
                    _HA_HA_CT_Service.Delete(hClass);
                }

            }
            catch (Exception ex)
            {
                strMessage = ex.Message;
            }
            return strMessage;
        }

        /// <summary>
        /// 删除安措内容
        /// </summary>
        /// <param name="HA_NO">安措编号</param>
        /// <param name="strCompanyID">公司ID</param>
        /// <returns>执行结果</returns>
        public string DeleteHA(string strHA_NO, string strCompanyID)
        {
            // Deletes all HA_HA_CT rows of one HA_HA_HA and then that row itself. It does nothing
            // and returns empty when either argument is empty.
            string strMessage = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(strHA_NO) && !string.IsNullOrEmpty(strCompanyID))
                {
                    IList<HA_HA_CT> haCtList = _HA_HA_CT_Service.GetList(a => a.HA_HA_NO == strHA_NO && a.COMPANY_ID == strCompanyID);
                    if (haCtList.FirstOrDefault() != null)
                    {
                        foreach (HA_HA_CT item in haCtList)
                        {
                            // Stops at the first failing content delete and returns its message,
                            // so contents before it are already gone and the HA_HA_HA row stays.
                            strMessage = DeleteCT(item.HA_CT_NO, strCompanyID);
                            if (!string.IsNullOrEmpty(strMessage))
                            {
                                return strMessage;
                            }
                        }
                    }
                    HA_HA_HA hClass = _HA_HA_HA_Service.GetOne(a => a.HA_HA_NO == strHA_NO && a.COMPANY_ID == strCompanyID);
                    if (hClass != null)
                    {
                        _HA_HA_HA_Service.Delete(hClass);
                    }
                }
            }
            catch (Exception ex)
            {
                strMessage = ex.Message;
            }
            return strMessage;
        }

        /// <summary>
        /// 删除作业类别
        /// </summary>
        /// <param name="HA_NO">安措编号</param>
        /// <param name="strCompanyID">公司ID</param>
        /// <returns>执行结果</returns>
        public string DeleteTY(string strTY_NO, string strCompanyID)
        {
            // Top of the delete cascade. It deletes every HA_HA_HA whose HA_GP_NO equals strTY_NO
            // through DeleteHA, then the LU_HA_GP row. Empty arguments do nothing.
            string strMessage = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(strTY_NO) && !string.IsNullOrEmpty(strCompanyID))
                {
                    IList<HA_HA_HA> haHaList = _HA_HA_HA_Service.GetList(a => a.HA_GP_NO == strTY_NO && a.COMPANY_ID == strCompanyID);
                    if (haHaList.FirstOrDefault() != null)
                    {
                        foreach (HA_HA_HA item in haHaList)
                        {
                            // The first message from DeleteHA ends the loop and skips the group
                            // row delete; groups deleted before it stay deleted.
                            strMessage = DeleteHA(item.HA_HA_NO, strCompanyID);
                            if (!string.IsNullOrEmpty(strMessage))
                            {
                                return strMessage;
                            }
                        }
                    }
                    LU_HA_GP huClass = _LU_HA_GP_Service.GetOne(a => a.HA_GP_NO == strTY_NO && a.COMPANY_ID == strCompanyID);
                    if (huClass != null)
                    {
                        _LU_HA_GP_Service.Delete(huClass);
                    }
                }
            }
            catch (Exception ex)
            {
                strMessage = ex.Message;
            }
            return strMessage;
        }

        #endregion

        #region CopyNewOperTicket

        /// <summary>
        /// 复制草稿(由检修台账复制)新建一张操作票
        /// </summary>
        /// <param name="CodeID">操作票ID</param>
        /// <param name="CompanyID">公司ID</param>
        /// <returns>当前新建操作票编号</returns>
        public string GetCopyOperTicket(string CodeID, string CompanyID)
        {
            // Creates a new ticket as a copy of CodeID. It clones the assessment, writes a new
            // header in status 1 with OP_OP_CP 1 and OP_OP_TY 0, and starts a new PE_OperTicket
            // workflow. It then copies every step with its hazard links and every reminder.
            // Returns "Y|" and the new id, or the OTC_CopyJSAErrorN text with the exception
            // message.
            string strMessage = "";

            try
            {
                // An unmatched CodeID leaves opentity null; the first property read then throws
                // into the catch below.
                OP_OP_TK opentity = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == CodeID);

                string copyratra = "";
                // AddRANewRiskAssess clones the source's assessment so the copy owns a separate
                // one. Its message is returned as is, without a "Y|" or other prefix.
                if (!string.IsNullOrEmpty(opentity.OP_RA_NO_P))
                {
                    strMessage = AddRANewRiskAssess(opentity.OP_RA_NO_P, CompanyID, out copyratra);
                    if (!string.IsNullOrEmpty(strMessage))
                    {
                        return strMessage;
                    }
                }
                OP_OP_TK OP_OP_TK_new1 = new OP_OP_TK();

                // The new ticket id is issued after the assessment clone, so a failed clone uses
                // up no ticket number.
                string strCode = s_auto.GetRecNewID("Q_Root_OP_OP_TK", CompanyID);
                OP_OP_TK_new1.OP_OP_ID = strCode;
                OP_OP_TK_new1.OP_ST_ID = 1;
                OP_OP_TK_new1.COMPANY_ID = CompanyID;
                OP_OP_TK_new1.OP_RA_ID = LoginInfo.UserId;
                OP_OP_TK_new1.OP_RA_DT = DateTime.Now;
                // Validity dates are cleared, while the registrant and registration time come from
                // the current login rather than the source.
                OP_OP_TK_new1.OP_VF_DT = null;
                OP_OP_TK_new1.OP_VT_DT = null;
                OP_OP_TK_new1.OP_TY_ID = opentity.OP_TY_ID;
                OP_OP_TK_new1.OP_OP_NM = opentity.OP_OP_NM;
                OP_OP_TK_new1.OP_MAP_ID = opentity.OP_MAP_ID;
                OP_OP_TK_new1.OP_OP_ZY = opentity.OP_OP_ZY;
                OP_OP_TK_new1.OP_OP_TM = opentity.OP_OP_TM;
                OP_OP_TK_new1.OP_OP_WE = opentity.OP_OP_WE;
                OP_OP_TK_new1.OP_DO_US = opentity.OP_DO_US;
                OP_OP_TK_new1.OP_DO_ID = opentity.OP_DO_ID;
                OP_OP_TK_new1.OP_ZB_ID = opentity.OP_ZB_ID;
                OP_OP_TK_new1.OP_JH_ID = opentity.OP_JH_ID;
                OP_OP_TK_new1.OP_ZZ_ID = opentity.OP_ZZ_ID;
                OP_OP_TK_new1.OP_RO_ID = opentity.OP_RO_ID;
                OP_OP_TK_new1.OP_OP_XK = opentity.OP_OP_XK;
                OP_OP_TK_new1.OP_OP_JZ = opentity.OP_OP_JZ;
                OP_OP_TK_new1.OP_OH_IS = opentity.OP_OH_IS;
                OP_OP_TK_new1.OP_TP_ID = opentity.OP_TP_ID;
                OP_OP_TK_new1.OP_RA_NO_P = copyratra;
                OP_OP_TK_new1.OP_OP_CP = 1;
                OP_OP_TK_new1.OP_OP_TY = 0;
                _OP_OP_TK_Service.Add(OP_OP_TK_new1);

                // The workflow starts once the header is saved and before any steps are copied. An
                // exception among the steps leaves a started workflow on a partly copied ticket.
                WFHelper.StartNew("PE_OperTicket", strCode, true, CompanyID, LoginInfo.UserId, null, opentity.OP_OP_NM);

                #region 操作票操作步骤添加

                // Steps are copied in the order GetList returns them, with CMD_ORDER carried over.
                // No CheckWithOpEquipmentAndStateID check runs here.
                IList<LK_OP_CMD> lk_op_cmd_list2 = _LK_OP_CMD_Service.GetList(a => a.OP_OP_ID == CodeID);

                foreach (LK_OP_CMD item in lk_op_cmd_list2)
                {
                    string guid3 = s_auto.GetRecNewID("Q_Root_LK_OP_CMD", CompanyID);

                    LK_OP_CMD lk_op_cmd1_new = new LK_OP_CMD();
                    lk_op_cmd1_new.OP_CMD_ID = guid3;
                    lk_op_cmd1_new.OP_OP_ID = strCode;
                    lk_op_cmd1_new.EQ_MA_NO_P = item.EQ_MA_NO_P;
                    // OP_OP_KEY is filled from the equipment's EQ_CZ_EQ, looked up by number and
                    // company, or left empty when no equipment is found.
                    CM_EQ_MA CMEQMA = SC<CM_EQ_MA_Service>.I.GetOne(item.EQ_MA_NO_P, CompanyID);
                    string czEQ = CMEQMA != null ? CMEQMA.EQ_CZ_EQ : "";
                    lk_op_cmd1_new.OP_OP_KEY = czEQ;
                    lk_op_cmd1_new.CMD_VB_ID = item.CMD_VB_ID;
                    lk_op_cmd1_new.EQ_FR_ST = item.EQ_FR_ST;
                    lk_op_cmd1_new.EQ_TO_ST = item.EQ_TO_ST;
                    lk_op_cmd1_new.OP_CMD_DE = item.OP_CMD_DE;
                    lk_op_cmd1_new.CMD_ORDER = item.CMD_ORDER;
                    lk_op_cmd1_new.ISTEMP = item.ISTEMP;
                    lk_op_cmd1_new.OP_OP_DT = DateTime.Now;
                    lk_op_cmd1_new.OP_OP_FI = 0;
                    lk_op_cmd1_new.OP_CMD_IB_ID = item.OP_CMD_IB_ID;
                    lk_op_cmd1_new.OP_CMD_IA_ID = item.OP_CMD_IA_ID;
                    // OP_CMD_IS is reset to 0 on the copy instead of being carried over.
                    lk_op_cmd1_new.OP_CMD_IS = 0;
                    lk_op_cmd1_new.OP_IC_NO = item.OP_IC_NO;
                    lk_op_cmd1_new.CMD_TY_ID = item.CMD_TY_ID;
                    lk_op_cmd1_new.HA_EQ_ID = item.HA_EQ_ID;
                    lk_op_cmd1_new.OP_IS_VA = item.OP_IS_VA;
                    lk_op_cmd1_new.OP_CMD_RE = item.OP_CMD_RE;
                    lk_op_cmd1_new.OP_CMD_TY = item.OP_CMD_TY;
                    lk_op_cmd1_new.COMPANY_ID = CompanyID;
                    _LK_OP_CMD_Service.Add(lk_op_cmd1_new);
                    // Each step's hazard links are copied one row at a time under the new step id.
                    IList<LK_OCMD_HA> lkocmdhaList = _LK_OCMD_HA_Service.GetList(o => o.OCMD_CMD_ID == item.OP_CMD_ID);
                    foreach (LK_OCMD_HA ocmdha in lkocmdhaList)
                    {
                        LK_OCMD_HA ocmdhanew = new LK_OCMD_HA();
                        ocmdhanew.OCMD_CMD_ID = guid3;
                        ocmdhanew.OCMD_HA_ID = ocmdha.OCMD_HA_ID;
                        _LK_OCMD_HA_Service.Add(ocmdhanew);
                    }
                }
                #endregion

                #region 操作票备注添加

                // Reminder rows are copied here; this method copies no remark rows.
                IList<LK_OP_TE> lk_op_te_list1 = _LK_OP_TE_Service.GetList(a => a.OP_TE_OP_ID == CodeID);
                foreach (LK_OP_TE item in lk_op_te_list1)
                {
                    LK_OP_TE LK_OP_TE_one1 = new LK_OP_TE();

                    LK_OP_TE_one1.OP_TE_RE_ID = s_auto.GetRecNewID("Q_Root_LK_OP_TE", CompanyID);
                    LK_OP_TE_one1.OP_TE_OP_ID = strCode;
                    LK_OP_TE_one1.OP_TE_SE_DE = item.OP_TE_SE_DE;

                    _LK_OP_TE_Service.Add(LK_OP_TE_one1);
                }

                #endregion

                // Success is "Y|" plus the new ticket id; callers split on the bar to get the id.
                strMessage = "Y" + "|" + strCode;
            }
            catch (Exception ex)
            {
                strMessage = GetGlobalResourceObject("OperTicketClass.cs", "OTC_CopyJSAErrorN") as string + ex.Message;
            }

            return strMessage;
        }

        #endregion

        #region AddOperTicket

        /// <summary>
        /// 新增操作票
        /// </summary>
        /// <param name="TP_ID">模版ID</param>
        /// <param name="IC_ID">受理号</param>
        /// <param name="Iso_ID">隔离点编号</param>
        /// <param name="strCZ">操作人</param>
        /// <param name="strJZ">监护人</param>
        /// <param name="strRole">负责人</param>
        /// <param name="strCompanyID">公司ID</param>
        /// <returns>生成操作票或失败详情</returns>
        public string AddOperTicket(string TP_ID, string IC_ID, string Iso_ID, string strCZ, string strCZ_NM, string strJZ, string strRole, string strCompanyID)
        {
            // Creates one ticket for a template and isolation point, unless a ticket with the same
            // template, IC_ID, Iso_ID and company already exists. Returns an empty string when a
            // ticket was created, a skip note naming the existing ticket, a failure note carrying
            // AddFromTemplate's detail, or an error text.
            string result = string.Empty;
            try
            {
                // Duplicate check on four fields. If a ticket exists, it is reported and no new
                // one is made.
                OP_OP_TK opTicketInfo = _OP_OP_TK_Service.GetOne(o => o.OP_TP_ID == TP_ID
                                                    && o.OP_IC_NO == IC_ID
                                                    && o.OP_EQ_NO == Iso_ID
                                                    && o.COMPANY_ID == strCompanyID);
                if (opTicketInfo == null)
                {
                    //根据模板生成操作票
                    string[] temp = AddFromTemplate(TP_ID,strCompanyID,Iso_ID).Split('|');
                    // AddFromTemplate returns "N|message" or "Y|id"; splitting on '|' puts the
                    // flag in temp[0] and the message or new id in temp[1].
                    if (temp[0] == "N")
                    {
                        result += "隔离点：" + Iso_ID + "生成操作票失败！详情：" + temp[1] + "\n";
                        return result;
                    }
                    // The new ticket is reloaded by that id and company so the accepting number,
                    // strCZ, strCZ_NM, strJZ and strRole can be written over the values
                    // AddFromTemplate set from the login, the template and the company setting.
                    OP_OP_TK createOpTicketInfo = _OP_OP_TK_Service.GetOne(o => o.OP_OP_ID == temp[1]
                                                    && o.COMPANY_ID == strCompanyID);
                    if (createOpTicketInfo != null)
                    {
                        createOpTicketInfo.OP_IC_NO = IC_ID;
                        createOpTicketInfo.OP_DO_ID = strCZ;
                        createOpTicketInfo.OP_DO_US = strCZ_NM;
                        createOpTicketInfo.OP_OP_JZ = strJZ;
                        createOpTicketInfo.OP_OP_XK = strRole;
                        _OP_OP_TK_Service.Update(createOpTicketInfo);
                    }
                }
                else
                {
                    result += "隔离点：" + Iso_ID + "已生成操作票:" + opTicketInfo.OP_OP_ID + "，自动过滤不在生成！\n";
                }
            }
            catch (Exception ex)
            {
                // On an exception the result is replaced, so a note collected earlier is dropped.
                result = "生成错误，详情原因：" + ex.Message;
                return result;
            }
            return result;
        }

        #endregion

        #region 从操作票模板复制到操作票中
        /// <summary>
        /// 从操作票模板复制到操作票中
        /// </summary>
        /// <param name="strTP_OP_ID">模板ID</param>
        /// <param name="strOP_OP_ID">当前操作票ID</param>
        /// <returns>执行结果</returns>
        public string AddFromTemplate(string strTP_OP_ID, string strCompanyID, string IS_NO = null)
        {
            // Creates a new ticket from template strTP_OP_ID, optionally tied to isolation point
            // IS_NO. It writes a header with a new id and a cloned assessment, starts a workflow
            // with optional auto-approval, then copies the steps with their hazard links, remarks
            // and reminders. Returns "Y|" and the new id, or "N|" and a message; a ticket saved
            // before a later failure stays.
            string strMessage = string.Empty;

            try
            {
                // An empty template id returns "N|" with OTC_CanNotObtain.
                if (!string.IsNullOrEmpty(strTP_OP_ID))
                {

                    // The ticket id is issued before the template is found, so a missing template
                    // still uses up a number.
                    string strCode = s_auto.GetRecNewID("Q_Root_OP_OP_TK", strCompanyID);


                    OP_TP_TK OP_TP_TK_New = _OP_TP_TK_Service.GetOne(a => a.TP_OP_ID == strTP_OP_ID);
                    if (OP_TP_TK_New != null)
                    {
                        string strMAP_ID = OP_TP_TK_New.TP_MAP_ID;

                        #region 操作票信息
                        OP_OP_TK OP_OP_TK_new = new OP_OP_TK();

                        OP_OP_TK_new.OP_OP_ID = strCode;
                        OP_OP_TK_new.OP_ST_ID = 1;
                        OP_OP_TK_new.COMPANY_ID = strCompanyID;
                        OP_OP_TK_new.OP_RA_ID = LoginInfo.UserId;
                        // Both the registrant and OP_DO_ID default to the login user;
                        // AddOperTicket overwrites OP_DO_ID afterwards.
                        OP_OP_TK_new.OP_DO_ID = LoginInfo.UserId;
                        OP_OP_TK_new.OP_RA_DT = DateTime.Now;
                        OP_OP_TK_new.OP_VF_DT = null;
                        OP_OP_TK_new.OP_VT_DT = null;
                        OP_OP_TK_new.OP_TY_ID = OP_TP_TK_New.TP_TY_ID;
                        string strOPNM = OP_TP_TK_New.TP_OP_NM;
                        // When IS_NO matches an isolation point in the company, its IS_PO_DE is
                        // put directly in front of the template name; for example, "P2-" and
                        // "Drain" give "P2-Drain". With no match, the template name is used alone.
                        SA_IS_PO_ Isotkentity = SC<SA_IS_PO_Service>.I.GetOne(o => o.IS_PO_NO_P == IS_NO && o.COMPANY_ID == strCompanyID);
                        if (Isotkentity != null)
                        {
                            strOPNM = Isotkentity.IS_PO_DE + strOPNM;
                        }
                        OP_OP_TK_new.OP_OP_NM = strOPNM;
                        OP_OP_TK_new.OP_MAP_ID = strMAP_ID;
                        OP_OP_TK_new.OP_OP_ZY = OP_TP_TK_New.TP_OP_ZY;
                        OP_OP_TK_new.OP_OH_IS = OP_TP_TK_New.OP_OH_IS;
                        OP_OP_TK_new.OP_TP_ID = strTP_OP_ID;
                        OP_OP_TK_new.OP_OP_JZ = OP_TP_TK_New.TP_OP_JZ;
                        OP_OP_TK_new.OP_KB_DE = OP_TP_TK_New.TP_KB_DE;

                        // OP_OP_XK is set from the company's OP_DefaultRole setting, but only when
                        // that setting is non-empty.
                        string strRole = Helper.getConfig_AST(strCompanyID, "OP_DefaultRole");
                        if (!string.IsNullOrEmpty(strRole))
                        {
                            OP_OP_TK_new.OP_OP_XK = strRole;
                        }

                        string strRECOde = "";
                        // A failed assessment clone returns "N|" before the ticket header is
                        // added.
                        if (!string.IsNullOrEmpty(OP_TP_TK_New.TP_RA_NO_P))
                        {
                            strMessage = AddNewRiskAssess(OP_TP_TK_New.TP_RA_NO_P, strCompanyID, out strRECOde);
                            if (!string.IsNullOrEmpty(strMessage))
                            {
                                return "N|" + strMessage;
                            }
                        }
                        OP_OP_TK_new.OP_RA_NO_P = strRECOde;
                        OP_OP_TK_new.OP_OP_CP = 1;
                        OP_OP_TK_new.OP_OP_TY = 0;
                        // OP_EQ_NO is the isolation point when one is given, else the template's
                        // TP_EQ_NO. This is the field AddOperTicket's duplicate check reads.
                        if (!string.IsNullOrEmpty(IS_NO))
                        {
                            OP_OP_TK_new.OP_EQ_NO = IS_NO;
                        }
                        else
                        {
                            OP_OP_TK_new.OP_EQ_NO = OP_TP_TK_New.TP_EQ_NO;
                        }
                        OP_OP_TK_new.OP_OP_CK_CD = OP_TP_TK_New.TP_OP_CK_CD;////带入模板禁令编码
                        _OP_OP_TK_Service.Add(OP_OP_TK_new);

                        // The workflow is started with the template name, not the prefixed ticket
                        // name.
                        WFHelper.StartNew("PE_OperTicket", strCode, true, strCompanyID, LoginInfo.UserId, null, OP_TP_TK_New.TP_OP_NM);
                        #endregion
                        // Auto-approval runs only when the OPIsApprove check is false and
                        // ST_AddOPByStatu yields a user.
                        bool IsApproved = Helper.PE_Check_bool(strCompanyID, "OPIsApprove");

                        if (!IsApproved)
                        {
                            string ApproveUser = Helper.PE_Config_Cancel(strCompanyID, "ST_AddOPByStatu");
                            if (!string.IsNullOrEmpty(ApproveUser))
                            {
                                string strWF_VE = "";
                                // OP_WF_VE is read from the stored row rather than from the
                                // in-memory object built above.
                                OP_OP_TK createdOpTicket = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strCode && a.COMPANY_ID == strCompanyID);
                                if (createdOpTicket != null)
                                {
                                    strWF_VE = createdOpTicket.OP_WF_VE;
                                }
                                var resultMsg = WFHelper.AutoApproveWorkFlow("PE_OperTicket", strCode, "1", ApproveUser, LoginInfo.UserId, LoginInfo.UserName, LoginInfo.UserId, LoginInfo.UserName, strCompanyID, strWF_VE, 1);
                            }
                        }
                    }
                    else
                    {
                        // Reached with the id already issued but nothing written.
                        return "N|" + GetGlobalResourceObject("OperTicketClass.cs", "OTC_CanNotObtain") as string;
                    }

                    #region 命令复制
                    // Steps are sorted by CMD_ORDER. The ticket is new, so nothing is deleted
                    // first.
                    IOrderedEnumerable<LK_TP_CMD> lk_tp_cmd_list = _LK_TP_CMD_Service.GetList(a => a.TP_OP_ID == strTP_OP_ID).OrderBy(o => o.CMD_ORDER);


                    if (lk_tp_cmd_list.FirstOrDefault() != null)
                    {
                        foreach (LK_TP_CMD _lk_tp_cmd_One in lk_tp_cmd_list)
                        {
                            string EQ_MA_NO_P = _lk_tp_cmd_One.EQ_MA_NO_P;
                            var newStr = "";
                            // The "XXX" placeholder in a step text is replaced only when IS_NO is
                            // given. For example, "Close XXX" with IS_PO_DE "V-12" becomes "Close
                            // V-12"; with no matching point, each "XXX" becomes a single space.
                            if (!string.IsNullOrEmpty(IS_NO))
                            {
                                if (_lk_tp_cmd_One.TP_CMD_DE.Contains("XXX"))
                                {
                                    SA_IS_PO_ entityIscard = SC<SA_IS_PO_Service>.I.GetOne(o => o.IS_PO_NO_P == IS_NO && o.COMPANY_ID == strCompanyID);
                                    string SO_NM = entityIscard == null ? " " : entityIscard.IS_PO_DE;
                                    newStr = _lk_tp_cmd_One.TP_CMD_DE.Replace("XXX", SO_NM);
                                }
                                else
                                {
                                    newStr = _lk_tp_cmd_One.TP_CMD_DE;
                                }
                            }
                            else
                            {
                                newStr = _lk_tp_cmd_One.TP_CMD_DE;
                            }
                            string CMD_VB_ID = _lk_tp_cmd_One.CMD_VB_ID;
                            string EQ_FR_ST = _lk_tp_cmd_One.EQ_FR_ST;
                            string EQ_TO_ST = _lk_tp_cmd_One.EQ_TO_ST;
                            string TP_CMD_ST_ID = _lk_tp_cmd_One.TP_CMD_ST_ID;

                            string ISTEMP = _lk_tp_cmd_One.ISTEMP == null ? "" : _lk_tp_cmd_One.ISTEMP.ToString();

                            string EQ_TO_ST_DESC = string.Empty;
                            string TP_CMD_RE = _lk_tp_cmd_One.TP_CMD_RE;
                            int? TP_CMD_IS = _lk_tp_cmd_One.OP_CMD_IS;
                            int? IS_DATE = _lk_tp_cmd_One.IS_DATE;
                            int? TP_CMD_IS_KEY = _lk_tp_cmd_One.TP_CMD_IS_KEY;

                            if (!string.IsNullOrEmpty(EQ_TO_ST))
                            {
                                LU_GN_ST LU_EQ_ST_One = GetOP_EQ_ST_One(EQ_TO_ST, strCompanyID, "PE_Equipment");//使用主设备名,即PE_Equipment
                                if (LU_EQ_ST_One != null)
                                {
                                    EQ_TO_ST_DESC = LU_EQ_ST_One.GN_ST_DE;
                                }
                            }

                            string strCommandID = string.Empty;
                            string IMG = _lk_tp_cmd_One.TP_CMD_IMG;
                            // AddCommandToOperTicket validates and saves the step and returns its
                            // id in strCommandID. Unlike the history copy, this call also passes
                            // the key flag, the step status id and the image.
                            string strCmdMessage = opHelperClass.AddCommandToOperTicket(ref strCommandID, strCode, strCompanyID, EQ_MA_NO_P, CMD_VB_ID, EQ_FR_ST, EQ_TO_ST, EQ_TO_ST_DESC, newStr, ISTEMP, IS_DATE, TP_CMD_IS, TP_CMD_RE, TP_CMD_IS_KEY, TP_CMD_ST_ID, IMG);

                            //安措

                            if (!string.IsNullOrEmpty(strCmdMessage))
                            {
                                // As in CopyFromHistory, the method stops only when "Error"
                                // appears after the first character. Other messages are collected
                                // as warnings.
                                if (strCmdMessage.IndexOf("Error") > 0)
                                {
                                    return "N|" + strCmdMessage;
                                }
                                strMessage = strMessage + strCmdMessage + "\n";
                            }
                            // A step that was not added gets no hazard links.
                            if (string.IsNullOrEmpty(strCommandID)) continue;
                            // The template links of the step are saved under the new step id, one
                            // batch per step.
                            IList<LK_TCMD_HA> lktcmdhaList = _LK_TCMD_HA_Service.GetList(o => o.TCMD_CMD_ID == _lk_tp_cmd_One.TP_CMD_ID);
                            List<LK_OCMD_HA> lkocmdhanew = new List<LK_OCMD_HA>();
                            foreach (LK_TCMD_HA item in lktcmdhaList)
                            {
                                LK_OCMD_HA lkocmdha = new LK_OCMD_HA();
                                lkocmdha.OCMD_CMD_ID = strCommandID;
                                lkocmdha.OCMD_HA_ID = item.TCMD_HA_ID;
                                lkocmdhanew.Add(lkocmdha);
                            }
                            if (lkocmdhanew != null)
                            {
                                _LK_OCMD_HA_Service.Add(lkocmdhanew);
                            }
                        }
                        // Warnings from any step make the whole result "N|", even though the
                        // ticket and its passing steps are saved. AddOperTicket then reports it as
                        // a failure.
                        if (!string.IsNullOrEmpty(strMessage))
                        {
                            return "N|" + GetGlobalResourceObject("OperTicketClass.cs", "OTC_CanNotAdd") as string + strMessage;
                        }
                    }
                    // A failure of the remark or reminder copy is returned as "N|" and its text.
                    strMessage = SE_DeleteThenCopyFromTemplate(strCode, strTP_OP_ID, strCompanyID);
                    if (!string.IsNullOrEmpty(strMessage))
                        return "N|" + strMessage;

                    strMessage = TE_DeleteThenCopyFromTemplate(strCode, strTP_OP_ID, strCompanyID);
                    if (!string.IsNullOrEmpty(strMessage))
                        return "N|" + strMessage;


                    #endregion

                    // "Y|" and the new id are returned only after the steps, remarks and reminders
                    // have all been copied without a message.
                    strMessage = "Y" + "|" + strCode;
                }
                else
                {
                    strMessage = "N|" + GetGlobalResourceObject("OperTicketClass.cs", "OTC_CanNotObtain") as string;
                }
            }
            catch (Exception ex)
            {
                // Exceptions also come back in the "N|" form, so AddOperTicket's split still finds
                // a flag and a message.
                strMessage = "N|" + ex.Message;
            }
            return strMessage;
        }
        #endregion

    }
}
