/*
 * Reads export column definitions from the HgViewSource table and passes data through to
 * ExcelOperate for an Excel export. GetHeadViewExcel filters the table by view name and page key,
 * can narrow it to a comma-separated list of field names, and returns the rows ordered by orderno
 * as a DataTable.
 */
using calrivan.entity.framework;

using calrivan.entity.hr;
using calrivan.model.hr;
using calrivan.tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace welsania.app.res
{
    public class QuestionExportBiz
    {

        /// <summary>
        /// 视图列
        /// </summary>
        /// <param name="pageKey"></param>
        /// <param name="viewName"></param>
        /// <param name="disFiledinfo"></param>
        /// <returns></returns>
        public static DataTable GetHeadViewExcel(string pageKey, string viewName, string disFiledinfo)
        {
            string strSql = @"select * from  HgViewSource where viewname=@viewname and pagekey=@pagekey and FieldName in(disFiledinfo) order by orderno";
            List<SqlParameter> param = new List<SqlParameter> { 
                                     new SqlParameter("@viewname", viewName), 
                                      new SqlParameter("@pagekey", pageKey) 
                                 };
            // An empty list removes the whole IN clause. This works only while the replaced text
            // matches strSql exactly, spaces included.
            if (string.IsNullOrEmpty(disFiledinfo))
            {
                strSql = strSql.Replace("and FieldName in(disFiledinfo)", "");
            }
            else
            {
                // Each field becomes its own SQL parameter. For example, "a, 'b'" gives
                // @field0='a' and @field1='b', and the clause becomes FieldName
                // in(@field0,@field1). Spaces and single quotes are trimmed, and an empty segment
                // becomes an empty-string parameter.
                List<string> names = new List<string>();
                string[] fields = disFiledinfo.Split(',');
                for (int i = 0; i < fields.Length; i++)
                {
                    string name = "@field" + i;
                    names.Add(name);
                    param.Add(new SqlParameter(name, fields[i].Trim().Trim('\'')));
                }
                strSql = strSql.Replace("disFiledinfo", string.Join(",", names));
            }

            using (var model = new EntityHrContainer())
            {
                return model.Database.SqlQueryForDataTable(strSql, param.ToArray());
            }
        }

        /// <summary>
        /// 带图片导出
        /// </summary>
        /// <param name="headInfo"></param>
        /// <param name="rowindex"></param>
        /// <param name="exporData"></param>
        /// <param name="title"></param>
        ///  <param name="isNotCheckHead">默认进行检查</param>
        /// <returns></returns>
        public static MemoryStream ExportProductSalesExcel(DataTable headInfo, int rowindex, DataTable exporData, string title, bool isNotCheckHead = false)
        {
            // The arguments are forwarded in a different order from this method's own signature,
            // with exporData placed before rowindex.
            return ExcelOperate.TextAndImageExportInfoExcel(headInfo, exporData, rowindex, title, isNotCheckHead);
        }

    }
}
