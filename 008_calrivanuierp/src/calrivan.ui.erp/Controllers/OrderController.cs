/*
 * Serves the order allocation page and its actions. OrderAccording builds a list of SQLQuery
 * conditions and fetches one page of orders through OrderBiz. On a plain GET the conditions are
 * only the user's account restriction. On a POST they come from GetOrderAccordingQueryList, which
 * reads the hidden form fields. Fixed conditions are then added: status 2, one of three order
 * marks, and not abandoned. Detail rows and mark relations for the page's orders are loaded in
 * bulk and passed to the view through ViewBag. The three JSON actions each deserialize a posted
 * order list and hand it, with UserState, to an OrderBiz method.
 */
using calrivan.model.erp;
using calrivan.tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using calrivan.entity.erp;
using calrivan.entity.framework;
using calrivan.model.framework;
using Newtonsoft.Json;

namespace calrivan.ui.erp
{
    public partial class OrderController : BaseController
    {
        System.Web.HttpContext context; 
        /// <summary>
        /// On GET, non-admins are limited to the hash codes of their own API accounts, and
        /// ViewBag.AccountList is filled. On POST that list is not set, and the filter comes from
        /// the form, where a posted account list replaces the default restriction.
        /// </summary>
        public ActionResult OrderAccording(int pageIndex = 1, int pageSize = 20)
        {

            #region 检索条件

            List<calrivan.tools.SQLQuery> queryListj = null;
            if (Request.HttpMethod == "POST")
            {
                queryListj = GetOrderAccordingQueryList();
            }
            else
            {
                queryListj = new List<calrivan.tools.SQLQuery>();
                List<ErpApiUser> accounts = ApiUserBiz.GetCurrentApiUserList(UserState);
                ViewBag.AccountList = accounts;
                if (!UserState.User.IsAdmin)
                {
                    if (accounts.Count > 0)
                    {
                        string[] userHashCodes = accounts.Select(a => a.UserHashCode.ToString()).ToArray();
                        // Builds one quoted placeholder per account, matched by index to
                        // userHashCodes. For example, three accounts give "'{0}','{1}','{2}'".
                        string[] userHashNames = userHashCodes.Select((s, i) => ("'{" + i.ToString() + "}'")).ToArray();
                        queryListj.Add(new calrivan.tools.SQLQuery("ErpOrder.UserHashCode in (" + string.Join(",", userHashNames) + ")", userHashCodes));
                    }
                    else
                    {
                        // A non-admin with no accounts gets a condition that only matches orders
                        // whose hash code is '0'.
                        queryListj.Add(new calrivan.tools.SQLQuery("ErpOrder.UserHashCode ='0'", null));
                    }
                }
            }
            // These conditions are added on both GET and POST, so the status, mark and abandoned
            // rules apply to every listing.
            queryListj.Add(new calrivan.tools.SQLQuery(" ErpOrder.StatusCode={0}", new string[] { "2" }));
            string hidSystemMark = GetRequestFormValue("hidSystemMark");
            // An empty or unknown hidSystemMark falls to the default branch, which accepts any of
            // the three marks.
            switch (hidSystemMark)
            {
                case "CombinPackage":
                    queryListj.Add(new calrivan.tools.SQLQuery(" ErpOrder.OrderMark='{0}'", new string[1] { "CombinPackage" }));
                    break;
                case "SplitPackage":
                    queryListj.Add(new calrivan.tools.SQLQuery(" ErpOrder.OrderMark='{0}'", new string[1] { "SplitPackage" }));
                    break;
                default:
                    queryListj.Add(new calrivan.tools.SQLQuery(" (ErpOrder.OrderMark='{0}' OR ErpOrder.OrderMark='{1}' OR ErpOrder.OrderMark='{2}')", new string[3] { "CombinPackage", "Normal", "SplitPackage" }));
                    break;
            }

            queryListj.Add(new calrivan.tools.SQLQuery(" ErpOrder.IsAbandoned={0}", new string[1] { "0" }));
            #endregion
            #region  排序

            string sortj = string.Empty;
            string hidSortj = GetRequestFormValue("hidSort");

            string hidSortTypej = GetRequestFormValue("hidSortType");
            // The direction is kept only if it is ASC or DESC, in any case. Otherwise it is
            // blanked, so the query's default order applies.
            if (!string.Equals(hidSortTypej, "ASC", StringComparison.OrdinalIgnoreCase) && !string.Equals(hidSortTypej, "DESC", StringComparison.OrdinalIgnoreCase))
                hidSortTypej = string.Empty;
            // The column must be letters, digits, dots or underscores. For example,
            // "ErpOrder.OrderId" with "desc" gives "ErpOrder.OrderId desc", while "Id;x" is
            // rejected and leaves sortj empty. An accepted column with no valid direction keeps a
            // trailing space.
            if (!string.IsNullOrEmpty(hidSortj) && hidSortj.All(ch => char.IsLetterOrDigit(ch) || ch == '.' || ch == '_'))
                sortj = hidSortj + " " + hidSortTypej;
            #endregion
            var listj = OrderBiz.GetOrderTableList(queryListj, pageIndex, pageSize, sortj, "");
            // The ids are gathered twice, as an array for the detail lookup and as a string with a
            // trailing comma for the mark lookup. For example, orders 5 and 9 give "5,9,".
            int[] orderIds = new int[listj.Count];
            string ids = string.Empty;
            int cj = 0;
            foreach (var item in listj)
            {
                orderIds[cj++] = item.OrderId;
                ids += item.OrderId + ",";
            }
            Dictionary<int, List<OrderViewDetailEntity>> detailByOrderId = new Dictionary<int, List<OrderViewDetailEntity>>();
            // Details for the whole page come from one call and are grouped in memory. Every order
            // on the page gets a key, with an empty list if it has no rows.
            List<OrderViewDetailEntity> detailList = SyncOrderBiz.GetOrderDetailViewByOrderId(orderIds, ""); //根据订单明细得出每个订单所含的SKu数目
            for (int i = 0; i < orderIds.Length; i++)
            {
                detailByOrderId[orderIds[i]] = detailList.Where(obj => obj.OrderId == orderIds[i]).ToList();
            }

            List<MarkRelationViewEntity> lisResult = new List<MarkRelationViewEntity>();
            // An empty page skips the mark lookup, and the view gets an empty list instead.
            if (!String.IsNullOrEmpty(ids))
                lisResult = MarkRelationBiz.GetRelationMarkByRelationIds("Order", ids);
            ViewBag.MarkRelationList = lisResult;
            ViewBag.OrderDetailList = detailByOrderId;
            GetSaleType();
            // Ajax requests get only the partial, so the list can be refreshed without reloading
            // the page.
            if (Request.IsAjaxRequest())
                return PartialView("_OrderAccording", listj);
            else
                return View(listj);
        }

