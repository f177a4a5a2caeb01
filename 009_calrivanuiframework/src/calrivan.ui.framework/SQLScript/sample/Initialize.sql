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
-- HR trainings and exams: 员工角色的学习记录菜单；活动标签、讲师、课程；试题分类“安全知识”的试题与一份固定卷（P101）、一份随机卷（P102，从该分类抽题）；
-- 考试活动 A003（两份试卷，研发部与 admin 参加）；课程评论、回复与学习笔记。试卷缓存、答题卡与学习记录由运行时生成
INSERT INTO HgRolePermission (RoleId, PermissionCode) VALUES
(1, 'm_historyexam'), (1, 'm_historyexam_index'), (1, 'm_historprain'), (1, 'm_historprain_index'), (1, 'm_historyrecord'), (1, 'm_historyrecord_index')
GO
INSERT INTO HgMark (MarkGroup, MarkKey, MarkTitle, MarkColor, OrderNo, IsSystem, CreateTime, Creator) VALUES
('Program', N'年度重点', N'年度重点', '#cc0000', 1, 0, GETDATE(), N'系统管理员'),
('Program', N'全员参加', N'全员参加', '#009900', 2, 0, GETDATE(), N'系统管理员')
GO
INSERT INTO ResLectuer (LectuerCode, LectuerName, Intruduction, CatalogId, Creator, CreateTime)
SELECT l.c, l.n, l.i, CatalogId, 1, GETDATE() FROM HgCatalog, (SELECT 'T001' AS c, N'王安全' AS n, N'注册安全工程师' AS i UNION ALL SELECT 'T002', N'赵人事', N'人力资源经理') l
WHERE TypeCode = 'lectuer' AND ParentCatalogId = 0
GO
INSERT INTO ResLesson (LessonCode, LessonName, LessonType, LessonTypeCode, LessonInTroduction, LectuerId, LectuerName, CatalogId, LessonHour, OPens, BrowseCount, CommentCount, Creator, CreateTime)
SELECT 'L002', N'安全生产规范', N'课件', 'normal', N'劳动防护与消防常识', LectuerId, LectuerName, HgCatalog.CatalogId, 1, 1, 0, 0, 1, GETDATE() FROM HgCatalog, ResLectuer WHERE TypeCode = 'lesson' AND ParentCatalogId = 0 AND LectuerCode = 'T001'
GO
UPDATE ResLesson SET LectuerId = (SELECT LectuerId FROM ResLectuer WHERE LectuerCode = 'T002'), LectuerName = N'赵人事' WHERE LessonCode = 'L001'
GO
INSERT INTO ProTrainLesson (TrainId, LessonId, LessonName, LessonType, Integral, LessonHours, BeginTime, EndTime, ListOrder, IsFree)
SELECT TrainId, LessonId, LessonName, LessonType, 1, 1, '2026-01-01 00:00:00', '2099-12-31 00:00:00', 2, 'Y' FROM ProTrain, ResLesson WHERE TrainNo = 'A002' AND LessonCode = 'L002'
GO
INSERT INTO ResQuestion (QuestionCode, QuestionBaseTypeCode, QuestionText, SelectAnswer, StandardAnswer, HardGrade, Score, QuestionStatusCode, Creator, CreateTime, ModifyTime) VALUES
('Q101', 'Single', N'安全帽的主要作用是？', N'保护头部▎装饰▎防晒▎防雨', 'A', '1', 10, '1', 1, GETDATE(), GETDATE()),
('Q102', 'Single', N'发现火情应首先？', N'拨打119报警▎继续工作▎拍照▎离开不报告', 'A', '1', 10, '1', 1, GETDATE(), GETDATE()),
('Q103', 'MoreChoose', N'以下属于个人防护用品的有？', N'安全帽▎防护眼镜▎手机▎绝缘手套', 'A,B,D', '2', 20, '1', 1, GETDATE(), GETDATE()),
('Q104', 'Judge', N'电气设备着火可以直接用水扑灭。', N'正确▎错误', 'B', '1', 10, '1', 1, GETDATE(), GETDATE()),
('Q105', 'BoxType', N'常用灭火器有____、____两种。', N'', N'干粉;泡沫', '2', 20, '1', 1, GETDATE(), GETDATE()),
('Q106', 'Interlocution', N'简述发生触电事故时的处置步骤。', N'', N'先切断电源，再施救并报告', '3', 30, '1', 1, GETDATE(), GETDATE()),
('Q107', 'Single', N'进入施工现场必须佩戴？', N'安全帽▎耳机▎手表▎墨镜', 'A', '1', 10, '1', 1, GETDATE(), GETDATE()),
('Q108', 'Judge', N'消防通道可以临时堆放杂物。', N'正确▎错误', 'B', '1', 10, '1', 1, GETDATE(), GETDATE())
GO
INSERT INTO HgCatalog (CatalogName, ParentCatalogId, CatalogIdPath, TypeCode, LevelNum, OrderNo, HasChild, Remarks, CreateTime, Creator)
SELECT N'安全知识', CatalogId, CatalogIdPath, 'examquestion', 2, 1, 0, N'', GETDATE(), N'系统管理员' FROM HgCatalog WHERE TypeCode = 'examquestion' AND ParentCatalogId = 0
GO
UPDATE HgCatalog SET CatalogIdPath = CatalogIdPath + CAST(CatalogId AS nvarchar(20)) + '/' WHERE CatalogName = N'安全知识'
GO
UPDATE HgCatalog SET HasChild = 1 WHERE TypeCode = 'examquestion' AND ParentCatalogId = 0
GO
UPDATE ResQuestion SET CatalogId = (SELECT CatalogId FROM HgCatalog WHERE CatalogName = N'安全知识'),
QuestionTypeId = (SELECT QuestionTypeId FROM ResQuestionType WHERE TypeCode = ResQuestion.QuestionBaseTypeCode) WHERE QuestionCode LIKE 'Q1%'
GO
INSERT INTO ResPaper (PaperNo, PaperName, PaperClassCode, CatalogId, SelectQuestionModeCode, StatusCode, TestTime, QuestionNum, TotalScore, PaperNote, Remarks, Creator, CreateTime)
SELECT p.n, p.t, '', CatalogId, p.m, 4, 30, p.q, 100, N'', N'', 1, GETDATE() FROM HgCatalog,
(SELECT 'P101' AS n, N'安全知识考试（固定卷）' AS t, 1 AS m, 6 AS q UNION ALL SELECT 'P102', N'安全知识考试（随机卷）', 2, 3) p WHERE TypeCode = 'exampaper' AND ParentCatalogId = 0
GO
INSERT INTO ResPaperNode (PaperId, PaperNodeName, PaperNodeDesc, ListOrder, QuestionTypeId, QuestionNum, QuestionScore, TotalScore)
SELECT PaperId, n.t, N'', n.o, QuestionTypeId, n.q, n.s, n.q * n.s FROM ResPaper, ResQuestionType,
(SELECT 'P101' AS p, N'一、单选题' AS t, 1 AS o, 'Single' AS c, 2 AS q, 10 AS s UNION ALL SELECT 'P101', N'二、多选题', 2, 'MoreChoose', 1, 20
UNION ALL SELECT 'P101', N'三、判断题', 3, 'Judge', 1, 10 UNION ALL SELECT 'P101', N'四、填空题', 4, 'BoxType', 1, 20 UNION ALL SELECT 'P101', N'五、问答题', 5, 'Interlocution', 1, 30
UNION ALL SELECT 'P102', N'一、单选题', 1, 'Single', 2, 30 UNION ALL SELECT 'P102', N'二、判断题', 2, 'Judge', 1, 40) n
WHERE PaperNo = n.p AND TypeCode = n.c
GO
INSERT INTO ResPaperNodeQuestion (PaperId, PaperNodeId, QuestionId, ListOrder, PaperQuestionScore)
SELECT n.PaperId, n.PaperNodeId, q.QuestionId, q.QuestionId, n.QuestionScore FROM ResPaperNode n JOIN ResPaper p ON p.PaperId = n.PaperId
JOIN ResQuestion q ON q.QuestionTypeId = n.QuestionTypeId WHERE p.PaperNo = 'P101' AND q.QuestionCode IN ('Q101', 'Q102', 'Q103', 'Q104', 'Q105', 'Q106')
GO
INSERT INTO ResPaperItem (PaperId, PaperNodeId, QuestionTypeId, CatalogIds, CatalogId, CatalogName, QuestionNum, QuestionScore, ExamTime, NotLimit)
SELECT n.PaperId, n.PaperNodeId, n.QuestionTypeId, CAST(c.CatalogId AS nvarchar(20)), 'info', c.CatalogName, n.QuestionNum, n.QuestionScore, 0, n.QuestionNum
FROM ResPaperNode n JOIN ResPaper p ON p.PaperId = n.PaperId, HgCatalog c WHERE p.PaperNo = 'P102' AND c.CatalogName = N'安全知识'
GO
INSERT INTO ProTrain (TrainNo, TrainName, Introduction, TrainTypeId, CatalogId, BeginTime, EndTime, LearnCount, Creator, CreateTime, UpdateTime)
SELECT 'A003', N'安全知识考试', N'固定卷与随机卷各一份', TrainTypeId, CatalogId, '2026-01-01 00:00:00', '2099-12-31 00:00:00', 0, 1, GETDATE(), GETDATE()
FROM HgCatalog, ProTrainType WHERE TypeCode = 'proactiviy' AND ParentCatalogId = 0 AND TrainTypeNo = 'T001'
GO
INSERT INTO ProTrainTest (TrainId, PaperId, PaperName, BeginTime, EndTime, TestTime, AllowTimes, PassGradeScore, IsOrderQuestion, GetScoreRule, CreateTime)
SELECT TrainId, PaperId, PaperName, '2026-01-01 00:00:00', '2099-12-31 00:00:00', 30, CASE PaperNo WHEN 'P101' THEN 2 ELSE 1 END, 60, 'N', '{"MoreChooseRule":"1","BoxRule":"1"}', GETDATE()
FROM ProTrain, ResPaper WHERE TrainNo = 'A003' AND PaperNo IN ('P101', 'P102')
GO
INSERT INTO ProTrainAccount (TrainId, OwnerId, OwnerTypeCode, IsFromBatch, IsReexam)
SELECT TrainId, DeptId, 2, 'N', 'N' FROM ProTrain, HgDept WHERE TrainNo = 'A003' AND DeptName = N'研发部'
UNION ALL SELECT TrainId, UserId, 1, 'N', 'N' FROM ProTrain, HgUser WHERE TrainNo IN ('A002', 'A003') AND LoginName = 'admin'
GO
INSERT INTO ResComment (CommentType, TrainId, Content, CommentUserId, CommentName, CommentIp, CommentTime, Custom1)
SELECT c.t, TrainId, c.c, UserId, RealName, '127.0.0.1', GETDATE(), TrainName FROM ProTrain, HgUser,
(SELECT 'Comment' AS t, N'课程内容很实用。' AS c, 'zhangsan' AS u UNION ALL SELECT 'Question', N'课件可以下载吗？', 'admin') c WHERE TrainNo = 'A002' AND LoginName = c.u
GO
INSERT INTO ResReply (ReplyCode, ReplyCodeId, Content, ReplyUserId, ReplyUserName, ReplyIp, ReplyTime)
SELECT 'Comment', CommentId, N'课件请在学习页面查看。', 1, N'系统管理员', '127.0.0.1', GETDATE() FROM ResComment WHERE CommentType = 'Question'
GO
INSERT INTO HgNote (LessionId, MemberId, NoteContent, PlayTime)
SELECT LessonId, UserId, n.c, n.p FROM ResLesson, HgUser, (SELECT 'zhangsan' AS u, N'入职第一周完成账号开通。' AS c, '65' AS p UNION ALL SELECT 'admin', N'注意考勤制度。', '3725') n
WHERE LessonCode = 'L001' AND LoginName = n.u
GO
