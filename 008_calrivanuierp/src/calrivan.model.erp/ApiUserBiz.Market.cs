/*
 * Returns the active accounts of one sales platform, ordered by account id. The list is
 * materialized before the context is disposed.
 */
using System.Collections.Generic;
using System.Linq;
using calrivan.entity.erp;

namespace calrivan.model.erp
{
    public partial class ApiUserBiz
    {
        /// <summary>
        /// 一个销售平台的启用账号
        /// </summary>
        public static List<ErpApiUser> GetAPIUserListByType(string platform)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                return db.ErpApiUser.Where(a => a.UserFrom == platform && a.IsActive).OrderBy(a => a.ApiUserId).ToList();
            }
        }
    }
}
