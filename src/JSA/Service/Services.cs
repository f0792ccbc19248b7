/*
 * Gives each JSA entity a data service that inherits BaseService's behaviour unchanged:
 * whole-table reads filtered in memory, writes saved one row at a time by key, and a table created
 * on first use. Each has a parameterless constructor, so SC<T> can hold any of them.
 */
using BrateRex.Qx.JSA.Domain;
using BrateRex.Qx.ORM.OpenAccess;

namespace BrateRex.Qx.JSA.Service
{
    public class HA_HA_CT_Service : BaseService<HA_HA_CT> { }
    public class HA_HA_HA_Service : BaseService<HA_HA_HA> { }
    public class LU_HA_GP_Service : BaseService<LU_HA_GP> { }
    public class RA_RA_RA_Service : BaseService<RA_RA_RA> { }
    public class RA_TP_RA_Service : BaseService<RA_TP_RA> { }
    public class LK_RA_TP_EQ_Service : BaseService<LK_RA_TP_EQ> { }
    public class LK_RA_TP_ST_Service : BaseService<LK_RA_TP_ST> { }
    public class LK_RA_TP_HA_Service : BaseService<LK_RA_TP_HA> { }
    public class LK_RA_TP_CT_Service : BaseService<LK_RA_TP_CT> { }
    public class LK_RA_EQ_Service : BaseService<LK_RA_EQ> { }
    public class LK_RA_ST_Service : BaseService<LK_RA_ST> { }
    public class LK_RA_HA_Service : BaseService<LK_RA_HA> { }
    public class LK_RA_CT_Service : BaseService<LK_RA_CT> { }
    public class LK_RA_PN_Service : BaseService<LK_RA_PN> { }
}
