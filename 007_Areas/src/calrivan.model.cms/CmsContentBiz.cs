/*
 * Shared plumbing for the content-management services. It builds paged queries by appending
 * SQLQuery conditions, writes body files and copies image attachments into an article's folder,
 * and writes operation logs. Save and Delete wrap a callback in its own EntityCmsContainer. Both
 * turn any exception into a failed OperateResult carrying the innermost exception's message. Save
 * checks a required value first. Delete removes the row and commits before calling back, so the
 * callback's file cleanup and logging only run once the row is gone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using calrivan.control;
using calrivan.entity.cms;
using calrivan.entity.framework;
using calrivan.model.framework;
using calrivan.tools;

namespace calrivan.model.cms
{
    /// <summary>
    /// 内容管理公用：分页查询、正文文件（.shtml）与图片附件、操作日志
    /// </summary>
    internal static class CmsContentBiz
    {
        /// <summary>
        /// 按条件分页查询（条件以 and 连接）
        /// </summary>
        public static PagedList<T> GetByPaging<T>(string sql, ICollection<SQLQuery> filter, string orderBy, int pageIndex, int pageSize)
        {
            var sb = new StringBuilder(sql);
            if (filter != null)
            {
                bool first = true;
                foreach (SQLQuery query in filter)
                {
                    // The first condition is prefixed with " where " and the rest with " and ".
                    // For example, conditions a and b give "sql where a and b". A null or empty
                    // filter leaves the SQL unchanged.
                    sb.Append(first ? " where " : " and ").Append(query.ToString());
                    first = false;
                }
            }
            using (var context = new EntityCmsContainer())
            {
                // The composed SQL, the order and the page are passed to ProcedurePager on the
                // current enterprise's database, and the context is disposed once the page is
                // returned.
                return context.Database.ProcedurePager<T>(sb.ToString(), orderBy, pageIndex, pageSize);
            }
        }

        /// <summary>
        /// 保存正文文件（UTF-8）
        /// </summary>
        public static void SaveContent(string filePath, string content)
        {
            // Null content writes an empty file.
            FileOperate.CreateFile(filePath, Encoding.UTF8.GetBytes(content ?? ""));
        }

        /// <summary>
        /// 把图片（站点内的网址）复制到附件目录，返回文件名；网址为空返回空串
        /// </summary>
        public static string SaveImage(string appPath, string src, string attachPath)
        {
            if (string.IsNullOrWhiteSpace(src))
                return "";
            // The query string is cut off first, so "/UploadFiles/x/a.jpg?v=2" gives "a.jpg".
            string fileName = Path.GetFileName(src.Split('?')[0]);
            string source = Path.Combine(appPath, FileOperate.FormatUrlToPath(src.Split('?')[0]));
            string target = Path.Combine(attachPath.Replace('\\', '/'), fileName);
            // Copies only when the source exists and is not already the target file, such as when
            // an article is re-saved with its own image. The file name is returned either way.
            if (FileOperate.IsExistFile(source) && Path.GetFullPath(source) != Path.GetFullPath(target))
                FileOperate.CreateFile(target, File.ReadAllBytes(source));
            return fileName;
        }

        /// <summary>
        /// 保存一条内容：名称（value）为空时答复 key 的错误 message，否则在数据库上下文中保存，save 答复的值作为结果对象
        /// </summary>
        public static OperateResult Save(string value, string key, string message, Func<EntityCmsContainer, object> save)
        {
            OperateResult result = new OperateResult();
            if (string.IsNullOrWhiteSpace(value))
            {
                result.HasError = true;
                // The error goes into MapData under the field key, so the message can be shown
                // beside that field; Message stays empty.
                result.PutValue(key, message);
                return result;
            }
            try
            {
                using (EntityCmsContainer context = new EntityCmsContainer())
                {
                    result.ResultObject = save(context);
                }
            }
            catch (Exception ex)
            {
                // Replaces the whole result, so any partial ResultObject is lost.
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 删除一条内容（不存在时答复“未发现编号为[id]的{name}”），之后执行 deleted（删除其文件、写日志）
        /// </summary>
        public static OperateResult Delete<T>(int id, string name, Action<T> deleted) where T : class
        {
            OperateResult result = new OperateResult();
            try
            {
                using (EntityCmsContainer context = new EntityCmsContainer())
                {
                    // Looks up the entity by its primary key.
                    T entity = context.Set<T>().Find(id);
                    if (entity == null)
                    {
                        result.HasError = true;
                        result.Message = string.Format("未发现编号为[{0}]的{1}", id, name);
                        return result;
                    }
                    context.Set<T>().Remove(entity);
                    context.SaveChanges();
                    // Runs after SaveChanges, so a failure here leaves the row deleted but still
                    // reports an error result.
                    deleted(entity);
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 写操作日志
        /// </summary>
        public static void Log(UserState userOperator, string title, object key, string table)
        {
            // The permission is looked up from the operator's current controller and action; none
            // found gives an empty permission code. key must not be null.
            HgPermission permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
            OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, title, permission == null ? "" : permission.PermissionCode, key.ToString(), table);
        }
    }
}
