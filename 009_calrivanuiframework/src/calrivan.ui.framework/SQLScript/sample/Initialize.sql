-- 演示企业的示例数据：研发部、普通用户 zhangsan / 123456（角色“员工”）、一场考试活动、一场学习活动、两条新闻
INSERT INTO HgDept (DeptName, ParentDeptId, DeptIdPath, LevelNum, OrderNo, HasChild, Remarks, CreateTime, Creator) VALUES (N'研发部', 1, '1/2/', 2, 1, 0, N'', GETDATE(), N'系统')
GO
UPDATE HgDept SET HasChild = 1 WHERE DeptId = 1
GO
INSERT INTO HgUser (LoginName, Password, RealName, UserCode, UserSex, Email, Mobile, DeptId, IsAdmin, UserState, CreateId, CreateTime, Creator) VALUES ('zhangsan', '8785Ox975b8=', N'张三', 'E001', N'男', 'zhangsan@calrivan.local', '13900000001', 2, 0, 1, 1, GETDATE(), N'系统管理员')
GO
INSERT INTO HgRole (RoleName, CatalogId, Remarks, CreateTime, Creator) SELECT N'员工', CatalogId, N'参加培训考试，查看币种汇率', GETDATE(), N'系统管理员' FROM HgCatalog WHERE TypeCode = 'role' AND ParentCatalogId = 0
GO
INSERT INTO HgRolePermission (RoleId, PermissionCode) VALUES
(1, 'hg_hr'), (1, 'hr_learn'), (1, 'm_onlineexam'), (1, 'm_onlineexam_index'), (1, 'm_onlinetrain'), (1, 'm_onlinetrain_index'),
(1, 'hg_framework'), (1, 'fw_basic'), (1, 'm_currency'), (1, 'm_currency_index')
GO
INSERT INTO HgUserRole (UserId, RoleId) SELECT UserId, 1 FROM HgUser WHERE LoginName = 'zhangsan'
GO
INSERT INTO ResPaper (PaperNo, PaperName, PaperClassCode, CatalogId, SelectQuestionModeCode, StatusCode, TestTime, QuestionNum, TotalScore, PaperNote, Remarks, Creator, CreateTime)
SELECT 'P001', N'安全生产知识测试卷', '', CatalogId, 1, 4, 60, 0, 100, N'', N'', 1, GETDATE() FROM HgCatalog WHERE TypeCode = 'exampaper' AND ParentCatalogId = 0
GO
INSERT INTO ResLesson (LessonCode, LessonName, LessonType, LessonTypeCode, LessonInTroduction, LectuerId, CatalogId, LessonHour, OPens, BrowseCount, CommentCount, Creator, CreateTime)
SELECT 'L001', N'新员工入职培训', N'视频', 'normal', N'公司制度与文化', 0, CatalogId, 2, 1, 0, 0, 1, GETDATE() FROM HgCatalog WHERE TypeCode = 'lesson' AND ParentCatalogId = 0
GO
INSERT INTO ProTrain (TrainNo, TrainName, Introduction, TrainTypeId, CatalogId, BeginTime, EndTime, LearnCount, Creator, CreateTime, UpdateTime)
SELECT 'A001', N'2026年度安全生产考试', N'全员参加', 1, CatalogId, '2026-01-01 00:00:00', '2099-12-31 00:00:00', 0, 1, GETDATE(), GETDATE() FROM HgCatalog WHERE TypeCode = 'proactiviy' AND ParentCatalogId = 0
GO
INSERT INTO ProTrain (TrainNo, TrainName, Introduction, TrainTypeId, CatalogId, BeginTime, EndTime, LearnCount, Creator, CreateTime, UpdateTime)
SELECT 'A002', N'新员工入职学习', N'研发部新员工', 2, CatalogId, '2026-01-01 00:00:00', '2099-12-31 00:00:00', 0, 1, GETDATE(), GETDATE() FROM HgCatalog WHERE TypeCode = 'proactiviy' AND ParentCatalogId = 0
GO
INSERT INTO ProTrainTest (TrainId, PaperId, PaperName, BeginTime, EndTime, TestTime, AllowTimes, PassGradeScore, IsOrderQuestion, GetScoreRule, CreateTime) VALUES
(1, 1, N'安全生产知识测试卷', '2026-01-01 00:00:00', '2099-12-31 00:00:00', 60, 3, 60, 'N', '{"MoreChooseRule":"2","BoxRule":"2"}', GETDATE())
GO
INSERT INTO ProTrainLesson (TrainId, LessonId, LessonName, LessonType, Integral, LessonHours, BeginTime, EndTime, ListOrder, IsFree) VALUES
(2, 1, N'新员工入职培训', N'视频', 2, 2, '2026-01-01 00:00:00', '2099-12-31 00:00:00', 1, 'Y')
GO
INSERT INTO ProTrainAccount (TrainId, OwnerId, OwnerTypeCode) VALUES (1, 1, 2), (2, 2, 2)
GO
INSERT INTO CmsNews (CatalogId, Title, KeyBoard, Summary, NewPath, NewImg, BrowseNumber)
SELECT CatalogId, N'平台上线通知', N'通知', N'在线学习平台正式上线', '', '', 0 FROM HgCatalog WHERE TypeCode = 'news' AND ParentCatalogId = 0
GO
INSERT INTO CmsNews (CatalogId, Title, KeyBoard, Summary, NewPath, NewImg, BrowseNumber)
SELECT CatalogId, N'年度培训计划发布', N'培训', N'2026年度培训计划', '', '', 0 FROM HgCatalog WHERE TypeCode = 'news' AND ParentCatalogId = 0
GO
-- issue3-b 标签：课程标签两个
INSERT INTO HgMark (MarkGroup, MarkKey, MarkTitle, MarkColor, OrderNo, IsSystem, CreateTime, Creator) VALUES
('Lesson', N'必修', N'必修', '#cc0000', 1, 0, GETDATE(), N'系统管理员'),
('Lesson', N'选修', N'选修', '#009900', 2, 0, GETDATE(), N'系统管理员')
GO
-- issue3-c 邮件通知、定时任务: 演示企业的两条邮件发送记录（一条成功、一条地址有误而失败）和两个定时任务
INSERT INTO HgNotifyMail (NotifyType, RelativeId, MallAddress, DisplayName, Title, Content, IsSend, IsSuccess, TrySendTimer, Message, Outtime, SendTime, CreateTime, Creator) VALUES
('EnterpriseSendEmail', 0, 'zhangsan@calrivan.local', N'张三', N'演示企业：平台通知', N'<p>张三，您好：</p><p>贵企业（编码 demo）的账户已开通。</p>', 1, 1, 0, N'', '2099-12-31 00:00:00', '2026-05-01 09:00:00', '2026-05-01 09:00:00', N'系统管理员'),
('EnterpriseSendEmail', 0, 'lisi#calrivan.local', N'李四', N'演示企业：平台通知', N'<p>李四，您好：</p><p>贵企业（编码 demo）的账户已开通。</p>', 1, 0, 1, N'邮件地址格式不正确', '2099-12-31 00:00:00', '2026-05-01 09:00:00', '2026-05-01 09:00:00', N'系统管理员')
GO
INSERT INTO HgTask (TaskName, TypeCode, TaskPeriod, PeriodUnit, PeriodValue, IsActive, CreateTime, Creator) VALUES
(N'订单自动评价', 'AutoEvaluation', 0, 0, '1', 1, GETDATE(), N'系统管理员'),
(N'订单自动催付', 'AutoRemindPayment', 0, 0, '1', 0, GETDATE(), N'系统管理员')
GO
-- issue3-d 图片库与问答论坛: 两个图片分类各一张图片；论坛标签（EbcForum 组尚无标签时补两条）；两个帖子各一条回复
INSERT INTO HgCatalog (CatalogName, ParentCatalogId, CatalogIdPath, TypeCode, LevelNum, OrderNo, HasChild, Remarks, CreateTime, Creator)
SELECT N'产品图片', CatalogId, '', 'photobank', 2, 1, 0, N'', GETDATE(), N'系统管理员' FROM HgCatalog WHERE TypeCode = 'photobank' AND ParentCatalogId = 0
GO
INSERT INTO HgCatalog (CatalogName, ParentCatalogId, CatalogIdPath, TypeCode, LevelNum, OrderNo, HasChild, Remarks, CreateTime, Creator)
SELECT N'活动照片', CatalogId, '', 'photobank', 2, 2, 0, N'', GETDATE(), N'系统管理员' FROM HgCatalog WHERE TypeCode = 'photobank' AND ParentCatalogId = 0
GO
UPDATE HgCatalog SET CatalogIdPath = CAST(ParentCatalogId AS nvarchar(20)) + '/' + CAST(CatalogId AS nvarchar(20)) + '/' WHERE TypeCode = 'photobank' AND ParentCatalogId > 0
GO
UPDATE HgCatalog SET HasChild = 1 WHERE TypeCode = 'photobank' AND ParentCatalogId = 0
GO
INSERT INTO HgPhotoBank (CatalogId, DisplayName, Url, PhotoSource, FileSize, CreateTime, Creator)
SELECT CatalogId, N'新品主图', '/UploadFiles/demo/hgPhotoBank/product01.jpg', N'本地上传', 120, GETDATE(), N'系统管理员' FROM HgCatalog WHERE TypeCode = 'photobank' AND CatalogName = N'产品图片'
GO
INSERT INTO HgPhotoBank (CatalogId, DisplayName, Url, PhotoSource, FileSize, CreateTime, Creator)
SELECT CatalogId, N'年会合影', '/UploadFiles/demo/hgPhotoBank/party01.jpg', N'本地上传', 2048, GETDATE(), N'系统管理员' FROM HgCatalog WHERE TypeCode = 'photobank' AND CatalogName = N'活动照片'
GO
INSERT INTO HgSysSetting (SettingGroup, SettingKey, SettingValue, SettingTitle, SettingType, SettingOption, OrderNo, AllowEdit, Remarks)
SELECT 'EbcForum', l.k, l.k, l.k, 6, '', l.o, 0, N'' FROM (SELECT N'学习交流' AS k, 1 AS o UNION ALL SELECT N'平台使用', 2) l
WHERE NOT EXISTS (SELECT 1 FROM HgSysSetting WHERE SettingGroup = 'EbcForum')
GO
INSERT INTO ResForum (ReturnID, ReturnNumber, Subject, Content, LabelCode, PostId, PostName, PostIP, PostTime, LookCount, ReplyCount)
SELECT 0, 0, N'考试时间可以延长吗？', N'安全生产考试 60 分钟不够用，能否延长？', MIN(SettingKey), 2, N'张三', '127.0.0.1', GETDATE(), 0, 1 FROM HgSysSetting WHERE SettingGroup = 'EbcForum'
GO
INSERT INTO ResForum (ReturnID, ReturnNumber, Subject, Content, LabelCode, PostId, PostName, PostIP, PostTime, LookCount, ReplyCount)
SELECT 0, 0, N'课件无法播放怎么办？', N'新员工入职培训的视频打不开。', MAX(SettingKey), 2, N'张三', '127.0.0.1', GETDATE(), 0, 1 FROM HgSysSetting WHERE SettingGroup = 'EbcForum'
GO
INSERT INTO ResReply (ReplyCode, ReplyCodeId, Content, ReplyUserId, ReplyUserName, ReplyIp, ReplyTime)
SELECT 'Forum', ForumId, CASE WHEN Subject LIKE N'考试%' THEN N'考试时长由活动设置决定，请联系管理员。' ELSE N'请换用最新版浏览器后重试。' END, 1, N'系统管理员', '127.0.0.1', GETDATE() FROM ResForum
GO
-- issue3-a（J4–J9 用户、部门、角色）: 第二个部门“市场部”和第二个角色“部门经理”，使部门和角色列表各有两项
INSERT INTO HgDept (DeptName, ParentDeptId, DeptIdPath, LevelNum, OrderNo, HasChild, Remarks, CreateTime, Creator) VALUES
(N'市场部', 1, '1/3/', 2, 2, 0, N'', GETDATE(), N'系统')
GO
INSERT INTO HgRole (RoleName, CatalogId, Remarks, CreateTime, Creator) SELECT N'部门经理', CatalogId, N'查看本部门的培训成绩', GETDATE(), N'系统管理员' FROM HgCatalog WHERE TypeCode = 'role' AND ParentCatalogId = 0
GO
INSERT INTO HgRolePermission (RoleId, PermissionCode) VALUES
(2, 'hg_hr'), (2, 'hr_grade'), (2, 'm_protraingrade'), (2, 'm_protraingrade_index')
GO
-- CMS 内容管理：文件库文章、期刊、软件服务各两条（新闻已有两条）
INSERT INTO CmsFiles (CatalogId, Title, KeyBoard, Summary, FilePath, FileImg)
SELECT CatalogId, N'员工手册', N'制度', N'员工手册电子版', '2026-05-01', '' FROM HgCatalog WHERE TypeCode = 'files' AND ParentCatalogId = 0
GO
INSERT INTO CmsFiles (CatalogId, Title, KeyBoard, Summary, FilePath, FileImg)
SELECT CatalogId, N'报销流程', N'财务', N'费用报销的流程和单据', '2026-05-01', '' FROM HgCatalog WHERE TypeCode = 'files' AND ParentCatalogId = 0
GO
INSERT INTO CmsNotes (CatalogId, Title, Nick, Name, Content)
SELECT CatalogId, N'2026年第1期', N'春季刊', N'企业内刊', N'年度培训计划' FROM HgCatalog WHERE TypeCode = 'notes' AND ParentCatalogId = 0
GO
INSERT INTO CmsNotes (CatalogId, Title, Nick, Name, Content)
SELECT CatalogId, N'2026年第2期', N'夏季刊', N'企业内刊', N'安全生产专题' FROM HgCatalog WHERE TypeCode = 'notes' AND ParentCatalogId = 0
GO
INSERT INTO CmsSoftWareService (SoftName, ReleaseDate, NewPath, Picurl, Content) VALUES
(N'考试客户端', '2026-05-01 00:00:00', '', '', N''),
(N'课件播放器', '2026-06-01 00:00:00', '', '', N'')
GO
