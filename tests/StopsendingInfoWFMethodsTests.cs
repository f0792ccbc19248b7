using BrateRex.Qx.OperTicket.Domain;
using BrateRex.Qx.OperTicket.HelperInfo;
using BrateRex.Qx.OperTicket.Service;
using Xunit;

namespace BrateRex.Qx.OperTicket.Tests
{
    public class StopsendingInfoWFMethodsTests
    {
        [Fact]
        public void S5_department_for_the_next_node()
        {
            Site.Run(() =>
            {
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP1", COMPANY_ID = "C01", OP_SH_SYS = 12 });
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP2", COMPANY_ID = "C01" });

                var wf = new StopsendingInfoWFMethods();
                Assert.Equal("12", wf.ShowNextNodeBySharedSys("PE_Stopsending", "OP_SH_SYS", "C01", "OP1"));
                Assert.Equal("0", wf.ShowNextNodeBySharedSys("PE_Stopsending", "OP_SH_SYS", "C01", "OP2"));
                Assert.Equal("", wf.ShowNextNodeBySharedSys("PE_Stopsending", "OP_SH_SYS", "C01", "OP3"));
                Assert.Equal("", wf.ShowNextNodeBySharedSys("PE_Stopsending", "OP_SH_SYS", "C01", null));
            });
        }

        [Fact]
        public void S3_assign_people()
        {
            Site.Run(() =>
            {
                new OP_OP_TK_Service().Add(new OP_OP_TK { OP_OP_ID = "OP1", COMPANY_ID = "C01" });
                var wf = new StopsendingInfoWFMethods();
                Assert.Equal("", wf.UpdateZZ("OP1", "C01", "U1"));
                Assert.Equal("", wf.UpdateCMDUser("OP1", "C01", "U2"));
                OP_OP_TK ticket = new OP_OP_TK_Service().GetOne(o => o.OP_OP_ID == "OP1");
                Assert.Equal("U1|U2", ticket.OP_AU_ID + "|" + ticket.OP_FL_ID);
                Assert.Equal("单据OP9不存在", wf.UpdateZZ("OP9", "C01", "U1"));
                Assert.Equal("", wf.UpdateCMDUser("OP9", "C01", "U1"));
                Assert.Equal("单据号不能为空", wf.UpdateZZ("", "C01", "U1"));
            });
        }
    }
}
