/*
 * Reads and writes HgOperateLog entries that record who did an operation, on which table and key
 * value, from which URL and IP. CreateOperateLog only builds an entry, so a caller can add it to
 * its own context and save it with its own changes. SubmitCreateOperateLog saves one at once in a
 * separate context. Both take the URL and IP from WebSite.CurrentHttpContext, so they belong to
 * request handling.
 */
using System;
using System.Data.Common;
using System.Linq;
using System.Web;
using calrivan.entity.framework;
using calrivan.control;
using calrivan.tools;

namespace calrivan.model.framework
{
    public class OperateLogBiz
    {
        /// <summary>
        /// 根据操作日志条件分页返回操作日志
        /// </summary>
        /// <param name="searchEntry">查询内容实体</param>
        /// <param name="pageIndex">目录索引</param>
        /// <param name="pageSize">每页大小</param>
        /// <returns></returns>
        public static PagedList<HgOperateLog> GetOperateLogViewByPaging(System.Linq.Expressions.Expression<Func<HgOperateLog, bool>> searchEntry, int pageIndex, int pageSize = 10)
        {
            // Orders by LogId descending, newest first, before the optional filter is applied;
            // pageIndex and pageSize go to ToPagedList unchanged.
            using (EntityFrameworkContainer db = new EntityFrameworkContainer())
            {
                var logs = db.HgOperateLog.OrderByDescending(l => l.LogId).AsQueryable();
                //构造一个查询表达式
                if (searchEntry != null)
                    logs = logs.Where(searchEntry);

                return logs.ToPagedList(pageIndex, pageSize);
            }
        }

        /// <summary>
        /// 创建一个操作日志
        /// </summary>
        /// <param name="userId">操作的用户编号</param>
        /// <param name="creator">操作者姓名</param>
        /// <param name="operateTitle">操作标题</param>
        /// <param name="permissionCode">当前操作的权限码（如果为空字符串则表示没找到操作的对应权限码）</param>
        /// <param name="keyValaue">表中操作内容的标记值</param>
        /// <param name="contentTable">操作的内容是存储于哪张表中，即表名</param>
        /// <param name="context">操作标题，用于构造初始化操作日志中内容的标题</param>
        /// <returns></returns>
        public static HgOperateLog CreateOperateLog(int userId, string creator, string operateTitle,string permissionCode, string keyValaue, string contentTable,string context)
        {
            // Not saved here. Nothing is stored until the caller adds the entry to a context and
            // calls SaveChanges, as SaveNotifyTypeObject does.
            HgOperateLog log = new HgOperateLog()
            {
                ContentTable = contentTable,
                Context = context,
                CreateTime = DateTime.Now,
                OperateTitle = operateTitle,
                PermissionCode = permissionCode,
                PrimaryKeyValue = keyValaue,
                UserId = userId,
                Creator = creator,
                URL = WebSite.CurrentHttpContext.Request.Url.ToString(),
                IPAddress = WebSite.CurrentHttpContext.Request.UserHostAddress
            };
            return log;
        }

        /// <summary>
        /// 创建一个操作日志
        /// </summary>
        /// <param name="userId">操作的用户编号</param>
        /// <param name="creator">操作者姓名</param>
        /// <param name="operateTitle">操作标题</param>
        /// <param name="permissionCode">当前操作的权限码（如果为空字符串则表示没找到操作的对应权限码）</param>
        /// <param name="keyValaue">表中操作内容的标记值</param>
        /// <param name="contentTable">操作的内容是存储于哪张表中，即表名</param>
        /// <param name="context">操作标题，用于构造初始化操作日志中内容的标题</param>
        public static void SubmitCreateOperateLog(int userId, string creator, string operateTitle, string permissionCode, string keyValaue, string contentTable, string context = "")
        {
            // Uses its own context and SaveChanges, so the log is written at once and separately
            // from any changes the caller is still holding in another context.
            using (EntityFrameworkContainer db = new EntityFrameworkContainer())
            {
                HgOperateLog log = new HgOperateLog()
                {
                    ContentTable = contentTable,
                    Context = context,
                    CreateTime = DateTime.Now,
                    OperateTitle = operateTitle,
                    PermissionCode = permissionCode,
                    PrimaryKeyValue = keyValaue,
                    UserId = userId,
                    Creator = creator,
                    URL = WebSite.CurrentHttpContext.Request.Url.ToString(),
                    IPAddress = WebSite.CurrentHttpContext.Request.UserHostAddress
                };

                db.HgOperateLog.Add(log);
                db.SaveChanges();
            }
        }
    }
}
