/*
 * Holds the import and export column definitions; the three-part key (PageKey, ViewName,
 * FieldName) lets one field name appear under several pages and views, and ExcelBiz reads them
 * ordered by OrderNo.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 视图字段（导入导出列定义）
    /// </summary>
    public class HgViewSource
    {
        [Key, Column(Order = 0)]
        public string PageKey { get; set; }
        [Key, Column(Order = 1)]
        public string ViewName { get; set; }
        [Key, Column(Order = 2)]
        public string FieldName { get; set; }
        public string ChinaName { get; set; }
        public int OrderNo { get; set; }
        public bool IsMust { get; set; }
        public bool IsEmpty { get; set; }
    }
}
