/*
 * Builds .xls exports. Pairs of data field name and header text go into a two-column
 * FieldName/ChinaName table, which ExcelOperate renders together with the data rows. The headers
 * come either from a DataTable's column names or from the page's HgViewSource definitions.
 */
using System.Data;
using System.IO;
using calrivan.entity.framework;
using calrivan.model.framework;
using calrivan.tools;

namespace calrivan.model.erp
{
    /// <summary>
    /// 导出 Excel 的表头
    /// </summary>
    public class CheckingInventoryBiz
    {
        /// <summary>
        /// 导出为 .xls：head 的各列名为表头（第 startRow 行，从 0 起；第 0 行为标题），数据按列的顺序写在其下
        /// </summary>
        public static MemoryStream ExportCheckInfoExcel(DataTable head, int startRow, DataTable data, string title, bool isNotCheckHead)
        {
            DataTable fields = NewHead();
            // Columns pair by position and stop at the shorter table: a 3-column head with 5 data
            // columns exports only the first 3.
            for (int i = 0; i < head.Columns.Count && i < data.Columns.Count; i++)
                fields.Rows.Add(data.Columns[i].ColumnName, head.Columns[i].ColumnName);
            return ExcelOperate.TextAndImageExportInfoExcel(fields, data, startRow + 1, title, isNotCheckHead);
        }

        /// <summary>
        /// 页面导出列的定义（HgViewSource）：FieldName 为数据的列，ChinaName 为表头
        /// </summary>
        public static DataTable GetHeadViewExcel(string pageKey, string viewName, string appCode)
        {
            DataTable head = NewHead();
            // A null page key or view name is queried as an empty string.
            foreach (HgViewSource item in ExcelBiz.GetHgViewSourceList(pageKey ?? "", viewName ?? ""))
                head.Rows.Add(item.FieldName, item.ChinaName);
            return head;
        }

        private static DataTable NewHead()
        {
            DataTable head = new DataTable();
            head.Columns.Add("FieldName");
            head.Columns.Add("ChinaName");
            return head;
        }
    }
}
