-- 业务表（培训考试、门户内容）：每个企业的业务数据库
CREATE TABLE [HgNote](
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [LessionId] int NOT NULL DEFAULT 0,
    [MemberId] int NOT NULL DEFAULT 0,
    [NoteContent] nvarchar(max) NULL,
    [PlayTime] nvarchar(200) NULL,
    [NoteCustomer1] nvarchar(max) NULL
)
GO

CREATE TABLE [LibraryTask](
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CreateTime] datetime NOT NULL DEFAULT (getdate())
)
GO

CREATE TABLE [ProGrade](
    [GradeId] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TrainId] bigint NOT NULL DEFAULT 0
)
GO

CREATE TABLE [ProHistoryRecord](
    [RecordId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [RecordName] nvarchar(200) NULL,
    [RecordType] nvarchar(200) NULL,
    [TypeCodeId] int NOT NULL DEFAULT 0,
    [UserId] int NOT NULL DEFAULT 0,
    [UserName] nvarchar(200) NULL,
    [RecordTime] datetime NOT NULL DEFAULT (getdate()),
    [Record1] nvarchar(200) NULL,
    [Record2] nvarchar(200) NULL,
    [RecordCount] int NOT NULL DEFAULT 0
)
GO

CREATE TABLE [ProTestAnswer](
    [GradeId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [QuestionId] bigint NOT NULL DEFAULT 0,
    [AnswerText] nvarchar(max) NULL,
    [AnswerTime] nvarchar(max) NULL,
    [JudgeScore] decimal(18, 2) NOT NULL DEFAULT 0,
    [JudgeResult] nvarchar(200) NULL,
    [JudgeRemarks] nvarchar(max) NULL,
    [TestGradeid] nvarchar(200) NULL
)
GO

CREATE TABLE [ProTestGrade](
    [GradeId] nvarchar(100) NOT NULL PRIMARY KEY,
    [AccountId] bigint NOT NULL DEFAULT 0,
    [PaperId] bigint NOT NULL DEFAULT 0,
    [TrainId] bigint NOT NULL DEFAULT 0,
    [AttendPaperId] bigint NOT NULL DEFAULT 0,
    [StatusCode] int NOT NULL DEFAULT 0,
    [BeginTime] datetime NOT NULL DEFAULT (getdate()),
    [EndTime] datetime NOT NULL DEFAULT (getdate()),
    [LastUpdateTime] datetime NOT NULL DEFAULT (getdate()),
    [TestTime] int NOT NULL DEFAULT 0,
    [TotalScore] decimal(18, 2) NOT NULL DEFAULT 0,
    [GradeScore] decimal(18, 2) NOT NULL DEFAULT 0,
    [GradeRate] decimal(18, 2) NOT NULL DEFAULT 0,
    [IsPass] nvarchar(200) NULL,
    [HasSaveAnswerToDb] nvarchar(max) NULL,
    [IsReExam] nvarchar(200) NULL,
    [UserAnswer] nvarchar(max) NULL,
    [LastTestIp] nvarchar(200) NULL,
    [IsValid] nvarchar(200) NULL,
    [EarnIntegral] decimal(18, 2) NULL
)
GO

CREATE TABLE [ProTrain](
    [TrainId] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TrainNo] nvarchar(200) NULL,
    [TrainName] nvarchar(200) NULL,
    [TrainExt01] nvarchar(max) NULL,
    [Introduction] nvarchar(max) NULL,
    [TrainTypeId] bigint NOT NULL DEFAULT 0,
    [CatalogId] int NOT NULL DEFAULT 0,
    [BeginTime] datetime NULL,
    [EndTime] datetime NULL,
    [LearnCount] int NULL,
    [Creator] int NOT NULL DEFAULT 0,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [UpdateTime] datetime NOT NULL DEFAULT (getdate())
)
GO

CREATE TABLE [ProTrainAccount](
    [TrainAccountId] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TrainId] bigint NOT NULL DEFAULT 0,
    [OwnerId] int NOT NULL DEFAULT 0,
    [OwnerTypeCode] int NOT NULL DEFAULT 0,
    [IsFromBatch] nvarchar(200) NULL,
    [IsReexam] nvarchar(200) NULL
)
GO

CREATE TABLE [ProTrainGrade](
    [TrainGradeId] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TrainId] bigint NOT NULL DEFAULT 0,
    [LessonId] bigint NOT NULL DEFAULT 0,
    [AccountId] int NOT NULL DEFAULT 0,
    [BeginTime] datetime NULL,
    [EndTime] datetime NULL,
    [AttendTimes] int NULL,
    [AttendHour] decimal(18, 2) NULL,
    [LessonUpdateTime] datetime NULL,
    [GradeStatusCode] nvarchar(200) NULL,
    [EarnIntegral] decimal(18, 2) NOT NULL DEFAULT 0,
    [Creator] int NOT NULL DEFAULT 0,
    [CreateTime] datetime NOT NULL DEFAULT (getdate())
)
GO

