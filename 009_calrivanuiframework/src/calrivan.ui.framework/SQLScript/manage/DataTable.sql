-- 平台管理表：平台管理库
CREATE TABLE [MngAccountApply](
    [ApplyId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [EnterpriseCode] nvarchar(200) NULL,
    [EnterpriseName] nvarchar(200) NULL,
    [Contact] nvarchar(200) NULL,
    [Mobile] nvarchar(200) NULL,
    [Telphone] nvarchar(200) NULL,
    [Email] nvarchar(200) NULL,
    [Remarks] nvarchar(max) NULL,
    [CreateTime] datetime NULL,
    [VerifyCode] nvarchar(200) NULL,
    [VerifyOuttime] datetime NULL,
    [IsVerify] bit NOT NULL DEFAULT 0,
    [VerifyTime] datetime NULL,
    [ApplyState] int NOT NULL DEFAULT 0,
    [ExamineResult] nvarchar(200) NULL,
    [Examiner] nvarchar(200) NULL,
    [ExamineTime] datetime NULL
)
GO

CREATE TABLE [MngApp](
    [AppCode] nvarchar(100) NOT NULL PRIMARY KEY,
    [OrderNo] int NOT NULL DEFAULT 0
)
GO

CREATE TABLE [MngEdition](
    [EditionId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [EditionName] nvarchar(200) NULL,
    [IsActive] bit NOT NULL DEFAULT 0,
    [CreateTime] datetime NULL,
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [MngEditionApp](
    [EditionId] int NOT NULL,
    [AppCode] nvarchar(100) NOT NULL,
    CONSTRAINT [PK_MngEditionApp] PRIMARY KEY ([EditionId], [AppCode])
)
GO

CREATE TABLE [MngEnterprise](
    [EnterpriseId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [EnterpriseCode] nvarchar(200) NULL,
    [EnterpriseName] nvarchar(200) NULL,
    [CatalogId] int NOT NULL DEFAULT 0,
    [Contact] nvarchar(200) NULL,
    [Mobile] nvarchar(200) NULL,
    [Telphone] nvarchar(200) NULL,
    [Email] nvarchar(200) NULL,
    [Birthday] datetime NULL,
    [Address] nvarchar(max) NULL,
    [Remarks] nvarchar(max) NULL,
    [EnterpriseState] smallint NOT NULL DEFAULT 0,
    [AccountType] int NOT NULL DEFAULT 0,
    [LimitUserNum] int NOT NULL DEFAULT 0,
    [TryoutEndTime] datetime NULL,
    [Rental] decimal(18, 2) NOT NULL DEFAULT 0,
    [RentalTime] datetime NULL,
    [RentalEndTime] datetime NULL,
    [DatabaseName] nvarchar(200) NULL,
    [DatafileName] nvarchar(200) NULL,
    [LogfileName] nvarchar(200) NULL,
    [CreateTime] datetime NULL,
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [MngEnterpriseApp](
    [EnterpriseId] int NOT NULL,
    [AppCode] nvarchar(100) NOT NULL,
    CONSTRAINT [PK_MngEnterpriseApp] PRIMARY KEY ([EnterpriseId], [AppCode])
)
GO

CREATE TABLE [MngEnterpriseRental](
    [RentalId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [EnterpriseId] int NOT NULL DEFAULT 0,
    [Rental] decimal(18, 2) NOT NULL DEFAULT 0,
    [LimitUserNum] int NOT NULL DEFAULT 0,
    [EentalEndTime] datetime NULL,
    [PayType] nvarchar(200) NULL,
    [PayAccount] nvarchar(200) NULL,
    [OrderCode] nvarchar(200) NULL,
    [RentalState] int NOT NULL DEFAULT 0,
    [UserId] int NOT NULL DEFAULT 0,
    [CreateTime] datetime NULL,
    [Creator] nvarchar(200) NULL
)
GO

CREATE TABLE [MngPasswordApply](
    [ApplyId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [EnterpriseId] int NOT NULL DEFAULT 0,
    [EnterpriseCode] nvarchar(200) NULL,
    [EnterpriseName] nvarchar(200) NULL,
    [Email] nvarchar(200) NULL,
    [Remarks] nvarchar(max) NULL,
    [CreateTime] datetime NULL,
    [VerifyCode] nvarchar(200) NULL,
    [VerifyOuttime] datetime NULL,
    [IsVerify] bit NOT NULL DEFAULT 0,
    [VerifyTime] datetime NULL,
    [IpAddress] nvarchar(max) NULL,
    [LoginName] nvarchar(200) NULL
)
GO

