/*
 * A question type keyed by an int QuestionTypeId, with its code, name, OrderFiled value, creator
 * id and creation time.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.hr
{
    /// <summary>
    /// 题型
    /// </summary>
    public class ResQuestionType
    {
        [Key]
        public int QuestionTypeId { get; set; }

        public string TypeCode { get; set; }

        public string TypeName { get; set; }

        public int OrderFiled { get; set; }

        public int Creator { get; set; }

        public DateTime CreateTime { get; set; }
    }
}
