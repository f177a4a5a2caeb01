/*
 * Holds one enterprise account, keyed by an int EnterpriseId. It carries contact details, state
 * and account type, a user limit, the trial end, and the rental amount and period. It also holds
 * the names of the enterprise's own database, data file and log file. MngEnterpriseApp and
 * MngEnterpriseRental are navigation collections to its related rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.manage
{
    /// <summary>
    /// 企业帐户
    /// </summary>
    public class MngEnterprise
    {
        public MngEnterprise()
        {
            // Both collections start as empty HashSets, so a new enterprise can gain app and
            // rental rows before it is saved.
            this.MngEnterpriseApp = new HashSet<MngEnterpriseApp>();
            this.MngEnterpriseRental = new HashSet<MngEnterpriseRental>();
        }

        [Key]
        public int EnterpriseId { get; set; }
        public string EnterpriseCode { get; set; }
        public string EnterpriseName { get; set; }
        public int CatalogId { get; set; }
        public string Contact { get; set; }
        public string Mobile { get; set; }
        public string Telphone { get; set; }
        public string Email { get; set; }
        public DateTime? Birthday { get; set; }
        public string Address { get; set; }
        public string Remarks { get; set; }
        /// <summary>
        /// A short-backed enum. A new object holds 缺省状态 (0), and Normal shares the value 1 with
        /// 使用中.
        /// </summary>
        public EnumEnterpriseState EnterpriseState { get; set; }
        /// <summary>
        /// A new object holds 0, a value EnumEnterpriseAccountType gives no name; 免费试用用户 is 1.
        /// </summary>
        public EnumEnterpriseAccountType AccountType { get; set; }
        public int LimitUserNum { get; set; }
        public DateTime? TryoutEndTime { get; set; }
        public decimal Rental { get; set; }
        public DateTime? RentalTime { get; set; }
        public DateTime? RentalEndTime { get; set; }
        public string DatabaseName { get; set; }
        public string DatafileName { get; set; }
        public string LogfileName { get; set; }
        public DateTime? CreateTime { get; set; }
        public string Creator { get; set; }

        public virtual ICollection<MngEnterpriseApp> MngEnterpriseApp { get; set; }
        public virtual ICollection<MngEnterpriseRental> MngEnterpriseRental { get; set; }
    }
}
