/*
 * Entity Framework context over the platform management database, exposing eight DbSet tables.
 * Each instance connects to the database name it is given, which defaults to
 * WebSite.ManageDatabaseName. The server and login come from WebSite through DataConnection.
 */
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using calrivan.tools;

namespace calrivan.entity.manage
{
    /// <summary>
    /// 平台管理数据库（企业、租用、版本、申请）
    /// </summary>
    public class EntityManageContainer : DbContext
    {
        static EntityManageContainer()
        {
            // A null initializer stops Entity Framework from creating or migrating the database,
            // so the tables must already exist. The static constructor runs this once, before the
            // first context is built.
            Database.SetInitializer<EntityManageContainer>(null);
        }

        /// <summary>
        /// 指定数据库的连接串（提供程序 System.Data.SqlClient）
        /// </summary>
        public static string DataConnection(string databaseName)
        {
            // MultipleActiveResultSets lets one connection keep several readers open, for example
            // when lazy loading runs while a query is still being read.
            return string.Format("data source={0};initial catalog={1};user id={2};password={3};multipleactiveresultsets=True;",
                WebSite.DatabaseServer, databaseName, WebSite.DatabaseUser, WebSite.DatabasePwd);
        }

        /// <summary>
        /// Chains to the string constructor, so every instance gets its connection string from
        /// DataConnection.
        /// </summary>
        public EntityManageContainer() : this(WebSite.ManageDatabaseName) { }

        public EntityManageContainer(string databaseName) : base(DataConnection(databaseName)) { }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Keeps each table name equal to its class name, for example MngApp rather than the
            // pluralized MngApps.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            // Leaves the two view types out of the model, so Entity Framework looks for no table
            // for them.
            modelBuilder.Ignore<EnterpriseViewEntity>();
            modelBuilder.Ignore<EnterpirseRentalViewEntity>();
        }

        public virtual DbSet<MngAccountApply> MngAccountApply { get; set; }
        public virtual DbSet<MngApp> MngApp { get; set; }
        public virtual DbSet<MngEdition> MngEdition { get; set; }
        public virtual DbSet<MngEditionApp> MngEditionApp { get; set; }
        public virtual DbSet<MngEnterprise> MngEnterprise { get; set; }
        public virtual DbSet<MngEnterpriseApp> MngEnterpriseApp { get; set; }
        public virtual DbSet<MngEnterpriseRental> MngEnterpriseRental { get; set; }
        public virtual DbSet<MngPasswordApply> MngPasswordApply { get; set; }
    }
}
