/*
 * Serves the order list page and the order edit form. Index turns the request into a list of
 * SQLQuery filters and fetches one page of orders through OrderBiz. On POST the filters come from
 * the posted search fields via GetSQLQueryList; on other requests they only limit the list to the
 * user's own accounts, and the dropdown data goes into ViewBag. After that it adds an optional
 * package-mark filter and a checked sort clause. It then loads detail rows and marks for the
 * page's orders in bulk and returns a partial view for Ajax requests or the full view otherwise.
 * Edit prepares a new or existing order plus the user's offline accounts.
 */
namespace calrivan.ui.erp
{
    using calrivan.control;
    using calrivan.entity.erp;
    using calrivan.entity.framework;
    using calrivan.model.erp;
    using calrivan.model.framework;
    using calrivan.tools;
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Web.Mvc;

    public partial class OrderController : BaseController
    {
        //
        // GET: /Order/
        public ActionResult Index(string custId, int pageIndex = 1, int pageSize = 20)
        {
            // Each SQLQuery pairs clause text holding numbered placeholders {0}, {1}… with a
            // values array in the same order. The list starts null and is always assigned in one
            // of the two branches below, so the later Add calls have a list to use.
            List<calrivan.tools.SQLQuery> list = null;//查询条件
            if (base.Request.HttpMethod == "POST")//用户开始点查询搜索按钮
            {
                list = GetSQLQueryList();
            }
            else
            {
                #region 获取我的账号
                // Only this non-POST path fills ViewBag.AccountList, OrderStatusList and
                // UserFromList; a POST search leaves them unset.
                List<ErpApiUser> source = ApiUserBiz.GetCurrentApiUserList(base.UserState);
                this.ViewBag.AccountList = source;
                list = new List<calrivan.tools.SQLQuery>();
                if (!base.UserState.User.IsAdmin)
                {
                    if (source.Count > 0)
                    {
                        // For non-admins the hash codes of their API accounts become the values.
                        // For example, two accounts give the clause "ErpOrder.UserHashCode in
                        // ({0},{1})" with two values. Admins get no account restriction.
                        string[] strArray = source.Select<ErpApiUser, string>(u => u.UserHashCode.ToString()).ToArray<string>();
                        string[] vals = strArray.Select((s, i) => "{" + i + "}").ToArray();
                        list.Add(new SQLQuery("ErpOrder.UserHashCode in (" + string.Join(",", vals) + ")", strArray));
                    }
                    else
                    {
                        // A non-admin with no API accounts still gets a restriction, one that
                        // matches only the hash code '0', rather than seeing every order.
                        list.Add(new SQLQuery("ErpOrder.UserHashCode ='0'", null));
                    }
                }
                #endregion

                #region 获取订单列表
                //获取订单状态列表
                this.GetSaleType();
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                // Builds a map from each status's numeric value, as text, to its member name: a
                // member with value 3 becomes key "3". Dictionary.Add throws if two enum members
                // share a value, so the statuses must have distinct values.
                Array values = Enum.GetValues(typeof(EnumOrderStatus));
                foreach (object obj9 in values)
                {
                    int num = Convert.ToInt32(obj9);
                    string name = Enum.GetName(typeof(EnumOrderStatus), obj9);
                    dictionary.Add(num.ToString(), name);
                }
                this.ViewBag.OrderStatusList = dictionary;
                #endregion
            }
            // This runs after both branches, so the package-mark filter applies to GET and POST
            // alike. A null value adds nothing. "CombinPackage" and "SplitPackage" filter on
            // OrderMark, "IsCheckGoods" requires ErpDelivery.IsCheckGoods=1, and any other value
            // is ignored.
            string requestFormValue = base.GetRequestFormValue("hidSystemMark");
            string a = requestFormValue;
            if (a != null)
            {
                if (!(a == "CombinPackage"))
                {
                    if (a == "SplitPackage")
                    {
                        list.Add(new SQLQuery(" ErpOrder.OrderMark='{0}'", new string[] { "SplitPackage" }));
                    }
                    else if (a == "IsCheckGoods")
                    {
                        list.Add(new SQLQuery(" ErpDelivery.IsCheckGoods=1", new string[0]));
                    }
                }
                else
                {
                    list.Add(new SQLQuery(" ErpOrder.OrderMark='{0}'", new string[] { "CombinPackage" }));
                }
            }
            string by = string.Empty;
            string str3 = base.GetRequestFormValue("hidSort");
            string str4 = base.GetRequestFormValue("hidSortType");
            // The sort column is used only if it consists solely of letters, digits, underscores,
            // dots and square brackets; otherwise by stays empty. A direction other than asc or
            // desc (any case) is blanked. For example, "ErpOrder.OrderNo" with "DESC" gives
            // "ErpOrder.OrderNo DESC".
            if (!string.IsNullOrEmpty(str3) && Regex.IsMatch(str3, @"^[A-Za-z0-9_.\[\]]+$"))
            {
                if (!string.IsNullOrEmpty(str4) && !Regex.IsMatch(str4, @"^(?i)(asc|desc)$"))
                {
                    str4 = string.Empty;
                }
                by = str3 + " " + str4;
            }

            PagedList<OrderViewEntity> orderList = OrderBiz.GetOrderTableList(list, pageIndex, pageSize, by, custId); ;
            by = string.Empty;
            // Sized to orderList.Count so each enumerated order fills one slot; the loop below
            // assumes the enumeration yields exactly that many orders.
            int[] array_orderIds = new int[orderList.Count];
            #region 取订单详情
            String orderIds = string.Empty;

            System.Int32 j = 0;
            foreach (OrderViewEntity order in orderList)
            {
                array_orderIds[j++] = ((ErpOrder)order).OrderId;
                // Produces a comma list with a trailing comma, e.g. orders 12 and 15 give
                // "12,15,", for the mark lookup; it stays empty when the page has no orders.
                orderIds += ((ErpOrder)order).OrderId + ",";
            }

            //一次性取出各个订单详情放在orderDetailsDic字典里，其中Key是订单ID
            System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<OrderViewDetailEntity>> orderDetailsDic = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<OrderViewDetailEntity>>();
            // All detail rows for the page are fetched in one call and then grouped in memory.
            List<OrderViewDetailEntity> tempords = calrivan.model.erp.SyncOrderBiz.GetOrderDetailViewByOrderId(array_orderIds, "");
            for (int i = 0; i < array_orderIds.Length; i++)
            {
                // Every order on the page gets an entry, an empty list if it has no details.
                // ToList runs the filter at once, while i still holds the current index.
                orderDetailsDic[array_orderIds[i]] = tempords.Where(d => d.OrderId == array_orderIds[i]).ToList();
            }
            #endregion

            #region 取订单标记

            List<MarkRelationViewEntity> tempMarks = new List<MarkRelationViewEntity>();
            // With no orders the mark query is skipped and the view gets an empty list instead.
            if (!string.IsNullOrEmpty(orderIds))
                tempMarks = MarkRelationBiz.GetRelationMarkByRelationIds("Order", (orderIds));
            this.ViewBag.MarkRelationList = tempMarks;
            #endregion 
            this.ViewBag.OrderDetailList = orderDetailsDic;

            // Temp files in the user's "Order" area are cleared each time the list is shown; Edit
            // does the same on entry.
            FileHelper.DeleteAllTempFiles("Order", base.UserState.User.UserId);
            // Ajax searches receive only the _IndexSearchPost partial built from the same page of
            // orders; other requests render the full page.
            if (base.Request.IsAjaxRequest())
            {
                return PartialView("_IndexSearchPost", orderList);
            }

            return View(orderList);
        }

