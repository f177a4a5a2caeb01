/*
 * Manages the HgCurrency table and converts amounts between currencies using each row's
 * MiddleRate. Each method opens and disposes its own EntityFrameworkContainer, so no state is
 * shared between calls. Lookups go by CurrencyName: the list queries build SQL text from SQLQuery
 * filters, while add/update, delete and IsMain switching write single rows or run one SQL command.
 * SyncCurrency scrapes a rate page, whose address comes from the CurrencyRateUrl app setting, into
 * unsaved HgCurrency objects shaped like the input AddHgCurrency takes. The conversion helpers
 * read the CNY or USD rows as reference rates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using calrivan.entity.framework;
using calrivan.tools;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using calrivan.control;

namespace calrivan.model.framework
{
    public class CurrencyBiz
    {
        #region 分类
        /// <summary>
        /// 获取货币分页列表
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public static PagedList<HgCurrency> GetHgCurrencyViewByPaging( ICollection<SQLQuery> filter,int pageIndex,int pageSize=20)
        {
            using (var db = new EntityFrameworkContainer())
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("SELECT * FROM HgCurrency");
                var orderprp = "CurrencyNameCN";
                // Each filter's ToString text is appended as is: the first after WHERE, the rest
                // after AND. With filters A and B the SQL is "SELECT * FROM HgCurrency WHERE A AND
                // B". A null or empty collection adds no WHERE clause, so every row is paged.
                if (filter != null)
                {
                    bool isFirst = true;
                    foreach (var Item in filter)
                    {
                        if (isFirst)
                            sb.Append(" WHERE ").Append(Item.ToString());
                        else
                            sb.Append(" AND ").Append(Item.ToString());
                        isFirst = false;
                    }
                   
                }

                // ProcedurePager gets the raw SQL, the sort column CurrencyNameCN and the paging
                // values; how pageIndex is counted is defined there.
                return db.Database.ProcedurePager<HgCurrency>(sb.ToString(), orderprp, pageIndex, pageSize);
            }
        }

        /// <summary>
        /// 删除货币，为什么会返回操作对象，是因为操作结果中有对应的唯一键信息
        /// </summary>
        /// <param name="CurrencyName">货币名称</param>
        /// <returns>操作结果</returns>
        public static OperateResult DeleteHgCurrency(string CurrencyName)
        {
            var cur = new HgCurrency();
            var result = new OperateResult();
            using (var db = new EntityFrameworkContainer())
            {
                var curs = db.HgCurrency.FirstOrDefault(c => c.CurrencyName == CurrencyName);
                // An unknown name returns HasError with the message stored under the currency name
                // as its key, and nothing is deleted.
                if (curs == null)
                {
                    result.HasError = true;
                    result.PutValue(CurrencyName, "该货币不存在，请添加");
                    return result;
                }
                // The row is loaded and handed to Remove, and SaveChanges then issues the delete.
                var curser = db.HgCurrency.FirstOrDefault(c => c.CurrencyName == CurrencyName);
                db.HgCurrency.Attach(curser);
                 db.HgCurrency.Remove(curser);
                db.SaveChanges();
                result.HasError = false;
                result.Message = "已删除";
                return result;
            }
        }
        /// <summary>
        /// 添加货币，更新货币信息
        /// </summary>
        /// <param name="cry"></param>
        /// <returns></returns>
        public static OperateResult AddHgCurrency(HgCurrency cry)
        {
            var result = new OperateResult();
            var cur = new HgCurrency();
            using (var db = new EntityFrameworkContainer())
            {
                // Whether a row with this CurrencyName already exists decides between updating it
                // and inserting a new one.
                var curs = db.HgCurrency.FirstOrDefault(c => c.CurrencyName == cry.CurrencyName);
                if (curs != null)
                {
                    try
                    {
                        // HasError is set before the update and cleared only after SaveChanges
                        // succeeds, so the catch path returns it as true.
                        result.HasError = true;
                        var cury = db.HgCurrency.FirstOrDefault(c => c.CurrencyName == cry.CurrencyName);
                        cury.Symbol = cry.Symbol;
                        // A null CurrencyNameCN keeps the stored name, but Symbol, MiddleRate and
                        // PubTime are overwritten even when the incoming values are null.
                        cury.CurrencyNameCN = cry.CurrencyNameCN == null ? cury.CurrencyNameCN : cry.CurrencyNameCN;
                        cury.MiddleRate = cry.MiddleRate;
                        cury.PubTime = cry.PubTime;
                        // IsMain and SystemRate change only when both are supplied, so an update
                        // carrying neither, such as one built from SyncCurrency output, keeps
                        // them.
                        if (cry.IsMain != null&&cry.SystemRate!=null)
                        {
                            cury.IsMain = cry.IsMain;
                            cury.SystemRate = cry.SystemRate;
                        }
                        db.Entry(cury).State = System.Data.Entity.EntityState.Modified;
                        db.SaveChanges();
                        result.HasError = false;
                        result.Message = "更新";
                        return result;
                    }
                    catch (System.Data.Entity.Validation.DbEntityValidationException e)
                    {
                        result.HasError = true;
                        result.Message = e.Message;
                    }
                    return result;
                }
                else
                {
                    cur.CurrencyName = cry.CurrencyName;
                    // Symbol and CurrencyNameCN are copied only when both are non-null; if either
                    // is missing, both are stored as empty strings.
                    if (cry.Symbol != null && cry.CurrencyNameCN != null)
                    {
                        cur.Symbol = cry.Symbol;
                        cur.CurrencyNameCN = cry.CurrencyNameCN;
                    }
                    else
                    {
                        cur.Symbol = "";
                        cur.CurrencyNameCN = "";
                    }
                    cur.MiddleRate = cry.MiddleRate;
                    // New currencies always start with SystemRate 0 and IsMain "N", whatever the
                    // incoming object holds.
                    cur.SystemRate = 0.00m;
                    cur.IsMain = "N";
                    cur.PubTime = cry.PubTime;
                    db.HgCurrency.Add(cur);
                    db.SaveChanges();
                    result.HasError = false;
                    result.Message = "添加";
                    return result;
                }
            }
        }
        #endregion

        /// <summary>
        /// 从Boc获取最新汇率
        /// </summary>
        /// <returns></returns>
        public static List<HgCurrency> SyncCurrency()
        {
            StringBuilder html = new StringBuilder();
            // The body is read in 256-character chunks decoded as UTF-8. Any failure replaces it
            // with "Runtime Error", which has no matching cells, so the method then returns an
            // empty list.
            try
            {
                string url = System.Configuration.ConfigurationManager.AppSettings["CurrencyRateUrl"];//中国银行外汇牌价页（原为 http://www.boc.cn/sourcedb/whpj/enindex.html）
                HttpWebRequest hwr = (HttpWebRequest)WebRequest.Create(url);
                HttpWebResponse hws = (HttpWebResponse)hwr.GetResponse();
                Stream s = hws.GetResponseStream();
                StreamReader sr = new StreamReader(s, System.Text.Encoding.GetEncoding("utf-8"));
                Char[] read = new Char[256];
                int count = sr.Read(read, 0, 256);
                while (count > 0)
                {
                    String str = new String(read, 0, count);
                    html.Append(str);
                    count = sr.Read(read, 0, 256);
                }
                sr.Close();
            }
            catch
            {
                html = new StringBuilder("Runtime Error");
            }
            List<HgCurrency> List = new List<HgCurrency> { };
            StringBuilder curList = new StringBuilder();
            // Each match is one table cell whose td tag carries a bgcolor attribute, taken
            // non-greedily up to its closing tag.
            var TdList = Regex.Matches(html.ToString(), "<td bgcolor[\\s\\S]*?</td>");
            foreach (var Td in TdList)
            {
                // Every text fragment between a '>' and the next '<' inside the cell becomes one
                // candidate value.
                var RowList = Regex.Matches(Td.ToString(), ">[\\s\\S]*?<");
                foreach (var Row in RowList)
                {
                    // Angle brackets are removed, as is "&nbsp;" when followed by a newline and
                    // whitespace, and each fragment is written as its own line.
                    string Item = Regex.Replace(Row.ToString(), ">|<|&nbsp;\\n\\s*", "");
                    curList.AppendLine(Item);
                }
            }
            // Trimming makes the first line the first cell value, which the seven-line grouping
            // below depends on.
            var SplitStr = curList.ToString().TrimStart().TrimEnd();//起始结尾去空格
            using (StringReader a = new StringReader(SplitStr))
            {
                string str1 = "";
                while ((str1 = a.ReadLine()) != null)
                {
                    var item = new HgCurrency();
                    for (int i = 0; i < 7; i++)
                    {
                        if (i > 0)
                        {
                            // If the text ends partway through a group, ReadLine returns null and
                            // the parse of that slot throws, which is not caught in this method.
                            str1 = a.ReadLine();
                        }
                        if (i == 0)
                        {
                            item.CurrencyName = str1;
                        }
                        if (i == 5)
                        {
                            item.MiddleRate = decimal.Parse(str1);
                        }
                        if (i == 6)
                        {
                            // A space is inserted at index 10 before Convert.ToDateTime parses the
                            // value; a string shorter than ten characters makes Insert throw.
                            item.PubTime = Convert.ToDateTime(str1.Insert(10, " "));
                            List.Add(item);
                        }
                    }
                }
            }
            return List;
        }

        /// <summary>
        /// 按汇率兑换 
        /// toCurrencyRate目的汇率,fromCurrencyRate原汇率,人民币汇率
        /// fromValue 原金额
        /// </summary>
        /// <param name="fromRate"></param>
        /// <param name="toRate"></param>
        /// <returns></returns>
        public static decimal ToCurrency(decimal fromRate, decimal cnyRate, decimal fromValue, decimal toRate)
        {
            // Dividing both rates by cnyRate cancels out, so the result equals fromValue *
            // fromRate / toRate. Example: fromRate 700, toRate 100, cnyRate 100 and fromValue 2
            // give 7 / 1 * 2 = 14. A zero cnyRate or toRate throws DivideByZeroException.
            var curR = fromRate/ cnyRate;
            var toR = toRate / cnyRate;
            return fromValue * curR / toR;
        }

        /// <summary>
        /// 按汇率兑换 
        /// toCurrencyName目的货币,fromCurrencyName原货币
        /// fromValue 原金额
        /// </summary>
        /// <param name="toCurrencyName"></param>
        /// <param name="fromCurrencyName"></param>
        /// <returns></returns>
        public static decimal ToCurrency(string toCurrencyName, string fromCurrencyName, decimal fromValue)
        {
            // Identical names return the amount without touching the database.
            if (fromCurrencyName == toCurrencyName)
                return fromValue;
            using (var db = new EntityFrameworkContainer())
            {
                // Find looks up by key, so a missing CNY row or a null MiddleRate makes this line
                // throw.
                var cnyRate = db.HgCurrency.Find("CNY").MiddleRate.Value;
                var cur = db.HgCurrency.Find(fromCurrencyName);
                var toC = db.HgCurrency.Find(toCurrencyName);
                
                // If either currency is unknown, the amount comes back unconverted.
                if (toC != null && cur != null)
                {
                    return ToCurrency(cur.MiddleRate.Value, cnyRate, fromValue, toC.MiddleRate.Value);
                    
                }
                return fromValue;
            }
        }

        /// <summary>
        /// 人民币换算
        /// </summary>
        /// <param name="fromCurrencyName"></param>
        /// <param name="fromValue"></param>
        /// <returns></returns>
        public static decimal ToCNY(string fromCurrencyName, decimal fromValue)
        {
            //只处理特殊情况，从fromCurrencyName转人民币,所以toCurrency为CNY
            if (fromCurrencyName == "CNY")
                return fromValue;
            using (var db = new EntityFrameworkContainer())
            {
                // The rate stays nullable; if it or the currency's rate is null, the quotient is
                // null and .Value throws.
                var cnyRate = db.HgCurrency.Find("CNY").MiddleRate;
                
                var cur = db.HgCurrency.Find(fromCurrencyName);
                if (cur != null)
                    return fromValue*(cur.MiddleRate / cnyRate).Value;
                return fromValue;
            }
            
        }
        /// <summary>
        /// 货币下拉列表复写
        /// </summary>
        /// <returns></returns>
        public static List<SelectListItem> FillToSelectItemList()
        {
            using (var db = new EntityFrameworkContainer())
            {
                List<SelectListItem> list = new List<SelectListItem> { };
                var List = db.HgCurrency.AsQueryable().ToList();
                foreach (var item in List)
                {
                    // Each currency becomes an option whose value is its code and whose text is
                    // its Chinese name; rows with IsMain "Y" are marked selected.
                    SelectListItem cur = new SelectListItem { Value = item.CurrencyName, Text = item.CurrencyNameCN };
                    if (item.IsMain == "Y")
                        cur.Selected = true;
                    list.Add(cur);
                }
                return list;
            }
        }
        /// <summary>
        /// 获取货币列表
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static List<HgCurrency> GetCurrencyList( ICollection<SQLQuery> filter)
        {
            StringBuilder sb = new StringBuilder();
            // "WHERE 1=1" lets every filter be appended after AND without tracking which one comes
            // first.
            sb.AppendLine("SELECT * FROM HgCurrency WHERE 1=1");
            if (filter != null)
            {
                foreach (var item in filter)
                {
                    sb.AppendLine(" AND ").Append(item.ToString());
                }
            }
            // ToList runs inside the try, so the query executes before the context is disposed in
            // finally.
            var db = new EntityFrameworkContainer();
            try
            {
                return db.Database.SqlQuery<HgCurrency>(sb.ToString()).ToList();
            }
            finally
            {
                db.Dispose();
            }
        }
        
        /// <summary>
        /// 设置平台汇率
        /// </summary>
        /// <param name="currencyName">货币类型名称</param>
        /// <returns></returns>
        public static OperateResult SetCurrencyIsMain(string currencyName)
        {
            var jg = new OperateResult();
            try
            {
                using (var db=new EntityFrameworkContainer())
                {
                    StringBuilder sb = new StringBuilder();
                    // Both statements go out in one command with {0} bound to the same parameter,
                    // so the named currency becomes "Y" and all others "N". A null name becomes
                    // "", which marks no row "Y".
                    sb.AppendLine("UPDATE HgCurrency SET IsMain='Y' WHERE CurrencyName={0}");
                    sb.AppendLine("UPDATE HgCurrency SET IsMain='N' WHERE CurrencyName<>{0}");
                    db.Database.ExecuteSqlCommand(sb.ToString(), currencyName ?? "");
                }
            }
            catch (Exception ex)
            {
                // Any exception is turned into the returned OperateResult instead of propagating.
                jg = ex.ToOperateResult(); 
            }
            return jg;
        }

        /// <summary>
        /// 获取美元-其他货币的汇率
        /// </summary>
        /// <param name="fromCurrencyName"></param>
        /// <returns></returns>
        /// <remarks>为供应商的销售结支付审核做汇率换算</remarks>
        public static decimal GetSalePriceRateProductByRate(string fromCurrencyName)
        {
            using (var db = new EntityFrameworkContainer())
            {
                // Returns the USD rate divided by the currency's rate; for example USD 700 and EUR
                // 800 give 0.875. A missing row or null rate throws to the caller.
                var usdRate = db.HgCurrency.Find("USD").MiddleRate;
                var cur = db.HgCurrency.Find(fromCurrencyName);
                var curRate = cur.MiddleRate;
                return usdRate.Value / curRate.Value;
            }
        }
        /// <summary>
        /// Inverse of the method above: the currency's rate over the USD rate, so EUR 800 and USD
        /// 700 give about 1.142857. Any failure, including a missing row, null rate or zero
        /// divisor, is swallowed and returns 1.
        /// </summary>
        public static decimal GetSalePriceUsdRateProductByRate(string fromCurrencyName)
        {
            try
            {

                using (var db = new EntityFrameworkContainer())
                {
                    var usdRate = db.HgCurrency.Find("USD").MiddleRate;
                    var cur = db.HgCurrency.Find(fromCurrencyName);
                    var curRate = cur.MiddleRate;
                    return curRate.Value / usdRate.Value;
                }
            }
            catch {}
            return 1m;
        }
    }
}
