/*
 * Code-generation rule for one table column, with a composite key ordered TableName then
 * ColumnName. The rule is made up of a prefix, its connector, a date format and IdentityBit.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 字段编码规则
    /// </summary>
    public class HgColumnCode
    {
        [Key, Column(Order = 0)]
        public string TableName { get; set; }
        [Key, Column(Order = 1)]
        public string ColumnName { get; set; }
        public string Prefixion { get; set; }
        public string PrefixionConnect { get; set; }
        public string DateFormat { get; set; }
        public int IdentityBit { get; set; }
    }
}
