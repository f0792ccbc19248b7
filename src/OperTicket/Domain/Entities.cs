/*
 * Row classes for the OperTicket tables, stored through BaseService with one table per class and
 * one column per settable property. Several come in three forms, an OP_ form, an HI_ form and a
 * TP_ form, whose columns run parallel under different prefixes. A few classes expose get-only
 * properties that fetch a related row through a shared service instance from SC<T>. Being
 * get-only, these are neither columns nor filled from queries, and every read runs a fresh lookup.
 */
using System;
using System.ComponentModel.DataAnnotations;
using BrateRex.Qx.Extensions;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.Module.Common.Service;
using BrateRex.Qx.OperTicket.Service;

namespace BrateRex.Qx.OperTicket.Domain
{
    /// <summary>
    /// Keyed by OP_CMD_ID alone. OP_OP_ID, named like OP_OP_TK's key, is an ordinary column, so
    /// selecting rows by it needs a predicate rather than a key lookup. Nullable ints and OP_OP_DT
    /// read back null for database nulls.
    /// </summary>
    public class LK_OP_CMD
    {
        [Key] public string OP_CMD_ID { get; set; }
        public string OP_OP_ID { get; set; }
        public string EQ_MA_NO_P { get; set; }
        public string OP_OP_KEY { get; set; }
        public string CMD_VB_ID { get; set; }
        public string EQ_FR_ST { get; set; }
        public string EQ_TO_ST { get; set; }
        public string OP_CMD_DE { get; set; }
        public string OP_CMD_RE { get; set; }
        public string OP_CMD_ST_ID { get; set; }
        public string COMPANY_ID { get; set; }
        public string OP_CMD_IMG { get; set; }
        public string OP_CMD_NO { get; set; }
        public string HA_EQ_ID { get; set; }
        public string OP_CMD_TY { get; set; }
        public string OP_IC_NO { get; set; }
        public string CMD_TY_ID { get; set; }
        public string OP_CMD_IB_ID { get; set; }
        public string OP_CMD_IA_ID { get; set; }
        public string LK_LOGIC { get; set; }
        public string OP_IS_VA { get; set; }
        public int? CMD_ORDER { get; set; }
        public int? OP_CMD_IS { get; set; }
        public int? OP_CMD_IS_KEY { get; set; }
        public int? IS_DATE { get; set; }
        public int? ISTEMP { get; set; }
        public int? OP_OP_FI { get; set; }
        public int? OP_IS_AF { get; set; }
        public DateTime? OP_OP_DT { get; set; }
    }

    /// <summary>
    /// Single key OP_OP_ID. OP_OP_CH and OP_OH_IS are non-nullable ints, so Add writes 0 when they
    /// were never set, and a database null reads back as 0.
    /// </summary>
    public class OP_OP_TK
    {
        [Key] public string OP_OP_ID { get; set; }
        public string COMPANY_ID { get; set; }
        public string OP_OP_NM { get; set; }
        public string OP_OP_ZY { get; set; }
        public string OP_OP_TM { get; set; }
        public string OP_RO_ID { get; set; }
        public string OP_AU_ID { get; set; }
        public string OP_RA_ID { get; set; }
        public string OP_TY_ID { get; set; }
        public string OP_WF_VE { get; set; }
        public string OP_MAP_ID { get; set; }
        public string OP_DO_US { get; set; }
        public string OP_RA_NO_P { get; set; }
        public string OP_TP_ID { get; set; }
        public string OP_DO_ID { get; set; }
        public string OP_OP_XK { get; set; }
        public string OP_OP_JZ { get; set; }
        public string OP_IC_NO { get; set; }
        public string OP_EQ_NO { get; set; }
        public string OP_OP_YX_ID { get; set; }
        public string OP_JH_ID { get; set; }
        public string OP_ZB_ID { get; set; }
        public string OP_ZZ_ID { get; set; }
        public string OP_FL_ID { get; set; }
        public string OP_LK_ID { get; set; }
        public string OP_FR_XK { get; set; }
        public string OP_TO_XK { get; set; }
        public string OP_TD_TY { get; set; }
        public string OP_OP_NO { get; set; }
        public string OP_PE_ID { get; set; }
        public string OP_OP_WE { get; set; }
        public string OP_FT_NB { get; set; }
        public string OP_OP_CK_CD { get; set; }
        public string OP_KB_DE { get; set; }
        public int? OP_ST_ID { get; set; }
        public int? OP_OP_CP { get; set; }
        public int? OP_OP_TY { get; set; }
        public int OP_OP_CH { get; set; }
        public int? OP_DL_ID { get; set; }
        public int? OP_SH_SYS { get; set; }
        public int OP_OH_IS { get; set; }
        public DateTime? OP_RA_DT { get; set; }
        public DateTime? OP_VF_DT { get; set; }
        public DateTime? OP_VT_DT { get; set; }
        public DateTime? OP_ZZ_DT { get; set; }
        /// <summary>
        /// Asks the shared LU_OP_RO_Service for one LU_OP_RO whose OP_RO_ID equals this row's
        /// OP_RO_ID. The condition tests only OP_RO_ID, one of LU_OP_RO's two key columns.
        /// </summary>
        public LU_OP_RO LU_OP_RO { get { return SC<LU_OP_RO_Service>.I.GetOne(o => o.OP_RO_ID == OP_RO_ID); } }
    }

