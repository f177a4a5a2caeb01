-- 平台管理初始数据：平台管理员（sysadmin / 123456）、可开通的应用、版本、演示企业 demo（业务库 HRdemo，启动时按脚本创建）
UPDATE HgUser SET LoginName = 'sysadmin', RealName = N'平台管理员', UserCode = 'sysadmin' WHERE LoginName = 'admin'
GO
INSERT INTO MngApp (AppCode, OrderNo) VALUES
('hg_hr', 1),
('hg_cms', 2),
('hg_erp', 3),
('hg_framework', 4),
('hr_question', 5),
('hr_paper', 6),
('hr_train', 7),
('hr_grade', 8),
('hr_learn', 9),
('cms_content', 10),
('erp_order', 11),
('erp_store', 12),
('erp_logistic', 13),
('erp_product', 14),
('fw_org', 15),
('fw_basic', 16),
('fw_system', 17),
('fw_service', 18),
('m_questionmanage', 19),
('m_questionchart', 20),
('m_papermanage', 21),
('m_protestjudge', 22),
('m_protrainmanage', 23),
('m_protraintypemanage', 24),
('m_lectuermanage', 25),
('m_comment', 26),
('m_note', 27),
('m_protestgrade', 28),
('m_accounttestgrade', 29),
('m_protraingrade', 30),
('m_accounttraingrade', 31),
('m_accounttrainschedule', 32),
('m_accountusergrade', 33),
('m_orginchartinfo', 34),
('m_protrainchartinfo', 35),
('m_orginnums', 36),
('m_onlineexam', 37),
('m_onlinetrain', 38),
('m_historyexam', 39),
('m_historprain', 40),
('m_historyrecord', 41),
('m_news', 42),
('m_files', 43),
('m_notes', 44),
('m_software', 45),
('m_forum', 46),
('m_message', 47),
('m_newsview', 48),
('m_softview', 49),
('m_selfcenter', 50),
('m_order', 51),
('m_returnorder', 52),
('m_ordermessage', 53),
('m_aliexpressorder', 54),
('m_amazonorder', 55),
('m_ebayorder', 56),
('m_synccommon', 57),
('m_store', 58),
('m_instore', 59),
('m_outstore', 60),
('m_purorder', 61),
('m_logistics', 62),
('m_logisticmode', 63),
('m_trackingnumpool', 64),
('m_packagetrack', 65),
('m_onlineproduct', 66),
('m_report', 67),
('m_orderstatistics', 68),
('m_account', 69),
('m_dept', 70),
('m_role', 71),
('m_currency', 72),
('m_photobank', 73),
('m_mark', 74),
('m_label', 75),
('m_cataloglink', 76),
('m_column', 77),
('m_notify', 78),
('m_task', 79),
('m_syslog', 80),
('m_qa', 81),
('m_home', 82),
('m_upload', 83),
('m_common', 84),
('m_examquestioncatalog', 85),
('m_exampapercatalog', 86),
('m_proactiviycatalog', 87),
('m_lessoncatalog', 88),
('m_lectuercatalog', 89),
('m_newscatalog', 90),
('m_filescatalog', 91),
('m_notescatalog', 92),
('m_photobankcatalog', 93),
('m_rolecatalog', 94),
('m_emailsettingsyssetting', 95),
('m_appsettingsyssetting', 96),
('m_setquestionpasswordsyssetting', 97),
('m_erpcustominfosyssetting', 98)
GO
INSERT INTO MngEdition (EditionName, IsActive, CreateTime, Creator) VALUES (N'免费版', 1, GETDATE(), N'系统'), (N'标准版', 1, GETDATE(), N'系统')
GO
INSERT INTO MngEditionApp (EditionId, AppCode) VALUES
(1, 'hg_hr'),
(1, 'hg_framework'),
(1, 'hr_question'),
(1, 'hr_paper'),
(1, 'hr_train'),
(1, 'hr_grade'),
(1, 'hr_learn'),
(1, 'fw_org'),
(1, 'fw_basic'),
(1, 'fw_system'),
(1, 'fw_service'),
(1, 'm_questionmanage'),
(1, 'm_questionchart'),
(1, 'm_papermanage'),
(1, 'm_protestjudge'),
(1, 'm_protrainmanage'),
(1, 'm_protraintypemanage'),
(1, 'm_lectuermanage'),
(1, 'm_comment'),
(1, 'm_note'),
(1, 'm_protestgrade'),
(1, 'm_accounttestgrade'),
(1, 'm_protraingrade'),
(1, 'm_accounttraingrade'),
(1, 'm_accounttrainschedule'),
(1, 'm_accountusergrade'),
(1, 'm_orginchartinfo'),
(1, 'm_protrainchartinfo'),
(1, 'm_orginnums'),
(1, 'm_onlineexam'),
(1, 'm_onlinetrain'),
(1, 'm_historyexam'),
(1, 'm_historprain'),
(1, 'm_historyrecord'),
(1, 'm_account'),
(1, 'm_dept'),
(1, 'm_role'),
(1, 'm_currency'),
(1, 'm_photobank'),
(1, 'm_mark'),
(1, 'm_label'),
(1, 'm_cataloglink'),
(1, 'm_column'),
(1, 'm_notify'),
(1, 'm_task'),
(1, 'm_syslog'),
(1, 'm_qa'),
(1, 'm_home'),
(1, 'm_upload'),
(1, 'm_common'),
(1, 'm_examquestioncatalog'),
(1, 'm_exampapercatalog'),
(1, 'm_proactiviycatalog'),
(1, 'm_lessoncatalog'),
(1, 'm_lectuercatalog'),
(1, 'm_photobankcatalog'),
(1, 'm_rolecatalog'),
(1, 'm_emailsettingsyssetting'),
(1, 'm_appsettingsyssetting'),
(1, 'm_setquestionpasswordsyssetting')
GO
INSERT INTO MngEditionApp (EditionId, AppCode) SELECT 2, AppCode FROM MngApp
GO
INSERT INTO MngEnterprise (EnterpriseCode, EnterpriseName, CatalogId, Contact, Mobile, Telphone, Email, Address, Remarks, EnterpriseState, AccountType, LimitUserNum, Rental, RentalTime, RentalEndTime, DatabaseName, DatafileName, LogfileName, CreateTime, Creator)
SELECT 'demo', N'演示企业', CatalogId, N'张经理', '13800000000', '010-80000000', 'demo@calrivan.local', N'北京', N'演示数据', 1, 0, 100, 0, GETDATE(), '2099-12-31 00:00:00', 'HRdemo', 'HRdemo_data', 'HRdemo_log', GETDATE(), N'系统' FROM HgCatalog WHERE TypeCode = 'enterprise' AND ParentCatalogId = 0
GO
INSERT INTO MngEnterpriseApp (EnterpriseId, AppCode) SELECT 1, AppCode FROM MngApp
GO
-- 企业信息页（m_infosetting）：可开通的应用，两个版本及演示企业都有
INSERT INTO MngApp (AppCode, OrderNo) VALUES ('m_infosetting', 99)
GO
INSERT INTO MngEditionApp (EditionId, AppCode) VALUES (1, 'm_infosetting'), (2, 'm_infosetting')
GO
INSERT INTO MngEnterpriseApp (EnterpriseId, AppCode) VALUES (1, 'm_infosetting')
GO
-- CMS portal（跨境商学院门户，访客与门户用户在平台管理库中）：首页与课程中心的活动分类（KJS 中写定的编号 199、231–234）、
-- 新闻栏目 235/237，课程分类关联到“店铺运营”，两位讲师、两门公开课、两个线上课程（类型 train）及课程标签，新闻、软件服务、论坛帖子各两条
INSERT INTO HgCatalog (CatalogId, CatalogName, ParentCatalogId, CatalogIdPath, TypeCode, LevelNum, OrderNo, HasChild, Remarks, CreateTime, Creator) VALUES
(199, N'精品课程', 3, '3/199/', 'proactiviy', 2, 1, 0, N'', GETDATE(), N'系统'),
(231, N'店铺运营', 3, '3/231/', 'proactiviy', 2, 2, 0, N'', GETDATE(), N'系统'),
(232, N'电商运营及推广', 3, '3/232/', 'proactiviy', 2, 3, 0, N'', GETDATE(), N'系统'),
(233, N'视觉运营', 3, '3/233/', 'proactiviy', 2, 4, 0, N'', GETDATE(), N'系统'),
(234, N'客服服务', 3, '3/234/', 'proactiviy', 2, 5, 0, N'', GETDATE(), N'系统'),
(235, N'行业资讯', 6, '6/235/', 'news', 2, 1, 0, N'', GETDATE(), N'系统'),
(237, N'最佳问答', 6, '6/237/', 'news', 2, 2, 0, N'', GETDATE(), N'系统')
GO
UPDATE HgCatalog SET HasChild = 1 WHERE CatalogId IN (3, 6)
GO
INSERT INTO HgCatalogLink (CatalogId, RelateCatalogId) SELECT CatalogId, 231 FROM HgCatalog WHERE TypeCode = 'lesson' AND ParentCatalogId = 0
GO
INSERT INTO ResLectuer (LectuerCode, LectuerName, Intruduction, CatalogId, Creator) VALUES
('T01', N'王老师', N'十年跨境电商运营经验', 5, 1),
('T02', N'李老师', N'视觉设计与店铺装修讲师', 5, 1)
GO
INSERT INTO ResLesson (LessonCode, LessonName, LessonExt01, LessonType, LessonTypeCode, LessonInTroduction, LectuerId, LectuerName, CatalogId, LessonHour, OPens, BrowseCount, CommentCount, LearnCount, Creator, CreateTime) VALUES
('K001', N'速卖通开店入门', N'开店', N'视频', 'normal', N'从注册到上架第一件商品', 1, N'王老师', 4, 2, 1, 0, 0, 30, 1, '2026-03-01 09:00:00'),
('K002', N'主图拍摄与美化', N'主图', N'视频', 'normal', N'商品主图的拍摄和修图', 2, N'李老师', 4, 1, 1, 0, 0, 12, 1, '2026-04-01 09:00:00')
GO
INSERT INTO ProTrainType (TrainTypeNo, TrainTypeName, ProItem, IsSystem, Creator, CreateTime) VALUES ('train', N'线上课程', 'lesson', 'N', 1, GETDATE())
GO
INSERT INTO ProTrain (TrainNo, TrainName, TrainExt01, Introduction, TrainTypeId, CatalogId, BeginTime, EndTime, LearnCount, Creator, CreateTime, UpdateTime)
SELECT 'C001', N'跨境店铺运营实战', N'运营', N'开店与运营的完整课程', TrainTypeId, 199, '2026-01-01 00:00:00', '2099-12-31 00:00:00', 0, 1, '2026-05-01 09:00:00', GETDATE() FROM ProTrainType WHERE TrainTypeNo = 'train'
GO
INSERT INTO ProTrain (TrainNo, TrainName, TrainExt01, Introduction, TrainTypeId, CatalogId, BeginTime, EndTime, LearnCount, Creator, CreateTime, UpdateTime)
SELECT 'C002', N'店铺视觉设计', N'视觉', N'主图与详情页设计', TrainTypeId, 199, '2026-01-01 00:00:00', '2099-12-31 00:00:00', 0, 1, '2026-06-01 09:00:00', GETDATE() FROM ProTrainType WHERE TrainTypeNo = 'train'
GO
INSERT INTO ProTrainLesson (TrainId, LessonId, LessonName, LessonType, Integral, LessonHours, BeginTime, EndTime, ListOrder, IsFree, PlayTimeDefault, PayAmount) VALUES
(1, 1, N'速卖通开店入门', N'视频', 2, 2, '2026-01-01 00:00:00', '2099-12-31 00:00:00', 1, 'Y', 0, 0),
(2, 2, N'主图拍摄与美化', N'视频', 1, 1, '2026-01-01 00:00:00', '2099-12-31 00:00:00', 1, 'Y', 0, 0)
GO
INSERT INTO HgMark (MarkGroup, MarkKey, MarkTitle, MarkColor, OrderNo, IsSystem, CreateTime, Creator) VALUES
('Program', N'入门', N'入门', '#009900', 1, 0, GETDATE(), N'系统'),
('Program', N'进阶', N'进阶', '#cc0000', 2, 0, GETDATE(), N'系统')
GO
INSERT INTO HgMarkRelation (MarkGroup, MarkId, RelationId) VALUES ('Program', 1, 1), ('Program', 2, 2)
GO
INSERT INTO CmsNews (CatalogId, Title, KeyBoard, Summary, NewPath, NewImg, BrowseNumber) VALUES
(235, N'跨境电商出口政策解读', N'政策', N'今年出口退税的新变化', '', '', 0),
(237, N'新店铺如何获得第一笔订单', N'运营', N'讲师答疑精选', '', '', 0)
GO
INSERT INTO CmsSoftWareService (SoftName, ReleaseDate, NewPath, Picurl, Content) VALUES
(N'ERP订单管理系统', '2026-05-01 00:00:00', '', '', N''),
(N'店铺数据分析工具', '2026-06-01 00:00:00', '', '', N'')
GO
INSERT INTO ResForum (ReturnID, ReturnNumber, Subject, Content, LabelCode, PostId, PostName, PostIP, PostTime, LookCount, ReplyCount) VALUES
(0, 0, N'速卖通新店没有流量怎么办？', N'上架一周了没有访客。', 'help', 1, N'平台管理员', '127.0.0.1', '2026-06-01 10:00:00', 0, 1),
(0, 0, N'开店需要准备哪些资料？', N'个人可以开店吗？', 'tech', 1, N'平台管理员', '127.0.0.1', '2026-06-02 10:00:00', 0, 0)
GO
INSERT INTO ResReply (ReplyCode, ReplyCodeId, Content, ReplyUserId, ReplyUserName, ReplyIp, ReplyTime) VALUES ('Forum', 1, N'先做好标题关键词和主图。', 1, N'平台管理员', '127.0.0.1', GETDATE())
GO
-- HR trainings and exams: 应用“课程管理”（LessonManage），两个版本都含，演示企业开通
INSERT INTO MngApp (AppCode, OrderNo) VALUES ('m_lessonmanage', 99)
GO
INSERT INTO MngEditionApp (EditionId, AppCode) VALUES (1, 'm_lessonmanage'), (2, 'm_lessonmanage')
GO
INSERT INTO MngEnterpriseApp (EnterpriseId, AppCode) VALUES (1, 'm_lessonmanage')
GO
