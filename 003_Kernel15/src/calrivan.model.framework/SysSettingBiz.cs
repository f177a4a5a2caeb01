/*
 * Reads and updates system setting rows, and reads background-thread task rows, each call opening
 * and disposing its own EF context. Lookup by group ignores case and is sorted by OrderNo. Lookup
 * by group and key needs an exact match. Saving writes only SettingValue onto existing rows in one
 * commit, then clears the setting cache for one group.
 */
using calrivan.entity.framework;
using calrivan.tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace calrivan.model.framework
{
    /// <summary>
    /// 系统参数业务
    /// </summary>
    public class SysSettingBiz
    {
        /// <summary>
        /// 根据系统参数分组获取系统参数列表
        /// </summary>
        /// <param name="settingGroup"></param>
        /// <returns></returns>
        public static List<HgSysSetting> GetSysSettingByGroup(string settingGroup, bool? allowEdit = null)
        {
            using (EntityFrameworkContainer context = new EntityFrameworkContainer())
            {
                // The sort is set before the filters; nothing runs against the database until
                // ToList.
                var list =
                    from s in context.HgSysSetting.OrderBy(s => s.OrderNo)
                    select s;
                // A null allowEdit skips the AllowEdit filter, while true or false keeps only the
                // rows with that flag.
                if (allowEdit.HasValue)
                    list = list.Where(s => s.SettingGroup.ToLower() == settingGroup.ToLower() && s.AllowEdit == allowEdit);
                else
                    list = list.Where(s => s.SettingGroup.ToLower() == settingGroup.ToLower());

                // The results are loaded here, before the context is disposed at the end of the
                // using block.
                return list.ToList();
            }
        }

        /// <summary>
        /// 根据系统参数设置组和系统参数设置项目获取参数值
        /// </summary>
        /// <param name="settingGroup">系数参数设置组</param>
        /// <param name="settingKey">系统参数设置项目</param>
        /// <returns></returns>
        public static string GetSysSettingValueByGroupAndKey(string settingGroup, string settingKey)
        {
            using (EntityFrameworkContainer context = new EntityFrameworkContainer())
            {
                // SingleOrDefault throws when more than one row has this group and key.
                HgSysSetting setting = context.HgSysSetting.SingleOrDefault(s => s.SettingGroup == settingGroup && s.SettingKey == settingKey);
                return setting.SettingValue;
            }
        }

        /// <summary>
        /// 获取催款系统后台线程设置
        /// </summary>
        /// <returns></returns>
        public static HgTask GetSysSettingRemindPayment()
        {
            using (EntityFrameworkContainer context = new EntityFrameworkContainer())
            {
                // Returns the first HgTask whose TypeCode is "AutoRemindPayment", or null if there
                // is none.
                var s = context.HgTask.FirstOrDefault(m => m.TypeCode == "AutoRemindPayment");
                return s;
            }
        }

        /// <summary>
        /// 获取自动评价系统后台线程设置
        /// </summary>
        /// <returns></returns>
        public static HgTask GetSysSettingOrderEvaluationt()
        {
            using (EntityFrameworkContainer context = new EntityFrameworkContainer())
            {
                var s = context.HgTask.FirstOrDefault(m => m.TypeCode == "AutoEvaluation");
                return s;
            }
        }

        /// <summary>
        /// Updates SettingValue on the stored row that matches each item's group and key, and
        /// leaves the other columns listed below unchanged.
        /// </summary>
        public static OperateResult SaveSysSetting(List<HgSysSetting> settingList)
        {
            OperateResult result = new OperateResult();
            try
            {
                // An empty list returns a success result without opening a context.
                if (settingList.Count == 0)
                    return result;

                using (EntityFrameworkContainer context = new EntityFrameworkContainer())
                {
                    HgSysSetting orgSettingEntity;
                    foreach (HgSysSetting item in settingList)
                    {
                        // Each item costs one query, and SingleOrDefault throws if a group and key
                        // pair matches more than one row.
                        orgSettingEntity = context.HgSysSetting.
                            Where(s => s.SettingGroup == item.SettingGroup && s.SettingKey == item.SettingKey).
                            SingleOrDefault();
                        var entityEntry = context.Entry(orgSettingEntity);

                        // Marking the entry Modified flags every property, so the next lines
                        // unflag the columns that must keep their stored values.
                        entityEntry.State = System.Data.Entity.EntityState.Modified;

                        orgSettingEntity.SettingValue = item.SettingValue;
                        entityEntry.Property(s => s.OrderNo).IsModified = false;
                        entityEntry.Property(s => s.Remarks).IsModified = false;
                        entityEntry.Property(s => s.SettingOption).IsModified = false;
                        entityEntry.Property(s => s.SettingTitle).IsModified = false;
                        entityEntry.Property(s => s.SettingType).IsModified = false;

                    }

                    // All items commit in this single SaveChanges, so either every update is saved
                    // or none is.
                    context.SaveChanges();
                    // Only the first item's group is cleared, so any settings from other groups in
                    // the same list keep their cached values.
                    if (settingList.Count > 0)
                        FrameworkCacheStrategy.SysSettingCache.ClearCache(settingList.First().SettingGroup);
                }
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                // Only validation failures become an error result here, and any other exception
                // reaches the caller.
                result.HasError = true;
                result.Message = ex.Message;
            }
            return result;
        }
    }
}
