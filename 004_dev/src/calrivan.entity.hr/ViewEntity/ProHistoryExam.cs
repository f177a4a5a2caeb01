using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 考试历史记录
    /// </summary>
    [NotMapped]
    public class ProHistoryExam : ProTestGrade
    {
    }
}
