/*
 * Holds one platform application, keyed by its string AppCode, with an int OrderNo.
 */
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.manage
{
    /// <summary>
    /// 平台应用
    /// </summary>
    public class MngApp
    {
        [Key]
        public string AppCode { get; set; }
        public int OrderNo { get; set; }
    }
}
