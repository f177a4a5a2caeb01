-- 存储过程 procTrainAccount @c：批量加入活动的参加人员，已在活动中的不重复加入。
-- @c 为表值参数（TrainId, OwnerId, IsFromBatch, IsReexam, OwnerTypeCode），SQL Server 替代把它建为同名临时表 c
INSERT INTO ProTrainAccount (TrainId, OwnerId, IsFromBatch, IsReexam, OwnerTypeCode)
SELECT DISTINCT TrainId, OwnerId, IsFromBatch, IsReexam, OwnerTypeCode FROM c
WHERE NOT EXISTS (SELECT 1 FROM ProTrainAccount a WHERE a.TrainId = c.TrainId AND a.OwnerId = c.OwnerId AND a.OwnerTypeCode = c.OwnerTypeCode);
