-- 培训考试初始数据：活动类型、试题题型、试题密码设置
INSERT INTO ProTrainType (TrainTypeNo, TrainTypeName, ProItem, IsSystem, Creator, CreateTime) VALUES
('T001', N'考试活动', 'test', 'Y', 1, GETDATE()),
('T002', N'学习活动', 'lesson', 'Y', 1, GETDATE())
GO
INSERT INTO ResQuestionType (TypeCode, TypeName, OrderFiled, Creator, CreateTime) VALUES
('Single', N'单选题', 1, 1, GETDATE()),
('MoreChoose', N'多选题', 2, 1, GETDATE()),
('Judge', N'判断题', 3, 1, GETDATE()),
('BoxType', N'填空题', 4, 1, GETDATE()),
('Interlocution', N'问答题', 5, 1, GETDATE()),
('TypingProblem', N'打字题', 6, 1, GETDATE()),
('Compose', N'组合题', 7, 1, GETDATE())
GO
INSERT INTO HgSysSetting (SettingGroup, SettingKey, SettingValue, SettingTitle, SettingType, SettingOption, OrderNo, AllowEdit, Remarks) VALUES
('SetQuestionPassword', 'QuestionPassword', '', N'试题密码', 0, '', 1, 1, N'')
GO
-- HR question bank and papers: 试题编号规则；试题导入（ResQuestion/Import）与导出（ResQuestion/Export）的列
INSERT INTO HgColumnCode (TableName, ColumnName, Prefixion, PrefixionConnect, DateFormat, IdentityBit) VALUES ('ResQuestion', 'QuestionCode', 'Q', '-', 'yyyyMMdd', 3)
GO
INSERT INTO HgViewSource (PageKey, ViewName, FieldName, ChinaName, OrderNo, IsMust, IsEmpty) VALUES
('ResQuestion/Import', 'ResQuestion', 'QuestionCode', N'试题编号', 1, 0, 1),
('ResQuestion/Import', 'ResQuestion', 'QuestionTypeId', N'题型', 2, 1, 0),
('ResQuestion/Import', 'ResQuestion', 'QuestionText', N'试题内容', 3, 1, 0),
('ResQuestion/Import', 'ResQuestion', 'A', N'A', 4, 0, 1),
('ResQuestion/Import', 'ResQuestion', 'B', N'B', 5, 0, 1),
('ResQuestion/Import', 'ResQuestion', 'C', N'C', 6, 0, 1),
('ResQuestion/Import', 'ResQuestion', 'D', N'D', 7, 0, 1),
('ResQuestion/Import', 'ResQuestion', 'StandardAnswer', N'答案', 8, 1, 1),
('ResQuestion/Import', 'ResQuestion', 'HardGrade', N'难度', 9, 0, 1),
('ResQuestion/Import', 'ResQuestion', 'QuestionAnalysis', N'试题解析', 10, 0, 1),
('ResQuestion/Import', 'ResQuestion', 'CatalogId', N'试题目录', 11, 0, 0),
('ResQuestion/Import', 'ResQuestion', 'QuestionStatusCode', N'试题状态', 12, 0, 0),
('ResQuestion/Export', 'ResQuestion', 'QuestionCode', N'试题编号', 1, 1, 0),
('ResQuestion/Export', 'ResQuestion', 'QuestionTypeId', N'题型', 2, 1, 0),
('ResQuestion/Export', 'ResQuestion', 'QuestionText', N'试题内容', 3, 1, 0),
('ResQuestion/Export', 'ResQuestion', 'SelectAnswer', N'选项', 4, 0, 0),
('ResQuestion/Export', 'ResQuestion', 'StandardAnswer', N'答案', 5, 0, 0),
('ResQuestion/Export', 'ResQuestion', 'HardGrade', N'难度', 6, 0, 0),
('ResQuestion/Export', 'ResQuestion', 'QuestionAnalysis', N'试题解析', 7, 0, 0),
('ResQuestion/Export', 'ResQuestion', 'CatalogId', N'试题目录', 8, 0, 0),
('ResQuestion/Export', 'ResQuestion', 'QuestionStatusCode', N'试题状态', 9, 0, 0),
('ResQuestion/Export', 'ResQuestion', 'CreateTime', N'创建时间', 10, 0, 0)
GO
-- HR trainings and exams: 活动、讲师、课程编号的编码规则（ColumnBiz.GetNextColumnCodeValue）
INSERT INTO HgColumnCode (TableName, ColumnName, Prefixion, PrefixionConnect, DateFormat, IdentityBit) VALUES
('ProTrain', 'TrainNo', 'A', '-', 'yyyyMMdd', 3),
('ResLectuer', 'LectuerCode', 'T', '-', 'yyyyMMdd', 3),
('ResLesson', 'LessonCode', 'L', '-', 'yyyyMMdd', 3)
GO
