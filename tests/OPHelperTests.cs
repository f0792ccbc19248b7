using System.Linq;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.Module.Common.Service;
using BrateRex.Qx.OperTicket.Domain;
using BrateRex.Qx.OperTicket.HelperInfo;
using BrateRex.Qx.OperTicket.Service;
using BrateRex.Qx.VPP.Domain;
using BrateRex.Qx.VPP.Service;
using Telerik.Web.UI;
using Xunit;

namespace BrateRex.Qx.OperTicket.Tests
{
    public class OPHelperTests
    {
        private static string[] Texts(RadComboBox box)
        {
            return box.Items.Select(i => i.Text).ToArray();
        }

        [Fact]
        public void O1_pick_lists_of_the_company()
        {
            Site.Run(() =>
            {
                new LU_OP_VB_Service().Add(new LU_OP_VB { OP_VB_ID = "VB1", OP_VB_NM = "拉开", COMPANY_ID = "C01" });
                new LU_OP_VB_Service().Add(new LU_OP_VB { OP_VB_ID = "VB9", OP_VB_NM = "其他公司", COMPANY_ID = "C02" });
                new CM_EQ_TY_Service().Add(new CM_EQ_TY { EQ_TY_TY_P = "KG", EQ_TY_DE = "开关", COMPANY_ID = "C01", DELETEFLAG = 0 });
                new CM_EQ_TY_Service().Add(new CM_EQ_TY { EQ_TY_TY_P = "OLD", EQ_TY_DE = "已删除", COMPANY_ID = "C01", DELETEFLAG = 1 });
                new LU_OP_ST_Service().Add(new LU_OP_ST { OP_ST_ID = "2", OP_ST_NM = "执行", COMPANY_ID = "C01", OP_ST_OR = 2 });
                new LU_OP_ST_Service().Add(new LU_OP_ST { OP_ST_ID = "1", OP_ST_NM = "编辑", COMPANY_ID = "C01", OP_ST_OR = 1 });
                new LU_OP_RO_Service().Add(new LU_OP_RO { OP_RO_ID = "RO1", OP_RO_DE = "值长", COMPANYID = "C01" });

                var vb = new RadComboBox();
                OPHelper.BindOP_VB(vb, false, "C01");
                Assert.Equal(new[] { "拉开" }, Texts(vb));
                Assert.Equal("VB1", vb.Items[0].Value);
                var ty = new RadComboBox();
                OPHelper.BindEQ_TY(ty, true, "C01");
                Assert.Equal(new[] { "(无)", "开关" }, Texts(ty));
                Assert.Null(ty.Items[0].Value);
                var st = new RadComboBox();
                new OPHelper().BindCMD_ST(st, true, "C01");
                Assert.Equal(new[] { "(无)", "编辑", "执行" }, Texts(st));
                var ro = new RadComboBox();
                OPHelper.BindOP_RO(ro, false, "C01");
                Assert.Equal("RO1", ro.Items.Single().Value);
            });
        }
    }
}
