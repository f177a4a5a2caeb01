/*
 * Address record owned by another record through the RelationId and RelationType pair. It has no
 * navigation property, so one table serves several kinds of owner.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 地址（RelationType：customer 客户、storerecipient/storesendCN/storesendEN 仓库等）
    /// </summary>
    public class ErpAddress
    {
        [Key]
        public int AddressId { get; set; }
        /// <summary>
        /// Holds a key from whichever table RelationType names, so the two columns must be read
        /// together.
        /// </summary>
        public int RelationId { get; set; }
        public string RelationType { get; set; }
        public string Contact { get; set; }
        public string MobilePhone { get; set; }
        public string TelePhone { get; set; }
        public string ZipCode { get; set; }
        public string Country { get; set; }
        public string Province { get; set; }
        public string City { get; set; }
        public string Area { get; set; }
        public string Address { get; set; }
        public string FullAddress { get; set; }
        public string Company { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// A bool, so an address is either default or not; this class sets no limit on how many
        /// defaults one owner has.
        /// </summary>
        public bool IsDefault { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }
        public DateTime? OperateTime { get; set; }
        public string Operator { get; set; }
    }
}
