/*
 * Reads import and export column definitions for a page and turns a DataTable into a list of row
 * dictionaries.
 */
using calrivan.entity.framework;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace calrivan.model.framework
{
    /// <summary>
    /// Excel 导入导出：列定义与数据
    /// </summary>
    public class ExcelBiz
    {
        /// <summary>
        /// 页面的导入导出列定义（HgViewSource），按 OrderNo 排序；页面键与视图名不区分大小写（同 SQL Server 的默认排序规则）
        /// </summary>
        public static List<HgViewSource> GetHgViewSourceList(string pageKey, string viewName)
        {
            // Both arguments must be non-null, since ToLower is called on them before the query;
            // the query lowercases the stored keys as well.
            string key = pageKey.ToLower(), view = viewName.ToLower();
            // ToList runs inside the using block, so the list is complete before the context is
            // disposed.
            using (EntityFrameworkContainer db = new EntityFrameworkContainer())
            {
                return db.HgViewSource.Where(p => p.PageKey.ToLower() == key && p.ViewName.ToLower() == view).OrderBy(p => p.OrderNo).ToList();
            }
        }

        /// <summary>
        /// 表格数据转为行的列表（列名 → 文本），供页面以 JSON 显示
        /// </summary>
        public static List<Dictionary<string, string>> ReturnListData(DataTable dt)
        {
            // Each row becomes one dictionary keyed by column name; DataTable keeps column names
            // unique, so ToDictionary meets no duplicate key, a DBNull cell becomes an empty
            // string, and an empty table gives an empty list.
            return dt.Rows.Cast<DataRow>().Select(row => dt.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => row[c].ToString())).ToList();
        }
    }
}
