/*
 * These are workflow callback methods for operation-ticket records (OP_OP_TK). Each one either
 * gets a ticket or looks one up by ID and company, checks or changes a few fields, and saves the
 * change through the service fields the class holds. Most methods return an empty string when they
 * succeed or have nothing to do. Otherwise they return text: a localized resource message for a
 * validation failure, and the exception's message or full text on error. ST_AddByIso is the
 * largest path: for each command of a source ticket it creates a new ticket, starts a workflow for
 * it and adds a single command to it.
 */
using System;
using System.Web;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using Telerik.Web.UI;

using BrateRex.Qx.ORM.OpenAccess;
using BrateRex.Qx.OperTicket.Service;
using BrateRex.Qx.OperTicket.Domain;
using BrateRex.Qx.Sys.BLL;
using BrateRex.Qx.Module.Common.Service;
using BrateRex.Qx.VPP.Service;

using BrateRex.Qx.Extensions;


namespace BrateRex.Qx.OperTicket.HelperInfo
{
    public class StopsendingInfoWFMethods : System.Web.UI.Page
    {
        /// <summary>
        /// Every method uses these service instances, and each page instance gets its own set.
        /// </summary>
        LK_US_ST_Service _LK_US_ST_Service = new LK_US_ST_Service();
        OP_OP_TK_Service _OP_OP_TK_Service = new OP_OP_TK_Service();
        S_AutoCode s_AutoCode = new S_AutoCode();

        //开工号检查
        public string STCheckOP_OH_IS(OP_OP_TK _op_op_tk)
        {
            string strRetMsg = string.Empty;
            try
            {
                // A null ticket counts as "no problem" and gives the empty string, not an error
                // message.
                if (_op_op_tk == null) return strRetMsg;

                int iOH_IS = _op_op_tk.OP_OH_IS;
                // Only the value 2 produces the resource message, so any other value passes the
                // check.
                switch (iOH_IS){
                    case 2:
                        return strRetMsg = GetGlobalResourceObject("StopsendingInfo.cs","SI_OpEmpty") as string;
                }
            }
            catch (Exception e)
            {
                // Exceptions are returned as their Message text instead of being thrown, so the
                // caller has to treat any non-empty result as a failure.
                return strRetMsg = e.Message;
            }
            return strRetMsg;
        }
        //生成撤销更新审批时间
        public string STUpdateVT_DT(OP_OP_TK _op_op_tk)
        {
            string strRetMsg = string.Empty;
            try
            {
                if (_op_op_tk == null) return strRetMsg;
                // The approval time is set to the server's local current time, and the change is
                // saved only by the Update call that follows.
                _op_op_tk.OP_VT_DT = DateTime.Now;
                _OP_OP_TK_Service.Update(_op_op_tk);
            }
            catch (Exception e)
            {
                return strRetMsg = e.Message;
            }
            return strRetMsg;
        }
        //获取操作票状态
        public string OPStatueToApp(string businessId, string strCompanyID)
        {
            string strRetMsg = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(businessId))
                    return strRetMsg = GetGlobalResourceObject("StopsendingInfo.cs", "SI_OrderNoEmpty") as string;