    /// <summary>
    /// The HI_ form, keyed by HI_OP_ID, mostly mirroring OP_OP_TK columns under HI_ names. It adds
    /// HI_OP_ZY_DE, HI_OP_TM_DE and HI_RO_DE beside HI_OP_ZY, HI_OP_TM and HI_RO_ID.
    /// </summary>
    public class OP_HI_TK
    {
        [Key] public string HI_OP_ID { get; set; }
        public string HI_OP_NM { get; set; }
        public string HI_RA_ID { get; set; }
        public string HI_TY_ID { get; set; }
        public string OP_WF_VE { get; set; }
        public string HI_MAP_ID { get; set; }
        public string HI_OP_ZY { get; set; }
        public string HI_OP_ZY_DE { get; set; }
        public string HI_OP_TM { get; set; }
        public string HI_OP_TM_DE { get; set; }
        public string COMPANY_ID { get; set; }
        public string HI_DO_US { get; set; }
        public string HI_RO_ID { get; set; }
        public string HI_RO_DE { get; set; }
        public string HI_AU_ID { get; set; }
        public string HI_OP_WE { get; set; }
        public int? HI_ST_ID { get; set; }
        public DateTime? HI_RA_DT { get; set; }
        public DateTime? HI_VF_DT { get; set; }
        public DateTime? HI_VT_DT { get; set; }
    }

    /// <summary>
    /// The TP_ form, keyed by TP_OP_ID, with FR_OP_ID as a plain column. OP_OH_IS is a non-nullable
    /// int as in OP_OP_TK, while DELETEFLAG is nullable, so only OP_OH_IS reads 0 for a database
    /// null.
    /// </summary>
    public class OP_TP_TK
    {
        [Key] public string TP_OP_ID { get; set; }
        public string TP_OP_NM { get; set; }
        public string TP_RA_ID { get; set; }
        public string TP_TY_ID { get; set; }
        public string TP_MAP_ID { get; set; }
        public string TP_OP_ZY { get; set; }
        public string COMPANY_ID { get; set; }
        public string FR_OP_ID { get; set; }
        public string TP_RA_NO_P { get; set; }
        public string TP_OP_JZ { get; set; }
        public string TP_EQ_NO { get; set; }
        public string TP_OP_YX_ID { get; set; }
        public string TP_OP_CG { get; set; }
        public string TP_OP_AG_US { get; set; }
        public string TP_OP_FI_US { get; set; }
        public string TP_OP_RD_ID { get; set; }
        public string TP_OP_AP_ID { get; set; }
        public string TP_OP_VE_NO { get; set; }
        public string OP_FT_NB { get; set; }
        public string TP_OP_CK_CD { get; set; }
        public string TP_KB_DE { get; set; }
        public int OP_OH_IS { get; set; }
        public int? DELETEFLAG { get; set; }
        public int? TP_OP_ST_ID { get; set; }
        public DateTime? TP_RA_DT { get; set; }
        public DateTime? TP_OP_AG_DT { get; set; }
        public DateTime? TP_OP_FI_DT { get; set; }
        public DateTime? TP_OP_AP_DT { get; set; }
        public DateTime? TP_OP_RD_DT { get; set; }
    }

