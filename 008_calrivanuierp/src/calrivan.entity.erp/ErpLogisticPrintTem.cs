/*
 * Holds one logistics label print template, keyed by PrintTemId, with a template code and path, an
 * EnumLogisticPrintTemType type and the logistics code it serves.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 物流面单模板
    /// </summary>
    public class ErpLogisticPrintTem
    {
        [Key]
        public int PrintTemId { get; set; }
        public string TemCode { get; set; }
        public string TemPath { get; set; }
        public EnumLogisticPrintTemType TemType { get; set; }
        /// <summary>
        /// IsCustom is a plain bool, so a template created without setting it reads as false.
        /// </summary>
        public bool IsCustom { get; set; }
        public string LogisticCode { get; set; }
        public string PrintInterface { get; set; }
        public string Title { get; set; }
        public string Remark { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }
    }
}