CREATE TABLE [ProTrainGradeDetail](
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TrainGradeId] bigint NOT NULL DEFAULT 0,
    [BeginTime] datetime NULL,
    [EndTime] datetime NULL,
    [IsOnline] nvarchar(200) NULL,
    [CurrentPoint] nvarchar(200) NULL,
    [AttendHour] decimal(18, 2) NULL,
    [CreateTime] datetime NULL
)
GO

CREATE TABLE [ProTrainLesson](
    [ItemId] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TrainId] bigint NOT NULL DEFAULT 0,
    [LessonId] bigint NOT NULL DEFAULT 0,
    [LessonName] nvarchar(200) NULL,
    [LessonType] nvarchar(200) NULL,
    [Integral] decimal(18, 2) NOT NULL DEFAULT 0,
    [LessonHours] int NULL,
    [BeginTime] datetime NULL,
    [EndTime] datetime NULL,
    [ListOrder] int NOT NULL DEFAULT 0,
    [IsFree] nvarchar(200) NULL,
    [PlayTimeDefault] int NULL,
    [PayAmount] decimal(18, 2) NULL
)
GO

CREATE TABLE [ProTrainTest](
    [ItemId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TrainId] bigint NOT NULL DEFAULT 0,
    [PaperId] bigint NOT NULL DEFAULT 0,
    [PaperName] nvarchar(200) NULL,
    [BeginTime] datetime NULL,
    [EndTime] datetime NULL,
    [TestTime] int NOT NULL DEFAULT 0,
    [AllowTimes] int NOT NULL DEFAULT 0,
    [PassGradeScore] decimal(18, 2) NOT NULL DEFAULT 0,
    [IsOrderQuestion] nvarchar(200) NULL,
    [GetScoreRule] nvarchar(200) NULL,
    [LateTime] int NULL,
    [ProhibitTime] int NULL,
    [CreateTime] datetime NULL
)
GO

CREATE TABLE [ProTrainType](
    [TrainTypeId] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TrainTypeNo] nvarchar(200) NULL,
    [TrainTypeName] nvarchar(200) NULL,
    [ProItem] nvarchar(200) NULL,
    [IsSystem] nvarchar(200) NULL,
    [Creator] int NOT NULL DEFAULT 0,
    [CreateTime] datetime NOT NULL DEFAULT (getdate())
)
GO

CREATE TABLE [ResComment](
    [CommentId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CommentType] nvarchar(200) NULL,
    [TrainId] bigint NOT NULL DEFAULT 0,
    [Content] nvarchar(max) NULL,
    [CommentUserId] int NOT NULL DEFAULT 0,
    [CommentName] nvarchar(200) NULL,
    [CommentIp] nvarchar(200) NULL,
    [CommentTime] datetime NOT NULL DEFAULT (getdate()),
    [Custom1] nvarchar(200) NULL,
    [Custom2] nvarchar(200) NULL,
    [Custom3] nvarchar(200) NULL
)
GO

