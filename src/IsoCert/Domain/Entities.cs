/*
 * Row classes for three tables: each public settable property is a column, and [Key] marks the
 * properties that identify a row.
 */
using System.ComponentModel.DataAnnotations;

namespace BrateRex.Qx.IsoCert.Domain
{
    public class SA_IS_PO_
    {
        [Key] public string IS_PO_NO_P { get; set; }
        public string COMPANY_ID { get; set; }
        public string IS_PO_DE { get; set; }
        public string HA_EQ_ID { get; set; }
    }

    public class LK_IC_IS
    {
        [Key] public string IC_IS_PO_NO { get; set; }
        [Key] public string IC_IS_IC_NO { get; set; }
        public string IC_FR_ST { get; set; }
        public string IC_IS_ST { get; set; }
    }

    public class SA_SA_IC
    {
        [Key] public string SA_IC_NO_P { get; set; }
        public string COMPANY_ID { get; set; }
        public int? SA_IC_ST { get; set; }
    }

    /// <summary>
    /// Its table holds the inherited columns plus IS_PO_EQ, because BaseService reads inherited
    /// public properties too. The inherited IS_PO_NO_P stays its key.
    /// </summary>
    public class SA_IS_PO : SA_IS_PO_
    {
        public string IS_PO_EQ { get; set; }
    }
}
