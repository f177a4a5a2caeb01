/*
 * The EF entity for a software-service entry, keyed by SoftId, with a release date, a picture URL
 * and a mapped Content column.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.cms
{
    /// <summary>
    /// 软件服务（正文存于 ~/FileData/soft/{NewPath}/{SoftId}.shtml）
    /// </summary>
    public class CmsSoftWareService
    {
        [Key]
        public int SoftId { get; set; }
        public string SoftName { get; set; }
        public DateTime ReleaseDate { get; set; }
        public string NewPath { get; set; }
        public string Picurl { get; set; }
        public string Content { get; set; }
    }
}
