-- 存储过程 proDeleteProTrainObj @trainId, @successCount OUTPUT, @errorMessage OUTPUT：删除活动及其考试、课程、参加人员、成绩、评论与浏览记录
-- 输出参数由最后一条 SELECT 的同名列给出（SQL Server 替代的约定）
DELETE FROM ProTestAnswer WHERE TestGradeid IN (SELECT GradeId FROM ProTestGrade WHERE TrainId = @trainId);
DELETE FROM ProTestGrade WHERE TrainId = @trainId;
DELETE FROM ProTrainGradeDetail WHERE TrainGradeId IN (SELECT TrainGradeId FROM ProTrainGrade WHERE TrainId = @trainId);
DELETE FROM ProTrainGrade WHERE TrainId = @trainId;
DELETE FROM ProTrainAccount WHERE TrainId = @trainId;
DELETE FROM ProTrainTest WHERE TrainId = @trainId;
DELETE FROM ProTrainLesson WHERE TrainId = @trainId;
DELETE FROM ResComment WHERE TrainId = @trainId;
DELETE FROM ProHistoryRecord WHERE RecordType = N'活动考试' AND TypeCodeId = @trainId;
DELETE FROM ProTrain WHERE TrainId = @trainId;
SELECT @@ROWCOUNT AS successCount, CASE WHEN @@ROWCOUNT > 0 THEN N'' ELSE N'活动不存在或已删除' END AS errorMessage;