                // The lookup is limited to the given company; if no ticket is found, the method
                // falls through and returns the empty string.
                OP_OP_TK _op_op_tk = _OP_OP_TK_Service.GetOne(o => o.OP_OP_ID == businessId && o.COMPANY_ID == strCompanyID);
                if (_op_op_tk != null)
                {
                    string strRelatedNo = _op_op_tk.OP_LK_ID;
                    // The related ticket, named by OP_LK_ID, is matched on its ID alone, with no
                    // company condition.
                    OP_OP_TK _RE_OP = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strRelatedNo);
                    if (_RE_OP != null)
                    {
                        // The end statuses come from configuration for the ticket's company and
                        // are compared as strings. Example: with a list of {"5","6"} and a related
                        // OP_ST_ID of 3, "3" is not in the list, so the message is formatted with
                        // the related ticket number.
                        List<string> list = BrateRex.Qx.Together.Helper.getConfig_ST(_op_op_tk.COMPANY_ID, "OP_EndStatu");
                        string str = _RE_OP.OP_ST_ID.ToString();

                        if (!list.Contains(str)) 
                            return strRetMsg = (GetGlobalResourceObject("StopsendingInfo.cs", "SI_StNotEnd") as string).FormatWith(strRelatedNo); 
                    }
                }
            }
            catch (Exception e)
            {
                // This returns the full exception text, stack trace included, whereas the first
                // two methods return only Message.
                strRetMsg = e.ToString();
                return strRetMsg;
            }
            return strRetMsg;
        }
        //更新呀操作连票编号
        public string UpdateYXId(string businessId, string strCompanyID)
        {
            string strRetMsg = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(businessId))
                    return strRetMsg = GetGlobalResourceObject("StopsendingInfo.cs", "SI_OrderNoEmpty") as string; 
                OP_OP_TK _op_op_tk =
                    _OP_OP_TK_Service.GetOne(o => o.OP_OP_ID == businessId && o.COMPANY_ID == strCompanyID);
                if (_op_op_tk != null)
                {
                    // Each call takes a new number from the company's auto-code sequence and
                    // overwrites any number stored before.
                    _op_op_tk.OP_OP_YX_ID = s_AutoCode.GetRecNewID("Q_ROOT_STOP", strCompanyID);
                    _OP_OP_TK_Service.Update(_op_op_tk);
                }
            }
            catch (Exception e)
            {
                strRetMsg = e.ToString();
                return strRetMsg;
            }
            return strRetMsg;
        }

        public string ST_AddByIso(string businessId, string strCompanyID)
        {
            string strRetMsg = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(businessId))
                    return strRetMsg = GetGlobalResourceObject("StopsendingInfo.cs", "SI_OrderNoEmpty") as string;

                OP_OP_TK _op_op_tk = _OP_OP_TK_Service.GetOne(o => o.OP_OP_ID == businessId && o.COMPANY_ID == strCompanyID);

                if (_op_op_tk != null)
                {
                    // The source ticket's commands are read in CMD_ORDER order, so the new tickets
                    // and their IDs are created in that same order.
                    var query = from a in SC<BrateRex.Qx.OperTicket.Service.LK_OP_CMD_Service>.I.GetList(o => o.OP_OP_ID == businessId && o.COMPANY_ID == strCompanyID)
                                orderby a.CMD_ORDER
                                select a;

                    foreach (var _cmd in query)
                    {
                        // One new ticket is made per command. Example: three commands give three
                        // tickets, three workflow starts and three commands, each with CMD_ORDER
                        // 1.
                        string strID = s_AutoCode.GetRecNewID("Q_ST_OP_OP_TK", strCompanyID);
                        // Most fields are copied from the source ticket. Status and type are both
                        // set to 1, and the registrant is the current user at the current time.
                        OP_OP_TK _NewOP = new OP_OP_TK()
                        {
                            OP_OP_ID = strID,
                            OP_ST_ID = 1,
                            OP_FR_XK = _op_op_tk.OP_FR_XK,
                            OP_IC_NO = _op_op_tk.OP_IC_NO,
                            OP_TD_TY = _op_op_tk.OP_TD_TY,
                            OP_SH_SYS = _op_op_tk.OP_SH_SYS,
                            OP_TO_XK = _op_op_tk.OP_TO_XK,
                            OP_RA_ID = LoginInfo.UserId,
                            OP_RA_DT = DateTime.Now,
                            OP_VT_DT = _op_op_tk.OP_VT_DT,
                            OP_DO_US = _op_op_tk.OP_DO_US,
                            OP_AU_ID = _op_op_tk.OP_AU_ID,
                            OP_JH_ID = _op_op_tk.OP_JH_ID,
                            OP_FL_ID = _op_op_tk.OP_FL_ID,
                            OP_OP_NM = _op_op_tk.OP_OP_NM,
                            COMPANY_ID = strCompanyID,
                            OP_OP_TY = 1,
                            OP_OP_NO = _op_op_tk.OP_OP_NO,
                            OP_PE_ID = _op_op_tk.OP_PE_ID,
                            OP_RA_NO_P = _op_op_tk.OP_RA_NO_P
                        };
                        _OP_OP_TK_Service.Add(_NewOP);
                        // The workflow is started for the ID of the ticket just added, and the
                        // source ticket's name is passed along.
                        BrateRex.Qx.Together.WFHelper.StartNew("PE_Stopsending", strID, true, strCompanyID, LoginInfo.UserId, null, _op_op_tk.OP_OP_NM);

                        // Each new ticket gets exactly one command, copied from the source
                        // command, with its order reset to 1.
                        string strCmdID = s_AutoCode.GetRecNewID("Q_Root_LK_OP_CMD", strCompanyID);
                        LK_OP_CMD _NewCmd = new LK_OP_CMD()
                        {
                            OP_CMD_ID = strCmdID,
                            OP_OP_ID = strID,
                            OP_IC_NO = _cmd.OP_IC_NO,
                            CMD_TY_ID = _cmd.CMD_TY_ID,
                            OP_CMD_DE = _cmd.OP_CMD_DE,
                            CMD_ORDER = 1
                        };

                        // If any step throws, the loop stops and the remaining commands are not
                        // processed; tickets created earlier in the loop are not removed here.
                        SC<BrateRex.Qx.OperTicket.Service.LK_OP_CMD_Service>.I.Add(_NewCmd);
                    }
                }
            }
            catch (Exception e)
            {
                strRetMsg = e.ToString();
                return strRetMsg;
            }
            return strRetMsg;
        }


        public string UpdateZZ(string strBillNo,string strCompanyID,string Account)
        {
            try
            {
                string strRetMsg = string.Empty;

                if (string.IsNullOrEmpty(strBillNo))
                    return strRetMsg = GetGlobalResourceObject("StopsendingInfo.cs", "SI_OrderNoEmpty") as string;
                
                // Unlike UpdateCMDUser, a missing ticket gives a not-found message formatted with
                // the bill number, and that message comes from the "OperTicket.cs" resource class.
                OP_OP_TK _op_op_tk = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strBillNo && a.COMPANY_ID == strCompanyID);
                if (_op_op_tk == null)
                {
                    return strRetMsg = (GetGlobalResourceObject("OperTicket.cs", "SI_OrderNotExist") as string).FormatWith(strBillNo); 
                }

                // The supplied account replaces OP_AU_ID with no check, so a null or empty Account
                // is stored as it is.
                _op_op_tk.OP_AU_ID = Account;
                _OP_OP_TK_Service.Update(_op_op_tk);

                return strRetMsg;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
        //更新执令人
        public string UpdateCMDUser(string strBillNo, string strCompanyID, string Account)
        {
            try
            {
                string strRetMsg = string.Empty;

                if (string.IsNullOrEmpty(strBillNo))
                    return strRetMsg = GetGlobalResourceObject("StopsendingInfo.cs", "SI_OrderNoEmpty") as string;

                // If no ticket matches, nothing changes and the empty string is returned.
                OP_OP_TK _op_op_tk = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == strBillNo && a.COMPANY_ID == strCompanyID);
                if (_op_op_tk != null)
                {
                    _op_op_tk.OP_FL_ID = Account;
                    _OP_OP_TK_Service.Update(_op_op_tk);
                }
                return strRetMsg;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
        //根据当前单据ID获取部门Show 部门OP_SH_SYS字段
        public string ShowNextNodeBySharedSys(string EntityID, string ColumnName, string CompanyID, string BusinessID)
        {
            string strData = string.Empty;
            string strcoloumValueID = string.Empty;
            try
            {
                //操作票申请中部门来源是固定的 OP_SH_SYS 其他的审批节点来源都是固定的审批角色PE_OP_001
                if (string.IsNullOrEmpty(BusinessID)) return strData;

                OP_OP_TK _op_op_tk = _OP_OP_TK_Service.GetOne(o => o.OP_OP_ID == BusinessID && o.COMPANY_ID == CompanyID);

                if (_op_op_tk == null) return strData;

                // The result is OP_SH_SYS as text, for example "12". A null field gives "0", and a
                // missing BusinessID or ticket gives the empty string.
                if (_op_op_tk.OP_SH_SYS != null)
                {
                    strcoloumValueID = _op_op_tk.OP_SH_SYS.ToString();
                    strData = strcoloumValueID;
                }
                else
                    strData = "0";
            }
            catch (Exception e)
            {
                // On error, the exception message is returned in the same string the caller reads
                // as the value, so the caller cannot tell an error from a value by type.
                strData = e.Message;
                return strData;
            }
            return strData;
        }

    }

}
