/*
 * Entity Framework 6 code-first context for the ERP tables of one database. The database name
 * picks the catalog, and the server and credentials are read from WebSite. The parameterless
 * constructor uses WebSite.CurrentDatabaseName, so each instance is bound to whichever database is
 * current when it is created. The model maps each DbSet to a table with the same name as its class
 * and leaves view-shaped classes out.
 */
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using calrivan.tools;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 企业业务数据库（ERP 表）
    /// </summary>
    public class EntityErpContainer : DbContext
    {
        /// <summary>
        /// Runs once, before the type is first used. A null initializer stops EF from creating,
        /// migrating or checking the schema, so the tables must already exist and match the
        /// classes.
        /// </summary>
        static EntityErpContainer()
        {
            Database.SetInitializer<EntityErpContainer>(null);
        }

        /// <summary>
        /// 指定数据库的连接串（提供程序 System.Data.SqlClient）
        /// </summary>
        public static string DataConnection(string databaseName)
        {
            // Builds a SQL Server connection string with SQL login credentials.
            // MultipleActiveResultSets=True lets several readers be open at once on one
            // connection, for example iterating one query while another loads.
            return string.Format("data source={0};initial catalog={1};user id={2};password={3};multipleactiveresultsets=True;",
                WebSite.DatabaseServer, databaseName, WebSite.DatabaseUser, WebSite.DatabasePwd);
        }

        /// <summary>
        /// The current database name is read when each instance is constructed, not when the type
        /// loads.
        /// </summary>
        public EntityErpContainer() : this(WebSite.CurrentDatabaseName) { }

        /// <summary>
        /// The string contains '=', so DbContext treats it as a connection string rather than as a
        /// configuration name.
        /// </summary>
        public EntityErpContainer(string databaseName) : base(DataConnection(databaseName)) { }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Without this, class ErpOrder would map to table ErpOrders; removing the convention
            // keeps table names equal to class names.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            // Each ignored class is kept out of the model and gets no table.
            // AliexpressMessageEntity, for one, derives from the mapped ErpMessageGroup, and
            // ignoring it stops EF from treating it as a subtype with its own inheritance mapping.
            // A new view class that derives from an entity belongs in this list too.
            modelBuilder.Ignore<OrderViewEntity>();
            modelBuilder.Ignore<OrderDeliveryViewEntity>();
            modelBuilder.Ignore<OrderViewDetailEntity>();
            modelBuilder.Ignore<OrderProductViewEntity>();
            modelBuilder.Ignore<ErpPaymentRecordViewEntity>();
            modelBuilder.Ignore<ErpReturnOrderViewEneity>();
            modelBuilder.Ignore<ErpReturnOrderDetailViewEneity>();
            modelBuilder.Ignore<InStoreViewEntity>();
            modelBuilder.Ignore<InStoreDetailViewEntity>();
            modelBuilder.Ignore<OutStoreViewEntity>();
            modelBuilder.Ignore<OutStoreDetailViewEntity>();
            modelBuilder.Ignore<LogisticModeViewEntity>();
            modelBuilder.Ignore<LogisticPlanViewEntity>();
            modelBuilder.Ignore<ErpPurProposalViewEntity>();
            modelBuilder.Ignore<ErpPurOrderViewEntity>();
            modelBuilder.Ignore<ErpPurOrderDetailViewEntity>();
            modelBuilder.Ignore<ErpPurReturnOrderViewEntity>();
            modelBuilder.Ignore<ErpPurReturnOrderDetailViewEntity>();
            modelBuilder.Ignore<PurOrderViewEntity>();
            modelBuilder.Ignore<ErpTrackingNumPoolViewEntity>();
            modelBuilder.Ignore<OnlineProductViewEntity>();
            modelBuilder.Ignore<AliexpressMessageEntity>();
            modelBuilder.Ignore<StockViewEntity>();
        }

        /// <summary>
        /// Property names match the mapped classes, and with pluralizing removed each set reads and
        /// writes the table of that same name.
        /// </summary>
        public virtual DbSet<ErpApiUser> ErpApiUser { get; set; }
        public virtual DbSet<ErpCustomer> ErpCustomer { get; set; }
        public virtual DbSet<ErpAddress> ErpAddress { get; set; }
        public virtual DbSet<ErpInvoice> ErpInvoice { get; set; }
        public virtual DbSet<ErpBank> ErpBank { get; set; }
        public virtual DbSet<ErpPaymentRecord> ErpPaymentRecord { get; set; }
        public virtual DbSet<ErpOrder> ErpOrder { get; set; }
        public virtual DbSet<ErpOrderDetail> ErpOrderDetail { get; set; }
        public virtual DbSet<ErpDelivery> ErpDelivery { get; set; }
        public virtual DbSet<ErpProduct> ErpProduct { get; set; }
        public virtual DbSet<ErpProductSpec> ErpProductSpec { get; set; }
        public virtual DbSet<ErpProductGroup> ErpProductGroup { get; set; }
        public virtual DbSet<ErpProductSupplier> ErpProductSupplier { get; set; }
        public virtual DbSet<ErpSupplier> ErpSupplier { get; set; }
        public virtual DbSet<ErpStore> ErpStore { get; set; }
        public virtual DbSet<ErpShelfPosition> ErpShelfPosition { get; set; }
        public virtual DbSet<ErpStock> ErpStock { get; set; }
        public virtual DbSet<ErpInStore> ErpInStore { get; set; }
        public virtual DbSet<ErpInStoreDetail> ErpInStoreDetail { get; set; }
        public virtual DbSet<ErpOutStore> ErpOutStore { get; set; }
        public virtual DbSet<ErpOutStoreDetail> ErpOutStoreDetail { get; set; }
        public virtual DbSet<ErpReturnOrder> ErpReturnOrder { get; set; }
        public virtual DbSet<ErpReturnOrderDetail> ErpReturnOrderDetail { get; set; }
        public virtual DbSet<ErpLogistic> ErpLogistic { get; set; }
        public virtual DbSet<ErpLogisticMode> ErpLogisticMode { get; set; }
        public virtual DbSet<ErpLogisticPrintTem> ErpLogisticPrintTem { get; set; }
        public virtual DbSet<ErpLogisticPlan> ErpLogisticPlan { get; set; }
        public virtual DbSet<ErpTrackingNumPool> ErpTrackingNumPool { get; set; }
        public virtual DbSet<ErpTrackingNum> ErpTrackingNum { get; set; }
        public virtual DbSet<ErpMessage> ErpMessage { get; set; }
        public virtual DbSet<ErpMessageGroup> ErpMessageGroup { get; set; }
        public virtual DbSet<ErpMessageTemplate> ErpMessageTemplate { get; set; }
        public virtual DbSet<ErpSaleSiteMessage> ErpSaleSiteMessage { get; set; }
        public virtual DbSet<ErpOnlineProduct> ErpOnlineProduct { get; set; }
        public virtual DbSet<ErpOnlineProductSpec> ErpOnlineProductSpec { get; set; }
        public virtual DbSet<ErpOrderChange> ErpOrderChange { get; set; }
        public virtual DbSet<ErpWaitEvaluated> ErpWaitEvaluated { get; set; }
        public virtual DbSet<ErpPurOrder> ErpPurOrder { get; set; }
        public virtual DbSet<ErpPurOrderDetail> ErpPurOrderDetail { get; set; }
        public virtual DbSet<ErpArrivalRecordDetail> ErpArrivalRecordDetail { get; set; }
        public virtual DbSet<ErpPurReturnOrder> ErpPurReturnOrder { get; set; }
        public virtual DbSet<ErpPurReturnOrderDetail> ErpPurReturnOrderDetail { get; set; }
        public virtual DbSet<ErpPurPlan> ErpPurPlan { get; set; }
        public virtual DbSet<ErpPurPlanDetail> ErpPurPlanDetail { get; set; }
        public virtual DbSet<ErpPurProposal> ErpPurProposal { get; set; }
        public virtual DbSet<ErpLogisticParam> ErpLogisticParam { get; set; }
        public virtual DbSet<ErpPackageTrack> ErpPackageTrack { get; set; }
    }
}
