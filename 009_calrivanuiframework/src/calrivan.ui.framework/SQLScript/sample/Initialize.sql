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
-- 标签：课程标签两个
INSERT INTO HgMark (MarkGroup, MarkKey, MarkTitle, MarkColor, OrderNo, IsSystem, CreateTime, Creator) VALUES
('Lesson', N'必修', N'必修', '#cc0000', 1, 0, GETDATE(), N'系统管理员'),
('Lesson', N'选修', N'选修', '#009900', 2, 0, GETDATE(), N'系统管理员')
GO
-- 邮件通知、定时任务: 演示企业的两条邮件发送记录（一条成功、一条地址有误而失败）和两个定时任务
INSERT INTO HgNotifyMail (NotifyType, RelativeId, MallAddress, DisplayName, Title, Content, IsSend, IsSuccess, TrySendTimer, Message, Outtime, SendTime, CreateTime, Creator) VALUES
('EnterpriseSendEmail', 0, 'zhangsan@calrivan.local', N'张三', N'演示企业：平台通知', N'<p>张三，您好：</p><p>贵企业（编码 demo）的账户已开通。</p>', 1, 1, 0, N'', '2099-12-31 00:00:00', '2026-05-01 09:00:00', '2026-05-01 09:00:00', N'系统管理员'),
('EnterpriseSendEmail', 0, 'lisi#calrivan.local', N'李四', N'演示企业：平台通知', N'<p>李四，您好：</p><p>贵企业（编码 demo）的账户已开通。</p>', 1, 0, 1, N'邮件地址格式不正确', '2099-12-31 00:00:00', '2026-05-01 09:00:00', '2026-05-01 09:00:00', N'系统管理员')
GO
INSERT INTO HgTask (TaskName, TypeCode, TaskPeriod, PeriodUnit, PeriodValue, IsActive, CreateTime, Creator) VALUES
(N'订单自动评价', 'AutoEvaluation', 0, 0, '1', 1, GETDATE(), N'系统管理员'),
(N'订单自动催付', 'AutoRemindPayment', 0, 0, '1', 0, GETDATE(), N'系统管理员')
GO
-- 图片库与问答论坛: 两个图片分类各一张图片；论坛标签（EbcForum 组尚无标签时补两条）；两个帖子各一条回复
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
-- 用户、部门、角色: 第二个部门“市场部”和第二个角色“部门经理”，使部门和角色列表各有两项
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
-- ERP 示例数据：线下与速卖通两个账号、两个客户（地址、发票、银行账户）、三种商品（含组合商品）、两个仓库及库存、
-- 物流商与物流方式、默认物流方案、不同状态的六个订单（待审核两个，其中俄罗斯收货人姓名不完整；已审核待配货两个，其中一个库存不足；已发货；等待买家确认）、
-- 一条已确认的收款、一张订单出库单、一张待确认的退货单、订单标记
INSERT INTO ErpApiUser (UserId, UserHashCode, UserFrom, UserName, AuthorizeUserIds, IsActive, CreateTime, Creator) VALUES
('offline', 1001, 'Offline', N'线下店铺', ',1,', 1, GETDATE(), N'系统管理员'),
('cn1001', 2002, 'Aliexpress', 'demo-aliexpress', ',1,2,', 1, GETDATE(), N'系统管理员')
GO
INSERT INTO ErpCustomer (CustomerCode, CustomerName, Email, Telephone, Remarks, CreateTime, Creator) VALUES
('C001', 'Ivan Petrov', 'ivan@example.ru', '79001234567', N'', GETDATE(), N'系统管理员'),
('C002', 'John Smith', 'john@example.com', '12025550100', N'', GETDATE(), N'系统管理员')
GO
INSERT INTO ErpAddress (RelationId, RelationType, Contact, MobilePhone, TelePhone, ZipCode, Country, Province, City, Area, Address, FullAddress, Company, Email, IsDefault, CreateTime, Creator) VALUES
(1, 'customer', 'Ivan Petrov', '79001234567', '', '101000', 'RU', 'Moscow', 'Moscow', '', 'Tverskaya 1', 'Tverskaya 1, Moscow, Russia', '', 'ivan@example.ru', 1, GETDATE(), N'系统管理员'),
(2, 'customer', 'John Smith', '12025550100', '', '10001', 'US', 'NY', 'New York', '', '5th Ave 1', '5th Ave 1, New York, NY, United States', 'Smith Trading LLC', 'john@example.com', 1, GETDATE(), N'系统管理员'),
(2, 'customer', 'John Smith', '', '12025550101', '90001', 'US', 'CA', 'Los Angeles', '', 'Main St 2', 'Main St 2, Los Angeles, CA, United States', '', 'john@example.com', 0, GETDATE(), N'系统管理员')
GO
INSERT INTO ErpInvoice (RelationId, RelationType, InvoiceTitle, TaxNo, Address, Telephone, BankName, BankAccount, IsDefault, CreateTime, Creator) VALUES
(2, 'customer', 'Smith Trading LLC', 'US-TAX-0001', '5th Ave 1, New York', '12025550100', 'Bank of America', '000123456789', 1, GETDATE(), N'系统管理员')
GO
INSERT INTO ErpBank (RelationId, RelationType, BankName, AccountName, AccountNo, IsDefault, CreateTime, Creator) VALUES
(0, 'Receivable', N'中国银行深圳分行', N'演示企业', '6222000011112222', 1, GETDATE(), N'系统管理员'),
(2, 'customer', 'Bank of America', 'John Smith', '000123456789', 1, GETDATE(), N'系统管理员')
GO
INSERT INTO ErpProduct (ProductCode, ProductName, ProductType, Sku, StandardSalePrice, PurchasePrice, MainPic, DeclareCNName, DeclareENName, DeclaredPrice, DeclareWeight, IsActive, CreateTime, Creator) VALUES
('P001', N'蓝牙耳机', N'普通商品', 'BT-001', 25, 12, '', N'耳机', 'Earphone', 5, 0.2, 1, GETDATE(), N'系统管理员'),
('P002', N'手机壳', N'普通商品', 'CASE-01', 5, 1.5, '', N'手机壳', 'Phone case', 2, 0.05, 1, GETDATE(), N'系统管理员'),
('P003', N'耳机手机壳套装', N'组合商品', 'SET-01', 32, 15, '', N'耳机', 'Earphone', 6, 0.3, 1, GETDATE(), N'系统管理员')
GO
INSERT INTO ErpProductGroup (ProductId, SubProductId, SubProductSpecId, ProductCount) VALUES (3, 1, NULL, 1), (3, 2, NULL, 2)
GO
INSERT INTO ErpStore (StoreNo, StoreName, Head, Address, Telephone, StoreType, ManageState, Remarks, IsActive, CreateTime, Creator) VALUES
('S2026001', N'深圳仓', N'王仓管', N'深圳市宝安区', '0755-80000000', N'自营仓', N'正常', N'', 1, GETDATE(), N'系统管理员'),
('S2026002', N'义乌仓', N'李仓管', N'义乌市', '0579-80000000', N'自营仓', N'正常', N'', 1, GETDATE(), N'系统管理员')
GO
INSERT INTO ErpStock (StoreId, ProductId, ProductSpecId, Sku, PositionCode, StockNum, AllocationNum, UpdateTime) VALUES
(1, 1, NULL, 'BT-001', 'A-01', 10, 0, GETDATE()),
(1, 2, NULL, 'CASE-01', 'A-02', 3, 0, GETDATE()),
(2, 2, NULL, 'CASE-01', 'B-01', 49, 0, GETDATE())
GO
INSERT INTO ErpLogistic (LogisticCode, LogisticName, LogisticColumn1, LogisticColumn2, LogisticColumn3, LogisticColumn4, LogisticColumn5, LogisticColumn6, SortNumber, StatusCode, Remarks, CreateTime, Creator) VALUES
('CHINAPOST', N'中国邮政', '', '', '', '', '', '', 1, 1, N'', GETDATE(), N'系统管理员'),
('YANWEN', N'燕文物流', '', '', '', '', '', '', 2, 1, N'', GETDATE(), N'系统管理员')
GO
INSERT INTO ErpLogisticMode (LogisticId, LogisticModeCode, LogisticMode, LogisticModeEN, AddressTemCode, DeclarationTemCode, CustomerAgreement, SystemIsActive, IsActive, Remarks) VALUES
(1, 'CPAM', N'中国邮政挂号小包', 'China Post Air Mail', '', '', '', 1, 1, N''),
(2, 'YW-ZX', N'燕文专线', 'Yanwen Special Line', '', '', '', 1, 1, N'')
GO
INSERT INTO ErpLogisticPlan (LogisticPlanName, StoreId, LogisticModeId, RuleJson, OrderNo, IsActive, CreateTime, Creator) VALUES
(N'默认：深圳仓中国邮政小包', 1, 1, '[]', 1, 1, GETDATE(), N'系统管理员')
GO
INSERT INTO ErpOrder (OrderNo, UserId, UserHashCode, RelationType, RelationId, CustId, AddressId, InvoiceId, StatusCode, PaymentStatus, LogisticStatus, OutStoreStatus, AllocationStatus, OrderMark, IsAbandoned, IsPrint, IsPrintDeclare, IsRemindPayment, OrderTime, PriceCurrency, PayableAmount, ShippingCost, CounterFee, CustServiceName, OrderColumn1, OrderColumn8, CreateTime, Creator) VALUES
('SO202612010001', 'cn1001', 2002, 'Aliexpress', '8001001', 2, 2, 1, 1, 1, -1, 0, 0, 'Normal', 0, 0, 0, 0, '2026-12-01 10:00:00', 'USD', 30, 0, 0, 'CPAM', 'WAIT_SELLER_SEND_GOODS', '2026-12-01 10:05:00', '2026-12-01 10:00:00', N'系统管理员'),
('SO202612020001', 'cn1001', 2002, 'Aliexpress', '8001002', 1, 1, NULL, 1, 1, -1, 0, 0, 'Normal', 0, 0, 0, 0, '2026-12-02 11:00:00', 'USD', 10, 0, 0, 'CPAM', 'WAIT_SELLER_SEND_GOODS', '2026-12-02 11:03:00', '2026-12-02 11:00:00', N'系统管理员'),
('SO202612030001', 'offline', 1001, 'Offline', '', 2, 2, 1, 2, 1, -1, 0, 0, 'Normal', 0, 0, 0, 0, '2026-12-03 09:30:00', 'USD', 50, 0, 0, '', '', '2026-12-03 09:30:00', '2026-12-03 09:30:00', N'系统管理员'),
('SO202612050001', 'offline', 1001, 'Offline', '', 1, 1, NULL, 2, 0, -1, 0, 0, 'Normal', 0, 0, 0, 0, '2026-12-05 15:00:00', 'USD', 500, 0, 0, '', '', '', '2026-12-05 15:00:00', N'系统管理员'),
('SO202612060001', 'cn1001', 2002, 'Aliexpress', '8001005', 2, 3, NULL, 4, 1, 1, 1, 1, 'Normal', 0, 1, 1, 0, '2026-12-06 08:00:00', 'USD', 5, 3.5, 0.25, 'CPAM', 'SELLER_SEND_GOODS', '2026-12-06 08:10:00', '2026-12-06 08:00:00', N'系统管理员'),
('SO202612080001', 'cn1001', 2002, 'Aliexpress', '8001006', 2, 2, NULL, 5, 1, 1, 1, 1, 'Normal', 0, 1, 1, 0, '2026-12-08 20:00:00', 'USD', 25, 4, 0.5, 'EMS', 'WAIT_BUYER_ACCEPT_GOODS', '2026-12-08 20:02:00', '2026-12-08 20:00:00', N'系统管理员')
GO
INSERT INTO ErpOrderDetail (OrderId, ProductId, ProductSpecId, ProductName, Sku, ProductRealSku, Price, Amount, Num, OutNum, AllocationNum, PriceCurrency, ProductPictureUrl, ProductViewUrl, DeclareCNName, DeclareENName, DeclaredPrice, DeclareWeight, Memo) VALUES
(1, 1, NULL, N'蓝牙耳机', 'BT-001', 'BT-001', 25, 25, 1, 1, 0, 'USD', '', '', N'耳机', 'Earphone', 5, 0.2, N'请尽快发货'),
(1, 2, NULL, N'手机壳', 'CASE-01', 'CASE-01', 5, 5, 1, 1, 0, 'USD', '', '', N'手机壳', 'Phone case', 2, 0.05, N''),
(2, 2, NULL, N'手机壳', 'CASE-01', 'CASE-01', 5, 10, 2, 2, 0, 'USD', '', '', N'手机壳', 'Phone case', 2, 0.05, N''),
(3, 1, NULL, N'蓝牙耳机', 'BT-001', 'BT-001', 25, 50, 2, 2, 0, 'USD', '', '', N'耳机', 'Earphone', 5, 0.2, N''),
(4, 1, NULL, N'蓝牙耳机', 'BT-001', 'BT-001', 25, 500, 20, 20, 0, 'USD', '', '', N'耳机', 'Earphone', 5, 0.2, N''),
(5, 2, NULL, N'手机壳', 'CASE-01', 'CASE-01', 5, 5, 1, 1, 1, 'USD', '', '', N'手机壳', 'Phone case', 2, 0.05, N''),
(6, 1, NULL, N'蓝牙耳机', 'BT-001', 'BT-001', 25, 25, 1, 1, 1, 'USD', '', '', N'耳机', 'Earphone', 5, 0.2, N'')
GO
INSERT INTO ErpDelivery (OrderId, StoreId, LogisticId, LogisticModeId, LogisticModeCode, LogisticTransitNo, LogisticNo, DomesticTrackingNo, DomesticLogisticsCompany, DomesticLogisticsCompanyId, PackageHeight, PackageLength, PackageWidth, PackageWeight, PackageStatus, DeliveryDate, IsCheckGoods) VALUES
(1, 1, 1, 1, 'CPAM', '', '', '', '', -1, 0, 0, 0, 0, '', NULL, 0),
(2, 1, 1, 1, 'CPAM', '', '', '', '', -1, 0, 0, 0, 0, '', NULL, 0),
(3, 1, 2, 2, 'YW-ZX', '', '', '', '', -1, 0, 0, 0, 0, '', NULL, 0),
(4, 1, 1, 1, 'CPAM', '', '', '', '', -1, 0, 0, 0, 0, '', NULL, 0),
(5, 2, 1, 1, 'CPAM', 'RR123456789CN', 'L0005', '', '', -1, 5, 15, 10, 0.1, N'已发货', '2026-12-07 10:00:00', 1),
(6, 1, 1, 1, 'CPAM', 'RR987654321CN', 'L0006', '', '', -1, 5, 15, 10, 0.25, N'已发货', '2026-12-09 10:00:00', 1)
GO
INSERT INTO ErpPaymentRecord (OrderId, PaymentNo, PaymentAmount, PaymentMethod, PaymentTime, BankId, StatusCode, Remarks, CreateTime, Creator) VALUES
(3, 'PAY20261203001', 50, N'银行转账', '2026-12-03 10:00:00', 1, 1, N'', '2026-12-03 10:00:00', N'系统管理员')
GO
INSERT INTO ErpOutStore (OutStoreNo, OutStoreDate, OutStoreType, RelationNo, RelationId, CustId, StoreId, StatusCode, TotalNum, TotalAmount, Remarks, CreateTime, Creator) VALUES
('OUT202612070001', '2026-12-07 09:00:00', N'订单出库', 'SO202612060001', 5, 2, 2, 1, 1, 5, N'', '2026-12-07 09:00:00', N'系统管理员')
GO
INSERT INTO ErpOutStoreDetail (OutStoreId, ProductId, ProductSpecId, Sku, ProductName, Num, Price, Amount, PositionCode, Remarks) VALUES
(1, 2, NULL, 'CASE-01', N'手机壳', 1, 5, 5, 'B-01', N'')
GO
INSERT INTO ErpReturnOrder (ReturnOrderNo, ReturnOrderTime, OrderId, OrderNo, CustId, StoreId, StatusCode, TotalNum, TotalAmount, Reason, Remarks, CreateTime, Creator) VALUES
('RO202612090001', '2026-12-09 14:00:00', 5, 'SO202612060001', 2, 2, 0, 1, 5, N'商品破损', N'', '2026-12-09 14:00:00', N'系统管理员')
GO
INSERT INTO ErpReturnOrderDetail (ReturnOrderId, ProductId, ProductSpecId, Sku, ProductName, Num, Price, Amount, Remarks) VALUES
(1, 2, NULL, 'CASE-01', N'手机壳', 1, 5, 5, N'')
GO
INSERT INTO HgMark (MarkGroup, MarkKey, MarkTitle, MarkColor, OrderNo, IsSystem, CreateTime, Creator) VALUES
('Order', N'加急', N'加急', '#cc0000', 1, 0, GETDATE(), N'系统管理员')
GO
-- HR question bank and papers: 试题目录“安全生产”“消防知识”，各题型试题（含组合题及两道子题），试题与试卷标签；
-- 固定试卷 P001（三个大题六道题，共100分，已审核）与随机试卷 P002（按策略从两个目录抽难度1、2的单选题各一道和难度1的判断题一道，已审核）
INSERT INTO HgCatalog (CatalogName, ParentCatalogId, CatalogIdPath, TypeCode, LevelNum, OrderNo, HasChild, Remarks, CreateTime, Creator)
SELECT l.n, CatalogId, '', 'examquestion', 2, l.o, 0, N'', GETDATE(), N'系统管理员' FROM HgCatalog, (SELECT N'安全生产' AS n, 1 AS o UNION ALL SELECT N'消防知识', 2) l WHERE TypeCode = 'examquestion' AND ParentCatalogId = 0
GO
UPDATE HgCatalog SET CatalogIdPath = CAST(ParentCatalogId AS nvarchar(20)) + '/' + CAST(CatalogId AS nvarchar(20)) + '/' WHERE TypeCode = 'examquestion' AND ParentCatalogId > 0
GO
UPDATE HgCatalog SET HasChild = 1 WHERE TypeCode = 'examquestion' AND ParentCatalogId = 0
GO
INSERT INTO ResQuestion (QuestionCode, CatalogId, QuestionTypeId, QuestionBaseTypeCode, ParentQuestionId, QuestionText, SelectAnswer, StandardAnswer, QuestionAnalysis, Score, HardGrade, QuestionStatusCode, Creator)
SELECT q.c, g.CatalogId, t.QuestionTypeId, q.t, q.p, q.x, q.s, q.a, N'', q.sc, q.h, '1', 1 FROM (
SELECT 'Q0001' AS c, N'安全生产' AS g, 'Single' AS t, 0 AS p, N'发生火灾时，首先应该做什么？' AS x, N'拨打119报警▎收拾贵重物品▎乘电梯逃生▎躲进衣柜' AS s, 'A' AS a, 0 AS sc, '1' AS h
UNION ALL SELECT 'Q0002', N'安全生产', 'Single', 0, N'安全帽的主要作用是？', N'防止头部受伤▎保暖▎美观▎防晒', 'A', 0, '1'
UNION ALL SELECT 'Q0003', N'消防知识', 'Single', 0, N'干粉灭火器适用于扑救哪类火灾？', N'电器火灾▎金属火灾▎任何火灾都不能▎只能扑救木材火灾', 'A', 0, '2'
UNION ALL SELECT 'Q0004', N'安全生产', 'MoreChoose', 0, N'以下哪些属于个人防护用品？', N'安全帽▎防护手套▎护目镜▎打火机', 'A,B,C', 0, '2'
UNION ALL SELECT 'Q0005', N'消防知识', 'Judge', 0, N'电器着火时可以直接用水扑救。', N'正确▎错误', 'B', 0, '1'
UNION ALL SELECT 'Q0006', N'安全生产', 'Judge', 0, N'进入施工现场必须佩戴安全帽。', N'正确▎错误', 'A', 0, '1'
UNION ALL SELECT 'Q0007', N'消防知识', 'BoxType', 0, N'火警电话是____。', N'', '119', 0, '1'
UNION ALL SELECT 'Q0008', N'安全生产', 'Interlocution', 0, N'简述发生火灾时的逃生要点。', N'', N'保持冷静，用湿毛巾捂住口鼻，沿安全通道撤离', 0, '3'
UNION ALL SELECT 'Q0009', N'安全生产', 'Compose', 0, N'阅读材料：某车间电线短路起火，请回答下列问题。', N'', N'', 0, '2'
UNION ALL SELECT 'Q0010', N'安全生产', 'Single', 9, N'应首先采取的措施是？', N'切断电源▎用水灭火▎开窗通风▎继续工作', 'A', 10, '3'
UNION ALL SELECT 'Q0011', N'安全生产', 'Judge', 9, N'可以使用干粉灭火器扑救。', N'正确▎错误', 'A', 10, '3'
) q JOIN HgCatalog g ON g.CatalogName = q.g AND g.TypeCode = 'examquestion' JOIN ResQuestionType t ON t.TypeCode = q.t ORDER BY q.c
GO
INSERT INTO HgMark (MarkGroup, MarkKey, MarkTitle, MarkColor, OrderNo, IsSystem, CreateTime, Creator) VALUES
('Question', N'必考', N'必考', '#cc0000', 1, 0, GETDATE(), N'系统管理员'),
('Question', N'易错', N'易错', '#ff9900', 2, 0, GETDATE(), N'系统管理员'),
('ExaminationPaper', N'期末', N'期末', '#0000cc', 1, 0, GETDATE(), N'系统管理员'),
('ExaminationPaper', N'模拟', N'模拟', '#009900', 2, 0, GETDATE(), N'系统管理员')
GO
INSERT INTO ResPaperNode (PaperId, PaperNodeName, PaperNodeDesc, ListOrder, QuestionTypeId, QuestionNum, QuestionScore, TotalScore, CreateTime)
SELECT 1, n.n, N'', n.o, QuestionTypeId, n.c, n.s, n.c * n.s, GETDATE() FROM ResQuestionType, (SELECT N'一、单选题' AS n, 1 AS o, 'Single' AS t, 3 AS c, 20 AS s UNION ALL SELECT N'二、判断题', 2, 'Judge', 2, 10 UNION ALL SELECT N'三、组合题', 3, 'Compose', 1, 20) n WHERE TypeCode = n.t ORDER BY n.o
GO
INSERT INTO ResPaperNodeQuestion (PaperId, PaperNodeId, QuestionId, ListOrder, PaperQuestionScore, ExtendInfo, CreateTime) VALUES
(1, 1, 1, 1, 20, NULL, GETDATE()), (1, 1, 2, 2, 20, NULL, GETDATE()), (1, 1, 3, 3, 20, NULL, GETDATE()),
(1, 2, 5, 1, 10, NULL, GETDATE()), (1, 2, 6, 2, 10, NULL, GETDATE()),
(1, 3, 9, 1, 20, '[{"Questionid":10,"Score":10},{"Questionid":11,"Score":10}]', GETDATE())
GO
UPDATE ResPaper SET QuestionNum = 6, TotalScore = 100 WHERE PaperId = 1
GO
INSERT INTO ResPaper (PaperNo, PaperName, PaperClassCode, CatalogId, SelectQuestionModeCode, StatusCode, TestTime, QuestionNum, TotalScore, PaperNote, Remarks, Creator, CreateTime)
SELECT 'P002', N'消防安全随机测试卷', '', CatalogId, 2, 4, 30, 3, 100, N'', N'', 1, GETDATE() FROM HgCatalog WHERE TypeCode = 'exampaper' AND ParentCatalogId = 0
GO
INSERT INTO ResPaperNode (PaperId, PaperNodeName, PaperNodeDesc, ListOrder, QuestionTypeId, QuestionNum, QuestionScore, TotalScore, CreateTime)
SELECT 2, n.n, N'', n.o, QuestionTypeId, n.c, n.s, n.c * n.s, GETDATE() FROM ResQuestionType, (SELECT N'一、单选题' AS n, 1 AS o, 'Single' AS t, 2 AS c, 30 AS s UNION ALL SELECT N'二、判断题', 2, 'Judge', 1, 40) n WHERE TypeCode = n.t ORDER BY n.o
GO
INSERT INTO ResPaperItem (PaperId, PaperNodeId, QuestionTypeId, CatalogIds, CatalogId, CatalogName, QuestionNum, QuestionScore, ExamTime, RubOne, RubTwo, RubThree, RubFour, RubFive, NotLimit, CreateTime)
SELECT 2, PaperNodeId, QuestionTypeId, (SELECT CAST(MIN(CatalogId) AS nvarchar(20)) + ',' + CAST(MAX(CatalogId) AS nvarchar(20)) FROM HgCatalog WHERE TypeCode = 'examquestion' AND ParentCatalogId > 0), '', N'安全生产,消防知识', QuestionNum, QuestionScore, 0, 1, QuestionNum - 1, 0, 0, 0, 0, GETDATE() FROM ResPaperNode WHERE PaperId = 2
GO
-- ERP 销售平台：第二个速卖通账号、亚马逊与 eBay 账号（订单、留言、在线商品在销售平台的替代 stubs/Marketplace 中），
-- 两个回复模板，一个商品子分类
INSERT INTO ErpApiUser (UserId, UserHashCode, UserFrom, UserName, AuthorizeUserIds, IsActive, CreateTime, Creator) VALUES
('cn1002', 2003, 'Aliexpress', 'demo-aliexpress-2', ',1,', 1, GETDATE(), N'系统管理员'),
('A1AMZSELLER', 3003, 'Amazon', 'demo-amazon', ',1,', 1, GETDATE(), N'系统管理员'),
('ebayseller1', 4004, 'Ebay', 'demo-ebay', ',1,', 1, GETDATE(), N'系统管理员')
GO
INSERT INTO ErpMessageTemplate (Title, Content, TemplateType, IsActive, CreateTime, Creator) VALUES
(N'发货通知', N'Dear [客户名称], your order [订单号] ([订单产品名称]) has been shipped by [承运商], tracking number [追踪号]. [卖家店铺名称]', 'EnterpriseReplyMessage', 1, GETDATE(), N'系统管理员'),
(N'地址确认', N'Dear [客户名称], please confirm your address: [收件人地址], [邮编], [国家].', 'EnterpriseReplyMessage', 1, GETDATE(), N'系统管理员')
GO
INSERT INTO HgCatalog (CatalogName, ParentCatalogId, CatalogIdPath, TypeCode, LevelNum, OrderNo, HasChild, Remarks, CreateTime, Creator)
SELECT N'手机配件', CatalogId, CatalogIdPath, 'product', 2, 1, 0, N'', GETDATE(), N'系统管理员' FROM HgCatalog WHERE TypeCode = 'product' AND ParentCatalogId = 0
GO
UPDATE HgCatalog SET CatalogIdPath = CatalogIdPath + CAST(CatalogId AS nvarchar(20)) + '/' WHERE TypeCode = 'product' AND ParentCatalogId > 0
GO
UPDATE HgCatalog SET HasChild = 1 WHERE TypeCode = 'product' AND ParentCatalogId = 0
GO
-- ERP 物流示例数据：燕文的接口凭据；未启用的 4PX、顺丰国际、微递物流（凭据在物流商页面设置）；中国邮政小包的地址面单模板；
-- 速卖通俄罗斯订单的物流方案（没有规则的方案 RuleJson 为 []，物流方案编辑页按此判断）；中国邮政小包的运单号池（三个号码）
UPDATE ErpLogistic SET LogisticColumn4 = '1001', LogisticColumn6 = 'yw-token-1001' WHERE LogisticCode = 'YANWEN'
GO
INSERT INTO ErpLogistic (LogisticCode, LogisticName, LogisticColumn1, LogisticColumn2, LogisticColumn3, LogisticColumn4, LogisticColumn5, LogisticColumn6, SortNumber, StatusCode, Remarks, CreateTime, Creator) VALUES
('4PX', N'递四方', '', '', '', '', '', '', 3, 0, N'', GETDATE(), N'系统管理员'),
('SFC', N'顺丰国际', '', '', '', '', '', '', 4, 0, N'', GETDATE(), N'系统管理员'),
('WedoExpress', N'微递物流', '', '', '', '', '', '', 5, 0, N'', GETDATE(), N'系统管理员')
GO
INSERT INTO ErpLogisticPrintTem (TemCode, TemPath, TemType, IsCustom, LogisticCode, PrintInterface, Title, Remark, CreateTime, Creator) VALUES
('CPAM-A', '/Content/logistic/CPAM-A.jpg', 1, 0, 'CHINAPOST', 'SuMool', N'中国邮政挂号小包地址面单', N'', GETDATE(), N'系统管理员')
GO
UPDATE ErpLogisticMode SET AddressTemCode = 'CPAM-A' WHERE LogisticModeCode = 'CPAM'
GO
UPDATE ErpLogisticPlan SET RuleJson = '[]' WHERE RuleJson = '{}'
GO
INSERT INTO ErpLogisticPlan (LogisticPlanName, StoreId, LogisticModeId, RuleJson, OrderNo, IsActive, CreateTime, Creator) VALUES
(N'速卖通俄罗斯订单：义乌仓燕文专线', 2, 2, '[{"RuleType":"Account","RuleValue":"2002"},{"RuleType":"Country","RuleValue":"RU"}]', 0, 1, GETDATE(), N'系统管理员')
GO
INSERT INTO ErpTrackingNumPool (TrackingNumPoolName, LogisticModeId, Remarks, CreateTime, Creator) VALUES
(N'中国邮政小包 2026-12', 1, N'', GETDATE(), N'系统管理员')
GO
INSERT INTO ErpTrackingNum (TrackingNumPoolId, TrackingNum, IsUsed, OrderId, CreateTime) VALUES
(1, 'RR100000001CN', 0, NULL, GETDATE()), (1, 'RR100000002CN', 0, NULL, GETDATE()), (1, 'RR100000003CN', 0, NULL, GETDATE())
GO
-- 仓储与采购示例数据：两个供应商、商品的供应商报价及最小起订量、两个仓库的货位（其中一个停用）、
-- 一个从义乌仓发货、两种商品都缺货的已审核速卖通订单
INSERT INTO ErpSupplier (SupplierCode, SupplierName, Contact, Telephone, Address, Remarks, CreateTime, Creator) VALUES
('SUP001', N'深圳华强电子', N'陈经理', '0755-83000000', N'深圳市福田区华强北', N'', GETDATE(), N'系统管理员'),
('SUP002', N'义乌小商品供应链', N'周经理', '0579-85000000', N'义乌市国际商贸城', N'', GETDATE(), N'系统管理员')
GO
INSERT INTO ErpProductSupplier (ProductId, SupplierId, Moq, SupplierOffer, OfferTime) VALUES
(1, 1, 50, 12, '2026-11-01 00:00:00'),
(1, 2, 100, 11.5, '2026-11-15 00:00:00'),
(2, 2, 20, 1.5, '2026-11-15 00:00:00')
GO
INSERT INTO ErpShelfPosition (StoreId, PositionCode, PositionName, IsActive, Remarks, CreateTime, Creator) VALUES
(1, 'A-01', N'A区1号架', 1, N'', GETDATE(), N'系统管理员'),
(1, 'A-02', N'A区2号架', 1, N'', GETDATE(), N'系统管理员'),
(1, 'A-03', N'A区3号架', 0, N'维修中', GETDATE(), N'系统管理员'),
(2, 'B-01', N'B区1号架', 1, N'', GETDATE(), N'系统管理员')
GO
INSERT INTO ErpOrder (OrderNo, UserId, UserHashCode, RelationType, RelationId, CustId, AddressId, InvoiceId, StatusCode, PaymentStatus, LogisticStatus, OutStoreStatus, AllocationStatus, OrderMark, IsAbandoned, IsPrint, IsPrintDeclare, IsRemindPayment, OrderTime, PriceCurrency, PayableAmount, ShippingCost, CounterFee, CustServiceName, OrderColumn1, OrderColumn8, CreateTime, Creator) VALUES
('SO202612090001', 'cn1001', 2002, 'Aliexpress', '8009001', 2, 2, NULL, 2, 1, -1, 0, 0, 'Normal', 0, 0, 0, 0, '2026-12-09 10:00:00', 'USD', 425, 20, 2, '', 'WAIT_SELLER_SEND_GOODS', '2026-12-09 10:00:00', '2026-12-09 10:00:00', N'系统管理员')
GO
INSERT INTO ErpOrderDetail (OrderId, ProductId, ProductSpecId, ProductName, Sku, ProductRealSku, Price, Amount, Num, OutNum, AllocationNum, PriceCurrency, ProductPictureUrl, ProductViewUrl, DeclareCNName, DeclareENName, DeclaredPrice, DeclareWeight, Memo)
SELECT OrderId, 2, NULL, N'手机壳', 'CASE-01', 'CASE-01', 5, 300, 60, 60, 0, 'USD', '', '', N'手机壳', 'Phone case', 2, 0.05, N'' FROM ErpOrder WHERE OrderNo = 'SO202612090001'
UNION ALL SELECT OrderId, 1, NULL, N'蓝牙耳机', 'BT-001', 'BT-001', 25, 125, 5, 5, 0, 'USD', '', '', N'耳机', 'Earphone', 5, 0.2, N'' FROM ErpOrder WHERE OrderNo = 'SO202612090001'
GO
INSERT INTO ErpDelivery (OrderId, StoreId, LogisticId, LogisticModeId, LogisticModeCode, LogisticTransitNo, LogisticNo, DomesticTrackingNo, DomesticLogisticsCompany, DomesticLogisticsCompanyId, PackageHeight, PackageLength, PackageWidth, PackageWeight, PackageStatus, DeliveryDate, IsCheckGoods)
SELECT OrderId, 2, 2, 2, 'YW-ZX', '', '', '', '', -1, 0, 0, 0, 0, '', NULL, 0 FROM ErpOrder WHERE OrderNo = 'SO202612090001'
GO
-- HR trainings and exams: 员工角色的学习记录菜单；活动标签、讲师、课程；试题分类“安全知识”的试题与一份固定卷（P101）、一份随机卷（P102，从该分类抽题）；
-- 考试活动 A003（两份试卷，研发部与 admin 参加）；课程评论、回复与学习笔记。试卷缓存在建库后生成（App_Start/DatabaseConfig.cs），答题卡与学习记录由运行时生成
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
