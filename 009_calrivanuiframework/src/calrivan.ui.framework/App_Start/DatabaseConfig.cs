using System;
using System.IO;
using System.Linq;
using System.Text;
using calrivan.entity.manage;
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
            if (!DatabaseBiz.CheckDatabase(WebSite.ManageDatabaseName))
                CreateDatabase(WebSite.ManageDatabaseName, scriptPath,
                    "framework/DataTable.sql", "framework/Initialize.sql", "RsExam/DataTable.sql", "RsExam/Initialize.sql", "manage/DataTable.sql", "manage/Initialize.sql");

            using (EntityManageContainer context = new EntityManageContainer())
            {
                foreach (string databaseName in context.MngEnterprise.Where(e => e.DatabaseName != null && e.DatabaseName != "").Select(e => e.DatabaseName).ToList())
                {
                    if (!DatabaseBiz.CheckDatabase(databaseName))
                        CreateDatabase(databaseName, scriptPath,
                            "framework/DataTable.sql", "framework/Initialize.sql", "RsExam/DataTable.sql", "RsExam/Initialize.sql", "sample/Initialize.sql");
                }
            }
        }

        /// <summary>
        /// 创建数据库并依次执行脚本（以 GO 分隔语句），失败时删除数据库
        /// </summary>
        private static void CreateDatabase(string databaseName, string scriptPath, params string[] scripts)
        {
            string filePath = Path.Combine(WebSite.DatabaseFilePath, databaseName);
            OperateResult result = DatabaseBiz.CreateDatabase(databaseName, databaseName + "_data", filePath + ".mdf", databaseName + "_log", filePath + ".ldf");
            if (result.HasError)
                throw new InvalidOperationException(result.Message);
            try
            {
                SqlHelper helper = SqlHelper.GetInstance(databaseName);
                foreach (string script in scripts)
                {
                    using (StreamReader reader = new StreamReader(Path.Combine(scriptPath, script), Encoding.UTF8))
                    {
                        string sql;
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
                DatabaseBiz.DropDatabase(databaseName);
                throw;
            }
        }
    }
}
