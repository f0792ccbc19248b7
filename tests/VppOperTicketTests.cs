using System.Collections.Generic;
using System.Linq;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.Module.Common.Service;
using BrateRex.Qx.OperTicket.Domain;
using BrateRex.Qx.OperTicket.HelperInfo;
using BrateRex.Qx.OperTicket.Service;
using BrateRex.Qx.VPP.Domain;
using Xunit;

namespace BrateRex.Qx.OperTicket.Tests
{
    /// <summary>The jobs of VppOperTicket, called as the VPP control calls them: through IVPPQuery.</summary>
    public class VppOperTicketTests
    {
        [Fact]
        public void V10_counts_per_equipment_and_ticket_states()
        {
            Site.Run(() =>
            {
                new T_OPTIONSCENTRAL_Service().Add(new T_OPTIONSCENTRAL { COMPANYID = "C01", STRGROUP = "OperTicket", STROPTION = "Executing", STRVALUE = "5" });
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP1", COMPANY_ID = "C01", OP_ST_ID = 5, OP_OP_TY = 0 });
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP2", COMPANY_ID = "C01", OP_ST_ID = 3, OP_OP_TY = 0 });
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP3", COMPANY_ID = "C01", OP_ST_ID = 5, OP_OP_TY = 1 });
                Plant.Step("OP1", "A", 1, "QF1", "1", "2");
                Plant.Step("OP1", "B", 2, "QF1", "2", "1");
                Plant.Step("OP1", "C", 3, "QS1", "1", "2");
                Plant.Step("OP2", "D", 1, "QF1", "1", "2");
                Plant.Step("OP3", "E", 1, "QF1", "1", "2");
                IVPPQuery vpp = new VppOperTicket();
                var elements = new List<VPPElement>();

                Dictionary<string, int> executing = vpp.GetEqDynamicsCount(null, null, null, "C01", null, ref elements);
                Assert.Equal("QF1=2,QS1=1", string.Join(",", executing.OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value)));
                Dictionary<string, int> given = vpp.GetEqDynamicsCount("3,5", null, null, "C01", null, ref elements);
                Assert.Equal("QF1=3,QS1=1", string.Join(",", given.OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value)));

                new LK_GR_ST_Service().Add(new LK_GR_ST { COMPANYID = "C01", GN_ST_EN = "PE_OperTicket", GN_ST_ST_P = "5", GR_NM = "执行中", GR_ST_ID = 2 });
                new LK_GR_ST_Service().Add(new LK_GR_ST { COMPANYID = "C01", GN_ST_EN = "PE_OperTicket", GN_ST_ST_P = "1", GR_NM = "编辑", GR_ST_ID = 1 });
                Assert.Equal("1=编辑,5=执行中", string.Join(",", vpp.GetStates("C01").Select(s => s.Key + "=" + s.Value)));
            });
        }
    }
}
