/*
 * Describes a warehouse, keyed by StoreId, with a number, name, head, address, phone, type,
 * management state and an active flag.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 仓库
    /// </summary>
    public class ErpStore
    {
        [Key]
        public int StoreId { get; set; }
        public string StoreNo { get; set; }
        public string StoreName { get; set; }
        public string Head { get; set; }
        public string Address { get; set; }
        public string Telephone { get; set; }
        /// <summary>
        /// StoreType and ManageState are free strings, so this class does not fix their allowed
        /// values.
        /// </summary>
        public string StoreType { get; set; }
        public string ManageState { get; set; }
        public string Remarks { get; set; }
        public bool IsActive { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }
    }
}