        /// <summary>
        /// Each form field adds at most one condition, and an empty field adds none. The conditions
        /// are returned unjoined, for OrderAccording to combine with its fixed ones.
        /// </summary>
        private List<calrivan.tools.SQLQuery> GetOrderAccordingQueryList()
        {
            List<calrivan.tools.SQLQuery> searchList = new List<calrivan.tools.SQLQuery>();
            string hidChoose = GetRequestFormValue("hidChoose");
            string txtSearchKey = GetRequestFormValue("txtSearchKey");
            if (hidChoose == "OrderNO") //平台单号
            {
                if (!string.IsNullOrEmpty(txtSearchKey))
                {
                    //根据平台单号查订单
                    string[] items = txtSearchKey.Trim(',').Split(',');
                    // Leading and trailing commas are trimmed first. A single number is matched as
                    // a substring with LIKE. Several are matched exactly with IN, so "A1,B2"
                    // becomes IN('{0}','{1}').
                    if (items.Length == 1)
                    {
                        searchList.Add(new calrivan.tools.SQLQuery("( OrderNo like '%{0}%')", items));
                    }
                    else
                    {
                        string[] itemPars = items.Select((s, i) => ("'{" + i.ToString() + "}'")).ToArray();
                        searchList.Add(new calrivan.tools.SQLQuery("( OrderNo in(" + string.Join(",", itemPars) + "))", items));
                    }
                }
            }
            else if (hidChoose == "Contact")
            {
                if (!string.IsNullOrEmpty(txtSearchKey))
                {
                    searchList.Add(new calrivan.tools.SQLQuery("(Contact LIKE '%{0}%')", new string[1] { txtSearchKey }));
                }
            }
            // Posted account hash codes go through FilterOwnedHashCodes before use. With none
            // posted, non-admins fall back to the same own-account restriction as the GET path.
            string apiAccountItems = GetRequestFormValue("hidApiAccountItems");
            if (!string.IsNullOrEmpty(apiAccountItems))
            {
                string[] accountArr = apiAccountItems.Trim(',').Split(',');
                accountArr = ApiUserBiz.FilterOwnedHashCodes(UserState, accountArr);
                string[] userHashNames = accountArr.Select((s, i) => ("'{" + i.ToString() + "}'")).ToArray();
                searchList.Add(new calrivan.tools.SQLQuery("ErpOrder.UserHashCode in (" + string.Join(",", userHashNames) + ")", accountArr));
            }
            else
            {
                if (!UserState.User.IsAdmin)
                {
                    List<ErpApiUser> accounts = ApiUserBiz.GetCurrentApiUserList(UserState);
                    if (accounts.Count > 0)
                    {
                        string[] userHashCodes = accounts.Select(a => a.UserHashCode.ToString()).ToArray();
                        string[] userHashNames = userHashCodes.Select((s, i) => ("{" + i.ToString() + "}")).ToArray();
                        searchList.Add(new calrivan.tools.SQLQuery("ErpOrder.UserHashCode in (" + string.Join(",", userHashNames) + ")", userHashCodes));
                    }
                    else
                    {
                        searchList.Add(new calrivan.tools.SQLQuery("ErpOrder.UserHashCode ='0'", null));
                    }
                }
            }


            string hidUserForms = GetRequestFormValue("hidUserForms");
            if (!string.IsNullOrEmpty(hidUserForms))
            {
                // A value of "0" adds no RelationType condition, so all forms are kept.
                if (hidUserForms != "0")
                {
                    searchList.Add(new calrivan.tools.SQLQuery("ErpOrder.RelationType='{0}'", new string[1] { hidUserForms }));
                }
            }

            string MergeAccording = GetRequestFormValue("hidCanMerge");
            if (!string.IsNullOrEmpty(MergeAccording))
            {
                // Any non-empty hidCanMerge value keeps only orders whose AddressId is shared by
                // more than one order with the same RelationType. The subquery counts only orders
                // in the same status, mark and not-abandoned set used by the listing.
                searchList.Add(new calrivan.tools.SQLQuery("ErpOrder.AddressId IN(SELECT AddressId FROM (SELECT RelationType,AddressId FROM ErpOrder WHERE ErpOrder.StatusCode={0} AND (ErpOrder.OrderMark='{1}' OR ErpOrder.OrderMark='{2}' OR ErpOrder.OrderMark='{3}') AND ErpOrder.IsAbandoned=0 GROUP BY RelationType,AddressId HAVING COUNT(*)>1) mergeTab)",
                                                 new string[4] { "2",
                                                                  "CombinPackage", "Normal", "SplitPackage" }));
            }

            string accordingStates = GetRequestFormValue("hidAccordingState");
            if (!string.IsNullOrEmpty(accordingStates))
            {
                // Single quotes in each state are doubled before the states go into the quoted
                // placeholders.
                string[] stateArr = accordingStates.Trim(',').Split(',').Select(s => s.Replace("'", "''")).ToArray();
                string[] stateNames = stateArr.Select((s, i) => ("'{" + i.ToString() + "}'")).ToArray();
                searchList.Add(new calrivan.tools.SQLQuery("ErpOrder.AllocationStatus IN (" + string.Join(",", stateNames) + ")", stateArr));
            }
            string countryName = GetRequestFormValue("hidCountrys");
            // "Other" selects every country outside a fixed list of seven names. Any other
            // non-empty value must match a country name exactly.
            if (!string.IsNullOrEmpty(countryName) && countryName != "Other")
            {
                searchList.Add(new calrivan.tools.SQLQuery("HgCountry.Name='{0}'", new string[] { countryName }));
            }
            else if (countryName == "Other")
            {
                searchList.Add(new calrivan.tools.SQLQuery("HgCountry.Name NOT IN('美国','澳大利亚','英国','法国','德国','日本','俄罗斯')", new string[] { }));
            }

            string logisticMode = GetRequestFormValue("hidLogisticMode");
            if (!string.IsNullOrEmpty(logisticMode))
            {
                searchList.Add(new calrivan.tools.SQLQuery("ErpLogisticMode.LogisticModeId='{0}'", new string[] { logisticMode.Replace("'", "''") }));
            }

            string store = GetRequestFormValue("hidStore");
            if (!string.IsNullOrEmpty(store))
            {
                searchList.Add(new calrivan.tools.SQLQuery("ErpDelivery.StoreId='{0}'", new string[] { store.Replace("'", "''") }));
            }

            string skus = GetRequestFormValue("hidSkus");
            if (!string.IsNullOrEmpty(skus))
            {
                // "1" keeps orders with more than one detail row. Any other non-empty value keeps
                // orders with exactly one row.
                if (skus == "1")
                {
                    searchList.Add(new calrivan.tools.SQLQuery(@"ErpOrder.orderId IN(SELECT OrderId FROM ErpOrderDetail group by  OrderId having COUNT(OrderId)>1)", new string[] { }));
                }
                else
                {
                    searchList.Add(new calrivan.tools.SQLQuery(@"ErpOrder.orderId IN(SELECT OrderId FROM ErpOrderDetail group by  OrderId having COUNT(OrderId)=1)", new string[] { }));
                }
            }

            string mark = GetRequestFormValue("hidMark");
            if (!string.IsNullOrEmpty(mark))
            {
                // Uses the same "Order" mark group as the mark lookup in OrderAccording, so a
                // filtered mark matches what the list shows.
                searchList.Add(new calrivan.tools.SQLQuery("ErpOrder.OrderId IN (SELECT RelationId FROM HgMarkRelation WHERE MarkGroup='Order' AND MarkId='{0}')", new string[] { mark.Replace("'", "''") }));
            }

            return searchList;
        }