        private void GetSaleType()
        {
            // The returned strings fill the sales-channel choices that GetSQLQueryList later reads
            // back through hidUserForms.
            List<string> list = OrderBiz.GetAPIUserListByType();
            this.ViewBag.UserFromList = list;
        }

        private List<calrivan.tools.SQLQuery> GetSQLQueryList()
        {
            // Each non-empty form field adds one entry to the list. A field that is missing or
            // empty adds nothing, so a blank form gives only the account restriction for
            // non-admins and no filters at all for admins.
            List<calrivan.tools.SQLQuery> list = new List<calrivan.tools.SQLQuery>();
            string str = base.GetRequestFormValue("hidChoose");// 合并或者拆分
            string str2 = base.GetRequestFormValue("txtSearchKey");//搜索关键字
            string str3 = base.GetRequestFormValue("txtDateBegin").Trim();//起始时间
            string str4 = base.GetRequestFormValue("txtDateEnd").Trim();//截止时间
            string requestFormValue = base.GetRequestFormValue("OrderIds");// 订单Ids类型
            if (!string.IsNullOrEmpty(str4))
            {
                // Makes the end date inclusive: a bare date becomes that date at 23:59:59, so
                // every "<=" comparison below covers the whole final day.
                str4 += " 23:59:59";
            }

            //to query by: multiple accounts
            string hidApiAccountItems = base.GetRequestFormValue("hidApiAccountItems");// multiple accounts
            if (!string.IsNullOrEmpty(hidApiAccountItems))
            {
                // Trim(',') drops leading and trailing commas before splitting. For example,
                // ",a,b," gives ["a","b"] and the clause "in ('{0}','{1}')". An empty item between
                // two commas still becomes a value.
                string[] tempArry = hidApiAccountItems.Trim(',').Split(',');
                string[] SQLParms = tempArry.Select((s, i) => "'{" + i + "}'").ToArray();
                list.Add(new SQLQuery("ErpOrder.UserHashCode in (" + string.Join(",", SQLParms) + ")", tempArry));
            }
            // fetch orders belong to the current user
            {
                // The account restriction is added alongside any chosen accounts, so a non-admin
                // cannot widen the result beyond their own accounts by posting other hash codes.
                if (!base.UserState.User.IsAdmin)
                {
                    List<ErpApiUser> myAccountList = ApiUserBiz.GetCurrentApiUserList(base.UserState);
                    if (myAccountList.Count > 0)
                    {
                        string[] strArray = myAccountList.Select<ErpApiUser, string>(a => a.UserHashCode.ToString()).ToArray<string>();
                        string[] vals = strArray.Select((s, i) => "'{" + i + "}'").ToArray();
                        list.Add(new SQLQuery("ErpOrder.UserHashCode in (" + string.Join(",", vals) + ")", strArray));
                    }
                    else
                    {
                        //kill if current user has no accounts, return nothing
                        list.Add(new SQLQuery("ErpOrder.UserHashCode ='0'", null));
                    }
                }
            }

            //query by sales channel
            string saleType = base.GetRequestFormValue("hidUserForms");//销售渠道
            if (!string.IsNullOrEmpty(saleType))
            {
                // "0" stands for all channels and adds no filter.
                if (saleType != "0")
                {
                    list.Add(new SQLQuery("ErpOrder.RelationType='{0}'", new string[] { saleType }));
                }
            }


            //query by: order status 
            string ordeStatusList = base.GetRequestFormValue("hidOrderStatusCodes");//订单状态 
            if (!string.IsNullOrEmpty(ordeStatusList))
            {
                string[] tempArry = ordeStatusList.Trim(',').Split(',');
                string[] SQLParms = tempArry.Select((s, i) => "'{" + i + "}'").ToArray();
                list.Add(new SQLQuery("ErpOrder.StatusCode in (" + string.Join(",", SQLParms) + ")", tempArry));
            }

            //query by payment status
            string paymentCodes = base.GetRequestFormValue("hidPaymentCodes");//付款状态
            if (!string.IsNullOrEmpty(paymentCodes))
            {
                string[] tempArry = paymentCodes.Trim(',').Split(',');
                string[] SQLParms = tempArry.Select((s, i) => "'{" + i + "}'").ToArray();
                list.Add(new SQLQuery("ErpOrder.PaymentStatus in (" + string.Join(",", SQLParms) + ")", tempArry));
            }


            string requestItem = base.GetRequestFormValue("hidRemarksAndMessage");//备注和消息
            // Any non-empty value turns this on: it keeps orders with a detail line that has a
            // memo, or whose RelationId appears as a message group key.
            if (!string.IsNullOrEmpty(requestItem))
            {
                list.Add(new SQLQuery("(ErpOrder.OrderId IN(SELECT OrderId FROM ErpOrderDetail WHERE LEN(Memo)>0) OR ErpOrder.RelationId IN(SELECT GroupKey FROM ErpMessageGroup))", new string[0]));
            }
            string countrys = base.GetRequestFormValue("hidCountrys");
            //订单国家
            if (!string.IsNullOrEmpty(countrys) && ((countrys != "Other")))
            {

                list.Add(new SQLQuery("HgCountry.Name='{0}'", new string[] { countrys }));
            }
            else if(countrys == "Other")
            {
                // "Other" keeps orders whose country is none of the seven names listed here.
                list.Add(new SQLQuery("HgCountry.Name not in('美国','澳大利亚','英国','法国','德国','日本','俄罗斯')", new string[0]));
            }
            //配货状态
            string packageStatus = base.GetRequestFormValue("hidPackageStatus");
            if (!string.IsNullOrEmpty(packageStatus))
            {
                list.Add(new SQLQuery("ErpDelivery.PackageStatus='{0}'", new string[] { packageStatus }));
            }

            //物流方式
            string logisticModeId = base.GetRequestFormValue("hidLogisticMode");
            int logisticModeValue;
            // Only a value that parses as an integer adds the filter, e.g. "12" gives
            // LogisticModeId=12; an empty or non-numeric value means no filter. The original
            // string, not the parsed number, is passed as the value.
            if (int.TryParse(logisticModeId, out logisticModeValue))
            {
                list.Add(new SQLQuery("ErpLogisticMode.LogisticModeId={0}", new string[] { logisticModeId }));
            }

            //商品备货仓库
            string storeId = base.GetRequestFormValue("hidStore");
            int storeValue;
            if (int.TryParse(storeId, out storeValue))
            {
                list.Add(new SQLQuery("ErpDelivery.StoreId={0}", new string[] { storeId }));
            }

            //SKUs数
            string hidSkus = base.GetRequestFormValue("hidSkus");
            if (!string.IsNullOrEmpty(hidSkus))
            {
                // "1" keeps orders with more than one detail row; any other non-empty value keeps
                // orders with exactly one.
                if (hidSkus == "1")//多个产品
                {
                    list.Add(new SQLQuery("ErpOrder.orderId IN(SELECT OrderId FROM ErpOrderDetail group by  OrderId having COUNT(OrderId)>1)", new string[0]));
                }
                else//单个产品
                {
                    list.Add(new SQLQuery("ErpOrder.orderId IN(SELECT OrderId FROM ErpOrderDetail group by  OrderId having COUNT(OrderId)=1)", new string[0]));
                }
            }


            // hidChoose selects which single search applies to the keyword or date fields; an
            // unknown or empty choice uses neither.
            if (str == "OrderNO")//按订单号搜索
            {
                if (!string.IsNullOrEmpty(str2))
                {
                    string[] tempArry = str2.Trim(',').Split(',');
                    int arrayStrCount = tempArry.Length;
                    // A single order number is matched as a substring with LIKE; several
                    // comma-separated numbers are matched exactly. For example, "A1,B2" gives
                    // "in('{0}','{1}')".
                    if (arrayStrCount == 1)
                    {
                        list.Add(new SQLQuery("( OrderNo like '%{0}%')", tempArry));
                    }
                    else
                    {
                        string[] SQLParms = tempArry.Select((s, i) => "'{" + i + "}'").ToArray();
                        list.Add(new SQLQuery("( OrderNo in(" + string.Join(",", SQLParms) + "))", tempArry));
                    }
                }
            }
            else if (str == "Contact")//按收件人搜索
            {
                if (!string.IsNullOrEmpty(str2))
                {
                    list.Add(new SQLQuery("(Contact LIKE '%{0}%')", new string[] { str2 }));
                }
            }
            else if (str == "OrderDate")//按订单时间搜索
            {
                // Both dates give a range, only one gives an open bound, and neither adds nothing.
                // The end date already carries 23:59:59 from above.
                if (!string.IsNullOrEmpty(str3) && !string.IsNullOrEmpty(str4))
                {
                    list.Add(new SQLQuery(" (OrderTime>='{0}' AND OrderTime<='{1}')", new string[] { str3, str4 }));
                }
                else if (!string.IsNullOrEmpty(str3) && string.IsNullOrEmpty(str4))
                {
                    list.Add(new SQLQuery(" OrderTime>='{0}'", new string[] { str3 }));
                }
                else if (string.IsNullOrEmpty(str3) && !string.IsNullOrEmpty(str4))
                {
                    list.Add(new SQLQuery(" OrderTime<='{0}'", new string[] { str4 }));
                }
            }
            else if (str == "DeliveryDate")//按“配货时间”搜索
            {
                if (!string.IsNullOrEmpty(str3) && !string.IsNullOrEmpty(str4))
                {
                    list.Add(new SQLQuery("(ErpDelivery.DeliveryDate>='{0}' AND ErpDelivery.DeliveryDate<='{1}')", new string[] { str3, str4 }));
                }
                else if (!string.IsNullOrEmpty(str3) && string.IsNullOrEmpty(str4))
                {
                    list.Add(new SQLQuery("ErpDelivery.DeliveryDate>='{0}'", new string[] { str3 }));
                }
                else if (string.IsNullOrEmpty(str3) && !string.IsNullOrEmpty(str4))
                {
                    list.Add(new SQLQuery("ErpDelivery.DeliveryDate<='{0}'", new string[] { str4 }));
                }
            }
            else if (str == "PaymentDate")//按“付款时间”搜索
            {
                if (!string.IsNullOrEmpty(str3) && !string.IsNullOrEmpty(str4))
                {
                    // The payment-time search compares against OrderColumn8.
                    list.Add(new SQLQuery(" (dbo.ErpOrder.OrderColumn8>='{0}' AND dbo.ErpOrder.OrderColumn8<='{1}')", new string[] { str3, str4 }));
                }
                else if (!string.IsNullOrEmpty(str3) && string.IsNullOrEmpty(str4))
                {
                    list.Add(new SQLQuery("dbo.ErpOrder.OrderColumn8>='{0}'", new string[] { str3 }));
                }
                else if (string.IsNullOrEmpty(str3) && !string.IsNullOrEmpty(str4))
                {
                    list.Add(new SQLQuery("dbo.ErpOrder.OrderColumn8<='{0}'", new string[] { str4 }));
                }
            }
            else if (str == "TrackingNum")//按"跟踪号"搜索
            {
                if (!string.IsNullOrEmpty(str2))
                {
                    string[] tempArry = str2.Trim(',').Split(',');
                    int arrayStrCount = tempArry.Length;
                    if (arrayStrCount == 1)
                    {
                        // Same rule as order numbers: one tracking number is a substring match,
                        // several are an exact IN list.
                        list.Add(new SQLQuery("( ErpDelivery.LogisticTransitNo like '%{0}%')", tempArry));
                    }
                    else
                    {
                        string[] SQLParms = tempArry.Select((s, i) => "'{" + i + "}'").ToArray();
                        list.Add(new SQLQuery("( ErpDelivery.LogisticTransitNo in(" + string.Join(",", SQLParms) + "))", tempArry));
                    }
                }
            }


            // The SKU search is a substring match on detail rows, so an order is returned if any
            // of its lines matches.
            if (!string.IsNullOrEmpty(str) && (str == "ProductSKU"))//按“商品SKU”搜索
            {
                list.Add(new SQLQuery(" ErpOrder.OrderId IN(SELECT DISTINCT(OrderId) FROM ErpOrderDetail WHERE ErpOrderDetail.SKU like '%{0}%')", new string[] { str2 }));
            }
            //按订单号搜索
            if (!string.IsNullOrEmpty(requestFormValue))
            {
                // Explicit order IDs are added regardless of hidChoose, so they narrow whatever
                // other filters are set.
                string[] tempArry = requestFormValue.Trim(',').Split(',');
                string[] SQLParms = tempArry.Select((s, i) => "'{" + i + "}'").ToArray();
                list.Add(new SQLQuery("ErpOrder.OrderId in (" + string.Join(",", SQLParms) + ")", tempArry));
            }

            //物流跟踪号状态
            string requestItem3 = base.GetRequestFormValue("hidTrackNum");
            if (!string.IsNullOrEmpty(requestItem3))
            {
                // "0" keeps deliveries with no tracking number (null or empty); any other
                // non-empty value keeps those with one.
                if (requestItem3 != "0")
                {
                    list.Add(new SQLQuery("len(ErpDelivery.LogisticTransitNo)>0", new string[0]));
                }
                else
                {
                    list.Add(new SQLQuery("len(ISNULL(LogisticTransitNo,''))=0", new string[0]));
                }
            }


            //订单标记
            string requestMarks = base.GetRequestFormValue("hidMark");
            int markValue;
            // Only an integer mark ID adds the filter, keeping orders linked to that mark in the
            // 'Order' mark group.
            if (int.TryParse(requestMarks, out markValue))
            {
                list.Add(new SQLQuery(@"ErpOrder.OrderId IN (SELECT RelationId FROM HgMarkRelation WHERE MarkGroup='Order' AND MarkId={0})", new string[] { requestMarks }));
            }

            return list;
        }

