/*
 * Creates, drops and checks SQL Server databases by sending T-SQL through SqlHelper.Instance.
 * Create and drop build the statement text themselves, quoting names with QuoteIdentifier and
 * EscapeLiteral, and turn any exception into an OperateResult. The check passes the name as a
 * parameter and lets exceptions reach the caller.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using calrivan.tools;

namespace calrivan.model.manage
{
    public class DatabaseBiz
    {
        /// <summary>
        /// The script makes a primary data file of 5 MB that grows by 10%, and a log file of 2 MB
        /// that grows by 1 MB.
        /// </summary>
        public static OperateResult CreateDatabase(string databaseName, string datafileName, string dataFileFullName, string logfileName, string logfileFullName)
        {
            OperateResult operateResult = new OperateResult();
            try
            {
                StringBuilder sqlBuilder = new StringBuilder();
                // AppendLine matters here: several lines end in an inline -- comment, which would
                // otherwise swallow the SQL after it.
                sqlBuilder.AppendLine("create database " + QuoteIdentifier(databaseName) + "");
                sqlBuilder.AppendLine("on  primary  -- 默认就属于primary文件组,可省略");
                sqlBuilder.AppendLine("(");
                sqlBuilder.AppendLine("    name='" + EscapeLiteral(datafileName) + "',  -- 主数据文件的逻辑名称");
                sqlBuilder.AppendLine("    filename='" + EscapeLiteral(dataFileFullName) + "', -- 主数据文件的物理名称");
                sqlBuilder.AppendLine("    size=5mb, --主数据文件的初始大小");
                sqlBuilder.AppendLine("    filegrowth=10%--主数据文件的增长率");
                sqlBuilder.AppendLine(")");
                sqlBuilder.AppendLine("log on");
                sqlBuilder.AppendLine("(");
                sqlBuilder.AppendLine("    name='" + EscapeLiteral(logfileName) + "',");
                sqlBuilder.AppendLine("    filename='" + EscapeLiteral(logfileFullName) + "',");
                sqlBuilder.AppendLine("    size=2mb,");
                sqlBuilder.AppendLine("    filegrowth=1mb");
                sqlBuilder.AppendLine(")");
                SqlHelper.Instance.ExecteNonQuery(sqlBuilder.ToString());

            }
            catch (Exception ex)
            {
                operateResult = ex.ToOperateResult();
            }

            return operateResult;
        }

        public static OperateResult DropDatabase(string databaseName)
        {
            OperateResult operateResult = new OperateResult();
            try
            {
                // The name is escaped as a string literal for the sysdatabases lookup and
                // bracket-quoted for DROP, so a database that does not exist is skipped without an
                // error.
                string sql = "if exists(select * from sysdatabases where name='" + EscapeLiteral(databaseName) + "') drop database " + QuoteIdentifier(databaseName);
                SqlHelper.Instance.ExecteNonQuery(sql);

            }
            catch (Exception ex)
            {
                operateResult = ex.ToOperateResult();
            }

            return operateResult;
        }


        public static bool CheckDatabase(string databaseName)
        {
            string sql = "select count(*) from sysdatabases where name=@databaseName";
            int count = (int)SqlHelper.Instance.ExecuteScalar(sql, new SqlParameter("@databaseName", databaseName));
            if (count > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Wraps the name in square brackets and doubles each closing bracket inside it, so a]b
        /// becomes [a]]b]; null gives [].
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Doubles each single quote, so O'Neil becomes O''Neil; null gives an empty string.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

    }
}
