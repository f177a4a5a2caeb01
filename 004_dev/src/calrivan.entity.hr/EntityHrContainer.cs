/*
 * EF6 context for one enterprise business database. Its connection string combines the shared
 * server, user and password from WebSite with a database name chosen per context, either passed in
 * or taken from WebSite.CurrentDatabaseName. Table names follow class names unchanged, and EF is
 * told not to create or check the schema.
 */
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using calrivan.tools;

namespace calrivan.entity.hr
{
    /// <summary>
    /// 企业业务数据库（培训、考试、题库表）
    /// </summary>
    public class EntityHrContainer : DbContext
    {
        static EntityHrContainer()
        {
            // A null initializer stops EF from creating the database or checking the model against
            // it, so the tables must already match the entity classes.
            Database.SetInitializer<EntityHrContainer>(null);
        }

        /// <summary>
        /// 指定数据库的连接串（提供程序 System.Data.SqlClient）
        /// </summary>
        public static string DataConnection(string databaseName)
        {
            // For databaseName "HrDemo" the catalog part reads initial catalog=HrDemo;
            // multipleactiveresultsets lets one connection keep several readers open, as when lazy
            // loading runs during an open query.
            return string.Format("data source={0};initial catalog={1};user id={2};password={3};multipleactiveresultsets=True;",
                WebSite.DatabaseServer, databaseName, WebSite.DatabaseUser, WebSite.DatabasePwd);
        }

        /// <summary>
        /// The database name is read at construction and not cached here, so contexts built at
        /// different moments can target different databases.
        /// </summary>
        public EntityHrContainer() : this(WebSite.CurrentDatabaseName) { }

        /// <summary>
        /// The argument contains key=value pairs, so DbContext uses it as a full connection string
        /// rather than a configuration entry name.
        /// </summary>
        public EntityHrContainer(string databaseName) : base(DataConnection(databaseName)) { }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Without this EF would pluralize names, mapping ProTrain to a table ProTrains;
            // removing it keeps each table name equal to its class name.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
        }

        /// <summary>
        /// Each set maps one entity class to its table; classes with no [Key] attribute, such as
        /// HgNote, get their key from the Id naming convention.
        /// </summary>
        public virtual DbSet<HgNote> HgNote { get; set; }

        public virtual DbSet<LibraryTask> LibraryTask { get; set; }

        public virtual DbSet<ProGrade> ProGrade { get; set; }

        public virtual DbSet<ProHistoryRecord> ProHistoryRecord { get; set; }

        public virtual DbSet<ProTestAnswer> ProTestAnswer { get; set; }

        public virtual DbSet<ProTestGrade> ProTestGrade { get; set; }

        public virtual DbSet<ProTrain> ProTrain { get; set; }

        public virtual DbSet<ProTrainAccount> ProTrainAccount { get; set; }

        public virtual DbSet<ProTrainGrade> ProTrainGrade { get; set; }

        public virtual DbSet<ProTrainGradeDetail> ProTrainGradeDetail { get; set; }

        public virtual DbSet<ProTrainLesson> ProTrainLesson { get; set; }

        public virtual DbSet<ProTrainTest> ProTrainTest { get; set; }

        public virtual DbSet<ProTrainType> ProTrainType { get; set; }

        public virtual DbSet<ResComment> ResComment { get; set; }

        public virtual DbSet<ResFavorite> ResFavorite { get; set; }

        public virtual DbSet<ResForum> ResForum { get; set; }

        public virtual DbSet<ResLectuer> ResLectuer { get; set; }

        public virtual DbSet<ResLesson> ResLesson { get; set; }

        public virtual DbSet<ResLike> ResLike { get; set; }

        public virtual DbSet<ResPaper> ResPaper { get; set; }

        public virtual DbSet<ResPaperItem> ResPaperItem { get; set; }

        public virtual DbSet<ResPaperNode> ResPaperNode { get; set; }

        public virtual DbSet<ResPaperNodeQuestion> ResPaperNodeQuestion { get; set; }

        public virtual DbSet<ResQuestion> ResQuestion { get; set; }

        public virtual DbSet<ResQuestionType> ResQuestionType { get; set; }

        public virtual DbSet<ResRandPaper> ResRandPaper { get; set; }

        public virtual DbSet<ResRead> ResRead { get; set; }

        public virtual DbSet<ResReply> ResReply { get; set; }
    }
}
