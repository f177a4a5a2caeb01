/*
 * Handles enterprise records in the management database: querying them, saving and deleting them,
 * setting which apps each one has, sending each one a notification mail, creating and seeding a
 * separate business database per enterprise, and recording rental payments. Every operation opens
 * its own EntityManageContainer. Write operations follow the same pattern: validate the input,
 * save, clear the enterprise's cache entry, and then write an operation log. Database creation
 * runs SQL script files statement by statement, splitting them with ReadNextStatementFromStream.
 * When an enterprise is in use and has a database, its active HgTask rows are handed to TaskBiz;
 * otherwise its tasks are cleared.
 */
using calrivan.entity.framework;
using calrivan.entity.manage;
using calrivan.model.framework;
using calrivan.tools;
using calrivan.control;
using System;
using System.Collections;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.IO;

namespace calrivan.model.manage
{
    /// <summary>
    /// Holds only static methods and no state. Methods that take a UserState read its User,
    /// Controller and Action for logging, so they need a complete operator.
    /// CreateEnterpriseDatabase is the one method that also accepts null. Most write methods wrap
    /// their work in try/catch and turn any exception into the returned OperateResult through
    /// ToOperateResult.
    /// </summary>
    public class EnterpriseBiz
    {
        #region 查询
        /// <summary>
        /// 获取企业视图(分页)
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        public static PagedList<EnterpriseViewEntity> GetEnterpriseViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            // The SQL is built as text and handed to ProcedurePager together with a separate
            // order-by clause. The query therefore carries no ORDER BY of its own.
            using (EntityManageContainer context = new EntityManageContainer())
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("select MngEnterprise.* ,HgCatalog.CatalogName,HgCatalog.CatalogIdPath");
                sb.Append(" from MngEnterprise");
                sb.Append(" left join HgCatalog on MngEnterprise.CatalogId = HgCatalog.CatalogId");

