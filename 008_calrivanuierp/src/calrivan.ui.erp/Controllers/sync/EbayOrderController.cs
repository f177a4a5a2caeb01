/*
 * Lists synced orders from the "Ebay" source one page at a time, each with its detail lines
 * grouped by order id. A POST adds an order-number filter taken from the form. An AJAX request
 * gets only the partial result view. A full page load also gets that source's account list.
 */
using calrivan.entity.erp;
using calrivan.model.erp;
using calrivan.tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace calrivan.ui.erp.Controllers.sync
{
    public class EbayOrderController : calrivan.model.framework.BaseController
    {
        /// <summary>
        /// Passed to each business call and to the view, so every query here stays scoped to this
        /// one source.
        /// </summary>
        private string syncSource = "Ebay";

        public ActionResult Index(int pageIndex = 1, int pageSize = 20)
        {
            List<SQLQuery> sqbList = null;
            // Only a POST applies a filter; a GET lists the page unfiltered.
            if (this.Request.HttpMethod == "POST")
            {
                sqbList = GetSQLQueryList();
            }
            var orderList = SyncOrderBiz.GetOrderViewByPage(sqbList, syncSource, pageIndex, pageSize, "");
            int[] orderIds = new int[orderList.Count];
            int index = 0;
            foreach (OrderViewEntity item in orderList)
            {
                orderIds[index++] = item.OrderId;
            }

            Dictionary<int, List<OrderViewDetailEntity>> orderDetailList = new Dictionary<int, List<OrderViewDetailEntity>>();
            // One call fetches the details for every order on the page, and the loop below groups
            // them in memory. For example, ids {5, 9} give two keys, each holding its own rows, or
            // an empty list if an order has none.
            List<OrderViewDetailEntity> orderDetailEntityList = SyncOrderBiz.GetOrderDetailViewByOrderId(orderIds, "");

            for (int i = 0; i < orderIds.Length; i++)
            {
                orderDetailList[orderIds[i]] = orderDetailEntityList.Where(o => o.OrderId == orderIds[i]).ToList();
            }

            ViewBag.OrderDetailList = orderDetailList;
            ViewBag.SyncSource = this.syncSource;

            if (Request.IsAjaxRequest()) 
            {
                return PartialView("_indexSearchPost", orderList);
            }
            else
            {
                ViewBag.AccountList = ApiUserBiz.GetAPIUserListByType(syncSource);
                return View(orderList);
            }
        }

        private List<SQLQuery> GetSQLQueryList()
        {
            List<SQLQuery> sqls = new List<SQLQuery>();
            var orderNo = GetRequestFormValue("txtOrderNO");

            if (!String.IsNullOrEmpty(orderNo))
            {
                // Doubling each single quote keeps the value inside the LIKE literal, so O'Neil
                // becomes O''Neil and matches any order number containing it.
                sqls.Add(new SQLQuery("ErpOrder.OrderNo LIKE '%{0}%'", orderNo.Replace("'", "''")));
            }

            return sqls;
        }
    }
}