        /// <summary>
        /// Expects "orderList" to hold a JSON array of ErpOrder. An empty field returns an error
        /// result without calling OrderBiz. Otherwise the result of OrderBiz.AccordingOrder is
        /// returned as is.
        /// </summary>
        public JsonResult AccordingOrder()
        {
            OperateResult result = new OperateResult();

            string orderJsonlist = GetRequestFormValue("orderList");
            if (string.IsNullOrEmpty(orderJsonlist))
            {
                result.HasError = true;
                result.Message = "数据丢失,请重新操作";
                return Json(result);
            }

            List<ErpOrder> orderList = JsonConvert.DeserializeObject<List<ErpOrder>>(orderJsonlist);
            result = OrderBiz.AccordingOrder(orderList, UserState);
            return Json(result);

        }

        /// <summary>
        /// The UserRight attribute names AccordingOrder as its ReplaceAction. The body follows
        /// AccordingOrder: it rejects an empty orderList, then passes the deserialized orders to
        /// OrderBiz.ClearAllocation.
        /// </summary>
        [UserRight(CheckRight = true, ReplaceAction = "AccordingOrder")]
        public JsonResult ClearAllocation()
        {
            OperateResult result = new OperateResult();
            string orderJsonlist = GetRequestFormValue("orderList"); //参数A 订单List
            if (string.IsNullOrEmpty(orderJsonlist))
            {
                result.HasError = true;
                result.Message = "数据丢失,请重新操作";
                return Json(result);
            }

            List<ErpOrder> orderList = JsonConvert.DeserializeObject<List<ErpOrder>>(orderJsonlist);
            result = OrderBiz.ClearAllocation(orderList, UserState);
            return Json(result);
        }

        /// <summary>
        /// The same pattern and attribute as ClearAllocation, except the orders go to
        /// OrderBiz.ReturnOrderApprove and its result is returned unchanged.
        /// </summary>
        [UserRight(CheckRight = true, ReplaceAction = "AccordingOrder")]
        public JsonResult ReturnOrderApprove()
        {
            OperateResult result = new OperateResult();
            string orderJsonlist = GetRequestFormValue("orderList");
            if (string.IsNullOrEmpty(orderJsonlist))
            {
                result.HasError = true;
                result.Message = "数据丢失,请重新操作";
                return Json(result);
            }

            List<ErpOrder> orderList = JsonConvert.DeserializeObject<List<ErpOrder>>(orderJsonlist);
            result = OrderBiz.ReturnOrderApprove(orderList, UserState);
            return Json(result);
        }
    }
}
