/*
 * Supplies home-page data: a user's pending-task counts from a stored procedure, and avatar URLs.
 * When no uploaded picture exists on disk, the avatar methods fall back to built-in default
 * images. They build a path under the current enterprise's upload folder and test it against the
 * site's physical root. They return either that path made root-relative or a fallback.
 */
using calrivan.entity.framework;
using calrivan.entity.hr;
using calrivan.tools;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Web;

namespace calrivan.model.framework
{
    public static class HomeBiz
    {
        /// <summary>
        /// 获取用户待办任务数量
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static OperateResult GetUserTaskCount(int userId)
        {
            OperateResult result = new OperateResult { };
            try
            {
                using (EntityFrameworkContainer ef = new EntityFrameworkContainer())
                {
                    // The procedure's first row supplies one column per kind of count; only that
                    // row is read.
                    var dt = ef.Database.SqlQueryForDataTable(@"proGetUserTaskCount @userId"
                        , new SqlParameter("@userId", userId)
                        );
                    // An empty result is reported as an error whose message carries the procedure
                    // call and the user id.
                    if (dt.Rows.Count == 0)
                    {
                        result.HasError = true;
                        result.Message = "[proGetUserTaskCount " + userId + "]未查询到数据";
                        return result;
                    }
                    var r = dt.Rows[0];
                    foreach (System.Data.DataColumn column in dt.Columns)
                    {
                        string name = column.ColumnName;
                        int i = 0;
                        // NULL becomes 0, and any other value is unboxed as int. A column of
                        // another type throws InvalidCastException, which the catch turns into an
                        // error result.
                        if (r[name] == DBNull.Value) i = 0;
                        else i = (int)r[name];
                        result.PutValue(name, i);
                    }
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 取得头像文件路径
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="sex"></param>
        /// <returns></returns>
        public static string PhotoUrl(long userid, string sex = "男")
        {
            // Example: enterprise code E1 and user 42 give UploadFiles/E1/UserImage/42/User.jpg.
            string filePath = string.Format("UploadFiles/{0}/UserImage/{1}", WebSite.CurrentEnterpriseCode, userid) + "/User.jpg";
            // Existence is checked on the physical file under the site root.
            if (!FileOperate.IsExistFile(Path.Combine(WebSite.WebPhysicalPath, filePath)))
            {
                //默认
                filePath = "/Content/DefaultImg/DefaultMan.png";
            }
            else
            {
                // The leading slash makes the path site-root relative; the default path above
                // already has one.
                filePath = "/" + filePath;
            }
            return filePath;
        }

        /// <summary>
        /// 取得头像文件路径
        /// </summary>
        /// <param name="state"></param>
        /// <param name="Size"></param>
        /// <returns></returns>
        public static string LoginImageUrl(UserState state, int Size = 0)
        {
            // Size picks a resized copy: Size 64 looks for User_64.jpg, and Size 0 looks for
            // User.jpg.
            string filePath = string.Format("UploadFiles/{0}/UserImage/{1}", WebSite.CurrentEnterpriseCode, state.User.UserId) + "/User";

            if (Size != 0) filePath += "_" + Size + ".jpg";
            else filePath += ".jpg";

            if (!FileOperate.IsExistFile(Path.Combine(WebSite.WebPhysicalPath, filePath)))
            {
                // For QQ logins the stored QQImage value is returned unchanged, without a size
                // suffix.
                if (state.IsQQLogin)
                {
                    filePath = state.QQImage;
                }
                else
                {
                    //默认
                    filePath = "/Content/DefaultImg/DefaultMan";
                    // Only an exact "女" picks the woman image; any other or null UserSex keeps the
                    // man image.
                    if (state.User.UserSex == "女")
                    {
                        filePath = "/Content/DefaultImg/DefaultWoman";
                    }

                    // The default gets the same size suffix but a .png extension; for example,
                    // Size 64 gives /Content/DefaultImg/DefaultMan_64.png.
                    if (Size != 0) filePath += "_" + Size + ".png";
                    else filePath += ".png";
                }
            }
            else
            {
                filePath = "/" + filePath;
            }
            return filePath;
        }
    }
}
