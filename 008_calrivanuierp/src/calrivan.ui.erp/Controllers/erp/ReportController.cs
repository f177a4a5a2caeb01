/*
 * Serves the ERP report pages for product sales, product sales ranking and order profit, plus
 * their Excel exports. Each page action reads form fields, turns them into a list of SQLQuery
 * filter fragments (text with '{n}' placeholders plus a parameter array) and hands that list to a
 * business class for paging. GET requests build a default filter from the current user's API
 * accounts, while POST requests rebuild the whole filter through GetSQLQueryList or
 * GetOrderProfitQueryList. The export actions reuse those builders, write a .xls file into a
 * per-user temporary folder and return only the generated file name in a JSON OperateResult. Ajax
 * requests get a partial view and other requests get the full view.
 */
using calrivan.entity.erp;
using calrivan.entity.framework;
using calrivan.model.erp;
using calrivan.model.framework;
using calrivan.tools;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Xml.Serialization;

namespace calrivan.ui.erp.Controllers.erp
{
    /// <summary>
    /// The report controller.
    /// </summary>
    public class ReportController : BaseController
    {
        /// <summary>
        /// Per-controller field, set from WebSite.CurrentHttpContext at the start of the work in
        /// each export action.
        /// </summary>
        HttpContext context;

        #region  产品销售报表

        /// <summary>
        /// The erp product sales report.
        /// 产品销售报表
        /// </summary>
        /// <param name="pageIndex">The page index.</param>
        /// <param name="pageSize">The page size.</param>
        public ActionResult ErpProductSalesReport(int pageIndex = 1, int pageSize = 10)
        {
            //查询条件
            List<SQLQuery> lstsqlquery = null;
            //下单时间/付款时间
            string ChooseType = GetRequestFormValue("hidChoose");
            //时间范围
            string timebegin = GetRequestFormValue("txtDateBegin").Trim();
            // The dates arrive as bare day text, so they are widened to whole days before use;
            // time-of-day suffixes are added only in the branches below.
            string timeend = GetRequestFormValue("txtDateEnd").Trim();

            // When both dates are given, begin becomes "yyyy-MM-dd 00:00:00" and end becomes
            // "yyyy-MM-dd 23:59:59", so orders on the last day are included. When only the end is
            // given, only the end is widened. When only the begin is given, it stays a bare date.
            if (!string.IsNullOrEmpty(timeend) && !string.IsNullOrEmpty(timebegin))
            {
                timebegin = timebegin + " 00:00:00";
                timeend = timeend + " 23:59:59";
            }
            else if (!string.IsNullOrEmpty(timeend) && timebegin == "")
            {
                timeend = timeend + " 23:59:59";
            }
            //发送
            if (Request.HttpMethod == "POST")
            {
                // On POST the full filter is rebuilt from the form. The widened time range is not
                // added to that list; it is passed to the paging call as separate arguments.
                lstsqlquery = GetSQLQueryList();
            }
            //初始加载
            else
            {
                //初始加载更具登录的账户操作
                List<ErpApiUser> lstapiuserInit = ApiUserBiz.GetCurrentApiUserList(this.UserState);
                ViewBag.AccountList = lstapiuserInit;
                if (!this.UserState.User.IsAdmin)
                {
                    lstsqlquery = new List<SQLQuery>();
                    if (lstapiuserInit.Count > 0)
                    {
                        // Builds one quoted placeholder per account, so three accounts give
                        // "'{0}','{1}','{2}'", with the three hash-code strings as the matching
                        // parameters.
                        var obj = lstapiuserInit.Select(a => a.UserHashCode.ToString()).ToArray();
                        var objStr = obj.Select((s, i) => "'{" + i.ToString() + "}'").ToArray();
                        lstsqlquery.Add(new SQLQuery("ErpOrder.UserHashCode in (" + string.Join(",", objStr) + ")", obj));
                    }
                    else
                    {
                        // A non-admin with no API accounts gets the fixed UserHashCode '0'
                        // condition instead of having no account condition at all.
                        lstsqlquery.Add(new SQLQuery("ErpOrder.UserHashCode ='0'", null));
                    }
                }
            }
            //获取渠道列表
            List<string> lstFormType = OrderBiz.GetAPIUserListByType();
            // The channel list feeds the channel filter drop-down on the page.
            ViewBag.UserFromList = lstFormType;

            var pageList = ProductBiz.GetProductSalesByPaging(lstsqlquery, pageIndex, timebegin, timeend, pageSize);
            // Ajax searches replace only the result table, so they receive the partial view.
            if (Request.IsAjaxRequest())
                return PartialView("_indexSearchPost", pageList);
            return View(pageList);
        }

