/*
 * Caches lookup data read through EntityFrameworkContainer: menu trees and permissions per
 * enterprise, plus column settings, column options, column codes, system settings, countries and
 * currencies. Every list getter follows the same read-through pattern: check the cache, load from
 * the database on a miss, store a non-null result, and return an empty list in place of null.
 * Menus and permissions are stored through StaticCacheStrategy.Enterprise under
 * WebSite.CurrentEnterpriseCode. The other classes each own a private BaseCacheStrategy field
 * keyed by a string prefix plus the arguments. Single-item lookups fetch the whole cached list and
 * pick one entry with SingleOrDefault, comparing names through ToLower, and ClearCache removes one
 * key so the next read reloads.
 */
using calrivan.entity.framework;
using calrivan.tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
namespace calrivan.model.framework
{
    /// <summary>
    /// Only groups the nested static cache classes; it declares no members of its own.
    /// </summary>
    public class FrameworkCacheStrategy
    {
        /// <summary>
        /// Holds the menu tree of the current enterprise, stored through
        /// StaticCacheStrategy.Enterprise instead of a local BaseCacheStrategy field.
        /// </summary>
        public static class MenuCache
        {
            /// <summary>
            /// Returns the current enterprise's menu roots, building them with LoadMenuList on a
            /// cache miss. A null from LoadMenuList means the load threw; that case returns an
            /// empty list without caching it, so the next call tries the database again.
            /// </summary>
            public static List<TreeDictionary<HgMenu>> GetMenuList()
            {
                object obj = StaticCacheStrategy.Enterprise.GetEnterpriseMenuList(WebSite.CurrentEnterpriseCode);
                List<TreeDictionary<HgMenu>> result = null;
                if (obj == null)
                {
                    result = LoadMenuList();
                    if (result == null)
                    {
                        result = new List<TreeDictionary<HgMenu>>();
                    }
                    else
                    {
                        StaticCacheStrategy.Enterprise.AddEnterpriseMenuList(WebSite.CurrentEnterpriseCode, result);
                    }
                }
                else
                {
                    // The cache returns a plain object; if it is not a
                    // List<TreeDictionary<HgMenu>>, the as cast gives null and the check below
                    // turns that into an empty list.
                    result = obj as List<TreeDictionary<HgMenu>>;
                }
                if (result == null)
                {
                    result = new List<TreeDictionary<HgMenu>>();
                }
                return result;
            }
            /// <summary>
            /// Builds a tree at most three levels deep: roots whose ParentMenuCode is null or
            /// empty, their children, and the children of those. Menus nested any deeper are not
            /// included. Any exception makes it return null, which GetMenuList reads as a failed
            /// load.
            /// </summary>
            private static List<TreeDictionary<HgMenu>> LoadMenuList()
            {
                List<TreeDictionary<HgMenu>> list = new List<TreeDictionary<HgMenu>>();
                try
                {
                    string enterpriseCode = WebSite.CurrentEnterpriseCode;
                    // For this literal enterprise code every menu is loaded without filtering; for
                    // any other code only menus whose codes are among the enterprise's app codes
                    // are kept.
                    if (enterpriseCode == "__hg_enterprise_code__")
                    {
                        using (EntityFrameworkContainer db = new EntityFrameworkContainer())
                        {
                            // All menus are read in one query and ordered by OrderNo; the Where
                            // calls below filter this list in memory, so each level keeps OrderNo
                            // order.
                            List<HgMenu> menuList = db.HgMenu.OrderBy(m => m.OrderNo).ToList();
                            foreach (HgMenu menu in menuList.Where(m => m.ParentMenuCode == null || m.ParentMenuCode == ""))
                            {
                                TreeDictionary<HgMenu> parentMenu = new TreeDictionary<HgMenu>(menu);
                                list.Add(parentMenu);
                                foreach (HgMenu childMenu in menuList.Where(m => m.ParentMenuCode == menu.MenuCode))
                                {
                                    TreeDictionary<HgMenu> childTreeMenu = new TreeDictionary<HgMenu>(childMenu);
                                    // Children is keyed by MenuCode, so two children with the same
                                    // code under one parent make Add throw; the catch below then
                                    // returns null for the whole tree.
                                    parentMenu.Children.Add(childMenu.MenuCode, childTreeMenu);
                                    foreach (HgMenu subMenu in menuList.Where(m => m.ParentMenuCode == childMenu.MenuCode))
                                    {
                                        childTreeMenu.Children.Add(subMenu.MenuCode, new TreeDictionary<HgMenu>(subMenu));
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        List<string> appCodes = StaticCacheStrategy.Enterprise.GetEnterpriseApps(enterpriseCode);
                        using (EntityFrameworkContainer db = new EntityFrameworkContainer())
                        {
                            List<HgMenu> menuList = db.HgMenu.OrderBy(m => m.OrderNo).ToList();
                            foreach (HgMenu menu in menuList.Where(m => m.ParentMenuCode == null || m.ParentMenuCode == ""))
                            {
                                // Skipping a root also skips everything beneath it, even children
                                // whose own codes are in appCodes; the same holds for the second
                                // level below.
                                if (!appCodes.Contains(menu.MenuCode))
                                    continue;
                                TreeDictionary<HgMenu> parentMenu = new TreeDictionary<HgMenu>(menu);
                                list.Add(parentMenu);
                                foreach (HgMenu childMenu in menuList.Where(m => m.ParentMenuCode == menu.MenuCode))
                                {
                                    if (!appCodes.Contains(childMenu.MenuCode))
                                        continue;
                                    TreeDictionary<HgMenu> childTreeMenu = new TreeDictionary<HgMenu>(childMenu);
                                    parentMenu.Children.Add(childMenu.MenuCode, childTreeMenu);
                                    foreach (HgMenu subMenu in menuList.Where(m => m.ParentMenuCode == childMenu.MenuCode))
                                    {
                                        if (!appCodes.Contains(subMenu.MenuCode))
                                            continue;
                                        childTreeMenu.Children.Add(subMenu.MenuCode, new TreeDictionary<HgMenu>(subMenu));
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception is passed to ToOperateResult and its return value is
                    // discarded. The null returned next is what tells GetMenuList not to cache.
                    ex.ToOperateResult();
                    return null;
                }
                return list;
            }
        }
        /// <summary>
        /// Holds the permission list of the current enterprise, stored through
        /// StaticCacheStrategy.Enterprise in the same way as MenuCache.
        /// </summary>
        public static class PermissionCache
        {
            /// <summary>
            /// Uses the same read-through steps as GetMenuList. LoadPermissionList returns a list
            /// on every path that does not throw, so an empty load result is still cached.
            /// </summary>
            public static List<HgPermission> GetPermissionList()
            {
                object obj = StaticCacheStrategy.Enterprise.GetEnterprisePermissionList(WebSite.CurrentEnterpriseCode);
                List<HgPermission> result = null;
                if (obj == null)
                {
                    result = LoadPermissionList();
                    if (result == null)
                    {
                        result = new List<HgPermission>();
                    }
                    else
                    {
                        StaticCacheStrategy.Enterprise.AddEnterprisePermissionList(WebSite.CurrentEnterpriseCode, result);
                    }
                }
                else
                {
                    result = obj as List<HgPermission>;
                }
                if (result == null)
                {
                    result = new List<HgPermission>();
                }
                return result;
            }
            /// <summary>
            /// Compares controller and action case-insensitively and skips entries with an empty
            /// ControllerName. Both arguments must be non-null. SingleOrDefault returns null when
            /// nothing matches and throws when more than one entry matches.
            /// </summary>
            public static HgPermission GetPermissionByAction(string controller, string action)
            {
                var permissionList = GetPermissionList();
                return permissionList.SingleOrDefault(p => !string.IsNullOrEmpty(p.ControllerName) && p.ControllerName.ToLower() == controller.ToLower() && p.ActionName.ToLower() == action.ToLower());
            }
            public static HgPermission GetPermissionByCode(string permissionCode)
            {
                var permissionList = GetPermissionList();
                // Entries with an empty PermissionCode are skipped. permissionCode must be
                // non-null, and two codes that differ only in case make SingleOrDefault throw.
                return permissionList.SingleOrDefault(p => !string.IsNullOrEmpty(p.PermissionCode) && p.PermissionCode.ToLower() == permissionCode.ToLower());
            }
            /// <summary>
            /// Unlike LoadMenuList this method has no try/catch, so a database error reaches the
            /// caller of GetPermissionList and nothing is cached.
            /// </summary>
            private static List<HgPermission> LoadPermissionList()
            {
                string enterpriseCode = WebSite.CurrentEnterpriseCode;
                List<HgPermission> permissionList = new List<HgPermission>();
                if (enterpriseCode == "__hg_enterprise_code__")
                {
                    using (EntityFrameworkContainer db = new EntityFrameworkContainer())
                    {
                        return db.HgPermission.ToList();
                    }
                }
                else
                {
                    List<string> appCodes = StaticCacheStrategy.Enterprise.GetEnterpriseApps(enterpriseCode);
                    using (EntityFrameworkContainer db = new EntityFrameworkContainer())
                    {
                        List<HgPermission> tempList = db.HgPermission.ToList();
                        foreach (HgPermission item in tempList)
                        {
                            // OtherAction permissions are kept according to their
                            // ParentPermissionCode, and all other types according to their own
                            // PermissionCode. For example, an OtherAction entry whose parent code
                            // is "A" is kept when "A" is in appCodes, whatever its own code is.
                            if (item.PermissionType == MenuPermissionType.OtherAction)
                            {
                                if (appCodes.Contains(item.ParentPermissionCode))
                                    permissionList.Add(item);
                            }
                            else
                            {
                                if (appCodes.Contains(item.PermissionCode))
                                    permissionList.Add(item);
                            }
                        }
                    }
                    return permissionList;
                }
            }
        }
        public static class ColumnSettingCache
        {
            /// <summary>
            /// A blank tableName returns null, while a table with no rows returns an empty list.
            /// The key uses tableName exactly as passed, but the query compares lowercased names,
            /// so callers using different casing fill separate keys with the same rows.
            /// </summary>
            public static List<HgColumnSetting> GetColumnSettingList(string tableName)
            {
                if (string.IsNullOrWhiteSpace(tableName))
                    return null;
                string key = "ColumnSetting/" + tableName;
                List<HgColumnSetting> result = columnSettingData.GetItem(key);
                // An empty list from the database is not null, so it is cached as well, and a
                // table with no settings does not query again until ClearCache.
                if (result == null)
                {
                    result = LoadColumnSettingList(tableName);
                    if (result == null)
                    {
                        result = new List<HgColumnSetting>();
                    }
                    else
                    {
                        columnSettingData.AddItem(key, result);
                    }
                }
                if (result == null)
                {
                    result = new List<HgColumnSetting>();
                }
                return result;
            }
            public static HgColumnSetting GetColumnSettingByColumn(string tableName, string columnName)
            {
                if (string.IsNullOrWhiteSpace(tableName) || string.IsNullOrWhiteSpace(columnName))
                    return null;
                var dataList = GetColumnSettingList(tableName);
                // Throws if a cached entry has a null ColumnName or if two entries match after
                // lowercasing; returns null when none match.
                return dataList.SingleOrDefault(c => c.ColumnName.ToLower() == columnName.ToLower());
            }
            /// <summary>
            /// Removes only the key built from tableName with the casing given here, so it must be
            /// the same string used when the list was loaded.
            /// </summary>
            public static void ClearCache(string tableName)
            {
                string key = "ColumnSetting/" + tableName;
                columnSettingData.RemoveItem(key);
            }
            private static List<HgColumnSetting> LoadColumnSettingList(string tableName)
            {
                using (EntityFrameworkContainer db = new EntityFrameworkContainer())
                {
                    // Only rows with IsActive set are returned, ordered by OrderNo. ToList runs
                    // the query before the context is disposed at the end of the using block.
                    return db.HgColumnSetting.Where(c => c.TableName.ToLower() == tableName.ToLower() && c.IsActive == true).OrderBy(c => c.OrderNo).ToList();
                }
            }
            /// <summary>
            /// Stores one list for each "ColumnSetting/" + tableName key.
            /// </summary>
            private static BaseCacheStrategy<List<HgColumnSetting>> columnSettingData = new BaseCacheStrategy<List<HgColumnSetting>>();
        }
        public static class ColumnOptionCache
        {
            /// <summary>
            /// When parentValue is non-empty it becomes part of the key. For example ("Order",
            /// "Status", "A") uses "ColumnOption/Order/Status/A", while ("Order", "Status") uses
            /// "ColumnOption/Order/Status". Blank table or column names return null.
            /// </summary>
            public static List<HgColumnOption> GetColumnOptionList(string tableName, string columnName, string parentValue = null)
            {
                if (string.IsNullOrWhiteSpace(tableName) || string.IsNullOrWhiteSpace(columnName))
                    return null;
                string key = string.Empty;
                if (!string.IsNullOrEmpty(parentValue))
                    key = "ColumnOption/" + tableName + "/" + columnName + "/" + parentValue;
                else
                    key = "ColumnOption/" + tableName + "/" + columnName;
                List<HgColumnOption> result = columnOptionData.GetItem(key);
                if (result == null)
                {
                    result = LoadColumnOptionList(tableName, columnName, parentValue);
                    if (result == null)
                    {
                        result = new List<HgColumnOption>();
                    }
                    else
                    {
                        columnOptionData.AddItem(key, result);
                    }
                }
                if (result == null)
                {
                    result = new List<HgColumnOption>();
                }
                return result;
            }
            /// <summary>
            /// Blank names return an empty list here, not the null that GetColumnOptionList would
            /// give, so the foreach below never sees null. Each option becomes a SelectListItem
            /// with OptionValue as its value and OptionTitle as its text.
            /// </summary>
            public static List<SelectListItem> FillToSelectItemList(string tableName, string columnName, string selectedValue = null, string parentValue = null)
            {
                if (string.IsNullOrWhiteSpace(tableName) || string.IsNullOrWhiteSpace(columnName))
                    return new List<SelectListItem>();
                List<SelectListItem> result = new List<SelectListItem>();
                var dataList = GetColumnOptionList(tableName, columnName, parentValue);
                foreach (HgColumnOption data in dataList)
                {
                    SelectListItem item = new SelectListItem()
                    {
                        Value = data.OptionValue,
                        Text = data.OptionTitle,
                    };
                    if (!string.IsNullOrEmpty(selectedValue))
                    {
                        // The match ignores case, so two options whose values differ only in case
                        // would both be marked selected. An option with a null OptionValue throws
                        // here when selectedValue is set.
                        if (selectedValue.ToLower() == item.Value.ToLower())
                            item.Selected = true;
                    }
                    result.Add(item);
                }
                return result;
            }
            public static HgColumnOption GetColumnOptionByValue(string tableName, string columnName, string optionValue)
            {
                if (string.IsNullOrWhiteSpace(tableName) || string.IsNullOrWhiteSpace(columnName) || string.IsNullOrWhiteSpace(optionValue))
                    return null;
                // No parentValue is passed, so the search runs over every option of the column,
                // whatever its parent.
                var dataList = GetColumnOptionList(tableName, columnName);
                return dataList.SingleOrDefault(c => c.OptionValue.ToLower() == optionValue.ToLower());
            }
            public static string GetColumnOptionTitleByValue(string tableName, string columnName, string optionValue)
            {
                HgColumnOption item = GetColumnOptionByValue(tableName, columnName, optionValue);
                // A missing option, or a blank argument, yields an empty string rather than null.
                if (item == null)
                    return string.Empty;
                return item.OptionTitle;
            }
            /// <summary>
            /// Removes only the key without a parent value; lists cached under
            /// "ColumnOption/table/column/parentValue" keys are not removed by this call.
            /// </summary>
            public static void ClearCache(string tableName, string columnName)
            {
                string key = "ColumnOption/" + tableName + "/" + columnName;
                columnOptionData.RemoveItem(key);
            }
            private static List<HgColumnOption> LoadColumnOptionList(string tableName, string columnName, string parentValue = null)
            {
                using (EntityFrameworkContainer db = new EntityFrameworkContainer())
                {
                    // parentValue is compared with == and no ToLower, unlike the table and column
                    // names. Both branches sort by OrderNo and then by OptionTitle.
                    if (!string.IsNullOrEmpty(parentValue))
                        return db.HgColumnOption.Where(c => c.TableName.ToLower() == tableName.ToLower() && c.ColumnName.ToLower() == columnName.ToLower() && c.ParentValue == parentValue).OrderBy(c => c.OrderNo).ThenBy(c => c.OptionTitle).ToList();
                    else
                        return db.HgColumnOption.Where(c => c.TableName.ToLower() == tableName.ToLower() && c.ColumnName.ToLower() == columnName.ToLower()).OrderBy(c => c.OrderNo).ThenBy(c => c.OptionTitle).ToList();
                }
            }
            /// <summary>
            /// Stores one option list per table, column and optional parent value key.
            /// </summary>
            private static BaseCacheStrategy<List<HgColumnOption>> columnOptionData = new BaseCacheStrategy<List<HgColumnOption>>();
        }
        public static class ColumnCodeCache
        {
            /// <summary>
            /// The whole HgColumnCode table is cached under the single key "ColumnCode"; there are
            /// no per-table entries.
            /// </summary>
            public static List<HgColumnCode> GetColumnCodeList()
            {
                string key = "ColumnCode";
                List<HgColumnCode> result = columnCodeData.GetItem(key);
                if (result == null)
                {
                    result = LoadColumnCodeList();
                    if (result == null)
                    {
                        result = new List<HgColumnCode>();
                    }
                    else
                    {
                        columnCodeData.AddItem(key, result);
                    }
                }
                if (result == null)
                {
                    result = new List<HgColumnCode>();
                }
                return result;
            }
            private static List<HgColumnCode> LoadColumnCodeList()
            {
                using (EntityFrameworkContainer db = new EntityFrameworkContainer())
                {
                    return db.HgColumnCode.ToList();
                }
            }
            public static HgColumnCode GetColumnCode(string tableName, string columnName)
            {
                if (string.IsNullOrWhiteSpace(tableName) || string.IsNullOrWhiteSpace(columnName))
                    return null;
                var dataList = GetColumnCodeList();
                // Compares table and column case-insensitively. A null TableName or ColumnName in
                // any cached row throws, as do two rows that match the same pair.
                return dataList.SingleOrDefault(c => c.TableName.ToLower() == tableName.ToLower() && c.ColumnName.ToLower() == columnName.ToLower());
            }
            /// <summary>
            /// After this call the next GetColumnCodeList reloads the whole table.
            /// </summary>
            public static void ClearCache()
            {
                string key = "ColumnCode";
                columnCodeData.RemoveItem(key);
            }
            /// <summary>
            /// Holds only the "ColumnCode" entry.
            /// </summary>
            private static BaseCacheStrategy<List<HgColumnCode>> columnCodeData = new BaseCacheStrategy<List<HgColumnCode>>();
        }
        public static class SysSettingCache
        {
            /// <summary>
            /// Caches settings per group under "SysSetting/" + settingGroup. A blank group returns
            /// null, and a group with no rows is cached as an empty list.
            /// </summary>
            public static List<HgSysSetting> GetSysSettingList(string settingGroup)
            {
                if (string.IsNullOrWhiteSpace(settingGroup))
                    return null;
                string key = "SysSetting/" + settingGroup;
                List<HgSysSetting> result = sysSettingData.GetItem(key);
                if (result == null)
                {
                    result = LoadSysSettingList(settingGroup);
                    if (result == null)
                    {
                        result = new List<HgSysSetting>();
                    }
                    else
                    {
                        sysSettingData.AddItem(key, result);
                    }
                }
                if (result == null)
                {
                    result = new List<HgSysSetting>();
                }
                return result;
            }
            public static HgSysSetting GetSysSettingByKey(string settingGroup, string settingKey)
            {
                if (string.IsNullOrWhiteSpace(settingGroup))
                    return null;
                var dataList = GetSysSettingList(settingGroup);
                // Only settingGroup is checked for blank; a null settingKey throws here, as does a
                // cached row with a null SettingKey.
                return dataList.SingleOrDefault(c => c.SettingKey.ToLower() == settingKey.ToLower());
            }
            /// <summary>
            /// Returns null both when the setting is missing and when settingGroup is blank, so
            /// callers cannot tell these cases apart.
            /// </summary>
            public static string GetSettingValueByKey(string settingGroup, string settingKey)
            {
                HgSysSetting item = GetSysSettingByKey(settingGroup, settingKey);
                if (item != null)
                    return item.SettingValue;
                else
                    return null;
            }
            public static void ClearCache(string settingGroup)
            {
                string key = "SysSetting/" + settingGroup;
                sysSettingData.RemoveItem(key);
            }
            private static List<HgSysSetting> LoadSysSettingList(string settingGroup)
            {
                using (EntityFrameworkContainer db = new EntityFrameworkContainer())
                {
                    // The group name is compared after ToLower on both sides, but the cache key
                    // above keeps the caller's casing.
                    return db.HgSysSetting.Where(s => s.SettingGroup.ToLower() == settingGroup.ToLower()).ToList();
                }
            }
            private static BaseCacheStrategy<List<HgSysSetting>> sysSettingData = new BaseCacheStrategy<List<HgSysSetting>>();
        }
        /// <summary>
        /// Uses the same steps as SysSettingCache, but the settingGroup argument is matched against
        /// HgCountry.DoubleCharacterCode. The keys use the same "SysSetting/" prefix, but they are
        /// stored in this class's own field.
        /// </summary>
        public static class HgCountryCache
        {
            public static List<HgCountry> GetSysSettingList(string settingGroup)
            {
                if (string.IsNullOrWhiteSpace(settingGroup))
                    return null;
                string key = "SysSetting/" + settingGroup;
                List<HgCountry> result = sysSettingData.GetItem(key);
                if (result == null)
                {
                    result = LoadSysSettingList(settingGroup);
                    if (result == null)
                    {
                        result = new List<HgCountry>();
                    }
                    else
                    {
                        sysSettingData.AddItem(key, result);
                    }
                }
                if (result == null)
                {
                    result = new List<HgCountry>();
                }
                return result;
            }
            public static HgCountry GetSysSettingByKey(string settingGroup, string settingKey)
            {
                if (string.IsNullOrWhiteSpace(settingGroup))
                    return null;
                var dataList = GetSysSettingList(settingGroup);
                // The loaded list already holds only rows whose DoubleCharacterCode equals
                // settingGroup, so a match needs settingKey to equal settingGroup ignoring case.
                // For example ("AB", "ab") can find the row, while ("AB", "CD") returns null.
                return dataList.SingleOrDefault(c => c.DoubleCharacterCode.ToLower() == settingKey.ToLower());
            }
            public static void ClearCache(string settingGroup)
            {
                string key = "SysSetting/" + settingGroup;
                sysSettingData.RemoveItem(key);
            }
            private static List<HgCountry> LoadSysSettingList(string settingGroup)
            {
                using (EntityFrameworkContainer db = new EntityFrameworkContainer())
                {
                    // Returns the countries whose DoubleCharacterCode equals the argument,
                    // ignoring case; normally this is zero or one row.
                    return db.HgCountry.Where(s => s.DoubleCharacterCode.ToLower() == settingGroup.ToLower()).ToList();
                }
            }
            /// <summary>
            /// Stores the per-code country lists for HgCountryCache.
            /// </summary>
            private static BaseCacheStrategy<List<HgCountry>> sysSettingData = new BaseCacheStrategy<List<HgCountry>>();
        }
        public static class HgCurrencyCache
        {
            /// <summary>
            /// The key is built from currencyName, but LoadSysSettingList takes no argument and
            /// loads every currency. As a result, each distinct argument caches its own copy of the
            /// full table.
            /// </summary>
            public static List<HgCurrency> GetSysSettingList(string currencyName)
            {
                if (string.IsNullOrWhiteSpace(currencyName))
                    return null;
                string key = "SysSetting/" + currencyName;
                List<HgCurrency> result = sysSettingData.GetItem(key);
                if (result == null)
                {
                    result = LoadSysSettingList();
                    if (result == null)
                    {
                        result = new List<HgCurrency>();
                    }
                    else
                    {
                        sysSettingData.AddItem(key, result);
                    }
                }
                if (result == null)
                {
                    result = new List<HgCurrency>();
                }
                return result;
            }
            public static HgCurrency GetSysSettingByKey(string currencyNameCN, string currencyName)
            {
                if (string.IsNullOrWhiteSpace(currencyNameCN))
                    return null;
                var dataList = GetSysSettingList(currencyNameCN);
                // The first argument only picks the cache key; the search uses the second. For
                // example ("x", "Euro") loads all currencies under "SysSetting/x" and returns the
                // one whose CurrencyName is "euro" after lowercasing. A null currencyName throws.
                return dataList.SingleOrDefault(c => c.CurrencyName.ToLower() == currencyName.ToLower());
            }
            /// <summary>
            /// Removes only the copy stored under this argument; copies cached under other
            /// arguments stay until they are cleared as well.
            /// </summary>
            public static void ClearCache(string currencyNameCN)
            {
                string key = "SysSetting/" + currencyNameCN;
                sysSettingData.RemoveItem(key);
            }
            private static List<HgCurrency> LoadSysSettingList()
            {
                using (EntityFrameworkContainer db = new EntityFrameworkContainer())
                {
                    // Reads the whole HgCurrency table with no filter.
                    return db.HgCurrency.ToList();
                }
            }
            /// <summary>
            /// Holds the copies of the currency table, one per key argument.
            /// </summary>
            private static BaseCacheStrategy<List<HgCurrency>> sysSettingData = new BaseCacheStrategy<List<HgCurrency>>();
        }
    }
}
