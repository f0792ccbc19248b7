/*
 * Implements the IVPPQuery callbacks of a VPP diagram control for operation tickets, keeping each
 * ticket's steps as LK_OP_CMD rows keyed by OP_OP_ID and ordered by CMD_ORDER. A click on a
 * diagram element goes through CheckingAndChangeMap, which validates the state change with
 * OPHelper, sets the element's STATE_ID and stores the generated commands. InitCmdList,
 * UndoOperate, PlayBack and InitPlayBack read those rows back or delete them. Steps move between
 * the control and the database as pipe-separated keys: description, equipment number with an
 * optional '*'-joined HA_EQ_ID, from-state, to-state and a trailing 0/1 OP_CMD_IS flag. A GWinfo
 * list, read and written per user and map through OPHelper, carries HA_EQ_ID choices from one
 * click to the next. AddCmdData, AutoOrder and MoveCMDOrder edit commands and their CMD_ORDER
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Web.UI;
using System.Web;

using Telerik.Web.UI;

using BrateRex.Qx.VPP.Domain;
using BrateRex.Qx.VPP.Helper;

using BrateRex.Qx.Extensions;

using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.Module.Common.Service;
using BrateRex.Qx.Workflow.Access;

using BrateRex.Qx.OperTicket.Domain;
using BrateRex.Qx.OperTicket.Service;

using BrateRex.Qx.ORM.OpenAccess;
using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.Safety.WorkFlow.Service;
using BrateRex.Qx.Safety.WorkFlow.Domain;
using BrateRex.Qx.Sys.BLL;
using BrateRex.Qx.VPP.Service;
using BrateRex.Qx.Doc.Domain;
using BrateRex.Qx.Doc.Service;
using BrateRex.Qx.IsoCert.Service;
using BrateRex.Qx.Together;
using BrateRex.Qx.Outage.Service;

namespace BrateRex.Qx.OperTicket.HelperInfo
{
    /// <summary>
    /// 操作票使用VPP控件所需的类。实现VPP控件的IVPPQuery接口。
    /// </summary>
    public class VppOperTicket : System.Web.UI.Page, IVPPQuery
    {
        /// <summary>
        /// Service and helper objects are created once per instance and shared by every method
        /// below. AddCmdData and AddCMD create their own OPHelper rather than using _OPHelper.
        /// </summary>
        private LK_OP_CMD_Service _LK_OP_CMD_Service = new LK_OP_CMD_Service();
        private BrateRex.Qx.Module.Common.Service.CM_EQ_MA_Service _CM_EQ_MA_Service = new BrateRex.Qx.Module.Common.Service.CM_EQ_MA_Service();
        private BrateRex.Qx.IsoCert.Service.SA_IS_PO_Service _SA_IS_PO_Service = new BrateRex.Qx.IsoCert.Service.SA_IS_PO_Service();
        private OPHelper _OPHelper = new OPHelper();
        private OP_OP_TK_Service _OP_OP_TK_Service=new OP_OP_TK_Service();

        #region IVPPQuery 成员
        /// <summary>
        /// 根据设备类型获取相应的设备列表
        /// </summary>
        /// <param name="v_element">设备类型</param>
        /// <param name="locInfo">范围</param>
        /// <returns></returns>
        public IList<VPPElement> GetElementsByType(V_ELEMENT v_element, IList<LK_MA_LO> locInfo)
        {
            return null;
        }

        /// <summary>
        /// 根据单位ID获取单元表
        /// </summary>
        /// <param name="companyId">单位ID</param>
        /// <returns></returns>
        public IList<Record> GetRecordByEntity(string companyId)
        {
            return null;
        }

        /// <summary>
        /// 获取VPP图中所需要播放的FlashSheet
        /// </summary>
        /// <param name="strBillNo">单据编号</param>
        /// <param name="companyId">单位ID</param>
        /// <returns></returns>
        public IList<FlashObject> GetFlashSheet(string strBillNo, string companyId)
        {
            // Returns null when the bill number is empty or when any lookup throws. Returns an
            // empty list when no command matches. Otherwise it returns one FlashObject for each
            // distinct command.
            IList<FlashObject> FlashList = new List<FlashObject>();
            try
            {
                if (string.IsNullOrEmpty(strBillNo)) return null;
                // With no page index the page size of 10 limits nothing: every OP_CMD_IS 1
                // command is returned for playback.
                IList<LK_OP_CMD> list = _LK_OP_CMD_Service.GetList(a => a.OP_OP_ID == strBillNo && a.EQ_MA_NO_P != null && a.OP_CMD_IS == 1, null, 10);
                if (list.Count > 0)
                {
                    // Distinct on an anonymous type compares the four projected values, so two
                    // commands with the same equipment, order and target state produce a single
                    // FlashObject.
                    var pop_UBR = list.Select(a => new { a.EQ_MA_NO_P, a.OP_OP_ID, a.CMD_ORDER, a.EQ_TO_ST }).Distinct();
                    foreach (var pop in pop_UBR)
                    {
                        string strEQ = pop.EQ_MA_NO_P;
                        if (!string.IsNullOrEmpty(strEQ))
                        {
                            string strLoc = string.Empty;
                            // The location comes from the equipment master row of the same company
                            // that is not marked deleted. If there is no such row, LO_ID stays the
                            // empty string.
                            CM_EQ_MA CM_EQ_MA_temp = _CM_EQ_MA_Service.GetOne(a => a.DELETEFLAG == 0 && a.COMPANY_ID == companyId && a.EQ_MA_NO_P == strEQ);
                            if (CM_EQ_MA_temp != null)
                                strLoc = CM_EQ_MA_temp.EQ_MA_LO;
                            FlashObject obj = new FlashObject();
                            obj.EQ_ID = strEQ;
                            obj.LO_ID = strLoc;
                            obj.Order = pop.CMD_ORDER;
                            obj.EQ_TO_ST = pop.EQ_TO_ST;
                            FlashList.Add(obj);
                        }
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            return FlashList;
        }

        #region  缺陷处理步骤添加

        /// <summary>
        /// 获取符号状态XML
        /// </summary>
        /// <param name="companyId">单位ID</param>
        /// <returns></returns>
        public IList<Statue> GetStatueByEntity(string companyId)
        {
            return null;
        }

        /// <summary>
        /// 获取提示信息
        /// </summary>
        /// <param name="codeId">单据编号</param>
        /// <param name="companyId">单位ID</param>
        /// <returns></returns>
        public IList<TooltipItem> GetToolTipByCodeID(string codeId, string companyId)
        {
            return null;
        }

        #endregion

	    /// <summary>
        /// 刷新虚拟指令串或者实时操作指令串,输出实时操作指令
	    /// </summary>
	    /// <param name="listLK_MA_EL"></param>
	    /// <param name="args"></param>
        /// <returns></returns>
        public OrdersInfo CheckingAndChangeMap(IList<VPPElement> listLK_MA_EL, VPP_Clicking_EventArgs args)
        {
            // Pipeline: find the clicked element, settle which HA_EQ_ID to use, refuse the change
            // when required check commands are missing, run OPHelper's logic check and command
            // synthesis, then apply the new state and store every generated command. Failures come
            // back in OPOrder.Error instead of being thrown.
            string eq_no = args.EQ_NO;
            string CompanyId = args.CompanyId;
            string CodeID = args.CodeId;
            string targetStateId = args.TargetStateId;
            string userId = args.UserId;
            string HA_EQ_ID = "";
            string haEqDes = "";
            string mapId = args.MapId;
            // HA_EQ_ID and its description start as "" and keep the caller's values unless the
            // demolition branch below replaces them.
            if (args.HA_EQ_ID != null && args.HA_EQ_ID != "")
                HA_EQ_ID = args.HA_EQ_ID;
            if (args.HA_EQ_DES != null && args.HA_EQ_DES != "")
                haEqDes = args.HA_EQ_DES;
            OrdersInfo OPOrder = new OrdersInfo();
            try
            {
                string EQ_FR_ST = "";
                string EQ_TO_ST = targetStateId;
                string tyTyId = "";
                #region 画面切换刷新
                //根据设备编号获取当前设备在VPP画图过程中的状态,并将状态改变为目标状态
                VPPElement _LK_MA_EL = listLK_MA_EL.FirstOrDefault(o => o.EQ_MA_NO == eq_no);

                // An element matching EQ_NO must exist in the list. Otherwise the method builds
                // the "cannot find" error from two global resource strings around the equipment
                // number.
                if (_LK_MA_EL != null)
                {
                    // The element's current STATE_ID becomes the from-state of the transition.
                    EQ_FR_ST = _LK_MA_EL.STATE_ID.ToString();
                    if (_LK_MA_EL.MA_TY_TY_ID != null)
                        tyTyId = _LK_MA_EL.MA_TY_TY_ID;

                    #region 如果是拆除操作票,输入合环点为空时,合环点默认取存在的第一个合环点。
                    // The user's option list may contain a "Demolition" entry. When the requested
                    // target state equals that entry's STRVALUE, the HA_EQ_ID is taken from the
                    // stored GWinfo list instead of the arguments. This only happens when that
                    // list is non-empty.
                    List<T_OPTIONSCENTRAL> opCList = _OPHelper.GetListT_OPTIONSCENTRAL(userId);
                    T_OPTIONSCENTRAL TopC = opCList.Find(o => o.STROPTION == "Demolition");
                    if (TopC != null && EQ_TO_ST == TopC.STRVALUE)
                    {
                        List<GWinfo> GWList = _OPHelper.GetListGWinfo(userId, mapId);
                        if (GWList != null && GWList.Count > 0)
                        {
                            // If the list already holds the element's own HA_EQ_ID, that entry's
                            // id and description are used as they are.
                            GWinfo gwf = GWList.Find(o => o.HA_EQ_ID == _LK_MA_EL.HA_EQ_ID);
                            if (gwf != null)
                            {
                                HA_EQ_ID = gwf.HA_EQ_ID;
                                haEqDes = gwf.HA_EQ_DES;
                            }
                            else
                            {
                                // Fallback path. The clicked equipment's SA_IS_PO row names an
                                // HA_EQ_ID. That id is looked up as a second SA_IS_PO row, and
                                // when found it supplies the id and description and is appended to
                                // the stored GWinfo list for this user and map.
                                SA_IS_PO_ _SA_IS_PO = _SA_IS_PO_Service.GetOne(o => o.IS_PO_NO_P == eq_no && o.COMPANY_ID == CompanyId);
                                if (_SA_IS_PO != null && !string.IsNullOrEmpty(_SA_IS_PO.HA_EQ_ID))
                                {
                                    SA_IS_PO_ _TempSA_IS_PO = _SA_IS_PO_Service.GetOne(o => o.IS_PO_NO_P == _SA_IS_PO.HA_EQ_ID && o.COMPANY_ID == CompanyId);
                                    if (_TempSA_IS_PO != null)
                                    {
                                        HA_EQ_ID = _TempSA_IS_PO.IS_PO_NO_P;
                                        haEqDes = _TempSA_IS_PO.IS_PO_DE;
                                        GWinfo g1 = new GWinfo();
                                        g1.HA_EQ_ID = HA_EQ_ID;
                                        g1.HA_EQ_DES = haEqDes;
                                        GWList.Add(g1);
                                        _OPHelper.SetListGWinfo(GWList, userId, mapId);
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                    //判定,输入的目标状态是否禁止下一步操作
                    LK_EQ_ST_Service _LK_EQ_ST_Service = new LK_EQ_ST_Service();
                    // Counts check-item rows for this equipment at its current state.
                    // Convert.ToInt32 throws on a non-numeric state, and the outer catch turns
                    // that into OPOrder.Error.
                    int IsExistBackState = _LK_EQ_ST_Service.GetCount(o => o.TY_ST_EQ_ID == eq_no &&
                        o.TY_ST_ST_ID == Convert.ToInt32(EQ_FR_ST));
                    int IsPreOperateCmd = _LK_OP_CMD_Service.GetCount(a => a.OP_OP_ID == CodeID
                        && a.EQ_MA_NO_P == eq_no && a.OP_CMD_IS == 0);
                    // Example: the equipment has two check items at its current state, and the
                    // ticket has no OP_CMD_IS 0 command for it yet. The click is refused until a
                    // check command has been added.
                    if (IsExistBackState > 0 && IsPreOperateCmd == 0)
                    {
                        OPOrder.Error = "请先操作“检查”添加指令";
                        return OPOrder;
                    }
                    // listLK_MA_EL is passed by ref, so VPPLogicCheck can change the element list.
                    // An empty string means the transition passed.
                    string strError = _OPHelper.VPPLogicCheck(ref listLK_MA_EL, eq_no, EQ_FR_ST, EQ_TO_ST, CompanyId, userId, mapId);
                    if (strError == "")
                    {
                        // SyntheticOPCMD produces the command keys in OPOrder.Info. Its Error must
                        // be "" before anything is changed or stored.
                        OPOrder = _OPHelper.SyntheticOPCMD(eq_no, tyTyId, EQ_FR_ST, EQ_TO_ST, userId, HA_EQ_ID, haEqDes, mapId);
                        if (OPOrder.Error == "")
                        {
                            // The element's state changes only after both the check and the
                            // synthesis have succeeded. A target state that is not an integer
                            // throws here and is reported through the catch.
                            _LK_MA_EL.STATE_ID = int.Parse(EQ_TO_ST);
                            _LK_MA_EL.HA_EQ_ID = HA_EQ_ID;
                            #region VPP 2.0修改

                            if (OPOrder.Info != null && OPOrder.Info.Count > 0)
                            {
                                // The count of stored commands for this ticket is read once, then
                                // advanced for each key. This places the new commands after every
                                // existing one.
                                int recCount = _LK_OP_CMD_Service.GetCount(a => a.OP_OP_ID == CodeID);
                                S_AutoCode AC_BLL = new S_AutoCode();
                                for (int j = 0; j < OPOrder.Info.Count; j++)
                                {
                                    recCount++;
                                    // Each key needs at least four '|' parts, because indexes 1 to
                                    // 3 are read without a length check. A shorter key throws, and
                                    // the catch reports it in OPOrder.Error.
                                    string[] strVPPCMD = OPOrder.Info[j].Key.Split('|');
                                    if (strVPPCMD.Length != 0)
                                    {
                                        string AutoID = AC_BLL.GetRecNewID("Q_Root_LK_OP_CMD", CompanyId);
                                        OPOrder.Info[j].ID = AutoID;
                                        LK_OP_CMD LK_OP_CMD_T = new LK_OP_CMD();
                                        LK_OP_CMD_T.OP_OP_ID = CodeID;
                                        LK_OP_CMD_T.OP_CMD_ID = AutoID;
                                        LK_OP_CMD_T.OP_OP_FI = 0;
                                        LK_OP_CMD_T.ISTEMP = 0;
                                        // recCount was already incremented above, so the first new
                                        // command gets existing count + 1. Example: 3 stored
                                        // commands give CMD_ORDER 4, 5, ...
                                        LK_OP_CMD_T.CMD_ORDER = recCount;
                                        // Part 1 holds the equipment number and may carry an
                                        // HA_EQ_ID after '*'. The HA_EQ_ID is stored only when the
                                        // split gives exactly two non-empty pieces.
                                        if (!string.IsNullOrEmpty(strVPPCMD[1]))
                                        {
                                            string[] check_Wuxian = strVPPCMD[1].Split('*');
                                            LK_OP_CMD_T.EQ_MA_NO_P = check_Wuxian[0];
                                            if (check_Wuxian.Length == 2)
                                            {
                                                if (check_Wuxian[1] != null && check_Wuxian[1] != "")
                                                    LK_OP_CMD_T.HA_EQ_ID = check_Wuxian[1];
                                            }
                                        }
                                        if (!string.IsNullOrEmpty(strVPPCMD[2]))
                                            LK_OP_CMD_T.EQ_FR_ST = strVPPCMD[2];
                                        if (!string.IsNullOrEmpty(strVPPCMD[3]))
                                            LK_OP_CMD_T.EQ_TO_ST = strVPPCMD[3];
                                        if (!string.IsNullOrEmpty(strVPPCMD[0]))
                                            LK_OP_CMD_T.OP_CMD_DE = strVPPCMD[0];
                                        // A key ending in "|0" is stored with OP_CMD_IS 0; any
                                        // other ending is stored with OP_CMD_IS 1.
                                        if (OPOrder.Info[j].Key.Substring(OPOrder.Info[j].Key.Length - 2) == "|0")
                                        {
                                            LK_OP_CMD_T.OP_CMD_IS = 0;
                                            // Among "|0" keys, OP_IS_AF is 0 only when the key is
                                            // the first one in Info. AutoOrder later uses OP_IS_AF
                                            // to group commands.
                                            LK_OP_CMD_T.OP_IS_AF = j == 0 ? 0 : 1;
                                        }
                                        else
                                        {
                                            LK_OP_CMD_T.OP_CMD_IS = 1;
                                        }
                                        LK_OP_CMD_T.COMPANY_ID = CompanyId;
                                        _LK_OP_CMD_Service.Add(LK_OP_CMD_T);
                                    }
                                }
                            }
                            #endregion 
                            // A non-empty HA_EQ_ID is added to the stored GWinfo list unless an
                            // entry with that id is already there. When no list exists, a new list
                            // with one entry is created and stored.
                            if (HA_EQ_ID != "")
                            {
                                List<GWinfo> GWList = _OPHelper.GetListGWinfo(userId, mapId);
                                if (GWList != null && GWList.Count > 0)
                                {
                                    GWinfo gwf = GWList.Find(o => o.HA_EQ_ID == HA_EQ_ID);
                                    if (gwf == null)
                                    {
                                        GWinfo g1 = new GWinfo();
                                        g1.HA_EQ_ID = HA_EQ_ID;
                                        g1.HA_EQ_DES = haEqDes;
                                        GWList.Add(g1);
                                        _OPHelper.SetListGWinfo(GWList, userId, mapId);
                                    }
                                }
                                else
                                {
                                    GWList = new List<GWinfo>();
                                    GWinfo g1 = new GWinfo();
                                    g1.HA_EQ_ID = HA_EQ_ID;
                                    g1.HA_EQ_DES = haEqDes;
                                    GWList.Add(g1);
                                    _OPHelper.SetListGWinfo(GWList, userId, mapId);
                                }
                            }
                        }
                    }
                    else
                    {
                        OPOrder.Error = strError;
                    }
                }
                else
                {
                    // The message is built from the global resources "VOT_CanNotSearch" and
                    // "VOT_Relation", with the equipment number in between.
                    OPOrder.Error = (this.GetGlobalResourceObject("VppOperTicket.cs", "VOT_CanNotSearch") as string) + eq_no + (this.GetGlobalResourceObject("VppOperTicket.cs", "VOT_Relation") as string);
                }
                return OPOrder;
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception, including parse failures and bad keys, is returned as the error
                // text. OPOrder is never null.
                OPOrder.Error = ex.Message;
                return OPOrder;
            }
            
        }

        /// <summary>
        /// 初始化图面的状态
        /// </summary>
        /// <param name="listLK_MA_EL">设备列表</param>
        /// <param name="CompanyID">单位ID</param>
        /// <param name="codeId">单据ID</param>
        /// <param name="accessIdentity"></param>
        /// <param name="userid">用户ID</param>
        /// <param name="mapId">图纸ID</param>
        public void InitMapList(IList<VPPElement> listLK_MA_EL, string CompanyID, string codeId, string accessIdentity, string userid, string mapId)
        {
            // Both this method and RefreshData pass the element list to OPHelper.VPPInitData.
            // accessIdentity is not used.
            _OPHelper.VPPInitData(listLK_MA_EL, CompanyID, codeId,userid,mapId);
        }

        /// <summary>
        /// 获取回放步骤所需数据
        /// </summary>
        /// <param name="codeId"></param>
        /// <param name="companyId"></param>
        /// <param name="listLK_MA_EL"></param>
        /// <returns></returns>
        public Dictionary<OP_CMD, IList<VPPElement>> PlayBack(string codeId, string companyId, IList<VPPElement> listLK_MA_EL)
        {
            // Returns null for a null or empty element list, and also when the ticket has no
            // stored commands.
            if (listLK_MA_EL == null || listLK_MA_EL.Count == 0)
                return null;
            // InitPlayBack changes the caller's elements in place, setting them back to the
            // from-states of the stored OP_CMD_IS 1 commands. That reset list becomes the
            // baseline.
            InitPlayBack(listLK_MA_EL, codeId);
            Dictionary<OP_CMD, IList<VPPElement>> OPMAlist = new Dictionary<OP_CMD, IList<VPPElement>>();
            // The first dictionary entry pairs a description-only OP_CMD with the baseline list
            // itself, not with a copy.
            OPMAlist.Add(new OP_CMD() { OP_CMD_DE = "图纸初始状态" }, listLK_MA_EL);

            OrderBy order = OrderBy.FromString("CMD_ORDER");//按CMD_ORDER asc排序
            // All commands of the ticket, both flags, are read in ascending CMD_ORDER, with a page
            // size of 10000.
            List<LK_OP_CMD> _LK_OP_CMD_List = _LK_OP_CMD_Service.GetList(o => o.OP_OP_ID == codeId, null, 10000, order) as List<LK_OP_CMD>;
            if (_LK_OP_CMD_List.Count > 0)
            {
                foreach (LK_OP_CMD _LK_OP_CMD in _LK_OP_CMD_List)
                {
                    OP_CMD op_cmd = new OP_CMD();
                    op_cmd.CMD_ORDER = _LK_OP_CMD.CMD_ORDER;
                    op_cmd.EQ_TO_ST = _LK_OP_CMD.EQ_TO_ST;
                    op_cmd.EQ_MA_NO_P = _LK_OP_CMD.EQ_MA_NO_P;
                    if (!string.IsNullOrEmpty(_LK_OP_CMD.OP_CMD_DE))
                        op_cmd.OP_CMD_DE = _LK_OP_CMD.OP_CMD_DE;
                    List<VPPElement> _ListElement = new List<VPPElement>();
                    // Each command gets its own clone of every baseline element. The snapshot
                    // differs from the baseline only in the element this command touches.
                    foreach (VPPElement ma_el in listLK_MA_EL)
                    {
                        _ListElement.Add(ma_el.GetMemberwiseClone() as VPPElement);
                    }
                    VPPElement _Element = _ListElement.FirstOrDefault(o => o.EQ_MA_NO == _LK_OP_CMD.EQ_MA_NO_P);
                    if (_Element != null)
                    {
                        op_cmd.SID = _Element.sid;
                        // SID is filled whenever the element exists. Only OP_CMD_IS 1 commands
                        // change the cloned element's state, to the command's target state.
                        if (_LK_OP_CMD.OP_CMD_IS == 1)
                        {
                            _Element.BeginMonitoring();
                            _Element.STATE_ID = int.Parse(_LK_OP_CMD.EQ_TO_ST);
                        }
                    }
                    OPMAlist.Add(op_cmd, _ListElement);
                }
                return OPMAlist;
            }
            return null;
        }

        /// <summary>
        /// 刷新设备显示状态
        /// </summary>
        /// <param name="listLK_MA_EL"></param>
        /// <param name="args"></param>
        public void RefreshData(IList<VPPElement> listLK_MA_EL, VPP_Refresh_EventArgs args)
        {
            // Reloads element states from OPHelper.VPPInitData using the ticket, user and map
            // carried by the refresh arguments.
            _OPHelper.VPPInitData(listLK_MA_EL, args.CompanyId, args.CodeId, args.UserId, args.MapId);
        }

        /// <summary>
        /// 获取操作票标题
        /// </summary>
        /// <param name="codeId"></param>
        /// <param name="companyId"></param>
        /// <returns></returns>
        public string GetOperateTitle(string codeId, string companyId)
        {
            // codeId and companyId are not used; the title comes from OPHelper alone.
            return _OPHelper.GetOPTitle();
        }

        /// <summary>
        /// 撤销操作
        /// </summary>
        /// <param name="listLK_MA_EL"></param>
        /// <param name="listOperate"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public string UndoOperate(IList<VPPElement> listLK_MA_EL, List<KeyValue> listOperate, VPP_Cancel_EventArgs args)
        {
            try
            {
                // Nothing is deleted when listOperate is null or empty or args is null. In that
                // case the method returns "", the same as on success.
                if (listOperate != null && listOperate.Count > 0&&args!=null)
                {

                    #region 逻辑处理部分
                    OrderBy order = OrderBy.FromString("CMD_ORDER");//按CMD_ORDER asc排序
                    // args.DelectIndex is used both as the position in listOperate and as the
                    // position in this CMD_ORDER-ascending list. The deletions below rely on the
                    // two lists lining up entry by entry.
                    List<LK_OP_CMD> _LK_OP_CMD_List = _LK_OP_CMD_Service.GetList(a => a.OP_OP_ID == args.CodeId, null, 10000, order) as List<LK_OP_CMD>;
                    KeyValue _Temp = listOperate[args.DelectIndex];
                    // The last character of the key is the OP_CMD_IS flag. A "1" entry may only be
                    // undone when no later "1" entry exists in the list.
                    if (_Temp.Key.Substring(_Temp.Key.Length - 1, 1) == "1")
                    {
                        #region 最后一条
                        // Example: flags [0, 1, 0, 1] with DelectIndex 1. The scan finds the "1"
                        // at index 3 and returns the "VOT_NotLastOne" message without deleting
                        // anything.
                        for (int i = args.DelectIndex + 1; i < listOperate.Count; i++)
                        {
                            if (listOperate[i].Key.Substring(listOperate[i].Key.Length - 1, 1) == "1")
                            {
                                return this.GetGlobalResourceObject("VppOperTicket.cs", "VOT_NotLastOne") as string;
                            }
                        }
                        // If the element list is empty, no row or list entry is removed for a "1"
                        // entry, even though the later-entry check passed.
                        if (listLK_MA_EL != null && listLK_MA_EL.Count > 0)//如果最后一条删除到0了那么当前的此方法不起作用
                        {
                            string[] strVPPCMD = _Temp.Key.Split('|');

                            // Only keys with exactly five parts (description, equipment,
                            // from-state, to-state, flag) are undone.
                            if (strVPPCMD.Length == 5)
                            {
                                string EQID = strVPPCMD[1].Split('*')[0];
                                string pre_TY_ST_ID = strVPPCMD[2];
                                string targetStateId = strVPPCMD[3];
                                VPPElement _VPPElement = (listLK_MA_EL as List<VPPElement>).Find(o => o.EQ_MA_NO == EQID);
                                if (_VPPElement != null)
                                {
                                    // The element is set back to the command's from-state.
                                    // int.Parse throws on a non-numeric value, and the catch
                                    // returns the message.
                                    _VPPElement.STATE_ID = int.Parse(pre_TY_ST_ID);
                                    if (_LK_OP_CMD_List != null && _LK_OP_CMD_List.Count > 0 && args.DelectIndex > -1 && args.DelectIndex < _LK_OP_CMD_List.Count)
                                    {
                                        _LK_OP_CMD_Service.Delete(_LK_OP_CMD_List[args.DelectIndex]);
                                        _LK_OP_CMD_List.Remove(_LK_OP_CMD_List[args.DelectIndex]);
                                    }
                                    listOperate.Remove(_Temp);
                                }
                                else
                                {
                                    if (_LK_OP_CMD_List != null && _LK_OP_CMD_List.Count > 0 && args.DelectIndex > -1 && args.DelectIndex < _LK_OP_CMD_List.Count)
                                    {
                                        _LK_OP_CMD_Service.Delete(_LK_OP_CMD_List[args.DelectIndex]);
                                        _LK_OP_CMD_List.Remove(_LK_OP_CMD_List[args.DelectIndex]);
                                    }
                                    listOperate.Remove(_Temp);
                                }
                                // Example: entries [A0, B1, C0], where A0 and C0 name the same
                                // equipment and states as B1, and DelectIndex is 1. Removing B
                                // shifts C0 to index 1, and it is removed. A0, at index 0, is then
                                // removed by the next block.
                                if (args.DelectIndex < listOperate.Count)
                                {
                                    //判断,有可能操作多步骤，但是所有的步骤都是相对同一个设备
                                    string[] strNextCmd = listOperate[args.DelectIndex].Key.Split('|');
                                    if (strNextCmd.Length == 5 && strNextCmd[4] == "0")
                                    {
                                        string eqid = strNextCmd[1].Split('*')[0];
                                        string pre_TY_ST_ID1 = strNextCmd[2];
                                        string targetStateId1 = strNextCmd[3];
                                        if (EQID == eqid && pre_TY_ST_ID == pre_TY_ST_ID1 && targetStateId == targetStateId1)
                                        {
                                            if (_LK_OP_CMD_List != null && _LK_OP_CMD_List.Count > 0 && args.DelectIndex > -1 && args.DelectIndex < _LK_OP_CMD_List.Count)
                                            {
                                                _LK_OP_CMD_Service.Delete(_LK_OP_CMD_List[args.DelectIndex]);
                                                _LK_OP_CMD_List.Remove(_LK_OP_CMD_List[args.DelectIndex]);
                                            }
                                            listOperate.Remove(listOperate[args.DelectIndex]);
                                        }
                                    }
                                }
                                //特殊情况下检查和实际操作会有相同一个连续的情况那么需要特殊处理
                                if (args.DelectIndex - 1 > -1)
                                {
                                    //判断,有可能操作多步骤，但是所有的步骤都是相对同一个设备
                                    string[] strNextCmd = listOperate[args.DelectIndex - 1].Key.Split('|');
                                    // The entry just before the deleted one is removed when it is
                                    // a "0" entry with the same equipment, from-state and
                                    // to-state. Its database row at the same index is deleted with
                                    // it.
                                    if (strNextCmd.Length == 5 && strNextCmd[4] == "0")
                                    {
                                        string eqid = strNextCmd[1].Split('*')[0];
                                        string pre_TY_ST_ID1 = strNextCmd[2];
                                        string targetStateId1 = strNextCmd[3];
                                        if (EQID == eqid && pre_TY_ST_ID == pre_TY_ST_ID1 && targetStateId == targetStateId1)
                                        {
                                            if (_LK_OP_CMD_List != null && _LK_OP_CMD_List.Count > 0 && args.DelectIndex - 1 > -1 && args.DelectIndex - 1 < _LK_OP_CMD_List.Count)
                                            {
                                                _LK_OP_CMD_Service.Delete(_LK_OP_CMD_List[args.DelectIndex - 1]);
                                                _LK_OP_CMD_List.Remove(_LK_OP_CMD_List[args.DelectIndex - 1]);
                                            }
                                            listOperate.Remove(listOperate[args.DelectIndex - 1]);
                                        }
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        //当删除检查的条目时
                        if (_LK_OP_CMD_List != null && _LK_OP_CMD_List.Count > 0 && args.DelectIndex > -1 && args.DelectIndex < _LK_OP_CMD_List.Count)
                        {
                            // For an entry whose flag is not "1", only the matching row and list
                            // entry are deleted. No element state changes.
                            _LK_OP_CMD_Service.Delete(_LK_OP_CMD_List[args.DelectIndex]);
                            _LK_OP_CMD_List.Remove(_LK_OP_CMD_List[args.DelectIndex]);
                        }
                        listOperate.Remove(_Temp);
                    }
                    #endregion
                }
                return "";
            }
            catch (Exception ex)
            {
                // A failure returns the exception message. Deletions that already went through
                // stay done.
                return ex.Message;
            }

        }

        /// <summary>
        /// 清除平面图缓存，当暂存，保存或者打印时调用(暂无用)
        /// </summary>
        /// <param name="MapID">平面图ID</param>
        /// <param name="UserID">用户ID</param>
        public void ClearCache(string MapID, string UserID)
        {

        }


        /// <summary>
        /// 初始化回放设备状态
        /// </summary>
        /// <param name="listLK_MA_EL"></param>
        /// <param name="CodeID"></param>
        public void InitPlayBack(IList<VPPElement> listLK_MA_EL, string CodeID)
        {
            try
            {
                // Does nothing for a null or empty list. Exceptions are swallowed, so some
                // elements may already have been changed when a failure occurs.
                if (listLK_MA_EL == null || listLK_MA_EL.Count == 0)
                    return;
                OrderBy order = OrderBy.FromExpression<LK_OP_CMD>(o => o.CMD_ORDER, true);
                // Commands are walked by descending CMD_ORDER. An element touched by several
                // commands therefore ends on the from-state of its first one.
                List<LK_OP_CMD> list = _LK_OP_CMD_Service.GetList(o => o.OP_OP_ID == CodeID && o.OP_CMD_IS == 1, null, 1000, order) as List<LK_OP_CMD>;
                if (list != null && list.Count > 0)
                {
                    foreach (LK_OP_CMD _LK_OP_CMD in list)
                    {
                        VPPElement _VPPElement = listLK_MA_EL.FirstOrDefault(o => o.EQ_MA_NO == _LK_OP_CMD.EQ_MA_NO_P);
                        if (_VPPElement != null)
                        {
                            _VPPElement.BeginMonitoring();
                            // A from-state that does not parse leaves the element's state
                            // unchanged. BeginMonitoring is still called for every matched
                            // element.
                            if (int.TryParse(_LK_OP_CMD.EQ_FR_ST, out int intFrST) && _VPPElement.STATE_ID != intFrST)
                            {
                                _VPPElement.STATE_ID = intFrST;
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

        /// <summary>
        /// 全局按钮事件处理
        /// </summary>
        /// <param name="_OP_CMDs"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public NotiInfo GloblaButtonClicked(List<OP_CMD> _OP_CMDs, GloblaButtonClicked_EventArgs args)
        {
            // Returns null for any button other than the save button, and also when a save finds
            // nothing to report. Otherwise it returns a notice whose icon tells success from
            // error.
            NotiInfo _NotiInfo = new NotiInfo();
            try
            {
                if (args.ButtonText == "保存操作指令")
                {
                    string strOP_ID = args.CodeId;
                    string CompanyId = args.CompanyId;
                    #region
                    OrderBy order = OrderBy.FromString("CMD_ORDER");//按CMD_ORDER asc排序
                    List<LK_OP_CMD> _LK_OP_CMD_List = _LK_OP_CMD_Service.GetList(a => a.OP_OP_ID == strOP_ID, null, 10000, order) as List<LK_OP_CMD>;
                    if (_OP_CMDs != null && _OP_CMDs.Count > 0)
                    {
                        // Incoming CMD_ORDER values are offset by the existing count. Example: 5
                        // stored commands and incoming orders 1 and 2 give stored orders 6 and 7.
                        int CountTotal = 0;
                        if (_LK_OP_CMD_List != null)
                            CountTotal = _LK_OP_CMD_List.Count;
                        foreach (OP_CMD _OP_CMD in _OP_CMDs)
                        {
                            LK_OP_CMD LK_OP_CMD_T = new LK_OP_CMD();
                            S_AutoCode AC_BLL = new S_AutoCode();
                            string AutoID = AC_BLL.GetRecNewID("Q_Root_LK_OP_CMD", CompanyId);
                            // Each incoming OP_CMD_DE is a full pipe key. A "|0" ending stores
                            // OP_CMD_IS 0, anything else stores 1. OP_IS_AF is not set on this
                            // path. A key shorter than two characters throws and is reported by
                            // the catch.
                            if (_OP_CMD.OP_CMD_DE.Substring(_OP_CMD.OP_CMD_DE.Length - 2) == "|0")
                            {
                                string[] strVPPCMD = _OP_CMD.OP_CMD_DE.Split('|');
                                if (strVPPCMD.Length != 0)
                                {
                                    LK_OP_CMD_T.OP_OP_ID = strOP_ID;
                                    LK_OP_CMD_T.OP_CMD_ID = AutoID;
                                    if (!string.IsNullOrEmpty(strVPPCMD[1]))
                                    {
                                        string[] check_Wuxian = strVPPCMD[1].Split('*');
                                        LK_OP_CMD_T.EQ_MA_NO_P = check_Wuxian[0];
                                        if (check_Wuxian.Length == 2)
                                        {
                                            if (check_Wuxian[1] != null && check_Wuxian[1] != "")
                                                LK_OP_CMD_T.HA_EQ_ID = check_Wuxian[1];
                                        }
                                    }
                                    if (!string.IsNullOrEmpty(strVPPCMD[2]))
                                        LK_OP_CMD_T.EQ_FR_ST = strVPPCMD[2];
                                    if (!string.IsNullOrEmpty(strVPPCMD[3]))
                                        LK_OP_CMD_T.EQ_TO_ST = strVPPCMD[3];
                                    if (!string.IsNullOrEmpty(strVPPCMD[0]))
                                        LK_OP_CMD_T.OP_CMD_DE = strVPPCMD[0];
                                    LK_OP_CMD_T.CMD_ORDER = CountTotal + _OP_CMD.CMD_ORDER;
                                    LK_OP_CMD_T.OP_CMD_IS = 0;
                                    LK_OP_CMD_T.OP_OP_FI = 0;
                                    LK_OP_CMD_T.ISTEMP = 0;
                                }
                            }
                            else
                            {
                                string[] strVPPCMD = _OP_CMD.OP_CMD_DE.Split('|');
                                if (strVPPCMD.Length != 0)
                                {
                                    LK_OP_CMD_T.OP_OP_ID = strOP_ID;
                                    LK_OP_CMD_T.OP_CMD_ID = AutoID;
                                    if (!string.IsNullOrEmpty(strVPPCMD[1]))
                                    {
                                        string[] check_Wuxian = strVPPCMD[1].Split('*');
                                        LK_OP_CMD_T.EQ_MA_NO_P = check_Wuxian[0];
                                        if (check_Wuxian.Length == 2)
                                        {
                                            if (check_Wuxian[1] != null && check_Wuxian[1] != "")
                                                LK_OP_CMD_T.HA_EQ_ID = check_Wuxian[1];
                                        }
                                    }
                                    if (!string.IsNullOrEmpty(strVPPCMD[2]))
                                        LK_OP_CMD_T.EQ_FR_ST = strVPPCMD[2];
                                    if (!string.IsNullOrEmpty(strVPPCMD[3]))
                                        LK_OP_CMD_T.EQ_TO_ST = strVPPCMD[3];
                                    if (!string.IsNullOrEmpty(strVPPCMD[0]))
                                        LK_OP_CMD_T.OP_CMD_DE = strVPPCMD[0];
                                    LK_OP_CMD_T.CMD_ORDER = CountTotal + _OP_CMD.CMD_ORDER;
                                    LK_OP_CMD_T.OP_CMD_IS = 1;
                                    LK_OP_CMD_T.OP_OP_FI = 0;
                                    LK_OP_CMD_T.ISTEMP = 0;
                                }
                            }
                            LK_OP_CMD_T.COMPANY_ID = CompanyId;
                            _LK_OP_CMD_Service.Add(LK_OP_CMD_T);
                        }

                        // After the inserts the ticket is reloaded, and OPHelper.CheckOP_CMD_State
                        // checks all of its commands. The rows stay saved even when a conflict
                        // message comes back.
                        _LK_OP_CMD_List = _LK_OP_CMD_Service.GetList(a => a.OP_OP_ID == strOP_ID, null, 10000, order) as List<LK_OP_CMD>;
                        string ResultInfo = _OPHelper.CheckOP_CMD_State(_LK_OP_CMD_List, args.UserId);
                        if (!string.IsNullOrEmpty(ResultInfo))
                        {
                            _NotiInfo.Icon = NotiIcon.error;
                            _NotiInfo.Info =args.ButtonText+ (this.GetGlobalResourceObject("VppOperTicket.cs", "VOT_SucButConflict") as string) + ResultInfo;
                            return _NotiInfo;
                        }
                        // The control's pending command list for this map and access identity is
                        // set to null only when no conflict was reported.
                        VPPTool.SetListOP_CMD(null, args.MapId, args.AccessIdentity);                        
                        _NotiInfo.Icon = NotiIcon.info;
                        _NotiInfo.Info = args.ButtonText + (this.GetGlobalResourceObject("VppOperTicket.cs", "VOT_Suc") as string);
                        return _NotiInfo;

                    }
                    else
                    {
                        // With no incoming commands, the stored commands are only checked for
                        // conflicts, and nothing is written.
                        if (_LK_OP_CMD_List != null && _LK_OP_CMD_List.Count > 0)
                        {
                            string ResultInfo = _OPHelper.CheckOP_CMD_State(_LK_OP_CMD_List, args.UserId);
                            if (!string.IsNullOrEmpty(ResultInfo))
                            {
                                _NotiInfo.Icon = NotiIcon.error;
                                _NotiInfo.Info = (this.GetGlobalResourceObject("VppOperTicket.cs", "VOT_EQConflict") as string) + ResultInfo;
                                return _NotiInfo;
                            }
                        }
                    }
                    #endregion

                }
                return null;
            }
            catch (Exception ex)
            {
                // The failure notice joins the button text, the "VOT_Failed" resource and the
                // exception message.
                _NotiInfo.Icon = NotiIcon.error;
                _NotiInfo.Info =args.ButtonText+ (this.GetGlobalResourceObject("VppOperTicket.cs", "VOT_Failed") as string) + ex.Message;
                return _NotiInfo;
            }
        }

        /// <summary>
        /// 初始化步骤信息
        /// </summary>
        /// <param name="listOperate">listbox数据</param>
        /// <param name="CodeID">单据ID</param>
        public void InitCmdList(ref List<KeyValue> listOperate, string CodeID)
        {
            // New KeyValue entries are appended to listOperate. The list is not cleared first.
            // Exceptions are swallowed and can leave it partly filled.
            try
            {
                OrderBy order = OrderBy.FromString("CMD_ORDER");//按CMD_ORDER asc排序
                List<LK_OP_CMD> _LK_OP_CMD_List = _LK_OP_CMD_Service.GetList(o => o.OP_OP_ID == CodeID, null, 10000, order) as List<LK_OP_CMD>;
                if (_LK_OP_CMD_List != null && _LK_OP_CMD_List.Count > 0)
                {

                    foreach (LK_OP_CMD item in _LK_OP_CMD_List)
                    {
                        KeyValue keyV = new KeyValue();
                        // Each key is rebuilt in the same order CheckingAndChangeMap produces:
                        // description|equipment|from|to|flag. An empty field is left out together
                        // with its separator, which shifts the positions of the later parts.
                        if (item.OP_CMD_DE != null && item.OP_CMD_DE != "")
                        {
                            keyV.Key = item.OP_CMD_DE;
                            keyV.Value = item.OP_CMD_DE;
                        }
                        if (item.EQ_MA_NO_P != null && item.EQ_MA_NO_P != "")
                        {
                            keyV.Key = keyV.Key + "|" + item.EQ_MA_NO_P;
                        }
                        if (item.EQ_FR_ST != null && item.EQ_FR_ST != "")
                        {
                            keyV.Key = keyV.Key + "|" + item.EQ_FR_ST;
                        }
                        if (item.EQ_TO_ST != null && item.EQ_TO_ST != "")
                        {
                            keyV.Key = keyV.Key + "|" + item.EQ_TO_ST;
                        }
                        if (item.OP_CMD_IS != null)
                            keyV.Key = keyV.Key + "|" + item.OP_CMD_IS;
                        // IsOk is "1" unless the equipment master row exists and its EQ_MA_EL_ST,
                        // as text, differs from the command's from-state. Then it is "0".
                        keyV.IsOk = "1";
                        #region VPP_2_0改写
                        if (!string.IsNullOrEmpty((item.EQ_MA_NO_P ?? "").Trim()))
                        {
                            var listso = _CM_EQ_MA_Service.GetOne(o => o.EQ_MA_NO_P == (item.EQ_MA_NO_P ?? "").Trim());
                            if (listso != null)
                            {
                                if (item.EQ_FR_ST != (listso.EQ_MA_EL_ST + ""))
                                {
                                    keyV.IsOk = "0";
                                }
                            }
                        }
                        #endregion
                        keyV.ID = item.OP_CMD_ID;
                        listOperate.Add(keyV);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 将设备状态存入Session中
        /// </summary>
        /// <param name="accessIdentity"></param>
        /// <param name="MapID">图纸ID</param>
        /// <param name="EQ_ID">设备id</param>
        /// <param name="CompanyId">公司id</param>
        /// <param name="StateID">设备状态</param>
        public bool SetSessionEQState(string accessIdentity, string MapID, string EQ_ID, string CompanyId, string StateID)
        {
            return true;
        }


        /// <summary>
        /// 刷新指令串集合
        /// </summary>
        /// <param name="listOperate"></param>
        /// <param name="CodeID"></param>
        public void RefreshCmdList(ref List<KeyValue> listOperate, string CodeID)
        {
            // Delegates to InitCmdList, so entries are appended to whatever listOperate already
            // holds.
            InitCmdList(ref listOperate, CodeID);
        }
        public SemiAutomaticInfo GetSemiAutomaticInfo(string en_no, string companyId, string entityId)
        {
            throw new NotSupportedException();
        }

        #region 为智能模块使用的方法

        /// <summary>
        /// 设备状态信号数量统计(集合)
        /// </summary>
        /// <param name="states">状态类型</param>
        /// <param name="types">单据类型</param>
        /// <param name="eqs">单据信息集合 单据ID +  设备类型名称</param>
        /// <param name="companyId">单位ID</param>
        /// <param name="codeId"></param>
        /// <param name="listVPPElement">VPP设备listVPPElement</param>
        /// <returns>如1-断开 (333)</returns>
        public Dictionary<string, int> GetEqDynamicsCount(string states, List<string> types, List<BillWithEntity> eqs, string companyId, string codeId, ref List<VPPElement> listVPPElement)
        {
            // Only states and companyId affect the result. The method returns, for each equipment
            // number, how many commands of type-0 tickets in the chosen ticket states refer to it.
            Dictionary<string, int> dicRet = new Dictionary<string, int>();

            //状态转集合
            List<string> stAry = (states ?? "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // When states is null or blank, the ticket states come from the "Executing"
            // configuration of the logged-in company code.
            if (stAry.Count == 0)
            {
                stAry = BrateRex.Qx.Together.Helper.getConfig_ST(LoginInfo.CompanyCode, "Executing");
            }
            string sql = @"select EQ_MA_NO_P Key,count(eq_ma_no_p)||'' Value from OP_OP_TK k
                                left join LK_OP_CMD d on k.OP_OP_ID=d.OP_OP_ID
                                where OP_OP_TY=0 and EQ_MA_NO_P is not null ";
            sql += " AND k.COMPANY_ID = @p0 ";
            if (stAry != null && stAry.Count > 0)
            {
                // Only entries that parse as long are kept, after trimming. Example: "1, 3,x"
                // becomes "IN (1,3)".
                List<string> safeStates = stAry.Where(o => { long n; return o != null && long.TryParse(o.Trim(), out n); }).Select(o => o.Trim()).ToList();
                sql += " AND OP_ST_ID IN (" + string.Join(",", safeStates.ToArray()) + ") ";
            }
            // companyId fills the @p0 parameter. Grouping by equipment number keeps keys unique,
            // so Dictionary.Add cannot hit a duplicate.
            sql += "group by EQ_MA_NO_P";

            //执行
            IList<KeyValue> list = _LK_OP_CMD_Service.GetListBySQL<KeyValue>(sql, companyId);
            foreach (KeyValue kv in list)
            {
                // The SQL turns the count into text by concatenating ''. Convert.ToInt32 parses it
                // back to an integer.
                dicRet.Add(kv.Key, Convert.ToInt32(kv.Value));
            }

            return dicRet;
        }

        /// <summary>
        /// 获取操作票状态
        /// </summary>
        /// <param name="companyId"></param>
        /// <returns></returns>
        public IList<KeyValue> GetStates(string companyId)
        {
            // Maps the company's "PE_OperTicket" status group rows, ordered by GR_ST_ID, to
            // GN_ST_ST_P as Key and GR_NM as Value. A failure returns null, not an empty list.
            List<KeyValue> returnList = new List<KeyValue>();
            var LK_GR_STS = new List<LK_GR_ST>();
            try
            {
                LK_GR_STS = BrateRex.Qx.Extensions.SC<BrateRex.Qx.Module.Common.Service.LK_GR_ST_Service>.I.GetList(A => A.COMPANYID == companyId && A.GN_ST_EN == "PE_OperTicket").OrderBy(A => A.GR_ST_ID).ToList();
                foreach (var item in LK_GR_STS)
                {
                    returnList.Add(new KeyValue()
                    {
                        Key = item.GN_ST_ST_P,
                        Value = item.GR_NM
                    });
                }
            }
            catch (Exception)
            {
                returnList = null;
            }
            return returnList;
        }


        public IList<DataEqByBill> GetDataByEntity(string companyId, string entityId, string states, string codeID)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 获取新的命令序列
        /// </summary>
        /// <param name="CodeID">操作票单据编号</param>
        /// <returns></returns>
        public int GetNewOrder(string CodeID)
        {
            // Returns the command count of the ticket plus one, or 1 when there are none. Example:
            // 4 stored commands give 5.
            int recCount = 1;
            // With no page index GetList returns every command; the page size of 10 limits
            // nothing.
            IList<LK_OP_CMD> _LK_OP_CMD_List = _LK_OP_CMD_Service.GetList(a => a.OP_OP_ID == CodeID, null, 10);
            if (_LK_OP_CMD_List.FirstOrDefault() != null)
            {
                recCount = _LK_OP_CMD_List.Count() + 1;
            }
            return recCount;
        }

        /// <summary>
        /// 新增指令
        /// </summary>
        /// <param name="companyId">公司id</param>
        /// <param name="CodeID">单据id</param>
        /// <param name="txt">指令描述</param>
        /// <param name="id">设备id</param>
        /// <param name="eqId">设备编码</param>
        /// <param name="preStateId">状态id</param>
        /// <param name="isCheck">0:实操；1：检查</param>
        /// <returns></returns>
        public string AddCmdData(string companyId, string CodeID, string txt, string id, string eqId, string preStateId, string isCheck)
        {
            // Returns "" on success and a message string on refusal or failure.
            LK_EQ_ST_Service _LK_EQ_ST_Service = new LK_EQ_ST_Service();
            OPHelper _OPHelper = new OPHelper();
            try
            {
                // When id names an existing command, only its description is replaced and
                // OPHelper.ExplainLK_OP_CMD is applied. When id is not found, the method goes on
                // to add a new command.
                if (!string.IsNullOrEmpty(id))
                {
                    LK_OP_CMD cmd = _LK_OP_CMD_Service.GetOne(a => a.OP_CMD_ID == id);
                    if (cmd != null)
                    {
                        cmd.OP_CMD_DE = txt;
                        _LK_OP_CMD_Service.Update(cmd);
                        _OPHelper.ExplainLK_OP_CMD(cmd);
                        return "";
                    }
                }

                // When the company's "OP_Check_TP" option is "1" and the ticket has an OP_TP_ID,
                // manual additions are refused.
                OP_OP_TK op = _OP_OP_TK_Service.GetOne(a => a.OP_OP_ID == CodeID);
                BrateRex.Qx.Module.Common.Service.T_OPTIONSCENTRAL_Service t_BLL=new BrateRex.Qx.Module.Common.Service.T_OPTIONSCENTRAL_Service();
                T_OPTIONSCENTRAL tc = t_BLL.GetOne(a=>a.STROPTION=="OP_Check_TP"&& a.COMPANYID == companyId);
                if (tc != null)
                {
                    if (tc.STRVALUE.Equals("1") && op != null && !string.IsNullOrEmpty(op.OP_TP_ID))//此操作票启用了典型票 并且已经使用了典型票，不允许手工添加内容
                    {
                        return "此操作票已引用典型票，不允许手动增加指令！";
                    }
                }
                string OP_CMD_DE = string.Empty;

                // Both branches below pass OP_CMD_IS, OP_CMD_IS_KEY and IS_DATE as 0, with an
                // empty type and command number.
                int strOP_CMD_IS = 0;
                int strOP_CMD_IS_KEY = 0;
                int strIS_DATE = 0;
                string strTY = string.Empty;
                string strCMD_NO = string.Empty;

                if (isCheck == "1")
                {
                    // For isCheck "1", one command is added per check item of the equipment at
                    // preStateId, in OP_CMD_OR order. A non-numeric preStateId throws, and the
                    // catch reports it.
                    List<LK_EQ_ST> LK_EQ_STList = _LK_EQ_ST_Service.GetList(o => o.TY_ST_EQ_ID == eqId &&
                        o.TY_ST_ST_ID == Convert.ToInt32(preStateId)).OrderBy(o => o.OP_CMD_OR).ToList();

                    List<LK_OP_CMD> _LK_OP_CMD_List = new List<LK_OP_CMD>();
                    for (int i = 0; i < LK_EQ_STList.Count(); i++)
                    {
                        OP_CMD_DE = LK_EQ_STList[i].OP_CMD;
                        LK_OP_CMD _LK_OP_CMD = AddCMD(companyId, preStateId, eqId, CodeID,
                            OP_CMD_DE, strOP_CMD_IS, strOP_CMD_IS_KEY, strIS_DATE, strTY, strCMD_NO, CodeID);
                        _LK_OP_CMD_List.Add(_LK_OP_CMD);
                    }

                    // ExplainLK_OP_CMD runs only after every check command has been added.
                    for (int i = 0; i < _LK_OP_CMD_List.Count; i++)
                    {
                        LK_OP_CMD _LK_OP_CMD = _LK_OP_CMD_List[i];
                        _OPHelper.ExplainLK_OP_CMD(_LK_OP_CMD);
                    }

                    // With no check items nothing was added, and a message is returned instead of
                    // "".
                    if (_LK_OP_CMD_List.Count == 0)
                    {
                        return "此设备没有检查项！";
                    }
                }
                else
                {
                    // Any isCheck value other than "1" adds a single command with the caller's
                    // text, which must not be empty.
                    if (string.IsNullOrEmpty(txt))
                    {
                        return "请填写指令描述!";
                    }
                    OP_CMD_DE = txt;
                    AddCMD(companyId, preStateId, eqId, CodeID,
                        OP_CMD_DE, strOP_CMD_IS, strOP_CMD_IS_KEY, strIS_DATE, strTY, strCMD_NO, CodeID);
                }

                return "";
            }
            catch (Exception ex)
            {
                // Errors are returned as formatted text and never rethrown.
                return string.Format("增加失败!详细原因:{0}", ex.Message);
            }
        }

        private LK_OP_CMD AddCMD(string companyId, string preStateId, string eqId, string strOP_ID, string strCMD_DE, int strOP_CMD_IS, int strOP_CMD_IS_KEY, int strIS_DATE, string strTY, string strCMD_NO, string CodeID)
        {
            // A new command id comes from S_AutoCode. The row records preStateId as its from-state
            // and the current time.
            S_AutoCode AC_BLL = new S_AutoCode();
            string idCode = AC_BLL.GetRecNewID("Q_Root_LK_OP_CMD", companyId);
            LK_OP_CMD _LK_OP_CMD_T = new LK_OP_CMD();
            _LK_OP_CMD_T.EQ_FR_ST = preStateId;
            _LK_OP_CMD_T.EQ_MA_NO_P = eqId;
            _LK_OP_CMD_T.OP_CMD_ID = idCode;
            _LK_OP_CMD_T.OP_OP_ID = strOP_ID;
            _LK_OP_CMD_T.OP_CMD_DE = strCMD_DE;
            _LK_OP_CMD_T.ISTEMP = 0;
            _LK_OP_CMD_T.OP_OP_DT = DateTime.Now;
            _LK_OP_CMD_T.OP_OP_FI = 0;

            // The count is read before the insert, so the new command is numbered after the
            // existing ones. An empty ticket gives CMD_ORDER 1.
            int recCount = _LK_OP_CMD_Service.GetCount(a => a.OP_OP_ID == strOP_ID);
            _LK_OP_CMD_T.CMD_ORDER = recCount + 1;
            _LK_OP_CMD_T.OP_CMD_IS = strOP_CMD_IS;
            _LK_OP_CMD_T.OP_CMD_IS_KEY = strOP_CMD_IS_KEY;
            _LK_OP_CMD_T.COMPANY_ID = companyId;
            _LK_OP_CMD_T.IS_DATE = strIS_DATE;
            _LK_OP_CMD_T.OP_CMD_TY = strTY;
            _LK_OP_CMD_T.OP_CMD_NO = strCMD_NO;

            _LK_OP_CMD_Service.Add(_LK_OP_CMD_T);
            // GetNewOrder counts the new command too, so it is one past CMD_ORDER; the order
            // update then keeps the command last and renumbers the ticket 1..n.
            int newOrder = GetNewOrder(CodeID);
            if (_LK_OP_CMD_T.CMD_ORDER != newOrder)
            {
                //此条件下需要重新计算指令顺存。
                OPHelper _OPHelper = new OPHelper();
                _OPHelper.UpdateOrderOnOperTicket(newOrder.ToString(), _LK_OP_CMD_T.OP_CMD_ID, _LK_OP_CMD_T.OP_OP_ID);
            }

            return _LK_OP_CMD_T;
        }

        /// <summary>
        /// 重排操作指令顺序
        /// </summary>
        /// <param name="companyId">公司ID</param>
        /// <param name="CodeID">操作票ID</param>
        /// <returns></returns>
        public string AutoOrder(string companyId, string CodeID)
        {
            // Renumbers every command of the ticket in three groups: OP_CMD_IS 0 with OP_IS_AF 0
            // first, then OP_CMD_IS 1, then OP_CMD_IS 0 with OP_IS_AF 1. Each group keeps its
            // current CMD_ORDER order.
            IList<LK_OP_CMD> Cmdlist = _LK_OP_CMD_Service.GetList(a => a.OP_OP_ID == CodeID && a.COMPANY_ID == companyId);
            //查询提示指令
            List<LK_OP_CMD> CmdlistProposal = Cmdlist.Where(o => o.OP_CMD_IS == 1).OrderBy(o => o.CMD_ORDER).ToList();
            //查询操作前提示指令
            List<LK_OP_CMD> CmdlistProposalBeg = Cmdlist.Where(o => o.OP_CMD_IS == 0 && o.OP_IS_AF == 1).OrderBy(o => o.CMD_ORDER).ToList();
            //查询操作指令
            List<LK_OP_CMD> CmdlistOperate = Cmdlist.Where(o => o.OP_CMD_IS == 0 && o.OP_IS_AF == 0).OrderBy(o => o.CMD_ORDER).ToList();

            // Example: 2 commands in the first group, 3 in the second and 1 in the third get
            // orders 1–2, 3–5 and 6. Commands outside all three groups keep their old CMD_ORDER.
            int num = 1;
            for (int i = 0; i < CmdlistOperate.Count; i++)
            {
                CmdlistOperate[i].CMD_ORDER = num;
                num++;
            }
            for (int i = 0; i < CmdlistProposal.Count; i++)
            {
                CmdlistProposal[i].CMD_ORDER = num;
                num++;
            }
            for (int i = 0; i < CmdlistProposalBeg.Count; i++)
            {
                CmdlistProposalBeg[i].CMD_ORDER = num;
                num++;
            }
            // The whole list is written back, including commands that were not renumbered.
            _LK_OP_CMD_Service.Update(Cmdlist);
            return "";
        }

        /// <summary>
        /// 上下移动指令
        /// </summary>
        /// <param name="companyId"></param>
        /// <param name="CodeID"></param>
        /// <param name="id"></param>
        /// <param name="isUp">true:1 or false:-1</param>
        /// <returns></returns>
        public string MoveCMDOrder(string companyId, string CodeID, string id, string isUp)
        {
            // Commands are sorted by current CMD_ORDER, and the command to move is found by id
            // among them.
            List<LK_OP_CMD> getList = _LK_OP_CMD_Service.GetList(a => a.OP_OP_ID == CodeID && a.COMPANY_ID == companyId).OrderBy(o => o.CMD_ORDER).ToList();
            LK_OP_CMD ops = getList.FirstOrDefault(o => o.OP_CMD_ID == id);

            // OP_CMD_IS 1 commands stay where they are. The method returns the refusal message,
            // and no order is changed.
            if (ops.OP_CMD_IS == 1)
            {
                return "指令不可以移动顺序！";
            }
            // Positions are spread on a float scale so the moved command can be slotted between
            // neighbours: original index i, moved up to i-1.5 when isUp is "1" and down to i+1.5
            // otherwise. Example with four commands where index 1 moves down: keys 0, 2.5, 2, 3
            // sort to 0, 2, 2.5, 3, so it swaps with index 2.
            float newpos =0;
            //以下算法新加入位置信息,i是原始位置，i+1.5是新的位置，如果是向上是,i-1.5
            Dictionary<float, LK_OP_CMD> maplist = new Dictionary<float, LK_OP_CMD>();
            for (int i = 0; i < getList.Count; i++)
            {
                if (getList[i]==ops)
                {
                    newpos = i;
                    // An isUp of "1" moves the command up and any other integer moves it down.
                    // Example with moving up: index 2 becomes 0.5, and the keys 0, 1, 0.5, 3 sort
                    // to 0, 0.5, 1, 3, so it swaps with index 1. The first command moving up, or
                    // the last moving down, stays in place. Keys never collide, because i ± 1.5 is
                    // never a whole number.
                    newpos = newpos + (Convert.ToInt32(isUp) == 1 ? -1.5f : 1.5f);
                    maplist.Add(newpos, getList[i]);
                }
                else
                    maplist.Add(i,getList[i]);
            }
            
            //对应的位置作排序，然后对生成的列表中的指令重新从1开始赋值
            List<float> i2list = maplist.OrderBy(o => o.Key).Select(o => o.Key).ToList();
            // Orders are reassigned 1..n following the sorted keys, which also closes any gaps
            // left in the old numbering.
            for (int i = 0; i < i2list.Count; i++)
            {
                maplist[i2list[i]].CMD_ORDER = i + 1;
            }
            _LK_OP_CMD_Service.Update(getList);
            return "";
        }

        #endregion
    }
}
