/*
 * Entity Framework context over the framework tables of a business database, with one DbSet per
 * table entity. The connection string is built from the server, user and password in WebSite plus
 * a database name, so one model can open any database. The parameterless constructor uses
 * WebSite.CurrentDatabaseName. Model building keeps table names equal to class names and excludes
 * the view entities.
 */
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using calrivan.tools;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 企业业务数据库（框架表）
    /// </summary>
    public class EntityFrameworkContainer : DbContext
    {
        static EntityFrameworkContainer()
        {
            // A null initializer turns off creation and compatibility checks for this context, so
            // an existing schema is used as it is.
            Database.SetInitializer<EntityFrameworkContainer>(null);
        }

        /// <summary>
        /// 指定数据库的连接串（提供程序 System.Data.SqlClient）
        /// </summary>
        public static string DataConnection(string databaseName)
        {
            // For example, server "srv" and database "Db1" give "data source=srv;initial
            // catalog=Db1;..." with the WebSite user and password. Multiple active result sets are
            // enabled, so several readers can be open on one connection.
            return string.Format("data source={0};initial catalog={1};user id={2};password={3};multipleactiveresultsets=True;",
                WebSite.DatabaseServer, databaseName, WebSite.DatabaseUser, WebSite.DatabasePwd);
        }

        /// <summary>
        /// The current database name is read when each context is constructed, so a new context
        /// follows the value at that time.
        /// </summary>
        public EntityFrameworkContainer() : this(WebSite.CurrentDatabaseName) { }

        /// <summary>
        /// The base constructor receives a full connection string, not a name from the config file.
        /// </summary>
        public EntityFrameworkContainer(string databaseName) : base(DataConnection(databaseName)) { }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Without this, HgArea would map to a table named HgAreas. Removing the convention
            // keeps class names as table names.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            // CommentViewEntity derives from HgComment. Ignoring it stops EF from treating the two
            // as an inheritance mapping on the HgComment table.
            modelBuilder.Ignore<CommentViewEntity>();
            modelBuilder.Ignore<MarkRelationViewEntity>();
            modelBuilder.Ignore<PhotoBankUseViewEntity>();
            modelBuilder.Ignore<PhotoBankViewEntity>();
            modelBuilder.Ignore<TaskViewEntity>();
        }

        /// <summary>
        /// Each property name matches its entity, and with pluralizing removed it also matches the
        /// table name.
        /// </summary>
        public virtual DbSet<HgArea> HgArea { get; set; }
        public virtual DbSet<HgCatalog> HgCatalog { get; set; }
        public virtual DbSet<HgCatalogLink> HgCatalogLink { get; set; }
        public virtual DbSet<HgCatalogType> HgCatalogType { get; set; }
        public virtual DbSet<HgColumnCode> HgColumnCode { get; set; }
        public virtual DbSet<HgColumnOption> HgColumnOption { get; set; }
        public virtual DbSet<HgColumnSetting> HgColumnSetting { get; set; }
        public virtual DbSet<HgComment> HgComment { get; set; }
        public virtual DbSet<HgCountry> HgCountry { get; set; }
        public virtual DbSet<HgCurrency> HgCurrency { get; set; }
        public virtual DbSet<HgDept> HgDept { get; set; }
        public virtual DbSet<HgLogin> HgLogin { get; set; }
        public virtual DbSet<HgMark> HgMark { get; set; }
        public virtual DbSet<HgMarkRelation> HgMarkRelation { get; set; }
        public virtual DbSet<HgMenu> HgMenu { get; set; }
        public virtual DbSet<HgNotifyMail> HgNotifyMail { get; set; }
        public virtual DbSet<HgNotifyType> HgNotifyType { get; set; }
        public virtual DbSet<HgOperateLog> HgOperateLog { get; set; }
        public virtual DbSet<HgPermission> HgPermission { get; set; }
        public virtual DbSet<HgPhotoBank> HgPhotoBank { get; set; }
        public virtual DbSet<HgPhotoBankUse> HgPhotoBankUse { get; set; }
        public virtual DbSet<HgRole> HgRole { get; set; }
        public virtual DbSet<HgRolePermission> HgRolePermission { get; set; }
        public virtual DbSet<HgSysSetting> HgSysSetting { get; set; }
        public virtual DbSet<HgTask> HgTask { get; set; }
        public virtual DbSet<HgTaskType> HgTaskType { get; set; }
        public virtual DbSet<HgUser> HgUser { get; set; }
        public virtual DbSet<HgUserPreference> HgUserPreference { get; set; }
        public virtual DbSet<HgUserRole> HgUserRole { get; set; }
        public virtual DbSet<HgViewSource> HgViewSource { get; set; }
    }
}
