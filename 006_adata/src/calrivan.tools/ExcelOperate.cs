/*
 * Opens an Excel workbook (.xls or .xlsx) and reads its first sheet into a DataTable. It can also
 * build an .xls export from a header-definition table and a data table. A file that cannot be
 * opened leaves the workbook null, which makes reading return null. Dispose closes the workbook.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace calrivan.tools
{
    /// <summary>
    /// Excel 文档（.xls、.xlsx）的读取与导出
    /// </summary>
    public class ExcelOperate : IDisposable
    {
        /// <summary>
        /// Null when the file could not be opened, and also after Dispose.
        /// </summary>
        private IWorkbook workbook;

        /// <summary>
        /// 打开 Excel 文档；无法识别的文档（不是 Excel 文件）不打开，读取时返回 null
        /// </summary>
        public ExcelOperate(string filePath)
        {
            try
            {
                // WorkbookFactory picks the workbook format from the stream's content.
                using (FileStream file = File.OpenRead(FileOperate.LocalPath(filePath)))
                    workbook = WorkbookFactory.Create(file);
            }
            catch (Exception)
            {
                // A missing file and an unreadable format both end here.
                workbook = null;
            }
        }

        /// <summary>
        /// 第一个工作表转为 DataTable：第 headRowIndex 行（从 0 起）为列名，其下各行为数据，全空的行略过；
        /// 单元格取显示的文本，空单元格为 DBNull；文档无法识别时返回 null
        /// </summary>
        public DataTable GetNumSheetToDataTable(int headRowIndex)
        {
            if (workbook == null || workbook.NumberOfSheets == 0)
                return null;
            ISheet sheet = workbook.GetSheetAt(0);
            DataTable dt = new DataTable(sheet.SheetName);
            IRow head = sheet.GetRow(headRowIndex);
            // A missing header row gives an empty table with no columns.
            if (head == null)
                return dt;
            DataFormatter formatter = new DataFormatter();
            // The evaluator makes formula cells show their computed value rather than the formula
            // text.
            IFormulaEvaluator evaluator = workbook.GetCreationHelper().CreateFormulaEvaluator();
            // LastCellNum is one past the last cell index, so this covers every header cell. Two
            // headers with the same trimmed text make Columns.Add throw.
            for (int col = 0; col < head.LastCellNum; col++)
                dt.Columns.Add(formatter.FormatCellValue(head.GetCell(col), evaluator).Trim());
            // LastRowNum is the index of the last row, hence the <= bound.
            for (int rowIndex = headRowIndex + 1; rowIndex <= sheet.LastRowNum; rowIndex++)
            {
                IRow row = sheet.GetRow(rowIndex);
                if (row == null)
                    continue;
                object[] values = dt.Columns.Cast<DataColumn>().Select(c =>
                {
                    string text = formatter.FormatCellValue(row.GetCell(c.Ordinal), evaluator);
                    // Whitespace-only text also counts as empty and becomes DBNull.
                    return string.IsNullOrWhiteSpace(text) ? (object)DBNull.Value : text;
                }).ToArray();
                // A row is kept only if at least one of its cells has text.
                if (values.Any(v => v != DBNull.Value))
                    dt.Rows.Add(values);
            }
            return dt;
        }

        /// <summary>
        /// 导出为 .xls：第一行为标题，第 startRow 行（从 0 起）起为数据，其上一行为列名；
        /// 列为表头 head 的各行（FieldName 为数据的列，ChinaName 为列名），检查表头时略过数据中没有的列，数值列写为数值
        /// </summary>
        public static MemoryStream TextAndImageExportInfoExcel(DataTable head, DataTable data, int startRow, string title, bool isNotCheckHead)
        {
            // Each head row needs FieldName and ChinaName columns. Unless isNotCheckHead is true,
            // fields missing from data are dropped.
            var fields = head.Rows.Cast<DataRow>().Where(r => isNotCheckHead || data.Columns.Contains(r["FieldName"].ToString())).ToList();
            HSSFWorkbook book = new HSSFWorkbook();
            ISheet sheet = book.CreateSheet("Sheet1");
            ICellStyle titleStyle = book.CreateCellStyle();
            IFont font = book.CreateFont();
            font.IsBold = true;
            titleStyle.SetFont(font);
            titleStyle.Alignment = HorizontalAlignment.Center;
            ICell titleCell = sheet.CreateRow(0).CreateCell(0);
            titleCell.SetCellValue(title);
            titleCell.CellStyle = titleStyle;
            // Merging is needed only for two or more columns, since a one-cell range is the title
            // cell itself.
            if (fields.Count > 1)
                sheet.AddMergedRegion(new CellRangeAddress(0, 0, 0, fields.Count - 1));
            // startRow should be at least 2, so that this column-name row sits below the title in
            // row 0.
            IRow headRow = sheet.CreateRow(startRow - 1);
            for (int col = 0; col < fields.Count; col++)
                headRow.CreateCell(col).SetCellValue(fields[col]["ChinaName"].ToString());
            for (int i = 0; i < data.Rows.Count; i++)
            {
                IRow row = sheet.CreateRow(startRow + i);
                for (int col = 0; col < fields.Count; col++)
                {
                    string field = fields[col]["FieldName"].ToString();
                    // A field kept without checking but absent from data is written as an empty
                    // cell.
                    object value = data.Columns.Contains(field) ? data.Rows[i][field] : DBNull.Value;
                    double number;
                    // Strings always stay text, so "007" keeps its zeros. Other values whose text
                    // parses as a double, such as an int 5, become numeric cells, and DBNull
                    // becomes empty text.
                    if (!(value is string) && double.TryParse(Convert.ToString(value), out number))
                        row.CreateCell(col).SetCellValue(number);
                    else
                        row.CreateCell(col).SetCellValue(Convert.ToString(value));
                }
            }
            MemoryStream ms = new MemoryStream();
            // The true argument leaves the stream open for the caller.
            book.Write(ms, true);
            // The stream is rewound so the caller reads from the start.
            ms.Position = 0;
            return ms;
        }

        public void Dispose()
        {
            // Safe to call twice, because the field is nulled after closing.
            if (workbook != null)
                workbook.Close();
            workbook = null;
        }
    }
}
