/*
 * A read record keyed by ReadId, tying RelatId to a ReadType string.
 */
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.hr
{
    /// <summary>
    /// 用户阅读
    /// </summary>
    public class ResRead
    {
        [Key]
        public int ReadId { get; set; }

        public int RelatId { get; set; }

        public string ReadType { get; set; }
    }
}
