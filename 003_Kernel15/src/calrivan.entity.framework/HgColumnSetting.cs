/*
 * Display settings for each column, keyed by table and column name. DataType is a plain int that
 * takes the EnumColumnDataType constants, such as 4 (枚举) for columns whose values come from
 * HgColumnOption.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 字段设置
    /// </summary>
    public class HgColumnSetting
    {
        [Key, Column(Order = 0)]
        public string TableName { get; set; }
        [Key, Column(Order = 1)]
        public string ColumnName { get; set; }
        public string TableTitle { get; set; }
        public string ColumnTitle { get; set; }
        public int DataType { get; set; }
        public bool IsActive { get; set; }
        public int OrderNo { get; set; }
    }
}
