/*
 * Serves the operation ticket pages as a helper. It fills Telerik combo boxes with lookup rows,
 * keeps the step order of ticket commands (LK_OP_CMD) and template commands (LK_TP_CMD), and adds,
 * updates and imports those commands. It checks each proposed device state change against logic
 * expressions and builds the command text for it. Most of the checking works on per-user lists
 * kept in the ASP.NET session: ManualInitData or VPPInitData must fill them first. After that,
 * ManualLogicCheck, SyntheticOPCMD, GetCurrentEQState and VPPLogicCheck read them,
 * ManuaAddEQInfoToList extends them, and ManuaSetEQState writes a device's new state back. Almost
 * every public method catches its own exceptions and returns a message string, an empty result or
 * null instead of throwing.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using System.IO;
using BrateRex.Qx.Extensions;
using Telerik.Web.UI;

// 导入命名空间 
using BrateRex.Qx.ORM.OpenAccess;
using BrateRex.Qx.OperTicket.Service;
using BrateRex.Qx.OperTicket.Domain;
using BrateRex.Qx.Module.Common.Service;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.Doc.Service;
using BrateRex.Qx.Safety.WorkFlow.Service;
using BrateRex.Qx.Safety.WorkFlow.Domain;
using BrateRex.Qx.VPP.Domain;
using BrateRex.Qx.VPP.Service;
using BrateRex.Qx.Sys.BLL;
using BrateRex.Qx.Together;
using BrateRex.Qx.IsoCert.Service;
using BrateRex.Qx.IsoCert.Domain;
using System.Text.RegularExpressions;
using BrateRex.EHS.Service;
using BrateRex.EHS.Domain;
using System.Security.Cryptography;
using Newtonsoft.Json;
using BrateRex.Qx.VPP.Helper;
namespace BrateRex.Qx.OperTicket.HelperInfo
{
    /// <summary>
    /// Derives from Page so that GetGlobalResourceObject is available for the localized messages
    /// built throughout. The instance list fields are only working copies: almost every method
    /// first reloads them from session through the GetList helpers. A change made to one of them
    /// lasts between requests only when a matching SetList call stores the list back.
    /// </summary>
    public class OPHelper : System.Web.UI.Page
    {
        /// <summary>
        /// This service is static, like _CM_EQ_TY_Service and _LU_OP_RO_Service below, because the
        /// static Bind methods need it. Each of the three is shared by every instance of the
        /// helper. This one is also used by GetLU_OP_VBWithName during Excel import.
        /// </summary>
        private static LU_OP_VB_Service _LU_OP_VB_Service = new LU_OP_VB_Service();
        private LK_EQ_TY_ST_Service _LK_EQ_TY_ST_Service = new LK_EQ_TY_ST_Service();
        private LK_EQ_TY_VB_Service _LK_EQ_TY_VB_Service = new LK_EQ_TY_VB_Service();
        private LK_OP_TY_EQ_Service _LK_OP_TY_EQ_Service = new LK_OP_TY_EQ_Service();
        private static CM_EQ_TY_Service _CM_EQ_TY_Service = new CM_EQ_TY_Service();
        private OP_TP_TK_Service _OP_TP_TK_Service = new OP_TP_TK_Service();
        private LU_OP_TY_Service _LU_OP_TY_Service = new LU_OP_TY_Service();
        private LK_OP_CMD_Service _LK_OP_CMD_Service = new LK_OP_CMD_Service();
        private LK_TP_CMD_Service _LK_TP_CMD_Service = new LK_TP_CMD_Service();
        private LU_GN_ST_Service _LU_GN_ST_Service = new LU_GN_ST_Service();
        private LK_ES_ES_Service _LK_ES_ES_Service = new LK_ES_ES_Service();
        private static LU_OP_RO_Service _LU_OP_RO_Service = new LU_OP_RO_Service();
        private PA_EQSTATUS_Service _PA_EQSTATUS_Service = new PA_EQSTATUS_Service();
        private CM_EQ_MA_Service _CM_EQ_MA_Service = new CM_EQ_MA_Service();
        private LK_EQ_ES_Service _LK_EQ_ES_Service = new LK_EQ_ES_Service();
        private LK_MA_EL_Service _LK_MA_EL_Service = new LK_MA_EL_Service();

        /// <summary>
        /// Filled by ManualInitData and VPPInitData with the company's rows in the "OperTicket"
        /// group, then copied to session so that GetListT_OPTIONSCENTRAL can return them later.
        /// </summary>
        private List<T_OPTIONSCENTRAL> _ListT_OPTIONSCENTRAL = new List<T_OPTIONSCENTRAL>();
        private T_OPTIONSCENTRAL_Service _T_OPTIONSCENTRAL_Service = new T_OPTIONSCENTRAL_Service();


        #region 私有变量 

        /// <summary>
        /// Working copy of the cached device list for the current user and map.
        /// ManuaAddEQInfoToList reassigns it and GetEQ_IDByEQ_RN adds to it, so a caller that reads
        /// this field right after those calls sees the devices they just loaded.
        /// </summary>
        private List<CM_EQ_MA> _CM_EQ_MAList = new List<CM_EQ_MA>();
        private List<LU_GN_ST> _LU_GN_STList = new List<LU_GN_ST>();
        private List<LK_EQ_TY_ST> _LK_EQ_TY_STList = new List<LK_EQ_TY_ST>();
        private List<LK_EQ_ES> _LK_EQ_ESList = new List<LK_EQ_ES>();
        /// <summary>
        /// Collected by VPPInitData from SA_IS_PO rows, with one entry per HA_EQ_ID, and then
        /// stored in session. It is an instance field, so repeated VPPInitData calls on the same
        /// helper keep adding to it.
        /// </summary>
        private List<GWinfo> _ListGWinfo = new List<GWinfo>();

        #endregion

        #region 专业Begin
        /// <summary>
        /// 动态货专业
        /// 创建时间: 2013年9月3日 14:25:40
        /// </summary>
        public static void BindOP_VB(Telerik.Web.UI.RadComboBox radCmb, bool addNone, string strCompanyID)
        {
            // 构造表达式
            var lu_OP_VBss = _LU_OP_VB_Service.GetList(a => a.COMPANY_ID == strCompanyID);

            // Binds only when at least one row exists. With no rows, DataBind is not called and
            // the combo keeps the items it already had.
            if (lu_OP_VBss.FirstOrDefault() != null)
            {
                radCmb.DataSource = lu_OP_VBss;
                radCmb.DataTextField = "OP_VB_NM";
                radCmb.DataValueField = "OP_VB_ID";
                radCmb.DataBind();
            }

            if (addNone)
            {
                // Inserted after binding, so the "(无)" item with a null value always lands at
                // index 0, ahead of the bound rows. If nothing was bound, it is the only new item.
                radCmb.Items.Insert(0, new RadComboBoxItem("(无)", null));
            }
        }

        #endregion Endregion

        #region 类型Begin
        /// <summary>
        /// 动态化类型
        /// 创建时间: 2013年9月3日 14:25:40
        /// </summary>
        public static void BindEQ_TY(Telerik.Web.UI.RadComboBox radCmb, bool addNone, string strCompanyID)
        {
            // 构造表达式
            var eQ_TYs = _CM_EQ_TY_Service.GetList(a => a.COMPANY_ID == strCompanyID && a.DELETEFLAG == 0);

            // Only rows of the company with DELETEFLAG 0 are offered. Each item's value is the
            // type key EQ_TY_TY_P, not a row id.
            if (eQ_TYs.FirstOrDefault() != null)
            {

                radCmb.DataSource = eQ_TYs;
                radCmb.DataTextField = "EQ_TY_DE";
                // Callers that read SelectedValue get EQ_TY_TY_P. That value can be passed to
                // BindVB_TY_ID or BindST_TY_ID as strTyID.
                radCmb.DataValueField = "EQ_TY_TY_P";
                radCmb.DataBind();
            }

            if (addNone)
            {
                radCmb.Items.Insert(0, new RadComboBoxItem("(无)", null));
            }
        }
        #endregion Endregion

        #region 设备类型与状态关系Begin

        public void BindVB_TY_ID(Telerik.Web.UI.RadComboBox radCmb, string strTyID, bool addNone, string strCompanyID)
        {

            // Returns the LU_OP_VB entities linked to this type through LK_EQ_TY_VB. The
            // strCompanyID argument is passed on, but GetOP_VB_ListWithTy does not filter on it.
            IList<LU_OP_VB> lstVBs = GetOP_VB_ListWithTy(strTyID, strCompanyID);

            if (lstVBs.FirstOrDefault() != null)
            {
                radCmb.DataSource = lstVBs;
                radCmb.DataTextField = "OP_VB_NM";
                radCmb.DataValueField = "OP_VB_ID";
                radCmb.DataBind();
            }

            if (addNone)
            {
                radCmb.Items.Insert(0, new RadComboBoxItem("(无)", null));
            }
        }



        /// <summary>
        /// 动态化状态类型（状态正则表达式为truevalue=falsevalue）
        /// 创建时间: 2013年9月4日 11:37:05
        /// </summary>
        public void BindST_TY_ID(Telerik.Web.UI.RadComboBox radCmb, string strTyID, bool addNone, string strCompanyID, string strEntityID)
        {
            // A null combo makes the call a no-op, so pages can call it before a control is
            // created.
            if (radCmb == null) { return; }

            IList<LU_GN_ST> lstEQ_STs = GetEQ_ST_ListByTy(strTyID, strEntityID, strCompanyID);

            // A null result, which GetEQ_ST_ListByTy returns when it catches an exception, is
            // handled the same way as an empty list.
            if (lstEQ_STs != null && lstEQ_STs.FirstOrDefault() != null)
            {
                radCmb.DataSource = lstEQ_STs;
                radCmb.DataTextField = "GN_ST_DE";
                radCmb.DataValueField = "GN_ST_ST_P";
                radCmb.DataBind();
            }
            else
            {
                // With no states found, the combo is rebound to a null source rather than left
                // bound to the previous type's states. "(无)" is then inserted below if requested.
                radCmb.DataSource = null;
                radCmb.DataBind();
            }

            if (addNone)
            {
                radCmb.Items.Insert(0, new RadComboBoxItem("(无)", null));
            }
        }

        /// <summary>
        /// 动态化操作票状态
        /// 创建时间: 2013年9月10日 15:06:27
        /// </summary>
        public void BindCMD_ST(Telerik.Web.UI.RadComboBox radCmb, bool addNone, string strCompanyID)
        {
            if (radCmb == null) { return; }
            #region 新修改
            // OrderBy here is deferred LINQ, so the ordered sequence is enumerated once by
            // FirstOrDefault and again by DataBind. The items appear in OP_ST_OR order.
            var lK_OP_STss = BrateRex.Qx.Extensions.SC<LU_OP_ST_Service>.I.GetList(o => (o.COMPANY_ID == strCompanyID)).OrderBy(o=>o.OP_ST_OR);

            // 调用方法
            if (lK_OP_STss.FirstOrDefault() != null)
            {
                radCmb.DataSource = lK_OP_STss;
                radCmb.DataTextField = "OP_ST_NM";
                radCmb.DataValueField = "OP_ST_ID";
                radCmb.DataBind();
            }

            if (addNone)
            {
                radCmb.Items.Insert(0, new RadComboBoxItem("(无)", null));
            }
            #endregion
        }
        /// <summary>
        /// 加载类型
        /// </summary>
        /// <param name="strTyNo"></param>
        /// <param name="strCompanyID"></param>
        /// <returns></returns>
        public IList<LU_OP_VB> GetOP_VB_ListWithTy(string strTyNo, string strCompanyID)
        {
            // Walks the LK_EQ_TY_VB links for the type and collects each link's LU_OP_VB
            // navigation entity. Links without an entity are skipped and duplicates are kept. An
            // empty list means no links were found. Any exception gives null, so callers must tell
            // null apart from empty.
            IList<LU_OP_VB> lst = new List<LU_OP_VB>();
            try
            {
                var lK_EQ_TY_VBss = _LK_EQ_TY_VB_Service.GetList(a => a.TY_VB_TY_ID == strTyNo);
                if (lK_EQ_TY_VBss.FirstOrDefault() != null)
                {
                    foreach (var l in lK_EQ_TY_VBss)
                    {
                        // Reads the navigation property on each link. No second query is written
                        // here for the linked LU_OP_VB.
                        var entity = l.LU_OP_VB;
                        if (entity != null)
                            lst.Add(entity);
                    }
                }
            }
            catch
            {
                // Returns null instead of a partial list, so any exception discards every entity
                // collected so far.
                return null;
            }
            return lst;

        }



        /// <summary>
        /// 根据编码获取相关的操作指令状态(状态正则表达式为truevalue=falsevalue) 
        /// 创建时间: 2013年9月5日 15:10:11
        /// </summary>
        /// <param name="strEQ_TY_ID"></param>
        /// <returns></returns>
        public IList<LU_GN_ST> GetEQ_ST_ListByTy(string strEQ_TY_ID, string strEQ_EntityID, string strCompanyID)
        {
            // Builds the list of states used by a type's transitions. The states are loaded once,
            // filtered by company (SYS_ID), entity (GN_ST_EN) and not deleted. For each
            // LK_EQ_TY_ST row of the type, the from state and then the to state are added if found
            // and not already present. Example: rows 0→1, 1→0 and 1→2 give states 0, 1, 2 in that
            // order. A type with no transitions, or no matching states, gives an empty list.
            IList<LU_GN_ST> lst = new List<LU_GN_ST>();
            try
            {

                var lK_EQ_TY_STss = _LK_EQ_TY_ST_Service.GetList(a => a.TY_ST_TY_ID == strEQ_TY_ID);
                if (lK_EQ_TY_STss.FirstOrDefault() != null)
                {
                    // Loaded once, outside the loop, so each transition row is matched against
                    // this list with no further query per row.
                    var ltem = _LU_GN_ST_Service.GetList(a => a.SYS_ID == strCompanyID && a.GN_ST_EN == strEQ_EntityID && a.DELETEFLAG == 0);
                    if (ltem.FirstOrDefault() != null)
                    {
                        foreach (var l in lK_EQ_TY_STss)
                        {
                            // EQ_FR_ST and EQ_TO_ST are stored as text. A null or non-numeric
                            // value makes int.Parse throw, and the catch below turns the whole
                            // result into null.
                            int intST_ID = int.Parse(l.EQ_FR_ST);
                            var lu_GN_STss = ltem.Where(a => a.GN_ST_ST_P == intST_ID).FirstOrDefault();
                            // The Contains check keeps a state that is reached by several
                            // transitions from being listed twice.
                            if (lu_GN_STss != null && !lst.Contains(lu_GN_STss))
                                lst.Add(lu_GN_STss);

                            intST_ID = int.Parse(l.EQ_TO_ST);
                            var lu_GN_STss2 = ltem.Where(a => a.GN_ST_ST_P == intST_ID).FirstOrDefault();
                            if (lu_GN_STss2 != null && !lst.Contains(lu_GN_STss2))
                                lst.Add(lu_GN_STss2);

                        }

                    }
                }
            }
            catch
            {
                return null;
            }
            return lst;

        }
        #endregion Endregion

        #region 设备与操作类型关系Begin

        /// <summary>
        /// 根据操作类型加载设备
        /// 创建时间: 2013年9月5日 15:10:11
        /// </summary>
        /// <param name="strOP_TY"></param>
        /// <returns></returns>
        public IList<CM_EQ_MA> GetEL_ListByOP_TY(string strOP_TY)
        {
            // Same pattern as GetOP_VB_ListWithTy: it collects the CM_EQ_MA navigation entity of
            // every LK_OP_TY_EQ link for the operation type. Null entities are skipped, duplicates
            // are kept, and null is returned on any exception.
            List<CM_EQ_MA> lst = new List<CM_EQ_MA>();
            try
            {
                var lK_OP_TY_EQss = _LK_OP_TY_EQ_Service.GetList(a => a.OP_TY_TY_ID == strOP_TY);
                if (lK_OP_TY_EQss.FirstOrDefault() != null)
                {
                    foreach (var l in lK_OP_TY_EQss)
                    {
                        var entity = l.CM_EQ_MA;
                        if (entity != null)
                            lst.Add(entity);
                    }
                }
            }
            catch
            {
                return null;
            }
            return lst;

        }

        #endregion Endregion

        #region 设备与映射关系Begin

        /// <summary>
        /// 根据映射图加载设备
        /// 创建时间: 2013年9月5日 15:10:11
        /// </summary>
        /// <param name="MAP_ID"></param>
        /// <returns></returns>
        public IList<CM_EQ_MA> GetEL_ListByMAP_ID(string MAP_ID)
        {
            // Collects the distinct device numbers linked to a map through LK_MA_EL, then loads
            // all of those devices in a single query. No company filter is applied. A map with no
            // links gives an empty list; an exception gives null.
            List<CM_EQ_MA> lst = new List<CM_EQ_MA>();
            try
            {
                var lK_MA_ELss = _LK_MA_EL_Service.GetList(a => a.MA_EL_MA_ID == MAP_ID);
                if (lK_MA_ELss.FirstOrDefault() != null)
                {
                    List<string> ListEQ_ID = new List<string>();
                    foreach (var l in lK_MA_ELss)
                    {
                        if (l.MA_EL_EQ_ID != null)
                        {
                            // Keeps the device ids distinct so that the Contains list passed to
                            // the device query below has no repeats.
                            if (!ListEQ_ID.Contains(l.MA_EL_EQ_ID)) ListEQ_ID.Add(l.MA_EL_EQ_ID);
                        }
                    }
                    // Replaces the empty list with the query result. The devices come back in the
                    // service's order, not the order of the links.
                    lst = _CM_EQ_MA_Service.GetList(o => ListEQ_ID.Contains(o.EQ_MA_NO_P)).ToList();
                }
            }
            catch
            {
                return null;
            }
            return lst;

        }

        #endregion Endregion

        #region 调整顺序Begin
        /// <summary>
        /// 调整某个操作顺序号
        /// 创建时间: 2013年9月11日 17:19:31
        /// </summary>
        /// <param name="strNewOr"></param>
        /// <param name="strCodeID"></param>
        /// <param name="strOpID"></param>
        /// <returns></returns>
        public string UpdateOrderOnOperTicket(string strNewOr, string strCodeID, string strOpID)
        {
            // Moves one command of a ticket to a new position and renumbers every command of that
            // ticket 1..n. Nothing happens when any argument is empty. The returned string is
            // always empty. Failures, such as a non-numeric strNewOr or an unknown command,
            // surface as exceptions to the caller.
            string strMsg = string.Empty;
            if (!string.IsNullOrEmpty(strNewOr) && !string.IsNullOrEmpty(strCodeID) && !string.IsNullOrEmpty(strOpID))
            {
                // 构造表达式
                var ss = _LK_OP_CMD_Service.GetOne(a => a.OP_OP_ID == strOpID && a.OP_CMD_ID == strCodeID); ;

                // Sorted ascending by CMD_ORDER. ListAnewOrder treats the stored CMD_ORDER of the
                // moved command as a 1-based index into this list, so the ticket's orders are
                // expected to run 1..n with no gaps. The Delete methods restore that after a
                // removal.
                IList<LK_OP_CMD> List_LK_OP_CMD = _LK_OP_CMD_Service.GetList(o => o.OP_OP_ID == strOpID).OrderBy(o => o.CMD_ORDER).ToList();
                // Convert.ToInt32 throws FormatException when strNewOr is not a number.
                // ListAnewOrder clamps an out-of-range new position.
                List_LK_OP_CMD = ListAnewOrder(List_LK_OP_CMD, Convert.ToInt32(ss.CMD_ORDER), Convert.ToInt32(strNewOr));
                // Every command gets a fresh order starting at 1 and is updated, including
                // commands whose position did not change.
                int cn = 1;
                foreach (LK_OP_CMD lk in List_LK_OP_CMD)
                {
                    lk.CMD_ORDER = cn;
                    cn++;
                    _LK_OP_CMD_Service.Update(lk, true);
                }
            }
            return strMsg;

        }
        /// <summary>
        /// 调整某个模板顺序号
        /// 创建时间: 2013年9月11日 17:19:31
        /// </summary>
        /// <param name="strNewOr"></param>
        /// <param name="strCodeID"></param>
        /// <param name="strOpID"></param>
        /// <returns></returns>
        public string UpdateOrderOnOP_Template(string strNewOr, string strCodeID, string strOpID)
        {
            string strMsg = string.Empty;
            if (!string.IsNullOrEmpty(strNewOr) && !string.IsNullOrEmpty(strCodeID) && !string.IsNullOrEmpty(strOpID))
            {
                // 构造表达式
                LK_TP_CMD lK_TP_CMD = _LK_TP_CMD_Service.GetOne(a => a.TP_OP_ID == strOpID && a.TP_CMD_ID == strCodeID);
                //最新获得原操作步骤 并根据顺序从小到大升序排序
                OrderBy order = OrderBy.FromString("CMD_ORDER"); // 根据 sord 排序
                // The sort comes from the OrderBy argument built from "CMD_ORDER". The reordering
                // below relies on that ascending order in the same way as the ticket version does.
                IList<LK_TP_CMD> ListLK_TP_CMD = _LK_TP_CMD_Service.GetList(o => o.TP_OP_ID == strOpID, null, 10, order);

                // The template's stored CMD_ORDER is used as the old 1-based position. The
                // renumbering loop then writes 1..n back for every template command.
                ListLK_TP_CMD = ListAnewOrder(ListLK_TP_CMD, Convert.ToInt32(lK_TP_CMD.CMD_ORDER), Convert.ToInt32(strNewOr));
                int cn = 1;
                foreach (LK_TP_CMD lk in ListLK_TP_CMD)
                {
                    lk.CMD_ORDER = cn;
                    _LK_TP_CMD_Service.Update(lk, true);
                    cn++;
                }
            }
            return strMsg;

        }


        /// <summary>
        /// Returns a new list in which the item at 1-based position old_OR sits at new_OR and the
        /// items in between shift by one. The new position is clamped to 1..Count. old_OR must lie
        /// within 1..Count or the indexing throws. An empty input gives an empty list. Example: A B
        /// C D E with old 2 and new 4 gives A C D B E. With old 4 and new 2 it gives A D B C E.
        /// </summary>
        public IList<LK_OP_CMD> ListAnewOrder(IList<LK_OP_CMD> List_Object_One, int old_OR, int new_OR)
        {            
            // Clamp example: with 5 items, new_OR 9 becomes 5, so the item moves to the end.
            // new_OR 0 or a negative value becomes 1.
            if (new_OR > List_Object_One.Count)  //最大顺序号
            {
                new_OR = List_Object_One.Count;
            }
            else if (new_OR < 1)  //最小顺序号
            {
                new_OR = 1;
            }

            IList<LK_OP_CMD> List_OP_CMD = new List<LK_OP_CMD>();

            for (int i = 1; i < List_Object_One.Count + 1; i++)
            {
                // The moved item is placed once, at its target position. List_Object_One[old_OR -
                // 1] converts the 1-based order to a 0-based index.
                if (i == new_OR)
                {
                    List_OP_CMD.Add(List_Object_One[(old_OR - 1)]);  //向集合中Add上该位置“喜新厌旧”的新数据   
                }
                else if ((new_OR > old_OR) && (new_OR > i) && (i >= old_OR))
                {
                    // Moving later: positions old_OR up to new_OR-1 take the item one place after
                    // them, filling the gap left by the moved item. In the A→E example with old 2
                    // and new 4, position 2 gets C and position 3 gets D.
                    List_OP_CMD.Add(List_Object_One[i]);  //当往后移顺序号时，序号在旧顺序号和新顺序号之间的，向集合中依次Add新数据
                }
                else if ((new_OR < old_OR) && (new_OR < i) && (i <= old_OR))
                {
                    // Moving earlier: positions new_OR+1 up to old_OR take the item one place
                    // before them. With old 4 and new 2, position 3 gets B and position 4 gets C.
                    List_OP_CMD.Add(List_Object_One[i - 2]);  //当往前移顺序号时，序号在旧顺序号和新顺序号之间的，向集合中依次Add新数据
                }
                else
                {
                    // Positions outside the shifted range keep their own item. When old_OR equals
                    // new_OR, every position falls here except the target, which gets its own item
                    // back.
                    List_OP_CMD.Add(List_Object_One[i - 1]);  //正常时，向集合中依次Add新数据      
                }
            }
            return List_OP_CMD;


        }

        /// <summary>
        /// Same algorithm as the LK_OP_CMD overload, for template commands. A change to the
        /// shifting rules has to be made in both to keep ticket and template ordering alike.
        /// </summary>
        public IList<LK_TP_CMD> ListAnewOrder(IList<LK_TP_CMD> List_Object_One, int old_OR, int new_OR)
        {
            if (new_OR > List_Object_One.Count)  //最大顺序号
            {
                new_OR = List_Object_One.Count;
            }
            else if (new_OR < 1)  //最小顺序号
            {
                new_OR = 1;
            }

            IList<LK_TP_CMD> List_TP_CMD = new List<LK_TP_CMD>();

            for (int i = 1; i < List_Object_One.Count + 1; i++)
            {
                if (i == new_OR)
                {
                    List_TP_CMD.Add(List_Object_One[(old_OR - 1)]);  //向集合中Add上该位置“喜新厌旧”的新数据   
                }
                else if ((new_OR > old_OR) && (new_OR > i) && (i >= old_OR))
                {
                    List_TP_CMD.Add(List_Object_One[i]);  //当往后移顺序号时，序号在旧顺序号和新顺序号之间的，向集合中依次Add新数据
                }
                else if ((new_OR < old_OR) && (new_OR < i) && (i <= old_OR))
                {
                    List_TP_CMD.Add(List_Object_One[i - 2]);  //当往前移顺序号时，序号在旧顺序号和新顺序号之间的，向集合中依次Add新数据
                }
                else
                {
                    List_TP_CMD.Add(List_Object_One[i - 1]);  //正常时，向集合中依次Add新数据      
                }
            }
            return List_TP_CMD;


        }

        #endregion Endregion

        #region 删除顺序Begin
        /// <summary>
        /// 删除某个操作顺序号
        /// 创建时间: 2013年9月11日 17:19:31
        /// </summary>
        /// <param name="strOpID"></param>
        /// <returns></returns>
        public string DeleteOrderOnOperTicket(string strOpID)
        {
            // Deletes nothing itself. It closes gaps in a ticket's command order, normally after a
            // row was removed, by renumbering the remaining commands 1..n in their current order.
            // Example: orders 1, 2, 4, 5 become 1, 2, 3, 4. On error it returns a localized
            // message with the ticket id and the exception text; otherwise it returns an empty
            // string.
            string strMsg = string.Empty;
            try
            { 
                //最新获得原操作步骤 并根据顺序从小到大升序排序
                OrderBy order = OrderBy.FromString("CMD_ORDER"); // 根据 sord 排序
                // Sorting by CMD_ORDER first keeps the relative order of the remaining commands
                // when they are renumbered.
                IList<LK_OP_CMD> List_LK_OP_CMD = _LK_OP_CMD_Service.GetList(o => o.OP_OP_ID == strOpID, null, 10, order);
                int cn = 0;
                for (; cn < List_LK_OP_CMD.Count; cn++)
                {
                    List_LK_OP_CMD[cn].CMD_ORDER = cn + 1;
                    _LK_OP_CMD_Service.Update(List_LK_OP_CMD[cn], true);
                }
            }
            catch (Exception ex)
            {
                // The message wraps the ticket id between the resource strings OPH_ReOp and
                // OPH_SeqError, followed by the exception text. A missing resource gives null
                // through "as string", which concatenation treats as empty.
                return strMsg = (GetGlobalResourceObject("OPHelper.cs", "OPH_ReOp") as string) + strOpID + (GetGlobalResourceObject("OPHelper.cs", "OPH_SeqError") as string) + ex.Message;
            }
            return strMsg;
        }

        /// <summary>
        /// 删除模板某个操作顺序号
        /// 创建时间: 2013年9月11日 17:19:31
        /// </summary>
        /// <param name="strOpID"></param>
        /// <returns></returns>
        public string DeleteOrderOnOP_Template(string strOpID)
        {
            // Template counterpart of DeleteOrderOnOperTicket. It renumbers LK_TP_CMD rows of
            // strOpID to 1..n in CMD_ORDER order and returns the same localized message format on
            // error.
            string strMsg = string.Empty;
            try
            {
                //最新获得原操作步骤 并根据顺序从小到大升序排序
                OrderBy order = OrderBy.FromString("CMD_ORDER"); // 根据 sord 排序
                IList<LK_TP_CMD> List_LK_TP_CMD = _LK_TP_CMD_Service.GetList(o => o.TP_OP_ID == strOpID, null, 10, order);
                int cn = 0;
                for (; cn < List_LK_TP_CMD.Count; cn++)
                {
                    List_LK_TP_CMD[cn].CMD_ORDER = cn + 1;
                    _LK_TP_CMD_Service.Update(List_LK_TP_CMD[cn], true);
                }
            }
            catch (Exception ex)
            {
                return strMsg = (GetGlobalResourceObject("OPHelper.cs", "OPH_ReOp") as string) + strOpID + (GetGlobalResourceObject("OPHelper.cs", "OPH_SeqError") as string) + ex.Message;
            }
            return strMsg;

        }
        #endregion Endregion

        #region 新增操作命令Begin

        /// <summary>
        /// 新增操作指令
        /// 创建时间: 2013年9月5日 15:10:11
        /// </summary>
        /// <param name="CMD_ID"></param>
        /// <param name="strOP_ID"></param>
        /// <param name="strCompanyID"></param>
        /// <param name="strEL_ID"></param>
        /// <param name="strVB_ID"></param>
        /// <param name="strFR_ID"></param>
        /// <param name="strTO_ID"></param>
        /// <param name="strTO_NM"></param>
        /// <param name="strCMD_DE"></param>
        /// <param name="strIS"></param>
        /// <param name="strIS_DATE"></param>
        /// <param name="intCMDIS"></param>
        /// <param name="strRE"></param>
        /// <param name="strIsKey"></param>
        /// <param name="strStatus"></param>
        /// <param name="strCMDImg"></param>
        /// <returns></returns>
        public string AddCommandToOperTicket(ref string CMD_ID, string strOP_ID, string strCompanyID, string strEL_ID, string strVB_ID, string strFR_ID, string strTO_ID, string strTO_NM, string strCMD_DE, string strIS, int? strIS_DATE, int? intCMDIS = 0, string strRE = null, int? strIsKey = 0, string strStatus = null, string strCMDImg = null)
        {
            // Adds one command at the end of a ticket. First CheckWithOpEquipmentAndStateID
            // verifies that any steps required before this device state are already present. Then
            // a new id is generated and returned through CMD_ID, the fields are filled and the
            // optional image is copied. The result is an empty string on success, the check
            // message when prerequisites are missing, or "Error:" plus the exception text.
            string strMsg = string.Empty;
            try
            {
                //操作设备状态不能为空
                strMsg = CheckWithOpEquipmentAndStateID(strOP_ID, strEL_ID, strTO_ID, strTO_NM);
                // A failed prerequisite check returns before an id is generated, so CMD_ID keeps
                // the caller's value and nothing is stored.
                if (!string.IsNullOrEmpty(strMsg))
                {
                    return strMsg;
                }
                //重新获得操作票命令实体 
                S_AutoCode ClassCode = new S_AutoCode();
                // CMD_ID is written to the ref argument here. If a later step throws, the caller
                // still receives this id although no row was added.
                CMD_ID = ClassCode.GetRecNewID("Q_Root_LK_OP_CMD", strCompanyID);


                LK_OP_CMD lK_OP_CMD = new LK_OP_CMD();
                lK_OP_CMD.OP_CMD_ID = CMD_ID;//自动获取
                lK_OP_CMD.OP_OP_ID = strOP_ID;
                lK_OP_CMD.EQ_MA_NO_P = strEL_ID;
                // OP_OP_KEY is copied from the device's EQ_CZ_EQ. It is an empty string when the
                // device is not found for this company.
                CM_EQ_MA EQ_MA = _CM_EQ_MA_Service.GetOne(strEL_ID, strCompanyID);
                string OP_OP_KEY = EQ_MA != null ? EQ_MA.EQ_CZ_EQ : "";
                lK_OP_CMD.OP_OP_KEY = OP_OP_KEY;
                lK_OP_CMD.CMD_VB_ID = strVB_ID;
                lK_OP_CMD.EQ_FR_ST = strFR_ID;
                lK_OP_CMD.EQ_TO_ST = strTO_ID;
                lK_OP_CMD.OP_CMD_DE = strCMD_DE;
                lK_OP_CMD.OP_CMD_IS = intCMDIS;
                lK_OP_CMD.OP_CMD_IS_KEY = strIsKey;
                lK_OP_CMD.OP_CMD_RE = strRE;
                lK_OP_CMD.IS_DATE = strIS_DATE;
                lK_OP_CMD.OP_CMD_ST_ID = strStatus;
                // An empty strIS means ISTEMP 0. Any other text must be an integer, or int.Parse
                // throws and the catch returns an "Error:" message with nothing stored.
                if (string.IsNullOrEmpty(strIS))
                {
                    lK_OP_CMD.ISTEMP = 0;
                }
                else
                {
                    lK_OP_CMD.ISTEMP = int.Parse(strIS);
                }

                //插入日期时间
                lK_OP_CMD.OP_OP_DT = DateTime.Now;
                //执行标记
                lK_OP_CMD.OP_OP_FI = 0;
                //写入顺序号 
                int intOR = 1;
                // The new command's order is the current count plus one. Example: 3 existing
                // commands give order 4. This relies on the ticket's orders already running 1..n.
                int intList = _LK_OP_CMD_Service.GetCount(a => a.OP_OP_ID == strOP_ID);
                if (intList > 0)
                {
                    // With no existing commands intOR stays 1, so the first command of a ticket
                    // always gets order 1.
                    intOR = intList + 1;
                }
                lK_OP_CMD.CMD_ORDER = intOR;
                lK_OP_CMD.COMPANY_ID = strCompanyID;
                #region 获得操作图片
                if (!string.IsNullOrEmpty(strCMDImg))
                {
                    // strCMDImg names a file inside the template asset folder, found through
                    // MapPath from the site root. If that folder does not exist, the command is
                    // saved without an image.
                    var dir = new Page().Server.MapPath("/VisualProjectAsset/PE_TPOperTicket/");
                    if (Directory.Exists(dir))
                    {
                        var filePath = dir + strCMDImg;
                        // IsUnderFolder rejects names such as "..\x.png" that resolve outside the
                        // template folder. File.Exists skips a name that does not point to a file,
                        // without raising an error.
                        if (IsUnderFolder(filePath, dir) && File.Exists(filePath))
                        {
                            // Ticket id and command id make the name unique per command. The time
                            // stamp uses hh, the 12-hour clock, so on its own it does not tell
                            // morning from afternoon.
                            var fileName = strOP_ID + "_" + CMD_ID + "_" + DateTime.Now.ToString("_yyyy_MM_dd_hh_mm_sss");
                            // The extension is everything from the last dot. A name with no dot
                            // makes LastIndexOf return -1, Substring throws, and the command is
                            // not stored.
                            var suffixName = strCMDImg.Substring(strCMDImg.LastIndexOf('.'));
                            var webAppBaseDir = new Page().Server.MapPath("/VisualProjectAsset/PE_OperTicket/");
                            var webAppDir = new Page().Server.MapPath("/VisualProjectAsset/PE_OperTicket/" + strOP_ID + "/"); ;
                            var webAppPath = webAppDir + fileName + suffixName;
                            // Checks that the per-ticket folder lies under PE_OperTicket and that
                            // the target file lies inside that folder, so a strOP_ID containing
                            // path parts cannot move the copy elsewhere.
                            if (IsUnderFolder(webAppDir, webAppBaseDir) && IsUnderFolder(webAppPath, webAppDir))
                            {
                                if (!Directory.Exists(webAppDir))
                                {
                                    Directory.CreateDirectory(webAppDir);
                                }
                                // File.Copy without the overwrite flag throws if the target
                                // already exists. The id and time stamp in the name make that
                                // unlikely.
                                File.Copy(filePath, webAppPath);
                                // The stored path is relative to the PE_OperTicket folder: ticket
                                // id, a slash, then file name and extension.
                                lK_OP_CMD.OP_CMD_IMG = strOP_ID + "/" + fileName + suffixName;
                            }
                        }
                    }
                }
                #endregion
                // The row is added only after every field, including the image path, is set, so a
                // failure in any earlier step leaves no partial command.
                _LK_OP_CMD_Service.Add(lK_OP_CMD, true);
            }
            catch (Exception ex)
            {
                return strMsg = "Error:" + ex.Message;
            }
            return strMsg;
        }

        #endregion Endregion

        #region 更新操作命令Begin

        /// <summary>
        /// 更新操作指令
        /// 创建时间: 2013年9月5日 15:10:11
        /// </summary>
        /// <param name="strOP_ID"></param>
        /// <param name="strCMD_ID"></param>
        /// <param name="strVB_ID"></param>
        /// <param name="strFR_ID"></param>
        /// <param name="strTO_ID"></param>
        /// <param name="strTO_NM"></param>
        /// <param name="strCMD_DE"></param>
        /// <param name="strOR"></param>
        /// <param name="strIS_DATE"></param>
        /// <param name="Remark"></param>
        /// <param name="strNo"></param>
        /// <returns></returns>
        public string UpdateCommandToOperTicket(string strOP_ID, string strCMD_ID ,string strVB_ID, string strFR_ID, string strTO_ID, string strTO_NM, string strCMD_DE, string strOR, int? strIS_DATE = 0, string Remark = "", string strNo = null)
        {
            // Loads the command by ticket and command id and overwrites its fields with the
            // arguments. A missing command is not an error: the update is skipped, but the reorder
            // below still runs. Because every field is assigned, callers that omit Remark, strNo
            // or strIS_DATE overwrite the stored values with the defaults "", null and 0. strTO_NM
            // is not read here.
            string strMsg = string.Empty;
            try
            {

                LK_OP_CMD _LK_OP_CMD = _LK_OP_CMD_Service.GetOne(a => a.OP_OP_ID == strOP_ID && a.OP_CMD_ID == strCMD_ID);
                if (_LK_OP_CMD != null)
                {
                    // The lock on editing descriptions depends on the "OP_UpDateCMD" setting of
                    // the logged-in user's company (LoginInfo.CompanyCode), not on a company
                    // argument.
                    if (BrateRex.Qx.Together.Helper.PE_Check_bool(LoginInfo.CompanyCode, "OP_UpDateCMD"))
                    {
                        if (_LK_OP_CMD.OP_CMD_IS == 1)
                        {
                            // When the setting is on and the command is an operation step
                            // (OP_CMD_IS 1), changing its description text is refused with
                            // OPH_CanNotChange. Nothing is saved and the order is not touched.
                            if (_LK_OP_CMD.OP_CMD_DE != strCMD_DE)
                            {
                                return GetGlobalResourceObject("OPHelper.cs", "OPH_CanNotChange") as string;
                            }
                        }
                    }

                    // Device and state fields are written straight from the arguments. No
                    // prerequisite check runs here, unlike in AddCommandToOperTicket.
                    _LK_OP_CMD.EQ_TO_ST = strTO_ID;
                    _LK_OP_CMD.CMD_VB_ID = strVB_ID;
                    _LK_OP_CMD.EQ_FR_ST = strFR_ID;
                    _LK_OP_CMD.OP_CMD_DE = strCMD_DE;
                    // Remark defaults to "", so a call without it clears the stored remark.
                    _LK_OP_CMD.OP_CMD_RE = Remark;
                    _LK_OP_CMD.IS_DATE = strIS_DATE;
                    _LK_OP_CMD.OP_CMD_NO = strNo;
                    
                    _LK_OP_CMD_Service.Update(_LK_OP_CMD, true);
                }

                // Runs after the Update, so UpdateOrderOnOperTicket reads the command's stored
                // CMD_ORDER as its old position.
                if (!string.IsNullOrEmpty(strOR))
                {
                    UpdateOrderOnOperTicket(strOR, strCMD_ID, strOP_ID);
                }

            }
            catch (Exception ex)
            {
                return strMsg = "Error:" + ex.Message;
            }
            return strMsg;

        }

        #endregion Endregion

        /// <summary>
        /// 检查操作票操作是否与设备操作一致
        /// 创建时间: 2013年11月12日 17:15:20
        /// </summary>
        public string CheckWithOpEquipmentAndStateID(string strOP_ID, string strEQ_ID, string strST_ID, string strST_NM)
        {
            // Checks that the ticket already holds the steps that the LK_ES_ES rules require
            // before a device may reach a given state. The rules are grouped by BS_GROUP. Every
            // rule in one group must be met, and meeting any one group is enough. It returns ""
            // when there are no rules or a group is met; otherwise it returns a "★" message
            // listing what is missing. Example: group A needs X→1 and Y→0, group B needs Z→1. A
            // ticket holding only X→1 fails A, then fails B, and the message lists only Z's
            // description.
            string strMsg = string.Empty;
            string strNewMsg = string.Empty;
            try
            {
                // With no device or no target state there is nothing to look up, so the check
                // passes.
                if (string.IsNullOrEmpty(strEQ_ID) || string.IsNullOrEmpty(strST_ID))
                {
                    return strMsg;
                }
                List<string> lstBS_GROUP = new List<string>();
                // Prefix of every failure message: "★", the state name, then the device id in 【,
                // followed by the OPH_MustRequire resource text. Success paths reset the message
                // to empty.
                strMsg = "★" + strST_NM + "【" + strEQ_ID + (GetGlobalResourceObject("OPHelper.cs", "OPH_MustRequire") as string);
                // strST_ID must be numeric, or int.Parse throws and the caller receives an
                // "Error:" message. Sorting by BS_GROUP fixes the order in which the groups are
                // tried.
                var lK_OP_TP_CHKss = _LK_ES_ES_Service.GetList(a => a.EQ_MA_NO_P == strEQ_ID && a.STATE_ID == int.Parse(strST_ID)).OrderBy(a => a.BS_GROUP);

                // No rule for this device and state means no prerequisites, so the check passes.
                if (lK_OP_TP_CHKss.FirstOrDefault() == null)
                {
                    return strMsg = string.Empty;
                }
                else
                {
                    // When the first group value is null, the block below is skipped and the
                    // method ends at the final return with only the prefix message, so the check
                    // fails.
                    lstBS_GROUP = lK_OP_TP_CHKss.Select(a => a.BS_GROUP).ToList();

                    // Distinct leaves one entry per group. Each group is then checked against the
                    // ticket's full command list, loaded once.
                    if (lstBS_GROUP.FirstOrDefault() != null)
                    {
                        lstBS_GROUP = lstBS_GROUP.Distinct().ToList();
                        // All commands of the ticket are read, including description-only lines,
                        // since the match below looks only at device and target state.
                        IList<LK_OP_CMD> lK_OP_CMDs = _LK_OP_CMD_Service.GetList(a => a.OP_OP_ID == strOP_ID);
                        int al = 0;
                        foreach (string strGroup in lstBS_GROUP)
                        {

                            strNewMsg = "";
                            int Number = 0;
                            var lK_OP_TP_CHKss2 = lK_OP_TP_CHKss.Where(a => a.BS_GROUP == strGroup);
                            if (lK_OP_TP_CHKss2.FirstOrDefault() != null)
                            {
                                // al is the number of rules in this group. The group is met only
                                // when every one of them finds a matching command.
                                al = lK_OP_TP_CHKss2.Count();
                                // A ticket with no commands cannot meet any group. The method
                                // fails on the first group, listing its rule descriptions or, if
                                // none of them has text, the OPH_FirstOp / OPH_AddInstr prompt.
                                if (lK_OP_CMDs.FirstOrDefault() == null)
                                {
                                    foreach (var lK_OP_TP_CHK in lK_OP_TP_CHKss2)
                                    {
                                        string strST_DE = lK_OP_TP_CHK.ES_OP_DE;
                                        if (!string.IsNullOrEmpty(strST_DE))
                                        {
                                            strNewMsg = strNewMsg + "【" + strST_DE + "】";
                                        }
                                    }
                                    if (string.IsNullOrEmpty(strNewMsg))
                                    {
                                        strNewMsg = (GetGlobalResourceObject("OPHelper.cs", "OPH_FirstOp") as string) + strOP_ID + (GetGlobalResourceObject("OPHelper.cs", "OPH_AddInstr") as string);
                                    }
                                    // Returns at once, so with an empty ticket only the first
                                    // group's requirements are reported.
                                    return strMsg = strMsg + strNewMsg + "\n";
                                }
                                else
                                {


                                    foreach (var lK_OP_TP_CHK in lK_OP_TP_CHKss2)
                                    {
                                        string strEQ_ID2 = lK_OP_TP_CHK.EQ_MA_NO_P2;
                                        string strST_ID2 = string.Empty;
                                        string strST_DE = lK_OP_TP_CHK.ES_OP_DE;
                                        strST_ID2 = lK_OP_TP_CHK.STATE_ID2.ToString();

                                        // A rule is met by any existing command that moves device
                                        // EQ_MA_NO_P2 to STATE_ID2. STATE_ID2 is turned into text
                                        // because EQ_TO_ST is stored as text.
                                        var lK_OP_CMD = lK_OP_CMDs.Where(a => a.EQ_MA_NO_P == strEQ_ID2 && a.EQ_TO_ST == strST_ID2).FirstOrDefault();

                                        if (lK_OP_CMD != null)
                                        {
                                            Number = Number + 1;
                                        }
                                        else
                                        {
                                            if (!string.IsNullOrEmpty(strST_DE))
                                            {
                                                strNewMsg = strNewMsg + "【" + strST_DE + "】";
                                            }
                                        }
                                    }

                                    // Every rule of this group has a matching command, so the
                                    // whole check passes without looking at later groups.
                                    if (Number == al)
                                    {
                                        strMsg = "";
                                        return strMsg;
                                    }
                                }
                            }
                        }
                        // strNewMsg is reset at the start of each group, so after all groups fail
                        // it holds the missing steps of the last group only. When those rules have
                        // no description, the generic prompt is used.
                        if (string.IsNullOrEmpty(strNewMsg))
                        {
                            strNewMsg = (GetGlobalResourceObject("OPHelper.cs", "OPH_FirstOp") as string) + strOP_ID + (GetGlobalResourceObject("OPHelper.cs", "OPH_AddInstr") as string);
                        }
                        return strMsg = strMsg + strNewMsg + "\n";
                    }
                }
            }
            catch (Exception ex)
            {
                return strMsg = "Error:" + ex.Message;
            }
            return strMsg;
        }


        /// <summary>
        /// API 定义用于支持登记“设备状态变更”的方法。
        /// </summary>
        public string AddRecordAboutEqStatue(string strEntity, string strEq, DateTime dtChangeTime, int intNewST, int intOldST, string strCompanyID)
        {
            // Records a device state change in PA_EQSTATUS. It returns OPH_EQNoEmpty when no
            // device is given, an empty string on success or when skipped, and the raw exception
            // text on failure, without the "Error:" prefix used elsewhere.
            string strMsg = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(strEq))
                {
                    return strMsg = GetGlobalResourceObject("OPHelper.cs", "OPH_EQNoEmpty") as string;
                }

                //进入新增逻辑
                {
                    // Duplicate guard: a second record for the same device at exactly the same
                    // change time is skipped silently. Entity and company are not part of that
                    // key.
                    var l = _PA_EQSTATUS_Service.GetOne(a2 => a2.EQUIPID == strEq && a2.CHANGETIME == dtChangeTime);

                    if (l == null)
                    {
                        PA_EQSTATUS NEW_PA_EQSTATUS = new PA_EQSTATUS();
                        NEW_PA_EQSTATUS.ENTITYID = strEntity;
                        NEW_PA_EQSTATUS.EQUIPID = strEq;
                        NEW_PA_EQSTATUS.NEWSTATUS = intNewST;
                        NEW_PA_EQSTATUS.OLDSTATUS = intOldST;
                        NEW_PA_EQSTATUS.CHANGETIME = dtChangeTime;
                        NEW_PA_EQSTATUS.COMPANYID = strCompanyID;
                        _PA_EQSTATUS_Service.Add(NEW_PA_EQSTATUS, true);
                    }
                }




            }
            catch (Exception ex)
            {
                // The exception text is returned as is, so callers cannot spot failures by an
                // "Error:" prefix here.
                return strMsg = ex.Message;
            }
            return strMsg;
        }

        #region 操作票操作验证
        /// <summary>
        /// 动态化类型
        /// 创建时间: 2013年9月3日 14:25:40
        /// </summary>
        public static void BindOP_RO(Telerik.Web.UI.RadComboBox radCmb, bool addNone, string strCompanyID)
        {
            // 构造表达式
            var oP_ROss = _LU_OP_RO_Service.GetList(a => a.COMPANYID == strCompanyID);

            // Same binding pattern as BindOP_VB, but the company filter uses the COMPANYID column
            // of LU_OP_RO.
            if (oP_ROss.FirstOrDefault() != null)
            {

                radCmb.DataSource = oP_ROss;
                radCmb.DataTextField = "OP_RO_DE";
                radCmb.DataValueField = "OP_RO_ID";
                radCmb.DataBind();
            }

            if (addNone)
            {
                radCmb.Items.Insert(0, new RadComboBoxItem("(无)", null));
            }
        }

        /// <summary>
        /// 操作票操作验证
        /// 创建时间: 2013年9月9日 09:24:10
        /// 完成时间: 2013-9-12 15:51:35
        /// 修改日期：2014年2月21日 10:02:59
        /// </summary>
        /// <param name="OP_ID">操作票编码</param>
        /// <param name="EQ_ID">设备编码</param>
        /// <param name="EQ_FR_ST">初始态编码</param>
        /// <param name="EQ_TO_ST">目标态编码</param>
        /// <param name="CompanyID">公司编码</param>
        /// <returns>操作命令是否逻辑合理</returns>
        public string ManualLogicCheck(string OP_ID, string EQ_ID, string EQ_FR_ST, string EQ_TO_ST, string CompanyID, string UserId, string MapID)
        {
            // Validates one step (device EQ_ID from EQ_FR_ST to EQ_TO_ST) for the ticket editor.
            // It uses the session lists filled by ManualInitData, loading any missing device on
            // the way. The LK_EQ_ES row found through the device's schematic code supplies a logic
            // expression that must hold for other devices' cached states. If it holds and a
            // command template exists, the device's cached state is set to EQ_TO_ST, so the next
            // step is checked from there. It returns "" on success, a localized message on
            // failure, or "Error:" plus the exception text.
            try
            {
                int intEq_REQ_IS = 0;
                string EQ_RN_ID = string.Empty;
                List<string> ListEQ_ID = new List<string>();
                // The flag stored by ManualInitData or VPPInitData. A missing session key gives 0,
                // which selects LOGIC; any other value selects OH_LOGIC.
                intEq_REQ_IS = GetSessionValue<int>("_OP_OP_TK.OP_OH_IS");  //是否强制执行        

                // All four lists are read from session, keyed by user and map; the state names are
                // keyed by user only. The instance fields are rebuilt from session on every call.
                _CM_EQ_MAList = GetListCM_EQ_MA(UserId, MapID);
                _LK_EQ_TY_STList = GetListLK_EQ_TY_ST(UserId, MapID);
                _LK_EQ_ESList = GetListLK_EQ_ES(UserId, MapID);
                _LU_GN_STList = GetListLU_GN_ST(UserId);
                //判断是否存在WEB控件列表中
                if (_CM_EQ_MAList != null && _CM_EQ_MAList.Count > 0)
                {
                    CM_EQ_MA _CM_EQ_MA = _CM_EQ_MAList.Find(o => o.EQ_MA_NO_P == EQ_ID);
                    // Equipment that is not cached yet is loaded into the session lists; its
                    // schematic code is taken from them below.
                    if (_CM_EQ_MA == null)
                    {
                        ListEQ_ID.Add(EQ_ID);
                        ManuaAddEQInfoToList(ListEQ_ID, UserId, CompanyID, MapID);
                    }
                    else
                    {
                        if (_CM_EQ_MA != null && !string.IsNullOrEmpty(_CM_EQ_MA.EQ_MA_RN))
                        {
                            // The schematic code EQ_MA_RN, not the device number, is the key of
                            // LK_EQ_ES rows. A cached device without one is rejected before any
                            // expression is read.
                            EQ_RN_ID = _CM_EQ_MA.EQ_MA_RN;
                        }
                        else
                        {
                            return GetGlobalResourceObject("OPHelper.cs", "OPH_NoSchCode") as string;
                        }
                    }
                }
                else
                {
                    ListEQ_ID.Add(EQ_ID);
                    ManuaAddEQInfoToList(ListEQ_ID, UserId, CompanyID, MapID);
                }
                // ManuaAddEQInfoToList reassigns _CM_EQ_MAList, so this lookup sees a device it
                // has just loaded. If the device still is not cached, EQ_RN_ID stays "".
                if (EQ_RN_ID == "" && _CM_EQ_MAList != null) EQ_RN_ID = _CM_EQ_MAList.Where(o => o.EQ_MA_NO_P == EQ_ID).Select(o => o.EQ_MA_RN).FirstOrDefault() ?? "";
                //取出逻辑判断表达式

                string strLogic = "";

                if (_LK_EQ_ESList != null && _LK_EQ_ESList.Count > 0)
                {
                    // The expression row is chosen by schematic code and exact from/to state text.
                    // With no row, strLogic stays "" and the expression check is skipped.
                    LK_EQ_ES _LK_EQ_ES = _LK_EQ_ESList.Find(o => o.EQ_MA_NO_P == EQ_RN_ID && o.EQ_FR_ST == EQ_FR_ST && o.EQ_TO_ST == EQ_TO_ST);
                    if (_LK_EQ_ES != null)
                    {
                        // The flag picks which expression applies. OP_OH_IS is read per ticket in
                        // the init methods, so every step of one ticket uses the same expression
                        // column.
                        if (intEq_REQ_IS == 0)
                        {
                            if (_LK_EQ_ES.LOGIC != null) strLogic = _LK_EQ_ES.LOGIC;
                        }
                        else
                        {
                            if (_LK_EQ_ES.OH_LOGIC != null) strLogic = _LK_EQ_ES.OH_LOGIC;
                        }
                    }

                }
                // strLogic2 keeps an untouched copy for the loading branches below, which turn the
                // whole expression into one flat list of codes.
                string strLogic2 = strLogic;
                bool IsFind = false;
                string strMag = "";
                //取到表达式时校验
                if (strLogic.Trim() != "")
                {
                    // Expression syntax, as parsed: alternatives joined by '+', each a
                    // parenthesized, comma-separated list of code=state conditions. Example:
                    // "(K1=1,K2=0)+(K3=1)" passes when K1 is 1 and K2 is 0, or when K3 is 1.
                    string[] PlusLogic = strLogic.Split('+');
                    //存在加号表达式
                    if (PlusLogic.Length > 1)
                    {
                        foreach (string strCMDLogic in PlusLogic)
                        {
                            // Parentheses are removed, so the grouping of an alternative comes
                            // only from the '+' split, not from nested brackets.
                            string strCMDLogic2 = strCMDLogic.Replace("(", "").Replace(")", "");
                            string[] EQ_IDArray = strCMDLogic2.Split(',');
                            IsFind = false;
                            strMag = "";
                            foreach (string strEQID in EQ_IDArray)
                            {
                                // Entries that do not split into exactly one code and one state
                                // are ignored, so an empty or malformed condition counts as met.
                                string[] EQ_State = strEQID.Split('=');
                                if (EQ_State.Length == 2)
                                {
                                    // Resolves the schematic code to a device number from the
                                    // cache, falling back to the database because FindInDataBasic
                                    // is true. A device found there is added to the cached list.
                                    string LogicEQID = GetEQ_IDByEQ_RN(EQ_State[0], UserId, MapID, true, CompanyID);
                                    if (LogicEQID == "")
                                    {
                                        strMag = (GetGlobalResourceObject("OPHelper.cs", "OPH_SchNo") as string) + EQ_State[0] + (GetGlobalResourceObject("OPHelper.cs", "OPH_NoEQCode") as string);
                                        IsFind = true;
                                        break;
                                    }
                                    //判断公式设备是否存在列表中
                                    CM_EQ_MA _CM_EQ_MA = _CM_EQ_MAList.Find(o => o.EQ_MA_NO_P == LogicEQID);
                                    // Example for (K1=1,K2=0)+(K3=1) with cached states K1 1, K2
                                    // 1, K3 1: K2 fails, so IsFind stops the first alternative. K3
                                    // passes, IsFind stays false, the outer loop breaks, and
                                    // strMag is "".
                                    if (_CM_EQ_MA != null)
                                    {
                                        //与该设备的初始态对比是否本次的初始态相同
                                        if (_CM_EQ_MA.EQ_MA_EL_ST != int.Parse(EQ_State[1]))
                                        {
                                            // Without cached state names, a mismatch stores
                                            // OPH_EQStInfo but leaves IsFind false and does not
                                            // break, so the outer loop stops and that message
                                            // becomes the result.
                                            if (_LU_GN_STList != null && _LU_GN_STList.Count > 0)
                                            {
                                                LU_GN_ST _LU_GN_ST = _LU_GN_STList.Find(o => o.GN_ST_ST_P == int.Parse(EQ_State[1]));
                                                if (_LU_GN_ST != null)
                                                {
                                                    strMag = (GetGlobalResourceObject("OPHelper.cs", "OPH_EQ") as string) + _CM_EQ_MA.EQ_MA_NO_P + "】【" + _CM_EQ_MA.EQ_MA_DE + (GetGlobalResourceObject("OPHelper.cs", "OPH_NotSt") as string) + _LU_GN_ST.GN_ST_DE + (GetGlobalResourceObject("OPHelper.cs", "OPH_On") as string);
                                                }
                                                else
                                                {
                                                    strMag = (GetGlobalResourceObject("OPHelper.cs", "OPH_EQ") as string) + _CM_EQ_MA.EQ_MA_NO_P + "】【" + _CM_EQ_MA.EQ_MA_DE + (GetGlobalResourceObject("OPHelper.cs", "OPH_StNo") as string) + EQ_State[1] + (GetGlobalResourceObject("OPHelper.cs", "OPH_CheckSTR") as string);
                                                }
                                                IsFind = true;
                                                break;
                                            }
                                            else
                                            {
                                                // Same state-names-missing outcome as in the
                                                // condition above; it applies to devices that were
                                                // loaded on demand.
                                                strMag = GetGlobalResourceObject("OPHelper.cs", "OPH_EQStInfo") as string;
                                            }
                                        }
                                    }
                                    else//不存在时转成逻辑判断的设备和状态并补充到内存中或添加到内存。
                                    {
                                        // The whole expression, with '+' treated as ',', becomes
                                        // one flat list of code=state entries. The left-hand codes
                                        // are then added to ListEQ_ID.
                                        strLogic2 = strLogic2.Replace("+", ",").Replace("(", "").Replace(")", "");
                                        string[] EQIDArray = strLogic2.Split(',');
                                        //获取到当前EQ_ID
                                        ListEQ_ID.Add(EQ_ID);
                                        //获取到逻辑表达式中的EQ_ID
                                        if (EQIDArray.Length > 0)
                                        {
                                            foreach (string strEQ_State in EQIDArray)
                                            {
                                                string[] EQ_Array = strEQ_State.Split('=');
                                                // ListEQ_ID is not cleared between conditions, so
                                                // repeated misses send a growing list to
                                                // ManuaAddEQInfoToList. That method queries by
                                                // EQ_MA_NO_P and skips devices already cached.
                                                if (EQ_Array.Length > 0) ListEQ_ID.Add(EQ_Array[0]);
                                            }
                                        }
                                        //存入内存
                                        ManuaAddEQInfoToList(ListEQ_ID, UserId, CompanyID, MapID);
                                        // The lookup is repeated after loading. A device that
                                        // still cannot be found ends the alternative with
                                        // OPH_NoEQCodeIs.
                                        _CM_EQ_MA = _CM_EQ_MAList.Find(o => o.EQ_MA_NO_P == LogicEQID);
                                        if (_CM_EQ_MA != null)
                                        {
                                            //与该设备的初始态对比是否本次的初始态相同
                                            if (_CM_EQ_MA.EQ_MA_EL_ST != int.Parse(EQ_State[1]))
                                            {
                                                if (_LU_GN_STList != null && _LU_GN_STList.Count > 0)
                                                {
                                                    LU_GN_ST _LU_GN_ST = _LU_GN_STList.Find(o => o.GN_ST_ST_P == int.Parse(EQ_State[1]));
                                                    if (_LU_GN_ST != null)
                                                    {
                                                        strMag = (GetGlobalResourceObject("OPHelper.cs", "OPH_EQ") as string) + _CM_EQ_MA.EQ_MA_NO_P + "】【" + _CM_EQ_MA.EQ_MA_DE + (GetGlobalResourceObject("OPHelper.cs", "OPH_NotSt") as string) + _LU_GN_ST.GN_ST_DE + (GetGlobalResourceObject("OPHelper.cs", "OPH_On") as string);
                                                    }
                                                    else
                                                    {
                                                        strMag = (GetGlobalResourceObject("OPHelper.cs", "OPH_EQ") as string) + _CM_EQ_MA.EQ_MA_NO_P + "】【" + _CM_EQ_MA.EQ_MA_DE + (GetGlobalResourceObject("OPHelper.cs", "OPH_StNo") as string) + EQ_State[1] + (GetGlobalResourceObject("OPHelper.cs", "OPH_CheckSTR") as string);
                                                    }
                                                    IsFind = true;
                                                    break;
                                                }
                                                else
                                                {
                                                    strMag = GetGlobalResourceObject("OPHelper.cs", "OPH_EQStInfo") as string;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Reports that the resolved device number is missing
                                            // from the cached device list even after loading. The
                                            // alternative is marked failed.
                                            strMag = (GetGlobalResourceObject("OPHelper.cs", "OPH_NoEQCodeIs") as string) + LogicEQID + (GetGlobalResourceObject("OPHelper.cs", "OPH_EQInfo") as string);
                                            IsFind = true;
                                            break;
                                        }
                                    }
                                }

                            }
                            // IsFind false means every condition of this alternative held, so
                            // later alternatives are not checked and strMag is left empty.
                            if (IsFind == false)
                            {
                                break;
                            }
                        }
                    }
                    else //用逗号分割取出设备状态
                    {
                        // A single alternative: every condition must hold, and there is no other
                        // alternative to try.
                        PlusLogic[0] = PlusLogic[0].Replace("(", "").Replace(")", "");
                        string[] EQ_IDArray = PlusLogic[0].Split(',');
                        foreach (string strEQID in EQ_IDArray)
                        {
                            string[] EQ_State = strEQID.Split('=');
                            if (EQ_State.Length == 2)
                            {
                                // Same resolution as in the '+' branch. An unknown code stops the
                                // check with OPH_SchNo.
                                string LogicEQID = GetEQ_IDByEQ_RN(EQ_State[0], UserId, MapID, true, CompanyID);
                                if (LogicEQID == "")
                                {
                                    strMag = (GetGlobalResourceObject("OPHelper.cs", "OPH_SchNo") as string) + EQ_State[0] + (GetGlobalResourceObject("OPHelper.cs", "OPH_NoEQCode") as string);
                                    IsFind = true;
                                    break;
                                }
                                CM_EQ_MA _CM_EQ_MA = _CM_EQ_MAList.Find(o => o.EQ_MA_NO_P == LogicEQID);
                                if (_CM_EQ_MA != null)
                                {
                                    //与该设备的初始态对比是否本次的初始态相同
                                    if (_CM_EQ_MA.EQ_MA_EL_ST != int.Parse(EQ_State[1]))
                                    {
                                        // Unlike the '+' branch, this mismatch branch does not
                                        // break. Later conditions are still checked, and the
                                        // message of the last mismatch stays in strMag.
                                        if (_LU_GN_STList != null && _LU_GN_STList.Count > 0)
                                        {
                                            LU_GN_ST _LU_GN_ST = _LU_GN_STList.Find(o => o.GN_ST_ST_P == int.Parse(EQ_State[1]));
                                            if (_LU_GN_ST != null)
                                            {
                                                // The message gives the device number, its
                                                // description and the expected state name from the
                                                // cached state list.
                                                strMag = (GetGlobalResourceObject("OPHelper.cs", "OPH_EQ") as string) + _CM_EQ_MA.EQ_MA_NO_P + "】【" + _CM_EQ_MA.EQ_MA_DE + (GetGlobalResourceObject("OPHelper.cs", "OPH_NotSt") as string) + _LU_GN_ST.GN_ST_DE + (GetGlobalResourceObject("OPHelper.cs", "OPH_On") as string);
                                            }
                                            else
                                            {
                                                strMag = (GetGlobalResourceObject("OPHelper.cs", "OPH_EQ") as string) + _CM_EQ_MA.EQ_MA_NO_P + "】【" + _CM_EQ_MA.EQ_MA_DE + (GetGlobalResourceObject("OPHelper.cs", "OPH_StNo") as string) + EQ_State[1] + (GetGlobalResourceObject("OPHelper.cs", "OPH_CheckSTR") as string);
                                            }
                                        }
                                        else
                                        {
                                            strMag = GetGlobalResourceObject("OPHelper.cs", "OPH_EQStInfo") as string;
                                        }
                                    }
                                }
                                else//不存在时转成逻辑判断的设备和状态并补充到内存中或添加到内存。
                                {
                                    strLogic2 = strLogic2.Replace("+", ",").Replace("(", "").Replace(")", "");
                                    string[] EQIDArray = strLogic2.Split(',');
                                    //获取到当前EQ_ID
                                    ListEQ_ID.Add(EQ_ID);
                                    //获取到逻辑表达式中的EQ_ID
                                    if (EQIDArray.Length > 0)
                                    {
                                        foreach (string strEQ_State in EQIDArray)
                                        {
                                            string[] EQ_Array = strEQ_State.Split('=');
                                            if (EQ_Array.Length > 0) ListEQ_ID.Add(EQ_Array[0]);
                                        }
                                    }
                                    //存入内存
                                    ManuaAddEQInfoToList(ListEQ_ID, UserId, CompanyID, MapID);
                                    // After loading, a cached device is compared as above. A
                                    // device still missing breaks the loop with OPH_NoEQCodeIs.
                                    _CM_EQ_MA = _CM_EQ_MAList.Find(o => o.EQ_MA_NO_P == LogicEQID);
                                    if (_CM_EQ_MA != null)
                                    {
                                        //与该设备的初始态对比是否本次的初始态相同
                                        if (_CM_EQ_MA.EQ_MA_EL_ST != int.Parse(EQ_State[1]))
                                        {
                                            if (_LU_GN_STList != null && _LU_GN_STList.Count > 0)
                                            {
                                                LU_GN_ST _LU_GN_ST = _LU_GN_STList.Find(o => o.GN_ST_ST_P == int.Parse(EQ_State[1]));
                                                if (_LU_GN_ST != null)
                                                {
                                                    strMag = (GetGlobalResourceObject("OPHelper.cs", "OPH_EQ") as string) + _CM_EQ_MA.EQ_MA_NO_P + "】【" + _CM_EQ_MA.EQ_MA_DE + (GetGlobalResourceObject("OPHelper.cs", "OPH_NotSt") as string) + _LU_GN_ST.GN_ST_DE + (GetGlobalResourceObject("OPHelper.cs", "OPH_On") as string);
                                                }
                                                else
                                                {
                                                    strMag = (GetGlobalResourceObject("OPHelper.cs", "OPH_EQ") as string) + _CM_EQ_MA.EQ_MA_NO_P + "】【" + _CM_EQ_MA.EQ_MA_DE + (GetGlobalResourceObject("OPHelper.cs", "OPH_StNo") as string) + EQ_State[1] + (GetGlobalResourceObject("OPHelper.cs", "OPH_CheckSTR") as string);
                                                }
                                                IsFind = true;
                                                break;
                                            }
                                            else
                                            {
                                                strMag = GetGlobalResourceObject("OPHelper.cs", "OPH_EQStInfo") as string;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        strMag = (GetGlobalResourceObject("OPHelper.cs", "OPH_NoEQCodeIs") as string) + LogicEQID + (GetGlobalResourceObject("OPHelper.cs", "OPH_EQInfo") as string);
                                        IsFind = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                // Reached with an empty strMag when there was no expression or it held. The step
                // then also needs a command template, either for this device's schematic code or
                // for its type.
                if (strMag == "")
                {
                    LK_EQ_ES _LK_EQ_ES = new LK_EQ_ES();
                    LK_EQ_TY_ST ES = new LK_EQ_TY_ST();
                    // Like the expression lookup above, this one uses the schematic code.
                    if (_LK_EQ_ESList != null && _LK_EQ_ESList.Count > 0)
                        _LK_EQ_ES = _LK_EQ_ESList.Find(o => o.EQ_MA_NO_P == EQ_RN_ID && o.EQ_FR_ST == EQ_FR_ST && o.EQ_TO_ST == EQ_TO_ST);
                    else
                        _LK_EQ_ES = null;
                    string EQ_TY_ID = "";
                    // The type comes from the cached device. A device without EQ_MA_TY gets
                    // OPH_DataNoEQ, but the template test below can still pass through the
                    // per-device row.
                    CM_EQ_MA _CM_EQ_MA = _CM_EQ_MAList.Find(o => o.EQ_MA_NO_P == EQ_ID);
                    if (_CM_EQ_MA != null && !string.IsNullOrEmpty(_CM_EQ_MA.EQ_MA_TY))
                    {
                        EQ_TY_ID = _CM_EQ_MA.EQ_MA_TY;
                        if (_LK_EQ_TY_STList != null && _LK_EQ_TY_STList.Count > 0)
                            ES = _LK_EQ_TY_STList.Find(o => o.TY_ST_TY_ID == EQ_TY_ID && o.EQ_FR_ST == EQ_FR_ST && o.EQ_TO_ST == EQ_TO_ST);
                        else
                            ES = null;
                    }
                    else
                    {
                        // This message survives only when a per-device template exists below.
                        // Otherwise it is replaced by the OPH_NotSetInstr message.
                        strMag = (GetGlobalResourceObject("OPHelper.cs", "OPH_DataNoEQ") as string) + EQ_ID + (GetGlobalResourceObject("OPHelper.cs", "OPH_EQTyIDInfo") as string);
                    }
                    //如果设备内存可用录入表达式正常
                    if ((_LK_EQ_ES != null && !string.IsNullOrEmpty(_LK_EQ_ES.OP_CMD_DE)) || (ES != null && !string.IsNullOrEmpty(ES.OP_CMD_DE)))
                    {
                        // Records the target state in the session cache, so the next step of this
                        // device is checked from EQ_TO_ST. ManuaSetEQState matches the device by
                        // id and CompanyID.
                        ManuaSetEQState(EQ_ID, EQ_TO_ST, UserId, MapID, CompanyID);//设装态内存
                    }
                    else
                    {
                        // No template for this device or its type: the step is refused and the
                        // cached state is not changed.
                        strMag = (GetGlobalResourceObject("OPHelper.cs", "OPH_EQ") as string) + EQ_ID + (GetGlobalResourceObject("OPHelper.cs", "OPH_EQTy") as string) + EQ_TY_ID + (GetGlobalResourceObject("OPHelper.cs", "OPH_NotSetInstr") as string);
                    }
                }

                // An empty string means the step is valid and the cached state already holds
                // EQ_TO_ST.
                return strMag;
            }
            catch (Exception ex)
            {
                return "Error:" + ex.Message;
            }
        }

        public void ManualInitData(string CompanyID, string codeId, string UserId, string OPType, string MapID)
        {
            // Loads the session lists for one ticket ("OP") or template ("TP"). The lists hold the
            // devices used by its operation steps, their type transitions and schematic logic
            // rows, and the state names. Each device's cached state is set to the target of its
            // last step. Any exception is swallowed, leaving whatever was stored up to that point.
            try
            {
                List<string> EQ_ID_List = new List<string>();
                List<string> EQ_RN_ID_List = new List<string>();
                List<string> EQ_TY_ID_List = new List<string>();
                List<LK_OP_CMD> ListOP_CMD = new List<LK_OP_CMD>();
                List<LK_TP_CMD> ListTP_CMD = new List<LK_TP_CMD>();

                // The four lists are cleared first. An unknown OPType or a code with no operation
                // steps therefore leaves empty device and logic caches rather than another
                // ticket's data.
                SetListLK_EQ_TY_ST(null, UserId, MapID);
                SetListLK_EQ_ES(null, UserId, MapID);
                SetListLU_GN_ST(null, UserId);
                SetListCM_EQ_MA(null, UserId, MapID);

                //操作票可能熔断用的是操作票表里的，状态保持初始化
                _LU_GN_STList = _LU_GN_ST_Service.GetList(o => o.GN_ST_EN == "PE_Equipment" && o.SYS_ID == CompanyID).ToList();

                //将实体放到Session放到页面中
                if (_LU_GN_STList != null && _LU_GN_STList.Count > 0) SetListLU_GN_ST(_LU_GN_STList, UserId);

                // Options for the company's "OperTicket" group are refreshed on every call, before
                // the OPType branch, so early returns still store them.
                _ListT_OPTIONSCENTRAL = _T_OPTIONSCENTRAL_Service.GetList(o => o.COMPANYID == CompanyID && o.STRGROUP == "OperTicket").ToList();

                //将实体放到Session放到页面中
                if (_ListT_OPTIONSCENTRAL != null && _ListT_OPTIONSCENTRAL.Count > 0) SetListT_OPTIONSCENTRAL(_ListT_OPTIONSCENTRAL, UserId);
                //获取操作票状态  
                if (OPType == "OP")
                {


                    // Only operation steps (OP_CMD_IS 1) are considered. Description-only lines
                    // affect neither the devices loaded nor the replayed states.
                    ListOP_CMD = _LK_OP_CMD_Service.GetList(o => o.OP_OP_ID == codeId && o.OP_CMD_IS == 1).ToList();
                    if (ListOP_CMD != null && ListOP_CMD.Count > 0)
                    {
                        foreach (LK_OP_CMD _LK_OP_CMD in ListOP_CMD)
                        {
                            if (_LK_OP_CMD.EQ_MA_NO_P != null)
                            {
                                if (!EQ_ID_List.Contains(_LK_OP_CMD.EQ_MA_NO_P)) EQ_ID_List.Add(_LK_OP_CMD.EQ_MA_NO_P);
                            }
                        }
                        // One query loads all distinct step devices for the company. Their types
                        // and schematic codes are collected next, to load transitions and logic
                        // rows in two further queries.
                        _CM_EQ_MAList = _CM_EQ_MA_Service.GetList(o => EQ_ID_List.Contains(o.EQ_MA_NO_P) && o.COMPANY_ID == CompanyID).ToList();
                        if (_CM_EQ_MAList != null && _CM_EQ_MAList.Count > 0)
                        {

                            foreach (CM_EQ_MA _CM_EQ_MA in _CM_EQ_MAList)
                            {
                                if (_CM_EQ_MA.EQ_MA_TY != null)
                                {
                                    if (!EQ_TY_ID_List.Contains(_CM_EQ_MA.EQ_MA_TY)) EQ_TY_ID_List.Add(_CM_EQ_MA.EQ_MA_TY);
                                }
                                if (!string.IsNullOrEmpty(_CM_EQ_MA.EQ_MA_RN))
                                {
                                    if (!EQ_RN_ID_List.Contains(_CM_EQ_MA.EQ_MA_RN)) EQ_RN_ID_List.Add(_CM_EQ_MA.EQ_MA_RN);
                                }

                            }
                        }
                    }
                    else
                    {
                        // No operation steps: return after clearing the caches and storing state
                        // names and options. The OP_OH_IS flag is left as it was.
                        return;
                    }
                }
                else if (OPType == "TP")
                {
                    ListTP_CMD = _LK_TP_CMD_Service.GetList(o => o.TP_OP_ID == codeId && o.OP_CMD_IS == 1).ToList();
                    if (ListTP_CMD != null && ListTP_CMD.Count > 0)
                    {
                        foreach (LK_TP_CMD _LK_TP_CMD in ListTP_CMD)
                        {
                            if (_LK_TP_CMD.EQ_MA_NO_P != null)
                            {
                                if (!EQ_ID_List.Contains(_LK_TP_CMD.EQ_MA_NO_P)) EQ_ID_List.Add(_LK_TP_CMD.EQ_MA_NO_P);
                            }
                        }
                        _CM_EQ_MAList = _CM_EQ_MA_Service.GetList(o => EQ_ID_List.Contains(o.EQ_MA_NO_P) && o.COMPANY_ID == CompanyID).ToList();
                        if (_CM_EQ_MAList != null && _CM_EQ_MAList.Count > 0)
                        {

                            foreach (CM_EQ_MA _CM_EQ_MA in _CM_EQ_MAList)
                            {
                                if (_CM_EQ_MA.EQ_MA_TY != null)
                                {
                                    if (!EQ_TY_ID_List.Contains(_CM_EQ_MA.EQ_MA_TY)) EQ_TY_ID_List.Add(_CM_EQ_MA.EQ_MA_TY);
                                }
                                if (!string.IsNullOrEmpty(_CM_EQ_MA.EQ_MA_RN))
                                {
                                    if (!EQ_RN_ID_List.Contains(_CM_EQ_MA.EQ_MA_RN)) EQ_RN_ID_List.Add(_CM_EQ_MA.EQ_MA_RN);
                                }

                            }
                        }
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    // Any OPType other than "OP" or "TP" stops here with the caches cleared.
                    return;
                }
                // Transitions are chosen by type only, with no company filter. Logic rows are
                // chosen by schematic code and company.
                _LK_EQ_TY_STList = _LK_EQ_TY_ST_Service.GetList(o => EQ_TY_ID_List.Contains(o.TY_ST_TY_ID)).ToList();
                // These per-device rows take precedence over type transitions in SyntheticOPCMD
                // and feed the expressions in ManualLogicCheck.
                _LK_EQ_ESList = _LK_EQ_ES_Service.GetList(o => EQ_RN_ID_List.Contains(o.EQ_MA_NO_P) && o.COMPANYID == CompanyID).ToList();

                //状态是否为熔断
                OP_OP_TK op_op_tk = new OP_OP_TK_Service().GetOne(o => o.OP_OP_ID == codeId);
                // codeId is looked up in OP_OP_TK even for "TP". When no ticket matches, the flag
                // from an earlier call stays in session.
                if (op_op_tk != null)
                {
                    SetSessionValue("_OP_OP_TK.OP_OH_IS", op_op_tk.OP_OH_IS);
                }

                //将实体放到Session放到页面中
                if (_LK_EQ_TY_STList != null && _LK_EQ_TY_STList.Count > 0) SetListLK_EQ_TY_ST(_LK_EQ_TY_STList, UserId, MapID);
                if (_LK_EQ_ESList != null && _LK_EQ_ESList.Count > 0) SetListLK_EQ_ES(_LK_EQ_ESList, UserId, MapID);


                //把将要操作的目标状态放到设备列表修正设备初始态。
                if (_CM_EQ_MAList != null && _CM_EQ_MAList.Count > 0)
                {
                    if (OPType == "OP")
                    {
                        if (ListOP_CMD != null && ListOP_CMD.Count > 0)
                        {
                            // Replays the existing steps in the order returned. Each device's
                            // cached state becomes the target of its last step, so new steps are
                            // checked from the state the ticket already leads to. A step whose
                            // EQ_TO_ST is not a number leaves the cached state as it is.
                            foreach (LK_OP_CMD _LK_OP_CMD in ListOP_CMD)
                            {
                                CM_EQ_MA FindEQ = _CM_EQ_MAList.Find(o => o.EQ_MA_NO_P == _LK_OP_CMD.EQ_MA_NO_P);
                                if (FindEQ != null && int.TryParse(_LK_OP_CMD.EQ_TO_ST, out int intToST))
                                {
                                    FindEQ.EQ_MA_EL_ST = intToST;
                                }
                            }
                        }
                    }
                    else if (OPType == "TP")
                    {
                        if (ListTP_CMD != null && ListTP_CMD.Count > 0)
                        {
                            foreach (LK_TP_CMD _LK_TP_CMD in ListTP_CMD)
                            {
                                CM_EQ_MA FindEQ = _CM_EQ_MAList.Find(o => o.EQ_MA_NO_P == _LK_TP_CMD.EQ_MA_NO_P);
                                if (FindEQ != null && int.TryParse(_LK_TP_CMD.EQ_TO_ST, out int intToST))
                                {
                                    FindEQ.EQ_MA_EL_ST = intToST;
                                }
                            }
                        }
                    }
                }
                //将实体放到Session放到页面中
                if (_CM_EQ_MAList != null && _CM_EQ_MAList.Count > 0) SetListCM_EQ_MA(_CM_EQ_MAList, UserId, MapID);
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// 手工获取设备状态
        /// </summary>
        /// <param name="EQ_ID"></param>
        /// <param name="CompanyID"></param>
        /// <param name="UserId"></param>
        /// <param name="MapID"></param>
        /// <returns>string 状态值</returns>
        public string GetCurrentEQState(string EQ_ID, string CompanyID, string UserId, string MapID)
        {
            try
            {
                // Returns the cached state of a device as text. A device missing from the cache is
                // loaded first. The result is "" when the device is still unknown, or "Error:"
                // plus the exception text.
                string intStatusID = string.Empty;
                List<string> ListEQ_ID = new List<string>();
                _CM_EQ_MAList = GetListCM_EQ_MA(UserId, MapID);
                //判断是否存在WEB控件列表中
                if (_CM_EQ_MAList != null && _CM_EQ_MAList.Count > 0)
                {
                    CM_EQ_MA _CM_EQ_MA = _CM_EQ_MAList.Find(o => o.EQ_MA_NO_P == EQ_ID);
                    if(_CM_EQ_MA == null)
                    {
                        ListEQ_ID.Add(EQ_ID);
                        // ManuaAddEQInfoToList reassigns _CM_EQ_MAList, so the Find below searches
                        // the list that now includes the loaded device.
                        ManuaAddEQInfoToList(ListEQ_ID, UserId, CompanyID, MapID);
                        CM_EQ_MA tmp = _CM_EQ_MAList.Find(o => o.EQ_MA_NO_P == EQ_ID);
                        if (tmp!=null)
                        {
                            intStatusID = tmp.EQ_MA_EL_ST.ToString();
                        }
                    }
                    else
                    {
                        intStatusID = _CM_EQ_MA.EQ_MA_EL_ST.ToString();
                    }
                }
                else
                {
                    ListEQ_ID.Add(EQ_ID);
                    ManuaAddEQInfoToList(ListEQ_ID, UserId, CompanyID, MapID);
                    // This branch runs when the cache is null or empty; the call above creates or
                    // fills _CM_EQ_MAList before this Find uses it.
                    CM_EQ_MA tmp = _CM_EQ_MAList.Find(o => o.EQ_MA_NO_P == EQ_ID);
                    if (tmp != null)
                    {
                        intStatusID = tmp.EQ_MA_EL_ST.ToString();
                    }
                }
                // Returns the cached value, which ManualLogicCheck may already have moved past the
                // database value. It is not re-read from the database.
                return intStatusID;
            }
            catch (Exception ex)
            {
                return "Error:" + ex.Message;
            }
        }
        /// <summary>
        /// 获取操作命令
        /// 创建时间: 2013年10月25日 19:10:27
        /// </summary>
        /// <param name="EQ_ID">设备编码</param>
        /// <param name="EQ_TY_ID">设备类型</param>
        /// <param name="EQ_FR_ST">当时初始态</param>
        /// <param name="EQ_TO_ST">目标态</param>
        /// <param name="UserId">用户ID</param>
        /// <param name="HA_EQ_ID">关联设备编码</param>
        /// <param name="HA_EQ_DES">关联设备名称</param>
        /// <returns>操作命令</returns>
        public OrdersInfo SyntheticOPCMD(string EQ_ID, string EQ_TY_ID, string EQ_FR_ST, string EQ_TO_ST, string UserId, string HA_EQ_ID, string HA_EQ_DES, string MapID)
        {
            // Builds the command text for one step from the templates in session. A per-device
            // logic row with a main text (OP_CMD_DE) is used first; otherwise the type transition.
            // Each piece is encoded as "text|EQ_ID*HA_EQ_ID|from|to|flag": flag 1 for the main
            // text, 0 for the optional before (IB) and after (IA) texts. Pieces are joined with
            // '$' and then split into Info entries whose Key is the encoded piece and whose Value
            // is the text. Template text and names must not contain '$' or '|'.
            OrdersInfo MyOrdersInfo = new OrdersInfo();
            MyOrdersInfo.Info = new List<KeyValue>();
            string Opinfo = string.Empty;
            string errInfo = string.Empty;
            string EQ_RN_ID = string.Empty;
            try
            {
                _CM_EQ_MAList = GetListCM_EQ_MA(UserId, MapID);
                _LK_EQ_TY_STList = GetListLK_EQ_TY_ST(UserId, MapID);
                _LK_EQ_ESList = GetListLK_EQ_ES(UserId, MapID);
                _LU_GN_STList = GetListLU_GN_ST(UserId);
                // Missing state names mean the session was not initialised, so the method returns
                // OPH_LoadDataFail with an empty Info list.
                if (_LU_GN_STList == null || _LU_GN_STList.Count == 0)
                {
                    MyOrdersInfo.Error = GetGlobalResourceObject("OPHelper.cs", "OPH_LoadDataFail") as string;
                    return MyOrdersInfo; 
                }
                //设置备注
                if (HA_EQ_DES == "") HA_EQ_DES = "~";

                //取设备名
                string strEQ_NM = string.Empty;
                string strFR_ST_NM = string.Empty;
                string strTO_ST_NM = string.Empty;


                LU_GN_ST _LU_GN_ST = new LU_GN_ST();
                LU_GN_ST _LU_GN_ST2 = new LU_GN_ST();
                // The device name and schematic code are taken only when the device is cached with
                // a description. Otherwise the name stays "" and EQ_RN_ID stays "".
                if (_CM_EQ_MAList != null && _CM_EQ_MAList.Count > 0)
                {
                    CM_EQ_MA _CM_EQ_MA = _CM_EQ_MAList.Find(o => o.EQ_MA_NO_P == EQ_ID);
                    if (_CM_EQ_MA != null && _CM_EQ_MA.EQ_MA_DE != null)
                    {
                        strEQ_NM = _CM_EQ_MA.EQ_MA_DE;
                        EQ_RN_ID = _CM_EQ_MA.EQ_MA_RN;
                    }
                }

                if (_LK_EQ_ESList != null && _LK_EQ_ESList.Count > 0)
                {

                    // The per-device row is found by schematic code and exact from/to text. A row
                    // without main text falls through to the type template below.
                    LK_EQ_ES _LK_EQ_ES = _LK_EQ_ESList.Find(o => o.EQ_MA_NO_P == EQ_RN_ID && o.EQ_FR_ST == EQ_FR_ST && o.EQ_TO_ST == EQ_TO_ST);
                    if (_LK_EQ_ES != null && _LK_EQ_ES.OP_CMD_DE != null && _LK_EQ_ES.OP_CMD_DE.Trim() != "")
                    {
                        // The before text is used only when OP_IB_SH is 1 and it has text. It
                        // becomes the first piece, flagged 0.
                        if (_LK_EQ_ES.OP_IB_SH == 1)
                        {
                            if (_LK_EQ_ES.OP_CMD_IB != null && _LK_EQ_ES.OP_CMD_IB.Trim() != "")
                            {
                                // '*' becomes the device name and '~' becomes HA_EQ_DES in 【】. An
                                // empty HA_EQ_DES was turned into "~" above, so it shows as 【~】.
                                // Example: template "open *", device name QF1, ids E1 and H1, 0 to
                                // 1, gives "open QF1|E1*H1|0|1|1" for the main text.
                                Opinfo = _LK_EQ_ES.OP_CMD_IB.Replace("*", strEQ_NM).Replace("~", "【" + HA_EQ_DES + "】") + "|" + EQ_ID + "*" + HA_EQ_ID + "|" + EQ_FR_ST + "|" + EQ_TO_ST + "|0";
                            }
                        }
                        if (_LK_EQ_ES.OP_CMD_DE != null && _LK_EQ_ES.OP_CMD_DE.Trim() != "")
                        {
                            if (Opinfo != "")
                            {
                                Opinfo = Opinfo + "$";
                            }
                            // The '$' separator is added only when a before text exists, so the
                            // main text is either the first piece or the second.
                            Opinfo = Opinfo + _LK_EQ_ES.OP_CMD_DE.Replace("*", strEQ_NM).Replace("~", "【" + HA_EQ_DES + "】") + "|" + EQ_ID + "*" + HA_EQ_ID + "|" + EQ_FR_ST + "|" + EQ_TO_ST + "|1";
                        }
                        // The after text is appended with its own '$', flagged 0. Its position is
                        // always last.
                        if (_LK_EQ_ES.OP_IA_SH == 1)
                        {
                            if (_LK_EQ_ES.OP_CMD_IA != null && _LK_EQ_ES.OP_CMD_IA.Trim() != "")
                            {
                                Opinfo = Opinfo + "$" + _LK_EQ_ES.OP_CMD_IA.Replace("*", strEQ_NM).Replace("~", "【" + HA_EQ_DES + "】") + "|" + EQ_ID + "*" + HA_EQ_ID + "|" + EQ_FR_ST + "|" + EQ_TO_ST + "|0";
                            }
                        }

                        // Splits the joined pieces back apart. Value is the text before the first
                        // '|', and Key keeps the whole encoded piece for later parsing by the
                        // caller.
                        string[] PlusLogic = Opinfo.Split('$');
                        if (PlusLogic.Length > 0)
                        {
                            foreach (string strCMDLogic in PlusLogic)
                            {
                                KeyValue MyKeyValue = new KeyValue();
                                string[] Tmparray = strCMDLogic.Split('|');
                                if (Tmparray.Length > 0) MyKeyValue.Value = Tmparray[0];
                                // Key holds the full encoded piece, including the device id,
                                // related id, states and flag, so one Info entry carries
                                // everything the caller needs to add the step.
                                MyKeyValue.Key = strCMDLogic;
                                MyOrdersInfo.Info.Add(MyKeyValue);
                            }
                        }
                        MyOrdersInfo.Error = errInfo;
                        return MyOrdersInfo;
                    }
                    else
                    {
                        // The type fallback uses the EQ_TY_ID argument, not the cached device's
                        // type.
                        if (_LK_EQ_TY_STList != null && _LK_EQ_TY_STList.Count > 0)
                        {
                            LK_EQ_TY_ST ES = _LK_EQ_TY_STList.Find(o => o.TY_ST_TY_ID == EQ_TY_ID && o.EQ_FR_ST == EQ_FR_ST && o.EQ_TO_ST == EQ_TO_ST);
                            if (ES != null && ES.OP_CMD_DE != null && ES.OP_CMD_DE.Trim() != "")
                            {
                                if (ES.OP_IB_SH == 1)
                                {
                                    if (ES.OP_CMD_IB != null && ES.OP_CMD_IB.Trim() != "")
                                    {
                                        Opinfo = ES.OP_CMD_IB.Replace("*", strEQ_NM).Replace("~", "【" + HA_EQ_DES + "】") + "|" + EQ_ID + "*" + HA_EQ_ID + "|" + EQ_FR_ST + "|" + EQ_TO_ST + "|0";
                                    }
                                }
                                if (ES.OP_CMD_DE != null && ES.OP_CMD_DE.Trim() != "")
                                {
                                    if (Opinfo != "")
                                    {
                                        Opinfo = Opinfo + "$";
                                    }
                                    Opinfo = Opinfo + ES.OP_CMD_DE.Replace("*", strEQ_NM).Replace("~", "【" + HA_EQ_DES + "】") + "|" + EQ_ID + "*" + HA_EQ_ID + "|" + EQ_FR_ST + "|" + EQ_TO_ST + "|1";
                                }
                                if (ES.OP_IA_SH == 1)
                                {
                                    if (ES.OP_CMD_IA != null && ES.OP_CMD_IA.Trim() != "")
                                    {
                                        Opinfo = Opinfo + "$" + ES.OP_CMD_IA.Replace("*", strEQ_NM).Replace("~", "【" + HA_EQ_DES + "】") + "|" + EQ_ID + "*" + HA_EQ_ID + "|" + EQ_FR_ST + "|" + EQ_TO_ST + "|0";
                                    }
                                }
                                string[] PlusLogic = Opinfo.Split('$');
                                if (PlusLogic.Length > 0)
                                {
                                    foreach (string strCMDLogic in PlusLogic)
                                    {
                                        KeyValue MyKeyValue = new KeyValue();
                                        string[] Tmparray = strCMDLogic.Split('|');
                                        if (Tmparray.Length > 0) MyKeyValue.Value = Tmparray[0];
                                        MyKeyValue.Key = strCMDLogic;
                                        MyOrdersInfo.Info.Add(MyKeyValue);
                                    }
                                }
                                MyOrdersInfo.Error = errInfo;
                                return MyOrdersInfo;
                            }
                        }
                    }
                    // No template was found. State names are looked up for the error text.
                    // Non-numeric states make int.Parse throw, and the catch returns the exception
                    // text as Error.
                    _LU_GN_ST = _LU_GN_STList.Find(o => o.GN_ST_ST_P == int.Parse(EQ_FR_ST));
                    if (_LU_GN_ST != null && _LU_GN_ST.GN_ST_DE != null)
                    {
                        strFR_ST_NM = _LU_GN_ST.GN_ST_DE;
                    }

                    _LU_GN_ST2 = _LU_GN_STList.Find(o => o.GN_ST_ST_P == int.Parse(EQ_TO_ST));
                    if (_LU_GN_ST2 != null && _LU_GN_ST2.GN_ST_DE != null)
                    {
                        strTO_ST_NM = _LU_GN_ST2.GN_ST_DE;
                    }
                    // The error names the device, the type and the missing "from->to" transition.
                    // Info still gets entries from Opinfo below.
                    errInfo = (GetGlobalResourceObject("OPHelper.cs", "OPH_EQ") as string) + EQ_ID + "】【" + strEQ_NM + (GetGlobalResourceObject("OPHelper.cs", "OPH_EQTy") as string) + EQ_TY_ID + (GetGlobalResourceObject("OPHelper.cs", "OPH_NotSet") as string) + strFR_ST_NM + "->" + strTO_ST_NM + (GetGlobalResourceObject("OPHelper.cs", "OPH_OpInstr") as string);
                    // Opinfo is empty here, and splitting an empty string gives one empty element,
                    // so Info gets a single entry with empty Key and Value next to the error.
                    string[] PlusLogic2 = Opinfo.Split('$');
                    if (PlusLogic2.Length > 0)
                    {
                        foreach (string strCMDLogic in PlusLogic2)
                        {
                            KeyValue MyKeyValue = new KeyValue();
                            string[] Tmparray = strCMDLogic.Split('|');
                            if (Tmparray.Length > 0) MyKeyValue.Value = Tmparray[0];
                            MyKeyValue.Key = strCMDLogic;
                            MyOrdersInfo.Info.Add(MyKeyValue);
                        }
                    }
                    MyOrdersInfo.Error = errInfo;
                    return MyOrdersInfo;
                }
                // Reached only when the session holds no logic rows at all. The type transitions
                // are then the only source of templates.
                if (_LK_EQ_TY_STList != null && _LK_EQ_TY_STList.Count > 0)
                {
                    LK_EQ_TY_ST ES = _LK_EQ_TY_STList.Find(o => o.TY_ST_TY_ID == EQ_TY_ID && o.EQ_FR_ST == EQ_FR_ST && o.EQ_TO_ST == EQ_TO_ST);
                    if (ES != null && ES.OP_CMD_DE != null && ES.OP_CMD_DE.Trim() != "")
                    {
                        if (ES.OP_IB_SH == 1)
                        {
                            if (ES.OP_CMD_IB != null && ES.OP_CMD_IB.Trim() != "")
                            {
                                Opinfo = ES.OP_CMD_IB.Replace("*", strEQ_NM).Replace("~", "【" + HA_EQ_DES + "】") + "|" + EQ_ID + "*" + HA_EQ_ID + "|" + EQ_FR_ST + "|" + EQ_TO_ST + "|0";
                            }
                        }
                        if (ES.OP_CMD_DE != null && ES.OP_CMD_DE.Trim() != "")
                        {
                            if (Opinfo != "")
                            {
                                Opinfo = Opinfo + "$";
                            }
                            Opinfo = Opinfo + ES.OP_CMD_DE.Replace("*", strEQ_NM).Replace("~", "【" + HA_EQ_DES + "】") + "|" + EQ_ID + "*" + HA_EQ_ID + "|" + EQ_FR_ST + "|" + EQ_TO_ST + "|1";
                        }
                        if (ES.OP_IA_SH == 1)
                        {
                            if (ES.OP_CMD_IA != null && ES.OP_CMD_IA.Trim() != "")
                            {
                                Opinfo = Opinfo + "$" + ES.OP_CMD_IA.Replace("*", strEQ_NM).Replace("~", "【" + HA_EQ_DES + "】") + "|" + EQ_ID + "*" + HA_EQ_ID + "|" + EQ_FR_ST + "|" + EQ_TO_ST + "|0";
                            }
                        }
                        string[] PlusLogic = Opinfo.Split('$');
                        if (PlusLogic.Length > 0)
                        {
                            foreach (string strCMDLogic in PlusLogic)
                            {
                                KeyValue MyKeyValue = new KeyValue();
                                string[] Tmparray = strCMDLogic.Split('|');
                                if (Tmparray.Length > 0) MyKeyValue.Value = Tmparray[0];
                                MyKeyValue.Key = strCMDLogic;
                                MyOrdersInfo.Info.Add(MyKeyValue);
                            }
                        }
                        MyOrdersInfo.Error = errInfo;
                        return MyOrdersInfo;
                    }
                }
                // Same fallback error as inside the logic-row branch, used when neither source had
                // a template.
                _LU_GN_ST = _LU_GN_STList.Find(o => o.GN_ST_ST_P == int.Parse(EQ_FR_ST));
                if (_LU_GN_ST != null && _LU_GN_ST.GN_ST_DE != null)
                {
                    strFR_ST_NM = _LU_GN_ST.GN_ST_DE;
                }

                _LU_GN_ST2 = _LU_GN_STList.Find(o => o.GN_ST_ST_P == int.Parse(EQ_TO_ST));
                if (_LU_GN_ST2 != null && _LU_GN_ST2.GN_ST_DE != null)
                {
                    strTO_ST_NM = _LU_GN_ST2.GN_ST_DE;
                }
                errInfo = (GetGlobalResourceObject("OPHelper.cs", "OPH_EQ") as string) + EQ_ID + "】【" + strEQ_NM + (GetGlobalResourceObject("OPHelper.cs", "OPH_EQTy") as string) + EQ_TY_ID + (GetGlobalResourceObject("OPHelper.cs", "OPH_NotSet") as string) + strFR_ST_NM + "->" + strTO_ST_NM + (GetGlobalResourceObject("OPHelper.cs", "OPH_OpInstr") as string);
                string[] PlusLogic3 = Opinfo.Split('$');
                if (PlusLogic3.Length > 0)
                {
                    foreach (string strCMDLogic in PlusLogic3)
                    {
                        KeyValue MyKeyValue = new KeyValue();
                        string[] Tmparray = strCMDLogic.Split('|');
                        if (Tmparray.Length > 0) MyKeyValue.Value = Tmparray[0];
                        MyKeyValue.Key = strCMDLogic;
                        MyOrdersInfo.Info.Add(MyKeyValue);
                    }
                }
                MyOrdersInfo.Error = errInfo;
                return MyOrdersInfo;
            }
            catch (Exception ex)
            {
                // Exceptions go into Error, and Info keeps whatever entries were already added.
                MyOrdersInfo.Error = ex.Message;
                return MyOrdersInfo;
            }
        }

        #endregion

        #region 操作票逻辑校验类

        /// <summary>
        /// 将设备信息补充到会话列表中
        /// </summary>
        /// <param name="EQ_IDList"></param>
        /// <param name="UserId"></param>
        /// <param name="CompanyID"></param>
        /// <param name="MapID"></param>
        /// <returns>0：失败；1：成功</returns>
        private int ManuaAddEQInfoToList(List<string> EQ_IDList, string UserId, string CompanyID, string MapID)
        {
            // Adds the given devices, and the transitions and logic rows they need, to the session
            // caches. Only devices not already cached by EQ_MA_NO_P are appended. Their types and
            // schematic codes drive two more queries, whose rows are appended unless a row with
            // the same key and from/to states is cached. It returns 1 on success, 0 on any
            // exception. It reassigns the instance fields, which callers rely on afterwards.
            try
            {
                _CM_EQ_MAList = GetListCM_EQ_MA(UserId, MapID);
                _LK_EQ_TY_STList = GetListLK_EQ_TY_ST(UserId, MapID);
                _LK_EQ_ESList = GetListLK_EQ_ES(UserId, MapID);

                List<string> EQ_ID_List = new List<string>();
                List<string> EQ_RN_ID_List = new List<string>();
                List<string> EQ_TY_ID_List = new List<string>();
                // Matches the list against EQ_MA_NO_P for this company. Entries that are not
                // device numbers simply find nothing.
                List<CM_EQ_MA> EQList = _CM_EQ_MA_Service.GetList(o => EQ_IDList.Contains(o.EQ_MA_NO_P) && o.COMPANY_ID == CompanyID).ToList();
                // Index-based loop, because cached devices are removed from EQList during
                // iteration.
                for (int i = 0; i < EQList.Count; i++)
                {
                    if (_CM_EQ_MAList != null && _CM_EQ_MAList.Count > 0)
                    {
                        CM_EQ_MA _CM_EQ_MA = _CM_EQ_MAList.Find(o => o.EQ_MA_NO_P == EQList[i].EQ_MA_NO_P);
                        // Already cached: the database copy is dropped, so the cached device, with
                        // its possibly updated state, is kept.
                        if (_CM_EQ_MA != null)
                        {
                            EQList.Remove(EQList[i]);
                            // Stepping back one index after Remove lets the element that moved
                            // into this slot be checked next.
                            i = i - 1;
                        }
                        else
                        {
                            CM_EQ_MA new_CM_EQ_MA = new CM_EQ_MA();
                            new_CM_EQ_MA = EQList[i];
                            _CM_EQ_MAList.Add(new_CM_EQ_MA);
                            if (!string.IsNullOrEmpty(new_CM_EQ_MA.EQ_MA_NO_P) && !EQ_ID_List.Contains(new_CM_EQ_MA.EQ_MA_NO_P)) EQ_ID_List.Add(new_CM_EQ_MA.EQ_MA_NO_P);
                            if (!string.IsNullOrEmpty(new_CM_EQ_MA.EQ_MA_RN) && !EQ_RN_ID_List.Contains(new_CM_EQ_MA.EQ_MA_RN)) EQ_RN_ID_List.Add(new_CM_EQ_MA.EQ_MA_RN);
                            if (!string.IsNullOrEmpty(new_CM_EQ_MA.EQ_MA_TY) && !EQ_TY_ID_List.Contains(new_CM_EQ_MA.EQ_MA_TY)) EQ_TY_ID_List.Add(new_CM_EQ_MA.EQ_MA_TY);
                        }
                    }
                    else
                    {
                        // A null or empty cache is replaced by a new list on the first device.
                        // From then on Count is above 0, so later devices go through the duplicate
                        // check.
                        _CM_EQ_MAList = new List<CM_EQ_MA>();
                        CM_EQ_MA new_CM_EQ_MA = new CM_EQ_MA();
                        new_CM_EQ_MA = EQList[i];
                        _CM_EQ_MAList.Add(new_CM_EQ_MA);
                        if (!string.IsNullOrEmpty(new_CM_EQ_MA.EQ_MA_NO_P) && !EQ_ID_List.Contains(new_CM_EQ_MA.EQ_MA_NO_P)) EQ_ID_List.Add(new_CM_EQ_MA.EQ_MA_NO_P);
                        if (!string.IsNullOrEmpty(new_CM_EQ_MA.EQ_MA_RN) && !EQ_RN_ID_List.Contains(new_CM_EQ_MA.EQ_MA_RN)) EQ_RN_ID_List.Add(new_CM_EQ_MA.EQ_MA_RN);
                        if (!string.IsNullOrEmpty(new_CM_EQ_MA.EQ_MA_TY) && !EQ_TY_ID_List.Contains(new_CM_EQ_MA.EQ_MA_TY)) EQ_TY_ID_List.Add(new_CM_EQ_MA.EQ_MA_TY);
                    }
                }
                // Only the types and codes of newly added devices are queried, so devices already
                // cached do not reload their rows.
                List<LK_EQ_TY_ST> addEQ_TYList = _LK_EQ_TY_ST_Service.GetList(o => EQ_TY_ID_List.Contains(o.TY_ST_TY_ID)).ToList();
                // Logic rows are limited to this company. Type transitions above have no company
                // filter.
                List<LK_EQ_ES> addEQList = _LK_EQ_ES_Service.GetList(o => EQ_RN_ID_List.Contains(o.EQ_MA_NO_P) && o.COMPANYID == CompanyID).ToList();
                if (addEQ_TYList != null)
                {
                    for (int i = 0; i < addEQ_TYList.Count; i++)
                    {
                        if (_LK_EQ_TY_STList != null && _LK_EQ_TY_STList.Count > 0)
                        {
                            // A transition counts as a duplicate when type, from state and to
                            // state all match one already cached. Duplicates are removed from the
                            // query result.
                            LK_EQ_TY_ST _EQ_TYST = _LK_EQ_TY_STList.Find(o => o.TY_ST_TY_ID == addEQ_TYList[i].TY_ST_TY_ID && o.EQ_FR_ST == addEQ_TYList[i].EQ_FR_ST && o.EQ_TO_ST == addEQ_TYList[i].EQ_TO_ST);
                            if (_EQ_TYST != null)
                            {
                                addEQ_TYList.Remove(addEQ_TYList[i]);
                                i = i - 1;
                            }
                            else
                            {
                                LK_EQ_TY_ST new_LK_EQ_TY_ST = new LK_EQ_TY_ST();
                                new_LK_EQ_TY_ST = addEQ_TYList[i];
                                _LK_EQ_TY_STList.Add(new_LK_EQ_TY_ST);
                            }
                        }
                        else
                        {
                            _LK_EQ_TY_STList = new List<LK_EQ_TY_ST>();
                            LK_EQ_TY_ST new_LK_EQ_TY_ST = new LK_EQ_TY_ST();
                            new_LK_EQ_TY_ST = addEQ_TYList[i];
                            _LK_EQ_TY_STList.Add(new_LK_EQ_TY_ST);
                        }
                    }

                }
                if (addEQList != null)
                {
                    for (int i = 0; i < addEQList.Count; i++)
                    {
                        if (_LK_EQ_ESList != null && _LK_EQ_ESList.Count > 0)
                        {
                            // Logic rows use the schematic code plus from/to states as their
                            // duplicate key.
                            LK_EQ_ES _EQES = _LK_EQ_ESList.Find(o => o.EQ_MA_NO_P == addEQList[i].EQ_MA_NO_P && o.EQ_FR_ST == addEQList[i].EQ_FR_ST && o.EQ_TO_ST == addEQList[i].EQ_TO_ST);
                            if (_EQES != null)
                            {
                                addEQList.Remove(addEQList[i]);
                                i = i - 1;
                            }
                            else
                            {
                                LK_EQ_ES new_LK_EQ_ES = new LK_EQ_ES();
                                new_LK_EQ_ES = addEQList[i];
                                _LK_EQ_ESList.Add(new_LK_EQ_ES);
                            }
                        }
                        else
                        {
                            _LK_EQ_ESList = new List<LK_EQ_ES>();
                            LK_EQ_ES new_LK_EQ_ES = new LK_EQ_ES();
                            new_LK_EQ_ES = addEQList[i];
                            _LK_EQ_ESList.Add(new_LK_EQ_ES);
                        }
                    }
                }

                //将实体放到Session放到页面中
                if (_LK_EQ_TY_STList != null && _LK_EQ_TY_STList.Count > 0) SetListLK_EQ_TY_ST(_LK_EQ_TY_STList, UserId, MapID);
                // Lists are written back only when not empty, so an empty result never overwrites
                // a cached list with an empty one.
                if (_LK_EQ_ESList != null && _LK_EQ_ESList.Count > 0) SetListLK_EQ_ES(_LK_EQ_ESList, UserId, MapID);
                if (_CM_EQ_MAList != null && _CM_EQ_MAList.Count > 0) SetListCM_EQ_MA(_CM_EQ_MAList, UserId, MapID);

                // 1 means every query and update ran. It does not say whether any new device was
                // found.
                return 1;
            }
            catch (Exception)
            {
                return 0;
            }

        }

        /// <summary>
        /// 手动设置设备状态
        /// </summary>
        /// <param name="EQ_ID"></param>
        /// <param name="State"></param>
        /// <param name="UserId"></param>
        /// <param name="MapID"></param>
        /// <param name="CompanyId"></param>
        /// <returns>0：失败；1：成功；2：未找到设备</returns>
        public int ManuaSetEQState(string EQ_ID, string State, string UserId, string MapID, string CompanyId)
        {
            // Sets the cached state of one device, matched by id and company, and stores the list
            // back in session. It returns 1 when set, 2 when the device is not cached, and 0 when
            // State is not numeric or the cache is missing, both of which throw inside.
            try
            {
                _CM_EQ_MAList = GetListCM_EQ_MA(UserId, MapID);
                //修改实体状态到SESSION
                CM_EQ_MA _CM_EQ_MA = _CM_EQ_MAList.Find(o => o.EQ_MA_NO_P == EQ_ID && o.COMPANY_ID == CompanyId);
                // Only the session copy changes. The database row of the device keeps its state.
                if (_CM_EQ_MA != null)
                {
                    // Changed before the list is saved back, so the new state reaches session
                    // through the SetListCM_EQ_MA call that follows.
                    _CM_EQ_MA.EQ_MA_EL_ST = int.Parse(State);
                    if (_CM_EQ_MAList != null && _CM_EQ_MAList.Count > 0) SetListCM_EQ_MA(_CM_EQ_MAList, UserId, MapID);
                    return 1;
                }
                else
                {
                    return 2;
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// 校验操作命令是否逻辑合理（操作票导入使用）
        /// 注意调用者在此方法前初始化或检查listLK_MA_EL是否有Session中的值。否则此方法将抛出空异常
        /// 创建时间: 2014年12月17日 14:28:21
        /// </summary>
        /// <param name="listLK_MA_EL"></param>
        /// <param name="EQ_ID"></param>
        /// <param name="EQ_FR_ST"></param>
        /// <param name="EQ_TO_ST"></param>
        /// <returns></returns>
        public string VPPLogicCheck(ref IList<VPPElement> listLK_MA_EL, string EQ_ID, string EQ_FR_ST, string EQ_TO_ST, string CompanyID, string UserId, string MapID)
        {
            // Checks the same logic expressions as ManualLogicCheck, but against the STATE_ID of
            // the map elements passed in rather than the session device states. It loads nothing
            // that is missing, and it does not change any state. It returns "" when there is no
            // expression or it holds, and a localized message otherwise.
            try
            {
                int intEq_REQ_IS = 0;
                string EQ_RN_ID = string.Empty;
                // Same flag as in ManualLogicCheck: 0 or a missing value uses LOGIC, anything else
                // uses OH_LOGIC.
                intEq_REQ_IS = GetSessionValue<int>("_OP_OP_TK.OP_OH_IS");  //是否强制执行 
                _CM_EQ_MAList = GetListCM_EQ_MA(UserId, MapID);
                _LK_EQ_TY_STList = GetListLK_EQ_TY_ST(UserId, MapID);
                _LK_EQ_ESList = GetListLK_EQ_ES(UserId, MapID);
                _LU_GN_STList = GetListLU_GN_ST(UserId);
                if (_CM_EQ_MAList != null && _CM_EQ_MAList.Count > 0)
                {
                    CM_EQ_MA _CM_EQ_MA = _CM_EQ_MAList.Find(o => o.EQ_MA_NO_P == EQ_ID);
                    // Cached devices with EQ_MA_EL 0 are refused at once with OPH_EQNotOpEQ.
                    if ((_CM_EQ_MA != null) && (_CM_EQ_MA.EQ_MA_EL == 0))
                    {
                        return GetGlobalResourceObject("OPHelper.cs", "OPH_EQNotOpEQ") as string;
                    }
                    if (_CM_EQ_MA != null && !string.IsNullOrEmpty(_CM_EQ_MA.EQ_MA_RN))
                    {
                        EQ_RN_ID = _CM_EQ_MA.EQ_MA_RN;
                    }
                    else
                    {
                        // A device that is cached without a schematic code, or missing from a
                        // non-empty cache, is refused. With an empty cache the check goes on with
                        // an empty code.
                        return GetGlobalResourceObject("OPHelper.cs", "OPH_NoSchCode") as string;
                    }
                }
                //取出逻辑判断表达式

                string strLogic = "";
                // The expression row is found by schematic code and exact from/to text, as in
                // ManualLogicCheck.
                if (_LK_EQ_ESList != null && _LK_EQ_ESList.Count > 0)
                {
                    LK_EQ_ES _LK_EQ_ES = _LK_EQ_ESList.Find(o => o.EQ_MA_NO_P == EQ_RN_ID && o.EQ_FR_ST == EQ_FR_ST && o.EQ_TO_ST == EQ_TO_ST);
                    if (_LK_EQ_ES != null)
                    {
                        if (intEq_REQ_IS == 0)
                        {
                            if (_LK_EQ_ES.LOGIC != null) strLogic = _LK_EQ_ES.LOGIC;
                        }
                        else
                        {
                            if (_LK_EQ_ES.OH_LOGIC != null) strLogic = _LK_EQ_ES.OH_LOGIC;
                        }
                    }

                }
                //未取到表达式
                if (strLogic.Trim() == "")
                {
                    // No expression means nothing to check, so the step is accepted.
                    return "";
                }
                else
                {
                    bool IsFind = false;
                    string strMag = "";

                    // Same "(a=1,b=0)+(c=1)" syntax: '+' separates alternatives and every
                    // condition inside one must hold.
                    string[] PlusLogic = strLogic.Split('+');
                    //存在加号表达式
                    if (PlusLogic.Length > 1)
                    {
                        foreach (string strCMDLogic in PlusLogic)
                        {
                            string strCMDLogic2 = strCMDLogic.Replace("(", "").Replace(")", "");
                            string[] EQ_IDArray = strCMDLogic2.Split(',');
                            IsFind = false;
                            strMag = "";
                            foreach (string strEQID in EQ_IDArray)
                            {
                                string[] EQ_State = strEQID.Split('=');
                                if (EQ_State.Length == 2)
                                {
                                    // Looks up the code in the session cache only, with no
                                    // database fallback, so codes of uncached devices fail with
                                    // OPH_SchNo.
                                    string LogicEQID = GetEQ_IDByEQ_RN(EQ_State[0], UserId, MapID);
                                    if (LogicEQID == "")
                                    {
                                        strMag = (GetGlobalResourceObject("OPHelper.cs", "OPH_SchNo") as string) + EQ_State[0] + (GetGlobalResourceObject("OPHelper.cs", "OPH_NoEQCode") as string);
                                        IsFind = true;
                                        break;
                                    }
                                    //判断公式设备是否存在列表中
                                    var _VPPElement = listLK_MA_EL.FirstOrDefault(o => o.EQ_MA_NO == LogicEQID);
                                    // The map element whose EQ_MA_NO equals the resolved device
                                    // number supplies the state to compare.
                                    if (_VPPElement != null)
                                    {
                                        //与该设备的初始态对比是否本次的初始态相同
                                        if (_VPPElement.STATE_ID != int.Parse(EQ_State[1]))
                                        {
                                            if (_LU_GN_STList != null && _LU_GN_STList.Count > 0)
                                            {
                                                LU_GN_ST _LU_GN_ST = _LU_GN_STList.Find(o => o.GN_ST_ST_P == int.Parse(EQ_State[1]));
                                                if (_LU_GN_ST != null)
                                                {
                                                    strMag = (GetGlobalResourceObject("OPHelper.cs", "OPH_EQ") as string) + _VPPElement.EQ_MA_NO + "】【" + _VPPElement.EQ_MA_NAME + (GetGlobalResourceObject("OPHelper.cs", "OPH_NotSt") as string) + _LU_GN_ST.GN_ST_DE + (GetGlobalResourceObject("OPHelper.cs", "OPH_On") as string);
                                                }
                                                else
                                                {
                                                    strMag = (GetGlobalResourceObject("OPHelper.cs", "OPH_EQ") as string) + _VPPElement.EQ_MA_NO + "】【" + _VPPElement.EQ_MA_NAME + (GetGlobalResourceObject("OPHelper.cs", "OPH_StNo") as string) + EQ_State[1] + (GetGlobalResourceObject("OPHelper.cs", "OPH_CheckSTR") as string);
                                                }
                                                IsFind = true;
                                                break;
                                            }
                                            else
                                            {
                                                // Without state names, OPH_EQStInfo is stored and
                                                // the alternative stops with IsFind false. The outer
                                                // loop then ends with that message as the result.
                                                strMag = GetGlobalResourceObject("OPHelper.cs", "OPH_EQStInfo") as string;
                                                // This break leaves IsFind false, so the outer loop
                                                // stops as if the alternative had passed, while
                                                // strMag keeps the message.
                                                break;
                                            }
                                        }
                                    }
                                    else//不存在时返回设备信息错误
                                    {
                                        strMag = (GetGlobalResourceObject("OPHelper.cs", "OPH_NoEQCodeIs") as string) + LogicEQID + (GetGlobalResourceObject("OPHelper.cs", "OPH_EQInfo") as string);
                                        IsFind = true;
                                        break;
                                    }
                                }

                            }
                            if (IsFind == false)
                            {
                                break;
                            }
                        }
                    }
                    else //用逗号分割取出设备状态
                    {
                        // Single alternative. Here an unknown code or a missing element sets a
                        // message but the loop goes on, so a later message can replace it.
                        PlusLogic[0] = PlusLogic[0].Replace("(", "").Replace(")", "");
                        string[] EQ_IDArray = PlusLogic[0].Split(',');
                        foreach (string strEQID in EQ_IDArray)
                        {
                            string[] EQ_State = strEQID.Split('=');
                            if (EQ_State.Length == 2)
                            {
                                string LogicEQID = GetEQ_IDByEQ_RN(EQ_State[0], UserId, MapID);
                                // An empty LogicEQID is still passed to the element lookup below,
                                // which then reports OPH_NoEQCodeIs and replaces this message.
                                if (LogicEQID == "")
                                {
                                    strMag = (GetGlobalResourceObject("OPHelper.cs", "OPH_SchNo") as string) + EQ_State[0] + (GetGlobalResourceObject("OPHelper.cs", "OPH_NoEQCode") as string);
                                }
                                // Compared with the map element, not the session cache, so the
                                // result depends on the states the caller put into listLK_MA_EL.
                                var _VPPElement = listLK_MA_EL.FirstOrDefault(o => o.EQ_MA_NO == LogicEQID);
                                if (_VPPElement != null)
                                {
                                    //与该设备的初始态对比是否本次的初始态相同
                                    if (_VPPElement.STATE_ID != int.Parse(EQ_State[1]))
                                    {
                                        if (_LU_GN_STList != null && _LU_GN_STList.Count > 0)
                                        {
                                            LU_GN_ST _LU_GN_ST = _LU_GN_STList.Find(o => o.GN_ST_ST_P == int.Parse(EQ_State[1]));
                                            if (_LU_GN_ST != null)
                                            {
                                                strMag = (GetGlobalResourceObject("OPHelper.cs", "OPH_EQ") as string) + _VPPElement.EQ_MA_NO + "】【" + _VPPElement.EQ_MA_NAME + (GetGlobalResourceObject("OPHelper.cs", "OPH_NotSt") as string) + _LU_GN_ST.GN_ST_DE + (GetGlobalResourceObject("OPHelper.cs", "OPH_On") as string);
                                            }
                                            else
                                            {
                                                strMag = (GetGlobalResourceObject("OPHelper.cs", "OPH_EQ") as string) + _VPPElement.EQ_MA_NO + "】【" + _VPPElement.EQ_MA_NAME + (GetGlobalResourceObject("OPHelper.cs", "OPH_StNo") as string) + EQ_State[1] + (GetGlobalResourceObject("OPHelper.cs", "OPH_CheckSTR") as string);
                                            }
                                            // The first mismatch with named states ends the loop.
                                            // Earlier messages about missing elements are replaced
                                            // by it.
                                            break;
                                        }
                                        else
                                        {
                                            strMag = GetGlobalResourceObject("OPHelper.cs", "OPH_EQStInfo") as string;
                                        }
                                    }
                                }
                                else//不存在时返回设备信息错误
                                {
                                    strMag = (GetGlobalResourceObject("OPHelper.cs", "OPH_NoEQCodeIs") as string) + LogicEQID + (GetGlobalResourceObject("OPHelper.cs", "OPH_EQInfo") as string);
                                }
                            }
                        }
                    }
                    // An empty string means every condition checked held.
                    return strMag;
                }
            }
            catch (Exception ex)
            {
                return "Error:" + ex.Message;
            }
        }



        /// <summary>
        /// Maps a schematic code to a device number through the session device cache. With
        /// FindInDataBasic set, it falls back to one database lookup for the company and appends
        /// the device found to the cache. It returns "" when the code is unknown or on any
        /// exception.
        /// </summary>
        private string GetEQ_IDByEQ_RN(string EQ_RN, string UserID, string MapID, bool FindInDataBasic = false, string CompanyID = "")
        {
            try
            {
                // Reassigns the shared field, so a device appended below is visible to the caller
                // through _CM_EQ_MAList.
                _CM_EQ_MAList = GetListCM_EQ_MA(UserID, MapID);
                //从SESSION中的列表取
                if (_CM_EQ_MAList != null && _CM_EQ_MAList.Count > 0)
                {
                    CM_EQ_MA _CM_EQ_MA = _CM_EQ_MAList.Find(o => o.EQ_MA_RN == EQ_RN);
                    if (_CM_EQ_MA != null)
                    {
                        return _CM_EQ_MA.EQ_MA_NO_P;
                    }
                }
                //切换成单个实体查找
                if (FindInDataBasic)
                {
                    // Only ManualLogicCheck asks for this fallback. VPPLogicCheck stays with the
                    // cache.
                    CM_EQ_MA _CM_EQ_MA = _CM_EQ_MA_Service.GetOne(o => o.EQ_MA_RN == EQ_RN && o.COMPANY_ID == CompanyID);
                    if (_CM_EQ_MA != null)
                    {
                        // Appended and saved to session at once, so later lookups of the same code
                        // hit the cache.
                        _CM_EQ_MAList.Add(_CM_EQ_MA);
                        SetListCM_EQ_MA(_CM_EQ_MAList, UserID, MapID);
                        return _CM_EQ_MA.EQ_MA_NO_P;
                    }
                }
                // "" is the not-found value. Callers compare against it to report OPH_SchNo.
                return "";
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// 自动装载状态（操作票导入使用）
        /// 注意：调用此方法前此检查listLK_MA_EL是否有Session中的值。否则此方法会清除内存重新赋值。
        /// 创建时间: 2014年12月17日 14:28:21
        /// </summary>
        /// <param name="listLK_MA_EL"></param>
        /// <param name="CompanyID"></param>
        /// <param name="codeId"></param>
        /// <param name="UserId"></param>
        /// <param name="MapID"></param>
        public void VPPInitData(IList<VPPElement> listLK_MA_EL, string CompanyID, string codeId, string UserId, string MapID)
        {
            // Prepares the session lists for a simulation map and fills in the map elements'
            // states. Each element first takes its device's stored state. The ticket's operation
            // steps are then applied in CMD_ORDER, so an element ends at the target of its last
            // step. The ticket title, the OP_OH_IS flag and the related-device descriptions
            // (GWinfo) are also stored. Any exception is swallowed and leaves the work done so far
            // in place.
            try
            {
                List<string> EQ_ID_List = new List<string>();
                List<string> EQ_RN_ID_List = new List<string>();
                List<string> EQ_TY_ID_List = new List<string>();

                // The caches are cleared first, so they cannot hold a previous map's data, even if
                // loading fails partway.
                SetListLK_EQ_TY_ST(null, UserId, MapID);
                SetListLK_EQ_ES(null, UserId, MapID);
                SetListLU_GN_ST(null, UserId);
                SetListCM_EQ_MA(null, UserId, MapID);

                // Device ids and types come from the map elements, so only devices drawn on the
                // map are loaded. Duplicates are skipped.
                foreach (VPPElement _VPPElement in listLK_MA_EL)
                {
                    if (!EQ_ID_List.Contains(_VPPElement.EQ_MA_NO)) EQ_ID_List.Add(_VPPElement.EQ_MA_NO);
                    if (!EQ_TY_ID_List.Contains(_VPPElement.EQ_TY_TY_P)) EQ_TY_ID_List.Add(_VPPElement.EQ_TY_TY_P);
                }
                // As in ManualInitData, transitions are selected by type alone, while state names,
                // devices and logic rows are limited to the company.
                _LK_EQ_TY_STList = _LK_EQ_TY_ST_Service.GetList(o => EQ_TY_ID_List.Contains(o.TY_ST_TY_ID)).ToList();
                _LU_GN_STList = _LU_GN_ST_Service.GetList(o => o.GN_ST_EN == "PE_Equipment" && o.SYS_ID == CompanyID).ToList();
                _CM_EQ_MAList = _CM_EQ_MA_Service.GetList(o => EQ_ID_List.Contains(o.EQ_MA_NO_P) && o.COMPANY_ID == CompanyID).ToList();
                if (_CM_EQ_MAList != null && _CM_EQ_MAList.Count > 0)
                {
                    foreach (CM_EQ_MA _CM_EQ_MA in _CM_EQ_MAList)
                    {
                        if (!string.IsNullOrEmpty(_CM_EQ_MA.EQ_MA_RN))
                        {
                            if (!EQ_RN_ID_List.Contains(_CM_EQ_MA.EQ_MA_RN)) EQ_RN_ID_List.Add(_CM_EQ_MA.EQ_MA_RN);
                        }

                    }
                }
                // Logic rows are chosen by the schematic codes of the loaded devices, collected in
                // the loop above.
                _LK_EQ_ESList = _LK_EQ_ES_Service.GetList(o => EQ_RN_ID_List.Contains(o.EQ_MA_NO_P) && o.COMPANYID == CompanyID).ToList();

                //状态是否为熔断
                OP_OP_TK op_op_tk = new OP_OP_TK_Service().GetOne(o => o.OP_OP_ID == codeId);
                // Only done when codeId names an existing ticket. The title is what GetOPTitle
                // later returns.
                if (op_op_tk != null)
                {
                    // Title and flag are stored only when the ticket exists, so a template code
                    // leaves the values from an earlier call in session.
                    SetSessionValue("_OP_OP_TK.OP_OP_NM", op_op_tk.OP_OP_NM);
                    SetSessionValue("_OP_OP_TK.OP_OH_IS", op_op_tk.OP_OH_IS);
                }

                //将实体放到Session放到页面中
                if (_LK_EQ_TY_STList != null && _LK_EQ_TY_STList.Count > 0)
                {
                    SetListLK_EQ_TY_ST(_LK_EQ_TY_STList, UserId, MapID);
                }
                if (_LK_EQ_ESList != null && _LK_EQ_ESList.Count > 0)
                {
                    SetListLK_EQ_ES(_LK_EQ_ESList, UserId, MapID);
                }
                if (_LU_GN_STList != null && _LU_GN_STList.Count > 0) SetListLU_GN_ST(_LU_GN_STList, UserId);
                if (_CM_EQ_MAList != null && _CM_EQ_MAList.Count > 0)
                {
                    SetListCM_EQ_MA(_CM_EQ_MAList, UserId, MapID);
                }
                _ListT_OPTIONSCENTRAL = _T_OPTIONSCENTRAL_Service.GetList(o => o.COMPANYID == CompanyID && o.STRGROUP == "OperTicket").ToList();

                //将实体放到Session放到页面中
                if (_ListT_OPTIONSCENTRAL != null && _ListT_OPTIONSCENTRAL.Count > 0) SetListT_OPTIONSCENTRAL(_ListT_OPTIONSCENTRAL, UserId);


                //将映射图中每个点的当前状态设为设备列表中设备的当前状态。
                if (listLK_MA_EL != null && listLK_MA_EL.Count > 0)
                {
                    //修改初始化状态
                    if (_CM_EQ_MAList != null && _CM_EQ_MAList.Count > 0)
                    {
                        foreach (CM_EQ_MA _CM_EQ_MA in _CM_EQ_MAList)
                        {
                            // Elements take the device's stored database state before any step is
                            // applied.
                            VPPElement _VPPElement = listLK_MA_EL.FirstOrDefault(o => o.EQ_MA_NO == _CM_EQ_MA.EQ_MA_NO_P);
                            if ((_VPPElement != null) && (_CM_EQ_MA.EQ_MA_EL_ST != null))
                            {
                                // Convert.ToInt32 copies the stored state onto the element. A
                                // device with a null state leaves its element's state as it was.
                                _VPPElement.STATE_ID = Convert.ToInt32(_CM_EQ_MA.EQ_MA_EL_ST);
                            }
                        }
                    }
                    //将能看到的当前操作票状态放到映射图中。
                    OrderBy order = OrderBy.FromString("CMD_ORDER"); // 根据 sord 排序
                    // Operation steps only, ordered by CMD_ORDER, so when a device appears in
                    // several steps the last one sets its element state.
                    List<LK_OP_CMD> ListOP_CMD = _LK_OP_CMD_Service.GetList(o => o.OP_OP_ID == codeId && o.OP_CMD_IS == 1, null, 10, order).ToList();

                    if (ListOP_CMD != null && ListOP_CMD.Count > 0)
                    {
                        List<string> ListHA_EQ_ID = new List<string>();

                        foreach (LK_OP_CMD _LK_OP_CMD in ListOP_CMD)
                        {
                            VPPElement _VPPElement = listLK_MA_EL.FirstOrDefault(o => o.EQ_MA_NO == _LK_OP_CMD.EQ_MA_NO_P);
                            if (_VPPElement != null)
                            {
                                // int.Parse throws for a non-numeric target. The exception is
                                // swallowed, so the remaining steps and the GWinfo list are not
                                // applied.
                                _VPPElement.STATE_ID = int.Parse(_LK_OP_CMD.EQ_TO_ST);
                                //是否存在关联设备(判断是否有其他操作票中存在这个设备）
                                if (_LK_OP_CMD.HA_EQ_ID != null && _LK_OP_CMD.HA_EQ_ID != "")
                                {
                                    _VPPElement.HA_EQ_ID = _LK_OP_CMD.HA_EQ_ID;
                                    if (ListHA_EQ_ID.Count == 0)//加载图中的第一个就是设置备注的列表中设备，和操作票操作列表中最开始的设备编码不一定一样。
                                    {
                                        ListHA_EQ_ID.Add(_LK_OP_CMD.HA_EQ_ID);
                                    }
                                    else
                                    {
                                        if (!ListHA_EQ_ID.Contains(_LK_OP_CMD.HA_EQ_ID))
                                        {
                                            ListHA_EQ_ID.Add(_LK_OP_CMD.HA_EQ_ID);
                                        }
                                    }
                                }
                            }

                        }
                        //查找被设备备注设备名称
                        SA_IS_PO_Service _SA_IS_PO_Service = new SA_IS_PO_Service();
                        // Descriptions of the related devices collected from the steps, limited to
                        // the company.
                        List<SA_IS_PO> ListSA_IS_PO = _SA_IS_PO_Service.GetList(o => ListHA_EQ_ID.Contains(o.IS_PO_EQ) && o.COMPANY_ID == CompanyID).ToList();
                        if (ListSA_IS_PO != null)
                        {
                            foreach (SA_IS_PO _SA_IS_PO in ListSA_IS_PO)
                            {
                                GWinfo NewGWinfo = new GWinfo();
                                NewGWinfo.HA_EQ_ID = _SA_IS_PO.IS_PO_EQ;
                                NewGWinfo.HA_EQ_DES = _SA_IS_PO.IS_PO_DE;
                                // Only the first entry per HA_EQ_ID is kept. Because _ListGWinfo
                                // is an instance field, entries from earlier calls also count as
                                // duplicates.
                                if (_ListGWinfo.Count == 0)
                                {
                                    _ListGWinfo.Add(NewGWinfo);
                                }
                                else
                                {
                                    if (_ListGWinfo.Find(o => o.HA_EQ_ID == NewGWinfo.HA_EQ_ID) == null)
                                    {
                                        _ListGWinfo.Add(NewGWinfo);
                                    }
                                }
                            }
                            // Stored under the user-and-map key read by GetListGWinfo. It is
                            // stored only when ticket steps exist.
                            SetListGWinfo(_ListGWinfo, UserId, MapID);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        #endregion

        #region 操作票与操作票模板通用方法Begin

        /// <summary>
        /// 取得Session操作票名称
        /// </summary>
        /// <returns>操作票名称</returns>
        public string GetOPTitle()
        {
            // The value is stored by VPPInitData only. Null means no ticket title is in session.
            return GetSessionValue<string>("_OP_OP_TK.OP_OP_NM");
        }

        /// <summary>
        /// 验证操作票的设备命令集合里面的起始状态是否与设备的当前状态相同
        /// </summary>
        /// <param name="ListCMD"></param> 
        /// <param name="UserID"></param>
        /// <returns>空或错误信息</returns>
        public string CheckOP_CMD_State(List<LK_OP_CMD> ListCMD, string UserID)
        {
            // Compares each device's stored database state with the from state of its first
            // operation step in ListCMD. It returns one numbered line per mismatching device,
            // separated by "\n\r", or "" when all match. Description-only lines and later steps of
            // the same device are skipped. Example: steps K1 0→1, K1 1→0, K2 1→0 with stored
            // states K1 0 and K2 0 report only K2, numbered 1. Exceptions return their message
            // text.
            try
            {
                string strMsg = string.Empty;
                List<string> listEQIds = new List<string>();
                if (ListCMD != null && ListCMD.Count > 0)
                {
                    // One device query serves the whole list. The devices are not filtered by
                    // company here; the Find below matches each command's company instead.
                    listEQIds = ListCMD.Select(o => o.EQ_MA_NO_P).Distinct().ToList();
                }

                if (listEQIds != null && listEQIds.Count > 0)
                {
                    //批量获取设备初始态
                    List<CM_EQ_MA> listEQ = new CM_EQ_MA_Service().GetList(o => listEQIds.Contains(o.EQ_MA_NO_P)).ToList();

                    // Devices already checked are recorded here, so only the first operation step
                    // per device is compared.
                    List<string> EQ_MA_ID_List = new List<string>();
                    int EQC = 0;
                    if (ListCMD != null)
                    {
                        //批量循环判断状态
                        foreach (LK_OP_CMD item in ListCMD)
                        {
                            // && binds tighter than ||: a step is skipped when its device was
                            // already checked, or when it is a description-only line (OP_CMD_IS
                            // 0).
                            if (EQ_MA_ID_List.Count > 0 && EQ_MA_ID_List.Contains(item.EQ_MA_NO_P) || item.OP_CMD_IS == 0)
                                continue;
                            //将验证过的EQ_ID放入到list列表
                            EQ_MA_ID_List.Add(item.EQ_MA_NO_P);

                            //检查设备当前状态与目标状态是否一致
                            CM_EQ_MA FindEQ = listEQ.Find(o => o.EQ_MA_NO_P == item.EQ_MA_NO_P && o.COMPANY_ID == item.COMPANY_ID);
                            // A device missing from the database, or stored under another company,
                            // is not reported.
                            if (FindEQ != null)
                            {
                                //检查设备是否投运
                                LK_OP_CMD _LK_OP_CMD = ListCMD.Find(o => o.EQ_MA_NO_P == FindEQ.EQ_MA_NO_P && o.OP_CMD_IS == 1);
                                // Finds the first operation step for the device in list order.
                                // That is the current item, since earlier operation steps of the
                                // device would already have been skipped.
                                if (_LK_OP_CMD != null)
                                {
                                    // A non-numeric from state throws here, and the catch returns
                                    // the exception text instead of the collected messages.
                                    if (FindEQ.EQ_MA_EL_ST != int.Parse(_LK_OP_CMD.EQ_FR_ST))
                                    {
                                        EQC++;
                                        if (string.IsNullOrEmpty(strMsg))
                                        {
                                            // State names come from the session list. Without it
                                            // they are "", but the mismatch is still reported with
                                            // its number.
                                            strMsg = EQC.ToString() + (GetGlobalResourceObject("OPHelper.cs", "OPH_EQD") as string) + FindEQ.EQ_MA_NO_P + "】【" + FindEQ.EQ_MA_DE + (GetGlobalResourceObject("OPHelper.cs", "OPH_LatestSt") as string) + GetStateName(UserID, FindEQ.EQ_MA_EL_ST.ToString()) + (GetGlobalResourceObject("OPHelper.cs", "OPH_InitialSt") as string) + GetStateName(UserID, _LK_OP_CMD.EQ_FR_ST) + (GetGlobalResourceObject("OPHelper.cs", "OPH_NotSame") as string);
                                        }
                                        else
                                        {
                                            strMsg = strMsg + "\n\r" + EQC.ToString() + (GetGlobalResourceObject("OPHelper.cs", "OPH_EQD") as string) + FindEQ.EQ_MA_NO_P + "】【" + FindEQ.EQ_MA_DE + (GetGlobalResourceObject("OPHelper.cs", "OPH_LatestSt") as string) + GetStateName(UserID, FindEQ.EQ_MA_EL_ST.ToString()) + (GetGlobalResourceObject("OPHelper.cs", "OPH_InitialSt") as string) + GetStateName(UserID, _LK_OP_CMD.EQ_FR_ST) + (GetGlobalResourceObject("OPHelper.cs", "OPH_NotSame") as string);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }


                return strMsg;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }


        /// <summary>
        /// Looks up a state description in the session state names. It returns "" when the list is
        /// missing, no state matches, or StateID is not numeric, since int.Parse throws inside the
        /// lambda and the exception is caught.
        /// </summary>
        private string GetStateName(string UserID, string StateID)
        {
            try
            {
                List<LU_GN_ST> listGN_ST = GetListLU_GN_ST(UserID);
                if (listGN_ST != null && listGN_ST.Count > 0)
                {
                    // int.Parse runs for each element checked, so a non-numeric StateID throws on
                    // the first one and the method returns "".
                    LU_GN_ST findGN_ST = listGN_ST.Find(o => o.GN_ST_ST_P == int.Parse(StateID));

                    if (findGN_ST != null)
                    {
                        return findGN_ST.GN_ST_DE;
                    }
                }

                return "";
            }
            catch (Exception)
            {
                return "";
            }
        }


        #endregion


        #region 操作票导入 
        /// <summary>
        /// Imports templates from three tables. Each Onedt row is one command line and also carries
        /// the template's header fields. The template is created on its first row, which also
        /// starts a workflow, and updated on every later row. Twodt adds risks and Threedt adds
        /// control measures, skipping exact duplicates. Command lines are always added with new
        /// ids, so importing the same file twice doubles them. The result is "导入成功！" or the first
        /// exception's message.
        /// </summary>
        public string SaveExcelOpTp(System.Data.DataTable Onedt, System.Data.DataTable Twodt, System.Data.DataTable Threedt, string strCompanyID)
        {
            string strMsg = string.Empty;
            try
            {

                LK_OP_TP_SE_Service _LK_OP_TP_SE_Service = new LK_OP_TP_SE_Service();
                LK_OP_TP_TE_Service _LK_OP_TP_TE_Service = new LK_OP_TP_TE_Service();
                S_AutoCode CodeClass = new S_AutoCode();

                DateTime nowDt = DateTime.Now;
                // Rows are processed in table order. A failure stops the import, and rows handled
                // before it have already been passed to Add or Update.
                for (int t = 0; t < Onedt.Rows.Count; t++)
                {
                    // Two reading styles are used. "as string" gives null for DBNull or non-string
                    // cells, while "" + value turns DBNull into "" and any other value into its
                    // text.
                    string strTpCode = Onedt.Rows[t]["操作票流水号"] as string;
                    // The type column is read with "" + so that a number or DBNull still yields
                    // text for the name lookup below.
                    string strTpType = "" + Onedt.Rows[t]["操作票类型"];//类型
                    string strTpName = Onedt.Rows[t]["操作任务名称"] as string;//名称
                    string strZY = "" + Onedt.Rows[t]["专业"];//专业
                    string strOrder = Onedt.Rows[t]["指令顺序"] as string;//顺序
                    int intOrder = 1;
                    // When the text is not a number, TryParse sets intOrder to 0, not 1. Its result
                    // is used directly as CMD_ORDER, with no renumbering.
                    int.TryParse(strOrder, out intOrder);
                    string strCmdDe = Onedt.Rows[t]["操作指令描述"] as string;//描述
                    string strIsCmd = Onedt.Rows[t]["是否为操作指令"] as string;//技改3.1需求（操作 描述变更）
                    // Only the exact text "是" counts as yes. Any other text, including empty,
                    // gives 0.
                    int intIsCmd = strIsCmd == "是" ? 1 : 0;
                    string strEqNo = Onedt.Rows[t]["设备编码"] as string;//编码
                    string strAction = Onedt.Rows[t]["操作动作"] as string;//动作
                    string strFrSt = Onedt.Rows[t]["初始状态"] as string;//状态
                    string strToSt = Onedt.Rows[t]["目标状态"] as string;//状态
                    string strRemark = Onedt.Rows[t]["备注"] as string;//备注
                    string strJZ = "" + Onedt.Rows[t]["机组"];//机组
                    string strCategory = "" + Onedt.Rows[t]["类别"];//类别
                    string strIsKey = Onedt.Rows[t]["是否关键步骤"] as string;//是否关键步骤
                    int intIsKey = strIsKey == "是" ? 1 : 0;
                    string strWriters = "" + Onedt.Rows[t]["编写人"];//编写人
                    string strFirstReviewers = "" + Onedt.Rows[t]["初审人"];//初审人
                    string strReviewer = "" + Onedt.Rows[t]["审核人"];//审核人
                    string strApprover = "" + Onedt.Rows[t]["批准人"];//批准人
                    string strWriteTime = "" + Onedt.Rows[t]["编写时间"];//编写时间
                    string strFirstReviewTime = "" + Onedt.Rows[t]["初审时间"];//初审时间
                    string strApproveTime = "" + Onedt.Rows[t]["批准时间"];//批准时间
                    string strReviewTime = "" + Onedt.Rows[t]["审核时间"];//审核时间
                    string strVersion = "" + Onedt.Rows[t]["版本号"];//版本号





                    // The template is looked up by its code. Later rows with the same code update
                    // the header instead of creating another one.
                    OP_TP_TK NEW_OP_TP_TK = _OP_TP_TK_Service.GetOne(o => o.TP_OP_ID == strTpCode);
                    if (NEW_OP_TP_TK == null)
                    {
                        NEW_OP_TP_TK = new OP_TP_TK();
                        NEW_OP_TP_TK.TP_OP_ID = strTpCode;
                        // New templates start at TP_OP_ST_ID 1. TP_OP_YX_ID takes the same value
                        // as the template code.
                        NEW_OP_TP_TK.TP_OP_ST_ID = 1; //默认第一个步骤
                        NEW_OP_TP_TK.TP_OP_YX_ID = strTpCode;
                        NEW_OP_TP_TK.TP_OP_NM = strTpName;
                        NEW_OP_TP_TK.TP_RA_ID = LoginInfo.UserId;
                        NEW_OP_TP_TK.TP_RA_DT = nowDt;
                        // Lookups match by substring. A name that matches nothing gives "", and
                        // TP_TY_ID lookup errors are appended to strMsg.
                        NEW_OP_TP_TK.TP_TY_ID = GetLU_OP_TYWithName(strTpType.Trim(), strCompanyID, ref strMsg);
                        NEW_OP_TP_TK.TP_OP_ZY = GetZYName(strZY.Trim());
                        NEW_OP_TP_TK.TP_OP_CG = GetCategory(strCategory.Trim(), strCompanyID);
                        NEW_OP_TP_TK.TP_OP_JZ = GetJZName(strJZ.Trim(), strCompanyID);
                        NEW_OP_TP_TK.COMPANY_ID = strCompanyID;
                        NEW_OP_TP_TK.DELETEFLAG = 0;
                        if (!string.IsNullOrEmpty(strWriters))
                        {
                            // Comma-separated user names become comma-separated US_CODE values of
                            // the same company. Names that match no user are dropped.
                            List<string> BXNM_list = new List<string>(strWriters.Split(','));
                            var BXNM_ss = BrateRex.Qx.Extensions.SC<C_USER_Service>.I.GetList(o => BXNM_list.Contains(o.US_NAME) && o.US_COMPANY == strCompanyID).Select(o=>o.US_CODE);
                            NEW_OP_TP_TK.TP_OP_AG_US = string.Join(",", BXNM_ss.ToArray());

                        }
                        if (!string.IsNullOrEmpty(strFirstReviewers))
                        {
                            List<string> CSNM_list = new List<string>(strFirstReviewers.Split(','));
                            var CSNM_ss = BrateRex.Qx.Extensions.SC<C_USER_Service>.I.GetList(o => CSNM_list.Contains(o.US_NAME) && o.US_COMPANY == strCompanyID).Select(o => o.US_CODE);
                            NEW_OP_TP_TK.TP_OP_FI_US = string.Join(",", CSNM_ss.ToArray());
                        }

                        if (!string.IsNullOrEmpty(strReviewer))
                        {
                            // A reviewer name with no matching user stores "", so the field is
                            // cleared rather than left null.
                            var RDNM = BrateRex.Qx.Extensions.SC<C_USER_Service>.I.GetOne(o => o.US_NAME == strReviewer && o.US_COMPANY == strCompanyID);
                            NEW_OP_TP_TK.TP_OP_RD_ID = RDNM != null ?  RDNM.US_CODE: "";
                        }
                        if (!string.IsNullOrEmpty(strApprover))
                        {
                            var APNM = BrateRex.Qx.Extensions.SC<C_USER_Service>.I.GetOne(o => o.US_NAME == strApprover && o.US_COMPANY == strCompanyID);
                            NEW_OP_TP_TK.TP_OP_AP_ID = APNM != null ? APNM.US_CODE : "";
                        }
                        if (!string.IsNullOrEmpty(strWriteTime))
                        {
                            // Convert.ToDateTime throws on text it cannot parse, which stops the
                            // import.
                            NEW_OP_TP_TK.TP_OP_AG_DT = Convert.ToDateTime(strWriteTime);
                        }
                        if (!string.IsNullOrEmpty(strFirstReviewTime))
                        {
                            NEW_OP_TP_TK.TP_OP_FI_DT = Convert.ToDateTime(strFirstReviewTime);
                        }
                        if (!string.IsNullOrEmpty(strApproveTime))
                        {
                            NEW_OP_TP_TK.TP_OP_AP_DT = Convert.ToDateTime(strApproveTime);
                        }
                        if (!string.IsNullOrEmpty(strReviewTime))
                        {
                            NEW_OP_TP_TK.TP_OP_RD_DT = Convert.ToDateTime(strReviewTime);
                        }
                        NEW_OP_TP_TK.TP_OP_VE_NO = strVersion;
                        // The workflow is started right after the insert, and only for new
                        // templates. Updates on later rows do not start it again.
                        _OP_TP_TK_Service.Add(NEW_OP_TP_TK, true);
                        //新增
                        WFHelper.StartNew("PE_TPOperTicket", strTpCode, true, strCompanyID, LoginInfo.UserId, null, strTpName);
                    }
                    else
                    {
                        // Update path: header fields are overwritten from each row. TP_OP_ST_ID,
                        // TP_OP_YX_ID and COMPANY_ID keep their stored values.
                        NEW_OP_TP_TK.TP_OP_NM = strTpName;
                        NEW_OP_TP_TK.TP_RA_ID = LoginInfo.UserId;
                        NEW_OP_TP_TK.TP_RA_DT = nowDt;
                        NEW_OP_TP_TK.TP_TY_ID = GetLU_OP_TYWithName(strTpType.Trim(), strCompanyID, ref strMsg);
                        NEW_OP_TP_TK.TP_OP_ZY = GetZYName(strZY.Trim());
                        //类别、机组
                        NEW_OP_TP_TK.TP_OP_CG = GetCategory(strCategory.Trim(), strCompanyID);
                        NEW_OP_TP_TK.TP_OP_JZ = GetJZName(strJZ.Trim(), strCompanyID);
                        if (!string.IsNullOrEmpty(strWriters))
                        {
                            List<string> BXNM_list = new List<string>(strWriters.Split(','));
                            var BXNM_ss = BrateRex.Qx.Extensions.SC<C_USER_Service>.I.GetList(o => BXNM_list.Contains(o.US_NAME) && o.US_COMPANY == strCompanyID).Select(o=>o.US_CODE);
                            NEW_OP_TP_TK.TP_OP_AG_US = string.Join(",", BXNM_ss.ToArray());
                        }
                        if (!string.IsNullOrEmpty(strFirstReviewers))
                        {
                            List<string> CSNM_list = new List<string>(strFirstReviewers.Split(','));
                            var CSNM_ss = BrateRex.Qx.Extensions.SC<C_USER_Service>.I.GetList(o => CSNM_list.Contains(o.US_NAME) && o.US_COMPANY == strCompanyID).Select(o => o.US_CODE);
                            NEW_OP_TP_TK.TP_OP_FI_US = string.Join(",", CSNM_ss.ToArray());
                        }
                        //审核和批准
                        if (!string.IsNullOrEmpty(strReviewer))
                        {
                            var RDNM = BrateRex.Qx.Extensions.SC<C_USER_Service>.I.GetOne(o => o.US_NAME == strReviewer && o.US_COMPANY == strCompanyID);
                            NEW_OP_TP_TK.TP_OP_RD_ID = RDNM != null ? RDNM.US_CODE : "";
                        }
                        if (!string.IsNullOrEmpty(strApprover))
                        {
                            var APNM = BrateRex.Qx.Extensions.SC<C_USER_Service>.I.GetOne(o => o.US_NAME == strApprover && o.US_COMPANY == strCompanyID);
                            NEW_OP_TP_TK.TP_OP_AP_ID = APNM != null ? APNM.US_CODE : "";
                        }
                        if (!string.IsNullOrEmpty(strWriteTime))
                        {
                            NEW_OP_TP_TK.TP_OP_AG_DT = Convert.ToDateTime(strWriteTime);
                        }
                        if (!string.IsNullOrEmpty(strFirstReviewTime))
                        {
                            NEW_OP_TP_TK.TP_OP_FI_DT = Convert.ToDateTime(strFirstReviewTime);
                        }
                        if (!string.IsNullOrEmpty(strApproveTime))
                        {
                            NEW_OP_TP_TK.TP_OP_AP_DT = Convert.ToDateTime(strApproveTime);
                        }
                        if (!string.IsNullOrEmpty(strReviewTime))
                        {
                            NEW_OP_TP_TK.TP_OP_RD_DT = Convert.ToDateTime(strReviewTime);
                        }
                        NEW_OP_TP_TK.TP_OP_VE_NO = strVersion;
                        _OP_TP_TK_Service.Update(NEW_OP_TP_TK, true);


                    }

                    // Each row gets a new id from the "Q_Root_LK_TP_CMD" sequence of the company,
                    // including rows that repeat earlier content.
                    string CMD_ID = CodeClass.GetRecNewID("Q_Root_LK_TP_CMD", strCompanyID);


                    LK_TP_CMD lK_TP_CMD = new LK_TP_CMD();
                    lK_TP_CMD.TP_CMD_ID = CMD_ID;//自动获取
                    lK_TP_CMD.TP_OP_ID = strTpCode;
                    // The order comes straight from the sheet and is not renumbered, so
                    // ListAnewOrder and the Delete methods see whatever sequence the file held.
                    lK_TP_CMD.CMD_ORDER = intOrder;
                    lK_TP_CMD.TP_CMD_DE = strCmdDe;
                    lK_TP_CMD.OP_CMD_IS = intIsCmd;
                    lK_TP_CMD.EQ_MA_NO_P = strEqNo;
                    // The action name maps to an LU_OP_VB id by substring. No match gives "".
                    lK_TP_CMD.CMD_VB_ID = GetLU_OP_VBWithName(strAction, strCompanyID, ref strMsg);
                    // State names map to numeric state ids as text. An empty or unknown name gives
                    // "".
                    lK_TP_CMD.EQ_FR_ST = GetEQ_STWithName(strFrSt, strCompanyID, ref strMsg);
                    lK_TP_CMD.EQ_TO_ST = GetEQ_STWithName(strToSt, strCompanyID, ref strMsg);
                    lK_TP_CMD.TP_CMD_RE = strRemark;
                    lK_TP_CMD.COMPANY_ID = strCompanyID;
                    lK_TP_CMD.TP_CMD_IS_KEY = intIsKey;
                    // One command line per row; nothing checks for an existing command with the
                    // same text or order.
                    _LK_TP_CMD_Service.Add(lK_TP_CMD,true);


                    
                }

                #region 三措两案
                // Risks: a row is added only if the same template code and risk text are not
                // stored yet.
                foreach (DataRow dw in Twodt.Rows)
                {
                    string strTPNo = dw["操作票流水号"] as string;//操作票流水号
                    string strSeDe = dw["主要操作风险"] as string;//主要操作风险
                    // The pair of template code and text is the duplicate key, so re-importing the
                    // same risk adds nothing.
                    LK_OP_TP_SE ss = _LK_OP_TP_SE_Service.GetOne(a => a.TP_SE_OP_ID == strTPNo && a.TP_SE_SE_DE == strSeDe);

                    // New rows get ids from the "Q_Root_LK_OP_TP_SE" sequence of the company.
                    if (ss == null)
                    {
                        LK_OP_TP_SE NEW_LK_OP_TP_SE = new LK_OP_TP_SE();
                        NEW_LK_OP_TP_SE.TP_SE_RE_ID = CodeClass.GetRecNewID("Q_Root_LK_OP_TP_SE", strCompanyID);  //自动获取编码
                        NEW_LK_OP_TP_SE.TP_SE_OP_ID = strTPNo; //操作票ID
                        NEW_LK_OP_TP_SE.TP_SE_SE_DE = strSeDe;    //安全风险
                        _LK_OP_TP_SE_Service.Add(NEW_LK_OP_TP_SE, true);
                    }
                }

                // Control measures use the same duplicate rule, keyed by template code and measure
                // text.
                foreach (DataRow dw in Threedt.Rows)
                {
                    string strTPNo = dw["操作票流水号"] as string;//操作票流水号
                    string strTeDe = dw["需采取的控制措施"] as string;//需采取的控制措施
                    LK_OP_TP_TE ss = _LK_OP_TP_TE_Service.GetOne(a => a.TP_TE_OP_ID == strTPNo && a.TP_TE_SE_DE == strTeDe);
                    if (ss == null)
                    {
                        LK_OP_TP_TE NEW_LK_OP_TP_TE = new LK_OP_TP_TE();
                        NEW_LK_OP_TP_TE.TP_TE_RE_ID = CodeClass.GetRecNewID("Q_Root_LK_OP_TP_TE", strCompanyID);  //自动获取编码
                        NEW_LK_OP_TP_TE.TP_TE_OP_ID = strTPNo; //操作票ID
                        NEW_LK_OP_TP_TE.TP_TE_SE_DE = strTeDe;    //安全风险
                        _LK_OP_TP_TE_Service.Add(NEW_LK_OP_TP_TE, true);
                    }
                }
                #endregion
                // Set on success whatever the lookups appended to strMsg earlier.
                strMsg = "导入成功！";
            }
            catch (Exception ex)
            {
                return strMsg = ex.Message;
            }
            return strMsg;
        }
        #endregion
        /// <summary>
        /// Returns LU_CODE of the first LU_SA_ZY row whose LU_DESC contains the text, with no
        /// company filter. "" when none matches.
        /// </summary>
        public string GetZYName(string ZY_Name)
        {
            string strMsg = string.Empty;
            // A partial name can match several rows. GetOne returns one of them and the others are
            // ignored.
            var _LU_SA_ZY = BrateRex.Qx.Extensions.SC<LU_SA_ZY_Service>.I.GetOne(o => o.LU_DESC.Contains(ZY_Name));
            if (_LU_SA_ZY != null)
            {
                strMsg = _LU_SA_ZY.LU_CODE;
            }
            return strMsg;
        }
        /// <summary>
        /// Same substring lookup for LU_SA_JZ, limited to the company.
        /// </summary>
        public string GetJZName(string name, string CompanyID)
        {
            string strMsg = string.Empty;
            var _LU_SA_JZ = BrateRex.Qx.Extensions.SC<LU_SA_JZ_Service>.I.GetOne(o => o.LU_DESC.Contains(name) && o.COMPANYID == CompanyID);
            if (_LU_SA_JZ != null)
            {
                strMsg = _LU_SA_JZ.LU_CODE;
            }
            return strMsg;
        }
        /// <summary>
        /// Category lookup in C_TYPE, restricted to entity "OP_Template" and the company.
        /// </summary>
        public string GetCategory(string name, string CompanyID)
        {
            string strMsg = string.Empty;
            var _C_TYPE = BrateRex.Qx.Extensions.SC<C_TYPE_Service>.I.GetOne(o => o.LU_DESC.Contains(name) && o.ENTITY_ID == "OP_Template" && o.COMPANYID == CompanyID);
            if (_C_TYPE != null)
            {
                strMsg = _C_TYPE.LU_CODE;
            }
            return strMsg;
        }
        /// <summary>
        /// Resolves an operation type name to OP_TY_ID by substring within the company. It returns
        /// "" when none matches. An exception adds its text to errMsg and still returns "".
        /// </summary>
        public string GetLU_OP_TYWithName(string name, string CompanyID, ref string errMsg)
        {
            string strMsg = string.Empty;
            try
            {


                LU_OP_TY _LU_OP_TY = _LU_OP_TY_Service.GetOne(o => o.OP_TY_NM.Contains(name) && o.COMPANY_ID == CompanyID);
                if (_LU_OP_TY != null)
                {
                    strMsg = _LU_OP_TY.OP_TY_ID;

                }
            }
            catch (Exception ex)
            {
                // errMsg collects messages across calls through ref, without separators between
                // them.
                errMsg = errMsg + ex.Message;
            }

            return strMsg;
        }
        /// <summary>
        /// Same pattern for actions: LU_OP_VB name to OP_VB_ID, with exception text appended to
        /// errMsg.
        /// </summary>
        public string GetLU_OP_VBWithName(string name, string CompanyID, ref string errMsg)
        {
            string strMsg = string.Empty;
            try
            {
                LU_OP_VB _LU_OP_VB = _LU_OP_VB_Service.GetOne(o => o.OP_VB_NM.Contains(name) && o.COMPANY_ID == CompanyID);
                if (_LU_OP_VB != null)
                {
                    strMsg = _LU_OP_VB.OP_VB_ID;
                }
            }
            catch (Exception ex)
            {
                errMsg = errMsg + ex.Message;
            }
            return strMsg;
        }

        /// <summary>
        /// Resolves a state description to its numeric id as text. Only "PE_Equipment" states of
        /// the company that are not deleted and are current (CUR_VER 1) count. Null or empty input
        /// gives "" without a query.
        /// </summary>
        public string GetEQ_STWithName(object name, string CompanyID, ref string errMsg)
        {
            string strMsg = string.Empty;
            if (name != null)
            {
                if (!string.IsNullOrEmpty(name.ToString()))
                {
                    // Matched by substring, so a short name can select any state whose description
                    // contains it.
                    LU_GN_ST _LU_GN_ST = _LU_GN_ST_Service.GetOne(o => o.GN_ST_EN == "PE_Equipment" && o.SYS_ID == CompanyID && o.DELETEFLAG == 0 && o.CUR_VER == 1 && o.GN_ST_DE.Contains(name.ToString()));
                    if (_LU_GN_ST != null)
                    {
                        strMsg = _LU_GN_ST.GN_ST_ST_P.ToString();
                    }
                }
            }

            return strMsg;
        }

        #region GET和SET值Begin


        /// <summary>
        /// Session key "OperTicket|T_OPTIONSCENTRAL|" plus the user id. It is shared by every map
        /// of that user.
        /// </summary>
        public List<T_OPTIONSCENTRAL> GetListT_OPTIONSCENTRAL(string UserId)
        {
            return GetSessionValue<List<T_OPTIONSCENTRAL>>(string.Format("OperTicket|T_OPTIONSCENTRAL|{0}", UserId));
        }

        private void SetListT_OPTIONSCENTRAL(List<T_OPTIONSCENTRAL> listT_OPTIONSCENTRAL, string UserId)
        {
            SetSessionValue(string.Format("OperTicket|T_OPTIONSCENTRAL|{0}", UserId), listT_OPTIONSCENTRAL);
        }

        public List<GWinfo> GetListGWinfo(string UserId, string MapID)
        {
            // Key format "OperTicket|GWinfo|map|user": {1} comes before {0}, so with user u1 and
            // map m1 the key is "OperTicket|GWinfo|m1|u1".
            return GetSessionValue<List<GWinfo>>(string.Format("OperTicket|GWinfo|{1}|{0}", UserId, MapID));
        }

        public void SetListGWinfo(List<GWinfo> listGWinfo, string UserId, string MapID)
        {
            SetSessionValue(string.Format("OperTicket|GWinfo|{1}|{0}", UserId, MapID), listGWinfo);
        }

        public List<CM_EQ_MA> GetListCM_EQ_MA(string UserId, string MapID)
        {
            // Device cache key "OperTicket|CM_EQ_MA|map|user". A different MapID gives the same
            // user a separate device cache.
            return GetSessionValue<List<CM_EQ_MA>>(string.Format("OperTicket|CM_EQ_MA|{1}|{0}", UserId, MapID));
        }

        private void SetListCM_EQ_MA(List<CM_EQ_MA> listCM_EQ_MA, string UserId, string MapID)
        {
            SetSessionValue(string.Format("OperTicket|CM_EQ_MA|{1}|{0}", UserId, MapID), listCM_EQ_MA);
        }

        public List<LU_GN_ST> GetListLU_GN_ST(string UserId)
        {
            // State names are keyed by user only, so every map of that user shares them.
            return GetSessionValue<List<LU_GN_ST>>(string.Format("OperTicket|LU_GN_ST|{0}", UserId));
        }

        private void SetListLU_GN_ST(List<LU_GN_ST> listLU_GN_ST, string UserId)
        {
            SetSessionValue(string.Format("OperTicket|LU_GN_ST|{0}", UserId), listLU_GN_ST);
        }

        private List<LK_EQ_TY_ST> GetListLK_EQ_TY_ST(string UserId, string MapID)
        {
            // Transitions use the map-and-user key, so each map keeps its own list. Passing null
            // to the setters stores null, which is how the init methods clear the caches.
            return GetSessionValue<List<LK_EQ_TY_ST>>(string.Format("OperTicket|LK_EQ_TY_ST|{1}|{0}", UserId, MapID));
        }

        private void SetListLK_EQ_TY_ST(List<LK_EQ_TY_ST> listLK_EQ_TY_ST, string UserId, string MapID)
        {
            SetSessionValue(string.Format("OperTicket|LK_EQ_TY_ST|{1}|{0}", UserId, MapID), listLK_EQ_TY_ST);
        }

        private List<LK_EQ_ES> GetListLK_EQ_ES(string UserId, string MapID)
        {
            return GetSessionValue<List<LK_EQ_ES>>(string.Format("OperTicket|LK_EQ_ES|{1}|{0}", UserId, MapID));
        }

        private void SetListLK_EQ_ES(List<LK_EQ_ES> listLK_EQ_ES, string UserId, string MapID)
        {
            SetSessionValue(string.Format("OperTicket|LK_EQ_ES|{1}|{0}", UserId, MapID), listLK_EQ_ES);
        }

        /// <summary>
        /// 获取会话变量
        /// </summary>
        /// <typeparam name="T">泛型对象</typeparam>
        /// <param name="name">键</param>
        private T GetSessionValue<T>(string name)
        {
            // No session returns default(T): null for the lists, 0 for the flag.
            if (HttpContext.Current.Session != null)
            {
                object val = HttpContext.Current.Session[name];
                // A missing key becomes default(T), so unboxing to a value type such as int gives
                // 0 instead of throwing. A stored value of another type still throws
                // InvalidCastException on the cast.
                if (val == null) { val = default(T); }
                return (T)val;
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// 赋值会话变量
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="value">值</param>
        private void SetSessionValue(string name, object value)
        {
            // Storing null under a key is how the init methods clear a cached list.
            HttpContext.Current.Session[name] = value;
        }

        #endregion
        #region 新增方法，调整报错问题
        /// <summary>
        /// 执行状态
        /// </summary>
        /// <param name="StateID">StateID</param>
        /// <returns>执行状态</returns>
        public string GetExecutionState(string StateID)
        {
            // Maps the execution state codes "0", "1" and "2" to their display labels. Null, empty
            // or any other code gives "".
            try
            {
                if (StateID == null || StateID == "")
                    return "";

                // The match is on exact text, so " 1" or "01" fall through to the default and give
                // "".
                switch (StateID)
                {
                    case "0":
                        return "未执行";

                    case "1":
                        return "已执行";

                    case "2":
                        return "已跳过";

                    default:
                        return "";
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
        #endregion

        #region 虚拟仿真部分Begin
        /// <summary>
        /// 根据操作命令取得危险点名称集合(此方法一次只可以获得一条操作命令的危险点集合)
        /// </summary>
        /// <param name="CMD_ID">操作命令编码</param>
        /// <returns>危险点名集合</returns>
        public string GetDangerous(string CMD_ID)
        {
            // Joins the hazard descriptions linked to one command, separated by the full-width
            // comma "，". It returns "" when there are none or on any exception.
            try
            {
                LK_OCMD_HA_Service _LK_OCMD_HA_Service = new LK_OCMD_HA_Service();
                LU_CMD_HA_Service _LU_CMD_HA_Service = new LU_CMD_HA_Service();
                string strR = string.Empty;

                // The links are filtered by command id only. The hazard texts below are limited to
                // the logged-in user's company.
                List<LK_OCMD_HA> _LK_OCMD_HAList = _LK_OCMD_HA_Service.GetList(o => o.OCMD_CMD_ID == CMD_ID).ToList();
                if (_LK_OCMD_HAList != null)
                {
                    List<string> CMD_HA_IDList = _LK_OCMD_HAList.Select(o => o.OCMD_HA_ID).ToList();
                    if (CMD_HA_IDList != null && CMD_HA_IDList.Count > 0)
                    {
                        // One query for all linked hazards. The texts come in the service's order,
                        // not the link order.
                        List<LU_CMD_HA> _LU_CMD_HAList = _LU_CMD_HA_Service.GetList(o => CMD_HA_IDList.Contains(o.CMD_HA_ID) && o.COMPANYID == LoginInfo.CompanyCode).ToList();
                        if (_LU_CMD_HAList != null)
                        {
                            List<string> CMD_HA_DEList = _LU_CMD_HAList.Select(o => o.CMD_HA_DE).ToList();
                            // The separator goes only between texts, so a single hazard has no
                            // comma.
                            foreach (string strCMD_HA_DE in CMD_HA_DEList)
                            {
                                if (string.IsNullOrEmpty(strR))
                                    strR = strCMD_HA_DE;
                                else
                                    strR = strR + "，" + strCMD_HA_DE;
                            }
                        }
                    }
                }
                return strR;
            }
            catch (Exception)
            {
                return "";
            }
        }

        #endregion

        #region 操作票Start
        /// <summary>
        /// 解析操作命令
        /// </summary>
        public void ExplainLK_OP_CMD(LK_OP_CMD _LK_OP_CMD)
        {

            // Parses a command's description text to set its device, from/to states and whether it
            // is an operation step. The from and target states come from keywords kept in the
            // REMARK of states 0 and 1. The device comes from the first code-like token that names
            // a known device, and that device's description is rewritten from the text. The result
            // is written to LK_OP_CMD with one SQL update statement. Text containing "操作完毕" and
            // not starting with "检查" is left unchanged.
            string strCMD = _LK_OP_CMD.OP_CMD_DE;
            // These fragments are removed before parsing, so they neither start the text nor
            // appear inside the device name.
            string[] filterWords = { "*", "(在网控)", "(在集控)", "（在网控）", "（在集控）", "（在集控室）", "(在网控）" }; //要过滤的“无效词”
            for (int i = 0; i < filterWords.Length; i++)
            {
                strCMD = strCMD.Replace(filterWords[i], "");
            }

            strCMD = strCMD.Trim();

            #region 取得初始态与目标态
            LU_GN_ST_Service _LU_GN_ST_Service = new LU_GN_ST_Service();
            // Only states 0 and 1 take part, from every company. Their REMARK holds '&'-separated
            // keywords, and an empty or null REMARK contributes none.
            var _LU_GN_STsss = _LU_GN_ST_Service.GetList(o => o.GN_ST_EN == "PE_Equipment" && (o.GN_ST_ST_P == 0 || o.GN_ST_ST_P == 1));
            string strEQ_MA_NO_P = strCMD;
            int intFR_ST = -1, intTO_ST = -1;
            bool isJCGN = false;//是否是检查

            // Check lines: the first two characters are dropped to get the device text, and the
            // line is never treated as an operation step.
            if (strCMD.StartsWith("检查"))
            {
                strEQ_MA_NO_P = strCMD.Substring(2, strCMD.Length - 2);
                isJCGN = true;
                for (int i = 0; i < _LU_GN_STsss.Count; i++)
                {
                    // RemoveEmptyEntries ignores doubled or trailing '&', so no empty keyword can
                    // match every text.
                    string[] strPLUS = (_LU_GN_STsss[i].REMARK == null ? "" : _LU_GN_STsss[i].REMARK).Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
                    bool IsBr = false;
                    for (int s = 0; s < strPLUS.Length; s++)
                    {
                        if (strCMD.Contains(strPLUS[s]))//如果名称包含
                        {
                            intFR_ST = _LU_GN_STsss[i].GN_ST_ST_P;
                            // For a check, the matched state is the from state and the target is
                            // its opposite. Example: a keyword of state 1 gives from 1 and target
                            // 0. Only the from state is stored later.
                            intTO_ST = (intFR_ST != 0 ? 0 : 1);//取相反状态为检查的状态 
                            IsBr = true;
                            break;
                        }
                    }
                    if (IsBr)
                    {
                        break;
                    }
                }
            }
            else
            {
                // Such lines return before any database change.
                if (strCMD.Contains("操作完毕"))
                    return;


                // The inner break leaves only the keyword loop, so later states are still tested
                // and the last state with a match sets the result.
                for (int i = 0; i < _LU_GN_STsss.Count; i++)
                {
                    string[] strPLUS = (_LU_GN_STsss[i].REMARK == null ? "" : _LU_GN_STsss[i].REMARK).Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int s = 0; s < strPLUS.Length; s++)
                    {
                        // Lines starting with "将" match a keyword anywhere in the text. The device
                        // text then drops only the leading "将".
                        if (strCMD.StartsWith("将"))
                        {
                            if (strCMD.Contains(strPLUS[s]))
                            {
                                // The target state is the matched state and the from state its
                                // opposite. Example: a keyword of state 1 gives from 0 and target
                                // 1.
                                strEQ_MA_NO_P = strCMD.Substring(1, strCMD.Length - 1);//去掉 "将XXX"前两个字符"完毕"         
                                intFR_ST = (_LU_GN_STsss[i].GN_ST_ST_P != 0 ? 0 : 1);//取相反状态为检查的状态
                                intTO_ST = (intFR_ST != 0 ? 0 : 1);//取相反状态为检查的状态
                                break;
                            }
                        }
                        else if (strCMD.StartsWith(strPLUS[s]))//如果名称包含
                        {
                            // Other lines must start with the keyword. The device text is what
                            // follows it.
                            strEQ_MA_NO_P = strCMD.Substring(strPLUS[s].Length, strCMD.Length - (strPLUS[s].Length));//去掉 "XXX投"前两个字符"完毕"         
                            // Same rule as the "将" case: the matched state is the target and the
                            // from state is its opposite.
                            intFR_ST = (_LU_GN_STsss[i].GN_ST_ST_P != 0 ? 0 : 1);//取相反状态为检查的状态
                            intTO_ST = (intFR_ST != 0 ? 0 : 1);//取相反状态为检查的状态
                            break;
                        }
                    }
                }
            }

            // Check lines are always stored as non-operation lines (OP_CMD_IS 0).
            if (isJCGN)
            {
                _LK_OP_CMD.OP_CMD_IS = 0;   //操作命令类型，是否为操作指令
            }
            else
            {
                // Other lines count as operation steps only when a keyword matched and set the
                // from state.
                _LK_OP_CMD.OP_CMD_IS = intFR_ST == -1 ? 0 : 1;   //操作命令类型，是否为操作指令
            }

            // With no keyword match, EQ_FR_ST and EQ_TO_ST keep their incoming values, and those
            // values are what the SQL below writes back.
            if (intFR_ST != -1)
            {
                _LK_OP_CMD.EQ_FR_ST = intFR_ST.ToString();
                if (!isJCGN)
                {
                    _LK_OP_CMD.EQ_TO_ST = intTO_ST.ToString();
                }
            }

            #endregion


            #region 插入设备到设备列表  并  更新操作命令设备编码
            VPP_CM_EQ_MA_Service _VPP_CM_EQ_MA_Service = new VPP_CM_EQ_MA_Service();
            // Tokens of letters, digits, '-' and '_' are the candidate device numbers in the
            // device text.
            string strPattern = "[-a-zA-Z0-9_]+";
            var matchs = Regex.Matches(strEQ_MA_NO_P, strPattern);
            foreach (Match m in matchs)
            {
                if (m.Success)
                {
                    string strParm = m.Value;
                    // One-character tokens are ignored.
                    if (strParm.Length > 1)
                    {
                        // A token written right after an opening bracket, ASCII or full-width,
                        // anywhere in the text is skipped.
                        if (strEQ_MA_NO_P.Contains("(" + strParm) || strEQ_MA_NO_P.Contains("（" + strParm))
                        {
                            continue;
                        }
                        // Looked up in the logged-in user's company. The first token that names a
                        // device becomes the command's device.
                        CM_EQ_MA _CM_EQ_MA = _VPP_CM_EQ_MA_Service.GetOne(o => o.EQ_MA_NO_P == strParm && o.COMPANY_ID == LoginInfo.CompanyCode);
                        if (_CM_EQ_MA != null)
                        {
                            // Set before the description is worked out, so the SQL below writes
                            // this device even if the device Update fails.
                            _LK_OP_CMD.EQ_MA_NO_P = _CM_EQ_MA.EQ_MA_NO_P;

                            string strEQ_MA_DE = "";

                            #region
                            if (isJCGN)
                            {
                                // For checks, the device name is cut at the first "在" or "已" found
                                // after the first character. A mark at position 0 is kept because
                                // the test is > 0.
                                if (strEQ_MA_NO_P.IndexOf("在") > 0)
                                {
                                    strEQ_MA_NO_P = strEQ_MA_NO_P.Substring(0, strEQ_MA_NO_P.IndexOf("在"));//取设备别名  去掉 "XXX投"后两个字符"XXX在未投"   
                                }
                                if (strEQ_MA_NO_P.IndexOf("已") > 0)
                                {
                                    strEQ_MA_NO_P = strEQ_MA_NO_P.Substring(0, strEQ_MA_NO_P.IndexOf("已"));//取设备别名  去掉 "XXX投"后两个字符"XXX在未投"   
                                }
                            }
                            else
                            {
                                // For other lines, the name is cut at "投" or, failing that, at the
                                // first full-width comma.
                                if (strEQ_MA_NO_P.IndexOf("投") > 0)
                                {
                                    strEQ_MA_NO_P = strEQ_MA_NO_P.Substring(0, strEQ_MA_NO_P.IndexOf("投"));//取设备别名  去掉 "XXX投"后两个字符"XXX在未投"   
                                }
                                else if (strEQ_MA_NO_P.IndexOf("，") > 0)
                                {
                                    strEQ_MA_NO_P = strEQ_MA_NO_P.Substring(0, strEQ_MA_NO_P.IndexOf("，"));
                                }
                            }
                            #endregion
                            strEQ_MA_DE = strEQ_MA_NO_P;
                            // Full-width and ASCII full stops and semicolons and any '*' are
                            // removed from the name.
                            strEQ_MA_DE = strEQ_MA_DE.Replace("。", "").Replace("；", "").Replace(".", "").Replace(";", "").Replace("*", "");
                            if (!isJCGN)
                            {
                                // The leading "将" left in front of the name is removed for
                                // operation lines.
                                strEQ_MA_DE = strEQ_MA_DE.TrimStart('将');
                            }
                            _CM_EQ_MA.EQ_MA_DE = strEQ_MA_DE;
                            #region 增加插入历史表中
                            try
                            {
                                // The device's schematic code is set to its own number, so the
                                // logic lookups keyed by EQ_MA_RN find it by number.
                                _CM_EQ_MA.EQ_MA_RN = _CM_EQ_MA.EQ_MA_NO_P;
                                _VPP_CM_EQ_MA_Service.Update(_CM_EQ_MA, true);
                                // The break after a successful update ends the token loop. If
                                // Update throws, the catch lets the next token be tried.
                                break;

                            }
                            catch
                            { }
                            #endregion
                        }
                    }
                }
            }
            #endregion

            #region  增加插入历史表中

            // Single quotes are doubled because these values are placed inside quoted SQL
            // literals.
            string strSQL_EQ_MA_NO_P = (_LK_OP_CMD.EQ_MA_NO_P ?? "").Replace("'", "''");
            string strSQL_OP_CMD_ID = (_LK_OP_CMD.OP_CMD_ID ?? "").Replace("'", "''");
            // Default statement: states go in through ToSqlNumber, so non-numeric or missing
            // values become SQL null.
            string strSQLLK_OP_CMD = string.Format("update LK_OP_CMD set OP_CMD_IS={0},EQ_FR_ST={1},EQ_TO_ST={2},EQ_MA_NO_P='{3}' where OP_CMD_ID ='{4}'", _LK_OP_CMD.OP_CMD_IS, ToSqlNumber(_LK_OP_CMD.EQ_FR_ST), ToSqlNumber(_LK_OP_CMD.EQ_TO_ST), strSQL_EQ_MA_NO_P, strSQL_OP_CMD_ID);

            // Check lines store only the from state and always null the target state.
            if (isJCGN)
            {

                strSQLLK_OP_CMD = string.Format("update LK_OP_CMD set OP_CMD_IS={0},EQ_FR_ST={1},EQ_TO_ST=null,EQ_MA_NO_P='{2}' where OP_CMD_ID ='{3}'", _LK_OP_CMD.OP_CMD_IS, ToSqlNumber(_LK_OP_CMD.EQ_FR_ST), strSQL_EQ_MA_NO_P, strSQL_OP_CMD_ID);
            }
            // Takes precedence over both statements above: with no from state, both states are
            // written as null. The unused {1} argument does not appear in this format.
            if (_LK_OP_CMD.EQ_FR_ST == null)
            {

                strSQLLK_OP_CMD = string.Format("update LK_OP_CMD set OP_CMD_IS={0},EQ_FR_ST=null,EQ_TO_ST=null,EQ_MA_NO_P='{2}' where OP_CMD_ID ='{3}'", _LK_OP_CMD.OP_CMD_IS, _LK_OP_CMD.EQ_FR_ST, strSQL_EQ_MA_NO_P, strSQL_OP_CMD_ID);
            }
            // Runs as raw SQL through the device service. The in-memory command object was changed
            // too, but only the columns in this statement are written.
            _VPP_CM_EQ_MA_Service.ExecuteNonQuery(strSQLLK_OP_CMD);

            #endregion

        }

        /// <summary>
        /// 转换为SQL数值，非数值时为null
        /// </summary>
        private static string ToSqlNumber(string value)
        {
            // Parses and re-formats the value, so " 3" gives "3", while null, "" or "a" give the
            // SQL literal "null". Only digits or "null" can reach the statement.
            int intValue;
            return int.TryParse(value, out intValue) ? intValue.ToString() : "null";
        }

        /// <summary>
        /// 判断路径是否位于指定目录之内
        /// </summary>
        private static bool IsUnderFolder(string path, string folder)
        {
            // Tells whether path resolves to a location inside folder. Any path error, such as
            // invalid characters, gives false.
            try
            {
                // The separator appended after trimming makes "D:\site\ab" not count as inside
                // "D:\site\a", while the folder's own path, given with a trailing separator, still
                // does.
                string fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // GetFullPath resolves ".." segments. Example: "D:\site\assets\..\x.png" becomes
                // "D:\site\x.png", which lies outside "D:\site\assets\".
                string fullPath = Path.GetFullPath(path);
                // The comparison ignores case, matching Windows paths where "Assets" and "assets"
                // are the same folder.
                return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion Endregion
    }
}
