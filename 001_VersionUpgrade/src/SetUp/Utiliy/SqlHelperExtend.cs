/*
 * Static helpers an installer uses to manage SQL Server databases through master: testing a login,
 * checking whether a database exists, finding the server's default data folder, creating a
 * database with explicit data and log files, and dropping one after killing its sessions. Each
 * method builds its own master connection string from server, user and password, then passes that
 * string, or a connection made from it, into SqlHelper. CheckDatabaseSetting chains TestDatabase,
 * IsExistDatabase and CreateDatabase in that order. CreateDatabase calls GetDefaultDatabasePath
 * when no folder is given. Several methods report failure as a message string, with empty meaning
 * success.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace Utiliy
{
    public static class SqlHelperExtend
    {
        /// <summary>
        /// Reads a column as text and maps both null and DBNull to an empty string; an unknown
        /// column name still throws from the DataRow indexer.
        /// </summary>
        public static string GetStringValue(this DataRow row, string columnName)
        {
            if (row[columnName] == null || row[columnName] == DBNull.Value)
            {
                return "";
            }
            return row[columnName].ToString();
        }
        /// <summary>
        /// Drops a database in steps: it lists every session (spid) attached to it, kills each one
        /// so that open connections do not block the drop, then drops the database if it still
        /// exists. Returns empty on success or a message with the exception text.
        /// </summary>
        public static string DeleteDatabase(string databaseServerName, string databaseName, string databaseUserName, string databasePassword)
        {
            string errorMsg = "";
            string sql = "";
            string connStr = "server=" + databaseServerName + "; User ID=" + databaseUserName + ";Password=" + databasePassword + ";database=master;Connection Reset=FALSE";

            try
            {
                sql = "SELECT spid FROM sysprocesses ,sysdatabases WHERE sysprocesses.dbid=sysdatabases.dbid AND sysdatabases.Name= @name";
                SqlHelper helper = Upgrade.Biz.UpgradeBiz.CreateSqlHelper("master");
                // One connection serves every kill statement and the drop; PrepareCommand opens it
                // on first use, and later calls find it already open.
                DbConnection con = SqlHelper.CreateConnection(connStr);
                DataTable dt = helper.QueryTable(connStr, CommandType.Text, sql, new SqlParameter[] { new SqlParameter("@name", databaseName ?? "") });
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // KILL takes a literal session id, so the spid is appended as text; for
                    // example, spid 57 gives "kill 57".
                    sql = "kill " + dt.Rows[i]["spid"].ToString();
                    helper.ExecteNonQuery(con, CommandType.Text, sql, null);
                }
                dt = null;
                // The existence check uses the @name parameter, but DROP DATABASE needs the name
                // itself, so the name is bracket-quoted with ]] escaping.
                sql = "IF EXISTS(SELECT name FROM master.dbo.sysdatabases WHERE name = @name)DROP DATABASE[" + EscapeIdentifier(databaseName) + "]";
                helper.ExecteNonQuery(con, CommandType.Text, sql, new SqlParameter("@name", databaseName ?? ""));
            }
            catch (Exception ex)
            {
                errorMsg = "删除数据库" + databaseName + "失败:" + ex.Message;
            }
            return errorMsg;
        }
        /// <summary>
        /// A login failure returns a prefixed message, and an existing database returns the marker
        /// "OnExistDataBase" for the caller to act on. Otherwise the result of CreateDatabase is
        /// returned, where empty means success.
        /// </summary>
        public static string CheckDatabaseSetting(string databaseServerName,string dataBaseName, string dataBaseFilePath, string userName, string password)
        {
            string errorMsg = "";
            errorMsg = TestDatabase(databaseServerName, userName, password);
            if (!string.IsNullOrEmpty(errorMsg))
            {
                errorMsg = "数据库设置不正确,请重新设置。参考信息：" + errorMsg;
                return errorMsg;
            }
            bool bIsExist = IsExistDatabase(databaseServerName, userName, password, dataBaseName);
            if (bIsExist)
            {
                errorMsg ="OnExistDataBase";
                return errorMsg;
            }
            errorMsg = CreateDatabase(databaseServerName, dataBaseName, dataBaseFilePath, userName, password);
            if (errorMsg != "")
            {
                if (databaseServerName != "(local)" && databaseServerName != "127.0.0.1")
                    errorMsg += "\r\n最可能的原因是路径不存在,请手动创建好路径" + dataBaseFilePath +"或把路径删除使数据库创建在默认位置.";

                return errorMsg;
            }
            return errorMsg;
        }
        /// <summary>
        /// 得到 SQLSERVER 数据库中Data目录的默认存贮路径
        /// </summary>
        /// <returns></returns>
      public static string GetDefaultDatabasePath(string databaseServerName, string databaseUserName, string databasePassword)
        {
            string resultValue = "";
            string sql = "";

            string connStr = "server=" + databaseServerName + "; User ID=" + databaseUserName + ";Password=" + databasePassword + ";database=master;Connection Reset=FALSE";

            try
            {
                // master's own data file sits in the instance's data folder, so its directory
                // becomes the default location for new files.
                sql = "select   [filename]  from   master.dbo.sysfiles1 where name='master'";

                SqlHelper helper = Upgrade.Biz.UpgradeBiz.CreateSqlHelper("master");
                DbConnection con = SqlHelper.CreateConnection(connStr);
                object obj = helper.ExecuteScalar(connStr, CommandType.Text, sql);
                string tmpResult = "";
                // A null or DBNull result leaves an empty string, which has no backslash and is
                // returned as it is.
                if (obj != DBNull.Value && obj != null)
                    tmpResult = obj.ToString().Trim();

                //returns ex：C:\database\mydata.mdf
                if (tmpResult.LastIndexOf('\\') >= 0)
                {
                    //remove physics filename
                    tmpResult = tmpResult.Substring(0, tmpResult.LastIndexOf('\\'));
                }
                return tmpResult;
                ; //return default path

            }
            catch (Exception ex)
            {
                resultValue = "获取数据库默认路径失败:" + ex.Message;
            }
            // After any exception the caller gets an empty path, not the message.
            return "";
        }


      /// <summary>
      /// Creates the database with named data and log files in the given folder, or in the default
      /// folder when the path is empty. Returns empty on success or a message with the exception
      /// text.
      /// </summary>
      public static string CreateDatabase(string databaseServerName, string databaseName, string databaseFilePath, string databaseUserName, string databasePassword)
        {
            string errorMsg = "";

            if (errorMsg != "")
                return errorMsg;

            string connStr = "server=" + databaseServerName + "; User ID=" + databaseUserName + ";Password=" + databasePassword + ";database=master;Connection Reset=FALSE";
            if (databaseFilePath == "")
                databaseFilePath = GetDefaultDatabasePath(databaseServerName, databaseUserName, databasePassword);
            // Normalises the path to exactly one trailing backslash, e.g. D:\Data and D:\Data\
            // both become D:\Data\, so file names can be appended directly.
            databaseFilePath = databaseFilePath.Trim('\\') + @"\";


            try
            {

                // Database Shop in D:\Data\ gives D:\Data\Shop_Data.MDF and D:\Data\Shop_Log.LDF.
                string mdfFileName = databaseFilePath + databaseName + "_Data.MDF";
                string ldfFileName = databaseFilePath + databaseName + "_Log.LDF";
                FileHelper.DeleteFile(mdfFileName);
                FileHelper.DeleteFile(ldfFileName);
                FileHelper.CreateDirectory(databaseFilePath.Trim('\\'));

                // The name goes inside brackets via EscapeIdentifier and inside N'...' literals
                // via EscapeLiteral; for example, a]b becomes [a]]b] and O'Neil becomes
                // N'O''Neil_Data'. SIZE=3 sets the initial size of each file, and FILEGROWTH=10%
                // sets its growth step.
                string sql = "CREATE DATABASE[" + EscapeIdentifier(databaseName) + "]";
                sql += "ON(NAME=N'" + EscapeLiteral(databaseName) + "_Data',";
                sql += "FILENAME=N'" + EscapeLiteral(mdfFileName) + "',";
                sql += "SIZE=3,FILEGROWTH=10%)LOG ON(NAME=N'" + EscapeLiteral(databaseName) + "_Log',";
                if (databaseFilePath != "")
                    sql += "FILENAME=N'" + EscapeLiteral(ldfFileName) + "',";
                sql += "SIZE=3,FILEGROWTH=10%)";

                SqlHelper helper = Upgrade.Biz.UpgradeBiz.CreateSqlHelper(databaseName);
                // The statement runs on a connection to master built from connStr, not on the
                // helper's own connection string.
                DbConnection con = SqlHelper.CreateConnection(connStr);
                helper.ExecteNonQuery(con, CommandType.Text, sql);
               
               
            }
            catch (Exception ex)
            {
                errorMsg = "创建数据库失败:" + ex.Message;
            }
            return errorMsg;
        }

      /// <summary>
      /// Looks the name up in master.dbo.sysdatabases. No matching row gives a null scalar, which
      /// maps to false; exceptions are not caught here.
      /// </summary>
      public static bool IsExistDatabase(string databaseServerName, string databaseUserName,string databasePassword, string databaseName)
        {
            string sql;
            string connStr; 
            sql = "SELECT   name   FROM   master.dbo.sysdatabases   WHERE   name   =   @name";
            connStr = "server=" + databaseServerName + "; User ID=" + databaseUserName + ";Password=" + databasePassword + ";database=master;Connection Reset=FALSE";
            SqlHelper helper = Upgrade.Biz.UpgradeBiz.CreateSqlHelper(databaseName);
            DbConnection con = SqlHelper.CreateConnection(connStr);
            object obj = helper.ExecuteScalar(connStr, CommandType.Text, sql, new SqlParameter("@name", databaseName ?? ""));  //如果不存在返回空字符串
            string returnValue = "";
            if (obj != DBNull.Value && obj != null)
                returnValue = obj.ToString();
            if (returnValue == "")
                return false;
            else
                return true;
        }

        /// <summary>
        /// Tests the login by reading one row from sysservers on master. Success is judged only by
        /// the absence of an exception, so the method returns empty on success and the exception
        /// message otherwise.
        /// </summary>
        public static string TestDatabase(string databaseServerName,string userName, string password)
        {
            string errorMsg = "";
            string databaseName = "";
            string sql;
            string connStr = "server=" + databaseServerName + "; User ID=" + userName + ";Password=" + password + ";database=master;Connection Reset=FALSE";
            
            sql = "select top 1 srvproduct from sysservers";//取出一个记录来测试

            try
            {
                SqlHelper helper = Upgrade.Biz.UpgradeBiz.CreateSqlHelper("master");
                object obj = helper.ExecuteScalar(connStr, CommandType.Text, sql);
                if (obj != null && obj != DBNull.Value)
                {
                    databaseName = obj.ToString();
                }
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
               
            }
            return errorMsg;
        }

        /// <summary>
        /// Doubles closing brackets so the value can sit inside [ ] as an identifier; null becomes
        /// empty.
        /// </summary>
        private static string EscapeIdentifier(string value)
        {
            return (value ?? "").Replace("]", "]]");
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted T-SQL literal; null becomes
        /// empty.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

    }
}
