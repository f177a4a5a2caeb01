/*
 * Image record in the photo bank, holding a catalog id, display name, URL, source, file size and
 * creation info. Its CatalogId is a long.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 图片银行
    /// </summary>
    public class HgPhotoBank
    {
        [Key]
        public int PhotoBankId { get; set; }
        public long CatalogId { get; set; }
        public string DisplayName { get; set; }
        public string Url { get; set; }
        public string PhotoSource { get; set; }
        public decimal FileSize { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }
    }
}
