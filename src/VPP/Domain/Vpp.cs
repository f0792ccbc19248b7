/*
 * Defines the data that the diagram control and the operation-ticket module exchange through
 * IVPPQuery: diagram elements whose STATE_ID the module rewrites, step and order records, and one
 * argument type per control event. The only behaviour is in VPPElement, which records STATE_ID on
 * BeginMonitoring so that Changed can signal a repaint. Callers must call BeginMonitoring before
 * the module edits the elements, or Changed stays false. The other types are plain property bags.
 */
using System.Collections.Generic;

namespace BrateRex.Qx.VPP.Domain
{
    /// <summary>
    /// The VPP diagram control's contract: the control asks the operation-ticket module for its data through it.
    /// </summary>
    public interface IVPPQuery
    {
        IList<VPPElement> GetElementsByType(V_ELEMENT v_element, IList<LK_MA_LO> locInfo);
        IList<Record> GetRecordByEntity(string companyId);
        IList<FlashObject> GetFlashSheet(string strBillNo, string companyId);
        IList<Statue> GetStatueByEntity(string companyId);
        IList<TooltipItem> GetToolTipByCodeID(string codeId, string companyId);
        OrdersInfo CheckingAndChangeMap(IList<VPPElement> listLK_MA_EL, VPP_Clicking_EventArgs args);
        void InitMapList(IList<VPPElement> listLK_MA_EL, string CompanyID, string codeId, string accessIdentity, string userid, string mapId);
        Dictionary<OP_CMD, IList<VPPElement>> PlayBack(string codeId, string companyId, IList<VPPElement> listLK_MA_EL);
        void RefreshData(IList<VPPElement> listLK_MA_EL, VPP_Refresh_EventArgs args);
        string GetOperateTitle(string codeId, string companyId);
        string UndoOperate(IList<VPPElement> listLK_MA_EL, List<KeyValue> listOperate, VPP_Cancel_EventArgs args);
        void ClearCache(string MapID, string UserID);
        void InitPlayBack(IList<VPPElement> listLK_MA_EL, string CodeID);
        NotiInfo GloblaButtonClicked(List<OP_CMD> _OP_CMDs, GloblaButtonClicked_EventArgs args);
        /// <summary>
        /// listOperate is passed by ref, so an implementation may replace the caller's list rather
        /// than only fill it; the same holds for RefreshCmdList and for the element list of
        /// GetEqDynamicsCount.
        /// </summary>
        void InitCmdList(ref List<KeyValue> listOperate, string CodeID);
        bool SetSessionEQState(string accessIdentity, string MapID, string EQ_ID, string CompanyId, string StateID);
        void RefreshCmdList(ref List<KeyValue> listOperate, string CodeID);
        SemiAutomaticInfo GetSemiAutomaticInfo(string en_no, string companyId, string entityId);
        Dictionary<string, int> GetEqDynamicsCount(string states, List<string> types, List<BillWithEntity> eqs, string companyId, string codeId, ref List<VPPElement> listVPPElement);
        IList<KeyValue> GetStates(string companyId);
        IList<DataEqByBill> GetDataByEntity(string companyId, string entityId, string states, string codeID);
        int GetNewOrder(string CodeID);
        string AddCmdData(string companyId, string CodeID, string txt, string id, string eqId, string preStateId, string isCheck);
        string AutoOrder(string companyId, string CodeID);
        string MoveCMDOrder(string companyId, string CodeID, string id, string isUp);
    }

    /// <summary>
    /// An element of the diagram, changed in place by the module.
    /// </summary>
    public class VPPElement
    {
        /// <summary>
        /// Null until BeginMonitoring is first called, and while it is null Changed is false
        /// whatever STATE_ID holds.
        /// </summary>
        private int? monitoredFrom;

        public string EQ_MA_NO { get; set; }
        public string EQ_MA_NAME { get; set; }
        public string EQ_TY_TY_P { get; set; }
        public string MA_TY_TY_ID { get; set; }
        public string HA_EQ_ID { get; set; }
        public string sid { get; set; }

        public int STATE_ID { get; set; }

        /// <summary>Whether STATE_ID changed since BeginMonitoring, so that the control repaints the element.</summary>
        public bool Changed { get { return monitoredFrom != null && monitoredFrom != STATE_ID; } }

        /// <summary>
        /// Records the current STATE_ID as the baseline, and calling it again moves the baseline.
        /// Example: with STATE_ID 1, call BeginMonitoring and set STATE_ID to 2, and Changed is
        /// true; set it back to 1 and Changed is false again, since only the difference counts, not
        /// whether the value was written.
        /// </summary>
        public void BeginMonitoring()
        {
            monitoredFrom = STATE_ID;
        }

        /// <summary>
        /// A shallow copy, but every member is a string, an int or a nullable int, so the clone's
        /// values are independent and it keeps the source's monitoring baseline.
        /// </summary>
        public object GetMemberwiseClone()
        {
            return MemberwiseClone();
        }
    }

    public enum V_ELEMENT { }

    public class LK_MA_LO { }

    public class Record { }

    public class Statue { }

    public class TooltipItem { }

    public class SemiAutomaticInfo { }

    public class BillWithEntity { }

    public class DataEqByBill { }

    /// <summary>
    /// Order is nullable, so consumers that sort by it must place items that have none.
    /// </summary>
    public class FlashObject
    {
        public string EQ_ID { get; set; }
        public string LO_ID { get; set; }
        public string EQ_TO_ST { get; set; }
        public int? Order { get; set; }
    }

    public class OrdersInfo
    {
        /// <summary>
        /// The tests expect an empty Error on success and a message otherwise, with each Info entry
        /// carrying a Key whose fields are joined by '|'.
        /// </summary>
        public List<KeyValue> Info { get; set; }
        public string Error { get; set; }
    }

    public class KeyValue
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string IsOk { get; set; }
        public string ID { get; set; }
    }

    public class OP_CMD
    {
        public string OP_CMD_DE { get; set; }
        public string EQ_TO_ST { get; set; }
        public string EQ_MA_NO_P { get; set; }
        public string SID { get; set; }
        public int? CMD_ORDER { get; set; }
    }

    public enum NotiIcon { info, error }

    public class NotiInfo
    {
        public NotiIcon Icon { get; set; }
        public string Info { get; set; }
    }

    /// <summary>
    /// Each event argument type carries only strings, so ids and states arrive unparsed, and an
    /// implementation must convert TargetStateId itself before comparing it with an int STATE_ID.
    /// </summary>
    public class VPP_Clicking_EventArgs
    {
        public string EQ_NO { get; set; }
        public string CompanyId { get; set; }
        public string CodeId { get; set; }
        public string TargetStateId { get; set; }
        public string UserId { get; set; }
        public string HA_EQ_ID { get; set; }
        public string HA_EQ_DES { get; set; }
        public string MapId { get; set; }
    }

    public class VPP_Refresh_EventArgs
    {
        public string CompanyId { get; set; }
        public string CodeId { get; set; }
        public string UserId { get; set; }
        public string MapId { get; set; }
    }

    public class VPP_Cancel_EventArgs
    {
        public string CodeId { get; set; }
        public int DelectIndex { get; set; }
    }

    public class GloblaButtonClicked_EventArgs
    {
        public string ButtonText { get; set; }
        public string CodeId { get; set; }
        public string CompanyId { get; set; }
        public string UserId { get; set; }
        public string MapId { get; set; }
        public string AccessIdentity { get; set; }
    }
}
