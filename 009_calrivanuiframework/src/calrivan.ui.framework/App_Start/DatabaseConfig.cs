/*
 * At startup, creates any missing database from SQL script files: first the management database,
 * then each registered enterprise's business database. For a newly created enterprise database, it
 * also generates cache files for the papers that the sample data marks as approved. This runs
 * under a temporary HTTP context and session that name that enterprise. CreateDatabase runs the
 * scripts in the order given and drops the database if any statement fails, so the existence check
 * on the next start finds it missing and builds it again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.SessionState;
using calrivan.entity.hr;
using calrivan.entity.manage;
using calrivan.model.framework;
using calrivan.model.hr;
using calrivan.model.manage;
using calrivan.tools;

namespace calrivan.ui.framework
{
    /// <summary>
    /// 数据库配置：启动时由 ~/SQLScript 的脚本创建缺少的数据库（平台管理库，以及已登记企业的业务库）。
    /// 平台管理员的首页同样读取业务表，所以平台管理库也建有业务表
    /// </summary>
    public class DatabaseConfig
    {
        public static void RegisterDatabases(string scriptPath)
        {
            // The management database gets the manage scripts and no sample data.
            if (!DatabaseBiz.CheckDatabase(WebSite.ManageDatabaseName))
                CreateDatabase(WebSite.ManageDatabaseName, scriptPath,
                    "framework/DataTable.sql", "framework/Initialize.sql", "RsExam/DataTable.sql", "RsExam/Initialize.sql", "manage/DataTable.sql", "manage/Initialize.sql");

            using (EntityManageContainer context = new EntityManageContainer())
            {
                // Enterprises with a null or empty DatabaseName are skipped.
                foreach (MngEnterprise enterprise in context.MngEnterprise.Where(e => e.DatabaseName != null && e.DatabaseName != "").ToList())
                {
                    // Existing databases are left as they are, so the paper cache is built only
                    // for a database created here.
                    if (!DatabaseBiz.CheckDatabase(enterprise.DatabaseName))
                    {
                        CreateDatabase(enterprise.DatabaseName, scriptPath,
                            "framework/DataTable.sql", "framework/Initialize.sql", "RsExam/DataTable.sql", "RsExam/Initialize.sql", "sample/Initialize.sql");
                        // This must follow CreateDatabase, because it reads ResPaper rows loaded
                        // by the sample script.
                        CreatePaperCache(enterprise.EnterpriseCode, enterprise.DatabaseName);
                    }
                }
            }
        }

        /// <summary>
        /// 示例数据中已审核的试卷：同管理员在试卷管理中“保存并生成试卷”（固定卷）、“保存并生成随机卷”后审核，生成试卷缓存文件与随机卷记录。
        /// 在该企业的会话中运行（当前企业决定数据库与上传目录）
        /// </summary>
        private static void CreatePaperCache(string enterpriseCode, string databaseName)
        {
            // The current context is kept and restored in finally, so the caller's context is
            // unchanged afterwards.
            HttpContext current = HttpContext.Current;
            // A request with no real client and a response written to TextWriter.Null give code
            // that reads HttpContext.Current and its Session a context to run in.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(TextWriter.Null));
            SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer(Guid.NewGuid().ToString("N"),
                new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 1, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            HttpContext.Current.Session["__hg_service_ent_code_session__"] = new EnterpriseState { EnterpriseCode = enterpriseCode, DatabaseName = databaseName };
            try
            {
                List<ResPaper> papers;
                using (EntityHrContainer db = new EntityHrContainer())
                    papers = db.ResPaper.Where(p => p.StatusCode == EnumPaperStatus.已审核).ToList();
                // UserState(1), with PaperManage/AuditPaper set, is the acting user passed to the
                // generation and status calls.
                UserState user = new UserState(1) { Controller = "PaperManage", Action = "AuditPaper" };
                foreach (ResPaper paper in papers)
                {
                    // Mode 1 writes one fixed paper JSON under PaperJson/{id}; any other mode
                    // generates random papers under PaperRandJson/{id}/.
                    if (paper.SelectQuestionModeCode == 1)
                        ResExamBiz.CreateExamPaperJson(WebSite.EnterpricePhysicalPath + "/RsExam/PaperJson/" + paper.PaperId, paper.PaperId);
                    else
                        ResExamBiz.CreateExamRandPaperJson(string.Format("{0}/RsExam/PaperRandJson/{1}/", WebSite.EnterpricePhysicalPath, paper.PaperId), paper.PaperId, user);
                }
                // All approved papers are updated in one call with a comma-separated id list, such
                // as "3,7"; with no papers the list is an empty string.
                ResPaperBiz.EditPaperStatusCode(string.Join(",", papers.Select(p => p.PaperId)), user);
            }
            finally
            {
                HttpContext.Current = current;
            }
        }

        /// <summary>
        /// 创建数据库并依次执行脚本（以 GO 分隔语句），失败时删除数据库
        /// </summary>
        private static void CreateDatabase(string databaseName, string scriptPath, params string[] scripts)
        {
            // For a name "db1", the files are db1.mdf and db1.ldf in WebSite.DatabaseFilePath,
            // with logical names db1_data and db1_log.
            string filePath = Path.Combine(WebSite.DatabaseFilePath, databaseName);
            OperateResult result = DatabaseBiz.CreateDatabase(databaseName, databaseName + "_data", filePath + ".mdf", databaseName + "_log", filePath + ".ldf");
            // A creation failure throws before the try, so nothing is dropped.
            if (result.HasError)
                throw new InvalidOperationException(result.Message);
            try
            {
                SqlHelper helper = SqlHelper.GetInstance(databaseName);
                foreach (string script in scripts)
                {
                    // Scripts are read as UTF-8, in the order they are passed.
                    using (StreamReader reader = new StreamReader(Path.Combine(scriptPath, script), Encoding.UTF8))
                    {
                        string sql;
                        // ReadNextStatementFromStream returns null at end of file, and blank
                        // statements are skipped.
                        while (null != (sql = EnterpriseBiz.ReadNextStatementFromStream(reader)))
                        {
                            if (!string.IsNullOrWhiteSpace(sql))
                                helper.ExecteNonQuery(sql.Trim());
                        }
                    }
                }
            }
            catch
            {
                // Any script error drops the whole database and rethrows, which also stops
                // RegisterDatabases before the remaining enterprises.
                DatabaseBiz.DropDatabase(databaseName);
                throw;
            }
        }
    }
}
