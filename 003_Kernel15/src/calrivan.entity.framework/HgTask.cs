/*
 * Maps one scheduled background task row, keyed by TaskId, with its period settings, active flag
 * and audit fields, and links it to its task type.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 后台定时任务
    /// </summary>
    public class HgTask
    {
        [Key]
        public int TaskId { get; set; }
        public string TaskName { get; set; }
        public string TypeCode { get; set; }
        public EnumTaskPeriodType TaskPeriod { get; set; }
        public EnumTaskPeriodUnit PeriodUnit { get; set; }
        public string PeriodValue { get; set; }
        public bool IsActive { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }

        /// <summary>
        /// ForeignKey names the TypeCode property, so the string TypeCode column is the link to
        /// HgTaskType, whose key is also TypeCode.
        /// </summary>
        [ForeignKey("TypeCode")]
        public virtual HgTaskType HgTaskType { get; set; }
    }
}
