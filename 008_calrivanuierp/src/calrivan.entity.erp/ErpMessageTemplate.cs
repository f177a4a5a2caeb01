/*
 * Holds a reusable message template, keyed by TemplateId, with a title, content, a free-text
 * TemplateType and an IsActive switch.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 留言模板
    /// </summary>
    public class ErpMessageTemplate
    {
        [Key]
        public int TemplateId { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string TemplateType { get; set; }
        /// <summary>
        /// IsActive is false on a new instance until it is set.
        /// </summary>
        public bool IsActive { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }
    }
}
