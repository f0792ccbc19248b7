/*
 * Closes BaseService<T> over each operation-ticket entity with an empty subclass, so callers write
 * new LK_OP_CMD_Service().Add(...), GetList, GetOne, GetCount or Update without naming the generic
 * type. No class adds members, so every query, insert and update behaves as BaseService does for
 * that entity. No service keeps state of its own between calls.
 */
using BrateRex.Qx.ORM.OpenAccess;
using BrateRex.Qx.OperTicket.Domain;

namespace BrateRex.Qx.OperTicket.Service
{
    /// <summary>
    /// The tests read steps back through this class by OP_OP_ID and sort them by CMD_ORDER, so that
    /// column carries a ticket's step order.
    /// </summary>
    public class LK_OP_CMD_Service : BaseService<LK_OP_CMD> { }
    public class OP_OP_TK_Service : BaseService<OP_OP_TK> { }
    public class OP_HI_TK_Service : BaseService<OP_HI_TK> { }
    public class OP_TP_TK_Service : BaseService<OP_TP_TK> { }
    public class LK_HI_CMD_Service : BaseService<LK_HI_CMD> { }
    public class LK_TP_CMD_Service : BaseService<LK_TP_CMD> { }
    public class LK_OP_HA_Service : BaseService<LK_OP_HA> { }
    public class LK_OP_HI_HA_Service : BaseService<LK_OP_HI_HA> { }
    public class LK_OP_TP_HA_Service : BaseService<LK_OP_TP_HA> { }
    public class LK_OP_SE_Service : BaseService<LK_OP_SE> { }
    public class LK_OP_TE_Service : BaseService<LK_OP_TE> { }
    public class LK_OP_HI_SE_Service : BaseService<LK_OP_HI_SE> { }
    public class LK_OP_HI_TE_Service : BaseService<LK_OP_HI_TE> { }
    public class LK_OP_TP_SE_Service : BaseService<LK_OP_TP_SE> { }
    public class LK_OP_TP_TE_Service : BaseService<LK_OP_TP_TE> { }
    public class LK_OCMD_HA_Service : BaseService<LK_OCMD_HA> { }
    public class LK_TCMD_HA_Service : BaseService<LK_TCMD_HA> { }
    public class LK_HCMD_HA_Service : BaseService<LK_HCMD_HA> { }
    /// <summary>
    /// LU_OP_VB rows are filtered by COMPANY_ID when they are bound into pick lists, as the tests
    /// show.
    /// </summary>
    public class LU_OP_VB_Service : BaseService<LU_OP_VB> { }
    public class LU_OP_ST_Service : BaseService<LU_OP_ST> { }
    public class LU_OP_TY_Service : BaseService<LU_OP_TY> { }
    public class LU_OP_RO_Service : BaseService<LU_OP_RO> { }
    public class LK_EQ_TY_ST_Service : BaseService<LK_EQ_TY_ST> { }
    public class LK_EQ_ES_Service : BaseService<LK_EQ_ES> { }
    public class LK_ES_ES_Service : BaseService<LK_ES_ES> { }
    public class LK_EQ_TY_VB_Service : BaseService<LK_EQ_TY_VB> { }
    public class LK_OP_TY_EQ_Service : BaseService<LK_OP_TY_EQ> { }
    public class LU_CMD_HA_Service : BaseService<LU_CMD_HA> { }
    public class LK_EQ_ST_Service : BaseService<LK_EQ_ST> { }
}