    /// <summary>
    /// Keyed by HI_CMD_ID. HI_OP_ID is an ordinary column named like OP_HI_TK's key, so its value
    /// may repeat across rows.
    /// </summary>
    public class LK_HI_CMD
    {
        public string HI_OP_ID { get; set; }
        [Key] public string HI_CMD_ID { get; set; }
        public string HI_CMD_DE { get; set; }
        public string HI_OP_KEY { get; set; }
        public string EQ_MA_NO_P { get; set; }
        public string EQ_FR_ST { get; set; }
        public string EQ_TO_ST { get; set; }
        public string CMD_VB_ID { get; set; }
        public string HI_CMD_RE { get; set; }
        public string OP_CMD_IB_ID { get; set; }
        public string OP_CMD_IA_ID { get; set; }
        public string LK_LOGIC { get; set; }
        public string HA_EQ_ID { get; set; }
        public DateTime? HI_OP_DT { get; set; }
        public int? HI_OP_FI { get; set; }
        public int? CMD_ORDER { get; set; }
        public int? OP_CMD_IS { get; set; }
        public int? IS_DATE { get; set; }
        public int? ISTEMP { get; set; }
    }

    /// <summary>
    /// TP_ counterpart of LK_OP_CMD, keyed by TP_CMD_ID, with TP_OP_ID as a plain column named like
    /// OP_TP_TK's key.
    /// </summary>
    public class LK_TP_CMD
    {
        public string TP_OP_ID { get; set; }
        [Key] public string TP_CMD_ID { get; set; }
        public string TP_CMD_DE { get; set; }
        public string EQ_MA_NO_P { get; set; }
        public string EQ_FR_ST { get; set; }
        public string EQ_TO_ST { get; set; }
        public string CMD_VB_ID { get; set; }
        public string TP_CMD_RE { get; set; }
        public string TP_CMD_ST_ID { get; set; }
        public string TP_CMD_IMG { get; set; }
        public string COMPANY_ID { get; set; }
        public string OP_CMD_IB_ID { get; set; }
        public string OP_CMD_IA_ID { get; set; }
        public string LK_LOGIC { get; set; }
        public int? OP_CMD_IS { get; set; }
        public int? TP_CMD_IS_KEY { get; set; }
        public int? CMD_ORDER { get; set; }
        public int? ISTEMP { get; set; }
        public int? IS_DATE { get; set; }
    }

    /// <summary>
    /// LK_OP_HA, LK_OP_HI_HA and LK_OP_TP_HA have identical property names and types and differ
    /// only in table. Each is keyed by OP_HA_RE_ID alone.
    /// </summary>
    public class LK_OP_HA
    {
        [Key] public string OP_HA_RE_ID { get; set; }
        public string OP_HA_OP_ID { get; set; }
        public string OP_HA_HA_ID { get; set; }
        public string OP_HA_HA_DE { get; set; }
        public string OP_HA_CT_ID { get; set; }
        public string OP_HA_CT_DE { get; set; }
    }

    public class LK_OP_HI_HA
    {
        [Key] public string OP_HA_RE_ID { get; set; }
        public string OP_HA_OP_ID { get; set; }
        public string OP_HA_HA_ID { get; set; }
        public string OP_HA_HA_DE { get; set; }
        public string OP_HA_CT_ID { get; set; }
        public string OP_HA_CT_DE { get; set; }
    }

    public class LK_OP_TP_HA
    {
        [Key] public string OP_HA_RE_ID { get; set; }
        public string OP_HA_OP_ID { get; set; }
        public string OP_HA_HA_ID { get; set; }
        public string OP_HA_HA_DE { get; set; }
        public string OP_HA_CT_ID { get; set; }
        public string OP_HA_CT_DE { get; set; }
    }

