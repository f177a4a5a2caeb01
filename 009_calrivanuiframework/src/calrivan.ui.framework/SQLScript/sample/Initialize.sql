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
-- issue3-a（J4–J9 用户、部门、角色）: 第二个部门“市场部”和第二个角色“部门经理”，使部门和角色列表各有两项
INSERT INTO HgDept (DeptName, ParentDeptId, DeptIdPath, LevelNum, OrderNo, HasChild, Remarks, CreateTime, Creator) VALUES
(N'市场部', 1, '1/3/', 2, 2, 0, N'', GETDATE(), N'系统')
GO
INSERT INTO HgRole (RoleName, CatalogId, Remarks, CreateTime, Creator) SELECT N'部门经理', CatalogId, N'查看本部门的培训成绩', GETDATE(), N'系统管理员' FROM HgCatalog WHERE TypeCode = 'role' AND ParentCatalogId = 0
GO
INSERT INTO HgRolePermission (RoleId, PermissionCode) VALUES
(2, 'hg_hr'), (2, 'hr_grade'), (2, 'm_protraingrade'), (2, 'm_protraingrade_index')
GO
