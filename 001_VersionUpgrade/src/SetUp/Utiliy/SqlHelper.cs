using System;
using System.Data.SqlClient;
using System.Data;
using System.Data.Common;
using System.Security;
using System.Security.Cryptography;

namespace Utiliy
{
    /// <summary>
    /// The SqlHelper class is intended to encapsulate high performance, 
    /// scalable best practices for common uses of SqlClient.
    /// </summary>
    public class SqlHelper
    {
        private string connectionString = string.Empty;
        private string connectServerString = string.Empty;

        /// <summary>
        /// 由 EF 配置（App.config）的连接工厂（提供程序 System.Data.SqlClient）创建数据库连接
        /// </summary>
        public static DbConnection CreateConnection(string connectionString)
        {
            return System.Data.Entity.Database.DefaultConnectionFactory.CreateConnection(connectionString);
        }

        public  SqlHelper(string databaseServer, string databaseName, string databaseUser, string password)
        {
            connectionString = "data source=" + databaseServer
             + ";initial catalog=" + databaseName + ";user id=" + databaseUser + ";password=" + password + ";Pooling=false;multipleactiveresultsets=False";
        }

        public String ConnectionString
        {
            get
            {
                return this.connectionString;
            }
        }

        private void PrepareCommand(DbCommand cmd, DbConnection conn, DbTransaction trans, CommandType cmdType, string cmdText, SqlParameter[] cmdParms)
        {

            if (conn.State != ConnectionState.Open)
                conn.Open();

            cmd.Connection = conn;
            cmd.CommandText = cmdText;

            if (trans != null)
                cmd.Transaction = trans;

            cmd.CommandType = cmdType;


            if (cmdParms != null)
            {
                foreach (SqlParameter parm in cmdParms)
                    cmd.Parameters.Add(parm);
            }
        }

        public int ExecteNonQuery(string cmdText)
        {
            return ExecteNonQuery(connectionString, CommandType.Text, cmdText, (SqlParameter[])null);
        }

        public int ExecteNonQuery(string cmdText, params SqlParameter[] commandParameters)
        {
            return ExecteNonQuery(connectionString, CommandType.Text, cmdText, commandParameters);
        }

        public int ExecteNonQuery(CommandType cmdType, string cmdText, params SqlParameter[] commandParameters)
        {
            return ExecteNonQuery(connectionString, cmdType, cmdText, commandParameters);
        }

        public int ExecteNonQuery(string connectionString, CommandType cmdType, string cmdText, params SqlParameter[] commandParameters)
        {
            using (DbConnection conn = CreateConnection(connectionString))
            {
                DbCommand cmd = conn.CreateCommand();
                PrepareCommand(cmd, conn, null, cmdType, cmdText, commandParameters);
                int val = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                return val;
            }
        }

        /// <summary>
        /// Execute a SqlCommand that returns no resultset using the provided SqlConnection.
        /// </summary>
        /// <remarks>
        /// e.g.:  
        ///  int result = ExecuteNonQuery(connection, CommandType.StoredProcedure, "PublishOrders", new SqlParameter("@prodid", 24));
        /// </remarks>
        /// <param name="connection">A valid SqlConnection</param>
        /// <param name="commandType">The CommandType (stored procedure, text, etc.)</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <param name="commandParameters">An array of SqlParamters used to execute the command</param>
        /// <returns>An int representing the number of rows affected by the command</returns>
        public int ExecteNonQuery(DbConnection connection, CommandType cmdType, string cmdText, params SqlParameter[] commandParameters)
        {
            DbCommand cmd = connection.CreateCommand();
            PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
            int val = cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            return val;
        }

        /// <summary>
        /// Execute a SqlCommand that returns a resultset against the database specified in the connection string using the provided parameters.
        /// </summary>
        /// <remarks>
        /// e.g.:  
        ///  Object obj = ExecuteScalar(connString, CommandType.StoredProcedure, "PublishOrders", new SqlParameter("@prodid", 24));
        /// </remarks>
        /// <param name="connectionString">A valid connection string for a SqlConnection</param>
        /// <param name="commandType">The CommandType (stored procedure, text, etc.)</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <param name="commandParameters">An array of SqlParamters used to execute the command</param>
        /// <returns>An object that should be converted to the expected type using Convert.To{Type}</returns>
        public object ExecuteScalar(string cmdText)
        {
            return ExecuteScalar(connectionString, CommandType.Text, cmdText, (SqlParameter[])null);
        }
        public object ExecuteScalar(string cmdText, params SqlParameter[] commandParameters)
        {
            return ExecuteScalar(connectionString, CommandType.Text, cmdText, commandParameters);
        }
        public object ExecuteScalar(string connectionString, CommandType cmdType, string cmdText, params SqlParameter[] commandParameters)
        {
            using (DbConnection connection = CreateConnection(connectionString))
            {
                DbCommand cmd = connection.CreateCommand();
                PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
                object val = cmd.ExecuteScalar();
                cmd.Parameters.Clear();
                return val;
            }
        }

        /// <summary>
        /// Execute a SqlCommand that returns the first column of the first record against the database specified in the connection string using the provided parameters.
        /// </summary>
        /// <remarks>
        /// e.g.:  
        ///  Object obj = ExecuteScalar(connString, CommandType.StoredProcedure, "PublishOrders", new SqlParameter("@prodid", 24));
        /// </remarks>
        /// <param name="connection">A valid SqlConnection</param>
        /// <param name="commandType">The CommandType (stored procedure, text, etc.)</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <param name="commandParameters">An array of SqlParamters used to execute the command</param>
        /// <returns>An object that should be converted to the expected type using Convert.To{Type}</returns>
        public object ExecuteScalar(DbConnection connection, CommandType cmdType, string cmdText, params SqlParameter[] commandParameters)
        {
            DbCommand cmd = connection.CreateCommand();

            PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
            object val = cmd.ExecuteScalar();
            cmd.Parameters.Clear();
            return val;
        }

        public DataTable QueryTable(string connecttionString, CommandType cmdTye, string cmdText, SqlParameter[] commandParameters)
        {
            DataSet data = new DataSet();
            using (DbConnection con = CreateConnection(connecttionString))
            {
                DbCommand cmd = con.CreateCommand();
                PrepareCommand(cmd, con, null, cmdTye, cmdText, commandParameters);
                data.Load(cmd.ExecuteReader(), LoadOption.OverwriteChanges, "Table");
            }
            return data.Tables[0];
        }

        public DataTable QueryTable(CommandType cmdTye, string cmdText, SqlParameter[] commandParameters)
        {
            return QueryTable(connectionString, cmdTye, cmdText, commandParameters);
        }
    }
}