                // Each SQLQuery is appended through its ToString() output, joined by "where" for
                // the first item and "and" for the rest. For example, the filters [A, B] produce "
                // where A and B". A null filter and an empty filter both leave the query without a
                // WHERE clause.
                if (filter != null)
                {
                    bool first = true;
                    foreach (SQLQuery cf in filter)
                    {
                        if (first) sb.Append(" where ").Append(cf.ToString());
                        else sb.Append(" and ").Append(cf.ToString());
                        first = false;
                    }
                }
                // Paging sorts by EnterpriseId descending, so the highest IDs appear on page 1.
                string orderby = "EnterpriseId desc";
                return context.Database.ProcedurePager<EnterpriseViewEntity>(sb.ToString(), orderby, pageIndex, pageSize);
            }
        }

        /// <summary>
        /// 获取企业视图
        /// </summary>
        /// <param name="filter"></param>
        public static List<EnterpriseViewEntity> GetEnterpriseList(ICollection<SQLQuery> filter)
        {
            // Uses the same SELECT and join as the paged query, but with no paging and no sort.
            // The database returns rows in whatever order it chooses.
            StringBuilder sb = new StringBuilder();
            using (EntityManageContainer context = new EntityManageContainer())
            {
                sb.Append("select MngEnterprise.* ,HgCatalog.CatalogName,HgCatalog.CatalogIdPath");
                sb.Append(" from MngEnterprise");
                sb.Append(" left join HgCatalog on MngEnterprise.CatalogId = HgCatalog.CatalogId");
                // The filter handling matches GetEnterpriseViewByPaging: the first item is
                // prefixed with "where" and each later item with "and".
                if (filter != null)
                {
                    bool first = true;
                    foreach (SQLQuery cf in filter)
                    {
                        if (first) sb.Append(" where ").Append(cf.ToString());
                        else sb.Append(" and ").Append(cf.ToString());
                        first = false;
                    }
                }
                // SqlQuery runs lazily. ToList must therefore run inside the using block, while
                // the context is still open.
                var query = context.Database.SqlQuery<EnterpriseViewEntity>(sb.ToString()).AsQueryable();
                return query.ToList();
            }
        }

        /// <summary>
        /// 根据企业列表从平台中获取企业信息
        /// </summary>
        /// <param name="enterpriseList"></param>
        /// <returns></returns>
        public static List<EnterpriseViewEntity> GetEnterpriseListByCode(List<EnterpriseViewEntity> enterpriseList)
        {
            // Each entry in the result is built from the stored MngEnterprise row, not from the
            // input object. Only the input's EnterpriseCode is used for the lookup. The output
            // keeps the input's order, and the code sends one query per item.
            List<EnterpriseViewEntity> lresult = new List<EnterpriseViewEntity>();
            using (EntityManageContainer context = new EntityManageContainer())
            {
                foreach (var enterprise in enterpriseList)
                {
                    // Every code in the list is expected to match a stored enterprise, because x
                    // is read without a null check. If a code appears in two rows, FirstOrDefault
                    // takes whichever one comes first.
                    var x = context.MngEnterprise.FirstOrDefault(p => p.EnterpriseCode == enterprise.EnterpriseCode);
                    // Only the listed fields are copied. CatalogName, CatalogIdPath and the other
                    // view columns stay at their default values.
                    EnterpriseViewEntity li = new EnterpriseViewEntity();
                    li.EnterpriseId = x.EnterpriseId;
                    li.EnterpriseCode = x.EnterpriseCode;
                    li.EnterpriseName = x.EnterpriseName;
                    li.Contact = x.Contact;
                    li.Mobile = x.Mobile;
                    li.Telphone = x.Telphone;
                    li.Email = x.Email;
                    li.Birthday = x.Birthday;
                    li.Address = x.Address;
                    li.Remarks = x.Remarks;
                    li.CreateTime = x.CreateTime;
                    li.Creator = x.Creator;
                    li.TryoutEndTime = x.TryoutEndTime;
                    lresult.Add(li);
                }
                return lresult;
            }
        }
        #endregion

        #region 操作
        /// <summary>
        /// 发送通知
        /// </summary>
        /// <param name="EnterpriseList"></param>
        /// <returns></returns>
        public static OperateResult SendNotify(List<EnterpriseViewEntity> EnterpriseList)
        {
            // The per-enterprise tallies go into result.Message at the end. Any error set by the
            // catch stays on result as well.
            OperateResult result = new OperateResult();
            List<string> mailAddress = new List<string>();
            StringBuilder sb = new StringBuilder();
            // The mail log and the notify type both come from the current site's database. The
            // sending itself is done against WebSite.ManageDatabaseName.
            string dbName = WebSite.CurrentDatabaseName;

            using (EntityFrameworkContainer context = new EntityFrameworkContainer(dbName))
            {
                int intGood = 0;
                int intError = 0;
                int NoMailAddress = 0;
                // The type code is compared case-insensitively by lowercasing both sides. If more
                // than one row matches, SingleOrDefault throws. If no row matches, the method
                // returns an error before handling any enterprise.
                var type = context.HgNotifyType.SingleOrDefault(n => n.TypeCode.ToLower() == "EnterpriseSendEmail".ToLower());
                if(type == null)
                {
                    result.HasError = true;
                    result.Message = "未发现编码为[EnterpriseSendEmail]的通知类型";
                    return result;
                }
                // Each enterprise is handled on its own. An exception is caught inside the loop,
                // so the remaining enterprises are still processed. Only the last failure's result
                // is kept in result.
                foreach (var r in EnterpriseList)
                {
                    try
                    {                        
                        // The placeholder dictionary is used to fill both the content template and
                        // the title template, so the two stay consistent for the same enterprise.
                        var paraDic = GetEnterpriseSendEmailTemplatePara(r);

                        HgNotifyMail mail = new HgNotifyMail();
                        mail.Content = NotifyBiz.ReplaceNotifyTemplate(type.MailContentTemplate, paraDic);
                        mail.CreateTime = DateTime.Now;
                        mail.Creator = r.Creator;
                        mail.DisplayName = r.Contact;
                        mail.IsSend = false;
                        mail.IsSuccess = false;
                        mail.MallAddress = r.Email;
                        mail.NotifyType = "EnterpriseSendEmail";
                        mail.Title = NotifyBiz.ReplaceNotifyTemplate(type.MailTitleTemplate, paraDic);

                        // An enterprise without an email or a contact name is counted as skipped
                        // and logged. It gets no HgNotifyMail row because the code continues
                        // before Add.
                        if(string.IsNullOrEmpty(mail.MallAddress) || string.IsNullOrEmpty(mail.DisplayName))
                        {
                            NoMailAddress++;
                            AppLogHelper.CreateErrorLog(string.Format ("企业【{0}】，编码【{1}】没有联系邮箱或者联系人！", r.EnterpriseName,r.EnterpriseCode));
                            continue;
                        }
                        //发送邮件
                        System.Threading.Thread.Sleep(1000);
                        var re = NotifyBiz.SendNotify(mail, WebSite.ManageDatabaseName);
                        // Whether the send succeeds or fails, the mail is marked IsSend. On
                        // failure it keeps the failure Message, and exactly one of the two
                        // counters is incremented.
                        if (!re.HasError)
                        {
                            mail.IsSend = true;
                            mail.IsSuccess = true;
                            intGood++;
                        }
                        else
                        {
                            mail.Message = re.Message;
                            mail.IsSend = true;
                            mail.IsSuccess = false;
                            intError++;
                        }
                        //位置日志
                        context.HgNotifyMail.Add(mail);
                        context.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        result = ex.ToOperateResult();
                    }
                }
                // This overwrites any Message left by the catch. For example, with 3 sent, 1
                // failed and 2 skipped, the message reads "成功发送邮件：3;发送失败：1;跳过没有邮箱的企业2".
                result.Message = string.Format("成功发送邮件：{0};发送失败：{1};跳过没有邮箱的企业{2}", intGood, intError, NoMailAddress);
            }
            return result;
        }

        /// <summary>
        /// 获取企业发送邮件模板
        /// </summary>
        /// <param name="enterprise"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetEnterpriseSendEmailTemplatePara(EnterpriseViewEntity enterprise)
        {
            // Maps each bracketed placeholder to its replacement text for
            // NotifyBiz.ReplaceNotifyTemplate. The values are copied from the enterprise as they
            // are, so any of them can be null.
            return new Dictionary<string, string>()
            {
                {"[访问域名]", WebSite.WebRootPath},
                {"[企业编码]", enterprise.EnterpriseCode},
                { "[企业名称]", enterprise.EnterpriseName},
                {"[联系人]", enterprise.Contact},
                {"[手机号码]", enterprise.Mobile},
                {"[电话号码]", enterprise.Telphone},
                {"[电子邮件]", enterprise.Email},
                 {"[申请时间]",string.IsNullOrEmpty(enterprise.CreateTime.ToString())?"":enterprise.CreateTime.Value.ToString("yyyy年MM月dd日 HH点mm分")},
                {"[申请说明]", enterprise.Remarks},
            };
        }

        /// <summary>
        /// 保存企业对象
        /// </summary>
        public static OperateResult SaveEnterpriseObject(MngEnterprise enterprise, UserState userOperator)
        {
            // Both required-field checks run before returning, so a caller gets every field error
            // at once through PutValue.
            OperateResult result = new OperateResult();
            try
            {
                using (EntityManageContainer context = new EntityManageContainer())
                {
                    //检验字段
                    if (string.IsNullOrWhiteSpace(enterprise.EnterpriseCode))
                    {
                        result.HasError = true;
                        result.PutValue("EnterpriseCode", "企业编号不允许为空");
                    }
                    if (string.IsNullOrWhiteSpace(enterprise.EnterpriseName))
                    {
                        result.HasError = true;
                        result.PutValue("EnterpriseName", "企业名称不允许为空");
                    }
                    if (result.HasError)
                        return result;
                    //企业目录设置
                    if (enterprise.CatalogId == 0)
                    {
                        enterprise.CatalogId = CatalogBiz.GetRootCatalog("enterprise").CatalogId;
                    }
                    //更新添加
                    if (enterprise.EnterpriseId == 0)
                    {
                        //提交创建
                        //检验企业编号
                        if (CheckEnterpriseCode(enterprise.EnterpriseCode))
                        {
                            result.HasError = true;
                            result.PutValue("EnterpriseCode", "当前企业编号已经存在");
                            return result;
                        }
                        // On insert, CreateTime and Creator are set here from the operator,
                        // whatever the caller supplied.
                        enterprise.CreateTime = DateTime.Now;
                        enterprise.Creator = userOperator.User.RealName;
                        context.MngEnterprise.Add(enterprise);
                        context.SaveChanges();
                    }
                    else
                    {
                        //提交编辑
                        var entry = context.Entry(enterprise);
                        // The detached object is attached as fully modified, so every column is
                        // written from the caller's values except the ones excluded below. Because
                        // of that, an edit can never change the code, the creation data, the
                        // rental fields, or the database and file names. Those are written only on
                        // insert, by ConfirmEnterpriseRental, or by CreateEnterpriseDatabase.
                        entry.State = EntityState.Modified;
                        entry.Property(s => s.CreateTime).IsModified = false;
                        entry.Property(s => s.Creator).IsModified = false;
                        entry.Property(s => s.EnterpriseCode).IsModified = false;
                        entry.Property(s => s.Rental).IsModified = false;
                        entry.Property(s => s.RentalEndTime).IsModified = false;
                        entry.Property(s => s.RentalTime).IsModified = false;
                        entry.Property(s=>s.DatabaseName).IsModified =false;
                        entry.Property(s => s.DatafileName).IsModified = false;
                        entry.Property(s => s.LogfileName).IsModified = false;
                    }
                    // For the edit branch this is the call that writes the row. After an insert,
                    // the changes are already saved.
                    context.SaveChanges();
                    //执行缓存
                    StaticCacheStrategy.Enterprise.ClearEnterpriseCache(enterprise.EnterpriseCode);
                    
                    HgPermission permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    // The log text is "编辑企业" for both insert and edit. The permission code is left
                    // empty when no permission is mapped to the current controller and action.
                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "编辑企业:" + enterprise.EnterpriseName, permission == null ? "" : permission.PermissionCode, enterprise.EnterpriseId.ToString(), "MngEnterprise", "");
                }

                // This runs after the management context is closed. It reads DatabaseName and
                // EnterpriseState from the object that was passed in, not from the stored row. On
                // an edit, that DatabaseName can differ from the stored one, because the column is
                // excluded from the update.
                if (!string.IsNullOrEmpty(enterprise.DatabaseName))
                {
                    if (enterprise.EnterpriseState == EnumEnterpriseState.使用中)//启用企业,根据任务定制状态向企业数据库添加任务
                    {
                        using (EntityFrameworkContainer context = new EntityFrameworkContainer(enterprise.DatabaseName))
                        {
                            // The active tasks are read from the enterprise's own database, not
                            // from the management database.
                            var tasks = context.HgTask.Where(t => t.IsActive == true).ToList();
                            if (tasks.Count > 0)
                            {
                                foreach (var task in tasks)
                                {
                                    // Any task whose HgTaskType navigation is not loaded gets it
                                    // filled by key through TypeCode. TaskBiz then receives tasks
                                    // that all carry their type.
                                    if (task.HgTaskType == null)
                                        task.HgTaskType = context.HgTaskType.Find(task.TypeCode);
                                }
                                // If the enterprise database has no active tasks, nothing is set
                                // here and nothing is cleared either.
                                TaskBiz.TriggerSetEnterpriseTask(enterprise.EnterpriseCode, enterprise.EnterpriseName, enterprise.DatabaseName, tasks);
                            }
                        }
                    }
                    else
                        TaskBiz.TriggerClearEnterpriseTask(enterprise.EnterpriseCode);
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 判断企业编号是否冲突
        /// </summary>
        /// <param name="enterpriseCode"></param>
        /// <returns></returns>
        public static bool CheckEnterpriseCode(string enterpriseCode)
        {
            // Returns true when the code is unavailable. A blank or whitespace code is treated as
            // taken, so it can never be saved as a new enterprise.
            if (string.IsNullOrWhiteSpace(enterpriseCode))
                return true;
            using (EntityManageContainer context = new EntityManageContainer())
            {
                //gm帐号存在
                int count = context.MngEnterprise.Where(e => e.EnterpriseCode == enterpriseCode).Count();
                if (count > 0)
                    return true;
                //申请帐号存在
                count = context.MngAccountApply.Where(a => a.VerifyOuttime > DateTime.Now && a.EnterpriseCode == enterpriseCode).Count();
                if (count > 0)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// 保存企业应用
        /// </summary>
        public static OperateResult SaveEnterpriseApp(int enterpriseId, string appCodes, UserState userOperator)
        {
            OperateResult result = new OperateResult();
            try
            {
                using (EntityManageContainer context = new EntityManageContainer())
                {
                    // Find runs before anything else, so an unknown enterpriseId returns an error
                    // without touching the existing app rows.
                    var enterprise = context.MngEnterprise.Find(enterpriseId);
                    if (enterprise == null)
                    {
                        result.HasError = true;
                        result.Message = "未发现指定的企业";
                        return result;
                    }
                    // The codes are split from a comma list with outer commas trimmed. For
                    // example, ",A,,B," becomes ["A","","B"]; the blank entry is skipped, and rows
                    // are queued for A and B. Repeated codes are not removed, and a null appCodes
                    // throws. That exception is caught and returned as an error.
                    var barry = appCodes.Trim(',').Split(',');
                    for (int i = 0; i < barry.Length; i++)
                    {
                        if (string.IsNullOrWhiteSpace(barry[i]))
                            continue;
                        context.MngEnterpriseApp.Add(new MngEnterpriseApp { EnterpriseId = enterpriseId, AppCode = barry[i] });
                    }
                    //清空原有的应用设置
                    context.Database.ExecuteSqlCommand("delete from MngEnterpriseApp where EnterpriseId = @enterpriseId", new System.Data.SqlClient.SqlParameter("@enterpriseId", enterpriseId));
                    context.SaveChanges();
                    //执行缓存
                    StaticCacheStrategy.Enterprise.ClearEnterpriseCache(enterprise.EnterpriseCode);
                    HgPermission permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "设置步企业应用:" + enterprise.EnterpriseName, permission == null ? "" : permission.PermissionCode, enterprise.EnterpriseId.ToString(), "MngEnterpriseApp", "");
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }
        /// <summary>
        /// 创建企业数据库
        /// </summary>
        /// <param name="enterpriseId">企业编码</param>
        /// <param name="databaseName">数据库名称</param>
        /// <param name="dataFileName">数据文件名</param>
        /// <param name="logFileName">日志文件名</param>
        public static OperateResult CreateEnterpriseDatabase(int enterpriseId, string databaseName, string dataFileName, string logFileName, UserState userOperator)
        {
            // The enterprise variable is declared outside the using block because the task step
            // after the block still needs its state, code and name.
            OperateResult result = new OperateResult();
            string strSQLString = string.Empty;
            MngEnterprise enterprise = null;
            try
            {
                using (EntityManageContainer context = new EntityManageContainer())
                {
                    //检验必要字段
                    if (string.IsNullOrWhiteSpace(databaseName))
                    {
                        result.HasError = true;
                        result.PutValue("DatabaseName", "数据库名称不允许为空");
                        return result;
                    }
                    //获取企业对象
                    enterprise = context.MngEnterprise.Find(enterpriseId);
                    if (enterprise == null)
                    {
                        result.HasError = true;
                        result.Message = "未发现指定的企业";
                        return result;
                    }
                    //设置数据文件名和日志文件名
                    if (string.IsNullOrWhiteSpace(dataFileName))
                    {
                        dataFileName = databaseName + "_data";
                    }
                    if (string.IsNullOrWhiteSpace(logFileName))
                    {
                        logFileName = databaseName + "_log";
                    }
                    //检验数据库
                    if (DatabaseBiz.CheckDatabase(databaseName))
                    {
                        result.HasError = true;
                        result.PutValue("DatabaseName", "数据库已存在, 请更换数据库名称");
                        result.Message = "数据库已存在, 请更换数据库名称";
                        return result;
                    }
                    //创建数据库
                    var dataFilePath = Path.Combine(WebSite.DatabaseFilePath, dataFileName + ".mdf");
                    var logFilePath = Path.Combine(WebSite.DatabaseFilePath, logFileName + ".ldf");
                    // The result from CreateDatabase replaces the local result. On success, that
                    // object is the one that is finally returned.
                    result = DatabaseBiz.CreateDatabase(databaseName, dataFileName, dataFilePath, logFileName, logFilePath);
                    if (result.HasError)
                    {
                        return result;
                    }
                    #region 连接业务数据库,建立业务表,初始化数据
                    System.Data.Common.DbConnection conn = null;
                    try
                    {
                        //加载sql脚本
                        string scriptFilePath = WebSite.CurrentHttpContext.Server.MapPath("~/SQLScript");
                        // The scripts run in this fixed order: table creation before initial data
                        // in each group, and the framework group before the RsExam group. The
                        // paths are relative to the ~/SQLScript folder of the running web
                        // application, so an HttpContext is required.
                        List<string> scriptList = new List<string> 
                        {
                            "framework/DataTable.sql",
                            "framework/Initialize.sql",
                            "RsExam/DataTable.sql",
                            "RsExam/Initialize.sql",
                        };

                        var helper = SqlHelper.GetInstance(databaseName);
                        // A single connection is shared by every statement in all four scripts.
                        conn = SqlHelper.CreateConnection(helper.ConnectionString);

                        foreach (string script in scriptList)
                        {
                            // Encoding.Default is used, so the script files are read with the
                            // system's default code page.
                            using (StreamReader reader = new StreamReader(Path.Combine(scriptFilePath, script), Encoding.Default))
                            {
                                // Each call returns one GO-separated batch, and null marks the end
                                // of the file. Batches that are empty after Trim, such as those
                                // between two GO lines in a row, are skipped.
                                while (null != (strSQLString = ReadNextStatementFromStream(reader)))
                                {
                                    strSQLString = strSQLString.Trim();
                                    if (string.IsNullOrWhiteSpace(strSQLString))
                                        continue;
                                    helper.ExecteNonQuery(conn, CommandType.Text, strSQLString, null);//执行脚本
                                }
                            }
                        }
                        conn.Close();
                        conn.Dispose();
                    }
                    catch (Exception dbex)
                    {
                        // Any failure while seeding drops the new database and returns the error.
                        // The enterprise record is never given a half-built database.
                        if (conn != null)
                            conn.Dispose();
                        DatabaseBiz.DropDatabase(databaseName);
                        result = dbex.ToOperateResult();
                        return result;
                    }
                    #endregion
                    //维护企业关联库
                    enterprise.DatabaseName = databaseName;
                    enterprise.DatafileName = dataFileName;
                    enterprise.LogfileName = logFileName;
                    context.SaveChanges();

                    //执行缓存
                    StaticCacheStrategy.Enterprise.ClearEnterpriseCache(enterprise.EnterpriseCode);
                    // userOperator may be null here, for example when the call does not come from
                    // a logged-in user. The log entry is then skipped.
                    if (userOperator != null)
                    {
                        //操作日志
                        HgPermission permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                        OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "生成企业数据库:" + enterprise.EnterpriseName, permission == null ? "" : permission.PermissionCode, enterprise.EnterpriseId.ToString(), "MngEnterpriseApp", databaseName);
                    }
                }
                // The task registration matches the one in SaveEnterpriseObject, except that it
                // reads from the newly created database.
                if (enterprise.EnterpriseState == EnumEnterpriseState.使用中)//启用企业,根据任务定制状态向企业数据库添加任务
                {
                    using (EntityFrameworkContainer context = new EntityFrameworkContainer(databaseName))
                    {
                        var tasks = context.HgTask.Where(t => t.IsActive == true).ToList();
                        if (tasks.Count > 0)
                        {
                            foreach (var task in tasks)
                            {
                                if (task.HgTaskType == null)
                                    task.HgTaskType = context.HgTaskType.Find(task.TypeCode);
                            }
                            TaskBiz.TriggerSetEnterpriseTask(enterprise.EnterpriseCode, enterprise.EnterpriseName, enterprise.DatabaseName, tasks);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }
        #region 删除企业
        /// <summary>
        /// 删除企业
        /// </summary>
        /// <param name="enterpriseId"></param>
        public static OperateResult DeleteEnterpriseObject(int enterpriseId, UserState userOperator)
        {
            OperateResult result = new OperateResult();
            try
            {
                using (EntityManageContainer context = new EntityManageContainer())
                {
                    // The state is checked before anything is removed, so an enterprise in use
                    // keeps its database and all of its rows.
                    var enterprise = context.MngEnterprise.Find(enterpriseId);
                    if (enterprise == null)
                    {
                        result.HasError = true;
                        result.Message = string.Format("未发现编号为[{0}]的企业", enterpriseId);
                        return result;
                    }
                    if (enterprise.EnterpriseState == EnumEnterpriseState.使用中)
                    {
                        result.HasError = true;
                        result.Message = string.Format("不允许删除状态为[{0}]的企业", EnumEnterpriseState.使用中.ToString());
                        return result;
                    }
                    //删除业务数据库
                    if (!string.IsNullOrEmpty(enterprise.DatabaseName))
                        DatabaseBiz.DropDatabase(enterprise.DatabaseName);
                    //删除企业关联的数据
                    context.Database.ExecuteSqlCommand("delete from MngEnterpriseApp where EnterpriseId = @enterpriseId", new System.Data.SqlClient.SqlParameter("@enterpriseId", enterpriseId));
                    context.Database.ExecuteSqlCommand("delete from MngEnterpriseRental where EnterpriseId = @enterpriseId", new System.Data.SqlClient.SqlParameter("@enterpriseId", enterpriseId));
                    //删除企业数据
                    context.MngEnterprise.Remove(enterprise);
                    context.SaveChanges();
                    //执行缓存
                    StaticCacheStrategy.Enterprise.ClearEnterpriseCache(enterprise.EnterpriseCode);
                    HgPermission permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "删除企业:" + enterprise.EnterpriseName, permission == null ? "" : permission.PermissionCode, enterprise.EnterpriseId.ToString(), "MngEnterprise", "");
                    // Tasks are cleared last, after the cache entry and the log, using the code
                    // taken from the entity that was just removed.
                    TaskBiz.TriggerClearEnterpriseTask(enterprise.EnterpriseCode);
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }
        #endregion
        #region 租金
        /// <summary>
        /// 获取企业缴费视图
        /// </summary>
        /// <param name="enterpriseId"></param>
        /// <returns></returns>
        public static List<EnterpirseRentalViewEntity> GetEnterpirseRentalView(int enterpriseId)
        {
            StringBuilder strSql = new StringBuilder();
            // The user join is a left join, so a payment whose UserId has no HgUser row is still
            // listed, with empty RealName and LoginName. The newest RentalId comes first.
            strSql.AppendLine("select MngEnterpriseRental.*, HgUser.RealName, HgUser.LoginName from MngEnterpriseRental");
            strSql.AppendLine(" left join HgUser on MngEnterpriseRental.UserId = HgUser.UserId");
            strSql.AppendLine(" where MngEnterpriseRental.EnterpriseId = @enterpriseId");
            strSql.AppendLine(" order by MngEnterpriseRental.RentalId desc");
            using (EntityManageContainer context = new EntityManageContainer())
            {
                return context.Database.SqlQuery<EnterpirseRentalViewEntity>(strSql.ToString(), new SqlParameter("@enterpriseId", enterpriseId)).ToList();
            }
        }

        /// <summary>
        /// 保存企业缴费
        /// </summary>
        public static OperateResult SaveEnterpriseRental(MngEnterpriseRental enterpriseRental, UserState userOperator)
        {
            // PayType, PayAccount and Rental are all checked before returning, so every field
            // error comes back together.
            OperateResult result = new OperateResult();
            try
            {
                using (EntityManageContainer context = new EntityManageContainer())
                {
                    #region 验证与逻辑
                    //验证数据
                    if (string.IsNullOrWhiteSpace(enterpriseRental.PayType))
                    {
                        result.HasError = true;
                        result.PutValue("PayType", "支付方式不允许为空");
                    }
                    if (string.IsNullOrWhiteSpace(enterpriseRental.PayAccount))
                    {
                        result.HasError = true;
                        result.PutValue("PayAccount", "支持帐号不允许为空");
                    }
                    // Only negative amounts are rejected. A Rental of 0 passes.
                    if (enterpriseRental.Rental < 0)
                    {
                        result.HasError = true;
                        result.PutValue("Rental", "支付金额不允许小为0");
                    }
                    if (result.HasError)
                        return result;
                    //验证企业是否存在
                    if (enterpriseRental.EnterpriseId <= 0)
                    {
                        result.HasError = true;
                        result.Message = "数据丢失, 请重新进行此操作";
                        return result;
                    }
                    //验证企业是否存在
                    var enterprise = context.MngEnterprise.Find(enterpriseRental.EnterpriseId);
                    if (enterprise == null)
                    {
                        result.HasError = true;
                        result.Message = string.Format("未发现编号为[{0}]的企业", enterpriseRental.EnterpriseId);
                        return result;
                    }
                    //验证缴费记录是否可修改
                    if (enterpriseRental.RentalState != EnumRentalState.待确认)
                    {
                        result.HasError = true;
                        result.Message = string.Format("当前缴费记录[{0}]的, 不允许执行此操作", enterpriseRental.RentalState);
                        return result;
                    }
                    #endregion
                    if (enterpriseRental.RentalId == 0)
                    {
                        //创建企业缴费记录
                        enterpriseRental.UserId = userOperator.User.UserId;
                        enterpriseRental.CreateTime = DateTime.Now;
                        enterpriseRental.Creator = userOperator.User.RealName;
                        // New records are always created as 待确认. Only ConfirmEnterpriseRental
                        // moves them on.
                        enterpriseRental.RentalState = EnumRentalState.待确认;
                        context.MngEnterpriseRental.Add(enterpriseRental);
                        context.SaveChanges();
                    }
                    else
                    {
                        //提交编辑
                        var entry = context.Entry(enterpriseRental);
                        // The edit writes every column except the ones excluded below. As a
                        // result, the state, owner enterprise, creator and creation time of a
                        // payment can never be changed by an edit.
                        entry.State = EntityState.Modified;
                        entry.Property(s => s.CreateTime).IsModified = false;
                        entry.Property(s => s.Creator).IsModified = false;
                        entry.Property(s => s.UserId).IsModified = false;
                        entry.Property(s => s.EnterpriseId).IsModified = false;
                        entry.Property(s => s.RentalState).IsModified = false;
                    }
                    context.SaveChanges();
                    //操作日志
                    HgPermission permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    // RentalId is read after saving, so the log refers to the saved record's key.
                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "企业缴费:" + enterprise.EnterpriseName, permission == null ? "" : permission.PermissionCode, enterpriseRental.RentalId.ToString(), "MngEnterpriseRental", "");
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 删除企业缴费
        /// </summary>
        public static OperateResult DeleteEnterpriseRental(int rentalId, UserState userOperator)
        {
            OperateResult result = new OperateResult();
            try
            {
                using (EntityManageContainer context = new EntityManageContainer())
                {
                    var data = context.MngEnterpriseRental.Find(rentalId);
                    if (data == null)
                    {
                        result.HasError = true;
                        result.Message = string.Format("未发现编号为[{0}]的缴费记录", rentalId);
                        return result;
                    }
                    // Only payments still 待确认 can be deleted. Confirmed payments are kept.
                    if (data.RentalState != EnumRentalState.待确认)
                    {
                        result.HasError = true;
                        result.Message = string.Format("不允许删除状态为[{0}]的缴费记录", data.RentalState.ToString());
                        return result;
                    }
                    context.MngEnterpriseRental.Remove(data);
                    context.SaveChanges();
                    HgPermission permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "删除缴费记录", permission == null ? "" : permission.PermissionCode, data.RentalId.ToString(), "MngEnterpriseRental", "");
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 确认企业缴费
        /// </summary>
        public static OperateResult ConfirmEnterpriseRental(int rentalId, UserState userOperator)
        {
            OperateResult result = new OperateResult();
            try
            {
                using (EntityManageContainer context = new EntityManageContainer())
                {
                    //验证缴费是否存在
                    var rental = context.MngEnterpriseRental.Find(rentalId);
                    if (rental == null)
                    {
                        result.HasError = true;
                        result.Message = string.Format("未发现编号为[{0}]的缴费记录", rentalId);
                        return result;
                    }
                    if (rental.RentalState != EnumRentalState.待确认)
                    {
                        result.HasError = true;
                        result.Message = string.Format("不允许确认状态为[{0}]的缴费记录", rental.RentalState.ToString());
                        return result;
                    }
                    //验证企业是否已存在
                    var enterprise = context.MngEnterprise.Find(rental.EnterpriseId);
                    if (enterprise == null)
                    {
                        result.HasError = true;
                        result.Message = string.Format("未发现编号为[{0}]的企业", rental.EnterpriseId);
                        return result;
                    }
                    //缴费记录设置为已确认
                    rental.RentalState = EnumRentalState.已确认;
                    enterprise.Rental = rental.Rental;
                    enterprise.RentalEndTime = rental.EentalEndTime;
                    if (!enterprise.RentalTime.HasValue)
                        enterprise.RentalTime = DateTime.Now;
                    // A single SaveChanges writes both the payment's new state and the
                    // enterprise's rental fields.
                    context.SaveChanges();
                    //缓存企业
                    StaticCacheStrategy.Enterprise.ClearEnterpriseCache(enterprise.EnterpriseCode);
                    //操作日志
                    HgPermission permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "确认企业缴费" + enterprise.EnterpriseName, permission == null ? "" : permission.PermissionCode, rental.RentalId.ToString(), "MngEnterpriseRental", "");
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }
        #endregion
        #endregion

        #region 企业
        /// <summary>
        /// 获取一个企业
        /// </summary>
        public static MngEnterprise GetEnterprise(int id)
        {
            // Returns null when no row has this ID. The entity is returned after its context has
            // been disposed.
            using (EntityManageContainer context = new EntityManageContainer())
            {
                return context.MngEnterprise.Find(id);
            }
        }
        #endregion

        #region 辅助方法

        /// <summary>
        /// 从流中读取sql语句
        /// </summary>
        /// <param name="_reader">sql脚本的读取流</param>
        /// <returns>返回从流中读取的字符串</returns>
        internal static string ReadNextStatementFromStream(StreamReader _reader)
        {
            // Reads one batch of lines until a line that is "GO" by itself (case-insensitive,
            // spaces ignored), and returns that batch trimmed. For example, "CREATE ...", "GO",
            // "INSERT ..." gives "CREATE ..." on the first call, "INSERT ..." plus a trailing
            // newline on the second, and null on the third. A GO inside a longer line does not
            // split the batch.
            try
            {
                StringBuilder sbLine = new System.Text.StringBuilder();
                while (true)
                {
                    string line = _reader.ReadLine();
                    if (line == null)
                        break;
                    if (line.Trim().ToUpper() == "GO")
                        return sbLine.ToString().Trim();
                    // Each line is trimmed and ends with Environment.NewLine. Leading indentation
                    // is lost, but the line breaks between statements are kept.
                    sbLine.Append(line.Trim() + Environment.NewLine);
                }
                // At end of stream, any leftover text is returned untrimmed. Null is returned only
                // when nothing is left.
                if (sbLine.Length > 0)
                    return sbLine.ToString();
                return null;
            }
            catch
            {
                // Any read error also returns null, which the caller's loop treats the same as end
                // of file.
                return null;
            }
        }
        #endregion
    }
}
