using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.ORM.OpenAccess;

namespace BrateRex.Qx.IsoCert.Service
{
    public class SA_IS_PO_Service : BaseService<SA_IS_PO> { }
    /// <summary>The isolation links of one company's isolation cards.</summary>
    public class LK_IC_IS_Service : BaseService<LK_IC_IS>
    {
        public LK_IC_IS_Service(string companyId) { }
    }
    public class SA_SA_IC_Service : BaseService<SA_SA_IC> { }
}
