/*
 * Row classes for shared tables, stored through BaseService with one table per class and one
 * column per settable property. Most are scoped to a company by making the company column part of
 * a composite key, spelled COMPANY_ID, COMPANYID or DE_COMPANY by table. C_USER and PA_EQSTATUS
 * instead keep their company column as a plain column.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace BrateRex.Qx.Module.Common.Domain
{
    /// <summary>
    /// Keyed by EQ_MA_NO_P plus COMPANY_ID. The nullable ints map to INTEGER columns and read back
    /// null where the database holds null.
    /// </summary>
    public class CM_EQ_MA
    {
        [Key] public string EQ_MA_NO_P { get; set; }
        [Key] public string COMPANY_ID { get; set; }
        public string EQ_CZ_EQ { get; set; }
        public string EQ_MA_RN { get; set; }
        public string EQ_MA_DE { get; set; }
        public string EQ_MA_TY { get; set; }
        public string EQ_MA_LO { get; set; }
        public int? EQ_MA_EL_ST { get; set; }
        public int? EQ_MA_EL { get; set; }
        public int? DELETEFLAG { get; set; }
    }

    /// <summary>
    /// Three-part key of SYS_ID, GN_ST_EN and GN_ST_ST_P. GN_ST_ST_P is a non-nullable int here, so
    /// it is an INTEGER column and reads back 0 for a database null.
    /// </summary>
    public class LU_GN_ST
    {
        [Key] public string SYS_ID { get; set; }
        [Key] public string GN_ST_EN { get; set; }
        public string GN_ST_DE { get; set; }
        public string REMARK { get; set; }
        public string GN_AP_RL { get; set; }
        [Key] public int GN_ST_ST_P { get; set; }
        public int? DELETEFLAG { get; set; }
        public int? CUR_VER { get; set; }
    }

    /// <summary>
    /// Three-part key COMPANYID, STRGROUP and STROPTION, so Update and Delete address one option of
    /// one group of one company. STRVALUE is the only column an Update sets.
    /// </summary>
    public class T_OPTIONSCENTRAL
    {
        [Key] public string COMPANYID { get; set; }
        [Key] public string STRGROUP { get; set; }
        [Key] public string STROPTION { get; set; }
        public string STRVALUE { get; set; }
    }

    public class LU_SA_ZY
    {
        [Key] public string LU_CODE { get; set; }
        public string LU_DESC { get; set; }
        [Key] public string COMPANYID { get; set; }
        public int? DELETEFLAG { get; set; }
    }

    public class LU_US_DE
    {
        [Key] public string DE_CODE { get; set; }
        [Key] public string DE_COMPANY { get; set; }
        public string DE_NAME { get; set; }
    }

    /// <summary>
    /// Single key US_CODE, so a user code addresses one row regardless of company. US_COMPANY is a
    /// plain column.
    /// </summary>
    public class C_USER
    {
        [Key] public string US_CODE { get; set; }
        public string US_NAME { get; set; }
        public string US_COMPANY { get; set; }
        public string US_PEZY_ID { get; set; }
        public string US_TM_NM { get; set; }
    }

    public class LU_SA_JZ
    {
        [Key] public string LU_CODE { get; set; }
        public string LU_DESC { get; set; }
        [Key] public string COMPANYID { get; set; }
    }

    public class C_TYPE
    {
        [Key] public string LU_CODE { get; set; }
        public string LU_DESC { get; set; }
        [Key] public string ENTITY_ID { get; set; }
        [Key] public string COMPANYID { get; set; }
    }

    /// <summary>
    /// Every column is part of the key, as in LK_US_GR and LK_US_ZY.
    /// </summary>
    public class LK_US_ST
    {
        [Key] public string US_ST_ST_ID { get; set; }
        [Key] public string US_ST_US_ID { get; set; }
        [Key] public string COMPANYID { get; set; }
    }

    /// <summary>A user's membership of a user group (the groups that workflow nodes name in GN_AP_RL).</summary>
    public class LK_US_GR
    {
        [Key] public string US_GR_GR_ID { get; set; }
        [Key] public string US_GR_US_ID { get; set; }
        [Key] public string COMPANYID { get; set; }
    }

    public class LK_US_ZY
    {
        [Key] public string US_ZY_ZY_ID { get; set; }
        [Key] public string US_ZY_US_ID { get; set; }
        [Key] public string COMPANYID { get; set; }
    }

    public class LU_PE_RO
    {
        [Key] public string PE_RO_ID { get; set; }
        public string PE_RO_DE { get; set; }
        [Key] public string COMPANYID { get; set; }
        public int? ORDER_ID { get; set; }
    }

    /// <summary>
    /// Four-part key. GN_ST_ST_P is a string here and so a TEXT column, unlike the INTEGER column
    /// of the same name in LU_GN_ST. GR_ST_ID is the only non-key column.
    /// </summary>
    public class LK_GR_ST
    {
        [Key] public string COMPANYID { get; set; }
        [Key] public string GN_ST_EN { get; set; }
        [Key] public string GN_ST_ST_P { get; set; }
        [Key] public string GR_NM { get; set; }
        public int? GR_ST_ID { get; set; }
    }

    public class CM_EQ_TY
    {
        [Key] public string EQ_TY_TY_P { get; set; }
        public string EQ_TY_DE { get; set; }
        [Key] public string COMPANY_ID { get; set; }
        public int? DELETEFLAG { get; set; }
    }

    /// <summary>
    /// Keyed by EQUIPID, ENTITYID and the nullable CHANGETIME, so rows differing only in CHANGETIME
    /// are distinct. COMPANYID is not part of the key.
    /// </summary>
    public class PA_EQSTATUS
    {
        [Key] public string EQUIPID { get; set; }
        [Key] public string ENTITYID { get; set; }
        public string COMPANYID { get; set; }
        [Key] public DateTime? CHANGETIME { get; set; }
        public int? NEWSTATUS { get; set; }
        public int? OLDSTATUS { get; set; }
    }
}
