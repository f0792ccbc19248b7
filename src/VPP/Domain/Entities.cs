/*
 * Both members carry [Key], so a MA_EL_MA_ID and MA_EL_EQ_ID pair is the row's key.
 */
using System.ComponentModel.DataAnnotations;

namespace BrateRex.Qx.VPP.Domain
{
    public class LK_MA_EL
    {
        [Key] public string MA_EL_MA_ID { get; set; }
        [Key] public string MA_EL_EQ_ID { get; set; }
    }
}
