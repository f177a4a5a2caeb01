/*
 * Builds two paged order lists and a settings page for payment reminders. One list shows orders
 * waiting for confirmation and the other shows unpaid Aliexpress orders. Both list actions follow
 * the same steps: take posted filters or build default ones, add fixed status, mark and
 * not-abandoned conditions, and apply an optional validated sort. They then fetch one page through
 * OrderBiz, batch-load details and mark relations for that page's order IDs into ViewBag, and
 * return a partial view for Ajax or a full view otherwise. The edit action reads reminder settings
 * and the reminder message template.
 */
using calrivan.control;
using calrivan.entity.erp;
using calrivan.entity.framework;
using calrivan.model.erp;
using calrivan.model.framework;
using calrivan.tools;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
namespace calrivan.ui.erp
{
    /// <summary>
    /// Order相关
    /// </summary>
    public partial class OrderController : BaseController
    {

        #region OrderVirtual
        /// <summary>
        /// 虚拟订单
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public ActionResult OrderVirtual(int pageIndex = 1, int pageSize = 20)
        {
            List<SQLQuery> sqlQueryList = null;
            // A POST is a filter form submission, so the helper builds the condition list from
            // form fields and ViewBag.AccountList is left unset on this path.
            if (Request.HttpMethod == "POST")
            {
                sqlQueryList = GetOrderReceiptQueryList();
            }
            else
            {
                #region 初始化条件
                sqlQueryList = new List<SQLQuery>();

                // The same account list feeds the view's account selector and the per-account hash
                // filter below.
                var list = ApiUserBiz.GetCurrentApiUserList(UserState);
                ViewBag.AccountList = list;

                // Admins get no UserHashCode condition, so their list covers orders from every
                // account.
                if (!UserState.User.IsAdmin)
                {
                    sqlQueryList = new List<SQLQuery>();
                    if (list.Count > 0)
                    {
                        var values = list.Select(a => a.UserHashCode.ToString()).ToArray();
                        // With accounts hashed 11 and 22, values is ["11","22"] and the clause
                        // becomes "ErpOrder.UserHashCode in ({0},{1})", with the placeholders
                        // filled from values by SQLQuery.
                        var HashQuery = values.Select((s, i) => "{" + i + "}").ToArray();
                        sqlQueryList.Add(new SQLQuery("ErpOrder.UserHashCode in (" + string.Join(",", HashQuery) + ")", values));
                    }
                    else
                    {
                        // A non-admin with no accounts gets a condition on the hash '0' instead of
                        // an unfiltered list.
                        sqlQueryList.Add(new SQLQuery("ErpOrder.UserHashCode ='0'", null));
                    }
                }
                #endregion
            }

            // This is added after both branches, so posted filters are always combined with the
            // WaitConfirm status.
            sqlQueryList.Add(new SQLQuery(" ErpOrder.StatusCode={0}", ((short)EnumOrderStatus.WaitConfirm).ToString()));
            #region 处理参数
            string orderMark = GetRequestFormValue("hidSystemMark");
            // An empty, missing or unknown hidSystemMark falls to the default, which accepts only
            // the CombinPackage, Normal and SplitPackage marks.
            switch (orderMark)
            {
                case "CombinPackage":
                    sqlQueryList.Add(new SQLQuery(" ErpOrder.OrderMark='{0}'", EnumOrderMark.CombinPackage.ToString()));
                    break;
                case "SplitPackage":
                    sqlQueryList.Add(new SQLQuery(" ErpOrder.OrderMark='{0}'", EnumOrderMark.SplitPackage.ToString()));
                    break;
                case "IsCheckGoods":
                    // This case filters on the delivery table's IsCheckGoods flag and adds no
                    // OrderMark restriction at all.
                    sqlQueryList.Add(new SQLQuery(" ErpDelivery.IsCheckGoods=1"));
                    break;
                default:
                    sqlQueryList.Add(new SQLQuery(" (ErpOrder.OrderMark='{0}' OR ErpOrder.OrderMark='{1}' OR ErpOrder.OrderMark='{2}')", EnumOrderMark.CombinPackage.ToString(), EnumOrderMark.Normal.ToString(), EnumOrderMark.SplitPackage.ToString()));
                    break;
            }

            #region 订单作废状态{ErpOrder.IsAbandoned=false}
            // Abandoned orders are excluded whatever the other filters say.
            sqlQueryList.Add(new SQLQuery(" ErpOrder.IsAbandoned={0}", "0"));
            #endregion
            // 存放查询条件的字符串
            string query = string.Empty;
            // 查询条件
            string value = GetRequestFormValue("hidSort");
            // 排序
            string orderby = GetRequestFormValue("hidSortType");

            //查询条件是否为空
            if (!string.IsNullOrEmpty(value) && Regex.IsMatch(value, @"^[\w.]+$"))
                query = value + " " + (string.Equals(orderby, "desc", StringComparison.OrdinalIgnoreCase) ? "desc" : "asc");

            // The sort string is built only when hidSort holds only word characters and dots. For
            // example, "ErpOrder.OrderId" with hidSortType "DESC" gives "ErpOrder.OrderId desc",
            // and any other sort type gives asc. An invalid or empty hidSort leaves query empty.
            PagedList<OrderViewEntity> pList = OrderBiz.GetOrderTableList(sqlQueryList, pageIndex, pageSize, query);
            query = string.Empty;

            // The array is sized to the page, and the loop fills it alongside a comma-joined
            // string with a trailing comma. For example, IDs 5 and 9 give [5,9] and "5,9,".
            int[] OrderIdArr = new int[pList.Count];
            string OrderIdIn = string.Empty;
            int j = 0;
            foreach (OrderViewEntity item in pList)
            {
                OrderIdArr[j++] = item.OrderId;
                OrderIdIn += item.OrderId + ",";
            }
            /// 订单明细缓存
            Dictionary<int, List<OrderViewDetailEntity>> listDetailCache = new Dictionary<int, List<OrderViewDetailEntity>>();
            // Details for all orders on the page come from one call and are then split per order,
            // so each order ID gets an entry, an empty list when it has no details. The split
            // rescans the whole detail list once per order.
            List<OrderViewDetailEntity> lstOrderDetailIds = SyncOrderBiz.GetOrderDetailViewByOrderId(OrderIdArr);
            for (int i = 0; i < OrderIdArr.Length; i++)
            {
                listDetailCache[OrderIdArr[i]] = (from m in lstOrderDetailIds where OrderIdArr[i] == m.OrderId select m).ToList();
            }

            List<MarkRelationViewEntity> relationList = new List<MarkRelationViewEntity>();
            // An empty ID string means the page has no orders, so the mark lookup is skipped and
            // the view receives an empty list.
            if (!string.IsNullOrEmpty(OrderIdIn))
            {
                relationList = MarkRelationBiz.GetRelationMarkByRelationIds("Order",OrderIdIn);
            }

            ViewBag.MarkRelationList = relationList;
            ViewBag.OrderDetailList = listDetailCache;
            #endregion
            GetSaleType();

            // Ajax paging and filtering get only the table partial, without the layout.
            if (Request.IsAjaxRequest())
                return PartialView("_OrderVirtual", pList);

            return View(pList);
        }
        #endregion

