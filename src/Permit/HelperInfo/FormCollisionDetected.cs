using System;

namespace BrateRex.Qx.Permit.HelperInfo
{
    public class FormCollisionDetected
    {
        public string OP_TK_CDetected(string billNo, int mode)
        {
            throw new NotImplementedException();
        }
    }
}
