/*
 * Builds order-receipt search filters from posted form fields and provides JSON actions to
 * re-deliver orders in bulk, extend buyer acceptance time, and start an order sync, plus a view
 * action that groups the user's accounts by platform. GetOrderReceiptQueryList only collects
 * SQLQuery conditions, each a template with {n} placeholders plus its arguments, and returns them
 * without running anything. The JSON actions read form values or parameters, call OrderBiz or
 * SyncOrderBiz once per order or account, and merge the per-item outcomes into one message.
 * ApiUserBiz with UserState decides which account hash codes a non-admin's search may cover.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;

using calrivan.model.framework;
using calrivan.model.erp;

using calrivan.tools;
using Newtonsoft.Json;
using calrivan.entity.erp;
using calrivan.entity.framework;

namespace calrivan.ui.erp
{
    public partial class OrderController : calrivan.model.framework.BaseController
    {

        /// <summary>
        /// 返回订单查询数据结果
        /// </summary>
        /// <returns></returns>
        private List<SQLQuery> GetOrderReceiptQueryList()
        {

            List<SQLQuery> queryList = new List<SQLQuery>();
            string keyName = GetRequestFormValue("hidChoose");
            string searchKey = GetRequestFormValue("txtSearchKey");//搜索输入的值
            string dateBegin = GetRequestFormValue("txtDateBegin").Trim();
            string dateEnd = GetRequestFormValue("txtDateEnd").Trim();
            // A posted end day D becomes "D 23:59:59", so the <= comparisons below include rows
            // from the whole of that day.
            if (!string.IsNullOrEmpty(dateEnd)) dateEnd += " 23:59:59";
            string country = GetRequestFormValue("hidCountrys");
            // An empty country adds no filter, "Other" excludes the seven fixed names, and any
            // other value must match HgCountry.Name exactly.
            if (!string.IsNullOrEmpty(country) && country != "Other")
            {
                queryList.Add(new SQLQuery("HgCountry.Name='{0}'", country));
            }
            else if (country == "Other")
            {
                queryList.Add(new SQLQuery("HgCountry.Name not in('美国','澳大利亚','英国','法国','德国','日本','俄罗斯')"));
            }
            string logisticMode = GetRequestFormValue("hidLogisticMode");
            if (!string.IsNullOrEmpty(logisticMode))
            {
                queryList.Add(new SQLQuery("ErpLogisticMode.LogisticModeId={0}", logisticMode));
            }
            string packageStatus = GetRequestFormValue("hidPackageStatus");
            if (!string.IsNullOrEmpty(packageStatus))
            {
                queryList.Add(new SQLQuery("ErpDelivery.PackageStatus='{0}'", packageStatus));
            }
            string store = GetRequestFormValue("hidStore");
            if (!string.IsNullOrEmpty(store))
            {
                queryList.Add(new SQLQuery("ErpDelivery.StoreId={0}", store));
            }
            if (keyName == "OrderNO")//订单号
            {
                if (!string.IsNullOrEmpty(searchKey))
                {
                    // Leading and trailing commas are trimmed before splitting, so "A,B," gives
                    // ["A","B"]; one value is matched as a substring with LIKE, several are
                    // matched exactly with IN.
                    string[] ordernos = searchKey.Trim(',').Split(',');

                    var linqLength = ordernos.Length;
                    if (linqLength == 1)
                    {
                        queryList.Add(new SQLQuery("( OrderNo like '%{0}%')", ordernos));
                    }
                    else
                    {
                        // Builds one quoted placeholder per value, so three order numbers give
                        // "'{0}','{1}','{2}'" and each element fills its own argument index.
                        var ordernoArray = ordernos.Select((s, i) => "'{" + i + "}'").ToArray();
                        queryList.Add(new SQLQuery("( OrderNo in(" + string.Join(",", ordernoArray) + "))", ordernos));

                    }
                }
            }

            var sku = GetRequestFormValue("hidSkus");
            if (!string.IsNullOrEmpty(sku))
            {

                // "1" keeps orders with more than one ErpOrderDetail row; any other non-empty
                // value keeps orders with exactly one row.
                if (sku == "1")
                {
                    queryList.Add(new SQLQuery("ErpOrder.orderId IN(SELECT OrderId FROM ErpOrderDetail group by  OrderId having COUNT(OrderId)>1)"));
                }
                else
                {
                    queryList.Add(new SQLQuery("ErpOrder.orderId IN(SELECT OrderId FROM ErpOrderDetail group by  OrderId having COUNT(OrderId)=1)"));
                }
            }

            // keyName selects which single search applies; searchKey is used only by OrderNO,
            // Contact, TrackingNum and LogisticNo, and the date fields only by DeliveryDate and
            // PrintTime.
            if (keyName == "Contact")//收货人
            {
                if (!string.IsNullOrEmpty(searchKey))
                {
                    queryList.Add(new SQLQuery("(Contact LIKE '%{0}%')", searchKey));
                }
            }
            else if (keyName == "TrackingNum")//物流跟踪号
            {

                if (!string.IsNullOrEmpty(searchKey))
                {
                    // Same comma handling as the order-number search: one tracking number uses
                    // LIKE, several use an exact IN list.
                    string[] ordernos = searchKey.Trim(',').Split(',');

                    var linqLength = ordernos.Length;
                    if (linqLength == 1)
                    {
                        queryList.Add(new SQLQuery("( ErpDelivery.LogisticTransitNo like '%{0}%')", ordernos));
                    }
                    else
                    {
                        var ordernoArray = ordernos.Select((s, i) => "'{" + i + "}'").ToArray();
                        queryList.Add(new SQLQuery("( ErpDelivery.LogisticTransitNo in(" + string.Join(",", ordernoArray) + "))", ordernos));

                    }
                }
            }
            else if (keyName == "DeliveryDate")//发货时间
            {
                // Both bounds give a closed range, one bound gives a one-sided condition, and no
                // bounds add nothing.
                if (!string.IsNullOrEmpty(dateBegin) && !string.IsNullOrEmpty(dateEnd))
                {
                    queryList.Add(new SQLQuery("(ErpDelivery.DeliveryDate>='{0}' AND ErpDelivery.DeliveryDate<='{1}')", dateBegin, dateEnd));
                }
                else if (!string.IsNullOrEmpty(dateBegin) && string.IsNullOrEmpty(dateEnd))
                {
                    queryList.Add(new SQLQuery("ErpDelivery.DeliveryDate>='{0}'", dateBegin));
                }
                else if (string.IsNullOrEmpty(dateBegin) && !string.IsNullOrEmpty(dateEnd))
                {
                    queryList.Add(new SQLQuery("ErpDelivery.DeliveryDate<='{0}'", dateEnd));
                }
            }
            else if (keyName == "PrintTime")//仓库打印时间
            {
                if (!string.IsNullOrEmpty(dateBegin) && !string.IsNullOrEmpty(dateEnd))
                {
                    queryList.Add(new SQLQuery("(ErpOrder.PrintTime>='{0}' AND ErpOrder.PrintTime<='{1}')", dateBegin, dateEnd));
                }
                else if (!string.IsNullOrEmpty(dateBegin) && string.IsNullOrEmpty(dateEnd))
                {
                    queryList.Add(new SQLQuery("ErpOrder.PrintTime>='{0}'", dateBegin));
                }
                else if (string.IsNullOrEmpty(dateBegin) && !string.IsNullOrEmpty(dateEnd))
                {
                    queryList.Add(new SQLQuery("ErpOrder.PrintTime<='{0}'", dateEnd));
                }
            }
            else if (keyName == "LogisticNo")//物流号
            {
                if (!string.IsNullOrEmpty(searchKey))
                {
                    queryList.Add(new SQLQuery("(ErpDelivery.LogisticNo like  '%{0}%')", searchKey));
                }
            }

            // Accounts picked on the form go through FilterOwnedHashCodes before use, so the
            // condition holds only the hash codes that call returns for this user.
            var useingIds = GetRequestFormValue("hidApiAccountItems");
            if (!string.IsNullOrEmpty(useingIds))
            {
                var arrayIds = useingIds.Trim(',').Split(',');
                arrayIds = ApiUserBiz.FilterOwnedHashCodes(UserState, arrayIds);
                var idArray = arrayIds.Select((s, i) => "'{" + i + "}'").ToArray();
                queryList.Add(new SQLQuery("ErpOrder.UserHashCode in (" + string.Join(",", idArray) + ")", arrayIds));

            }
            else
            {
                // With nothing picked, admins get no account filter, while non-admins are limited
                // to their own API accounts.
                if (!UserState.User.IsAdmin)
                {
                    List<ErpApiUser> apiUserList = ApiUserBiz.GetCurrentApiUserList(UserState);
                    if (apiUserList.Count > 0)
                    {
                        string[] arrayIds = apiUserList.Select(a => a.UserHashCode.ToString()).ToArray();
                        var idArray = arrayIds.Select((s, i) => "'{" + i + "}'").ToArray();
                        queryList.Add(new SQLQuery("ErpOrder.UserHashCode in (" + string.Join(",", idArray) + ")", arrayIds));
                    }
                    else
                    {
                        // A non-admin without accounts still gets an account condition, the
                        // literal '0', so the account filter is never left out for them.
                        queryList.Add(new SQLQuery("ErpOrder.UserHashCode ='0'", null));
                    }
                }
            }
            var userForms = GetRequestFormValue("hidUserForms");
            if (!string.IsNullOrEmpty(userForms))
            {
                // "0" means all relation types and adds no filter.
                if (userForms != "0")
                {
                    queryList.Add(new SQLQuery("ErpOrder.RelationType='{0}'", userForms));
                }
            }


            var remarksAndMessage = GetRequestFormValue("hidRemarksAndMessage");
            // Any non-empty value keeps orders that have a detail row with a non-empty Memo or
            // whose RelationId appears as an ErpMessageGroup key.
            if (!string.IsNullOrEmpty(remarksAndMessage)) queryList.Add(new SQLQuery("(ErpOrder.OrderId IN(SELECT OrderId FROM ErpOrderDetail WHERE LEN(Memo)>0) OR ErpOrder.RelationId IN(SELECT GroupKey FROM ErpMessageGroup))"));

            var isPrint = GetRequestFormValue("hidIsPrint");
            if (!string.IsNullOrEmpty(isPrint))
            {
                // The value goes into the template unquoted, so it has to be a value the IsPrint
                // column can compare directly.
                queryList.Add(new SQLQuery("ErpOrder.IsPrint={0}", isPrint));
            }
            var isPrintDeclare = GetRequestFormValue("hidIsPrintDeclare");
            if (!string.IsNullOrEmpty(isPrintDeclare))
            {
                queryList.Add(new SQLQuery("ErpOrder.IsPrintDeclare={0}", isPrintDeclare));
            }
            var mark = GetRequestFormValue("hidMark");
            if (!string.IsNullOrEmpty(mark))
            {
                // Keeps orders linked to the given mark through HgMarkRelation rows in the 'Order'
                // mark group.
                queryList.Add(new SQLQuery("ErpOrder.OrderId IN (SELECT RelationId FROM HgMarkRelation WHERE MarkGroup='Order' AND MarkId={0})", mark));


            }
            return queryList;

        }

    

        /// <summary>
        /// 订单批量重新发货
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public JsonResult ReVirtualDeliver()
        {
            // Each order is re-delivered on its own, so one failure does not stop the rest;
            // failures are counted in n and their messages are joined into one result.
            OperateResult result = new OperateResult();
            try
            {
                // Expects a JSON array of ErpOrder objects, of which only OrderId is read.
                string jsonData = GetRequestFormValue("orderList");
                if (string.IsNullOrEmpty(jsonData))
                {
                    result.HasError = true;
                    result.Message = "数据丢失,请重新操作.";
                    return Json(result);
                }
                
                List<ErpOrder> list = JsonConvert.DeserializeObject<List<ErpOrder>>(jsonData);
                StringBuilder str = new StringBuilder();
                int n = 0;
                foreach (var o in list)
                {
                    OperateResult ok_result = new OperateResult();
                    // The instance created on the line above is replaced at once by the result of
                    // this call.
                    ok_result = OrderBiz.ReVirtualDeliver(o.OrderId, UserState);

                    if (ok_result.HasError)
                    {
                        n++;
                        str.Append(ok_result.Message);
                    }
                }
                // With 5 orders and 2 failures, Message reads "3个订单重新发货成功.<br/>" followed by
                // "2个订单重新发货失败.<br/>" and the two error messages, and HasError is set; if every
                // order succeeds, no failure part is added.
                if (list.Count - n > 0)
                    result.Message = string.Format("{0}个订单重新发货成功.<br/>", (list.Count - n));

                if (n > 0)
                {
                    result.HasError = true;
                    result.Message += string.Format("{0}个订单重新发货失败.<br/>{1}", n, str.ToString());
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a JSON deserialization error, is returned as an error
                // result rather than thrown.
                result = ex.ToOperateResult();
            }
            return Json(result);
        }

        /// <summary>
        /// 批量延长收货时间
        /// </summary>
        /// <param name="orderIds"></param>
        /// <param name="day"></param>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "OrderReceipt")]
        public JsonResult SendExtendsBuyerAcceptGoodsTime(string orderIds, string day)
        {
            StringBuilder str = new StringBuilder();
            // A missing ID list or day count returns a plain string, not an OperateResult.
            if (string.IsNullOrEmpty(orderIds) || string.IsNullOrEmpty(day))
            {
                return Json("数据丢失,请重新操作.");
            }
            else
            {
                // Each comma-separated ID is extended separately, and every result message is
                // appended whether it succeeded or failed, each ending in "<br/>" and a newline.
                var arr = orderIds.Split(',');
                foreach (string id in arr)
                {
                    var result = OrderBiz.ExtendsBuyerAcceptGoodsTime(id, day);
                    str.AppendLine(result.Message + "<br/>");
                   
                }
            }
            return Json(str.ToString());
        }

        /// <summary>
        /// 同步订单
        /// </summary>
        /// <returns></returns>
        public ActionResult OrderSync()
        {
            /*
             * 2015-03-02修改需求 只显示线上
             */
            var list = ApiUserBiz.GetCurrentApiUserList(UserState);
            // The non-Offline list holds every account whose UserFrom is not "Offline", so it
            // overlaps the per-platform lists; the comparisons are case-sensitive, as in "DHgate".
            var apiUserListNotOffline = list.Where(s => s.UserFrom != "Offline").ToList(); 
            var apiUserListAliexpress = list.Where(s => s.UserFrom == "Aliexpress").ToList(); 
            var apiUserListEbay = list.Where(s => s.UserFrom == "Ebay").ToList();
            var apiUserListAmazon = list.Where(s => s.UserFrom == "Amazon").ToList();
            var apiUserListWish = list.Where(s => s.UserFrom == "Wish").ToList();
            var apiUserListDhGate = list.Where(s => s.UserFrom == "DHgate").ToList();
            ViewBag.AccountListNotOffline = apiUserListNotOffline;
            ViewBag.AccountListAliexpress = apiUserListAliexpress;

            ViewBag.AccountListEbay = apiUserListEbay;
            ViewBag.AccountListAmazon = apiUserListAmazon;
            ViewBag.AccountListWish = apiUserListWish;
            ViewBag.AccountListDHgate = apiUserListDhGate;
            return View();
        }

        /// <summary>
        /// 同步订单直接提交
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public JsonResult LoadOrder()
        {
            OperateResult result = new OperateResult();

            // A syncType of "change" syncs one account's latest orders; any other value syncs by
            // platform, account, status and time window.
            string orderSyncType = GetRequestFormValue("syncType");
            string platForm = GetRequestFormValue("platForm");//订单平台
            int apiUserId = ConvertUtil.ToInt(GetRequestFormValue("apiUserId"), 0);
            string apiUserName = GetRequestFormValue("apiUserName");
            string orderStatus = GetRequestFormValue("status");//订单状态
            // syncOrderTime is a day count and must be a numeric string, since Convert.ToInt32
            // throws on other text.
            int timerRange = Convert.ToInt32(GetRequestFormValue("syncOrderTime"));

            using (var db = new EntityErpContainer())
            {
                if (orderSyncType == "change")//按照账号同步订单
                {
                    // Find returns null when no ErpApiUser has this ID, and that null is passed on
                    // to GetLatestOrderList.
                    ErpApiUser apiUser = db.ErpApiUser.Find(apiUserId);
                    result = SyncOrderBiz.GetLatestOrderList(apiUser, platForm);

                }
                else
                {
                    // The window starts at midnight timerRange days ago and ends now; with
                    // syncOrderTime 3 it starts at the beginning of the day three days back.
                    result = SyncOrderBiz.SyncOrderList(platForm, apiUserId, orderStatus, DateTime.Today.AddDays(-timerRange), DateTime.Now);
                }
            }
            if (String.IsNullOrEmpty(result.Message)) result.Message = "";
            // A missing SyncOrderCount counts as 0, so the prefix is added unless a negative count
            // was stored; a count of 12 gives "共同步12个订单." followed by the existing message.
            int syncOrderCount = result.GetIntValue("SyncOrderCount", 0);
            if (syncOrderCount >= 0) result.Message = "共同步" + syncOrderCount + "个订单." + result.Message;
            return Json(result);
        }
    }
}