        #region OrderRemindPayment
        /// <summary>
        /// 催付订单
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public ActionResult OrderRemindPayment(int pageIndex = 1, int pageSize = 20)
        {
            List<SQLQuery> sqlQueryList = null;
            if (Request.HttpMethod == "POST")
            {
                // Posted filters for this list come from their own helper rather than the one the
                // confirmation list uses.
                sqlQueryList = GetOrderRemindPaymentQueryList();
            }
            else
            {
                #region 初始化条件
                sqlQueryList = new List<SQLQuery>();
                var list = ApiUserBiz.GetCurrentApiUserList(UserState);
                ViewBag.AccountList = list;

                // Unlike the other list, this branch reuses the list created just above.
                if (!UserState.User.IsAdmin)
                {
                    if (list.Count > 0)
                    {
                        var values = list.Select(a => a.UserHashCode.ToString()).ToArray();
                        // The placeholders here are quoted. With two accounts the clause becomes
                        // "ErpOrder.UserHashCode in ('{0}','{1}')".
                        var HashQuery = values.Select((s, i) => "'{" + i + "}'").ToArray();
                        sqlQueryList.Add(new SQLQuery("ErpOrder.UserHashCode in (" + string.Join(",", HashQuery) + ")", values));
                    }
                    else
                    {
                        sqlQueryList.Add(new SQLQuery("ErpOrder.UserHashCode ='0'", null));
                    }
                }
                #endregion
            }
            // This replaces the WaitConfirm condition of the other list: only unpaid orders whose
            // relation type is Aliexpress are listed.
            sqlQueryList.Add(new SQLQuery(" ErpOrder.PaymentStatus={0} AND ErpOrder.RelationType='Aliexpress'", ((short)EnumPaymentStatus.NoPayment).ToString()));
            #region 处理参数
            string orderMark = GetRequestFormValue("hidSystemMark");
            // There is no IsCheckGoods case here, so that value falls to the default three-mark
            // condition.
            switch (orderMark)
            {
                case "CombinPackage":
                    sqlQueryList.Add(new SQLQuery(" ErpOrder.OrderMark='{0}'", EnumOrderMark.CombinPackage.ToString()));
                    break;
                case "SplitPackage":
                    sqlQueryList.Add(new SQLQuery(" ErpOrder.OrderMark='{0}'", EnumOrderMark.SplitPackage.ToString()));
                    break;
                default:
                    sqlQueryList.Add(new SQLQuery(" (ErpOrder.OrderMark='{0}' OR ErpOrder.OrderMark='{1}' OR ErpOrder.OrderMark='{2}')", EnumOrderMark.CombinPackage.ToString(), EnumOrderMark.Normal.ToString(), EnumOrderMark.SplitPackage.ToString()));
                    break;
            }

            #region 订单作废状态{ErpOrder.IsAbandoned=false}
            sqlQueryList.Add(new SQLQuery(" ErpOrder.IsAbandoned={0}", "0"));
            #endregion

            // 存放查询条件的字符串
            string query = string.Empty;
            // 查询条件
            string value = GetRequestFormValue("hidSort");
            // 排序
            string orderby = GetRequestFormValue("hidSortType");

            //查询条件是否为空
            if (!string.IsNullOrEmpty(value) && Regex.IsMatch(value, @"^[\w.]+$"))
                query = value + " " + (string.Equals(orderby, "desc", StringComparison.OrdinalIgnoreCase) ? "desc" : "asc");

            // The sort string built above is passed unchanged, and an empty string is passed when
            // hidSort was absent or rejected.
            PagedList<OrderViewEntity> pList = OrderBiz.GetOrderTableList(sqlQueryList, pageIndex, pageSize, query);
            int[] OrderIdArr = new int[pList.Count];
            string OrderIdIn = string.Empty;
            int j = 0;
            foreach (OrderViewEntity item in pList)
            {
                OrderIdArr[j++] = item.OrderId;
                OrderIdIn += item.OrderId + ",";
            }
            /// 订单明细缓存
            Dictionary<int, List<OrderViewDetailEntity>> listDetailCache = new Dictionary<int, List<OrderViewDetailEntity>>();
            List<OrderViewDetailEntity> lstOrderDetailIds = SyncOrderBiz.GetOrderDetailViewByOrderId(OrderIdArr);
            for (int i = 0; i < OrderIdArr.Length; i++)
            {
                // Each page order gets its own detail list, and the resulting map is keyed by
                // order ID for the view.
                listDetailCache[OrderIdArr[i]] = (from m in lstOrderDetailIds where OrderIdArr[i] == m.OrderId select m).ToList();
            }


            List<MarkRelationViewEntity> relationList = new List<MarkRelationViewEntity>();
            if (!string.IsNullOrEmpty(OrderIdIn))
            {
                relationList = MarkRelationBiz.GetRelationMarkByRelationIds("Order",OrderIdIn);
            }

            ViewBag.MarkRelationList = relationList;
            ViewBag.OrderDetailList = listDetailCache;
            #endregion
            GetSaleType();

            #region 初始化订单状态
            // Maps each EnumOrderStatus member's numeric value, as a string, to its name for the
            // view. Dictionary.Add throws if two members share a numeric value.
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (var e in Enum.GetValues(typeof(EnumOrderStatus)))
            {
                var value0 = Convert.ToInt32(e);
                var name = Enum.GetName(typeof(EnumOrderStatus), e);
                dic.Add(value0.ToString(), name);
            }
            ViewBag.OrderStatusList = dic;
            #endregion

            if (Request.IsAjaxRequest())
                return PartialView("_orderRemindPayment", pList);

            return View(pList);
        }
        #endregion

