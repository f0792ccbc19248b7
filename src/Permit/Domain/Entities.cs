/*
 * A plain record for the ORM with SD_ID as its only [Key] member, so rows are told apart by SD_ID
 * alone, while SD_NO and the other strings may repeat.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace BrateRex.Qx.Permit.Domain
{
    public class SA_PE_LI
    {
        public string SD_NO { get; set; }
        [Key] public string SD_ID { get; set; }
        public string SD_GZNO { get; set; }
        public string SD_KEY_NO { get; set; }
        public string SD_TY { get; set; }
        public string SD_TITLE { get; set; }
        public string SD_USERID { get; set; }
        public string SD_UNIT { get; set; }
        public string WO_SD_ROLE { get; set; }
        public string SD_XK_GROUP { get; set; }
        public string SD_GZFZ_USER { get; set; }
        public string SD_QF_USER { get; set; }
        public string SD_XMFZ_USER { get; set; }
        public string SD_START { get; set; }
        public string COMPANY_ID { get; set; }
        public string DOCID { get; set; }
        /// <summary>
        /// Nullable, so a row may be stored without a status, and readers must handle null rather
        /// than assume zero.
        /// </summary>
        public int? SD_STATUS { get; set; }
        public DateTime? SD_DT_S { get; set; }
        public DateTime? SD_DT_S_E { get; set; }
        public DateTime? SD_DT { get; set; }
    }
}
