-- 存储过程 proGetUserTaskCount @userId：用户的待办任务数（进行中且尚未参加的考试、进行中的学习活动）
SELECT
    (SELECT COUNT(*) FROM ProTrainTest JOIN ProTrain ON ProTrain.TrainId = ProTrainTest.TrainId
      WHERE GETDATE() BETWEEN ProTrain.BeginTime AND ProTrain.EndTime
        AND EXISTS (SELECT 1 FROM ProTrainAccount LEFT JOIN HgDept ON HgDept.DeptId = ProTrainAccount.OwnerId
                     WHERE ProTrainAccount.TrainId = ProTrain.TrainId
                       AND ((ProTrainAccount.OwnerTypeCode = 1 AND ProTrainAccount.OwnerId = @userId)
                         OR (ProTrainAccount.OwnerTypeCode = 2 AND (SELECT UserDept.DeptIdPath FROM HgUser JOIN HgDept UserDept ON UserDept.DeptId = HgUser.DeptId WHERE HgUser.UserId = @userId) LIKE HgDept.DeptIdPath + '%')))
        AND NOT EXISTS (SELECT 1 FROM ProTestGrade WHERE ProTestGrade.TrainId = ProTrainTest.TrainId AND ProTestGrade.PaperId = ProTrainTest.PaperId AND ProTestGrade.AccountId = @userId)) AS ExamCount,
    (SELECT COUNT(*) FROM ProTrainLesson JOIN ProTrain ON ProTrain.TrainId = ProTrainLesson.TrainId
      WHERE GETDATE() BETWEEN ProTrain.BeginTime AND ProTrain.EndTime
        AND EXISTS (SELECT 1 FROM ProTrainAccount LEFT JOIN HgDept ON HgDept.DeptId = ProTrainAccount.OwnerId
                     WHERE ProTrainAccount.TrainId = ProTrain.TrainId
                       AND ((ProTrainAccount.OwnerTypeCode = 1 AND ProTrainAccount.OwnerId = @userId)
                         OR (ProTrainAccount.OwnerTypeCode = 2 AND (SELECT UserDept.DeptIdPath FROM HgUser JOIN HgDept UserDept ON UserDept.DeptId = HgUser.DeptId WHERE HgUser.UserId = @userId) LIKE HgDept.DeptIdPath + '%')))) AS LessonCount
