/*
 * An EF context over the content tables. Each instance connects to a database chosen by name: by
 * default the current enterprise's database taken from the session, or a name given explicitly.
 * The connection string is built from the configured server and credentials. Schema initialization
 * is switched off, and table names are the class names.
 */
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using calrivan.tools;

namespace calrivan.entity.cms
{
    /// <summary>
    /// 企业业务数据库（内容管理表）
    /// </summary>
    public class EntityCmsContainer : DbContext
    {
        static EntityCmsContainer()
        {
            // A null initializer stops EF from creating or checking the schema on first use, so
            // the tables must already exist.
            Database.SetInitializer<EntityCmsContainer>(null);
        }

        /// <summary>
        /// 指定数据库的连接串（提供程序 System.Data.SqlClient）
        /// </summary>
        public static string DataConnection(string databaseName)
        {
            // Only the database name varies; the server, user and password come from appSettings.
            // Multiple active result sets allow more than one open reader per connection.
            return string.Format("data source={0};initial catalog={1};user id={2};password={3};multipleactiveresultsets=True;",
                WebSite.DatabaseServer, databaseName, WebSite.DatabaseUser, WebSite.DatabasePwd);
        }

        public EntityCmsContainer() : this(WebSite.CurrentDatabaseName) { }

        public EntityCmsContainer(string databaseName) : base(DataConnection(databaseName)) { }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Without this, EF would look for pluralized table names instead of CmsFiles, CmsNews
            // and so on.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
        }

        public virtual DbSet<CmsFiles> CmsFiles { get; set; }
        public virtual DbSet<CmsNews> CmsNews { get; set; }
        public virtual DbSet<CmsNotes> CmsNotes { get; set; }
        public virtual DbSet<CmsSoftWareService> CmsSoftWareService { get; set; }
    }
}
