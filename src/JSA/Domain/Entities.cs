/*
 * Row classes for the JSA tables, read and written through BaseService. Each class name is its
 * table name, and each settable property is a column typed by SqlType (string TEXT, int? INTEGER,
 * DateTime? DATETIME). The [Key] properties together form the WHERE filter of updates and deletes.
 * Several classes come in pairs, an RA_ form and an RA_TP_ form whose columns match under other
 * names, each kept in its own table.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace BrateRex.Qx.JSA.Domain
{
    /// <summary>
    /// Keyed by HA_CT_NO and COMPANY_ID together, so the same HA_CT_NO can be addressed separately
    /// per company. HA_HA_NO is an ordinary column.
    /// </summary>
    public class HA_HA_CT
    {
        [Key] public string HA_CT_NO { get; set; }
        public string HA_HA_NO { get; set; }
        [Key] public string COMPANY_ID { get; set; }
    }

    /// <summary>
    /// Same company-scoped key pattern: HA_HA_NO plus COMPANY_ID. HA_GP_NO is a plain column
    /// sharing its name with LU_HA_GP's key.
    /// </summary>
    public class HA_HA_HA
    {
        [Key] public string HA_HA_NO { get; set; }
        public string HA_GP_NO { get; set; }
        [Key] public string COMPANY_ID { get; set; }
    }

    public class LU_HA_GP
    {
        [Key] public string HA_GP_NO { get; set; }
        [Key] public string COMPANY_ID { get; set; }
    }

    /// <summary>
    /// Single key RA_RA_NO_P. COMPANY_ID is a plain column here, so one company's rows are selected
    /// by a predicate, not by key. A database null in DELETEFLAG or the dates reads back null,
    /// since Fill skips nulls.
    /// </summary>
    public class RA_RA_RA
    {
        [Key] public string RA_RA_NO_P { get; set; }
        public string COMPANY_ID { get; set; }
        public string RA_RA_FX_DJ { get; set; }
        public string RA_RA_CR_ID { get; set; }
        public string RA_WF_VE { get; set; }
        public string RA_RA_DE { get; set; }
        public string RA_RA_TY { get; set; }
        public string RA_AP_TY { get; set; }
        public string RA_RA_OI { get; set; }
        public string RA_OP_ID { get; set; }
        public string RA_RA_LV { get; set; }
        public string MJ_LV_ID { get; set; }
        public string RA_ZY_ID { get; set; }
        public string RA_RA_OR { get; set; }
        public string RA_RA_JZ { get; set; }
        public string RA_RA_AR { get; set; }
        public string RA_RA_EQ_NO { get; set; }
        public string RA_RA_EQ_DESC { get; set; }
        public string RA_RA_LO_NO { get; set; }
        public string RA_RA_LO_NAME { get; set; }
        public string RA_EQ_TY_ID { get; set; }
        public DateTime? RA_RA_CR_DA { get; set; }
        public DateTime? RA_RA_VT_SDT { get; set; }
        public DateTime? RA_RA_VT_DT { get; set; }
        public int? DELETEFLAG { get; set; }
    }

    /// <summary>
    /// Has the same 25 columns and types as RA_RA_RA under other names, mostly RA_TP_ in place of
    /// RA_RA_; RA_RA_OI, RA_RA_OR and RA_RA_JZ become RA_OT_OI, RA_OT_OR and RA_OT_JZ. RA_WF_VE,
    /// COMPANY_ID and DELETEFLAG keep their names.
    /// </summary>
    public class RA_TP_RA
    {
        [Key] public string RA_TP_NO_P { get; set; }
        public string COMPANY_ID { get; set; }
        public string RA_TP_CR_ID { get; set; }
        public string RA_WF_VE { get; set; }
        public string RA_TP_DE { get; set; }
        public string RA_TP_TY { get; set; }
        public string RA_TP_AP_TY { get; set; }
        public string RA_OT_OI { get; set; }
        public string RA_TP_OP_ID { get; set; }
        public string RA_TP_LV { get; set; }
        public string MJ_TP_LV_ID { get; set; }
        public string RA_TP_ZY_ID { get; set; }
        public string RA_OT_OR { get; set; }
        public string RA_OT_JZ { get; set; }
        public string RA_TP_AR { get; set; }
        public string RA_TP_EQ_NO { get; set; }
        public string RA_TP_EQ_DESC { get; set; }
        public string RA_TP_LO_NO { get; set; }
        public string RA_TP_LO_NAME { get; set; }
        public string RA_TP_EQ_TY_ID { get; set; }
        public string RA_TP_FX_DJ { get; set; }
        public DateTime? RA_TP_CR_DA { get; set; }
        public DateTime? RA_TP_VT_SDT { get; set; }
        public DateTime? RA_TP_VT_DT { get; set; }
        public int? DELETEFLAG { get; set; }
    }

    /// <summary>
    /// Both ids together form the key, so Delete removes every row holding that exact pair and no
    /// other.
    /// </summary>
    public class LK_RA_EQ
    {
        [Key] public string RA_EQ_RA_ID { get; set; }
        [Key] public string RA_EQ_EQ_ID { get; set; }
    }

    /// <summary>
    /// The RA_TP_ counterpart of LK_RA_EQ, with the same two-part key.
    /// </summary>
    public class LK_RA_TP_EQ
    {
        [Key] public string RA_TP_EQ_RA_ID { get; set; }
        [Key] public string RA_TP_EQ_EQ_ID { get; set; }
    }

    /// <summary>
    /// Keyed by RA_RA_NO and the nullable WK_ST_NO. WK_ST_DE and WK_ST_OR are the only columns an
    /// Update sets.
    /// </summary>
    public class LK_RA_ST
    {
        [Key] public string RA_RA_NO { get; set; }
        public string WK_ST_DE { get; set; }
        [Key] public int? WK_ST_NO { get; set; }
        public int? WK_ST_OR { get; set; }
    }

    /// <summary>
    /// Same shape as LK_RA_ST, with RA_TP_RA_NO in place of RA_RA_NO.
    /// </summary>
    public class LK_RA_TP_ST
    {
        [Key] public string RA_TP_RA_NO { get; set; }
        public string WK_ST_DE { get; set; }
        [Key] public int? WK_ST_NO { get; set; }
        public int? WK_ST_OR { get; set; }
    }

    /// <summary>
    /// Only RA_HA_HA_NO is a key, so updates and deletes reach rows by it alone, while RA_RA_NO and
    /// RA_ST_NO are plain columns. The seven nullable ints map to INTEGER columns.
    /// </summary>
    public class LK_RA_HA
    {
        public string RA_RA_NO { get; set; }
        public string RA_ST_NO { get; set; }
        [Key] public string RA_HA_HA_NO { get; set; }
        public string RA_HA_NO { get; set; }
        public string RA_HA_DE { get; set; }
        public string RA_HA_FX { get; set; }
        public int? RA_HA_LH_INO { get; set; }
        public int? RA_HA_SV_INO { get; set; }
        public int? RA_HA_LH_FNO { get; set; }
        public int? RA_HA_SV_FNO { get; set; }
        public int? RA_HA_LV_INO { get; set; }
        public int? RA_HA_LV_FNO { get; set; }
        public int? RA_HA_HA_OR { get; set; }
    }

    /// <summary>
    /// RA_TP_ counterpart of LK_RA_HA, keyed the same way by RA_TP_HA_HA_NO alone.
    /// </summary>
    public class LK_RA_TP_HA
    {
        public string RA_TP_RA_NO { get; set; }
        public string RA_TP_ST_NO { get; set; }
        [Key] public string RA_TP_HA_HA_NO { get; set; }
        public string RA_TP_HA_NO { get; set; }
        public string RA_TP_HA_DE { get; set; }
        public string RA_TP_HA_FX { get; set; }
        public int? RA_TP_HA_LH_INO { get; set; }
        public int? RA_TP_HA_SV_INO { get; set; }
        public int? RA_TP_HA_LH_FNO { get; set; }
        public int? RA_TP_HA_SV_FNO { get; set; }
        public int? RA_TP_HA_LV_INO { get; set; }
        public int? RA_TP_HA_LV_FNO { get; set; }
        public int? RA_TP_HA_HA_OR { get; set; }
    }

    /// <summary>
    /// Two-part key RA_HA_HA_NO plus RA_HA_CT_NO, so one RA_HA_HA_NO can carry many RA_HA_CT_NO
    /// rows. RA_HA_CT_OR is a nullable int.
    /// </summary>
    public class LK_RA_CT
    {
        [Key] public string RA_HA_HA_NO { get; set; }
        [Key] public string RA_HA_CT_NO { get; set; }
        public string RA_HA_CT_DE { get; set; }
        public string RA_CT_SD_TY { get; set; }
        public string RA_CT_SD_SUBTY { get; set; }
        public string RA_HA_NO { get; set; }
        public int? RA_HA_CT_OR { get; set; }
    }

    /// <summary>
    /// RA_TP_ counterpart of LK_RA_CT with the same two-part key.
    /// </summary>
    public class LK_RA_TP_CT
    {
        [Key] public string RA_TP_HA_HA_NO { get; set; }
        [Key] public string RA_TP_HA_CT_NO { get; set; }
        public string RA_TP_HA_CT_DE { get; set; }
        public string RA_TP_CT_SD_TY { get; set; }
        public string RA_TP_CT_SD_SUBTY { get; set; }
        public string RA_TP_HA_NO { get; set; }
        public int? RA_TP_HA_CT_OR { get; set; }
    }

    /// <summary>
    /// Keyed by RA_NO_P and CY_PN_NO_P together. CY_PN_DE and CY_PN_OR are the only non-key columns
    /// an Update writes.
    /// </summary>
    public class LK_RA_PN
    {
        [Key] public string RA_NO_P { get; set; }
        [Key] public string CY_PN_NO_P { get; set; }
        public string CY_PN_DE { get; set; }
        public int? CY_PN_OR { get; set; }
    }
}
