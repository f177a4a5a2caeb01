/*
 * Records where a photo is used. The four-part key of table, row id, column and photo lets one
 * photo serve many places and one field hold many photos, ordered by ListOrder, with IsMain
 * marking one.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 图片银行引用
    /// </summary>
    public class HgPhotoBankUse
    {
        [Key, Column(Order = 0)]
        public string UseTable { get; set; }
        [Key, Column(Order = 1)]
        public long UseId { get; set; }
        [Key, Column(Order = 2)]
        public string UseColumn { get; set; }
        [Key, Column(Order = 3)]
        public int PhotoBankId { get; set; }
        public int ListOrder { get; set; }
        public bool IsMain { get; set; }
    }
}
