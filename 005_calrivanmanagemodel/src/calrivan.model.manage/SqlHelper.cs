/*
 * Runs plain SQL commands against a SQL Server database chosen by name. Each instance builds a
 * connection string from the WebSite server and credential settings. Connections come from the
 * Entity Framework default connection factory, which the static constructor loads from this
 * assembly's configuration. The short ExecteNonQuery and ExecuteScalar overloads pass the
 * instance's connection string to the full overloads, which open and dispose one connection per
 * call. The DbConnection overloads work on a connection the caller supplies, and ExecuteReader
 * hands its connection's lifetime to the returned reader. Every overload sets up its command
 * through PrepareCommand.
 */
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Web;

using calrivan.tools;

namespace calrivan.model.manage
{
    public class SqlHelper
    {
        /// <summary>
        /// Set once by the constructor and only read afterwards.
        /// </summary>
        private string connectionString = string.Empty;

        /// <summary>
        /// Runs once, before any SqlHelper member is used, so CreateConnection never reads the
        /// default connection factory before the configuration is loaded.
        /// </summary>
        static SqlHelper()
        {
            System.Data.Entity.DbConfiguration.LoadConfiguration(typeof(SqlHelper).Assembly);//先载入 EF 配置（其中登记了 System.Data.SqlClient 的连接工厂）
        }
        public SqlHelper(string databaseName)
        {
            // With Pooling=false, every opened connection is a new physical connection that is
            // really closed on dispose; with multiple active result sets off, a connection serves
            // one open reader at a time.
            connectionString = "data source=" + WebSite.DatabaseServer + ";initial catalog=" + databaseName + ";user id=" + WebSite.DatabaseUser + ";password=" + WebSite.DatabasePwd + ";Pooling=false;multipleactiveresultsets=False";
        }

        /// <summary>
        /// 由 EF 配置的连接工厂（提供程序 System.Data.SqlClient）创建数据库连接
        /// </summary>
        public static DbConnection CreateConnection(string connectionString)
        {
            // The returned connection may be unopened; PrepareCommand opens it when needed.
            return System.Data.Entity.Database.DefaultConnectionFactory.CreateConnection(connectionString);
        }

        public string ConnectionString
        {
            get
            {
                return connectionString;
            }
        }


        /// <summary>
        /// master数据库的Sql帮助对象
        /// </summary>
        public static SqlHelper Instance
        {
            get
            {
                // Each read builds a new helper for the master database; nothing is cached.
                return new SqlHelper("master");
            }
        }

        public static SqlHelper GetInstance(string databaseName)
        {
            return new SqlHelper(databaseName); ;
        }

        /// <summary>
        /// 执行sql语句用于CUD操作
        /// </summary>
        /// <param name="cmdText">sql语句</param>
        /// <returns>返回值表示影响的行数</returns>
        public int ExecteNonQuery(string cmdText)
        {
            // Passes null parameters, which PrepareCommand skips.
            return ExecteNonQuery(connectionString, CommandType.Text, cmdText, null);
        }

        /// <summary>
        /// 执行参数化sql语句用于CUD操作
        /// </summary>
        /// <param name="cmdText">sql语句</param>
        /// <param name="commandParameter">参数parameter</param>
        /// <returns>影响的行数</returns>
        public int ExecteNonQuery(string cmdText, params SqlParameter[] commandParameters)
        {
            return ExecteNonQuery(connectionString, CommandType.Text, cmdText, commandParameters);
        }

        public int ExecteNonQuery(CommandType cmdType, string cmdText, params SqlParameter[] commandParameters)
        {
            return ExecteNonQuery(connectionString, cmdType, cmdText, commandParameters);
        }


        // <summary>
        /// 执行一个不返回结果的Sql语句 Insert Update Delete
        /// </summary>
        /// <param name="connectionString">连接字符串</param>
        /// <param name="cmdType">命令类型 StoreProcedur Text</param>
        /// <param name="cmdText">语句内容</param>
        /// <param name="commandParameters">语句插入参数</param>
        /// <returns>返回受影响的行数</returns>
        public int ExecteNonQuery(string connectionString, CommandType cmdType, string cmdText, params SqlParameter[] commandParameters)
        {
            // The connection is disposed when the call returns or throws, so it never stays open
            // after the call.
            using (DbConnection conn = CreateConnection(connectionString))
            {
                DbCommand cmd = conn.CreateCommand();
                // Every call in this class passes a null transaction, so commands run outside any
                // DbTransaction.
                PrepareCommand(cmd, conn, null, cmdType, cmdText, commandParameters);
                int val = cmd.ExecuteNonQuery();
                // Clearing detaches the SqlParameter objects so they can be added to another
                // command; ADO.NET refuses a parameter that still belongs to another command's
                // collection.
                cmd.Parameters.Clear();
                return val;
            }
        }

