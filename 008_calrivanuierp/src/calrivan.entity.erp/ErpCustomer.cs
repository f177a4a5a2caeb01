/*
 * Customer master row keyed by CustomerId.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 客户
    /// </summary>
    public class ErpCustomer
    {
        [Key]
        public int CustomerId { get; set; }
        /// <summary>
        /// CustomerCode is a string code kept apart from the integer key CustomerId.
        /// </summary>
        public string CustomerCode { get; set; }
        public string CustomerName { get; set; }
        public string Email { get; set; }
        public string Telephone { get; set; }
        public string Remarks { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }
    }
}
