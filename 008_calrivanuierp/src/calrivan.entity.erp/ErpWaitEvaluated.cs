/*
 * Tracks an order's review state: IsEvaluation flags it, and Score, Content and EvaluationTime are
 * stored with it.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 等待评价的订单
    /// </summary>
    public class ErpWaitEvaluated
    {
        [Key]
        public int WaitEvaluatedId { get; set; }
        public int OrderId { get; set; }
        public bool IsEvaluation { get; set; }
        /// <summary>
        /// Score is an int with no range check here.
        /// </summary>
        public int Score { get; set; }
        public string Content { get; set; }
        public DateTime? EvaluationTime { get; set; }
        public DateTime CreateTime { get; set; }
    }
}
