/*
 * Heads a purchase plan, keyed by PurPlanId, for one store, with a title, an EnumPurPlanStatusCode
 * status and remarks.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 采购计划
    /// </summary>
    public class ErpPurPlan
    {
        [Key]
        public int PurPlanId { get; set; }
        public string PurPlanNo { get; set; }
        public string PurPlanTitle { get; set; }
        public int StoreId { get; set; }
        /// <summary>
        /// SubmitTime is nullable and separate from CreateTime, so a plan can exist without a
        /// submit time.
        /// </summary>
        public DateTime? SubmitTime { get; set; }
        public EnumPurPlanStatusCode StatusCode { get; set; }
        public string Remarks { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }
    }
}
