/*
 * Gives SA_PE_LI a BaseService subclass with no members of its own.
 */
using BrateRex.Qx.ORM.OpenAccess;
using BrateRex.Qx.Permit.Domain;

namespace BrateRex.Qx.Permit.Serivce
{
    public class SA_PE_LI_Service : BaseService<SA_PE_LI> { }
}
