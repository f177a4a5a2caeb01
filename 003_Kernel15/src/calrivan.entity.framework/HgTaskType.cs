/*
 * Maps a task type keyed by its string TypeCode and reads that type's option settings from the
 * system settings table.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 后台任务类型
    /// </summary>
    public class HgTaskType
    {
        [Key]
        public string TypeCode { get; set; }
        public string TypeName { get; set; }
        public string Component { get; set; }

        /// <summary>
        /// 任务类型的选项：系统设置中分组（SettingGroup）为该类型编码的设置项，按 OrderNo 排序；
        /// 类型编码为空时返回空列表
        /// </summary>
        public static List<HgSysSetting> GetTaskOptionList(string typeCode)
        {
            if (string.IsNullOrWhiteSpace(typeCode))
                return new List<HgSysSetting>();

            // Trimming and lowercasing here, and lowercasing SettingGroup inside the query, make
            // the match ignore case and outer spaces: " Backup " becomes "backup" and matches a
            // group stored as "BACKUP".
            string group = typeCode.Trim().ToLower();
            // Each call opens its own context, and ToList runs the query before the context is
            // disposed, so the returned list no longer needs it.
            using (EntityFrameworkContainer db = new EntityFrameworkContainer())
            {
                return db.HgSysSetting
                    .Where(s => s.SettingGroup.ToLower() == group)
                    .OrderBy(s => s.OrderNo)
                    .ToList();
            }
        }
    }
}
