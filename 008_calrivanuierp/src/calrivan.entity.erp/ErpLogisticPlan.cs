/*
 * Named shipping plan that pairs a store and a logistic mode with matching rules, ranked by
 * OrderNo.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 物流方案（RuleJson 为匹配规则）
    /// </summary>
    public class ErpLogisticPlan
    {
        [Key]
        public int LogisticPlanId { get; set; }
        public string LogisticPlanName { get; set; }
        /// <summary>
        /// Nullable, so a plan can leave the store or the mode unset.
        /// </summary>
        public int? StoreId { get; set; }
        public int? LogisticModeId { get; set; }
        /// <summary>
        /// The rules are JSON text; this class does not define their layout.
        /// </summary>
        public string RuleJson { get; set; }
        public int OrderNo { get; set; }
        public bool IsActive { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }
    }
}