CREATE TABLE [ResFavorite](
    [FavoriteId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [FavoriteUserId] int NOT NULL DEFAULT 0,
    [RelatId] int NOT NULL DEFAULT 0,
    [FavoriteType] nvarchar(200) NULL,
    [FavoriteState] bit NOT NULL DEFAULT 0,
    [FavoriteTime] datetime NOT NULL DEFAULT (getdate())
)
GO

CREATE TABLE [ResForum](
    [ForumId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ReturnID] int NOT NULL DEFAULT 0,
    [ReturnNumber] int NULL,
    [Subject] nvarchar(200) NULL,
    [Content] nvarchar(max) NULL,
    [LabelCode] nvarchar(200) NULL,
    [PostId] int NOT NULL DEFAULT 0,
    [PostName] nvarchar(200) NULL,
    [PostIP] nvarchar(200) NULL,
    [PostTime] datetime NOT NULL DEFAULT (getdate()),
    [LookCount] int NULL,
    [ReplyCount] int NULL,
    [Accusation] nvarchar(max) NULL
)
GO

CREATE TABLE [ResLectuer](
    [LectuerId] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [LectuerCode] nvarchar(200) NULL,
    [LectuerName] nvarchar(200) NULL,
    [Intruduction] nvarchar(max) NULL,
    [CatalogId] int NOT NULL DEFAULT 0,
    [Creator] int NOT NULL DEFAULT 0,
    [CreateTime] datetime NOT NULL DEFAULT (getdate())
)
GO

CREATE TABLE [ResLesson](
    [LessonId] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [LessonCode] nvarchar(200) NULL,
    [LessonName] nvarchar(200) NULL,
    [LessonExt01] nvarchar(max) NULL,
    [LessonType] nvarchar(200) NULL,
    [LessonTypeCode] nvarchar(200) NULL,
    [LessonInTroduction] nvarchar(max) NULL,
    [OldFileName] nvarchar(200) NULL,
    [SourceUrl] nvarchar(max) NULL,
    [LectuerId] bigint NOT NULL DEFAULT 0,
    [LectuerName] nvarchar(200) NULL,
    [CatalogId] int NOT NULL DEFAULT 0,
    [LessonHour] decimal(18, 2) NOT NULL DEFAULT 0,
    [OPens] bit NOT NULL DEFAULT 0,
    [BrowseCount] int NULL,
    [CommentCount] int NULL,
    [LearnCount] int NULL,
    [Creator] int NOT NULL DEFAULT 0,
    [CreateTime] datetime NOT NULL DEFAULT (getdate())
)
GO

CREATE TABLE [ResLike](
    [LikeId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [LikeUserId] int NOT NULL DEFAULT 0,
    [RelatId] int NOT NULL DEFAULT 0,
    [LikeType] nvarchar(200) NULL,
    [LikeState] bit NOT NULL DEFAULT 0,
    [LikeTime] datetime NOT NULL DEFAULT (getdate())
)
GO

CREATE TABLE [ResPaper](
    [PaperId] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [PaperNo] nvarchar(200) NULL,
    [PaperName] nvarchar(200) NULL,
    [PaperClassCode] nvarchar(200) NULL,
    [CatalogId] int NOT NULL DEFAULT 0,
    [SelectQuestionModeCode] int NOT NULL DEFAULT 0,
    [StatusCode] int NOT NULL DEFAULT 0,
    [TestTime] int NOT NULL DEFAULT 0,
    [QuestionNum] int NOT NULL DEFAULT 0,
    [TotalScore] decimal(18, 2) NOT NULL DEFAULT 0,
    [OutdatedDate] datetime NULL,
    [PaperNote] nvarchar(max) NULL,
    [Remarks] nvarchar(max) NULL,
    [Creator] int NOT NULL DEFAULT 0,
    [CreateTime] datetime NOT NULL DEFAULT (getdate())
)
GO

CREATE TABLE [ResPaperItem](
    [PaperItemId] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [PaperId] bigint NOT NULL DEFAULT 0,
    [PaperNodeId] bigint NOT NULL DEFAULT 0,
    [QuestionTypeId] bigint NOT NULL DEFAULT 0,
    [CatalogIds] nvarchar(max) NULL,
    [CatalogId] nvarchar(200) NULL,
    [CatalogName] nvarchar(200) NULL,
    [QuestionNum] int NOT NULL DEFAULT 0,
    [QuestionScore] decimal(18, 2) NOT NULL DEFAULT 0,
    [ExamTime] smallint NULL,
    [RubOne] int NOT NULL DEFAULT 0,
    [RubTwo] int NOT NULL DEFAULT 0,
    [RubThree] int NOT NULL DEFAULT 0,
    [RubFour] int NOT NULL DEFAULT 0,
    [RubFive] int NOT NULL DEFAULT 0,
    [NotLimit] int NULL,
    [CreateTime] datetime NULL
)
GO

CREATE TABLE [ResPaperNode](
    [PaperNodeId] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [PaperId] bigint NOT NULL DEFAULT 0,
    [PaperNodeName] nvarchar(200) NULL,
    [PaperNodeDesc] nvarchar(max) NULL,
    [ListOrder] int NOT NULL DEFAULT 0,
    [QuestionTypeId] int NOT NULL DEFAULT 0,
    [QuestionNum] int NOT NULL DEFAULT 0,
    [QuestionScore] decimal(18, 2) NOT NULL DEFAULT 0,
    [TotalScore] decimal(18, 2) NOT NULL DEFAULT 0,
    [QuestionTestTime] smallint NULL,
    [CreateTime] datetime NULL
)
GO

CREATE TABLE [ResPaperNodeQuestion](
    [PaperNodeIdIndex] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [PaperId] bigint NOT NULL DEFAULT 0,
    [PaperNodeId] bigint NOT NULL DEFAULT 0,
    [QuestionId] bigint NOT NULL DEFAULT 0,
    [ListOrder] int NOT NULL DEFAULT 0,
    [PaperQuestionScore] decimal(18, 2) NOT NULL DEFAULT 0,
    [PaperQuestionExamTime] smallint NULL,
    [ExtendInfo] nvarchar(max) NULL,
    [CreateTime] datetime NULL
)
GO

CREATE TABLE [ResQuestion](
    [QuestionId] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [QuestionCode] nvarchar(200) NULL,
    [CatalogId] int NOT NULL DEFAULT 0,
    [QuestionTypeId] bigint NOT NULL DEFAULT 0,
    [QuestionBaseTypeCode] nvarchar(200) NULL,
    [ParentQuestionId] int NOT NULL DEFAULT 0,
    [QuestionText] nvarchar(max) NULL,
    [SelectAnswer] nvarchar(max) NULL,
    [SelectAnswerScore] nvarchar(max) NULL,
    [StandardAnswer] nvarchar(max) NULL,
    [QuestionAnalysis] nvarchar(max) NULL,
    [OperateTypeCode] nvarchar(200) NULL,
    [AnswerNum] int NULL,
    [EachOptionScore] decimal(18, 2) NOT NULL DEFAULT 0,
    [Score] decimal(18, 2) NOT NULL DEFAULT 0,
    [ExamTime] smallint NOT NULL DEFAULT 0,
    [HardGrade] nvarchar(200) NULL,
    [QuestionStatusCode] nvarchar(200) NULL,
    [Source] nvarchar(200) NULL,
    [OutdatedDate] datetime NULL,
    [Creator] bigint NOT NULL DEFAULT 0,
    [CreateTime] datetime NOT NULL DEFAULT (getdate()),
    [ModifyTime] datetime NOT NULL DEFAULT (getdate())
)
GO

CREATE TABLE [ResQuestionType](
    [QuestionTypeId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TypeCode] nvarchar(200) NULL,
    [TypeName] nvarchar(200) NULL,
    [OrderFiled] int NOT NULL DEFAULT 0,
    [Creator] int NOT NULL DEFAULT 0,
    [CreateTime] datetime NOT NULL DEFAULT (getdate())
)
GO

CREATE TABLE [ResRandPaper](
    [Id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [PaperId] bigint NOT NULL DEFAULT 0,
    [RandJsonPaerId] nvarchar(max) NULL,
    [RealQcount] int NOT NULL DEFAULT 0,
    [DesignQcount] int NOT NULL DEFAULT 0,
    [PaperSource] decimal(18, 2) NOT NULL DEFAULT 0,
    [Opeater] int NOT NULL DEFAULT 0,
    [OperateDate] datetime NOT NULL DEFAULT (getdate())
)
GO

CREATE TABLE [ResRead](
    [ReadId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [RelatId] int NOT NULL DEFAULT 0,
    [ReadType] nvarchar(200) NULL
)
GO

CREATE TABLE [ResReply](
    [ReplyId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ReplyCode] nvarchar(200) NULL,
    [ReplyCodeId] int NOT NULL DEFAULT 0,
    [Content] nvarchar(max) NULL,
    [ReplyUserId] int NOT NULL DEFAULT 0,
    [ReplyUserName] nvarchar(200) NULL,
    [ReplyIp] nvarchar(200) NULL,
    [ReplyTime] datetime NOT NULL DEFAULT (getdate()),
    [Accusation] nvarchar(max) NULL,
    [Remaark] nvarchar(max) NULL
)
GO

CREATE TABLE [CmsFiles](
    [FileId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CatalogId] int NOT NULL DEFAULT 0,
    [Title] nvarchar(200) NULL,
    [KeyBoard] nvarchar(200) NULL,
    [Summary] nvarchar(max) NULL,
    [FilePath] nvarchar(max) NULL,
    [FileImg] nvarchar(max) NULL
)
GO

CREATE TABLE [CmsNews](
    [NewId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CatalogId] int NOT NULL DEFAULT 0,
    [Title] nvarchar(200) NULL,
    [KeyBoard] nvarchar(200) NULL,
    [Summary] nvarchar(max) NULL,
    [NewPath] nvarchar(max) NULL,
    [NewImg] nvarchar(max) NULL,
    [BrowseNumber] int NULL
)
GO

CREATE TABLE [CmsNotes](
    [NoteId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CatalogId] int NOT NULL DEFAULT 0,
    [Title] nvarchar(200) NULL,
    [Nick] nvarchar(200) NULL,
    [Name] nvarchar(200) NULL,
    [Content] nvarchar(max) NULL
)
GO

CREATE TABLE [CmsSoftWareService](
    [SoftId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [SoftName] nvarchar(200) NULL,
    [ReleaseDate] datetime NOT NULL DEFAULT (getdate()),
    [NewPath] nvarchar(max) NULL,
    [Picurl] nvarchar(max) NULL,
    [Content] nvarchar(max) NULL
)
GO

