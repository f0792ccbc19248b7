/*
 * Closes BaseService over LK_MA_EL and over CM_EQ_MA; neither subclass adds members.
 */
using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.ORM.OpenAccess;
using BrateRex.Qx.VPP.Domain;

namespace BrateRex.Qx.VPP.Service
{
    public class LK_MA_EL_Service : BaseService<LK_MA_EL> { }
    public class VPP_CM_EQ_MA_Service : BaseService<CM_EQ_MA> { }
}
