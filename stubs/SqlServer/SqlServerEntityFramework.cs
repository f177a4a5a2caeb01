// SQL Server 替代（stubs/SqlServer）：EF6 的注册。提供程序名 System.Data.SqlClient 指向本替代，
// LINQ 查询由 System.Data.SQLite.EF6 生成 SQLite 语句，命令再包装为 SqlServerCommand 在 SqlServerConnection 上执行。
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace stubs.SqlServer
{
    public class SqlServerDbConfiguration : DbConfiguration
    {
        public SqlServerDbConfiguration()
        {
            SetProviderFactory("System.Data.SqlClient", SqlServerProviderFactory.Instance);
            SetProviderServices("System.Data.SqlClient", SqlServerProviderServices.Instance);
            SetDefaultConnectionFactory(new SqlServerConnectionFactory());
        }
    }

    /// <summary>
    /// DbContext(连接串) 使用的连接工厂
    /// </summary>
    public class SqlServerConnectionFactory : IDbConnectionFactory
    {
        public DbConnection CreateConnection(string nameOrConnectionString)
        {
            return new SqlServerConnection(nameOrConnectionString);
        }
    }

    public class SqlServerProviderServices : DbProviderServices
    {
        public static readonly SqlServerProviderServices Instance = new SqlServerProviderServices();

        private static readonly DbProviderServices sqlite =
            (DbProviderServices)((System.IServiceProvider)SQLiteProviderFactory.Instance).GetService(typeof(DbProviderServices));

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            return new SqlServerCommandDefinition(sqlite.CreateCommandDefinition(providerManifest, commandTree));
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            // The given connection is ignored and the token comes from a new in-memory SQLite
            // connection, whereas SQL Server's provider reads the server version from the
            // connection.
            return sqlite.GetProviderManifestToken(new SQLiteConnection("Data Source=:memory:"));
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return sqlite.GetProviderManifest(manifestToken);
        }

        protected override void SetDbParameterValue(DbParameter parameter, TypeUsage parameterType, object value)
        {
            sqlite.SetParameterValue(parameter, parameterType, value);
        }

        private class SqlServerCommandDefinition : DbCommandDefinition
        {
            private readonly DbCommandDefinition inner;

            public SqlServerCommandDefinition(DbCommandDefinition inner)
            {
                this.inner = inner;
            }

            public override DbCommand CreateCommand()
            {
                return new SqlServerCommand((SQLiteCommand)inner.CreateCommand());
            }
        }
    }
}
