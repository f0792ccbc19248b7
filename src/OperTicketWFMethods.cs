/*
 * Extension steps for a workflow over operation tickets: OP_OP_TK records keyed by OP_OP_ID, with
 * instruction rows in LK_OP_CMD. The class derives from an ASP.NET Page so it can read localized
 * messages through GetGlobalResourceObject. Most methods load one ticket, sometimes also scoped by
 * company, and then do one of three things: return a route value such as "0" or "1", return error
 * text where "" lets the step proceed, or set fields and save with Update(..., true). Display
 * numbers come from the shared S_AutoCode field, under prefixes built from ticket fields. Approver
 * lists pass from GetUserListWithJueShe through GroupByUserAllWithUS_ST and GetZyList into a JSON
 * array of SubUser groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BrateRex.Qx.Extensions;
using BrateRex.Qx.JSA.Domain;
using BrateRex.Qx.JSA.Service;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.OperTicket.Domain;
using BrateRex.Qx.OperTicket.Service;
using BrateRex.Qx.Permit.Domain;
using BrateRex.Qx.Permit.HelperInfo;
using BrateRex.Qx.Permit.Serivce;
using BrateRex.Qx.Workflow.BLL;
using BrateRex.Qx.Workflow.Domain;
using BrateRex.Qx.Sys.BLL;
using System.Collections;
using Newtonsoft.Json;
using BrateRex.Qx.Together;
using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.Safety.WorkFlow.Service;
using BrateRex.Qx.IsoCert.Service;
using BrateRex.Qx.Module.Common.Service;
using System.Web.UI;
using System.Data;

namespace BrateRex.Qx.OperTicket.HelperInfo
{
    /// <summary>
    /// 工作流扩展方法
    /// </summary>
    public class OperTicketWFMethods : System.Web.UI.Page
    {
        #region 初始化
        /// <summary>
        /// Shared by the ticket methods in this class. Each reads a ticket through GetOne with a
        /// lambda on OP_OP_ID, some also on COMPANY_ID, and saves changes with Update(entity, true)
        /// on this same instance.
        /// </summary>
        private OP_OP_TK_Service _OP_OP_TK_Service = new OP_OP_TK_Service();        //操作票
        /// <summary>
        /// Instruction service used by Check_BeforeFinish, OP_Check_EQReign and OP_CheckCMD.
        /// UpdateEquipmentStWhenEnd declares a local of the same name, which hides this field
        /// inside that method.
        /// </summary>
        private LK_OP_CMD_Service _LK_OP_CMD_Service = new LK_OP_CMD_Service();    //指令操作

        /// <summary>
        /// Number generator: GetRecNewID(prefix, company) supplies the next display number, and
        /// every caller in this class treats an empty result as failure. CreateOperTicketNoByJZType
        /// and Add_OperTicketBook declare locals named s_auto that hide this field.
        /// </summary>
        private BrateRex.Qx.Sys.BLL.S_AutoCode s_auto = new BrateRex.Qx.Sys.BLL.S_AutoCode();
        /// <summary>
        /// User-to-role link service. Only GroupByUserAllWithUS_ST reads it, to expand each
        /// candidate user into one row per linked role.
        /// </summary>
        private BrateRex.Qx.Module.Common.Service.LK_US_ST_Service _LK_US_ST_Service = new BrateRex.Qx.Module.Common.Service.LK_US_ST_Service();       //用户角色模块服务
        #endregion

        #region 0.流程的扩展方法
        #region 0.结束时释放设备的锁定状态
        /// <summary>
        /// 操作票结束事件
        /// </summary>
        /// <param name="BusinessID">单号</param>
        /// <param name="CompanyID">公司ID</param>
        public void UpdateEquipmentStWhenEnd(string BusinessID, string CompanyID)
        {
            string strInfo = string.Empty;
            // Collects the numbers of equipment whose state was already nonzero before this method
            // changed it; the list lives only for this call.
            List<string> EQ_List = new List<string>();
            // Any exception ends the loop and is swallowed. Equipment updated before the failure
            // keeps its new state, and the remaining equipment is left as it was.
            try
            {
                // Local services: this instruction service hides the field of the same name, and
                // OPHelper writes the state-change history.
                LK_OP_CMD_Service _LK_OP_CMD_Service = new LK_OP_CMD_Service();       //操作指令
                CM_EQ_MA_Service _CM_EQ_MA_Service = new CM_EQ_MA_Service();       //设备
                BrateRex.Qx.OperTicket.HelperInfo.OPHelper _OPHelper = new BrateRex.Qx.OperTicket.HelperInfo.OPHelper();

                //找到所有该单号的指令
                IList<LK_OP_CMD> _LK_OP_CMD_ListEND = _LK_OP_CMD_Service.GetList(a => a.OP_OP_ID == BusinessID && a.EQ_MA_NO_P != null);

                // The loop runs only when the query for this ticket's instructions that carry an
                // equipment number returned at least one row.
                if (_LK_OP_CMD_ListEND.FirstOrDefault() != null)
                {
                    //仅该单号，指令，解锁，修改状态并新增日志
                    foreach (LK_OP_CMD _LK_OP_CMD in _LK_OP_CMD_ListEND)
                    {
                        string strEQ_NO = _LK_OP_CMD.EQ_MA_NO_P;
                        // Previous electrical state of the equipment. Here, and for the target
                        // state below, 0 stands for "not set".
                        int intPreSt = 0;
                        // An EQ_TO_ST that is missing or not a number counts as 0, and the
                        // instruction is skipped below.
                        int.TryParse(_LK_OP_CMD.EQ_TO_ST, out int intStToChange);

                        // Equipment is matched by number and company. An instruction whose
                        // equipment is not found for this company is skipped without notice.
                        CM_EQ_MA _CM_EQ_MA = _CM_EQ_MA_Service.GetOne(a => a.EQ_MA_NO_P == strEQ_NO && a.COMPANY_ID == CompanyID);
                        if (_CM_EQ_MA != null)
                        {
                            // A null state reads as 0; otherwise the stored integer is read back
                            // through its text, so 4 gives 4.
                            intPreSt = _CM_EQ_MA.EQ_MA_EL_ST == null ? 0 : int.Parse(_CM_EQ_MA.EQ_MA_EL_ST.ToString());
                            // States change only when Helper.FromMaximoView is false. When it is
                            // true, the loop reads equipment and writes nothing.
                            if (!Helper.FromMaximoView)        //来自offline
                            {
                                // Worked cases for a target of 3: a current state of 3 changes
                                // nothing. A current state of 0 is set to 3 and logged. A current
                                // state of 2 is also set to 3 and logged, and its equipment number
                                // is added to EQ_List. A target of 0 never changes anything.
                                if (intStToChange != 0 && intPreSt != intStToChange)
                                {
                                    if (intPreSt != 0)
                                    {
                                        EQ_List.Add(strEQ_NO);
                                    }
                                    _CM_EQ_MA.EQ_MA_EL_ST = intStToChange;
                                    // The equipment is saved before its history row is written, so
                                    // a failure in the history call still leaves the new state
                                    // stored.
                                    _CM_EQ_MA_Service.Update(_CM_EQ_MA, true);

                                    // History row tagged with the entity name "PE_OperTicket", the
                                    // equipment number, the current time, the new and previous
                                    // states, and the ticket's company.
                                    strInfo = _OPHelper.AddRecordAboutEqStatue("PE_OperTicket", strEQ_NO, System.DateTime.Now, intStToChange, intPreSt, CompanyID);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region 操作票根据编号判断下一节点
        /// <summary>
        /// 操作票根据编号判断下一节点
        /// </summary>
        /// <param name="BusinessID">根据编号判断下一步执行节点</param>
        /// <returns></returns>
        public string OP_ShowNextByID(string BusinessID)
        {
            string strValida = string.Empty;
            try
            {
                // An empty ticket number returns "" without calling collision detection.
                if (string.IsNullOrEmpty(BusinessID)) return string.Empty;
                // Collision detection in mode 0, the same mode OP_ZL_SB_VerifyInitial uses. Any
                // non-empty text it returns counts as a collision.
                strValida = SC<FormCollisionDetected>.I.OP_TK_CDetected(BusinessID,0);
                if (!string.IsNullOrEmpty(strValida))
                {
                    // Route "0" on a collision and route "1" when detection returned nothing. On
                    // an exception the message itself is returned, which matches neither route.
                    strValida = "0";
                }
                else
                {
                    strValida = "1";
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return strValida;
        }
        #endregion

        #region 方法1-获取工作流的下一处理人
        /// <summary>
        /// 获取工作流的下一处理人
        /// </summary>
        /// <param name="EntityID">实体表名</param>
        /// <param name="BusinessID">业务表编号</param>
        /// <param name="NextNodeID">节点号</param>
        /// <param name="strCompanyID">公司编码</param>
        /// <returns>返回执行人字符串</returns>
        public string GetZYUserForWorkFlow(string EntityID, string BusinessID, string NextNodeID, string strCompanyID)
        {
            string strUserResult = string.Empty;
            try
            {
                // Specialty filter. It stays empty, and the filtering step below is skipped, when
                // BusinessID is empty or has no template row.
                string strZY = string.Empty;     //专业
                if (!string.IsNullOrEmpty(BusinessID))
                {
                    // The specialty is read from the template table OP_TP_TK by TP_OP_ID, not from
                    // the ticket table. A number with no template row therefore yields no filter.
                    OP_TP_TK _OP_TP_TK = SC<OP_TP_TK_Service>.I.GetOne(a => a.TP_OP_ID == BusinessID);
                    if (_OP_TP_TK != null)
                    {
                        strZY = _OP_TP_TK.TP_OP_ZY;
                    }
                }

                IList<C_USER> _C_USER_List = null;       //岗位下的用户

                string strRollID = string.Empty;        //角色ID
                // Configuration of the next node. GN_AP_RL holds the approver roles as
                // comma-separated numeric ids, and SYS_ID is used as the company when the caller
                // passed none.
                LU_GN_ST _LU_GN_ST = SC<LU_GN_STBLL>.I.GetWorkFlowNodeInfo(EntityID, BusinessID, NextNodeID);
                if (_LU_GN_ST != null)
                {
                    strRollID = _LU_GN_ST.GN_AP_RL;
                    if (string.IsNullOrEmpty(strCompanyID))
                    {
                        strCompanyID = _LU_GN_ST.SYS_ID;
                    }
                }
                // Users holding any of those roles, sorted by name. The result is null when no
                // node, no roles or no users were found, and that later produces an empty JSON
                // array.
                _C_USER_List = GetUserListWithJueShe(strRollID, strCompanyID);
                // User-to-specialty links for this company and specialty, reduced to distinct user
                // codes for the membership test below.
                IList<LK_US_ZY> _us_zy_list = SC<LK_US_ZY_Service>.I.GetList(a => a.COMPANYID == strCompanyID && a.US_ZY_ZY_ID == strZY);
                IList<string> _us_id_List = null;
                if (_us_zy_list != null)
                {
                    _us_id_List = _us_zy_list.Select(a => a.US_ZY_US_ID).Distinct().ToList();
                }

                // Example: role users A, B and C with specialty links for B, C and D leave B and
                // C. When strZY is empty every role user is kept. When the filter runs, users
                // without a US_CODE are dropped.
                if (!string.IsNullOrEmpty(strZY) && _C_USER_List != null && _us_id_List != null)
                {
                    _C_USER_List = _C_USER_List.Where(a => a.US_CODE != null && _us_id_List.Contains(a.US_CODE)).ToList();
                }
                // Neither a role filter nor a team filter is applied here; the result is the
                // grouped JSON from GroupByUserAllWithUS_ST.
                strUserResult = GroupByUserAllWithUS_ST(_C_USER_List, strCompanyID, null, null);
            }
            catch (Exception)
            {
                // Any failure gives an empty string, unlike the "[]" that an empty user list
                // produces.
                return string.Empty;
            }
            return strUserResult;
        }
        #endregion

        #region 方法2-工作流获取下一处理的节点
        /// <summary>
        /// 操作票根据类型判断走哪一路
        /// </summary>
        /// <param name="EntityID">实体</param>
        /// <param name="ColumnName">保存下一个节点编号字段</param>
        /// <param name="CompanyID">公司编号</param>
        /// <param name="BusinessID">值</param>
        /// <returns></returns> 
        public string ShowNextNodeByOPType(string EntityID, string ColumnName, string CompanyID, string BusinessID)
        {
            string next_node_id = string.Empty;

            try
            {
                // An empty number returns "", which is neither route.
                if (string.IsNullOrEmpty(BusinessID)) return next_node_id;

                OP_OP_TK _OP_OP_TK = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == BusinessID);
                // An unknown ticket returns the localized not-exist message, passed through
                // FormatWith with the number, instead of a route value.
                if (_OP_OP_TK == null)
                    return next_node_id = (GetGlobalResourceObject("OperTicket.cs", "OT_NoNotExist") as string).FormatWith(BusinessID);

                // Company-level setting naming the ticket type that takes the supplementary
                // branch.
                string strTSTypeId = Helper.GetUserAddWorkFlow("OP_TSTypeId", CompanyID);        //补充流转节点
                // Appending "" turns a null type into an empty string before the text comparison.
                // Example: a setting of "S" with type "S" gives route "1"; any other type gives
                // "0".
                if (_OP_OP_TK.OP_TY_ID + "" == strTSTypeId)
                {
                    next_node_id = "1";
                }
                else
                {
                    next_node_id = "0";
                }
            }
            catch (System.Exception ex)
            {
                // An exception returns its message in place of a node id.
                next_node_id = ex.Message;
                return next_node_id;
            }

            return next_node_id;
        }

        #endregion

        #region 方法3-操作票根据操作类别判断走哪一路
        /// <summary>
        /// 操作票根据操作类别判断走哪一路
        /// </summary>
        /// <param name="EntityID">实体</param>
        /// <param name="ColumnName">保存下一个节点编号字段</param>
        /// <param name="CompanyID">公司编号</param>
        /// <param name="BusinessID">值</param>
        /// <returns></returns> 
        public string ShowNextNodeByOPSType(string EntityID, string ColumnName, string CompanyID, string BusinessID)
        {
            string next_node_id = string.Empty;
            string strOPSType = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(BusinessID)) return next_node_id;

                // Unlike ShowNextNodeByOPType, this lookup is also scoped by company, and a
                // missing ticket returns "" rather than a message.
                OP_OP_TK _OP_OP_TK = _OP_OP_TK_Service.GetOne(p => p.OP_OP_ID == BusinessID && p.COMPANY_ID == CompanyID);
                if (_OP_OP_TK == null)
                    return next_node_id = strOPSType;

                // The ticket type itself is the route value, so the workflow can branch on each
                // type code. A null type gives "".
                strOPSType = _OP_OP_TK.OP_TY_ID == null ? "" : _OP_OP_TK.OP_TY_ID.ToString();
                next_node_id = strOPSType;
            }
            catch (System.Exception ex)
            {
                next_node_id = ex.Message;
                return next_node_id;
            }

            return next_node_id;
        }
        #endregion

        #region 方法4-操作票根据指挥判断走哪一路
        /// <summary>
        /// 操作票根据操作类别判断走哪一路
        /// </summary>
        /// <param name="EntityID">实体</param>
        /// <param name="ColumnName">保存下一个节点编号字段</param>
        /// <param name="CompanyID">公司编号</param>
        /// <param name="BusinessID">值</param>
        /// <returns></returns> 
        public string ShowNextNodeByOPSZY(string EntityID, string ColumnName, string CompanyID, string BusinessID)
        {
            string next_node_id = string.Empty;
            string strOPSType = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(BusinessID)) return next_node_id;

                // Same lookup and empty-result rules as ShowNextNodeByOPSType.
                OP_OP_TK _OP_OP_TK = _OP_OP_TK_Service.GetOne(p => p.OP_OP_ID == BusinessID && p.COMPANY_ID == CompanyID);
                if (_OP_OP_TK == null)
                    return next_node_id = strOPSType;

                // The route value here is the ticket's specialty code OP_OP_ZY; null becomes "".
                strOPSType = _OP_OP_TK.OP_OP_ZY == null ? "" : _OP_OP_TK.OP_OP_ZY.ToString();
                next_node_id = strOPSType;
            }
            catch (System.Exception ex)
            {
                next_node_id = ex.Message;
                return next_node_id;
            }

            return next_node_id;
        }
        #endregion

        #region 方法5-操作票模版新建生成

        /// <summary>
        /// 方法5-操作票根据是否选用模版判断走哪一路
        /// </summary>
        /// <param name="EntityID">实体</param>
        /// <param name="ColumnName">保存下一个节点编号字段</param>
        /// <param name="CompanyID">公司编号</param>
        /// <param name="BusinessID">值</param>
        /// <returns></returns> 
        public string OP_ShowOPByTemplate(string EntityID, string ColumnName, string CompanyID, string BusinessID)
        {
            string strOPSIsUseTemplate = string.Empty;
            string StrNextNodeID = string.Empty;

            try
            {
                // An empty number returns ""; an unknown ticket returns the localized not-exist
                // message.
                if (string.IsNullOrEmpty(BusinessID))
                    return string.Empty;
                else
                {
                    OP_OP_TK _OP_OP_TK = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == BusinessID);
                    if (_OP_OP_TK == null)
                        return StrNextNodeID = (GetGlobalResourceObject("OperTicket.cs", "OT_NoNotExist") as string).FormatWith(BusinessID);
                    else
                    {
                        // Route "1" when the ticket has a template id in OP_TP_ID, and route "0"
                        // when that field is null or empty.
                        strOPSIsUseTemplate = _OP_OP_TK.OP_TP_ID;
                        if (string.IsNullOrEmpty(strOPSIsUseTemplate))
                        {
                            StrNextNodeID = "0";
                        }
                        else
                        {
                            StrNextNodeID = "1";
                        }
                        return StrNextNodeID;
                    }
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        #endregion

        #region 方法6-操作票模块-复制时操作票选择操作模式
        /// <summary>
        /// 操作票模块-复制时操作票选择操作模式
        /// </summary>
        /// <param name="EntityID">实体</param>
        /// <param name="ColumnName">保存下一个节点编号字段</param>
        /// <param name="CompanyID">公司编号</param>
        /// <param name="BusinessID">值</param>
        /// <returns></returns> 
        public string OP_CopyChooseRoute(string EntityID, string ColumnName, string CompanyID, string BusinessID)
        {
            string strReturn = "0";//是继续复制还是需要重新选择模式0继续复制1需要选择
            try
            {
                if (string.IsNullOrEmpty(BusinessID))
                    return string.Empty;
                else
                {
                    OP_OP_TK _OP_OP_TK = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == BusinessID);
                    if (_OP_OP_TK == null)
                        return strReturn = (GetGlobalResourceObject("OperTicket.cs", "OT_NoNotExist") as string).FormatWith(BusinessID);
                    else
                    {
                        // An empty OP_OP_CP text keeps the default "0". Otherwise its text,
                        // whatever it holds, becomes the route value.
                        if (!string.IsNullOrEmpty(_OP_OP_TK.OP_OP_CP.ToString()))
                        {
                            strReturn = _OP_OP_TK.OP_OP_CP.ToString();
                        }
                        return strReturn;
                    }
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        #endregion
        #endregion

        #region 1.提交时的扩展函数
        #region 1-1临时措施令发起后产生已批除标识
        /// <summary>
        /// 临时措施令发起后产生已批除标识
        /// </summary>
        /// <param name="strBillNo">操作票号</param>
        public string Check_AfterRaised(string strEntityID, string strBillNo)
        {
            string strReturn = string.Empty;
            try
            {
                // An empty number returns "" and changes nothing.
                if (string.IsNullOrEmpty(strBillNo)) return strReturn;
                OP_OP_TK _op_op_tk_One = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strBillNo);
                if (_op_op_tk_One == null)
                    return strReturn = (GetGlobalResourceObject("OperTicket.cs", "OT_NoNotExist") as string).FormatWith(strBillNo);

                // The prefix parts, specialty OP_OP_ZY and OP_RO_ID, must both be present before
                // anything else is checked.
                string strCompanyID = _op_op_tk_One.COMPANY_ID;
                string strTitle = _op_op_tk_One.OP_OP_ZY;
                string strOPID = _op_op_tk_One.OP_RO_ID;

                if (string.IsNullOrEmpty(strTitle) || string.IsNullOrEmpty(strOPID))
                    return strReturn = GetGlobalResourceObject("OperTicket.cs", "OT_ProPostEmpty") as string;

                string strPrex = string.Empty;      //开头
                string strNewID = string.Empty;     //获取的新号

                string strTitleName = _op_op_tk_One.OP_OP_NM;
                string strOPType = _op_op_tk_One.OP_TY_ID;

                // The name and type must also be filled. Otherwise the localized message is
                // returned and no number is drawn.
                if (string.IsNullOrEmpty(strTitleName) || string.IsNullOrEmpty(strOPType))
                    return strReturn = GetGlobalResourceObject("OperTicket.cs", "OT_TyTitEmpty") as string;

                // Example: OP_RO_ID "A" and specialty "E" give the prefix "Q_Root_OP_OP_TK_A_E",
                // placed through the {0} and {1} slots passed to FormatWith.
                strPrex = "Q_Root_OP_OP_TK_{0}_{1}".FormatWith(strOPID, strTitle);

                // A number is requested for this prefix and the ticket's company. An empty result
                // returns a message before the ticket is touched.
                strNewID = s_auto.GetRecNewID(strPrex, strCompanyID);
                if (string.IsNullOrEmpty(strNewID))
                    return strReturn = (GetGlobalResourceObject("OperTicket.cs", "OT_OpNoEmpty") as string).FormatWith(strPrex);

                // Calling this again draws another number and overwrites OP_OP_YX_ID.
                _op_op_tk_One.OP_OP_YX_ID = strNewID;
                _OP_OP_TK_Service.Update(_op_op_tk_One, true);
            }
            catch (Exception ex)
            {
                return strReturn = ex.Message;
            }
            return strReturn;
        }
        #endregion

        #region 1-2指令执行完毕才可结束该操作票
        /// <summary>
        /// 指令执行完毕才可结束该操作票
        /// </summary>
        /// <param name="strBillNo">操作票号</param>
        public string Check_BeforeFinish(string strBillNo)
        {
            string strReturn = string.Empty;
            // The empty check sits outside the try block, so an empty number returns "" at once.
            if (string.IsNullOrEmpty(strBillNo)) return strReturn;
            try
            {
                string strCompanyID = string.Empty;
                string strOP_DO_US = string.Empty;
                
                OP_OP_TK _op_op_tk_One = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strBillNo);
                if (_op_op_tk_One == null)
                    return strReturn = (GetGlobalResourceObject("OperTicket.cs", "OT_SearchNotNo") as string).FormatWith(strBillNo);

                strCompanyID = _op_op_tk_One.COMPANY_ID;
                // OP_DO_US must be filled before the instruction check runs.
                strOP_DO_US = _op_op_tk_One.OP_DO_US == null ? "" : _op_op_tk_One.OP_DO_US;

                if (string.IsNullOrEmpty(strOP_DO_US))
                    return strReturn = GetGlobalResourceObject("OperTicket.cs", "OT_OperNotFill") as string;   //操作人未填写

                // Instructions with OP_OP_FI equal to 0 count as open. A single such row returns
                // the literal message that blocks ending the ticket; no open rows pass with "".
                List<LK_OP_CMD> _LK_OP_CMD_List = (List<LK_OP_CMD>)_LK_OP_CMD_Service.GetList(o => o.OP_OP_ID == strBillNo && o.OP_OP_FI == 0);
                if (_LK_OP_CMD_List != null && _LK_OP_CMD_List.Count > 0)
                {
                    return strReturn = "操作指令未执行完，不能结束该操作票!";
                }
            }
            catch (Exception ex)
            {
                return strReturn = ex.Message;
            }
            return strReturn;
        }
        #endregion

        #region 1-3操作票是否选用JSA
        /// <summary>
        /// 操作票是否选用JSA
        /// </summary>
        /// <param name="strBillNo">操作票号</param>
        public string OP_Check_JSA(string strBillNo)
        {
            string strReturn = string.Empty;
            if (string.IsNullOrEmpty(strBillNo)) return strReturn;
            try
            {

                OP_OP_TK _op_op_tk_One = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strBillNo);
                if (_op_op_tk_One == null)
                    return strReturn = (GetGlobalResourceObject("OperTicket.cs", "OT_SearchNotNo") as string).FormatWith(strBillNo);

                // Passes only when a JSA number is linked in OP_RA_NO_P. This check does not
                // confirm that the JSA record itself exists.
                if (string.IsNullOrEmpty(_op_op_tk_One.OP_RA_NO_P))
                    return strReturn = GetGlobalResourceObject("OperTicket.cs", "OT_OpNotJSA") as string;   //未选用JSA
            }
            catch (Exception ex)
            {
                return strReturn = ex.Message;
            }
            return strReturn;
        }
        #endregion

        #region 1-4操作票选用JSA是否已通过分析
        /// <summary>
        /// 操作票选用JSA后,JSA是否已通过分析
        /// </summary>
        /// <param name="strBillNo">操作票号</param>
        public string OP_Check_RiskLevel(string strBillNo, string strCompanyID)
        {
            string strReturn = string.Empty;
            if (string.IsNullOrEmpty(strBillNo)) return strReturn;
            try
            {
                OP_OP_TK _op_op_tk_One = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strBillNo);
                if (_op_op_tk_One == null)
                    return strReturn = (GetGlobalResourceObject("OperTicket.cs", "OT_SearchNotNo") as string).FormatWith(strBillNo);

                //检查风险等级是否为空
                RA_RA_RA _RA_RA_RAone = SC<RA_RA_RA_Service>.I.GetOne(o => o.RA_RA_NO_P == _op_op_tk_One.OP_RA_NO_P && o.COMPANY_ID == strCompanyID);
                // When no JSA record matches the ticket's OP_RA_NO_P for this company, both checks
                // are skipped and the method passes with "".
                if (_RA_RA_RAone != null)
                {
                    // First rule: the JSA must have a risk level in RA_RA_FX_DJ.
                    if (string.IsNullOrEmpty(_RA_RA_RAone.RA_RA_FX_DJ))
                    {
                        return strReturn = (GetGlobalResourceObject("OperTicket.cs", "OP_CheckJSA_LevelNull") as string).FormatWith(_op_op_tk_One.OP_RA_NO_P);
                    }
                    
                    //检查预防措施
                    int count = SC<LK_RA_PN_Service>.I.GetCount(o => o.RA_NO_P == _op_op_tk_One.OP_RA_NO_P);
                    // Second rule: at least one precaution row must exist for that JSA number.
                    // This count is not scoped by company.
                    if (count == 0)
                    {
                        return strReturn = (GetGlobalResourceObject("OperTicket.cs", "OP_CheckJSA_PenalNull") as string).FormatWith(_op_op_tk_One.OP_RA_NO_P);
                    }
                }
            }
            catch (Exception ex)
            {
                return strReturn = ex.Message;
            }
            return strReturn;
        }
        #endregion
        #endregion

        #region 2.发起流程的扩展函数
        #region 2-0变更操作人方法
        /// <summary>
        /// 变更操作人（验证调用）
        /// </summary>
        /// <param name="strBillNo">操作票号</param>
        public string OP_ChangeOperator(string strBillNo, string strCompanyID)
        {
            string strReturn = string.Empty;
            if (string.IsNullOrEmpty(strBillNo)) return strReturn;
            try
            {
                // The lookup is scoped by company; an unknown ticket returns the localized
                // not-found message.
                OP_OP_TK _op_op_tk_One = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strBillNo && a.COMPANY_ID == strCompanyID);
                if (_op_op_tk_One == null)
                {
                    return strReturn = (GetGlobalResourceObject("OperTicket.cs", "OT_SearchNotNo") as string).FormatWith(strBillNo);
                }
                else
                {
                    // OP_UpdateChangeNumber adds one to OP_OP_CH per change. Changes number 1, 2
                    // and 3 therefore pass here, and a fourth attempt, with the count at 3, is
                    // refused with a literal message.
                    if (_op_op_tk_One.OP_OP_CH >= 3)
                    {
                        return strReturn = "已变更了三次操作人，不能再变更操作人了！";
                    }
                }
            }
            catch (Exception ex)
            {
                return strReturn = ex.Message;
            }
            return strReturn;
        }
        #endregion

        #region 2-2操作票发起时碰撞检测
        /// <summary>
        /// 方法6-操作票增加时碰撞检测
        /// </summary>
        /// <param name="strBillno">操作票号</param>
        public string OP_ZL_SB_Verify(string strBillno)
        {
            // Collision check in mode 1, used when a ticket is raised. Its text is returned
            // unchanged, and because this method has no try block, exceptions reach the caller.
            string strReturn = SC<FormCollisionDetected>.I.OP_TK_CDetected(strBillno,1);
            return strReturn;
        }
        #endregion

        #region 2-3操作票初审时碰撞检测
        /// <summary>
        /// 方法6-操作票初审时碰撞检测
        /// </summary>
        /// <param name="strBillno">操作票号</param>
        public string OP_ZL_SB_VerifyInitial(string strBillno)
        {
            // Mode 0 at the initial review, the same mode OP_ShowNextByID uses for routing.
            string strReturn = SC<FormCollisionDetected>.I.OP_TK_CDetected(strBillno,0);
            
            return strReturn;
        }
        #endregion

        #region 2-4生成JZYXID 机组操作票
        /// <summary>
        /// 方法6-操作票根据机组创建JZYXID
        /// </summary>
        /// <param name="strBillNo">操作票号</param>
        public string OP_CreateOPNB(string strBillNo)
        {
            string strReturn = string.Empty;
            if (string.IsNullOrEmpty(strBillNo)) return strReturn;
            try
            {
                string strCompanyID = string.Empty;
                string strJZ = string.Empty;
                string strLoad = string.Empty;
                string strOPType = string.Empty;
                string strZY = string.Empty;

                // Root of the numbering prefix; parts taken from the ticket are appended with
                // underscores.
                string strPrex = "Q_Root_OP_OP_TK";
                string strCPrex = string.Empty;
                string strOPYXID = string.Empty;

                OP_OP_TK _op_op_tk_One = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strBillNo);
                if (_op_op_tk_One == null)
                    return strReturn = (GetGlobalResourceObject("OperTicket.cs", "OT_NoNotExist") as string).FormatWith(strBillNo);

                strCompanyID = _op_op_tk_One.COMPANY_ID;
                strJZ = _op_op_tk_One.OP_OP_JZ;
                strLoad = _op_op_tk_One.OP_OP_XK;
                strOPType = _op_op_tk_One.OP_TY_ID;
                strZY = _op_op_tk_One.OP_OP_ZY;

                // The order of prefix parts comes from the "OP_Rec_YXID" setting of the logged-in
                // user's company, not the ticket's company.
                List<string> _configList = Helper.getConfig_ST(LoginInfo.CompanyCode, "OP_Rec_YXID");

                // With no setting, the parts are unit, load, type and specialty, in that order.
                if (_configList.Count() == 0)
                {
                    _configList = new List<string>() { "JZ", "XK", "TY", "ZY" };//默认编号组成方式
                }

                // Unknown part names fall to default and add nothing. A configured part whose
                // ticket field is empty returns its localized message before any number is drawn.
                foreach (var item in _configList)
                {
                    switch (item)
                    {
                        case "JZ":
                            if (string.IsNullOrEmpty(strJZ))
                                return strReturn = GetGlobalResourceObject("OperTicket.cs", "OT_UnitEmpty") as string;
                            else
                                strPrex = strPrex + "_" + strJZ;
                            break;
                        case "XK":
                            if (string.IsNullOrEmpty(strLoad))   //负荷号为空
                                return strReturn = GetGlobalResourceObject("OperTicket.cs", "OT_LoEmpty") as string;
                            else
                                strPrex = strPrex + "_" + strLoad;
                            break;
                        case "TY":
                            if (string.IsNullOrEmpty(strOPType))
                                return strReturn = GetGlobalResourceObject("OperTicket.cs", "OT_OpTyEmpty") as string;
                            else
                                strPrex = strPrex + "_" + strOPType;
                            break;
                        case "ZY":
                            if (string.IsNullOrEmpty(strZY))
                                return strReturn = GetGlobalResourceObject("OperTicket.cs", "OT_ProEmpty") as string;
                            else
                                {
                                    // A non-empty "OP_Rec_YXID_ZY" list acts as a whitelist:
                                    // listed specialties keep their own code, and all others share
                                    // "Other". Example: parts JZ,ZY with unit "1" and specialty
                                    // "E" give "Q_Root_OP_OP_TK_1_E", or "Q_Root_OP_OP_TK_1_Other"
                                    // if the list holds only "M".
                                    List<string> ZYList = Helper.getConfig_ST(LoginInfo.CompanyCode, "OP_Rec_YXID_ZY");
                                    
                                    if (ZYList.Count()==0)
                                    {
                                        strPrex = strPrex + "_" + strZY;
                                    }
                                    else
                                    {
                                        if (ZYList.Contains(strZY))
                                            strPrex = strPrex + "_" + strZY;
                                        else
                                            strPrex = strPrex + "_" + "Other";
                                    }
                                }
                            break;
                        default:
                            break;
                    }
                }

                // Copy of the prefix, kept for the error message in case no number comes back.
                strCPrex = strPrex;

                // Numbering uses the ticket's company, while the prefix rules above came from the
                // login company.
                strOPYXID = s_auto.GetRecNewID(strPrex, strCompanyID);
                if (string.IsNullOrEmpty(strOPYXID))
                    return strReturn = (GetGlobalResourceObject("OperTicket.cs", "OT_OpNoEmpty") as string).FormatWith(strCPrex);

                // Overwrites any number the ticket already had.
                _op_op_tk_One.OP_OP_YX_ID = strOPYXID;
                _OP_OP_TK_Service.Update(_op_op_tk_One, true);
            }
            catch (Exception ex)
            {
                return strReturn = ex.Message;
            }
            return strReturn;
        }
        #endregion

        #region 2-5生成ZY操作票
        /// <summary>
        /// 方法6-操作票根据操作专业创建ZY
        /// </summary>
        /// <param name="strBillNo">操作票号</param>
        public string OP_CreateOPZY(string strBillNo)
        {
            string strReturn = string.Empty;
            string strZY = string.Empty;
            if (string.IsNullOrEmpty(strBillNo)) return strReturn;
            try
            {
                string strCompanyID = string.Empty;
                

                string strPrex = "Q_Root_OP_OP_TK";
                string strCPrex = string.Empty;
                string strZYYXID = string.Empty;

                OP_OP_TK _op_op_tk_One = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strBillNo);
                if (_op_op_tk_One == null)
                    return strReturn = (GetGlobalResourceObject("OperTicket.cs", "OT_NoNotExist") as string).FormatWith(strBillNo);

                strCompanyID = _op_op_tk_One.COMPANY_ID;
                strZY = _op_op_tk_One.OP_OP_ZY;
                // The specialty is the only prefix part; an empty specialty returns the localized
                // message.
                if (string.IsNullOrEmpty(strZY))
                            return strReturn = GetGlobalResourceObject("OperTicket.cs", "OT_ProEmpty") as string;
                        else
                            {
                                // Same whitelist rule as in OP_CreateOPNB. Example: specialty "E"
                                // gives "Q_Root_OP_OP_TK_E" when the list is empty or holds "E",
                                // and "Q_Root_OP_OP_TK_Other" otherwise.
                                List<string> ZYList = Helper.getConfig_ST(LoginInfo.CompanyCode, "OP_Rec_YXID_ZY");

                                if (ZYList.Count()==0)
                                {
                                    strPrex = strPrex + "_" + strZY;
                                }
                                else
                                {
                                    if (ZYList.Contains(strZY))
                                        strPrex = strPrex + "_" + strZY;
                                    else
                                        strPrex = strPrex + "_" + "Other";
                                }
                            }

                strCPrex = strPrex;

                strZYYXID = s_auto.GetRecNewID(strPrex, strCompanyID);
                if (string.IsNullOrEmpty(strZYYXID))
                    return strReturn = (GetGlobalResourceObject("OperTicket.cs", "OT_OpNoEmpty") as string).FormatWith(strCPrex);

                // Stores the drawn number as the ticket's display number, replacing any previous
                // one.
                _op_op_tk_One.OP_OP_YX_ID = strZYYXID;
                _OP_OP_TK_Service.Update(_op_op_tk_One, true);
            }
            catch (Exception ex)
            {
                return strReturn = ex.Message;
            }
            return strReturn;
        }
        #endregion

        #region 2-6 生成ZY和JZ的操作票
        /// <summary>
        /// 方法6-操作票根据操作专业创建ZJ
        /// </summary>
        /// <param name="strBillNo">操作票号</param>
        public string OP_CreateZYandJZ(string strBillNo)
        {
            string strReturn = string.Empty;
            if (string.IsNullOrEmpty(strBillNo)) return strReturn;
            try
            {
                string strCompanyID = string.Empty;
                string strZY = string.Empty;


                string strPrex = "Q_Root_OP_OP_TK";
                string strCPrex = string.Empty;
                string strZYYXID = string.Empty;

                OP_OP_TK _op_op_tk_One = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strBillNo);
                if (_op_op_tk_One == null)
                    return strReturn = (GetGlobalResourceObject("OperTicket.cs", "OT_NoNotExist") as string).FormatWith(strBillNo);

                strCompanyID = _op_op_tk_One.COMPANY_ID;
                strZY = _op_op_tk_One.OP_OP_ZY;
                if (string.IsNullOrEmpty(strZY))
                    return strReturn = GetGlobalResourceObject("OperTicket.cs", "OT_ProEmpty") as string;

                // The unit is also required here, and its message is literal text rather than a
                // resource.
                if (string.IsNullOrEmpty(_op_op_tk_One.OP_OP_JZ))
                {
                    return strReturn = "自动生成操作票编号时，机组不能为空！请填写！";
                }

                // The specialty comes before the unit, and no whitelist applies. Example:
                // specialty "E" and unit "2" give "Q_Root_OP_OP_TK_E_2".
                strPrex = "Q_Root_OP_OP_TK_" + strZY + "_" + _op_op_tk_One.OP_OP_JZ;

                strCPrex = strPrex;

                strZYYXID = s_auto.GetRecNewID(strPrex, strCompanyID);
                if (string.IsNullOrEmpty(strZYYXID))
                    return strReturn = (GetGlobalResourceObject("OperTicket.cs", "OT_OpNoEmpty") as string).FormatWith(strCPrex);

                _op_op_tk_One.OP_OP_YX_ID = strZYYXID;
                _OP_OP_TK_Service.Update(_op_op_tk_One, true);
            }
            catch (Exception ex)
            {
                return strReturn = ex.Message;
            }
            return strReturn;
        }
        #endregion

        #region 2-6维护操作单-生成操作票ID
        /// <summary>
        /// 方法6-操作票根据操作号生成识图号
        /// </summary>
        /// <param name="strBillNo">操作票号</param>
        public string OP_CreatByXKonCode(string strBillNo)
        {
            string strReturn = string.Empty;
            if (string.IsNullOrEmpty(strBillNo)) return strReturn;
            try
            {
                string strCompanyID = string.Empty;
                string strJZ = string.Empty;

                // The prefix is fixed, so unlike the other numbering methods it does not vary with
                // any ticket field.
                string strPrex = "Q_Root_OP_OP_TK_ZHY";
                string strCPrex = string.Empty;
                string strZHYYXID = string.Empty;

                OP_OP_TK _op_op_tk_One = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strBillNo);
                if (_op_op_tk_One == null)
                    return strReturn = (GetGlobalResourceObject("OperTicket.cs", "OT_NoNotExist") as string).FormatWith(strBillNo);

                strCompanyID = _op_op_tk_One.COMPANY_ID;
                // The load field OP_OP_XK is required and becomes the leading part of the final
                // number.
                strJZ = _op_op_tk_One.OP_OP_XK;

                if (string.IsNullOrEmpty(strJZ))
                    return strReturn = GetGlobalResourceObject("OperTicket.cs", "OT_LoEmpty") as string;

                strCPrex = strPrex;

                strZHYYXID = s_auto.GetRecNewID(strPrex, strCompanyID);
                if (string.IsNullOrEmpty(strZHYYXID))
                    return strReturn = (GetGlobalResourceObject("OperTicket.cs", "OT_OpNoEmpty") as string).FormatWith(strCPrex);

                // 方法5-操作票创建ZHYYXID
                string strRightTwo = DateTime.Now.Day.ToString("#00");
                // The drawn number must contain a '-'. With none, tempArray[1] throws, the catch
                // returns its message and the ticket is not saved. Any parts after a second '-'
                // are dropped.
                var tempArray = strZHYYXID.Split('-');
                // Today's day of month, padded to two digits by "#00" (7 gives "07"), is inserted
                // before the first '-'. Example: a drawn "AB-015" on day 7 gives "AB07-015".
                string strNewID = tempArray[0] + strRightTwo + "-" + tempArray[1];

                // With load "L2" the example becomes "L2-AB07-015".
                strZHYYXID = strJZ + "-" + strNewID;

                _op_op_tk_One.OP_OP_YX_ID = strZHYYXID;
                _OP_OP_TK_Service.Update(_op_op_tk_One, true);
            }
            catch (Exception ex)
            {
                return strReturn = ex.Message;
            }
            return strReturn;
        }
        #endregion
        #endregion

        #region 3.保存前做的扩展方法
        #region 3-1检查操作票是否填了操作指挥、工作任务、操作小组、选用JSA、计划时间、执行时间、提交时间、操作人、检查-审核、操作负责人
        /// <summary>
        /// 方法6-操作票未填写时,无法提交
        /// </summary>
        /// <param name="strBillNo">操作票号</param>
        public string OP_CheckTSTypeNull(string strBillNo ,string strCompanyID)
        {
            string strOP_OP_ZY;
            string strReturn = string.Empty;
            try
            {
                strOP_OP_ZY = string.Empty;
                // Unlike several other checks, an empty number here returns a message, so the step
                // is blocked rather than passed.
                if (string.IsNullOrEmpty(strBillNo))
                    return strReturn = GetGlobalResourceObject("OperTicket.cs", "OT_OrNoEmpty") as string;   //操作票为空

                OP_OP_TK _op_op_tk_One = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strBillNo && a.COMPANY_ID == strCompanyID);
                if (_op_op_tk_One == null)
                    return strReturn = (GetGlobalResourceObject("OperTicket.cs", "OT_NoNotExist") as string).FormatWith(strBillNo);

                // ToString on a null nullable value gives "", so IsNullOrEmpty also catches
                // missing nullable ids and dates; string fields are tested as they are. All
                // missing-field messages are joined into one string, and "" means complete.
                if (string.IsNullOrEmpty(_op_op_tk_One.OP_ST_ID.ToString()))
                    strOP_OP_ZY = strOP_OP_ZY + GetGlobalResourceObject("OperTicket.cs", "OT_StEmpty") as string;
                if (string.IsNullOrEmpty(_op_op_tk_One.OP_OP_NM))
                    strOP_OP_ZY = strOP_OP_ZY + GetGlobalResourceObject("OperTicket.cs", "OT_TaskEmpty") as string;
                if (string.IsNullOrEmpty(_op_op_tk_One.OP_OP_TM))
                    strOP_OP_ZY = strOP_OP_ZY + GetGlobalResourceObject("OperTicket.cs", "OT_GroupEmpty") as string;
                if (string.IsNullOrEmpty(_op_op_tk_One.OP_RA_ID))
                    strOP_OP_ZY = strOP_OP_ZY + GetGlobalResourceObject("OperTicket.cs", "OT_SubmitEmpty") as string;
                if (string.IsNullOrEmpty(_op_op_tk_One.OP_VF_DT.ToString()))
                    strOP_OP_ZY = strOP_OP_ZY + GetGlobalResourceObject("OperTicket.cs", "OT_SDTEmpty") as string;
                if (string.IsNullOrEmpty(_op_op_tk_One.OP_VT_DT.ToString()))
                    strOP_OP_ZY = strOP_OP_ZY + GetGlobalResourceObject("OperTicket.cs", "OT_EDTEmpty") as string;
                if (string.IsNullOrEmpty(_op_op_tk_One.OP_RA_DT.ToString()))
                    strOP_OP_ZY = strOP_OP_ZY + GetGlobalResourceObject("OperTicket.cs", "OT_SubDTEmpty") as string;
                if (string.IsNullOrEmpty(_op_op_tk_One.OP_DO_ID))
                    strOP_OP_ZY = strOP_OP_ZY + GetGlobalResourceObject("OperTicket.cs", "OT_OperEmpty") as string;
                if (string.IsNullOrEmpty(_op_op_tk_One.OP_ZB_ID))
                    strOP_OP_ZY = strOP_OP_ZY + GetGlobalResourceObject("OperTicket.cs", "OT_PerInChEmpty") as string;
                // Example: a ticket missing only its name and its end time returns the task
                // message followed by the end-time message, in check order.
                if (string.IsNullOrEmpty(_op_op_tk_One.OP_OP_ZY))
                    strOP_OP_ZY = strOP_OP_ZY + GetGlobalResourceObject("OperTicket.cs", "OT_ProEmpty") as string;
                return strReturn = strOP_OP_ZY;
            }
            catch (Exception ex)
            {
                return strReturn = ex.Message;
            }
        }
        #endregion

        #region 3-2判断是否有人重复
        /// <summary>
        /// 方法6-判断是否有人重复
        /// </summary>
        /// <param name="_op_op_tk_One">操作票</param>
        public string OP_CheckPerson(OP_OP_TK _op_op_tk_One)
        {
            string strReturn = string.Empty;
            try
            {
                // The method takes the entity directly, so no lookup happens; a null entity passes
                // with "".
                if (_op_op_tk_One == null) return strReturn;

                string strOP_DO_ID = string.Empty;
                string strOP_JH_ID = string.Empty;
                string strOP_ZB_ID = string.Empty;
                string strOP_ZZ_ID = string.Empty;

                // Only filled ids are collected, so blank roles never count as the same person.
                List<string> UserList = new List<string>();         //人员

                strOP_DO_ID = _op_op_tk_One.OP_DO_ID;
                if (!string.IsNullOrEmpty(strOP_DO_ID))
                {
                    UserList.Add(strOP_DO_ID);
                }
                strOP_JH_ID = _op_op_tk_One.OP_JH_ID;
                if (!string.IsNullOrEmpty(strOP_JH_ID))
                {
                    UserList.Add(strOP_JH_ID);
                }
                strOP_ZB_ID = _op_op_tk_One.OP_ZB_ID;
                if (!string.IsNullOrEmpty(strOP_ZB_ID))
                {
                    UserList.Add(strOP_ZB_ID);
                }
                strOP_ZZ_ID = _op_op_tk_One.OP_ZZ_ID;
                if (!string.IsNullOrEmpty(strOP_ZZ_ID))
                {
                    UserList.Add(strOP_ZZ_ID);
                }
                // Any id that occurs twice across the DO, JH, ZB and ZZ fields blocks with one
                // localized message. Example: OP_DO_ID "u1" and OP_ZZ_ID "u1" give the message;
                // four different ids pass.
                IEnumerable<string> _multiList = UserList.GroupBy(data => data).Where(g => g.Count() > 1).Select(g => g.Key);
                if (_multiList != null && _multiList.Count() > 0)
                {
                    return strReturn = GetGlobalResourceObject("OperTicket.cs", "OT_SamePerson") as string; ;
                }
            }
            catch (Exception ex)
            {
                return strReturn = ex.Message;
            }
            return strReturn;
        }
        #endregion

        #region 3-3操作票未填写计划及执行时间,无法保存
        /// <summary>
        /// 方法6-操作票未填写计划及执行时间,无法保存
        /// </summary>
        /// <param name="strBillNo">操作票号</param>
        public string OP_CheckStartEndData(string strBillNo, string strCompanyID)
        {
            string strReturn;
            try
            {
                strReturn = string.Empty;
                if (string.IsNullOrEmpty(strBillNo))
                    return strReturn = GetGlobalResourceObject("OperTicket.cs", "OT_OrNoEmpty") as string;   //操作票为空

                OP_OP_TK _op_op_tk_One = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strBillNo && a.COMPANY_ID == strCompanyID);
                if (_op_op_tk_One == null)
                    return strReturn = (GetGlobalResourceObject("OperTicket.cs", "OT_NoNotExist") as string).FormatWith(strBillNo);
                // When both dates are missing, the two messages are joined with the start message
                // first; when one is missing, only its message is returned.
                if (string.IsNullOrEmpty(_op_op_tk_One.OP_VF_DT.ToString()))
                    strReturn = strReturn + GetGlobalResourceObject("OperTicket.cs", "OT_SDTEmpty") as string;
                if (string.IsNullOrEmpty(_op_op_tk_One.OP_VT_DT.ToString()))
                    strReturn = strReturn + GetGlobalResourceObject("OperTicket.cs", "OT_EDTEmpty") as string;
            }
            catch (Exception ex)
            {
                return strReturn = ex.Message;
            }
            return strReturn;
        }
        #endregion

        #region 3-4检查操作票指令执行设备,是否正在执行其他操作票
        /// <summary>
        /// 方法6-检查操作票指令执行设备,是否正在执行其他操作票
        /// </summary>
        /// <param name="strBillNo">操作票号</param>
        public string OP_Check_EQReign(string strBillNo, string strCompanyID)
        {
            string strResult;
            try
            {
                strResult = string.Empty;
                //查出操作票的指令执行设备
                List<LK_OP_CMD> _LK_OP_CMD_List = (List<LK_OP_CMD>)_LK_OP_CMD_Service.GetList(o => o.OP_OP_ID == strBillNo && !string.IsNullOrEmpty(o.HA_EQ_ID));

                // Only instructions with HA_EQ_ID filled are considered. The list covers this
                // ticket only and is not scoped by company.
                if (_LK_OP_CMD_List != null && _LK_OP_CMD_List.Count > 0)
                {
                    //对其中的设备遍历,如果设备实时状态不是复位状态则提示
                    List<string> ListHA_EQ_ID = _LK_OP_CMD_List.Select(o => o.HA_EQ_ID).Distinct().ToList();
                    // Equipment is matched on EQ_MA_NO_P against the distinct HA_EQ_ID values,
                    // with no company filter.
                    List<CM_EQ_MA> _CM_EQ_MA_List = (List<CM_EQ_MA>)SC<CM_EQ_MA_Service>.I.GetList(o => ListHA_EQ_ID.Contains(o.EQ_MA_NO_P));

                    if (_CM_EQ_MA_List != null && _CM_EQ_MA_List.Count > 0)
                    {
                        // The expected reset state comes from the company's "Reign" setting. It
                        // must parse as an integer, or int.Parse throws and the catch returns its
                        // message.
                        string strTempHomingSt = Helper.PE_Config_Cancel(strCompanyID, "Reign");
                        foreach (CM_EQ_MA item in _CM_EQ_MA_List)
                        {
                            int? intEQ_MA_EL_ST = item.EQ_MA_EL_ST;
                            int intTempHomingSt = int.Parse(strTempHomingSt);
                            // A null equipment state never equals the parsed value, so equipment
                            // with no state is reported too. Each reported item adds one line
                            // ending in "\r\n".
                            if (intEQ_MA_EL_ST != intTempHomingSt)
                            {
                                strResult = strResult + (GetGlobalResourceObject("OperTicket.cs", "OT_temporary") as string) + item.EQ_MA_NO_P + "】【" + item.EQ_MA_DE + (GetGlobalResourceObject("OperTicket.cs", "OT_NotHoming") as string) + "\r\n";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return strResult = ex.Message;
            }
            return strResult;
        }
        #endregion

      
        #region 3-5增补操作票提交时填入计划时间域
        /// <summary>
        /// 方法6-增补操作票提交时填入计划时间域
        /// </summary>
        /// <param name="strBillNo">操作票号</param>
        public string OP_FillInStartTime(string strBillNo, string strCompanyID)
        {
            string strReturn;

            try
            {
                strReturn = string.Empty;
                if (string.IsNullOrEmpty(strBillNo))
                    return strReturn = (GetGlobalResourceObject("OperTicket.cs", "OT_OrNoEmpty") as string);   //操作票为空

                OP_OP_TK _op_op_tk_One = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strBillNo && a.COMPANY_ID == strCompanyID);
                if (_op_op_tk_One == null)
                    return strReturn = (GetGlobalResourceObject("OperTicket.cs", "OT_NoNotExist") as string).FormatWith(strBillNo);
                // Sets the planned start OP_VF_DT to now on every call, replacing any earlier
                // value.
                _op_op_tk_One.OP_VF_DT = System.DateTime.Now;

                _OP_OP_TK_Service.Update(_op_op_tk_One, true);
                return strReturn;
            }
            catch (Exception ex)
            {
                return strReturn = ex.Message;
            }
        }
        #endregion

        #region 3-6执行时间填入
        /// <summary>
        /// 方法6-执行时间填入
        /// </summary>
        /// <param name="strBillNo">操作票号</param>
        public string OP_UpdateZZTime(string strBillNo, string strCompanyID, string Account)
        {
            string strReturn;
            try
            {
                strReturn = string.Empty;
                if (string.IsNullOrEmpty(strBillNo))
                    return strReturn = GetGlobalResourceObject("OperTicket.cs", "OT_OrNoEmpty") as string;   //操作票为空

                OP_OP_TK _op_op_tk_One = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strBillNo && a.COMPANY_ID == strCompanyID);
                if (_op_op_tk_One == null)
                    return strReturn = (GetGlobalResourceObject("OperTicket.cs", "OT_NoNotExist") as string).FormatWith(strBillNo);
                // Stamps the time and records Account as the ZZ person, with no duplicate check.
                _op_op_tk_One.OP_ZZ_DT = System.DateTime.Now;
                _op_op_tk_One.OP_ZZ_ID = Account;
                _OP_OP_TK_Service.Update(_op_op_tk_One, true);
                return strReturn;
            }
            catch (Exception ex)
            {
                return strReturn = ex.Message;
            }
        }

        /// <summary>
        /// Writes nothing. It loads the ticket and checks that the four role ids already stored are
        /// all different, returning the localized duplicate message if they are not.
        /// </summary>
        public string OP_UpdateZZTime_SJA(string strBillNo, string strCompanyID, string Account)
        {
            string strReturn;
            try
            {
                strReturn = string.Empty;
                if (string.IsNullOrEmpty(strBillNo))
                    return strReturn = GetGlobalResourceObject("OperTicket.cs", "OT_OrNoEmpty") as string;   //操作票为空

                OP_OP_TK _op_op_tk_One = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strBillNo && a.COMPANY_ID == strCompanyID);
                if (_op_op_tk_One == null)
                    return strReturn = (GetGlobalResourceObject("OperTicket.cs", "OT_NoNotExist") as string).FormatWith(strBillNo);

                //判断重复
                List<string> UserList = new List<string>();         //人员
                string strOP_DO_ID = _op_op_tk_One.OP_DO_ID;
                if (!string.IsNullOrEmpty(strOP_DO_ID))
                {
                    UserList.Add(strOP_DO_ID);
                }
                string strOP_ZB_ID = _op_op_tk_One.OP_ZB_ID;
                if (!string.IsNullOrEmpty(strOP_ZB_ID))
                {
                    UserList.Add(strOP_ZB_ID);
                }
                string strOP_JH_ID = _op_op_tk_One.OP_JH_ID;
                if (!string.IsNullOrEmpty(strOP_JH_ID))
                {
                    UserList.Add(strOP_JH_ID);
                }
                string strOP_ZZ_ID = _op_op_tk_One.OP_ZZ_ID;
                if (!string.IsNullOrEmpty(strOP_ZZ_ID))
                {
                    UserList.Add(strOP_ZZ_ID);
                }
                // Same duplicate rule as OP_CheckPerson, applied to the stored ticket. The message
                // is returned without throwing, and nothing is saved in either case.
                IEnumerable<string> _multiList = UserList.GroupBy(data => data).Where(g => g.Count() > 1).Select(g => g.Key);
                if (_multiList != null && _multiList.Count() > 0)
                {
                    strReturn = GetGlobalResourceObject("OperTicket.cs", "OT_SamePerson") as string;
                }
                return strReturn;
            }
            catch (Exception ex)
            {
                return strReturn = ex.Message;
            }
        }
        #endregion

        #region 3-7变更操作人人员填入
        /// <summary>
        /// 方法6-变更操作人人员填入
        /// </summary>
        /// <param name="strBillNo">操作票号</param>
        public string OP_UpdateJHUser(string strBillNo, string strCompanyID, string Account)
        {
            string strReturn;
            try
            {
                strReturn = string.Empty;
                if (string.IsNullOrEmpty(strBillNo))
                    return strReturn = GetGlobalResourceObject("OperTicket.cs", "OT_OrNoEmpty") as string;   //操作票为空

                OP_OP_TK _op_op_tk_One = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strBillNo && a.COMPANY_ID == strCompanyID);
                if (_op_op_tk_One == null)
                    return strReturn = (GetGlobalResourceObject("OperTicket.cs", "OT_NoNotExist") as string).FormatWith(strBillNo);

                // Writes Account into OP_JH_ID with no duplicate check; OP_UpdateJHUser_SJA is the
                // variant that checks.
                _op_op_tk_One.OP_JH_ID = Account;
                _OP_OP_TK_Service.Update(_op_op_tk_One, true);
                return strReturn;
            }
            catch (Exception ex)
            {
                return strReturn = ex.Message;
            }
        }

        /// <summary>
        /// Checking variant of OP_UpdateJHUser. The new Account is compared with the DO, ZB and ZZ
        /// ids, but not with the JH id it replaces, and is saved only when no id repeats.
        /// </summary>
        public string OP_UpdateJHUser_SJA(string strBillNo, string strCompanyID, string Account)
        {
            string strReturn;
            try
            {
                strReturn = string.Empty;
                if (string.IsNullOrEmpty(strBillNo))
                    return strReturn = GetGlobalResourceObject("OperTicket.cs", "OT_OrNoEmpty") as string;   //操作票为空

                OP_OP_TK _op_op_tk_One = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strBillNo && a.COMPANY_ID == strCompanyID);
                if (_op_op_tk_One == null)
                    return strReturn = (GetGlobalResourceObject("OperTicket.cs", "OT_NoNotExist") as string).FormatWith(strBillNo);

                    //判断重复
                    List<string> UserList = new List<string>();         //人员
                    string strOP_DO_ID = _op_op_tk_One.OP_DO_ID;
                    if (!string.IsNullOrEmpty(strOP_DO_ID))
                    {
                        UserList.Add(strOP_DO_ID);
                    }
                    string strOP_ZB_ID = _op_op_tk_One.OP_ZB_ID;
                    if (!string.IsNullOrEmpty(strOP_ZB_ID))
                    {
                        UserList.Add(strOP_ZB_ID);
                    }
                    string strOP_ZZ_ID = _op_op_tk_One.OP_ZZ_ID;
                    if (!string.IsNullOrEmpty(strOP_ZZ_ID))
                    {
                        UserList.Add(strOP_ZZ_ID);
                    }
                    // Account is always added. Example: Account "u3" with OP_ZB_ID "u3" returns
                    // the duplicate message and leaves OP_JH_ID unchanged.
                    UserList.Add(Account);
                    IEnumerable<string> _multiList = UserList.GroupBy(data => data).Where(g => g.Count() > 1).Select(g => g.Key);
                    if (_multiList != null && _multiList.Count() > 0)
                    {
                        strReturn = GetGlobalResourceObject("OperTicket.cs", "OT_SamePerson") as string;
                    }
                    else
                    {
                        _op_op_tk_One.OP_JH_ID = Account;
                        _OP_OP_TK_Service.Update(_op_op_tk_One, true);
                    }

                return strReturn;
            }
            catch (Exception ex)
            {
                return strReturn = ex.Message;
            }
        }
        #endregion

        #region 3-8负责人增补操作票提交时填入
        /// <summary>
        /// 方法6-负责人增补操作票提交时填入
        /// </summary>
        /// <param name="strBillNo">操作票号</param>
        public string OP_UpdateZBUser(string strBillNo, string strCompanyID, string Account)
        {
            string strReturn;
            try
            {
                strReturn = string.Empty;
                if (string.IsNullOrEmpty(strBillNo))
                    return strReturn = GetGlobalResourceObject("OperTicket.cs", "OT_OrNoEmpty") as string;   //操作票为空

                OP_OP_TK _op_op_tk_One = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strBillNo && a.COMPANY_ID == strCompanyID);
                if (_op_op_tk_One == null)
                    return strReturn = (GetGlobalResourceObject("OperTicket.cs", "OT_NoNotExist") as string).FormatWith(strBillNo);

                // Writes Account into OP_ZB_ID with no duplicate check.
                _op_op_tk_One.OP_ZB_ID = Account;
                _OP_OP_TK_Service.Update(_op_op_tk_One, true);
                return strReturn;
            }
            catch (Exception ex)
            {
                return strReturn = ex.Message;
            }
        }
        /// <summary>
        /// 方法6-方法增补操作票提交时填入
        /// </summary>
        /// <param name="strBillNo">操作票号</param>
        public string OP_UpdateFLUser(string strBillNo, string strCompanyID, string Account)
        {
            string strReturn;
            try
            {
                strReturn = string.Empty;
                if (string.IsNullOrEmpty(strBillNo))
                    return strReturn = GetGlobalResourceObject("OperTicket.cs", "OT_OrNoEmpty") as string;   //操作票为空

                OP_OP_TK _op_op_tk_One = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strBillNo && a.COMPANY_ID == strCompanyID);
                if (_op_op_tk_One == null)
                    return strReturn = (GetGlobalResourceObject("OperTicket.cs", "OT_NoNotExist") as string).FormatWith(strBillNo);

                // Writes Account into OP_FL_ID. This field is not part of any duplicate check in
                // this class.
                _op_op_tk_One.OP_FL_ID = Account;
                _OP_OP_TK_Service.Update(_op_op_tk_One, true);
                return strReturn;
            }
            catch (Exception ex)
            {
                return strReturn = ex.Message;
            }
        }

        /// <summary>
        /// Checking variant of OP_UpdateZBUser. Account is compared with the DO, JH and ZZ ids,
        /// leaving out the ZB id it replaces, and is saved only when none repeats.
        /// </summary>
        public string OP_UpdateZBUser_SJA(string strBillNo, string strCompanyID, string Account)
        {
            string strReturn;
            try
            {
                strReturn = string.Empty;
                if (string.IsNullOrEmpty(strBillNo))
                    return strReturn = GetGlobalResourceObject("OperTicket.cs", "OT_OrNoEmpty") as string;   //操作票为空

                OP_OP_TK _op_op_tk_One = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strBillNo && a.COMPANY_ID == strCompanyID);
                if (_op_op_tk_One == null)
                    return strReturn = (GetGlobalResourceObject("OperTicket.cs", "OT_NoNotExist") as string).FormatWith(strBillNo);

                //判断重复
                List<string> UserList = new List<string>();         //人员
                string strOP_DO_ID = _op_op_tk_One.OP_DO_ID;
                if (!string.IsNullOrEmpty(strOP_DO_ID))
                {
                    UserList.Add(strOP_DO_ID);
                }
                string strOP_JH_ID = _op_op_tk_One.OP_JH_ID;
                if (!string.IsNullOrEmpty(strOP_JH_ID))
                {
                    UserList.Add(strOP_JH_ID);
                }
                string strOP_ZZ_ID = _op_op_tk_One.OP_ZZ_ID;
                if (!string.IsNullOrEmpty(strOP_ZZ_ID))
                {
                    UserList.Add(strOP_ZZ_ID);
                }
                UserList.Add(Account);
                IEnumerable<string> _multiList = UserList.GroupBy(data => data).Where(g => g.Count() > 1).Select(g => g.Key);
                if (_multiList != null && _multiList.Count() > 0)
                {
                    return strReturn = GetGlobalResourceObject("OperTicket.cs", "OT_SamePerson") as string;
                }
                else
                {
                    _op_op_tk_One.OP_ZB_ID = Account;
                    _OP_OP_TK_Service.Update(_op_op_tk_One, true);
                }

                return strReturn;
            }
            catch (Exception ex)
            {
                return strReturn = ex.Message;
            }
        }
        #endregion

        #region 3-9变更操作人提交时修改变更次数
        /// <summary>
        /// 方法6-变更操作人提交，修改变更次数
        /// </summary>
        /// <param name="strBillNo">操作票号</param>
        public string OP_UpdateChangeNumber(string strBillNo, string strCompanyID, string Account)
        {
            string strReturn;
            try
            {
                // There is no empty-number guard here; the lookup alone decides whether the ticket
                // exists.
                strReturn = string.Empty;
                OP_OP_TK _op_op_tk_One = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strBillNo && a.COMPANY_ID == strCompanyID);
                if (_op_op_tk_One == null)
                    return strReturn = (GetGlobalResourceObject("OperTicket.cs", "OT_NoNotExist") as string).FormatWith(strBillNo);
                // This pairs with the limit of three checked in OP_ChangeOperator. A new ticket's
                // count is 0.
                _op_op_tk_One.OP_OP_CH = _op_op_tk_One.OP_OP_CH + 1;
                _OP_OP_TK_Service.Update(_op_op_tk_One, true);
                return strReturn;
            }
            catch (Exception ex)
            {
                return strReturn = ex.Message;
            }
        }
        #endregion

        #region 3-10操作票未下载不能提交

        /// <summary>
        /// 方法6-操作票未下载不能提交--并验证设备当前状态
        /// </summary>
        /// <returns></returns>
        public string OP_Before_Download(string strBillno, string Company_ID)
        {
            // This method has no try block, so any exception here reaches the caller. The chain
            // runs from the instructions to their equipment numbers, then to the LK_IC_IS links
            // whose IC_IS_PO_NO is one of those numbers, then to the SA_SA_IC records those links
            // point to.
            IList<LK_OP_CMD> _LK_OP_CMD_List = SC<LK_OP_CMD_Service>.I.GetList(o => o.OP_OP_ID == strBillno);
            List<string> listCMD_EQ = _LK_OP_CMD_List.Select(l => l.EQ_MA_NO_P).ToList();
            // Only this service is built with the company id; the instruction and SA_SA_IC lookups
            // are not scoped by company.
            IList<LK_IC_IS> _LK_IC_IS_List = new LK_IC_IS_Service(Company_ID).GetList(o => listCMD_EQ.Contains(o.IC_IS_PO_NO));
            List<string> listIC = _LK_IC_IS_List.Select(l => l.IC_IS_IC_NO).ToList();
            IList<SA_SA_IC> _SA_SA_IC_List = SC<SA_SA_IC_Service>.I.GetList(o => listIC.Contains(o.SA_IC_NO_P));
            string strReturn = "";

            // Messages for all instructions accumulate in one string, and an empty string means
            // the step may proceed.
            foreach (var item in _LK_OP_CMD_List)
            {
                // For this instruction's equipment, each link is joined with its SA_SA_IC record
                // through IC_IS_IC_NO, and links with no matching record drop out. Each row
                // carries the record's company and state plus the link's IC_FR_ST and IC_IS_ST.
                var _IC_OP_CMD_List = (from l in _LK_IC_IS_List
                                       join c in _SA_SA_IC_List
                                       on l.IC_IS_IC_NO equals c.SA_IC_NO_P into lc
                                       from lcc in lc.Distinct()
                                       where l.IC_IS_PO_NO == item.EQ_MA_NO_P
                                       select new { IC_IS_NO = lcc.SA_IC_NO_P, lcc.COMPANY_ID, lcc.SA_IC_ST, EQ_MA_NO_P = l.IC_IS_PO_NO, EQ_FR_ST = l.IC_FR_ST, EQ_ST_ST = l.IC_IS_ST }).ToList();

                if (_IC_OP_CMD_List.Count > 0)
                {
                    foreach (var item_ic in _IC_OP_CMD_List)
                    {
                        bool bl = false;
                        // Helper.OP_Phone_ICST classifies the record's state for its company. A
                        // null result becomes "" and falls to default.
                        switch (Helper.OP_Phone_ICST(item_ic.COMPANY_ID, item_ic.SA_IC_ST + "") + "")
                        {
                            case "1":
                                // Inside a switch, continue moves on to the next joined row of the
                                // enclosing foreach, so rows of class "1" are skipped without any
                                // check.
                                continue;
                            case "2":
                                // Class "2": the instruction's target state must equal either
                                // IC_FR_ST or IC_IS_ST of the link. Example: target "3" with
                                // IC_FR_ST "3" passes. Target "3" with "1" and "2" adds a message
                                // naming the instruction, its target state, the record number and
                                // the IC_FR_ST state.
                                if (item_ic.EQ_FR_ST == item.EQ_TO_ST || item_ic.EQ_ST_ST == item.EQ_TO_ST) { bl = true; }
                                if (!bl)
                                    strReturn = strReturn + (GetGlobalResourceObject("OperTicket.cs", "OT_Instr") as string) + item.OP_CMD_ID + ",“" + item.OP_CMD_DE + "”," + (GetGlobalResourceObject("OperTicket.cs", "OT_TargetSt") as string) + SC<LU_GN_ST_Service>.I.GetEQ_ST_DE(item.EQ_TO_ST, item_ic.COMPANY_ID) + (GetGlobalResourceObject("OperTicket.cs", "OT_ICIsoPoint") as string)
                                    + item_ic.IC_IS_NO + (GetGlobalResourceObject("OperTicket.cs", "OT_OriSt") as string) + SC<LU_GN_ST_Service>.I.GetEQ_ST_DE(item_ic.EQ_FR_ST, item_ic.COMPANY_ID) + (GetGlobalResourceObject("OperTicket.cs", "OT_Atypism") as string);
                                break;
                            default:
                                //完工状态验证设备当前状态
                                if (Helper.PE_Check_FZ_ST(Company_ID, "OP_Phone_ICWC").Contains(item_ic.SA_IC_ST + ""))
                                {
                                    // Other classes: only when the record's state is in the
                                    // company's "OP_Phone_ICWC" list is the equipment's current
                                    // state read. It is compared as text with the instruction's
                                    // target, and a mismatch adds a message showing both state
                                    // descriptions.
                                    CM_EQ_MA eq_ma_one = SC<CM_EQ_MA_Service>.I.GetOne(o => o.COMPANY_ID == Company_ID && o.EQ_MA_NO_P == item.EQ_MA_NO_P);
                                    if (eq_ma_one.EQ_MA_EL_ST + "" != item.EQ_TO_ST)
                                        strReturn = strReturn + (GetGlobalResourceObject("OperTicket.cs", "OT_Instr") as string) + item.OP_CMD_ID + ",“" + item.OP_CMD_DE + "”," + (GetGlobalResourceObject("OperTicket.cs", "OT_TargetSt") as string) + SC<LU_GN_ST_Service>.I.GetEQ_ST_DE(item.EQ_TO_ST, item_ic.COMPANY_ID) + (GetGlobalResourceObject("OperTicket.cs", "OT_NowSt") as string) + SC<LU_GN_ST_Service>.I.GetEQ_ST_DE(eq_ma_one.EQ_MA_EL_ST + "", item_ic.COMPANY_ID) + (GetGlobalResourceObject("OperTicket.cs", "OT_Atypism") as string);
                                }
                                break;
                        }

                    }
                }
            }

            return strReturn;
        }

        #endregion

        #region 3-11操作人完成操作时填入结束时间

        /// <summary>
        /// 方法6-操作人完成操作时填入结束时间
        /// </summary>
        /// <param name="strBillNo">操作票号</param>
        public string OP_FillInEndTime(string strBillNo, string strCompanyID)
        {
            string strReturn;
            try
            {
                strReturn = string.Empty;
                if (string.IsNullOrEmpty(strBillNo))
                    return strReturn = GetGlobalResourceObject("OperTicket.cs", "OT_OrNoEmpty") as string;   //操作票为空

                OP_OP_TK _op_op_tk_one = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strBillNo && a.COMPANY_ID == strCompanyID);
                if (_op_op_tk_one == null)
                    return strReturn = (GetGlobalResourceObject("OperTicket.cs", "OT_NoNotExist") as string).FormatWith(strBillNo);

                // Stamps the end time OP_VT_DT with now, replacing any earlier value.
                _op_op_tk_one.OP_VT_DT = System.DateTime.Now;
                _OP_OP_TK_Service.Update(_op_op_tk_one, true);
                return strReturn;
            }
            catch (Exception ex)
            {
                return strReturn = ex.Message;
            }
        }
        #endregion

        #region 3-12操作人完成操作增加交接班日志记录
        /// <summary>
        /// 操作人完成操作增加交接班日志记录
        /// </summary>
        public string AddDutyLog(string strBillNo, string strCompanyID)
        {
            string strResult = "";
            try
            {
                // The lookup is scoped by company; an unknown ticket writes nothing and returns
                // "".
                OP_OP_TK _op_op_tk_Model = _OP_OP_TK_Service.GetOne(o => o.OP_OP_ID == strBillNo && o.COMPANY_ID == strCompanyID);
                if (_op_op_tk_Model != null)
                {
                    // Value written to re_event of each log row.
                    string str = "066";//专业类型
                   
                    string strEQ_NM = "";//设备名称
                    BrateRex.Qx.Module.Common.Service.CM_EQ_MA_Service _CM_EQ_MA_Service = SC<BrateRex.Qx.Module.Common.Service.CM_EQ_MA_Service>.I;
                    // The equipment name comes from the ticket's OP_EQ_NO, looked up in the
                    // logged-in user's company rather than strCompanyID; it stays empty when
                    // nothing is found.
                    CM_EQ_MA _CM_EQ_MA_one = _CM_EQ_MA_Service.GetOne(_op_op_tk_Model.OP_EQ_NO, LoginInfo.CompanyCode);
                    if (_CM_EQ_MA_one != null)
                    {
                        strEQ_NM = _CM_EQ_MA_one.EQ_MA_DE;
                    }
                    string strContent = "操作票：发出 " + strBillNo + " " + strEQ_NM + " " + _op_op_tk_Model.OP_OP_NM;//日志内容
                    // Single quotes are doubled because the text goes inside SQL string literals
                    // below; the user id and shift code get the same treatment.
                    strContent = strContent.Replace("'", "''");
                    string strUserId = (LoginInfo.UserId + "").Replace("'", "''");

                    // Unit code from TmCode; for example, unit "3" gives "03". An unmapped unit
                    // gives "", and in Oracle, whose syntax (rownum, TO_DATE) these statements
                    // use, '' is null, so no type matches and no row is written.
                    string strUnit = TmCode(_op_op_tk_Model.OP_OP_JZ);//对应机组
                    string strTYSql = "select u.ty_no from lu_retype u where u.ty_unit ='" + strUnit + "'";//专业类型
                    //专业类型
                    DataSet ds_ty = DBHelper.QueryToDataSet(strTYSql);

                    // One log row is written for each type found for the unit. With no types,
                    // nothing is written and "" is returned.
                    foreach (DataRow item in ds_ty.Tables[0].Rows)
                    {
                        // Picks the single highest si_code for this type: the inner query sorts
                        // descending, and rownum = 1 keeps the first row.
                        string strShift = "select * from (select s.si_code from c_shiftinfo s  where s.si_retype='" + item[0].ToString().Replace("'", "''") + "' order by s.si_code desc) a where rownum=1";
                        //班次
                        DataSet ds_shift = DBHelper.QueryToDataSet(strShift);
                        // A type with no shift rows is skipped.
                        if (ds_shift.Tables[0].Rows.Count > 0)
                        {
                            DataRow dr = ds_shift.Tables[0].Rows[0];
                            //增加交接班日志记录
                            string strSql = "INSERT INTO C_RECORD(re_sicode,re_type,re_content,re_time,re_raiser,re_raisetime,re_unit,re_event,re_isauto,re_isrep,re_lkover,re_company,sy_ib,sy_is,sy_ub,sy_us,deleteflag,re_top) values ('" + dr[0].ToString().Replace("'", "''") + "',0,'" + strContent + "',TO_DATE('" + DateTime.Now + "','yyyy-mm-dd hh24:mi:ss'),'" + strUserId + "',TO_DATE('" + DateTime.Now + "','yyyy-mm-dd hh24:mi:ss'),'" + strUnit + "','" + str + "',0,0,0,'SJA','" + strUserId + "',TO_DATE('" + DateTime.Now + "','yyyy-mm-dd hh24:mi:ss'),'" + strUserId + "',TO_DATE('" + DateTime.Now + "','yyyy-mm-dd hh24:mi:ss'),0,0)";
                            // The timestamps are DateTime.Now as text in the server's culture, so
                            // that text must fit the yyyy-mm-dd hh24:mi:ss mask given to TO_DATE.
                            // strResult keeps only the result of the last insert.
                            strResult = DBHelper.UpdataToDatabase(strSql);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                strResult = ex.Message;
            }
            return strResult;
        }
        /// <summary>
        /// 操作完成添加日志操作
        /// </summary>
        public string AddEndDutyLog(string strBillNo, string strCompanyID)
        {
            string strResult = "";
            try
            {
                OP_OP_TK _op_op_tk_Model = _OP_OP_TK_Service.GetOne(o => o.OP_OP_ID == strBillNo && o.COMPANY_ID == strCompanyID);
                if (_op_op_tk_Model != null)
                {
                    string str = "066";//专业类型

                    string strEQ_NM = "";//设备名称
                    BrateRex.Qx.Module.Common.Service.CM_EQ_MA_Service _CM_EQ_MA_Service = SC<BrateRex.Qx.Module.Common.Service.CM_EQ_MA_Service>.I;
                    CM_EQ_MA _CM_EQ_MA_one = _CM_EQ_MA_Service.GetOne(_op_op_tk_Model.OP_EQ_NO, LoginInfo.CompanyCode);
                    if (_CM_EQ_MA_one != null)
                    {
                        strEQ_NM = _CM_EQ_MA_one.EQ_MA_DE;
                    }
                    // Same flow as AddDutyLog, including the unit, type and shift lookups; only
                    // this log text differs.
                    string strContent = "操作票：执行 " + strBillNo + " " + strEQ_NM + " " + _op_op_tk_Model.OP_OP_NM + " 完毕。";//日志内容
                    strContent = strContent.Replace("'", "''");
                    string strUserId = (LoginInfo.UserId + "").Replace("'", "''");

                    string strUnit = TmCode(_op_op_tk_Model.OP_OP_JZ);//对应机组
                    string strTYSql = "select u.ty_no from lu_retype u where u.ty_unit ='" + strUnit + "'";//专业类型
                    //专业类型
                    DataSet ds_ty = DBHelper.QueryToDataSet(strTYSql);

                    foreach (DataRow item in ds_ty.Tables[0].Rows)
                    {
                        string strShift = "select * from (select s.si_code from c_shiftinfo s  where s.si_retype='" + item[0].ToString().Replace("'", "''") + "' order by s.si_code desc) a where rownum=1";
                        //班次
                        DataSet ds_shift = DBHelper.QueryToDataSet(strShift);
                        if (ds_shift.Tables[0].Rows.Count > 0)
                        {
                            DataRow dr = ds_shift.Tables[0].Rows[0];
                            //增加交接班日志记录
                            string strSql = "INSERT INTO C_RECORD(re_sicode,re_type,re_content,re_time,re_raiser,re_raisetime,re_unit,re_event,re_isauto,re_isrep,re_lkover,re_company,sy_ib,sy_is,sy_ub,sy_us,deleteflag,re_top) values ('" + dr[0].ToString().Replace("'", "''") + "',0,'" + strContent + "',TO_DATE('" + DateTime.Now + "','yyyy-mm-dd hh24:mi:ss'),'" + strUserId + "',TO_DATE('" + DateTime.Now + "','yyyy-mm-dd hh24:mi:ss'),'" + strUnit + "','" + str + "',0,0,0,'SJA','" + strUserId + "',TO_DATE('" + DateTime.Now + "','yyyy-mm-dd hh24:mi:ss'),'" + strUserId + "',TO_DATE('" + DateTime.Now + "','yyyy-mm-dd hh24:mi:ss'),0,0)";
                            strResult = DBHelper.UpdataToDatabase(strSql);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                strResult = ex.Message;
            }
            return strResult;
        }
        /// <summary>
        /// Maps a one-digit unit code to the code used in lu_retype and C_RECORD. "1" to "7" are
        /// zero-padded, "0" gives "08", "8" gives "13" and "9" gives "14". Anything else, null
        /// included, gives "".
        /// </summary>
        public string TmCode(string sCode)
        {
            string strResult = "";
            switch (sCode)
            {
                case "0":
                    strResult = "08";
                    break;
                case "1":
                    strResult = "01";
                    break;
                case "2":
                    strResult = "02";
                    break;
                case "3":
                    strResult = "03";
                    break;
                case "4":
                    strResult = "04";
                    break;
                case "5":
                    strResult = "05";
                    break;
                case "6":
                    strResult = "06";
                    break;
                case "7":
                    strResult = "07";
                    break;
                case "8":
                    strResult = "13";
                    break;
                case "9":
                    strResult = "14";
                    break;
            }
            return strResult;
        }
        #endregion
         
        #region 3-13操作人责任人变更前核查
        /// <summary>
        /// 操作人责任人变更前核查
        /// </summary>
        public string OP_OperatorStatus(string strBillNo, string strCompanyID)
        {
            string strReturn = string.Empty;
            if (string.IsNullOrEmpty(strBillNo)) return strReturn;
            try
            {
                OP_OP_TK _op_op_tk_One = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strBillNo && a.COMPANY_ID == strCompanyID);
                if (_op_op_tk_One == null)
                    return strReturn = (GetGlobalResourceObject("OperTicket.cs", "OT_SearchNotNo") as string).FormatWith(strBillNo);

                //操作人核查
                if (_op_op_tk_One.OP_DL_ID == 1)
                {
                    // OP_DL_ID equal to 1 blocks the change with a literal message; any other
                    // value passes.
                    return strReturn = "操作票已手机端下载，必须上传后才可变更负责人！";
                }
            }
            catch (Exception ex)
            {
                return strReturn = ex.Message;
            }
            return strReturn;
        }
        #endregion

        #region 3-14检查指令是否为空
        /// <summary>
        /// 检查指令是否为空
        /// </summary>
        public string OP_CheckCMD(string strBillNo, string strCompanyID)
        {
            string strResult;

            try
            {
                strResult = string.Empty;
                if (string.IsNullOrEmpty(strBillNo))
                    return strResult = GetGlobalResourceObject("OperTicket.cs", "OT_OrNoEmpty") as string;   //操作票为空

                // Counts instructions for this ticket and company. Zero blocks with a literal
                // message; one or more passes with "".
                int CMD_Count = _LK_OP_CMD_Service.GetCount(o => o.OP_OP_ID == strBillNo && o.COMPANY_ID == strCompanyID);
                if (CMD_Count == 0)
                {
                    strResult = "未填写操作指令，请填写完整操作指令！";
                }
                return strResult;
            }
            catch (Exception ex)
            {
                return strResult = ex.Message;
            }
        }
        #endregion
        #endregion

        #region 21.判断操作票生成操作票编号时机组是否为空
        /// <summary>
        /// 方法6-判断操作票生成操作票编号时机组是否为空
        /// </summary>
        /// <param name="BusinessID">单号</param>
        /// <param name="strCompanyID">公司ID</param>
        public string CreateOperTicketNoByJZType(string BusinessID, string strCompanyID)
        {
            BrateRex.Qx.Sys.BLL.S_AutoCode s_auto = new BrateRex.Qx.Sys.BLL.S_AutoCode();       //自动编码生成器
            // No try block and no empty-number guard. An unknown ticket returns "" and changes
            // nothing.
            OP_OP_TK _OP_Model = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == BusinessID);
            if (_OP_Model != null)
            {
                // The unit must be filled, then the type, each with its own literal message.
                if (string.IsNullOrEmpty(_OP_Model.OP_OP_JZ))
                {
                    return "生成操作票编号时机组不能为空！";
                }
                else if (string.IsNullOrEmpty(_OP_Model.OP_TY_ID))
                {
                    return "生成操作票编号时操作票类型不能为空！";
                }
                else if (string.IsNullOrEmpty(_OP_Model.OP_OP_YX_ID))
                {
                    // A number is assigned only while OP_OP_YX_ID is empty; a ticket that already
                    // has one returns "" unchanged.
                    string strPref = "";//前缀
                    // Type "R" gets the prefix "R"; every other type gets "D".
                    if (_OP_Model.OP_TY_ID != "R")
                    {
                        strPref = "D";
                    }
                    else
                    {
                        strPref = "R";
                    }
                    strPref = strPref + _OP_Model.OP_OP_JZ;

                    // The sequence number is the count of all numbered tickets in the company,
                    // across types and units, plus one. Example: type "R", unit "2" and 14
                    // numbered tickets give "R2-15".
                    int intCount = _OP_OP_TK_Service.GetCount(o => o.COMPANY_ID == strCompanyID && o.OP_OP_YX_ID != null);
                    strPref = strPref + "-" + ( intCount+ 1);

                    _OP_Model.OP_OP_YX_ID = strPref;
                    _OP_OP_TK_Service.Update(_OP_Model, true);
                    return string.Empty;
                }
                return string.Empty;
            }
            return string.Empty;
        }
        #endregion

        #region 6-1.设置单号子流程节点及用户
        /// <summary>
        /// 设置单号子流程节点及用户
        /// </summary>
        public string SetAppUserWithOP(string EntityID, string BusinessID, string NextNodeID, string CompanyID)
        {
            string strResult = string.Empty;
            try
            {
                string strPeCo = string.Empty;
                IList<C_USER> _C_USER_List = null;   //角色下用户
                string strRollID = string.Empty;        //角色ID
                // Same node lookup as GetZYUserForWorkFlow: roles come from GN_AP_RL, and the
                // company comes from SYS_ID when none was passed.
                LU_GN_ST _LU_GN_ST = SC<LU_GN_STBLL>.I.GetWorkFlowNodeInfo(EntityID, BusinessID, NextNodeID);
                if (_LU_GN_ST != null)
                {
                    strRollID = _LU_GN_ST.GN_AP_RL;
                    if (string.IsNullOrEmpty(CompanyID))
                    {
                        CompanyID = _LU_GN_ST.SYS_ID;
                    }
                }
                _C_USER_List = GetUserListWithJueShe(strRollID, CompanyID);

                // Only the "PE_OperTicket" entity yields a ticket number. For any other entity
                // strPeCo stays empty and the method returns "".
                switch (EntityID)
                {
                    case "PE_OperTicket":
                        strPeCo = BusinessID;
                        break;
                }

                IList<string> SB_User = new List<string>();
                if (!string.IsNullOrEmpty(strPeCo))
                {
                    OP_OP_TK _op_op_tk_One = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strPeCo);
                    if (_op_op_tk_One != null)
                    {
                        // The ticket's OP_OP_XK value becomes the single role filter.
                        if (!string.IsNullOrEmpty(_op_op_tk_One.OP_OP_XK))
                        {
                            string SB_ID = _op_op_tk_One.OP_OP_XK;
                            SB_User.Add(SB_ID);
                        }
                    }
                }

                // With the filter, only candidate rows whose role id equals OP_OP_XK are kept, so
                // users without a role link are excluded. With no filter, the method returns ""
                // rather than every role user.
                if (SB_User.Count > 0)
                {
                    strResult = GroupByUserAllWithUS_ST(_C_USER_List, CompanyID, SB_User, null);
                }
                else
                {
                    return string.Empty;
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
            return strResult;
        }
        #endregion

        #region 8.获取专业组下处理人
        /// <summary>
        /// 获取专业组下处理人
        /// </summary>
        /// <param name="strGroups">角色分配给的人</param>
        /// <param name="strCompanyID">公司ID</param>
        public IList<C_USER> GetUserListWithJueShe(string strGroups, string strCompanyID)
        {
            IList<C_USER> _C_USER_List = null;
            try
            {
                // Empty or whitespace-only role text returns null, not an empty list.
                if (string.IsNullOrWhiteSpace(strGroups))
                {
                    return null;  //汇报领导为空
                }
                // Example: "12,,15" becomes {12, 15} because empty entries are removed. "12,a"
                // makes decimal.Parse throw, and the catch returns null.
                decimal[] strGroup = strGroups.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(decimal.Parse).ToArray();

                IList<C_USER> _C_USER_ListTemp = SC<C_USER_Service>.I.GetUserListByGroups(strGroup, strCompanyID);
                // No users gives null; otherwise the list is sorted by name.
                _C_USER_List = _C_USER_ListTemp.Count > 0 ? _C_USER_ListTemp.OrderBy(o => o.US_NAME).ToList() : null;
            }
            catch (Exception)
            {
                return null;
            }

            return _C_USER_List;
        }
        /// <summary>
        /// 根据CUser用户集合获取对应用户
        /// </summary>
        /// <param name="UserAll">所有可选用户</param>
        /// <param name="strCompanyID">公司编码</param>
        /// <param name="ROLE_List">条线角色,条线分类</param>
        /// <param name="strBZ_DE">班组</param>
        public string GroupByUserAllWithUS_ST(IList<C_USER> UserAll, string strCompanyID, IList<string> ROLE_List, string strBZ_DE)
        {
            string strResult = string.Empty;
            IList<SubUser> UserListGroup = new List<SubUser>();
            // A null user list skips everything and serializes an empty list, "[]".
            if (UserAll != null)
            {
                IEnumerable<C_USER> _C_USERAll = UserAll.Distinct();
                IList<LU_PE_RO> UserInfo_Group = null;
                LU_PE_RO_Service _un_pe_ro_Service = new LU_PE_RO_Service();
                // Role catalog for the company. It supplies each group's display name PE_RO_DE and
                // its ORDER_ID.
                UserInfo_Group = _un_pe_ro_Service.GetList(p => p.COMPANYID == strCompanyID);
                IList<ObjUS_RO_Info> newUserList_Group = new List<ObjUS_RO_Info>();
                if (_C_USERAll != null)
                {
                    // All user-to-role links of the company with both ids filled, loaded once and
                    // then searched for each user.
                    IList<LK_US_ST> _LK_US_ST_List = _LK_US_ST_Service.GetList(a => a.US_ST_ST_ID != null && a.US_ST_US_ID != null && a.COMPANYID == strCompanyID);
                    foreach (C_USER userOne in _C_USERAll)
                    {
                        bool blAdd = true;
                        if (_LK_US_ST_List != null)
                        {
                            // A user with links becomes one row per linked role, and a user with
                            // none becomes one row with a null role. Example: user U1 linked to
                            // roles 5 and 7 yields two rows.
                            IEnumerable<LK_US_ST> _ilk_us_st = _LK_US_ST_List.Where(a => a.US_ST_US_ID == userOne.US_CODE);
                            if (_ilk_us_st != null && _ilk_us_st.Count() > 0)
                            {
                                blAdd = false;
                                foreach (LK_US_ST _st in _ilk_us_st)
                                {
                                    ObjUS_RO_Info newUser = new ObjUS_RO_Info();
                                    newUser.US_ID = userOne.US_CODE;
                                    newUser.US_NM = userOne.US_NAME;
                                    newUser.US_ZYs = userOne.US_PEZY_ID;
                                    newUser.US_ROLE = _st.US_ST_ST_ID;
                                    newUser.US_TM = userOne.US_TM_NM;
                                    newUserList_Group.Add(newUser);
                                }
                            }
                        }
                        if (blAdd)
                        {
                            ObjUS_RO_Info newUser = new ObjUS_RO_Info();
                            newUser.US_ID = userOne.US_CODE;
                            newUser.US_NM = userOne.US_NAME;
                            newUser.US_ZYs = userOne.US_PEZY_ID;
                            newUser.US_ROLE = null;
                            newUser.US_TM = userOne.US_TM_NM;
                            newUserList_Group.Add(newUser);
                        }
                    }
                }
                // Next, rows with a role are joined to the catalog, so a role id missing from the
                // catalog drops its row. Rows with no role go into the group "其他" with ORDER_ID 0.
                newUserList_Group = newUserList_Group == null ? null : newUserList_Group.Distinct().ToList();
                //组装返回值  
                #region 
                //先取出有职务的
                var _ur = from u in newUserList_Group
                          join p in UserInfo_Group
                          on u.US_ROLE equals p.PE_RO_ID
                          where u.US_ROLE != null
                          orderby u.US_NM
                          select new { PE_RO_DE = p.PE_RO_DE, US_PEROLE_ID = u.US_ROLE, US_CODE = u.US_ID, US_NAME = u.US_NM, US_PEZY_ID = u.US_ZYs, US_TM_NM = u.US_TM, ORDER_ID = int.Parse(p.ORDER_ID == null ? "0" : p.ORDER_ID.ToString()) };
                //取出没有职务的(其他)
                var _ur2 = from u in newUserList_Group
                           where u.US_ROLE == null
                           orderby u.US_NM
                           select new { PE_RO_DE = "其他", US_PEROLE_ID = u.US_ROLE, US_CODE = u.US_ID, US_NAME = u.US_NM, US_PEZY_ID = u.US_ZYs, US_TM_NM = u.US_TM, ORDER_ID = 0 };

                // Union and Distinct compare the anonymous rows by all their values, so identical
                // rows collapse to one.
                var _ur_ur2 = _ur.Union(_ur2);

                var _result = _ur_ur2.Distinct();


                //筛选人员角色(如果角色不为空)
                if (_result != null && ROLE_List != null && ROLE_List.FirstOrDefault() != null)
                {
                    // When ROLE_List has a non-null first entry, only rows whose role id is in the
                    // list are kept.
                    _result = _result.Where(a => ROLE_List.Contains(a.US_PEROLE_ID));
                }
                //筛选人员班组
                if (_result != null && !string.IsNullOrEmpty(strBZ_DE))
                {
                    // A non-empty strBZ_DE keeps only users whose team name equals it.
                    _result = _result.Where(a => a.US_TM_NM == strBZ_DE);
                }

                // Ordering by ORDER_ID before grouping fixes the group order. GroupBy keeps the
                // order in which keys first appear, so groups come out by their lowest ORDER_ID,
                // and members keep that order.
                var _GroupByList = _result.OrderBy(g => g.ORDER_ID).GroupBy(g => g.PE_RO_DE).Select(r => r);

                #endregion
                if (_GroupByList != null)
                {
                    foreach (var item in _GroupByList)
                    {
                        SubUser subUserOne = new SubUser();
                        subUserOne.GroupName = item.Key;//岗位名称
                        int intAddCount = 0;//新增人员数
                        StringBuilder strZyone = new StringBuilder();
                        string strZhy = string.Empty;
                        foreach (var itemList in item)
                        {
                            string strZy = string.Empty;
                            if (!string.IsNullOrEmpty(itemList.US_PEZY_ID))
                            {
                                string str = itemList.US_PEZY_ID;
                                // A specialty list "E,M" is shown as "E-M", because commas
                                // separate the fields of one user entry.
                                if (str.IndexOf(',') > 0)
                                {
                                    strZy = str.Replace(',', '-');
                                }
                                else
                                {
                                    strZy = str;
                                }
                            }
                            if (intAddCount == 0)
                            {
                                // Entries take the form "code,name,specialties" and are joined by
                                // "|". Example: U1 Name1 with "E,M" and U2 Name2 with "E" give
                                // "U1,Name1,E-M|U2,Name2,E".
                                subUserOne.AppUsers = itemList.US_CODE.ToString() + "," + itemList.US_NAME + "," + strZy;
                                // The raw specialty ids of all members are collected comma-joined;
                                // GetZyList later removes duplicates and blanks.
                                strZyone.Append(itemList.US_PEZY_ID);
                            }
                            else
                            {
                                subUserOne.AppUsers = subUserOne.AppUsers + "|" + itemList.US_CODE.ToString() + "," + itemList.US_NAME + "," + strZy;
                                strZyone.Append("," + itemList.US_PEZY_ID);
                            }
                            intAddCount++;
                        }
                        if (strZyone != null)
                        {
                            // Turns the group's specialty ids into "id|name" pairs.
                            strZhy = GetZyList(strZyone.ToString());
                        }
                        subUserOne.Specialty = strZhy;
                        UserListGroup.Add(subUserOne);
                    }
                }
            }
            // Each SubUser serializes as an object with GroupName, AppUsers and Specialty.
            strResult = JsonConvert.SerializeObject(UserListGroup);
            return strResult;
        }
        #endregion

        #region 6-流程获取审批人员SetAppUserInfo
        /// <summary>
        /// 工作流获取用户名 取当前登陆的用户
        /// </summary>
        /// <param name="EntityID">实体ID</param>
        /// <param name="BusinessID">业务ID</param>
        /// <param name="NextNodeID">下一个节点的ID</param>
        public string SetAppUserWithLoginUserID(string EntityID, string BusinessID, string NextNodeID, string CompanyID)
        {
            string strResult = string.Empty;
            try
            {
                IList<SubUser> UserListGroup = new List<SubUser>();

                SubUser subUserOne = new SubUser();
                // A single group with an empty name and empty specialty.
                subUserOne.GroupName = "";//岗位名称
                // AppUsers starts null, so the result is "id,name," for the logged-in user. The
                // trailing comma leaves the specialty slot empty in the code,name,specialties
                // format.
                subUserOne.AppUsers = subUserOne.AppUsers + LoginInfo.UserId + "," + LoginInfo.UserName + ",";
                subUserOne.Specialty = "";
                UserListGroup.Add(subUserOne);

                strResult = JsonConvert.SerializeObject(UserListGroup);
                return strResult;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        #endregion

        #region 根据多个专业ID转换为对应的专业名称格式
        /// <summary>
        /// 根据多个专业ID转换为对应的专业名称格式
        /// </summary>
        /// <param name="strZyIds">专业ID</param>
        /// <returns>专业名称</returns>
        private string GetZyList(string strZyIds)
        {
            string strZyName = string.Empty;
            string strZyname = string.Empty;
            BrateRex.Qx.Module.Common.Service.LU_SA_ZY_Service ls_service = SC<BrateRex.Qx.Module.Common.Service.LU_SA_ZY_Service>.I;
            string[] strArrayZy = null;
            if (string.IsNullOrEmpty(strZyIds))
            {
                return strZyName; ;
            }
            // Empty entries are removed, so "E,,M" splits into E and M.
            strArrayZy = strZyIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (strArrayZy == null || strArrayZy.Length == 0)
            {
                return strZyName;
            }

            // Distinct keeps the first occurrence of each id in its original order.
            IEnumerable<string> ListID = strArrayZy.Distinct();
            if (ListID == null)
            {
                return strZyName;
            }
            int na = 0;
            // Names are loaded once for all ids, limited to undeleted rows of the logged-in user's
            // company.
            IList<LU_SA_ZY> _lu_sc_zy_list = ls_service.GetList(z => ListID.Contains(z.LU_CODE) && z.DELETEFLAG == 0 && z.COMPANYID == LoginInfo.CompanyCode);
            foreach (string strZY_ID in ListID)
            {
                if (string.IsNullOrEmpty(strZY_ID))
                {
                    continue;
                }

                // Example: ids E, M and X, where only E and M have names, give "E|nameE,M|nameM",
                // with nameE and nameM being their LU_DESC values.
                LU_SA_ZY lu_sc_zy = _lu_sc_zy_list.Where(z => z.LU_CODE == strZY_ID && z.DELETEFLAG == 0 && z.COMPANYID == LoginInfo.CompanyCode).FirstOrDefault();
                strZyname = string.Empty;
                if (lu_sc_zy != null)
                {
                    strZyname = lu_sc_zy.LU_DESC;
                }
                if (string.IsNullOrEmpty(strZyname))
                {
                    continue;
                }
                // The output format is "id|name,id|name". An id with no name found is skipped and
                // adds no separator.
                if (na == 0)
                {
                    strZyName = strZY_ID + "|" + strZyname;
                }
                else
                {
                    strZyName = strZyName + "," + strZY_ID + "|" + strZyname;
                }
                na++;
            }
            return strZyName;
        }
        #endregion

        #region 18.服役操作票仅生成综合操作票并且关联
        /// <summary>
        /// 方法6-服役操作票仅生成综合操作票
        /// </summary>
        /// <param name="BillNo">单号</param>
        /// <param name="strNextNodeId">下一个节点ID</param>
        /// <param name="strCompanyID">公司ID</param>
        public string Add_OperTicketBook(string BillNo, string strNextNodeId, string strCompanyID)
        {
            string strReturn = string.Empty;
            SA_PE_LI_Service pe_li_service = new SA_PE_LI_Service();
            C_USER_Service cuser_service = new C_USER_Service();

            try
            {
                // An empty number returns the localized message. A ticket not found for this
                // company returns "" without writing anything.
                if (string.IsNullOrEmpty(BillNo))
                    return strReturn = GetGlobalResourceObject("OperTicket.cs", "OT_OrNoEmpty") as string;   //操作票为空

                //找到对应的操作票
                OP_OP_TK _OPone = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == BillNo && a.COMPANY_ID == strCompanyID);
                if (_OPone != null)
                {
                    // Names for the DO, JH and ZB persons; a person who is not found gives an
                    // empty name below.
                    C_USER cuser_do_one = cuser_service.GetOne(o => o.US_CODE == _OPone.OP_DO_ID);
                    C_USER cuser_jh_one = cuser_service.GetOne(o => o.US_CODE == _OPone.OP_JH_ID);
                    C_USER cuser_zb_one = cuser_service.GetOne(o => o.US_CODE == _OPone.OP_ZB_ID);

                    //根据SD_NO判断操作票是否已生成作业票
                    SA_PE_LI _SA_PE_LIone = pe_li_service.GetOne(o => o.SD_NO == _OPone.OP_OP_ID);

                    //不存在作业票
                    if (_SA_PE_LIone == null)
                    {
                        //新建作业票并关联
                        SA_PE_LI _SA_PE_LI_Model = new SA_PE_LI();
                        // Reached only when no record has SD_NO equal to this ticket number. That
                        // lookup is not scoped by company, so a record from any company with this
                        // SD_NO counts as existing.
                        S_AutoCode s_auto = SC<S_AutoCode>.I;
                        // A new linked record draws its own number from the Q_Root_OP_PE_LI
                        // counter, shared by all companies.
                        _SA_PE_LI_Model.SD_ID = s_auto.GetRecNewID("Q_Root_OP_PE_LI", strCompanyID);
                        _SA_PE_LI_Model.SD_NO = _OPone.OP_OP_ID;
                        // SD_GZNO copies the ticket's display number as it is now, and it is set
                        // only at creation.
                        _SA_PE_LI_Model.SD_GZNO = _OPone.OP_OP_YX_ID;
                        if (!string.IsNullOrEmpty(strNextNodeId))
                        {
                            // A non-empty next node id must be an integer, or Convert.ToInt32
                            // throws before Add and nothing is saved. An empty id leaves SD_STATUS
                            // unset.
                            _SA_PE_LI_Model.SD_STATUS = Convert.ToInt32(strNextNodeId);
                        }
                        _SA_PE_LI_Model.SD_KEY_NO = _OPone.OP_RA_NO_P;
                        _SA_PE_LI_Model.SD_TY = _OPone.OP_TY_ID;
                        _SA_PE_LI_Model.SD_TITLE = _OPone.OP_OP_NM;
                        _SA_PE_LI_Model.SD_DT_S = _OPone.OP_VF_DT;
                        _SA_PE_LI_Model.SD_DT_S_E = _OPone.OP_VT_DT;
                        _SA_PE_LI_Model.SD_USERID = LoginInfo.UserId;
                        _SA_PE_LI_Model.SD_DT = System.DateTime.Now;
                        _SA_PE_LI_Model.SD_UNIT = _OPone.OP_OP_JZ;
                        _SA_PE_LI_Model.WO_SD_ROLE = _OPone.OP_OP_XK;
                        _SA_PE_LI_Model.SD_XK_GROUP = _OPone.OP_OP_ZY;
                        _SA_PE_LI_Model.SD_GZFZ_USER = cuser_do_one == null ? "" : cuser_do_one.US_NAME;
                        _SA_PE_LI_Model.SD_QF_USER = cuser_jh_one == null ? "" : cuser_jh_one.US_NAME;
                        _SA_PE_LI_Model.SD_XMFZ_USER = cuser_zb_one == null ? "" : cuser_zb_one.US_NAME;
                        _SA_PE_LI_Model.SD_START = "1"; 
                        _SA_PE_LI_Model.COMPANY_ID = strCompanyID;
                        // New records are marked with DOCID "OperTicket_Book" and SD_START "1".
                        _SA_PE_LI_Model.DOCID = "OperTicket_Book";
                        pe_li_service.Add(_SA_PE_LI_Model, true);
                    }
                    else
                    {
                        //更新作业票
                        if (!string.IsNullOrEmpty(strNextNodeId))
                        {
                            // The update branch refreshes the status, JSA link, type, title,
                            // dates, unit, XK, ZY and the three names. SD_ID, SD_NO, SD_GZNO, the
                            // creator, creation time, company and DOCID keep their first values.
                            _SA_PE_LIone.SD_STATUS = Convert.ToInt32(strNextNodeId);
                        }

                        _SA_PE_LIone.SD_KEY_NO = _OPone.OP_RA_NO_P;
                        _SA_PE_LIone.SD_TY = _OPone.OP_TY_ID;
                        _SA_PE_LIone.SD_TITLE = _OPone.OP_OP_NM;
                        _SA_PE_LIone.SD_DT_S = _OPone.OP_VF_DT;
                        _SA_PE_LIone.SD_DT_S_E = _OPone.OP_VT_DT;
                        _SA_PE_LIone.SD_UNIT = _OPone.OP_OP_JZ;
                        _SA_PE_LIone.WO_SD_ROLE = _OPone.OP_OP_XK;
                        _SA_PE_LIone.SD_XK_GROUP = _OPone.OP_OP_ZY;
                        _SA_PE_LIone.SD_GZFZ_USER = cuser_do_one == null ? "" : cuser_do_one.US_NAME;
                        _SA_PE_LIone.SD_QF_USER = cuser_jh_one == null ? "" : cuser_jh_one.US_NAME;
                        _SA_PE_LIone.SD_XMFZ_USER = cuser_zb_one == null ? "" : cuser_zb_one.US_NAME;
                        _SA_PE_LIone.SD_START = "1";
                        pe_li_service.Update(_SA_PE_LIone, true);
                    }
                }
            }
            catch (Exception ex)
            {
                return strReturn = ex.Message;
            }
            return strReturn;
        }
        #endregion

        #region 审批人员分组
        /// <summary>
        /// 审批人员分组信息
        /// </summary>
        private class SubUser
        {
            /// <summary>
            /// 岗位名称
            /// </summary>
            public string GroupName { get; set; }

            /// <summary>
            /// 人员
            /// </summary>
            public string AppUsers { get; set; }

            /// <summary>
            /// 专业
            /// </summary>
            public string Specialty { get; set; }
        }
        #endregion
    }
}