        [UserRight(CheckRight = true, ReplaceAction = "OrderRemindPayment")]
        public ActionResult OrderRemindPaymentEdit()
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Reminder settings are read by group and key, and the view shows the remind time
                // as returned.
                ViewBag.remindTime = AutoOperationOrder.GetSysSettingValueByGroupAndKey("RemindPayment", "RemindTime");
                string orderValueStr = AutoOperationOrder.GetSysSettingValueByGroupAndKey("RemindPayment", "RemindOrderValue");
                // A null or empty RemindOrderValue is shown as "-". Otherwise the setting is read
                // a second time and shown as is.
                if (string.IsNullOrEmpty(orderValueStr))
                {
                    ViewBag.remindOrderValue = "-";
                }
                else
                {
                     ViewBag.remindOrderValue = AutoOperationOrder.GetSysSettingValueByGroupAndKey("RemindPayment", "RemindOrderValue");
                }

                // The template is found by its fixed title. When none exists, a blank entity is
                // passed so the view always has a model to bind.
                var model = db.ErpMessageTemplate.Where(m => m.Title == "催付信息模板").FirstOrDefault();
                if (model == null)
                    model = new ErpMessageTemplate();
                // FirstOrDefault has already loaded the entity, so the view receives it before the
                // using block disposes the context.
                return View(model);
        }
        }
    }
}
