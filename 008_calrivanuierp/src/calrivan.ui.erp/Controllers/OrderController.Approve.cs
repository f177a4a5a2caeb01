/*
 * Serves the order-approval screen and the batch actions started from it. OrderApprove builds a
 * list of SQLQuery conditions, from posted search fields through GetOrderApproveQueryList on POST
 * or from the user's linked accounts on GET. It then appends the pending-status, order-mark and
 * not-abandoned filters, fetches one page of orders, and puts their detail rows and marks into
 * ViewBag for the view. The JSON actions read posted form values, reject an empty key field with a
 * fixed message, and pass the parsed data with UserState to OrderBiz. BatchEditDeclare renders an
 * empty shell view on a normal request and a partial view of the selected orders' detail rows on
 * an AJAX call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using calrivan.model.erp;
using calrivan.control;
using calrivan.tools;
using calrivan.entity.erp;
using calrivan.model.framework;
using Newtonsoft.Json;
using calrivan.entity.framework;
using System.Data;


namespace calrivan.ui.erp
{
    public partial class OrderController
    {
        /// <summary>  
        /// 订单审核
        /// </summary>
        /// <returns></returns>
        public ActionResult OrderApprove(int pageIndex = 1, int pageSize = 20)
        {
            #region 获取查询参数

            // The conditions come from one of two paths, and both paths then receive the same
            // status, mark and abandonment filters below, so neither path may leave queryList
            // null.
            List<SQLQuery> queryList = null;
            // A POST carries the search form, so every condition comes from the posted fields; a
            // GET is the first page load and only applies the account restriction.
            if (Request.HttpMethod == "POST")
            {
                queryList = GetOrderApproveQueryList();
            }
            else
            {
                queryList = new List<SQLQuery>();
                //加载账号选择框
                List<ErpApiUser> apiUserList = ApiUserBiz.GetCurrentApiUserList(UserState);
                ViewBag.AccountList = apiUserList;
                // Admins get no account condition and see orders from every account; other users
                // are limited to the accounts returned by ApiUserBiz.
                if (!UserState.User.IsAdmin)
                {
                    queryList = new List<SQLQuery>();
                    if (apiUserList.Count > 0)
                    {
                        string[] userIds = apiUserList.Select(a => a.UserHashCode.ToString()).ToArray();
                        // The account ids go in as numbered format arguments rather than being
                        // joined into the text, e.g. two accounts give "ErpOrder.UserHashCode in
                        // ({0},{1})" with the ids as the argument array.
                        string[] placeholders = userIds.Select((s, i) => "{" + i + "}").ToArray();
                        queryList.Add(new SQLQuery("ErpOrder.UserHashCode in (" + string.Join(",", placeholders) + ")", userIds));
                    }
                    else
                    {
                        //用户没有关联账号则无法查看订单
                        queryList.Add(new SQLQuery("ErpOrder.UserHashCode ='0'", null));
                    }
                }
            }

            //待审核的订单为状态1 默认状态参数为1  
            queryList.Add(new SQLQuery(" ErpOrder.StatusCode={0}", ((short)OrderStatus.WAIT_APPROVE).ToString()));

            //状态标识 - 挂起类型
            var systemMark = GetRequestFormValue("hidSystemMark");
            // The hidden field picks one order mark; an empty or unknown value falls to the
            // default, which allows the three listed marks together, so orders with any other mark
            // are never shown here.
            switch (systemMark)
            {
                case "CombinPackage":
                    queryList.Add(new SQLQuery(" ErpOrder.OrderMark='{0}'", OrderMark.CombinPackage.ToString()));
                    break;
                case "SplitPackage":
                    queryList.Add(new SQLQuery(" ErpOrder.OrderMark='{0}'", OrderMark.SplitPackage.ToString()));
                    break;
                default:
                    queryList.Add(new SQLQuery(" (ErpOrder.OrderMark='{0}' OR ErpOrder.OrderMark='{1}' OR ErpOrder.OrderMark='{2}')", OrderMark.CombinPackage.ToString(),OrderMark.Normal.ToString(),OrderMark.SplitPackage.ToString()));
                    break;
            }

            //排除废弃订单
            queryList.Add(new SQLQuery(" ErpOrder.IsAbandoned={0}", "0"));

            #endregion

            #region 获取列表和相关数据
            //排序参数
            string sort = string.Empty;
            // The sort column and direction come from hidden fields; e.g. "OrderTime" and "desc"
            // give "OrderTime desc", and an empty column leaves sort empty whatever the direction
            // is.
            string orderBy = GetRequestFormValue("hidSort");
            string sortType = GetRequestFormValue("hidSortType");

            if (!string.IsNullOrEmpty(orderBy))
                sort = orderBy + " " + sortType;

            // Only the requested page is returned, so the lookups below cover just the orders on
            // this page.
            var resultList = OrderBiz.GetOrderTableList(queryList, pageIndex, pageSize, sort, "");

            #region 查询相关数据

            // The array is sized to the page result, and the loop fills it while also building a
            // comma-terminated id string, e.g. orders 5 and 9 give "5,9,".
            int[] orderIds = new int[resultList.Count];
            string orderIdStr = string.Empty;// 需要关联查询的key
            int ii = 0;
            foreach (var order in resultList)
            {
                orderIds[ii++] = order.OrderId;
                orderIdStr += order.OrderId + ",";
            }

            // Every order on the page gets an entry, even one with no detail rows (an empty list),
            // so the view can index the dictionary by any listed order id.
            var orderDetailDic = new Dictionary<int, List<OrderViewDetailEntity>>();
            // All detail rows for the page are fetched in one call and then split per order in
            // memory, instead of one query per order.
            var orderDetailList = SyncOrderBiz.GetOrderDetailViewByOrderId(orderIds, "");
            for (int i = 0; i < orderIds.Length; i++)
            {
                orderDetailDic[orderIds[i]] = orderDetailList.Where(a => a.OrderId == orderIds[i]).ToList();
            }

            var tagList = new List<MarkRelationViewEntity>();
            // An empty page leaves the id string empty, so the mark lookup is skipped and the view
            // gets an empty list rather than null.
            if (!string.IsNullOrEmpty(orderIdStr))
                tagList = calrivan.model.framework.MarkRelationBiz.GetRelationMarkByRelationIds("Order", orderIdStr);

            ViewBag.MarkRelationList = tagList;
            ViewBag.OrderDetailList = orderDetailDic;

            #endregion
            #endregion
            GetSaleType();
            #region 设置视图数据

            //清空ERP订单导入模板缓存
            FileHelper.DeleteAllTempFiles("Order", UserState.User.UserId);

            // AJAX calls (paging, sorting, searching) get only the list partial; a full request
            // renders the whole page with the ViewBag data set above.
            if (Request.IsAjaxRequest())
                return PartialView("_OrderApprove", resultList);
            else
                return View(resultList);

            #endregion
        }

        /// <summary>
        /// 生成查询条件集合
        /// </summary>
        /// <returns>条件集合</returns>
        private List<SQLQuery> GetOrderApproveQueryList()
        {
            // Each posted field that is present adds one condition; fields left empty add nothing,
            // so an empty form returns only the non-admin account restriction, if any.
            List<SQLQuery> queryList = new List<SQLQuery>(); //查询集合


            #region 查询条件集合
            string hidChoose = GetRequestFormValue("hidChoose");//待搜索查询类型
            string txtSearchKey = GetRequestFormValue("txtSearchKey");//关键字
            
            //账号
            string hidApiAccountItems = GetRequestFormValue("hidApiAccountItems");
            if (!string.IsNullOrEmpty(hidApiAccountItems))
            {
                // Each comma-separated entry is parsed as a number and anything unparsable becomes
                // "0", e.g. ",12,abc," gives ["12","0"]; the values are then passed as quoted
                // numbered arguments.
                string[] userIds = hidApiAccountItems.Trim(',').Split(',').Select(s => { long n; return long.TryParse(s, out n) ? n.ToString() : "0"; }).ToArray();
                string[] placeholders = userIds.Select((s, i) => "'{" + i + "}'").ToArray();
                queryList.Add(new SQLQuery("ErpOrder.UserHashCode in (" + string.Join(",", placeholders) + ")", userIds));
            }
            //非管理员仅可查看关联账号的订单
            {
                // This restriction is added as well as any selected-account condition above, not
                // in place of it, so a non-admin's chosen accounts are still checked against their
                // own linked accounts.
                if (!UserState.User.IsAdmin)
                {
                    List<ErpApiUser> apiUserList = ApiUserBiz.GetCurrentApiUserList(UserState);
                    if (apiUserList.Count > 0)
                    {
                        string[] userIds = apiUserList.Select(a => a.UserHashCode.ToString()).ToArray();
                        string[] placeholders = userIds.Select((s, i) => "'{" + i + "}'").ToArray();
                        queryList.Add(new SQLQuery("ErpOrder.UserHashCode in (" + string.Join(",", placeholders) + ")", userIds));
                    }
                    else
                    {
                        //用户没有关联账号则无法查看订单
                        queryList.Add(new SQLQuery("ErpOrder.UserHashCode ='0'", null));
                    }
                }
            }

            
            //销售平台
            string hidUserForms = GetRequestFormValue("hidUserForms");
            if (!string.IsNullOrEmpty(hidUserForms))
            {
                // A value of "0" means all platforms and adds no condition.
                if (hidUserForms!="0")
                    queryList.Add(new SQLQuery("ErpOrder.RelationType='{0}'", hidUserForms));
            }
            
            //有备注和订单留言
            string hidRemarksAndMessage = GetRequestFormValue("hidRemarksAndMessage");
            // Both tests must hold: the order needs a detail row with a non-empty Memo and also a
            // message with non-empty Content.
            if (!string.IsNullOrEmpty(hidRemarksAndMessage))
                queryList.Add(new SQLQuery("ErpOrder.OrderId IN(SELECT DISTINCT(OrderId) FROM ErpOrderDetail WHERE len(Memo)>0) AND ErpOrder.OrderId IN(SELECT DISTINCT(orderId) FROM ErpMessage WHERE len(Content)>0)"));

            //可合并
            string hidCanMerge = GetRequestFormValue("hidCanMerge");
            // The inner query groups pending, non-abandoned orders with an allowed mark by
            // RelationType and AddressId and keeps groups of more than one; the outer condition
            // then matches on AddressId alone.
            if (!string.IsNullOrEmpty(hidCanMerge))
                queryList.Add(new SQLQuery("ErpOrder.AddressId IN(SELECT AddressId FROM (SELECT RelationType,AddressId FROM ErpOrder WHERE ErpOrder.StatusCode={0} AND (ErpOrder.OrderMark='{1}' OR ErpOrder.OrderMark='{2}' OR ErpOrder.OrderMark='{3}') AND ErpOrder.IsAbandoned=0 GROUP BY RelationType,AddressId HAVING COUNT(*)>1) mergeTab)",((int)OrderStatus.WAIT_APPROVE).ToString(),OrderMark.CombinPackage.ToString(),OrderMark.Normal.ToString(),OrderMark.SplitPackage.ToString()));


            //地址错误
            string hidAddressError = GetRequestFormValue("hidAddressError");
            // SQL AND binds tighter than OR, so this matches a Russian address whose Contact has
            // fewer than two spaces, or any address with both phone fields empty.
            if (!string.IsNullOrEmpty(hidAddressError))
                queryList.Add(new SQLQuery("(ErpAddress.Country='RU' AND (len(ErpAddress.Contact)-len(replace(ErpAddress.Contact,' ','')))<2 OR (len(ErpAddress.MobilePhone)=0 AND len(ErpAddress.TelePhone)=0))"));

            //无匹配货品


            string hidNotRelationProduct = GetRequestFormValue("hidNotRelationProduct");
            if (!string.IsNullOrEmpty(hidNotRelationProduct))
                queryList.Add(new SQLQuery("ErpOrder.OrderId IN(SELECT OrderId FROM ErpOrderDetail WHERE ProductId=0)"));
            
            //国家
            string hidCountrys = GetRequestFormValue("hidCountrys");
            // A named country is matched exactly; "Other" instead excludes a fixed list of country
            // names, so any country outside that list matches.
            if (!string.IsNullOrEmpty(hidCountrys) && hidCountrys!="Other")
                queryList.Add(new SQLQuery("HgCountry.Name='{0}'", hidCountrys));
            else if (hidCountrys == "Other")
                queryList.Add(new SQLQuery("HgCountry.Name NOT IN('美国','澳大利亚','英国','法国','德国','日本','俄罗斯')"));

            //物流方式
            string hidLogisticMode = GetRequestFormValue("hidLogisticMode");
            long logisticModeId;
            // Only a value that parses as a number adds the condition, and the parsed number, not
            // the raw text, is passed as the argument; empty or non-numeric input is ignored.
            if (long.TryParse(hidLogisticMode, out logisticModeId))
                queryList.Add(new SQLQuery("ErpDelivery.LogisticModeId={0}", logisticModeId.ToString()));

            //发货仓库
            string hidStore = GetRequestFormValue("hidStore");
            long storeId;
            if (long.TryParse(hidStore, out storeId))
                queryList.Add(new SQLQuery("ErpDelivery.StoreId={0}", storeId.ToString()));

            //sku种类数 1 多 0一
            string hidSkus = GetRequestFormValue("hidSkus");
            // "1" selects orders with more than one detail row and any other non-empty value
            // selects orders with exactly one; the count is of detail rows, not distinct SKUs.
            if (!string.IsNullOrEmpty(hidSkus))
            {
                if (hidSkus == "1")
                    queryList.Add(new SQLQuery("ErpOrder.orderId IN(SELECT OrderId FROM ErpOrderDetail group by  OrderId having COUNT(OrderId)>1)"));
                else
                    queryList.Add(new SQLQuery("ErpOrder.orderId IN(SELECT OrderId FROM ErpOrderDetail group by  OrderId having COUNT(OrderId)=1)"));
            }
            
           
            //起始时间
            string txtDateBegin = GetRequestFormValue("txtDateBegin").Trim();
            //截止时间
            string txtDateEnd = GetRequestFormValue("txtDateEnd").Trim();
            // The end value gets the last second of its day appended so the whole end day is
            // included in every date comparison below.
            if (!string.IsNullOrEmpty(txtDateEnd)) txtDateEnd += " 23:59:59";

            #region 关键字查询

            //根据订单编号查询
            if (hidChoose == "OrderNO")
            {
                //多个编号查询时使用逗号隔开
                if (!string.IsNullOrEmpty(txtSearchKey))
                {
                    // Leading and trailing commas are removed first; one key is matched as a
                    // substring with LIKE, while several keys must each equal an order number
                    // exactly, e.g. "A1,B2" gives "( OrderNo in('{0}','{1}'))".
                    string[] multSearchkey = txtSearchKey.Trim(',').Split(',');
                    int length = multSearchkey.Length;
                    if (length == 1)
                        queryList.Add(new SQLQuery("( OrderNo like '%{0}%')", multSearchkey));
                    else
                    {
                        string[] placeholders = multSearchkey.Select((s, i) => "'{" + i + "}'").ToArray();
                        queryList.Add(new SQLQuery("( OrderNo in(" + string.Join(",", placeholders) + "))", multSearchkey));
                    }
                }
            }
            else if (hidChoose == "Contact")//按照姓名查询
            {
                if (!string.IsNullOrEmpty(txtSearchKey))
                    queryList.Add(new SQLQuery("(Contact LIKE '%{0}%')", txtSearchKey));
            }
            else if (hidChoose == "OrderDate")
            {
                // Each date search type handles three cases: both ends give a range, one end gives
                // an open-ended bound, and neither end adds no condition.
                if (!string.IsNullOrEmpty(txtDateBegin) && !string.IsNullOrEmpty(txtDateEnd))
                    queryList.Add(new SQLQuery(" (OrderTime>='{0}' AND OrderTime<='{1}')", txtDateBegin, txtDateEnd));
                else if (!string.IsNullOrEmpty(txtDateBegin) && string.IsNullOrEmpty(txtDateEnd))
                    queryList.Add(new SQLQuery(" OrderTime>='{0}'", txtDateBegin));
                else if (string.IsNullOrEmpty(txtDateBegin) && !string.IsNullOrEmpty(txtDateEnd))
                    queryList.Add(new SQLQuery(" OrderTime<='{0}'", txtDateEnd));
            }
            else if (hidChoose == "DeliveryDate")
            {
                if (!string.IsNullOrEmpty(txtDateBegin) && !string.IsNullOrEmpty(txtDateEnd))
                    queryList.Add(new SQLQuery("(ErpDelivery.DeliveryDate>='{0}' AND ErpDelivery.DeliveryDate<='{1}')", txtDateBegin, txtDateEnd));
                else if (!string.IsNullOrEmpty(txtDateBegin) && string.IsNullOrEmpty(txtDateEnd))
                    queryList.Add(new SQLQuery("ErpDelivery.DeliveryDate>='{0}'", txtDateBegin));
                else if (string.IsNullOrEmpty(txtDateBegin) && !string.IsNullOrEmpty(txtDateEnd))
                    queryList.Add(new SQLQuery("ErpDelivery.DeliveryDate<='{0}'", txtDateEnd));
            }
            else if (hidChoose == "PaymentDate")//付款日期
            {
                // For payment date the search compares against OrderColumn8.
                if (!string.IsNullOrEmpty(txtDateBegin) && !string.IsNullOrEmpty(txtDateEnd))
                    queryList.Add(new SQLQuery(" (ErpOrder.OrderColumn8>='{0}' AND dbo.ErpOrder.OrderColumn8<='{1}')", txtDateBegin, txtDateEnd));
                else if (!string.IsNullOrEmpty(txtDateBegin) && string.IsNullOrEmpty(txtDateEnd))
                    queryList.Add(new SQLQuery("ErpOrder.OrderColumn8>='{0}'", txtDateBegin));
                else if (string.IsNullOrEmpty(txtDateBegin) && !string.IsNullOrEmpty(txtDateEnd))
                    queryList.Add(new SQLQuery("ErpOrder.OrderColumn8<='{0}'", txtDateEnd));
            }
            
            #endregion

            //根据SKU查询订单
            if (!string.IsNullOrEmpty(hidChoose) && hidChoose == "ProductSKU")
            {
                // The condition is added even when the key is empty; the pattern then becomes
                // '%%'.
                queryList.Add(new SQLQuery(" ErpOrder.OrderId IN(SELECT DISTINCT(OrderId) FROM ErpOrderDetail WHERE ErpOrderDetail.SKU like '%{0}%')", txtSearchKey));
            }

            //查询标记关联的订单
            string hidMark = GetRequestFormValue("hidMark");
            long markId;
            // A numeric mark id restricts the list to orders linked to that mark in the Order mark
            // group; any other value is ignored.
            if (long.TryParse(hidMark, out markId))
                queryList.Add(new SQLQuery("ErpOrder.OrderId IN (SELECT RelationId FROM HgMarkRelation WHERE MarkGroup='Order' AND MarkId={0})", markId.ToString()));

            #endregion

            // The caller appends the status, mark and abandonment filters to this list, so they
            // are not repeated here.
            return queryList;
        }

        /// <summary>
        /// 批量批准订单
        /// </summary>
        /// <returns>操作结果</returns>
        [HttpPost]
        public JsonResult ApproveOrder()
        {
            // The result is returned as JSON both on the early exit and after OrderBiz runs.
            OperateResult result = new OperateResult();

            string orderList = GetRequestFormValue("orderList");//审批的订单集合
            // Only the exact value "Y" turns on ignoring the Russian contact check; any other
            // value, including a missing one, leaves it off.
            bool ignoreRUContactError =( GetRequestFormValue("isIgnoreRUContactError")=="Y"?true:false);
            // A missing order list returns a fixed error message without calling OrderBiz.
            if (string.IsNullOrEmpty(orderList))
            {
                result.HasError = true;
                result.Message = "数据丢失,请重新操作";
                return Json(result);
            }

            //把JSOIN字符串转换为订单集合对象
            List<ErpOrder> orders = JsonConvert.DeserializeObject<List<ErpOrder>>(orderList);

            //批量审核订单
            result = OrderBiz.ApproveOrder(orders, UserState, "Hand", ignoreRUContactError);

            // The OperateResult from OrderBiz is returned as it is, so its error flag and message
            // reach the page.
            return Json(result);
        }

        /// <summary>
        /// 批量编辑订单物流信息
        /// </summary>
        /// <returns>操作结果</returns>
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        [HttpPost]
        public JsonResult BatchEditLogistic()
        {
            OperateResult result = new OperateResult();

            // Any exception while parsing or saving, including a non-numeric dimension or id, is
            // turned into an error result by ToOperateResult instead of failing the request.
            try
            {
                string orderIds = GetRequestFormValue("orderIds"); //勾选的订单集合，以逗号分隔
                string storeId = GetRequestFormValue("storeId");//仓库主键
                string logisticModeId = GetRequestFormValue("logisticModeId");//物流方式主键

                var delivery = new ErpDelivery();

                delivery.LogisticColumn1 = GetRequestFormValue("LogisticColumn1"); //国家
                delivery.LogisticColumn2 = GetRequestFormValue("LogisticColumn2"); //物流渠道
                delivery.LogisticColumn3 = GetRequestFormValue("LogisticColumn3"); //快递号
                delivery.DomesticTrackingNo = GetRequestFormValue("DomesticTrackingNo"); //国内单号
                // Empty dimension fields default to "0" before Convert.ToDecimal, which would
                // throw on an empty string; a non-numeric value still throws and lands in the
                // catch.
                string height = string.IsNullOrEmpty(GetRequestFormValue("PackageHeight")) ? "0" : GetRequestFormValue("PackageHeight");
                delivery.PackageHeight = Convert.ToDecimal(height); //包裹-高

                string length = string.IsNullOrEmpty(GetRequestFormValue("PackageLength")) ? "0" : GetRequestFormValue("PackageLength");
                delivery.PackageLength = Convert.ToDecimal(length); //包裹-长

                string width = string.IsNullOrEmpty(GetRequestFormValue("PackageWidth")) ? "0" : GetRequestFormValue("PackageWidth");
                delivery.PackageWidth = Convert.ToDecimal(width); //包裹-宽
                delivery.DomesticLogisticsCompany = GetRequestFormValue("DomesticLogisticsCompany");//国内物流公司
                // An empty company id field becomes -1.
                string domesticLogisticsCompanyId = string.IsNullOrEmpty(GetRequestFormValue("DomesticLogisticsCompanyId")) ? "-1" : GetRequestFormValue("DomesticLogisticsCompanyId");
                delivery.DomesticLogisticsCompanyId = Convert.ToInt64(domesticLogisticsCompanyId);//国内物流公司Id
                // This check runs after the delivery fields are parsed, so a bad dimension is
                // reported through the catch even when no orders were selected.
                if (string.IsNullOrEmpty(orderIds))
                {
                    result.HasError = true;
                    result.Message = "数据丢失,请重新操作";
                    return Json(result);
                }
                // Only trailing commas are removed, e.g. "3,7," becomes "3,7", before the list is
                // passed to OrderBiz as a string.
                orderIds = orderIds.TrimEnd(',');
                // Store and logistic mode ids go through Convert.ToInt32, so a non-numeric value
                // throws and is caught below.
                result = calrivan.model.erp.OrderBiz.BatchEditLogistic(orderIds, Convert.ToInt32(storeId), Convert.ToInt32(logisticModeId), delivery, UserState);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return Json(result);
        }

        /// <summary>
        /// 批量编辑物流方式
        /// </summary>
        /// <returns>操作结果</returns>
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        [HttpPost]
        public JsonResult BatchEditLogisticMode()
        {
            OperateResult result = new OperateResult();
            
            return Json(result);
        }

        #region 批量编辑订单报关信息

        /// <summary>
        /// 批量编辑订单报关信息接口
        /// </summary>
        /// <param name="parentPageKey">当前控制器关键字</param>
        /// <returns>视图</returns>
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public ActionResult BatchEditDeclare(string parentPageKey = "")
        {
            OperateResult result = new OperateResult();

            // The page loads in two steps: a normal request renders the view with an empty list,
            // and an AJAX call with the selected ids returns the detail rows to edit.
            if (Request.IsAjaxRequest())
            {
                string orderIds = GetRequestFormValue("orderIds"); //勾选的订单集合，以逗号分隔

                if (string.IsNullOrEmpty(orderIds))
                {
                    result.HasError = true;
                    result.Message = "数据丢失";
                    return Json(result);
                }

                // Leading and trailing commas are stripped before the ids are passed on as a
                // single string.
                orderIds = orderIds.Trim(',');
                var detailList = calrivan.model.erp.OrderBiz.GetOrderDetailViewByOrderId(orderIds);

                return PartialView("_BatchEditDeclare", detailList);
            }
            else
            {
                List<OrderViewDetailEntity> detailList = new List<OrderViewDetailEntity>();

                //传递关键字
                ViewBag.parentPageKey = parentPageKey;

                return View(detailList);
            }
        }

        /// <summary>
        /// 获取默认的报关信息
        /// </summary>
        /// <returns>操作结果</returns>
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public JsonResult GetDefaultDeclareInfo()
        {
            OperateResult result = new OperateResult();

            // The four defaults are read from the ErpCustomInfo group of the cached system
            // settings and returned as named values in one result.
            string declareCNName = FrameworkCacheStrategy.SysSettingCache.GetSysSettingByKey("ErpCustomInfo", "DeclareCNName").SettingValue;
            string declareENName = FrameworkCacheStrategy.SysSettingCache.GetSysSettingByKey("ErpCustomInfo", "DeclareENName").SettingValue;
            string declareWeight = FrameworkCacheStrategy.SysSettingCache.GetSysSettingByKey("ErpCustomInfo", "DeclareWeight").SettingValue;
            string declaredPrice = FrameworkCacheStrategy.SysSettingCache.GetSysSettingByKey("ErpCustomInfo", "DeclaredPrice").SettingValue;

            result.PutValue("DeclareCNName", declareCNName);
            result.PutValue("DeclareENName", declareENName);
            result.PutValue("DeclareWeight", declareWeight);
            result.PutValue("DeclaredPrice", declaredPrice);

            return Json(result);
        }

        /// <summary>
        /// 提交批量编辑订单报关信息
        /// </summary>
        /// <returns>操作结果</returns>
        [HttpPost]
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public JsonResult SubmitBatchEditDeclare()
        {
            OperateResult result = new OperateResult();

            // The detail list is a JSON array of order detail objects, deserialized below before
            // it is passed to OrderBiz.
            string detailList = GetRequestFormValue("detailList");//订单明细集合

            // A missing list returns the fixed error message without calling OrderBiz.
            if (string.IsNullOrEmpty(detailList))
            {
                result.HasError = true;
                result.Message = "数据丢失,请重新操作";
                return Json(result);
            }

            //把JSOIN字符串转换为订单集合对象
            List<ErpOrderDetail> orderDetails = JsonConvert.DeserializeObject<List<ErpOrderDetail>>(detailList);

            //批量编辑订单报关信息
            result = OrderBiz.BatchEditDeclare(orderDetails, UserState);

            // The result of OrderBiz.BatchEditDeclare is returned unchanged, so its error flag and
            // message reach the page.
            return Json(result);
        }

        #endregion
    }
}
