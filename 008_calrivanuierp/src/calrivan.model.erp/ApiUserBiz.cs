/*
 * Works out which active sales-platform accounts a user may work with, narrows account hash codes
 * sent by a page to that set, and loads one account by hash code or by id. Administrators see
 * every active account. Other users see an account when ",id," occurs inside its AuthorizeUserIds.
 * FilterOwnedHashCodes reuses GetCurrentApiUserList, so both apply the same rule, and each method
 * opens and disposes its own EntityErpContainer.
 */
using System.Collections.Generic;
using System.Linq;
using calrivan.entity.erp;
using calrivan.model.framework;

namespace calrivan.model.erp
{
    /// <summary>
    /// 销售平台账号
    /// </summary>
    public partial class ApiUserBiz
    {
        /// <summary>
        /// 当前用户可查看的启用账号：管理员为全部账号，其他用户为授权给他的账号（AuthorizeUserIds 含其用户编号）
        /// </summary>
        public static List<ErpApiUser> GetCurrentApiUserList(UserState user)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                var list = db.ErpApiUser.Where(a => a.IsActive);
                if (!user.User.IsAdmin)
                {
                    // Wrapping the id in commas makes user 1 match ",1,3," but not ",12,", so an
                    // id is found only where the stored list has a comma on both sides of it.
                    string userId = "," + user.User.UserId + ",";
                    list = list.Where(a => a.AuthorizeUserIds.Contains(userId));
                }
                return list.OrderBy(a => a.ApiUserId).ToList();
            }
        }

        /// <summary>
        /// 页面提交的账号（UserHashCode）：管理员原样返回，其他用户只保留自己可查看的账号，一个也没有时为 "0"（查不到数据）
        /// </summary>
        public static string[] FilterOwnedHashCodes(UserState user, string[] hashCodes)
        {
            if (user.User.IsAdmin)
                return hashCodes;
            List<string> ownedCodes = GetCurrentApiUserList(user).Select(a => a.UserHashCode.ToString()).ToList();
            // Example: submitted {"5","7"} with only account 7 owned gives {"7"}. With none owned,
            // DefaultIfEmpty yields {"0"}, so the caller still gets a non-empty list.
            return hashCodes.Where(h => ownedCodes.Contains(h)).DefaultIfEmpty("0").ToArray();
        }

        public static ErpApiUser GetApiUserByUserHashCode(long userHashCode)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                return db.ErpApiUser.FirstOrDefault(a => a.UserHashCode == userHashCode);
            }
        }

        public static ErpApiUser GetApiUserById(int apiUserId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                return db.ErpApiUser.Find(apiUserId);
            }
        }
    }
}
