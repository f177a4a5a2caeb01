/*
 * Declares the one operation behind AccountApply.Instance: saving an account application and
 * reporting the outcome as an OperateResult.
 */
using System.Transactions;

using calrivan.tools;
using calrivan.entity.manage;
using calrivan.model.framework;
using calrivan.entity.framework;

namespace calrivan.model.manage
{
    /// <summary>
    /// 账号申请时可提供的业务逻辑
    /// </summary>
    public interface IAccountApply
    {
        OperateResult SaveAccountApply(MngAccountApply apply);
    }
}
