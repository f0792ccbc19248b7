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
    }
}