        /// <summary>
        /// The erp product sales report.
        /// 产品销售排行报表
        /// </summary>
        /// <param name="pageIndex">The page index.</param>
        /// <param name="pageSize">The page size.</param>
        public ActionResult ErpProductSalesReportRank(int pageIndex = 1, int pageSize = 10)
        {
            //查询条件
            List<SQLQuery> lstsqlquery = null;
            //搜索栏信息
            string txtSearchKey = GetRequestFormValue("hidSearch");
            //排序方式信息
            string ddlClusters = GetRequestFormValue("hidChoose");
            //时间范围
            string timebegin = GetRequestFormValue("txtDateBegin").Trim();
            // Unlike the plain sales report, this action never widens the begin date. Both
            // branches below append " 23:59:59" to any non-empty end date.
            string timeend = GetRequestFormValue("txtDateEnd").Trim();

            if (!string.IsNullOrEmpty(timeend) && !string.IsNullOrEmpty(timebegin))
            {
                timeend = timeend + " 23:59:59";
            }
            else if (!string.IsNullOrEmpty(timeend) && timebegin == "")
            {
                timeend = timeend + " 23:59:59";
            }
            //发送
            if (Request.HttpMethod == "POST")
            {
                // POST filters come from GetSQLQueryList. The day-range and payment-date
                // conditions are added after it returns.
                lstsqlquery = GetSQLQueryList();
            }
            //初始加载
            else
            {
                //初始加载更具登录的账户操作
                List<ErpApiUser> lstapiuserInit = ApiUserBiz.GetCurrentApiUserList(this.UserState);
                ViewBag.AccountList = lstapiuserInit;
                if (!this.UserState.User.IsAdmin)
                {
                    lstsqlquery = new List<SQLQuery>();
                    if (lstapiuserInit.Count > 0)
                    {
                        var obj = lstapiuserInit.Select(a => a.UserHashCode.ToString()).ToArray();
                        var objStr = obj.Select((s, i) => "'{" + i.ToString() + "}'").ToArray();
                        lstsqlquery.Add(new SQLQuery("ErpOrder.UserHashCode in (" + string.Join(",", objStr) + ")", obj));
                    }
                    else
                    {
                        lstsqlquery.Add(new SQLQuery("ErpOrder.UserHashCode ='0'", null));
                    }
                }
            }
            // Stays empty and is passed as the last argument of the paging call.
            string sql = "";
            // The PaymentDate choice filters on OrderColumn8 as text. CONVERT style 120 gives
            // "yyyy-mm-dd hh:mi:ss", and varchar(11) keeps only the date part, so the comparison
            // is by yyyy-mm-dd text. Because the end value carries " 23:59:59", a row dated on the
            // end day still sorts at or below it.
            if (ddlClusters == "PaymentDate")
            {
                if (!string.IsNullOrEmpty(timebegin) && !string.IsNullOrEmpty(timeend))
                {
                    lstsqlquery.Add(new SQLQuery(" (replace(CONVERT(varchar(11),OrderColumn8, 120 ),'/','-' )>='{0}' AND replace(CONVERT(varchar(11),OrderColumn8, 120 ),'/','-' )<='{1}')", timebegin, timeend));
                }
                else if (!string.IsNullOrEmpty(timebegin) && string.IsNullOrEmpty(timeend))
                {
                    lstsqlquery.Add(new SQLQuery("replace(CONVERT(varchar(11),OrderColumn8, 120 ),'/','-' )>='{0}'", timebegin));
                }
                else if (string.IsNullOrEmpty(timebegin) && !string.IsNullOrEmpty(timeend))
                {
                    lstsqlquery.Add(new SQLQuery("replace(CONVERT(varchar(11),OrderColumn8, 120 ),'/','-' )<='{0}'", timeend));
                }
            }

            //获取渠道列表
            List<string> lstFormType = OrderBiz.GetAPIUserListByType();
            ViewBag.UserFromList = lstFormType;
            // Only the "Days" choice passes a day count, read from hidDays, to the ranking query.
            // Every other choice passes an empty string.
            if (txtSearchKey == "Days")
            {
                txtSearchKey = GetRequestFormValue("hidDays");
            }
            else
            {
                txtSearchKey =   "";
            }
            // Paging for the ranking takes the filter list, the day-count text and the extra SQL
            // text. No time range is passed separately here.
            var pageList = ProductBiz.GetProductSalesRankByPaging(lstsqlquery, pageIndex, txtSearchKey, pageSize, sql);
            if (Request.IsAjaxRequest())
                return PartialView("_ReportRankSearchPost", pageList);
            return View(pageList);
        }
        /// <summary>
        /// Gets the sQ lquery list.
        /// </summary>
        /// <returns>The sQ lquery list.</returns>
        private List<SQLQuery> GetSQLQueryList()
        {
            // Filters are applied to ErpOrderDetail rows. Conditions on an order or a delivery are
            // therefore written as OrderId IN subqueries over ErpOrder or ErpDelivery, not as
            // direct column tests.
            List<SQLQuery> lstsqlquery = new List<SQLQuery>();

            //搜索类型
            string ddlClusters = GetRequestFormValue("hidChoose");
            //输入搜索关键词
            string txtSearchKey = GetRequestFormValue("txtSearchKey");
            //选中的店铺ID
            string ddlStore = GetRequestFormValue("hidStore");
            //选中的产品Id
            string ProductId = GetRequestFormValue("ProductId");
            //时间范围
            string timebegin = GetRequestFormValue("txtDateBegin").Trim();
            string timeend = GetRequestFormValue("txtDateEnd").Trim();

            if (!string.IsNullOrEmpty(timeend) && !string.IsNullOrEmpty(timebegin))
                timeend = timeend + " 23:59:59";

            string hidApiAccountItems = GetRequestFormValue("hidApiAccountItems");
            //选中账户查询订单Id
            if (!string.IsNullOrEmpty(hidApiAccountItems))
            {
                // Trim(',') drops leading and trailing commas before splitting, so ",a,b," gives
                // ["a","b"]. The list is then replaced by the result of
                // ApiUserBiz.FilterOwnedHashCodes for the current UserState before it is turned
                // into placeholders.
                var accountList = hidApiAccountItems.Trim(',').Split(',');
                accountList = ApiUserBiz.FilterOwnedHashCodes(UserState, accountList);
                var paramesterJson = accountList.Select((s, i) => "'{" + i.ToString() + "}'").ToArray();
                lstsqlquery.Add(new SQLQuery("ErpOrderDetail.OrderId IN(SELECT DISTINCT(OrderId) FROM ErpOrder WHERE ErpOrder.UserHashCode in (" + string.Join(",", paramesterJson) + "))", accountList));
            }
            else
            {
                // Without an explicit account selection, non-admins are limited to their own API
                // accounts. Admins get no account condition.
                if (!this.UserState.User.IsAdmin)
                {
                    //按权限获取对应渠道id
                    List<ErpApiUser> lstapiuserInit = ApiUserBiz.GetCurrentApiUserList(this.UserState);
                    if (lstapiuserInit.Count > 0)
                    {
                        var obj = lstapiuserInit.Select(a => a.UserHashCode.ToString()).ToArray();
                        var objStr = obj.Select((s, i) => "'{" + i.ToString() + "}'").ToArray();
                        lstsqlquery.Add(new SQLQuery("ErpOrderDetail.OrderId IN(SELECT DISTINCT(OrderId) FROM ErpOrder WHERE ErpOrder.UserHashCode in (" + string.Join(",", objStr) + "))", obj));
                    }
                    else
                    {
                        //这里不做查询
                        lstsqlquery.Add(new SQLQuery("ErpOrderDetail.OrderId IN(SELECT DISTINCT(OrderId) FROM ErpOrder WHERE ErpOrder.UserHashCode='0')"));
                    }
                }
            }

            //渠道类型
            string ddlUserFrom = GetRequestFormValue("hidUserForms");
            if (!string.IsNullOrEmpty(ddlUserFrom))
            {
                // "0" is the all-channels choice, so it adds no RelationType condition.
                if (ddlUserFrom!="0")
                {
                    lstsqlquery.Add(new SQLQuery("ErpOrderDetail.OrderId IN(SELECT DISTINCT(OrderId) FROM ErpOrder WHERE ErpOrder.RelationType='{0}')", ddlUserFrom));
                }
            }
            
            //店铺
            if (!string.IsNullOrEmpty(ddlStore))
            {
                // The store filter keeps order lines whose order has a delivery from the chosen
                // store.
                lstsqlquery.Add(new SQLQuery("ErpOrderDetail.OrderId IN(SELECT DISTINCT(OrderId) FROM ErpDelivery WHERE ErpDelivery.StoreId='{0}')", ddlStore));
            }
            //产品名称
            if (ddlClusters == "ProductName")
            {
                if (!string.IsNullOrEmpty(txtSearchKey))
                {
                    lstsqlquery.Add(new SQLQuery("ErpProduct.ProductName like '%{0}%'", txtSearchKey));
                }
            }
            else if (!string.IsNullOrEmpty(txtSearchKey) && ddlClusters == "SKU")
            {
                lstsqlquery.Add(new SQLQuery("SKU like '%{0}%'", txtSearchKey));
            }
            //选中的产品排行
            if (!string.IsNullOrEmpty(ProductId))
            {
                // Selected product ids arrive as comma-joined text and use the same
                // one-placeholder-per-value pattern as the account list.
                var accountList = ProductId.Trim(',').Split(',');
                var paramesterJson = accountList.Select((s, i) => "'{" + i.ToString() + "}'").ToArray();
                lstsqlquery.Add(new SQLQuery("ErpOrderDetail.ProductId in (" + string.Join(",", paramesterJson) + ")", accountList));
            }
            return lstsqlquery;
        }
        /// <summary>
        /// The export product sales excel.
        /// </summary>
        /// <returns>The result.</returns>
        [HttpPost, UserRight(CheckRight = false)]
        public ActionResult ExportProductSalesExcel()
        {
            // Builds the same filters as a POST search, then narrows them to the ticked SKUs. It
            // queries the rows, renders them as Excel under the column headers configured for the
            // page view, and saves the file in the user's temporary folder.
            var result = new OperateResult();

            //勾选的SKU
            string Sku = GetRequestFormValue("sku").TrimEnd(new[] { ',' });

            //时间范围
            string timebegin = GetRequestFormValue("txtDateBegin").Trim();
            string timeend = GetRequestFormValue("txtDateEnd").Trim();

            // Same whole-day widening as ErpProductSalesReport, so the export covers the same
            // range as the page.
            if (!string.IsNullOrEmpty(timeend) && !string.IsNullOrEmpty(timebegin))
            {
                timebegin = timebegin + " 00:00:00";
                timeend = timeend + " 23:59:59";
            }
            else if (!string.IsNullOrEmpty(timeend) && timebegin == "")
            {
                timeend = timeend + " 23:59:59";
            }
            try
            {
                context = WebSite.CurrentHttpContext;
                #region 只导出系统相关列

                string viewName = GetRequestFormValue("viewName");
                string pageKey = GetRequestFormValue("pageKey");
                string appCode = "";
                // Every export file goes into the per-user temporary folder obtained from UserBiz.
                // A GUID in the file name keeps repeated exports from colliding.
                string userFolder = UserBiz.GetUserTemFolderClearAndCreate(this.UserState.User.UserId);
                //生成随机数.
                string fileName = "ExportProductSalesInfo" + Guid.NewGuid().ToString() + ".xls";
                //保存的路径+文件名
                string savePath = userFolder + "\\" + fileName;
                //获取页面头部视图
                using (DataTable dtViewHead = CheckingInventoryBiz.GetHeadViewExcel(pageKey, viewName, appCode))
                {
                    // Without configured header columns there is nothing to render, so an error
                    // result is returned before any query runs or any file is written.
                    if (dtViewHead.Rows.Count < 1)
                    {
                        result.HasError = true;
                        result.Message = "未查询到要导出数据相关列字段，请核对后，再进行导出数据!";
                        return Json(result);
                    }
                    var lstSQLQuerys = GetSQLQueryList();
                    // Each ticked SKU is stripped of spaces and single quotes, so "'A1', 'B2'"
                    // becomes ["A1","B2"] with placeholders "'{0}','{1}'". An empty sku field
                    // still yields one empty-string parameter, because splitting "" gives a single
                    // element.
                    var skuList = Sku.Split(',').Select(s => s.Trim().Trim('\'')).ToArray();
                    var skuParams = skuList.Select((s, i) => "'{" + i.ToString() + "}'").ToArray();
                    lstSQLQuerys.Add(new SQLQuery("SKU in (" + string.Join(",", skuParams) + ")", skuList));

                    using (DataTable resultData = ProductBiz.ExportProductSalesExcel(lstSQLQuerys, timebegin, timeend))
                    {
                        // An empty result produces an error message and no file.
                        if (resultData.Rows.Count <= 0)
                        {
                            result.HasError = true;
                            result.Message = "未查询到相关的数据,请核对查询的数据,然后导出";
                            return Json(result);
                        }
                        // The MainPic column is removed before rendering.
                        // DataColumnCollection.Remove throws when the column is absent, and that
                        // exception is caught below and returned as an error result.
                        resultData.Columns.Remove("MainPic");   //主图不导出
                        using (MemoryStream ms = ProductBiz.ExportProductSalesExcel(dtViewHead, 3, resultData, "产品销量数据"))
                        {
                            //保存文件
                            using (FileStream fs = new FileStream(savePath.Replace('\\', Path.DirectorySeparatorChar), FileMode.Create, FileAccess.Write))
                            {
                                // The rendered workbook is copied out of the memory stream in one
                                // buffer and written whole.
                                byte[] data = ms.ToArray();
                                fs.Write(data, 0, data.Length);
                                fs.Flush();
                            }
                            ms.Close();
                        }
                        // Only the bare file name is returned, not the folder path.
                        result.ResultObject = fileName;
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any failure, including database and file errors, is converted into an error
                // OperateResult, so the action still answers with JSON.
                result = ex.ToOperateResult();
            }
            return Json(result);
        }
        /// <summary>
        /// The export product sales rank excel.
        /// </summary>
        /// <returns>The result.</returns>
        [UserRight(CheckRight = false), HttpPost]
        public ActionResult ExportProductSalesRankExcel()
        {
            // Export of the ranking report. Unlike the page, the day count defaults to "0" and the
            // payment-date condition uses the raw dates without a " 23:59:59" suffix on the end
            // date.
            OperateResult result = new OperateResult();

            try
            {
                List<SQLQuery> lstsqlquery = null;
                context = WebSite.CurrentHttpContext;
                //勾选的SKU
                string Sku = GetRequestFormValue("sku").TrimEnd(new[] { ',' });

                string viewName = GetRequestFormValue("viewName");
                string pageKey = GetRequestFormValue("pageKey");

                //时间范围
                string timebegin = GetRequestFormValue("txtDateBegin").Trim();
                string timeend = GetRequestFormValue("txtDateEnd").Trim();

                //搜索栏信息
                string ddlClusters = GetRequestFormValue("hidChoose");
                string txtSearchKey = "";
                // An empty hidDays becomes "0", so the export always sends a day-count value.
                if (GetRequestFormValue("hidDays") == "")
                {
                    txtSearchKey = "0";
                }
                else
                {
                    txtSearchKey = GetRequestFormValue("hidDays");
                }
                string appCode = "";
                string userFolder = UserBiz.GetUserTemFolderClearAndCreate(this.UserState.User.UserId);
                //生成随机数.
                string fileName = "ExportProductSalesRankInfo" + Guid.NewGuid().ToString() + ".xls";
                //保存的路径+文件名
                string savePath = userFolder + "\\" + fileName;
                //获取页面头部视图
                using (DataTable dtViewHead = CheckingInventoryBiz.GetHeadViewExcel(pageKey, viewName, appCode))
                {
                    if (dtViewHead.Rows.Count < 1)
                    {
                        result.HasError = true;
                        result.Message = "未查询到要导出数据相关列字段，请核对后，再进行导出数据!";
                        return Json(result);
                    }
                    //发送
                    lstsqlquery = GetSQLQueryList();
                    // Same OrderColumn8 text comparison as the ranking page. Because timeend is a
                    // bare date here, the end bound is compared as plain yyyy-mm-dd text.
                    if (ddlClusters == "PaymentDate")
                    {
                        if (!string.IsNullOrEmpty(timebegin) && !string.IsNullOrEmpty(timeend))
                        {
                            lstsqlquery.Add(new SQLQuery(" (replace(CONVERT(varchar(11),OrderColumn8, 120 ),'/','-' )>='{0}' AND replace(CONVERT(varchar(11),OrderColumn8, 120 ),'/','-' )<='{1}')", timebegin, timeend));
                        }
                        else if (!string.IsNullOrEmpty(timebegin) && string.IsNullOrEmpty(timeend))
                        {
                            lstsqlquery.Add(new SQLQuery("replace(CONVERT(varchar(11),OrderColumn8, 120 ),'/','-' )>='{0}'", timebegin));
                        }
                        else if (string.IsNullOrEmpty(timebegin) && !string.IsNullOrEmpty(timeend))
                        {
                            lstsqlquery.Add(new SQLQuery("replace(CONVERT(varchar(11),OrderColumn8, 120 ),'/','-' )<='{0}'", timeend));
                        }
                    }

                    // SKU narrowing follows the same cleaning and placeholder pattern as
                    // ExportProductSalesExcel.
                    var skuList = Sku.Split(',').Select(s => s.Trim().Trim('\'')).ToArray();
                    var skuParams = skuList.Select((s, i) => "'{" + i.ToString() + "}'").ToArray();
                    lstsqlquery.Add(new SQLQuery("Sku in (" + string.Join(",", skuParams) + ")", skuList));

                    // The time-range arguments are passed empty, so dates reach the query only
                    // through the PaymentDate condition above.
                    using (DataTable resultData = ProductBiz.ExportProductSalesExcel(lstsqlquery, "", "", txtSearchKey))
                    {
                        if (resultData.Rows.Count <= 0)
                        {
                            result.HasError = true;
                            result.Message = "未查询到相关的数据,请核对查询的数据,然后导出";
                            return Json(result);
                        }
                        resultData.Columns.Remove("MainPic");
                        // Rendering, saving and the return of the file name follow the same steps
                        // as the sales export, with a different sheet title.
                        using (MemoryStream ms = ProductBiz.ExportProductSalesExcel(dtViewHead, 3, resultData, "产品销量排行"))
                        {
                            //保存文件
                            using (FileStream fs = new FileStream(savePath.Replace('\\', Path.DirectorySeparatorChar), FileMode.Create, FileAccess.Write))
                            {
                                byte[] data = ms.ToArray();
                                fs.Write(data, 0, data.Length);
                                fs.Flush();
                            }
                            ms.Close();
                        }
                        result.ResultObject = fileName;
                    }
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return Json(result);
        }
        /// <summary>
        /// The product view url.
        /// </summary>
        /// <returns>The result.</returns>
        [UserRight(CheckRight = false), HttpPost]
        public ActionResult ProductViewUrl()
        {
            OperateResult result = new OperateResult();

            // The id is converted before the try block.
            int productId = Convert.ToInt32(GetRequestFormValue("ProductId"));

            try
            {
                using (EntityErpContainer container = new EntityErpContainer())
                {
                    // Takes the first order line for the product and returns its view URL. With no
                    // matching line, FirstOrDefault returns null, and the property access throws
                    // into the catch below, which yields an error result.
                    var matchList = container.ErpOrderDetail.Where(p => p.ProductId == productId).FirstOrDefault();
                    result.ResultObject = matchList.ProductViewUrl;
                }
            }
            catch (Exception e)
            {
                result = e.ToOperateResult();
            }
            return base.Json(result);
        }
        #endregion
        #region 订单利润统计报表
        /// <summary>
        /// The order profit report.
        /// 订单利润统计报表
        /// </summary>
        /// <param name="pageIndex">The page index.</param>
        /// <param name="pageSize">The page size.</param>
        public ActionResult OrderProfitReport(int pageIndex = 1, int pageSize = 10)
        {
            //查询条件
            List<SQLQuery> lstsqlquery = null;
            //发送
            if (Request.HttpMethod == "POST")
            {
                // On POST the filter list comes from GetOrderProfitQueryList. On GET the list is
                // created empty, so unlike the product reports it is never null when the fixed
                // conditions are appended.
                lstsqlquery = GetOrderProfitQueryList();
            }
            //初始加载
            else
            {
                //初始加载更具登录的账户操作
                lstsqlquery = new List<SQLQuery>();
                List<ErpApiUser> lstapiuserInit = ApiUserBiz.GetCurrentApiUserList(this.UserState);
                ViewBag.AccountList = lstapiuserInit;
                if (!this.UserState.User.IsAdmin)
                {
                    if (lstapiuserInit.Count > 0)
                    {
                        var obj = lstapiuserInit.Select(a => a.UserHashCode.ToString()).ToArray();
                        var objStr = obj.Select((s, i) => "{" + i.ToString() + "}").ToArray();
                        lstsqlquery.Add(new SQLQuery("ErpOrder.UserHashCode in (" + string.Join(",", objStr) + ")", obj));
                    }
                    else
                    {
                        lstsqlquery.Add(new SQLQuery("ErpOrder.UserHashCode ='0'", null));
                    }
                }
            }
            // Added on both paths: only orders marked CombinPackage, Normal or SplitPackage and
            // not abandoned are listed.
            lstsqlquery.Add(new SQLQuery(" (ErpOrder.OrderMark='{0}' OR ErpOrder.OrderMark='{1}' OR ErpOrder.OrderMark='{2}')", "CombinPackage", "Normal", "SplitPackage"));
            lstsqlquery.Add(new SQLQuery(" ErpOrder.IsAbandoned={0}", "0"));

            //获取订单列表
            var pageList = OrderBiz.GetOrderProfitTableList(lstsqlquery, pageIndex, pageSize);

            // 1.:列出所有订单 2.:列出所有的订单详情
            // 3.:构造好the key-value
            int[] orderIds = new int[pageList.Count];

            string result = string.Empty;
            int temp = 0;
            foreach (var item in pageList)
            {
                orderIds[temp++] = item.OrderId;
                // Also collects the ids as comma-joined text, each followed by a comma, for
                // example "12,15,".
                result += item.OrderId + ",";
            }

            // 定义返回结果集
            Dictionary<int, List<OrderViewDetailEntity>> retDictionary = new Dictionary<int, List<OrderViewDetailEntity>>();

            // 1.批量取出所有订单的SKU详情
            // 2.对于每个订单 取出其下的SKU 加入返回结果集
            List<OrderViewDetailEntity> list = SyncOrderBiz.GetOrderDetailViewByOrderId(orderIds);
            // The details of all listed orders are fetched in one call and then grouped per order
            // id. An order with no details gets an empty list. ToList runs immediately, so the
            // lambda reads i while it still holds the current index.
            for (int i = 0; i < orderIds.Length; i++)
            {
                retDictionary[orderIds[i]] = list
                    .Where(o => o.OrderId == orderIds[i])
                    .ToList();
            }
            // 获取渠道列表
            List<string> lstFormType = OrderBiz.GetAPIUserListByType();
            ViewBag.UserFromList = lstFormType;

            // The view looks up each order's detail lines in this dictionary by order id.
            ViewBag.OrderDetailList = retDictionary;
            if (Request.IsAjaxRequest())
                return PartialView("_orderProfitSearchPost", pageList);
            return View(pageList);
        }
        /// <summary>
        /// Gets the order profit query list.
        /// </summary>
        /// <returns>The order profit query list.</returns>
        private List<SQLQuery> GetOrderProfitQueryList()
        {
            // Unlike GetSQLQueryList, these conditions test ErpOrder columns directly, because the
            // profit report pages over orders and not over order lines.
            List<SQLQuery> lstsqlquery = new List<SQLQuery>();
            //渠道类型
            string userfrom = GetRequestFormValue("hidUserForms");
            string hidApiAccountItems = GetRequestFormValue("hidApiAccountItems");

            //选中账户查询订单Id
            if (!string.IsNullOrEmpty(hidApiAccountItems))
            {
                var accountList = hidApiAccountItems.Trim(',').Split(',');
                // As in GetSQLQueryList, explicitly chosen accounts pass through
                // ApiUserBiz.FilterOwnedHashCodes before they become placeholders.
                accountList = ApiUserBiz.FilterOwnedHashCodes(UserState, accountList);
                var paramesterJson = accountList.Select((s, i) => "'{" + i.ToString() + "}'").ToArray();
                lstsqlquery.Add(new SQLQuery("ErpOrder.UserHashCode in (" + string.Join(",", paramesterJson) + ")", accountList));
            }
            else
            {
                //已有账户权限
                if (!this.UserState.User.IsAdmin)
                {
                    //按权限获取对应渠道id
                    List<ErpApiUser> lstapiuserInit = ApiUserBiz.GetCurrentApiUserList(this.UserState);
                    if (lstapiuserInit.Count > 0)
                    {
                        var obj = lstapiuserInit.Select(a => a.UserHashCode.ToString()).ToArray();
                        var objStr = obj.Select((s, i) => "'{" + i.ToString() + "}'").ToArray();
                        lstsqlquery.Add(new SQLQuery("ErpOrder.UserHashCode in (" + string.Join(",", objStr) + ")", obj));
                    }
                    else
                    {
                        //这里不做查询
                        lstsqlquery.Add(new SQLQuery("ErpOrder.UserHashCode ='0'", null));
                    }
                }
            }

            if (!string.IsNullOrEmpty(userfrom))
            {
                // "0" stands for all channels and adds no RelationType condition.
                if (userfrom!="0")
                {
                    lstsqlquery.Add(new SQLQuery("ErpOrder.RelationType='{0}'", userfrom));
                }
            }
            //时间范围
            string timebegin = GetRequestFormValue("txtBeginTime").Trim();
            // This report reads its dates from txtBeginTime and txtEndTime, not txtDateBegin and
            // txtDateEnd.
            string timeend = GetRequestFormValue("txtEndTime").Trim();

            // Any non-empty end date is widened to 23:59:59 so the last day is included. The begin
            // date stays bare, which compares as midnight.
            if (!string.IsNullOrEmpty(timeend))
                timeend = timeend + " 23:59:59";
            if (!string.IsNullOrEmpty(timebegin) && !string.IsNullOrEmpty(timeend))
            {
                lstsqlquery.Add(new SQLQuery("(ErpOrder.OrderTime>='{0}' AND ErpOrder.OrderTime<='{1}')", timebegin, timeend));
            }
            else if (!string.IsNullOrEmpty(timebegin) && string.IsNullOrEmpty(timeend))
            {
                lstsqlquery.Add(new SQLQuery("ErpOrder.OrderTime>='{0}'", timebegin));
            }
            else if (string.IsNullOrEmpty(timebegin) && !string.IsNullOrEmpty(timeend))
            {
                lstsqlquery.Add(new SQLQuery("ErpOrder.OrderTime<='{0}'", timeend));
            }
            string searchKey = GetRequestFormValue("txtSearchKey");
            if (!string.IsNullOrEmpty(searchKey))
            {
                // Order number search is an exact match, not a contains match.
                lstsqlquery.Add(new SQLQuery("ErpOrder.OrderNo='{0}'", searchKey));
            }
            return lstsqlquery;
        }
        /// <summary>
        /// The export order profit report.
        /// </summary>
        /// <param name="ExcelContent">Content of the excel.</param>
        /// <returns>The result.</returns>
        [UserRight(CheckRight = false), HttpPost, ValidateInput(false)]
        public ActionResult ExportOrderProfitReport(string ExcelContent)
        {
            // The client sends the finished Excel content in ExcelContent, and this action stores
            // it under a fresh name in the user's temporary folder. ValidateInput(false) lets
            // markup in that content through request validation.
            var result = new OperateResult();
            try
            {
                string userFolder = UserBiz.GetUserTemFolderClearAndCreate(this.UserState.User.UserId);
                //生成随机数.
                string fileName = "OrderProfitReport" + Guid.NewGuid().ToString() + ".xls";
                //保存的路径+文件名
                string savePath = userFolder + "\\" + fileName;
                // Because the GUID makes the name new on each call, appending produces a file that
                // holds only this request's content.
                FileOperate.AppendFile(savePath, ExcelContent);
                result.ResultObject = fileName;
            }
            catch
            {
                // Failures set HasError without a message or a file name.
                result.HasError = true;
            }
            return Json(result);
        }
        #endregion
    }
}
