/*
 * Declares LogBiz, a public class with no members.
 */
using System.Transactions;

using calrivan.tools;
using calrivan.entity.manage;
using calrivan.model.framework;
using calrivan.entity.framework;

namespace calrivan.model.manage
{
    public class LogBiz
    {
    }
}
