/*
 * Data services for the IsoCert entities. Only LK_IC_IS_Service changes behaviour: it narrows
 * every read (GetOne, GetCount, paging and Delete(where) all go through GetList) to rows tied to
 * one company through SA_SA_IC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.ORM.OpenAccess;

namespace BrateRex.Qx.IsoCert.Service
{
    public class SA_IS_PO_Service : BaseService<SA_IS_PO> { }
    /// <summary>The isolation links of one company's isolation cards.</summary>
    public class LK_IC_IS_Service : BaseService<LK_IC_IS>
    {
        private readonly string companyId;

        public LK_IC_IS_Service(string companyId) { this.companyId = companyId; }

        /// <summary>The matching links whose card (SA_SA_IC) is of the company.</summary>
        public override IList<LK_IC_IS> GetList(Expression<Func<LK_IC_IS, bool>> where)
        {
            // Loads this company's SA_IC_NO_P values first, then keeps the base matches whose
            // IC_IS_IC_NO is among them. Having no parameterless constructor, this service cannot
            // be held by SC<T>.
            List<string> cards = new SA_SA_IC_Service().GetList(c => c.COMPANY_ID == companyId).Select(c => c.SA_IC_NO_P).ToList();
            return base.GetList(where).Where(o => cards.Contains(o.IC_IS_IC_NO)).ToList();
        }
    }
    public class SA_SA_IC_Service : BaseService<SA_SA_IC> { }
}
