/*
 * System setting keyed by group and key. It stores its value as text, with a title, a SettingType
 * telling how to read the value, SettingOption, a sort order, an editability flag and remarks.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 系统设置
    /// </summary>
    public class HgSysSetting
    {
        [Key, Column(Order = 0)]
        public string SettingGroup { get; set; }
        [Key, Column(Order = 1)]
        public string SettingKey { get; set; }
        public string SettingValue { get; set; }
        public string SettingTitle { get; set; }
        /// <summary>
        /// The enum is stored as its int value, and Text and 字符 share the value 0, so they cannot
        /// be told apart once saved.
        /// </summary>
        public EnumSysSettingType SettingType { get; set; }
        public string SettingOption { get; set; }
        public int OrderNo { get; set; }
        public bool AllowEdit { get; set; }
        public string Remarks { get; set; }
    }
}