    /// <summary>
    /// One key and two text columns. The same shape recurs in LK_OP_TE and in the HI_ and TP_ forms
    /// below, each under its own column prefix.
    /// </summary>
    public class LK_OP_SE
    {
        [Key] public string OP_SE_RE_ID { get; set; }
        public string OP_SE_OP_ID { get; set; }
        public string OP_SE_SE_DE { get; set; }
    }

    public class LK_OP_TE
    {
        [Key] public string OP_TE_RE_ID { get; set; }
        public string OP_TE_OP_ID { get; set; }
        public string OP_TE_SE_DE { get; set; }
    }

    public class LK_OP_HI_SE
    {
        [Key] public string HI_SE_RE_ID { get; set; }
        public string HI_SE_OP_ID { get; set; }
        public string HI_SE_SE_DE { get; set; }
    }

    public class LK_OP_HI_TE
    {
        [Key] public string HI_TE_RE_ID { get; set; }
        public string HI_TE_OP_ID { get; set; }
        public string HI_TE_SE_DE { get; set; }
    }

    public class LK_OP_TP_SE
    {
        [Key] public string TP_SE_RE_ID { get; set; }
        public string TP_SE_OP_ID { get; set; }
        public string TP_SE_SE_DE { get; set; }
    }

    public class LK_OP_TP_TE
    {
        [Key] public string TP_TE_RE_ID { get; set; }
        public string TP_TE_OP_ID { get; set; }
        public string TP_TE_SE_DE { get; set; }
    }

    /// <summary>
    /// Both ids are keys. LK_TCMD_HA and LK_HCMD_HA repeat this two-column shape under other
    /// prefixes.
    /// </summary>
    public class LK_OCMD_HA
    {
        [Key] public string OCMD_CMD_ID { get; set; }
        [Key] public string OCMD_HA_ID { get; set; }
    }

    public class LK_TCMD_HA
    {
        [Key] public string TCMD_CMD_ID { get; set; }
        [Key] public string TCMD_HA_ID { get; set; }
    }

    public class LK_HCMD_HA
    {
        [Key] public string HCMD_CMD_ID { get; set; }
        [Key] public string HCMD_HA_ID { get; set; }
    }

    /// <summary>
    /// Keyed by OP_RO_ID and COMPANYID together; this is the type OP_OP_TK.LU_OP_RO returns.
    /// </summary>
    public class LU_OP_RO
    {
        [Key] public string OP_RO_ID { get; set; }
        public string OP_RO_DE { get; set; }
        [Key] public string COMPANYID { get; set; }
    }

    /// <summary>
    /// Keyed by OP_VB_ID with COMPANY_ID; this is the type LK_EQ_TY_VB.LU_OP_VB returns.
    /// </summary>
    public class LU_OP_VB
    {
        [Key] public string OP_VB_ID { get; set; }
        public string OP_VB_NM { get; set; }
        [Key] public string COMPANY_ID { get; set; }
    }

    /// <summary>
    /// Keyed by OP_ST_ID plus COMPANY_ID. OP_ST_OR is a nullable int, and OrderBy.FromExpression(o
    /// =&gt; o.OP_ST_OR, false) can sort by it because the boxing conversion is stripped.
    /// </summary>
    public class LU_OP_ST
    {
        [Key] public string OP_ST_ID { get; set; }
        public string OP_ST_NM { get; set; }
        [Key] public string COMPANY_ID { get; set; }
        public int? OP_ST_OR { get; set; }
    }

    public class LU_OP_TY
    {
        [Key] public string OP_TY_ID { get; set; }
        public string OP_TY_NM { get; set; }
        [Key] public string COMPANY_ID { get; set; }
    }

