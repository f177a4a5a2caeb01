-- 框架表：每个企业的业务数据库及平台管理库
CREATE TABLE [HgArea](
    [ID] nvarchar(100) NOT NULL PRIMARY KEY,
    [Name] nvarchar(200) NULL,
    [ParentID] nvarchar(200) NULL,
    [ParentName] nvarchar(200) NULL,
    [Code] nvarchar(200) NULL,
    [Level] int NOT NULL DEFAULT 0
)
GO

CREATE TABLE [HgCatalog](
    [CatalogId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CatalogName] nvarchar(200) NULL,
    [ParentCatalogId] int NOT NULL DEFAULT 0,
    [CatalogIdPath] nvarchar(max) NULL,
    [TypeCode] nvarchar(200) NULL,
    [LevelNum] int NOT NULL DEFAULT 0,
    [OrderNo] int NOT NULL DEFAULT 0,
    [HasChild] bit NOT NULL DEFAULT 0,
    [Remarks] nvarchar(max) NULL,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [HgCatalogLink](
    [IndexId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CatalogId] int NOT NULL DEFAULT 0,
    [RelateCatalogId] int NOT NULL DEFAULT 0,
    [RelateDate] datetime NOT NULL DEFAULT (getdate())
)
GO

CREATE TABLE [HgCatalogType](
    [TypeCode] nvarchar(100) NOT NULL PRIMARY KEY,
    [ContentTable] nvarchar(max) NULL
)
GO

CREATE TABLE [HgColumnCode](
    [TableName] nvarchar(100) NOT NULL,
    [ColumnName] nvarchar(100) NOT NULL,
    [Prefixion] nvarchar(200) NULL,
    [PrefixionConnect] nvarchar(200) NULL,
    [DateFormat] nvarchar(200) NULL,
    [IdentityBit] int NOT NULL DEFAULT 0,
    CONSTRAINT [PK_HgColumnCode] PRIMARY KEY ([TableName], [ColumnName])
)
GO

CREATE TABLE [HgColumnOption](
    [TableName] nvarchar(100) NOT NULL,
    [ColumnName] nvarchar(100) NOT NULL,
    [OptionValue] nvarchar(100) NOT NULL,
    [TableTitle] nvarchar(200) NULL,
    [ColumnTitle] nvarchar(200) NULL,
    [OptionTitle] nvarchar(max) NULL,
    [ParentValue] nvarchar(max) NULL,
    [OrderNo] int NOT NULL DEFAULT 0,
    [AllowEdit] bit NOT NULL DEFAULT 0,
    CONSTRAINT [PK_HgColumnOption] PRIMARY KEY ([TableName], [ColumnName], [OptionValue])
)
GO

CREATE TABLE [HgColumnSetting](
    [TableName] nvarchar(100) NOT NULL,
    [ColumnName] nvarchar(100) NOT NULL,
    [TableTitle] nvarchar(200) NULL,
    [ColumnTitle] nvarchar(200) NULL,
    [DataType] int NOT NULL DEFAULT 0,
    [IsActive] bit NOT NULL DEFAULT 0,
    [OrderNo] int NOT NULL DEFAULT 0,
    CONSTRAINT [PK_HgColumnSetting] PRIMARY KEY ([TableName], [ColumnName])
)
GO

CREATE TABLE [HgComment](
    [CommentId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CommentType] nvarchar(200) NULL,
    [RelationId] int NOT NULL DEFAULT 0,
    [TypeCode] nvarchar(200) NULL,
    [Context] nvarchar(max) NULL,
    [UserId] int NOT NULL DEFAULT 0,
    [Creator] nvarchar(200) NULL,
    [IPAddress] nvarchar(max) NULL,
    [CreateTime] datetime NOT NULL DEFAULT (getdate())
)
GO

CREATE TABLE [HgCountry](
    [DoubleCharacterCode] nvarchar(100) NOT NULL PRIMARY KEY,
    [ThreeCharacterCode] nvarchar(200) NULL,
    [Abbreviation] nvarchar(200) NULL,
    [Name] nvarchar(200) NULL,
    [EnglishName] nvarchar(200) NULL
)
GO

CREATE TABLE [HgCurrency](
    [CurrencyName] nvarchar(100) NOT NULL PRIMARY KEY,
    [CurrencyNameCN] nvarchar(200) NULL,
    [Symbol] nvarchar(200) NULL,
    [MiddleRate] decimal(18, 2) NULL,
    [SystemRate] decimal(18, 2) NULL,
    [IsMain] nvarchar(200) NULL,
    [PubTime] datetime NOT NULL DEFAULT (getdate())
)
GO

CREATE TABLE [HgDept](
    [DeptId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [DeptName] nvarchar(200) NULL,
    [ParentDeptId] int NULL,
    [DeptIdPath] nvarchar(max) NULL,
    [LevelNum] int NOT NULL DEFAULT 0,
    [OrderNo] int NOT NULL DEFAULT 0,
    [HasChild] bit NOT NULL DEFAULT 0,
    [Remarks] nvarchar(max) NULL,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [HgLogin](
    [UserId] int NOT NULL,
    [LoginTime] datetime NOT NULL,
    [IPAddress] nvarchar(max) NULL,
    [PreviousLoginTime] datetime NULL,
    [PreviousIPAddress] nvarchar(max) NULL,
    CONSTRAINT [PK_HgLogin] PRIMARY KEY ([UserId], [LoginTime])
)
GO

CREATE TABLE [HgMark](
    [MarkId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [MarkGroup] nvarchar(200) NULL,
    [MarkKey] nvarchar(200) NULL,
    [MarkTitle] nvarchar(200) NULL,
    [MarkColor] nvarchar(200) NULL,
    [OrderNo] int NOT NULL DEFAULT 0,
    [IsSystem] bit NOT NULL DEFAULT 0,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [HgMarkRelation](
    [MarkRelationId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [MarkGroup] nvarchar(200) NULL,
    [MarkId] int NOT NULL DEFAULT 0,
    [RelationId] int NOT NULL DEFAULT 0
)
GO

CREATE TABLE [HgMenu](
    [MenuCode] nvarchar(100) NOT NULL PRIMARY KEY,
    [MenuName] nvarchar(200) NULL,
    [MenuLink] nvarchar(200) NULL,
    [ParentMenuCode] nvarchar(200) NULL,
    [LevelNo] int NOT NULL DEFAULT 0,
    [OrderNo] int NOT NULL DEFAULT 0,
    [IsActive] bit NOT NULL DEFAULT 0,
    [IsTryout] bit NOT NULL DEFAULT 0
)
GO

CREATE TABLE [HgNotifyMail](
    [NotifyId] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [NotifyType] nvarchar(200) NULL,
    [RelativeId] int NOT NULL DEFAULT 0,
    [MallAddress] nvarchar(max) NULL,
    [DisplayName] nvarchar(200) NULL,
    [Title] nvarchar(200) NULL,
    [Content] nvarchar(max) NULL,
    [IsSend] bit NOT NULL DEFAULT 0,
    [IsSuccess] bit NOT NULL DEFAULT 0,
    [TrySendTimer] int NOT NULL DEFAULT 0,
    [Message] nvarchar(max) NULL,
    [Outtime] datetime NOT NULL DEFAULT (getdate()),
    [SendTime] datetime NULL,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [HgNotifyType](
    [TypeCode] nvarchar(100) NOT NULL PRIMARY KEY,
    [TypeName] nvarchar(200) NULL,
    [MailTitleTemplate] nvarchar(max) NULL,
    [MailContentTemplate] nvarchar(max) NULL
)
GO

CREATE TABLE [HgOperateLog](
    [LogId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [UserId] int NOT NULL DEFAULT 0,
    [Creator] nvarchar(200) NULL,
    [OperateTitle] nvarchar(200) NULL,
    [PermissionCode] nvarchar(200) NULL,
    [PrimaryKeyValue] nvarchar(max) NULL,
    [ContentTable] nvarchar(max) NULL,
    [Context] nvarchar(max) NULL,
    [URL] nvarchar(max) NULL,
    [IPAddress] nvarchar(max) NULL,
    [CreateTime] datetime NOT NULL DEFAULT (getdate())
)
GO

CREATE TABLE [HgPermission](
    [PermissionCode] nvarchar(100) NOT NULL PRIMARY KEY,
    [PermissionName] nvarchar(200) NULL,
    [ParentPermissionCode] nvarchar(200) NULL,
    [ControllerName] nvarchar(200) NULL,
    [ActionName] nvarchar(200) NULL,
    [PermissionType] int NOT NULL DEFAULT 0,
    [IsTryout] bit NOT NULL DEFAULT 0
)
GO

CREATE TABLE [HgPhotoBank](
    [PhotoBankId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CatalogId] bigint NOT NULL DEFAULT 0,
    [DisplayName] nvarchar(200) NULL,
    [Url] nvarchar(max) NULL,
    [PhotoSource] nvarchar(200) NULL,
    [FileSize] decimal(18, 2) NOT NULL DEFAULT 0,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [HgPhotoBankUse](
    [UseTable] nvarchar(100) NOT NULL,
    [UseId] bigint NOT NULL,
    [UseColumn] nvarchar(100) NOT NULL,
    [PhotoBankId] int NOT NULL,
    [ListOrder] int NOT NULL DEFAULT 0,
    [IsMain] bit NOT NULL DEFAULT 0,
    CONSTRAINT [PK_HgPhotoBankUse] PRIMARY KEY ([UseTable], [UseId], [UseColumn], [PhotoBankId])
)
GO

CREATE TABLE [HgRole](
    [RoleId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [RoleName] nvarchar(200) NULL,
    [CatalogId] int NOT NULL DEFAULT 0,
    [Remarks] nvarchar(max) NULL,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [HgRolePermission](
    [RoleId] int NOT NULL,
    [PermissionCode] nvarchar(100) NOT NULL,
    CONSTRAINT [PK_HgRolePermission] PRIMARY KEY ([RoleId], [PermissionCode])
)
GO

CREATE TABLE [HgSysSetting](
    [SettingGroup] nvarchar(100) NOT NULL,
    [SettingKey] nvarchar(100) NOT NULL,
    [SettingValue] nvarchar(max) NULL,
    [SettingTitle] nvarchar(200) NULL,
    [SettingType] int NOT NULL DEFAULT 0,
    [SettingOption] nvarchar(max) NULL,
    [OrderNo] int NOT NULL DEFAULT 0,
    [AllowEdit] bit NOT NULL DEFAULT 0,
    [Remarks] nvarchar(max) NULL,
    CONSTRAINT [PK_HgSysSetting] PRIMARY KEY ([SettingGroup], [SettingKey])
)
GO

CREATE TABLE [HgTask](
    [TaskId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TaskName] nvarchar(200) NULL,
    [TypeCode] nvarchar(200) NULL,
    [TaskPeriod] int NOT NULL DEFAULT 0,
    [PeriodUnit] int NOT NULL DEFAULT 0,
    [PeriodValue] nvarchar(max) NULL,
    [IsActive] bit NOT NULL DEFAULT 0,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [HgTaskType](
    [TypeCode] nvarchar(100) NOT NULL PRIMARY KEY,
    [TypeName] nvarchar(200) NULL,
    [Component] nvarchar(200) NULL
)
GO

CREATE TABLE [HgUser](
    [UserId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [LoginName] nvarchar(200) NULL,
    [Password] nvarchar(200) NULL,
    [RealName] nvarchar(200) NULL,
    [UserName] nvarchar(200) NULL,
    [UserCode] nvarchar(200) NULL,
    [UserSex] nvarchar(200) NULL,
    [Email] nvarchar(200) NULL,
    [Mobile] nvarchar(200) NULL,
    [Telphone] nvarchar(200) NULL,
    [QQOpenId] nvarchar(200) NULL,
    [DeptId] int NOT NULL DEFAULT 0,
    [IsAdmin] bit NOT NULL DEFAULT 0,
    [UserState] int NOT NULL DEFAULT 0,
    [LastLoginTime] datetime NULL,
    [Remarks] nvarchar(max) NULL,
    [CreateId] int NOT NULL DEFAULT 0,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [HgUserPreference](
    [UserId] int NOT NULL,
    [PreferenceItem] nvarchar(100) NOT NULL,
    [PreferenceValue] nvarchar(max) NULL,
    [Remarks] nvarchar(max) NULL,
    [UpdateTime] datetime NOT NULL DEFAULT (getdate()),
    CONSTRAINT [PK_HgUserPreference] PRIMARY KEY ([UserId], [PreferenceItem])
)
GO

CREATE TABLE [HgUserRole](
    [UserId] int NOT NULL,
    [RoleId] int NOT NULL,
    CONSTRAINT [PK_HgUserRole] PRIMARY KEY ([UserId], [RoleId])
)
GO

CREATE TABLE [HgViewSource](
    [PageKey] nvarchar(100) NOT NULL,
    [ViewName] nvarchar(100) NOT NULL,
    [FieldName] nvarchar(100) NOT NULL,
    [ChinaName] nvarchar(200) NULL,
    [OrderNo] int NOT NULL DEFAULT 0,
    [IsMust] bit NOT NULL DEFAULT 0,
    [IsEmpty] bit NOT NULL DEFAULT 0,
    CONSTRAINT [PK_HgViewSource] PRIMARY KEY ([PageKey], [ViewName], [FieldName])
)
GO

-- ERP 表（订单、退货、库存、采购、物流、销售平台）：每个企业的业务数据库及平台管理库（ErpOrderChange）
CREATE TABLE [ErpApiUser](
    [ApiUserId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [UserId] nvarchar(200) NULL,
    [UserHashCode] bigint NOT NULL DEFAULT 0,
    [UserFrom] nvarchar(200) NULL,
    [UserName] nvarchar(200) NULL,
    [AuthorizeUserIds] nvarchar(max) NULL,
    [IsActive] bit NOT NULL DEFAULT 0,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [ErpCustomer](
    [CustomerId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CustomerCode] nvarchar(200) NULL,
    [CustomerName] nvarchar(200) NULL,
    [Email] nvarchar(200) NULL,
    [Telephone] nvarchar(200) NULL,
    [Remarks] nvarchar(max) NULL,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [ErpAddress](
    [AddressId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [RelationId] int NOT NULL DEFAULT 0,
    [RelationType] nvarchar(200) NULL,
    [Contact] nvarchar(200) NULL,
    [MobilePhone] nvarchar(200) NULL,
    [TelePhone] nvarchar(200) NULL,
    [ZipCode] nvarchar(200) NULL,
    [Country] nvarchar(200) NULL,
    [Province] nvarchar(200) NULL,
    [City] nvarchar(200) NULL,
    [Area] nvarchar(200) NULL,
    [Address] nvarchar(max) NULL,
    [FullAddress] nvarchar(max) NULL,
    [Company] nvarchar(200) NULL,
    [Email] nvarchar(200) NULL,
    [IsDefault] bit NOT NULL DEFAULT 0,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [Creator] nvarchar(200) NULL,
    [OperateTime] datetime NULL,
    [Operator] nvarchar(200) NULL
)
GO

CREATE TABLE [ErpInvoice](
    [InvoiceId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [RelationId] int NOT NULL DEFAULT 0,
    [RelationType] nvarchar(200) NULL,
    [InvoiceTitle] nvarchar(200) NULL,
    [TaxNo] nvarchar(200) NULL,
    [Address] nvarchar(max) NULL,
    [Telephone] nvarchar(200) NULL,
    [BankName] nvarchar(200) NULL,
    [BankAccount] nvarchar(200) NULL,
    [IsDefault] bit NOT NULL DEFAULT 0,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [ErpBank](
    [BankId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [RelationId] int NOT NULL DEFAULT 0,
    [RelationType] nvarchar(200) NULL,
    [BankName] nvarchar(200) NULL,
    [AccountName] nvarchar(200) NULL,
    [AccountNo] nvarchar(200) NULL,
    [IsDefault] bit NOT NULL DEFAULT 0,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [ErpPaymentRecord](
    [PaymentRecordId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [OrderId] int NOT NULL DEFAULT 0,
    [PaymentNo] nvarchar(200) NULL,
    [PaymentAmount] decimal(18, 2) NOT NULL DEFAULT 0,
    [PaymentMethod] nvarchar(200) NULL,
    [PaymentTime] datetime NULL,
    [BankId] int NULL,
    [StatusCode] smallint NOT NULL DEFAULT 0,
    [Remarks] nvarchar(max) NULL,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [ErpOrder](
    [OrderId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [OrderNo] nvarchar(200) NULL,
    [UserId] nvarchar(200) NULL,
    [UserHashCode] bigint NOT NULL DEFAULT 0,
    [RelationType] nvarchar(200) NULL,
    [RelationId] nvarchar(200) NULL,
    [CustId] int NULL,
    [AddressId] int NULL,
    [InvoiceId] int NULL,
    [StatusCode] smallint NULL,
    [PaymentStatus] smallint NOT NULL DEFAULT 0,
    [LogisticStatus] smallint NOT NULL DEFAULT 0,
    [OutStoreStatus] smallint NOT NULL DEFAULT 0,
    [AllocationStatus] smallint NOT NULL DEFAULT 0,
    [OrderMark] nvarchar(200) NULL,
    [IsAbandoned] bit NOT NULL DEFAULT 0,
    [IsPrint] bit NOT NULL DEFAULT 0,
    [IsPrintDeclare] bit NOT NULL DEFAULT 0,
    [IsRemindPayment] bit NOT NULL DEFAULT 0,
    [PrintTime] datetime NULL,
    [OrderTime] datetime NULL,
    [RemindPaymentTime] datetime NULL,
    [PriceCurrency] nvarchar(200) NULL,
    [PayableAmount] decimal(18, 2) NOT NULL DEFAULT 0,
    [ShippingCost] decimal(18, 2) NOT NULL DEFAULT 0,
    [CounterFee] decimal(18, 2) NOT NULL DEFAULT 0,
    [CustServiceName] nvarchar(200) NULL,
    [OrderColumn1] nvarchar(200) NULL,
    [OrderColumn2] nvarchar(200) NULL,
    [OrderColumn3] nvarchar(200) NULL,
    [OrderColumn4] nvarchar(200) NULL,
    [OrderColumn5] nvarchar(200) NULL,
    [OrderColumn6] nvarchar(200) NULL,
    [OrderColumn7] nvarchar(200) NULL,
    [OrderColumn8] nvarchar(200) NULL,
    [OrderColumn9] nvarchar(200) NULL,
    [OrderColumn10] nvarchar(200) NULL,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [ErpOrderDetail](
    [OrderDetailId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [OrderId] int NOT NULL DEFAULT 0,
    [ProductId] int NOT NULL DEFAULT 0,
    [ProductSpecId] int NULL,
    [ProductName] nvarchar(200) NULL,
    [Sku] nvarchar(200) NULL,
    [ProductRealSku] nvarchar(200) NULL,
    [Price] decimal(18, 2) NOT NULL DEFAULT 0,
    [Amount] decimal(18, 2) NOT NULL DEFAULT 0,
    [Num] int NOT NULL DEFAULT 0,
    [OutNum] int NOT NULL DEFAULT 0,
    [AllocationNum] int NOT NULL DEFAULT 0,
    [PriceCurrency] nvarchar(200) NULL,
    [ProductPictureUrl] nvarchar(max) NULL,
    [ProductViewUrl] nvarchar(max) NULL,
    [DeclareCNName] nvarchar(200) NULL,
    [DeclareENName] nvarchar(200) NULL,
    [DeclaredPrice] decimal(18, 2) NOT NULL DEFAULT 0,
    [DeclareWeight] decimal(18, 2) NOT NULL DEFAULT 0,
    [Memo] nvarchar(max) NULL
)
GO

CREATE TABLE [ErpDelivery](
    [DeliveryId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [OrderId] int NOT NULL DEFAULT 0,
    [StoreId] int NULL,
    [LogisticId] int NULL,
    [LogisticModeId] int NULL,
    [LogisticModeCode] nvarchar(200) NULL,
    [LogisticColumn1] nvarchar(200) NULL,
    [LogisticColumn2] nvarchar(200) NULL,
    [LogisticColumn3] nvarchar(200) NULL,
    [LogisticTransitNo] nvarchar(200) NULL,
    [LogisticNo] nvarchar(200) NULL,
    [DomesticTrackingNo] nvarchar(200) NULL,
    [DomesticLogisticsCompany] nvarchar(200) NULL,
    [DomesticLogisticsCompanyId] bigint NOT NULL DEFAULT 0,
    [PackageHeight] decimal(18, 2) NOT NULL DEFAULT 0,
    [PackageLength] decimal(18, 2) NOT NULL DEFAULT 0,
    [PackageWidth] decimal(18, 2) NOT NULL DEFAULT 0,
    [PackageWeight] decimal(18, 2) NOT NULL DEFAULT 0,
    [PackageStatus] nvarchar(200) NULL,
    [DeliveryDate] datetime NULL,
    [IsCheckGoods] bit NOT NULL DEFAULT 0
)
GO

CREATE TABLE [ErpProduct](
    [ProductId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ProductCode] nvarchar(200) NULL,
    [ProductName] nvarchar(200) NULL,
    [ProductType] nvarchar(200) NULL,
    [Sku] nvarchar(200) NULL,
    [CatalogId] int NOT NULL DEFAULT 0,
    [StandardSalePrice] decimal(18, 2) NOT NULL DEFAULT 0,
    [PurchasePrice] decimal(18, 2) NOT NULL DEFAULT 0,
    [MainPic] nvarchar(max) NULL,
    [DeclareCNName] nvarchar(200) NULL,
    [DeclareENName] nvarchar(200) NULL,
    [DeclaredPrice] decimal(18, 2) NOT NULL DEFAULT 0,
    [DeclareWeight] decimal(18, 2) NOT NULL DEFAULT 0,
    [IsActive] bit NOT NULL DEFAULT 0,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [ErpProductSpec](
    [ProductSpecId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ProductId] int NOT NULL DEFAULT 0,
    [Sku] nvarchar(200) NULL,
    [SpecName] nvarchar(200) NULL,
    [SalePrice] decimal(18, 2) NOT NULL DEFAULT 0,
    [PicUrl] nvarchar(max) NULL
)
GO

CREATE TABLE [ErpProductGroup](
    [GroupId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ProductId] int NOT NULL DEFAULT 0,
    [SubProductId] int NOT NULL DEFAULT 0,
    [SubProductSpecId] int NULL,
    [ProductCount] int NOT NULL DEFAULT 0
)
GO

CREATE TABLE [ErpProductSupplier](
    [ProductSupplierId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ProductId] int NOT NULL DEFAULT 0,
    [SupplierId] int NOT NULL DEFAULT 0,
    [Moq] int NOT NULL DEFAULT 0,
    [SupplierOffer] decimal(18, 2) NOT NULL DEFAULT 0,
    [OfferTime] datetime NULL
)
GO

CREATE TABLE [ErpSupplier](
    [SupplierId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [SupplierCode] nvarchar(200) NULL,
    [SupplierName] nvarchar(200) NULL,
    [Contact] nvarchar(200) NULL,
    [Telephone] nvarchar(200) NULL,
    [Address] nvarchar(max) NULL,
    [Remarks] nvarchar(max) NULL,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [ErpStore](
    [StoreId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [StoreNo] nvarchar(200) NULL,
    [StoreName] nvarchar(200) NULL,
    [Head] nvarchar(200) NULL,
    [Address] nvarchar(max) NULL,
    [Telephone] nvarchar(200) NULL,
    [StoreType] nvarchar(200) NULL,
    [ManageState] nvarchar(200) NULL,
    [Remarks] nvarchar(max) NULL,
    [IsActive] bit NOT NULL DEFAULT 0,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [ErpShelfPosition](
    [ShelfPositionId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [StoreId] int NOT NULL DEFAULT 0,
    [PositionCode] nvarchar(200) NULL,
    [PositionName] nvarchar(200) NULL,
    [IsActive] bit NOT NULL DEFAULT 0,
    [Remarks] nvarchar(max) NULL,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [ErpStock](
    [StockId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [StoreId] int NOT NULL DEFAULT 0,
    [ProductId] int NOT NULL DEFAULT 0,
    [ProductSpecId] int NULL,
    [Sku] nvarchar(200) NULL,
    [PositionCode] nvarchar(200) NULL,
    [StockNum] int NOT NULL DEFAULT 0,
    [AllocationNum] int NOT NULL DEFAULT 0,
    [UpdateTime] datetime NOT NULL DEFAULT (getdate())
)
GO

CREATE TABLE [ErpInStore](
    [InStoreId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [InStoreNo] nvarchar(200) NULL,
    [InStoreDate] datetime NULL,
    [InStoreType] nvarchar(200) NULL,
    [RelationNo] nvarchar(200) NULL,
    [StoreId] int NOT NULL DEFAULT 0,
    [SupplyId] int NULL,
    [StatusCode] smallint NOT NULL DEFAULT 0,
    [TotalNum] int NOT NULL DEFAULT 0,
    [TotalAmount] decimal(18, 2) NOT NULL DEFAULT 0,
    [Remarks] nvarchar(max) NULL,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [ErpInStoreDetail](
    [InStoreDetailId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [InStoreId] int NOT NULL DEFAULT 0,
    [ProductId] int NOT NULL DEFAULT 0,
    [ProductSpecId] int NULL,
    [Sku] nvarchar(200) NULL,
    [ProductName] nvarchar(200) NULL,
    [Num] int NOT NULL DEFAULT 0,
    [Price] decimal(18, 2) NOT NULL DEFAULT 0,
    [Amount] decimal(18, 2) NOT NULL DEFAULT 0,
    [BatchNo] nvarchar(200) NULL,
    [PositionCode] nvarchar(200) NULL,
    [Remarks] nvarchar(max) NULL
)
GO

CREATE TABLE [ErpOutStore](
    [OutStoreId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [OutStoreNo] nvarchar(200) NULL,
    [OutStoreDate] datetime NULL,
    [OutStoreType] nvarchar(200) NULL,
    [RelationNo] nvarchar(200) NULL,
    [RelationId] int NULL,
    [CustId] int NULL,
    [StoreId] int NOT NULL DEFAULT 0,
    [StatusCode] smallint NOT NULL DEFAULT 0,
    [TotalNum] int NOT NULL DEFAULT 0,
    [TotalAmount] decimal(18, 2) NOT NULL DEFAULT 0,
    [Remarks] nvarchar(max) NULL,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [ErpOutStoreDetail](
    [OutStoreDetailId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [OutStoreId] int NOT NULL DEFAULT 0,
    [ProductId] int NOT NULL DEFAULT 0,
    [ProductSpecId] int NULL,
    [Sku] nvarchar(200) NULL,
    [ProductName] nvarchar(200) NULL,
    [Num] int NOT NULL DEFAULT 0,
    [Price] decimal(18, 2) NOT NULL DEFAULT 0,
    [Amount] decimal(18, 2) NOT NULL DEFAULT 0,
    [PositionCode] nvarchar(200) NULL,
    [Remarks] nvarchar(max) NULL
)
GO

CREATE TABLE [ErpReturnOrder](
    [ReturnOrderId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ReturnOrderNo] nvarchar(200) NULL,
    [ReturnOrderTime] datetime NULL,
    [OrderId] int NULL,
    [OrderNo] nvarchar(200) NULL,
    [CustId] int NULL,
    [StoreId] int NOT NULL DEFAULT 0,
    [StatusCode] smallint NOT NULL DEFAULT 0,
    [TotalNum] int NOT NULL DEFAULT 0,
    [TotalAmount] decimal(18, 2) NOT NULL DEFAULT 0,
    [Reason] nvarchar(max) NULL,
    [Remarks] nvarchar(max) NULL,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [ErpReturnOrderDetail](
    [ReturnOrderDetailId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ReturnOrderId] int NOT NULL DEFAULT 0,
    [ProductId] int NOT NULL DEFAULT 0,
    [ProductSpecId] int NULL,
    [Sku] nvarchar(200) NULL,
    [ProductName] nvarchar(200) NULL,
    [Num] int NOT NULL DEFAULT 0,
    [Price] decimal(18, 2) NOT NULL DEFAULT 0,
    [Amount] decimal(18, 2) NOT NULL DEFAULT 0,
    [Remarks] nvarchar(max) NULL
)
GO

CREATE TABLE [ErpLogistic](
    [LogisticId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [LogisticCode] nvarchar(200) NULL,
    [LogisticName] nvarchar(200) NULL,
    [LogisticColumn1] nvarchar(200) NULL,
    [LogisticColumn2] nvarchar(200) NULL,
    [LogisticColumn3] nvarchar(200) NULL,
    [LogisticColumn4] nvarchar(200) NULL,
    [LogisticColumn5] nvarchar(200) NULL,
    [LogisticColumn6] nvarchar(200) NULL,
    [SortNumber] int NOT NULL DEFAULT 0,
    [StatusCode] smallint NOT NULL DEFAULT 0,
    [Remarks] nvarchar(max) NULL,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [ErpLogisticMode](
    [LogisticModeId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [LogisticId] int NOT NULL DEFAULT 0,
    [LogisticModeCode] nvarchar(200) NULL,
    [LogisticMode] nvarchar(200) NULL,
    [LogisticModeEN] nvarchar(200) NULL,
    [AddressTemCode] nvarchar(200) NULL,
    [DeclarationTemCode] nvarchar(200) NULL,
    [CustomerAgreement] nvarchar(200) NULL,
    [SystemIsActive] bit NOT NULL DEFAULT 0,
    [IsActive] bit NOT NULL DEFAULT 0,
    [Remarks] nvarchar(max) NULL
)
GO

CREATE TABLE [ErpLogisticPrintTem](
    [PrintTemId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TemCode] nvarchar(200) NULL,
    [TemPath] nvarchar(max) NULL,
    [TemType] smallint NOT NULL DEFAULT 0,
    [IsCustom] bit NOT NULL DEFAULT 0,
    [LogisticCode] nvarchar(200) NULL,
    [PrintInterface] nvarchar(200) NULL,
    [Title] nvarchar(200) NULL,
    [Remark] nvarchar(max) NULL,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [ErpLogisticPlan](
    [LogisticPlanId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [LogisticPlanName] nvarchar(200) NULL,
    [StoreId] int NULL,
    [LogisticModeId] int NULL,
    [RuleJson] nvarchar(max) NULL,
    [OrderNo] int NOT NULL DEFAULT 0,
    [IsActive] bit NOT NULL DEFAULT 0,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [ErpTrackingNumPool](
    [TrackingNumPoolId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TrackingNumPoolName] nvarchar(200) NULL,
    [LogisticModeId] int NULL,
    [Remarks] nvarchar(max) NULL,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [ErpTrackingNum](
    [TrackingNumId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TrackingNumPoolId] int NOT NULL DEFAULT 0,
    [TrackingNum] nvarchar(200) NULL,
    [IsUsed] bit NOT NULL DEFAULT 0,
    [OrderId] int NULL,
    [CreateTime] datetime NOT NULL DEFAULT (getdate())
)
GO

CREATE TABLE [ErpMessage](
    [MessageId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [GroupKey] nvarchar(200) NULL,
    [GroupId] int NULL,
    [OrderId] int NULL,
    [UserHashCode] bigint NOT NULL DEFAULT 0,
    [RelationType] nvarchar(200) NULL,
    [RelationId] nvarchar(200) NULL,
    [SenderId] nvarchar(200) NULL,
    [SenderName] nvarchar(200) NULL,
    [ReceiverId] nvarchar(200) NULL,
    [Content] nvarchar(max) NULL,
    [IsRead] bit NOT NULL DEFAULT 0,
    [SendTime] datetime NULL
)
GO

CREATE TABLE [ErpMessageGroup](
    [GroupId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [GroupKey] nvarchar(200) NULL,
    [UserHashCode] bigint NOT NULL DEFAULT 0,
    [RelationType] nvarchar(200) NULL,
    [MessageType] smallint NOT NULL DEFAULT 0,
    [OtherUserId] nvarchar(200) NULL,
    [OtherUserName] nvarchar(200) NULL,
    [LastMessageCoutent] nvarchar(max) NULL,
    [LastMessageTime] datetime NULL,
    [UnreadCount] int NOT NULL DEFAULT 0,
    [LastMessageIsOwn] bit NOT NULL DEFAULT 0
)
GO

CREATE TABLE [ErpMessageTemplate](
    [TemplateId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Title] nvarchar(200) NULL,
    [Content] nvarchar(max) NULL,
    [TemplateType] nvarchar(200) NULL,
    [IsActive] bit NOT NULL DEFAULT 0,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [ErpSaleSiteMessage](
    [SaleSiteMessageId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [UserHashCode] bigint NOT NULL DEFAULT 0,
    [RelationType] nvarchar(200) NULL,
    [MessageId] nvarchar(200) NULL,
    [SenderName] nvarchar(200) NULL,
    [Subject] nvarchar(200) NULL,
    [Content] nvarchar(max) NULL,
    [IsRead] bit NOT NULL DEFAULT 0,
    [IsReplied] bit NOT NULL DEFAULT 0,
    [ReceiveTime] datetime NULL
)
GO

CREATE TABLE [ErpOnlineProduct](
    [OnlineProductId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [RelationId] nvarchar(200) NULL,
    [RelationType] nvarchar(200) NULL,
    [UserHashCode] bigint NOT NULL DEFAULT 0,
    [ProductName] nvarchar(200) NULL,
    [ParentSKU] nvarchar(200) NULL,
    [Price] decimal(18, 2) NOT NULL DEFAULT 0,
    [ProductUrl] nvarchar(max) NULL,
    [PicUrl] nvarchar(max) NULL,
    [CreateTime] datetime NOT NULL DEFAULT (getdate())
)
GO

CREATE TABLE [ErpOnlineProductSpec](
    [OnlineProductSpecId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [OnlineProductId] int NOT NULL DEFAULT 0,
    [SKU] nvarchar(200) NULL,
    [ProductId] int NOT NULL DEFAULT 0,
    [ProductSpecId] int NULL,
    [Price] decimal(18, 2) NOT NULL DEFAULT 0
)
GO

CREATE TABLE [ErpOrderChange](
    [ChangeId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [UserId] nvarchar(200) NULL,
    [RelationId] nvarchar(200) NULL,
    [RelationType] nvarchar(200) NULL,
    [ChangeTime] datetime NOT NULL DEFAULT (getdate()),
    [IsSync] bit NOT NULL DEFAULT 0,
    [NewStatus] nvarchar(200) NULL,
    [OldStatus] nvarchar(200) NULL
)
GO

CREATE TABLE [ErpWaitEvaluated](
    [WaitEvaluatedId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [OrderId] int NOT NULL DEFAULT 0,
    [IsEvaluation] bit NOT NULL DEFAULT 0,
    [Score] int NOT NULL DEFAULT 0,
    [Content] nvarchar(max) NULL,
    [EvaluationTime] datetime NULL,
    [CreateTime] datetime NOT NULL DEFAULT (getdate())
)
GO

CREATE TABLE [ErpPurOrder](
    [PurOrderId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [PurOrderNo] nvarchar(200) NULL,
    [PurDate] datetime NULL,
    [SupplyId] int NOT NULL DEFAULT 0,
    [PurUserId] int NOT NULL DEFAULT 0,
    [StoreId] int NOT NULL DEFAULT 0,
    [Contact] nvarchar(200) NULL,
    [TelePhone] nvarchar(200) NULL,
    [Discount] decimal(18, 2) NOT NULL DEFAULT 0,
    [DiscountAmount] decimal(18, 2) NOT NULL DEFAULT 0,
    [TotalNum] int NOT NULL DEFAULT 0,
    [TotalAmount] decimal(18, 2) NOT NULL DEFAULT 0,
    [PlanArrivalDate] datetime NULL,
    [ArrivalAddress] nvarchar(max) NULL,
    [StatusCode] smallint NOT NULL DEFAULT 0,
    [Remarks] nvarchar(max) NULL,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [ErpPurOrderDetail](
    [PurOrderDetailId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [PurOrderId] int NOT NULL DEFAULT 0,
    [ProductId] int NOT NULL DEFAULT 0,
    [ProductSpecId] int NULL,
    [Sku] nvarchar(200) NULL,
    [ProductName] nvarchar(200) NULL,
    [PurNum] int NOT NULL DEFAULT 0,
    [ArrivalNum] int NOT NULL DEFAULT 0,
    [Price] decimal(18, 2) NOT NULL DEFAULT 0,
    [Amount] decimal(18, 2) NOT NULL DEFAULT 0,
    [Remarks] nvarchar(max) NULL
)
GO

CREATE TABLE [ErpArrivalRecordDetail](
    [ArrivalRecordDetailId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [PurOrderId] int NOT NULL DEFAULT 0,
    [PurOrderDetailId] int NOT NULL DEFAULT 0,
    [ProductId] int NOT NULL DEFAULT 0,
    [Sku] nvarchar(200) NULL,
    [ArrivalNum] int NOT NULL DEFAULT 0,
    [Remarks] nvarchar(max) NULL,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [ErpPurReturnOrder](
    [PurReturnOrderId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [PurReturnOrderNo] nvarchar(200) NULL,
    [ReturnDate] datetime NULL,
    [RelationId] nvarchar(200) NULL,
    [SupplyId] int NOT NULL DEFAULT 0,
    [PurUserId] int NOT NULL DEFAULT 0,
    [StoreId] int NOT NULL DEFAULT 0,
    [Contact] nvarchar(200) NULL,
    [TelePhone] nvarchar(200) NULL,
    [Discount] decimal(18, 2) NOT NULL DEFAULT 0,
    [DiscountAmount] decimal(18, 2) NOT NULL DEFAULT 0,
    [TotalNum] int NOT NULL DEFAULT 0,
    [TotalAmount] decimal(18, 2) NOT NULL DEFAULT 0,
    [StatusCode] smallint NOT NULL DEFAULT 0,
    [Remarks] nvarchar(max) NULL,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [ErpPurReturnOrderDetail](
    [PurReturnOrderDetailId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [PurReturnOrderId] int NOT NULL DEFAULT 0,
    [ProductId] int NOT NULL DEFAULT 0,
    [ProductSpecId] int NULL,
    [Sku] nvarchar(200) NULL,
    [ProductName] nvarchar(200) NULL,
    [ReturnNum] int NOT NULL DEFAULT 0,
    [Price] decimal(18, 2) NOT NULL DEFAULT 0,
    [Amount] decimal(18, 2) NOT NULL DEFAULT 0,
    [Remarks] nvarchar(max) NULL
)
GO

CREATE TABLE [ErpPurPlan](
    [PurPlanId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [PurPlanNo] nvarchar(200) NULL,
    [PurPlanTitle] nvarchar(200) NULL,
    [StoreId] int NOT NULL DEFAULT 0,
    [SubmitTime] datetime NULL,
    [StatusCode] smallint NOT NULL DEFAULT 0,
    [Remarks] nvarchar(max) NULL,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [ErpPurPlanDetail](
    [PurPlanDetailId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [PurPlanId] int NOT NULL DEFAULT 0,
    [ProductId] int NOT NULL DEFAULT 0,
    [ProductSpecId] int NULL,
    [SKU] nvarchar(200) NULL,
    [ProductName] nvarchar(200) NULL,
    [PlanNum] int NOT NULL DEFAULT 0,
    [SupplierId] int NULL,
    [Price] decimal(18, 2) NOT NULL DEFAULT 0,
    [Remarks] nvarchar(max) NULL
)
GO

CREATE TABLE [ErpPurProposal](
    [PurProposalId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [StoreId] int NOT NULL DEFAULT 0,
    [ProductId] int NOT NULL DEFAULT 0,
    [ProductSpecId] int NULL,
    [Sku] nvarchar(200) NULL,
    [SupplierId] int NOT NULL DEFAULT 0,
    [ProposalNum] int NOT NULL DEFAULT 0,
    [CreateTime] datetime NOT NULL DEFAULT (getdate())
)
GO

-- ERP 物流：面单参数、包裹跟踪记录
CREATE TABLE [ErpLogisticParam](
    [ParamId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ParamCode] nvarchar(100) NULL,
    [ParamName] nvarchar(200) NULL,
    [ParamType] nvarchar(100) NULL,
    [OrderNo] int NOT NULL DEFAULT 0
)
GO

CREATE TABLE [ErpPackageTrack](
    [PackageTrackId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [OrderId] int NOT NULL DEFAULT 0,
    [DeliveryId] int NOT NULL DEFAULT 0,
    [TrackingNo] nvarchar(200) NULL,
    [TrackTime] datetime NULL,
    [Location] nvarchar(200) NULL,
    [Content] nvarchar(max) NULL
)
GO