        /// <summary>
        /// Edit treats a missing ID or 0 as a new order and gives it the next OrderNo from
        /// ColumnBiz. Otherwise it loads the stored order. The offline-account dropdown lists only
        /// the user's accounts whose UserFrom is "Offline": each item's value is ApiUserId and its
        /// text is UserFrom-UserName.
        /// </summary>
        [HttpGet]
        public ActionResult Edit(int? id)
        {
            FileHelper.DeleteAllTempFiles("Order", base.UserState.User.UserId);
            ErpOrder order = new ErpOrder();
            if (!id.HasValue || id.Value == 0)//新增订单
            {
                order.OrderNo = ColumnBiz.GetNextColumnCodeValue("ErpOrder", "OrderNo");
            }
            else
            {
                order = SyncOrderBiz.GetErpOrderById(id.Value);
            }

            //线下账号列表
            List<SelectListItem> apiUserList = new List<SelectListItem>();
            foreach (ErpApiUser user in ApiUserBiz.GetCurrentApiUserList(base.UserState).Where(s => s.UserFrom == "Offline"))
            {
                SelectListItem item = new SelectListItem
                {
                    Value = user.ApiUserId.ToString(),
                    Text = user.UserFrom.ToString() + "-" + user.UserName.ToString()
                };
                apiUserList.Add(item);
            }
            this.ViewBag.ApiUserList = apiUserList;

            return View(order);
        }
    }
}
