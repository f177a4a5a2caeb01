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
-- HR trainings and exams: 活动、讲师、课程编号的编码规则（ColumnBiz.GetNextColumnCodeValue）
INSERT INTO HgColumnCode (TableName, ColumnName, Prefixion, PrefixionConnect, DateFormat, IdentityBit) VALUES
('ProTrain', 'TrainNo', 'A', '-', 'yyyyMMdd', 3),
('ResLectuer', 'LectuerCode', 'T', '-', 'yyyyMMdd', 3),
('ResLesson', 'LessonCode', 'L', '-', 'yyyyMMdd', 3)
GO
