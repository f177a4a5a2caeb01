/*
 * Turns an exception into a failed OperateResult, walking InnerException down to the deepest
 * exception so that its message is the one reported.
 */
using System;

namespace Utiliy
{
    public static class OperateResultExtend
    {
        public static OperateResult ToOperateResult(this Exception ex)
        {
            while (true)
            {
                if (ex.InnerException != null)
                    ex = ex.InnerException;
                else
                    break;
            }
            return new OperateResult() { HasError=true,Message=ex.Message};
        }
    }
}