        /// <summary>
        /// 执行一个不返回结果的Sql语句 Insert Update Delete
        /// </summary>
        /// <param name="connectionString">连接对象</param>
        /// <param name="cmdType">命令类型 StoreProcedur Text</param>
        /// <param name="cmdText">语句内容</param>
        /// <param name="commandParameters">语句插入参数</param>
        /// <returns>返回受影响的行数</returns>
        public int ExecteNonQuery(DbConnection connection, CommandType cmdType, string cmdText, params SqlParameter[] commandParameters)
        {
            // The caller owns this connection: PrepareCommand opens it if it is closed, and it is
            // left open afterwards.
            DbCommand cmd = connection.CreateCommand();
            PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
            int val = cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            return val;
        }



        /////// <summary>
        /////// 数组监测
        /////// </summary>
        /////// <param name="conn">sql连接</param>
        /////// <param name="trans">sql事务</param>
        /////// <param name="cmdType">命令类型 StoreProcedur Text</param>
        /////// <param name="cmdText">语句内容</param>
        /////// <param name="cmdParms">参数数组</param>
        private void PrepareCommand(DbCommand cmd, DbConnection conn, DbTransaction trans, CommandType cmdType, string cmdText, SqlParameter[] cmdParms)
        {
            // The state check covers both new connections and caller-supplied connections that are
            // already open.
            if (conn.State != System.Data.ConnectionState.Open)
                conn.Open();

            cmd.Connection = conn;
            cmd.CommandText = cmdText;

            if (trans != null)
                cmd.Transaction = trans;

            cmd.CommandType = cmdType;

            // A null array adds nothing; otherwise the parameters are added in array order.
            if (cmdParms != null)
            {
                foreach (SqlParameter parm in cmdParms)
                    cmd.Parameters.Add(parm);
            }
        }

        /// <summary>
        /// 获取一个数据阅读器
        /// </summary>
        /// <param name="connectionString">数据库连接字符串</param>
        /// <param name="cmdType">命令类型 StoreProcedur Text</param>
        /// <param name="cmdText">命令内容</param>
        /// <param name="commandParameters">命令参数</param>
        /// <returns>返回一个数据阅读器</returns>
        public DbDataReader ExecuteReader(string connectionString, CommandType cmdType, string cmdText, params SqlParameter[] commandParameters)
        {
            // The connection is not in a using block because the reader still needs it open after
            // this method returns.
            DbConnection conn = CreateConnection(connectionString);
            DbCommand cmd = conn.CreateCommand();
            try
            {
                PrepareCommand(cmd, conn, null, cmdType, cmdText, commandParameters);
                // CloseConnection closes the connection when the caller closes or disposes the
                // reader, so the reader must be disposed to release the connection.
                DbDataReader sdr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                cmd.Parameters.Clear();
                return sdr;
            }
            catch
            {
                // If opening or executing fails, there is no reader to close the connection, so it
                // is closed here and the exception is rethrown.
                conn.Close();
                throw;
            }
        }

        /// <summary>
        /// 返回一个CommandText的第一行使用查询数据的第一列
        /// </summary>
        /// <param name="cmdText"> sql语句</param>
        /// <returns>返回的信息</returns>
        public object ExecuteScalar(string cmdText)
        {
            // Returns the first column of the first row, or null when the query returns no rows.
            return ExecuteScalar(connectionString, CommandType.Text, cmdText, null);
        }

        /// <summary>
        /// 返回一个CommandText的第一行使用查询数据的第一列
        /// </summary>
        /// <param name="cmdText"> sql语句</param>
        /// <param name="commandParameters">Sql参数</param>
        /// <returns>返回的信息</returns>
        public object ExecuteScalar(string cmdText, params SqlParameter[] commandParameters)
        {
            return ExecuteScalar(connectionString, CommandType.Text, cmdText, commandParameters);
        }


        /// <summary>
        /// 返回一个CommandText的第一行使用查询数据的第一列
        /// </summary>
        /// <param name="connectionString">连接字符串</param>
        /// <param name="cmdType">命令类型 StoreProcedur Text</param>
        /// <param name="cmdText">命令内容</param>
        /// <param name="commandParameters">命令参数</param>
        /// <returns>返回的信息</returns>
        public object ExecuteScalar(string connectionString, CommandType cmdType, string cmdText, params SqlParameter[] commandParameters)
        {
            // The connection is opened and disposed within the call, in the same way as the
            // connection-string overload of ExecteNonQuery.
            using (DbConnection conn = CreateConnection(connectionString))
            {
                DbCommand cmd = conn.CreateCommand();
                PrepareCommand(cmd, conn, null, cmdType, cmdText, commandParameters);
                object val = cmd.ExecuteScalar();
                cmd.Parameters.Clear();
                return val;
            }
        }


        /// <summary>
        /// 在给定的连接上返回查询结果第一行的第一列
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="cmdType"></param>
        /// <param name="cmdText"></param>
        /// <param name="commandParameters"></param>
        /// <returns></returns>
        public object ExecuteScalar(DbConnection connection, CommandType cmdType, string cmdText, params SqlParameter[] commandParameters)
        {
            // Leaves the caller's connection open, as the DbConnection overload of ExecteNonQuery
            // does.
            DbCommand cmd = connection.CreateCommand();
            PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
            object val = cmd.ExecuteScalar();
            cmd.Parameters.Clear();
            return val;
        }
    }

}
