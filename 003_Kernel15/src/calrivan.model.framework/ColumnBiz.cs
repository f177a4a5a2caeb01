/*
 * Static Entity Framework helpers for three kinds of column metadata: column settings, per-column
 * option lists, and code rules that produce sequential codes. Each method opens its own container
 * and disposes it before returning, so no tracked entity outlives a call. Save methods catch
 * exceptions and return them as an OperateResult instead of throwing. After a successful write
 * they clear the matching FrameworkCacheStrategy entry so later cache reads reload from the
 * database. Code generation reads its rule from ColumnCodeCache, builds a prefix from fixed text
 * and today's date, and appends a zero-padded counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using calrivan.entity.framework;
using calrivan.tools;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Web.Mvc;


namespace calrivan.model.framework
{
    public class ColumnBiz
    {

        #region HgColumnSetting
        /// <summary>
        /// Returns settings ordered by OrderNo, and all rows when searchEntry is null. The filter
        /// is composed onto the query, so it runs in the database when ToList executes.
        /// </summary>
        public static List<HgColumnSetting> GetColumnSettingView(Expression<Func<HgColumnSetting, bool>> searchEntry)
        {

            using (var c = new EntityFrameworkContainer())
            {

                var q = c.HgColumnSetting.OrderBy(u => u.OrderNo).AsQueryable();
                if (searchEntry != null) q = q.Where(searchEntry);
                return q.ToList();


            }
        }


        public static Dictionary<string, string> GetColumnSettingTableList()
        {
            using (var c = new EntityFrameworkContainer())
            {
                var dt = c.HgColumnSetting;
                // Distinct works on TableName and TableTitle pairs. If one TableName appears with
                // two different titles, Add below throws on the repeated key.
                var q = dt.Select(table => new { TableName = table.TableName, TableTitle = table.TableTitle }).Distinct();

                var list = new Dictionary<string, string>();
                foreach (var o in q)
                {
                    list.Add(o.TableName, o.TableTitle);
                }
                return list;
            }
        }

        /// <summary>
        /// Attaches each detached setting as Modified, so every column is written back except
        /// OrderNo, which keeps its stored value. An empty list returns a default result without
        /// touching the database or the cache.
        /// </summary>
        public static OperateResult SaveColumnSetting(List<HgColumnSetting> settingList)
        {
            var result = new OperateResult();
            try
            {
                if (settingList.Count == 0)
                {
                    return result;
                }
                using (var c = new EntityFrameworkContainer())
                {
                    foreach (var u in settingList)
                    {
                        var en = c.Entry(u);
                        en.State = System.Data.Entity.EntityState.Modified;

                        en.Property(s => s.OrderNo).IsModified = false;
                    }

                    c.SaveChanges();
                    // Only the cache for the first item's TableName is cleared. Settings from
                    // other tables saved in the same call keep their cached entries.
                    if (settingList.Count > 0)
                        FrameworkCacheStrategy.ColumnSettingCache.ClearCache(settingList.First().TableName);
                }
            }
            catch (Exception ex)
            {
                // Failures from attaching or from SaveChanges come back as the result instead of
                // propagating, and the cache is then left uncleared.
                result = ex.ToOperateResult();
            }
            return result;
        }





        #endregion

        #region HgColumnOption

        /// <summary>
        /// Combines tables that have editable options with tables that have active Code-typed
        /// columns. Union removes repeated TableName and TableTitle pairs in the database before
        /// the loop builds the list.
        /// </summary>
        public static List<SelectListItem> GetColumnOptionTableList()
        {
            using (var c = new EntityFrameworkContainer())
            {
                var t1 = c.HgColumnOption.Where(table => table.AllowEdit == true).Select(table => new { TableName = table.TableName, TableTitle = table.TableTitle });
                var t2 = c.HgColumnSetting.Where(column => column.DataType == (int)ColumnDataType.Code && column.IsActive == true).Select(column => new { TableName = column.TableName, TableTitle = column.TableTitle });
                var q = t1.Union(t2);
                var list = new List<SelectListItem>();
                foreach (var o in q)
                {
                    list.Add(new SelectListItem() { Value = o.TableName, Text = o.TableTitle });
                }
                return list;
            }
        }

        /// <summary>
        /// Same union as the table list, restricted to one table and projected to column name and
        /// title pairs.
        /// </summary>
        public static List<SelectListItem> GetColumnOptionColumnList(string tableName)
        {

            using (var c = new EntityFrameworkContainer())
            {
                var t1 = c.HgColumnOption.Where(table => table.AllowEdit == true && table.TableName == tableName).
                        Select(table => new { ColumnName = table.ColumnName, ColumnTitle = table.ColumnTitle });
                var t2 = c.HgColumnSetting.Where(column => column.DataType == (int)ColumnDataType.Code && column.IsActive == true && column.TableName == tableName)
                        .Select(column => new { ColumnName = column.ColumnName, ColumnTitle = column.ColumnTitle });
                var q = t1.Union(t2);
                var list = new List<SelectListItem>();
                foreach (var o in q)
                {
                    list.Add(new SelectListItem() { Value = o.ColumnName, Text = o.ColumnTitle });
                }
                return list;
            }


        }


        /// <summary>
        /// Builds one item per stored option of the column. Any item whose Value matches
        /// selectedValue, ignoring case through ToLower, is marked Selected. An empty selectedValue
        /// marks nothing.
        /// </summary>
        public static List<SelectListItem> GetColumnOptionList(string tableName, string columnName, string selectedValue = "")
        {
            using (var c = new EntityFrameworkContainer())
            {
                var q = c.HgColumnOption.Where(table => table.TableName == tableName && table.ColumnName == columnName)
                    .Select(table => new SelectListItem()
                    {
                        Value = table.OptionValue,
                        Text = table.OptionTitle
                    }).AsQueryable();
                var list = new List<SelectListItem>();
                foreach (var o in q)
                {
                    if (!string.IsNullOrEmpty(selectedValue) && selectedValue.ToLower() == o.Value.ToLower())
                        o.Selected = true;
                    list.Add(o);
                }
                return list;
            }
        }


        /// <summary>
        /// Looks in the cached option list for an entry whose title or value matches the given
        /// option. If none matches, it inserts the option, returns its OptionValue and clears that
        /// column's cache. SingleOrDefault throws when two cached entries match, for example one by
        /// title and another by value.
        /// </summary>
        public static string GetProductUnitOrCreate(HgColumnOption hgColumnOption, string tableName, string collumnName)
        {
            //先找缓存中的选项
            var optionList = FrameworkCacheStrategy.ColumnOptionCache.FillToSelectItemList(tableName, collumnName);
            var option = optionList.Where(p => p.Text == hgColumnOption.OptionTitle || p.Value == hgColumnOption.OptionValue).SingleOrDefault();
            var value = "";
            if (option == null) //不存在就新增
            {
                using (var c = new EntityFrameworkContainer())
                {
                    c.HgColumnOption.Add(hgColumnOption);
                    c.SaveChanges();
                    value = hgColumnOption.OptionValue;
                }
                FrameworkCacheStrategy.ColumnOptionCache.ClearCache(tableName, collumnName);
            }
            else
            {
                value = option.Value;
            }
            return value;
        }

        /// <summary>
        /// Same pattern as GetColumnOptionView's settings counterpart: ordered by OrderNo, optional
        /// filter applied in the database.
        /// </summary>
        public static List<HgColumnOption> GetColumnOptionView(Expression<Func<HgColumnOption, bool>> searchEntry)
        {

            using (var c = new EntityFrameworkContainer())
            {

                var q = c.HgColumnOption.OrderBy(u => u.OrderNo).AsQueryable();
                if (searchEntry != null) q = q.Where(searchEntry);
                return q.ToList();


            }
        }

        /// <summary>
        /// Replaces the editable options of one column. The new rows are only queued as Added at
        /// first. Inside the transaction, the raw delete removes the existing AllowEdit=1 rows and
        /// SaveChanges then inserts the queued ones. A failure before Commit rolls back both steps,
        /// and rows with AllowEdit false are never deleted.
        /// </summary>
        public static OperateResult SaveColumnOption(string tableName, string columnName, List<HgColumnOption> optionList)
        {
            var result = new OperateResult();
            try
            {

                using (var c = new EntityFrameworkContainer())
                {
                    foreach (var u in optionList)
                    {
                        // Marking each row editable makes it a target of the delete on the next
                        // save of this column. An empty title falls back to the value.
                        u.AllowEdit = true;
                        if (string.IsNullOrEmpty(u.OptionTitle)) u.OptionTitle = u.OptionValue;
                        c.HgColumnOption.Add(u);
                    }

                    using (var tran = c.Database.BeginTransaction())
                    {
                        c.Database.ExecuteSqlCommand("delete from HgColumnOption where TableName=@tableName and ColumnName=@columnName and AllowEdit=1",
                            new SqlParameter("@tableName", tableName), new SqlParameter("@columnName", columnName));
                        c.SaveChanges();
                        tran.Commit();
                    }
                    FrameworkCacheStrategy.ColumnOptionCache.ClearCache(tableName, columnName);
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }



        #endregion

        #region HgColumnCode

        /// <summary>
        /// Returns every code rule, unordered and unfiltered.
        /// </summary>
        public static List<HgColumnCode> GetColumnCodeView()
        {

            using (var c = new EntityFrameworkContainer())
            {

                return c.HgColumnCode.ToList();
            }
        }

        /// <summary>
        /// Every property of each rule is marked modified, and the whole code cache is cleared
        /// rather than one entry.
        /// </summary>
        public static OperateResult SaveColumnCode(List<HgColumnCode> settingList)
        {
            var result = new OperateResult();
            try
            {

                using (var c = new EntityFrameworkContainer())
                {
                    foreach (var u in settingList)
                    {
                        var en = c.Entry(u);
                        en.State = System.Data.Entity.EntityState.Modified;
                    }

                    c.SaveChanges();
                    FrameworkCacheStrategy.ColumnCodeCache.ClearCache();
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }



        /// <summary>
        /// Worked example: with Prefixion "PO", PrefixionConnect "-" and the date string written as
        /// D, the prefix is "PO-D". If the highest stored value starting with it is "PO-D0041" and
        /// IdentityBit is 4, the suffix 41 becomes 42 and the result is "PO-D0042". With no match,
        /// the counter starts at 1, giving "PO-D0001".
        /// </summary>
        public static string GetNextColumnCodeValue(string tableName, string columnName)
        {


            using (var c = new EntityFrameworkContainer())
            {

                var colCode = FrameworkCacheStrategy.ColumnCodeCache.GetColumnCode(tableName, columnName);

                var dateString = DateTime.Today.ToString(colCode.DateFormat);
                //前缀+连接符+日期格式化字符串
                var strPrefixion = string.Format("{0}{1}{2}",
                 string.IsNullOrEmpty(colCode.Prefixion) ? "" : colCode.Prefixion,
                         string.IsNullOrEmpty(colCode.PrefixionConnect) ? "" : colCode.PrefixionConnect,
                         dateString);

                var num = 1;
                var quotedColumn = QuoteIdentifier(columnName);
                var quotedTable = QuoteIdentifier(tableName);
                // Identifiers cannot be passed as parameters, so the table and column are
                // bracket-quoted and concatenated, while the prefix goes in as @code. The
                // descending sort compares strings, so it finds the largest counter only while
                // suffixes share one width.
                var sql = @"select top 1 " + quotedColumn + @" from " + quotedTable + @" where " + quotedColumn + @" like @code+'%' order by " + quotedColumn + @" desc";

                var lastCode = c.Database.SqlQuery<string>(sql, new SqlParameter("@code", strPrefixion)).SingleOrDefault();

                if (!string.IsNullOrEmpty(lastCode))
                {
                    // The text after the prefix is parsed as the last counter. A non-numeric
                    // suffix restarts the counter at 1 instead of failing.
                    var lastNum = lastCode.Substring(strPrefixion.Length);

                    var r = int.TryParse(lastNum, out num);
                    if (!r)
                        num = 1;
                    else
                        num++;
                }
                var numString = num.ToString();
                // Pads on the left with zeros up to IdentityBit digits. A longer counter is kept
                // whole, not truncated.
                if (numString.Length < colCode.IdentityBit)
                {
                    numString = new string('0', colCode.IdentityBit - numString.Length) + numString;
                }
                return strPrefixion + numString;
            }
        }


        /// <summary>
        /// 生成新编码为原来的编码基础上顺序编码
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columnName"></param>
        /// <param name="oldCodeValue"></param>
        /// <returns></returns>
        public static string GetNextColumnCodeValue(string tableName, string columnName, string oldCodeValue)
        {
            // Builds the same date-based prefix, but continues the counter from oldCodeValue
            // instead of querying the table. A null or empty oldCodeValue yields counter 1.
            using (var c = new EntityFrameworkContainer())
            {
                var colCode = FrameworkCacheStrategy.ColumnCodeCache.GetColumnCode(tableName, columnName);

                var dateString = DateTime.Today.ToString(colCode.DateFormat);
                //前缀+连接符+日期格式化字符串
                var strPrefixion = string.Format("{0}{1}{2}",
                 string.IsNullOrEmpty(colCode.Prefixion) ? "" : colCode.Prefixion,
                         string.IsNullOrEmpty(colCode.PrefixionConnect) ? "" : colCode.PrefixionConnect,
                         dateString);

                var num = 1;


                if (!string.IsNullOrEmpty(oldCodeValue))
                {
                    // Only the prefix length is used; the prefix text inside oldCodeValue is not
                    // compared. A value shorter than the prefix makes Substring throw.
                    var lastNum = oldCodeValue.Substring(strPrefixion.Length);

                    var r = int.TryParse(lastNum, out num);
                    if (!r)
                        num = 1;
                    else
                        num++;
                }
                var numString = num.ToString();
                if (numString.Length < colCode.IdentityBit)
                {
                    numString = new string('0', colCode.IdentityBit - numString.Length) + numString;
                }
                return strPrefixion + numString;
            }

        }

        /// <summary>
        /// Wraps each dot-separated part in brackets and doubles any "]". For example, "dbo.Order"
        /// becomes "[dbo].[Order]" and "a]b" becomes "[a]]b]".
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return string.Join(".", name.Split('.').Select(part => "[" + part.Replace("]", "]]") + "]"));
        }


        #endregion

    }
}
