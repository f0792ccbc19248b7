/*
 * Provides one data service per entity on top of BaseService. Most add nothing of their own, and
 * three add lookups for a device, a state description and the users of some groups. Every lookup
 * is limited to a single company.
 */
using System.Collections.Generic;
using System.Linq;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.ORM.OpenAccess;

namespace BrateRex.Qx.Module.Common.Service
{
    public class CM_EQ_MA_Service : BaseService<CM_EQ_MA>
    {
        /// <summary>The device of that number in that company; null when there is none.</summary>
        public CM_EQ_MA GetOne(string eqNo, string companyId)
        {
            // Both the number and the company must match, so a device with the same number in
            // another company is not returned.
            return GetOne(o => o.EQ_MA_NO_P == eqNo && o.COMPANY_ID == companyId);
        }
    }
    public class LU_GN_ST_Service : BaseService<LU_GN_ST>
    {
        /// <summary>The description of an equipment state of the company; "" when there is none.</summary>
        public string GetEQ_ST_DE(string stateId, string companyId)
        {
            // Only "PE_Equipment" states are searched, and the number is compared as text: stateId
            // "2" matches state 2, but "02" does not.
            LU_GN_ST state = GetOne(o => o.GN_ST_EN == "PE_Equipment" && o.SYS_ID == companyId && o.GN_ST_ST_P.ToString() == stateId);
            return state == null ? "" : state.GN_ST_DE;
        }
    }
    public class T_OPTIONSCENTRAL_Service : BaseService<T_OPTIONSCENTRAL> { }
    public class LU_SA_ZY_Service : BaseService<LU_SA_ZY> { }
    public class LU_US_DE_Service : BaseService<LU_US_DE> { }
    public class C_USER_Service : BaseService<C_USER>
    {
        /// <summary>The users of the company who belong to any of the given user groups (LK_US_GR).</summary>
        public IList<C_USER> GetUserListByGroups(decimal[] groupIds, string companyId)
        {
            // Group ids are turned into text to compare with US_GR_GR_ID, so a decimal that
            // carries a scale, such as 3.0m, becomes "3.0" and matches only that text.
            List<string> groups = groupIds.Select(g => g.ToString()).ToList();
            List<string> users = new BaseService<LK_US_GR>().GetList(o => groups.Contains(o.US_GR_GR_ID) && o.COMPANYID == companyId)
                .Select(o => o.US_GR_US_ID).ToList();
            // Users are matched by US_CODE within the same company; an empty groupIds yields no
            // group members and so an empty list.
            return GetList(o => users.Contains(o.US_CODE) && o.US_COMPANY == companyId);
        }
    }
    public class LU_SA_JZ_Service : BaseService<LU_SA_JZ> { }
    public class C_TYPE_Service : BaseService<C_TYPE> { }
    public class LK_US_ST_Service : BaseService<LK_US_ST> { }
    public class LK_US_ZY_Service : BaseService<LK_US_ZY> { }
    public class LU_PE_RO_Service : BaseService<LU_PE_RO> { }
    public class LK_GR_ST_Service : BaseService<LK_GR_ST> { }
    public class CM_EQ_TY_Service : BaseService<CM_EQ_TY> { }
    public class PA_EQSTATUS_Service : BaseService<PA_EQSTATUS> { }
}
