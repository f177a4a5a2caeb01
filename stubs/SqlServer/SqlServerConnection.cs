// SQL Server 替代（stubs/SqlServer）：以 System.Data.SQLite 实现的 ADO.NET 提供程序，注册为 System.Data.SqlClient。
// 每个数据库是 App_Data/<数据库名>.db 文件；master 数据库只回答项目发给它的建库、删库和 sysdatabases 查询。
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;

namespace stubs.SqlServer
{
    /// <summary>
    /// 提供程序工厂，注册的固定名称为 System.Data.SqlClient
    /// </summary>
    public sealed class SqlServerProviderFactory : DbProviderFactory
    {
        public static readonly SqlServerProviderFactory Instance = new SqlServerProviderFactory();

        public override DbConnection CreateConnection() { return new SqlServerConnection(); }
        public override DbCommand CreateCommand() { return new SqlServerCommand(); }
        public override DbParameter CreateParameter() { return new SQLiteParameter(); }
        public override DbConnectionStringBuilder CreateConnectionStringBuilder() { return new DbConnectionStringBuilder(); }
    }

    /// <summary>
    /// 数据库连接：按连接串中的 initial catalog（或 database）打开 App_Data 下同名的 SQLite 文件
    /// </summary>
    public class SqlServerConnection : DbConnection
    {
        static SqlServerConnection()
        {
            SqlServerFunctions.Register();
        }

        private string connectionString = string.Empty;
        private string database = string.Empty;

        internal SQLiteConnection Inner { get; private set; }

        public SqlServerConnection() { }

        public SqlServerConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// 数据库文件所在目录：AppDomain 的 DataDirectory（ASP.NET 中即 ~/App_Data），否则为程序目录下的 App_Data
        /// </summary>
        public static string DataDirectory
        {
            get
            {
                string dir = AppDomain.CurrentDomain.GetData("DataDirectory") as string;
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");
                return dir;
            }
        }

        public static string DatabaseFile(string databaseName)
        {
            return Path.Combine(DataDirectory, databaseName + ".db");
        }

        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value ?? string.Empty;
                var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
                object name;
                if (builder.TryGetValue("initial catalog", out name) || builder.TryGetValue("database", out name))
                    database = Convert.ToString(name);
            }
        }

        public override string Database { get { return database; } }

        public override string DataSource { get { return DataDirectory; } }

        public override string ServerVersion { get { return "11.00.0000"; } }

        public override ConnectionState State
        {
            get { return Inner == null ? ConnectionState.Closed : Inner.State; }
        }

        public bool IsMaster
        {
            get { return string.Equals(database, "master", StringComparison.OrdinalIgnoreCase); }
        }

        public override void ChangeDatabase(string databaseName)
        {
            bool open = State == ConnectionState.Open;
            Close();
            database = databaseName;
            if (open) Open();
        }

        public override void Open()
        {
            if (State == ConnectionState.Open)
                return;
            if (IsMaster)
            {
                Inner = new SQLiteConnection("Data Source=:memory:");
                Inner.Open();
                TSql.FillMaster(Inner);
            }
            else
            {
                string file = DatabaseFile(database);
                if (string.IsNullOrEmpty(database) || !File.Exists(file))
                    throw new SqlServerException("无法打开登录所请求的数据库 \"" + database + "\"。");
                Inner = new SQLiteConnection("Data Source=" + file + ";Default Timeout=30;BusyTimeout=30000");
                Inner.Open();
            }
            OnStateChange(new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open));
        }

        public override void Close()
        {
            if (Inner == null)
                return;
            Inner.Dispose();
            Inner = null;
            OnStateChange(new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed));
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new SqlServerTransaction(this, Inner.BeginTransaction());
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlServerCommand { Connection = this };
        }

        protected override DbProviderFactory DbProviderFactory
        {
            get { return SqlServerProviderFactory.Instance; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }

    public class SqlServerTransaction : DbTransaction
    {
        private readonly SqlServerConnection connection;
        internal SQLiteTransaction Inner { get; private set; }

        internal SqlServerTransaction(SqlServerConnection connection, SQLiteTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
        protected override DbConnection DbConnection { get { return connection; } }
        public override void Commit() { Inner.Commit(); }
        public override void Rollback() { Inner.Rollback(); }

        protected override void Dispose(bool disposing)
        {
            // 出错时 EF 先关闭了连接：事务已随连接结束，不再让释放掩盖原来的错误
            if (disposing && connection.Inner != null) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// 与 SQL Server 报错相当的异常
    /// </summary>
    public class SqlServerException : DbException
    {
        public SqlServerException(string message) : base(message) { }
        public SqlServerException(string message, Exception inner) : base(message, inner) { }
    }
}