    /// <summary>
    /// Three-part key: TY_ST_TY_ID with EQ_FR_ST and EQ_TO_ST, so Update and Delete address one row
    /// per EQ_FR_ST and EQ_TO_ST pair within a TY_ST_TY_ID. OP_IB_SH and OP_IA_SH are nullable
    /// ints.
    /// </summary>
    public class LK_EQ_TY_ST
    {
        [Key] public string TY_ST_TY_ID { get; set; }
        [Key] public string EQ_FR_ST { get; set; }
        [Key] public string EQ_TO_ST { get; set; }
        public string OP_CMD_DE { get; set; }
        public string OP_CMD_IB { get; set; }
        public string OP_CMD_IA { get; set; }
        public int? OP_IB_SH { get; set; }
        public int? OP_IA_SH { get; set; }
    }

    /// <summary>
    /// Four-part key of EQ_MA_NO_P, EQ_FR_ST, EQ_TO_ST and COMPANYID. Besides the key, it carries
    /// LK_EQ_TY_ST's non-key columns plus LOGIC and OH_LOGIC.
    /// </summary>
    public class LK_EQ_ES
    {
        [Key] public string EQ_MA_NO_P { get; set; }
        [Key] public string EQ_FR_ST { get; set; }
        [Key] public string EQ_TO_ST { get; set; }
        public string LOGIC { get; set; }
        public string OH_LOGIC { get; set; }
        public string OP_CMD_DE { get; set; }
        public string OP_CMD_IB { get; set; }
        public string OP_CMD_IA { get; set; }
        [Key] public string COMPANYID { get; set; }
        public int? OP_IB_SH { get; set; }
        public int? OP_IA_SH { get; set; }
    }

    /// <summary>
    /// The key spans EQ_MA_NO_P, BS_GROUP, EQ_MA_NO_P2 and the nullable int STATE_ID. STATE_ID2 is
    /// not part of it, so an Update can change STATE_ID2 but never STATE_ID.
    /// </summary>
    public class LK_ES_ES
    {
        [Key] public string EQ_MA_NO_P { get; set; }
        [Key] public string BS_GROUP { get; set; }
        public string ES_OP_DE { get; set; }
        [Key] public string EQ_MA_NO_P2 { get; set; }
        [Key] public int? STATE_ID { get; set; }
        public int? STATE_ID2 { get; set; }
    }

    public class LK_EQ_TY_VB
    {
        [Key] public string TY_VB_TY_ID { get; set; }
        [Key] public string TY_VB_VB_ID { get; set; }
        /// <summary>
        /// Each read asks the shared LU_OP_VB_Service for an LU_OP_VB whose OP_VB_ID equals
        /// TY_VB_VB_ID; COMPANY_ID is not tested.
        /// </summary>
        public LU_OP_VB LU_OP_VB { get { return SC<LU_OP_VB_Service>.I.GetOne(o => o.OP_VB_ID == TY_VB_VB_ID); } }
    }

    public class LK_OP_TY_EQ
    {
        [Key] public string OP_TY_TY_ID { get; set; }
        [Key] public string OP_TY_EQ_ID { get; set; }
        /// <summary>
        /// Same pattern: resolves OP_TY_EQ_ID against CM_EQ_MA.EQ_MA_NO_P through the shared
        /// CM_EQ_MA_Service, testing neither COMPANY_ID nor DELETEFLAG.
        /// </summary>
        public CM_EQ_MA CM_EQ_MA { get { return SC<CM_EQ_MA_Service>.I.GetOne(o => o.EQ_MA_NO_P == OP_TY_EQ_ID); } }
    }

    /// <summary>
    /// Keyed by CMD_HA_ID plus COMPANYID. CMD_HA_DE is the only column Update sets.
    /// </summary>
    public class LU_CMD_HA
    {
        [Key] public string CMD_HA_ID { get; set; }
        public string CMD_HA_DE { get; set; }
        [Key] public string COMPANYID { get; set; }
    }

    /// <summary>
    /// Keyed by TY_ST_EQ_ID and the nullable int TY_ST_ST_ID. OP_CMD and OP_CMD_OR are the only
    /// non-key columns.
    /// </summary>
    public class LK_EQ_ST
    {
        [Key] public string TY_ST_EQ_ID { get; set; }
        public string OP_CMD { get; set; }
        [Key] public int? TY_ST_ST_ID { get; set; }
        public int? OP_CMD_OR { get; set; }
    }
}
