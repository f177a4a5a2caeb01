/*
 * Stores one preference value per user and item; the composite key (UserId, PreferenceItem) makes
 * a second row for the same pair conflict, so changing a value means updating the existing row.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 用户偏好设置
    /// </summary>
    public class HgUserPreference
    {
        [Key, Column(Order = 0)]
        public int UserId { get; set; }
        [Key, Column(Order = 1)]
        public string PreferenceItem { get; set; }
        public string PreferenceValue { get; set; }
        public string Remarks { get; set; }
        public DateTime UpdateTime { get; set; }
    }
}
