/*
 * Selectable option for a table column. The three-part key TableName, ColumnName, OptionValue lets
 * each value appear once per column.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 字段选项
    /// </summary>
    public class HgColumnOption
    {
        [Key, Column(Order = 0)]
        public string TableName { get; set; }
        [Key, Column(Order = 1)]
        public string ColumnName { get; set; }
        [Key, Column(Order = 2)]
        public string OptionValue { get; set; }
        /// <summary>
        /// Table and column titles are stored on each row, so they repeat on every option of the
        /// same column.
        /// </summary>
        public string TableTitle { get; set; }
        public string ColumnTitle { get; set; }
        public string OptionTitle { get; set; }
        public string ParentValue { get; set; }
        public int OrderNo { get; set; }
        public bool AllowEdit { get; set; }
    }
}
