using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 课程学习历史记录
    /// </summary>
    [NotMapped]
    public class ProHistoryTrain : ProTrainGrade
    {
    }
}
