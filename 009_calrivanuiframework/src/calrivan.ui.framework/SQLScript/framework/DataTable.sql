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

