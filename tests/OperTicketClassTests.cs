using BrateRex.Qx.JSA.Domain;
using BrateRex.Qx.JSA.Service;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.Module.Common.Service;
using BrateRex.Qx.OperTicket.HelperInfo;
using Xunit;

namespace BrateRex.Qx.OperTicket.Tests
{
    public class OperTicketClassTests
    {
        [Fact]
        public void C11_delete_hazard_library_entries_with_their_children()
        {
            Site.Run(() =>
            {
                new LU_HA_GP_Service().Add(new LU_HA_GP { HA_GP_NO = "G1", COMPANY_ID = "C01" });
                new HA_HA_HA_Service().Add(new HA_HA_HA { HA_HA_NO = "H1", HA_GP_NO = "G1", COMPANY_ID = "C01" });
                new HA_HA_HA_Service().Add(new HA_HA_HA { HA_HA_NO = "H2", HA_GP_NO = "G2", COMPANY_ID = "C01" });
                new HA_HA_CT_Service().Add(new HA_HA_CT { HA_CT_NO = "CT1", HA_HA_NO = "H1", COMPANY_ID = "C01" });
                new HA_HA_CT_Service().Add(new HA_HA_CT { HA_CT_NO = "CT2", HA_HA_NO = "H2", COMPANY_ID = "C01" });
                new HA_HA_CT_Service().Add(new HA_HA_CT { HA_CT_NO = "CT3", HA_HA_NO = "H2", COMPANY_ID = "C01" });

                var helper = new OperTicketClass();
                Assert.Equal("", helper.DeleteCT("CT3", "C01"));
                Assert.Equal(new[] { "CT1", "CT2" }, System.Linq.Enumerable.Select(new HA_HA_CT_Service().GetList(o => true), o => o.HA_CT_NO));
                Assert.Equal("", helper.DeleteTY("G1", "C01"));
                Assert.Null(new LU_HA_GP_Service().GetOne(o => o.HA_GP_NO == "G1"));
                Assert.Null(new HA_HA_HA_Service().GetOne(o => o.HA_HA_NO == "H1"));
                Assert.Null(new HA_HA_CT_Service().GetOne(o => o.HA_CT_NO == "CT1"));
                Assert.Equal("", helper.DeleteHA("H2", "C01"));
                Assert.Equal(0, new HA_HA_CT_Service().GetCount(o => true));
                Assert.Equal(0, new HA_HA_HA_Service().GetCount(o => true));
            });
        }

        [Fact]
        public void C12_state_description()
        {
            Site.Run(() =>
            {
                new LU_GN_ST_Service().Add(new LU_GN_ST { SYS_ID = "C01", GN_ST_EN = "PE_Equipment", GN_ST_ST_P = 1, GN_ST_DE = "运行", DELETEFLAG = 0 });
                new LU_GN_ST_Service().Add(new LU_GN_ST { SYS_ID = "C01", GN_ST_EN = "PE_Equipment", GN_ST_ST_P = 2, GN_ST_DE = "旧检修", DELETEFLAG = 1 });

                var helper = new OperTicketClass();
                Assert.Equal("运行", helper.GetOP_EQ_ST_One("1", "C01", "PE_Equipment").GN_ST_DE);
                Assert.Null(helper.GetOP_EQ_ST_One("2", "C01", "PE_Equipment"));
                Assert.Null(helper.GetOP_EQ_ST_One("", "C01", "PE_Equipment").GN_ST_DE);
            });
        }
    }
}
