/*
 * MVC controller for return orders: a filtered, paged list with each order's detail lines, view
 * and edit pages, JSON endpoints for saving, deleting and confirming orders, per-order attachment
 * files, and an operation-log dialog. Form values are turned into SQL filter fragments or
 * deserialized from JSON, then handed to OrderBiz, which does the querying and updating. List
 * pages pass extra data to their views through ViewBag, such as the map from order id to detail
 * lines. The JSON endpoints return an OperateResult, and the file endpoints turn any thrown
 * exception into an error result instead of letting it escape.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using calrivan.control;
using calrivan.entity.erp;
using calrivan.entity.framework;
using calrivan.model.erp;
using calrivan.model.framework;
using calrivan.tools;
using Newtonsoft.Json;

namespace calrivan.ui.erp
{
    public class ReturnOrderController : BaseController
    {
        /// <summary>
        /// Builds WHERE fragments from the search form. A filter is added only when its form field
        /// is filled, so an empty form yields an empty list.
        /// </summary>
        private List<SQLQuery> GetSQLQueryReturnOrderList()
        {
            var filters = new List<SQLQuery>();
            var name = GetRequestFormValue("txtSearchKey");
            if (!String.IsNullOrEmpty(name))
            {
                // Single quotes are doubled because the value is placed inside a quoted LIKE
                // pattern and matched against both the order number and the customer name.
                var safeName = name.Replace("'", "''");
                filters.Add(new SQLQuery("( ReturnOrderNo LIKE '%{0}%' OR CustomerName LIKE '%{1}%')",
                   safeName, safeName));
            }
            var start = GetRequestFormValue("OrderStart");
            var end = GetRequestFormValue("OrderEnd");
            // The date range is applied only when both ends are given; a lone start or end date is
            // ignored.
            if (!String.IsNullOrEmpty(start) && !String.IsNullOrEmpty(end))
            {
                filters.Add(new SQLQuery(" ReturnOrderTime between '{0}' and '{1}'", start.Replace("'", "''"), end.Replace("'", "''")));
            }
            var  statuCode=GetRequestFormValue("choose");
            if (statuCode!="")
            {
                // Turns a comma list into quoted IN items: the input 1, '2' gives '1','2', because
                // spaces and surrounding quotes are trimmed before each item is re-quoted.
                var safeCodes = String.Join(",", statuCode.Split(',').Select(s => "'" + s.Trim().Trim('\'').Replace("'", "''") + "'"));
                filters.Add(new SQLQuery(" ErpReturnOrder.StatusCode in ({0})", safeCodes));
            }
            return filters;
        }


        /// <summary>
        ///     窗体
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public ActionResult Index(int pageIndex = 1, int pageSize = 10)
        {
            // A plain GET passes null filters, so the first page is unfiltered; only a POST reads
            // the search form.
            List<SQLQuery> filterGroup = null;
            //检索条件
            if (Request.HttpMethod == "POST")
            {
                filterGroup = GetSQLQueryReturnOrderList();
            }
            PagedList<ErpReturnOrderViewEneity> orderList = OrderBiz.QueryReturnOrder(filterGroup, pageIndex, pageSize);
            // Collects the ids of the orders on the current page so their detail lines can be
            // fetched in one call.
            int[] orderIds = new int[orderList.Count ];
            int k = 0;
            foreach (ErpReturnOrderViewEneity p in orderList)
            {
                orderIds[k++] = p.ReturnOrderId;
            }
            Dictionary<int, List<ErpReturnOrderDetailViewEneity>> list = new Dictionary<int, List<ErpReturnOrderDetailViewEneity>>();
            List<ErpReturnOrderDetailViewEneity> productList = OrderBiz.GetReturnOrderDetailViewByReturnOrderId(orderIds);

            // Groups the fetched detail lines by order. For ids 3 and 7, each id gets its own
            // list, and an order with no lines still gets an empty list rather than a missing key.
            for (int i = 0; i < orderIds.Length; i++)
            {
                int orderId = Convert.ToInt32(orderIds[i]);
                list[orderIds[i]] = productList.Where(o => o.ReturnOrderId == orderId).ToList();
            }

            ViewBag.OrderDetailList = list;
          
            // AJAX searches get only the result partial; normal requests get the full page.
            if (Request.IsAjaxRequest()) return PartialView("_IndexSearchPost", orderList);

            return View(orderList);
        }
        /// <summary>
        ///    窗体
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Edit(int? id)
        {

            // A null or zero id means a new order, so the detail query below then runs with 0.
            int userId = 0;
            if (id != null && id != 0)
            {

                userId = id.Value;
            }

            ViewBag.OrderproductList = OrderBiz.QueryReturnOrderDetailView(userId);
            ViewBag.OperateType = string.Empty;

            if (!string.IsNullOrWhiteSpace(Request.QueryString["operateType"]))
            {
                ViewBag.OperateType = Request.QueryString["operateType"];
            }
            // For a new order the form is seeded with the next value of the
            // ErpReturnOrder.ReturnOrderNo sequence, and the contact fields are set to the
            // placeholder "无".
            if (id == null || id == 0)
            {
                ErpReturnOrderViewEneity orderModel = new ErpReturnOrderViewEneity();
                orderModel.ReturnOrderNo = ColumnBiz.GetNextColumnCodeValue("ErpReturnOrder", "ReturnOrderNo");
                OrderDefaultInfo orderinfo = new OrderDefaultInfo();
                orderinfo.MobilePhone = "无";
                orderinfo.Contact = "无";
                ViewBag.UserDefaultInfo = orderinfo;
                return View(orderModel);
            }
            using (EntityErpContainer db = new EntityErpContainer())
            {
                int orderId = id.Value;
                var orderModel = OrderBiz.GetErpReturnOrderById(orderId);
                // An unknown id returns 404 before any customer data is loaded.
                if (orderModel == null)
                {
                    return HttpNotFound();
                }
                // Customer defaults come from the order's CustId. The detail list is then loaded
                // again for the real order id, replacing the earlier value.
                ViewBag.UserDefaultInfo = CustomerBiz.GetOrderDefaultByUid(Convert.ToInt32(orderModel.CustId));

                ViewBag.OrderproductList = OrderBiz.QueryReturnOrderDetailView(orderId);
                return View(orderModel);
            }
        }

        /// <summary>
        ///     退货明细
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult ReturnOrderDetails(int? id)
        {
            int returnOrderId = 0;
            if (id != null && id != 0)
            {

                returnOrderId = id.Value;
            }
            ViewBag.ReturnOrderId = id;
            ViewBag.OrderproductList = OrderBiz.QueryReturnOrderDetailView(returnOrderId);
            ViewBag.OperateType = string.Empty;

            if (!string.IsNullOrWhiteSpace(Request.QueryString["operateType"]))
            {
                ViewBag.OperateType = Request.QueryString["operateType"];
            }
            if (id == null || id == 0)
            {
                ErpReturnOrderViewEneity orderModel = new ErpReturnOrderViewEneity();
                orderModel.ReturnOrderNo = ColumnBiz.GetNextColumnCodeValue("ErpReturnOrder", "ReturnOrderNo");
                OrderDefaultInfo orderinfo = new OrderDefaultInfo();
                orderinfo.MobilePhone = "无";
                orderinfo.Contact = "无";
                ViewBag.UserDefaultInfo = orderinfo;
                return View(orderModel);
            }
            using (EntityErpContainer db = new EntityErpContainer())
            {
                int orderId = id.Value;
                var orderModel = OrderBiz.GetErpReturnOrderById(orderId);
                if (orderModel == null)
                {
                    return HttpNotFound();
                }
                ViewBag.UserDefaultInfo = CustomerBiz.GetOrderDefaultByUid(Convert.ToInt32(orderModel.CustId));

                ViewBag.OrderproductList = OrderBiz.QueryReturnOrderDetailView(orderId);
                return View(orderModel);
            }
        }
        /// <summary>
        ///     编辑
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public JsonResult Edit()
        {
            string obj = GetRequestFormValue("inOrder");
            string productList = GetRequestFormValue("productList");
            // Both the order JSON and the product list JSON must be present; otherwise a
            // "parameter missing" error is returned without deserializing anything.
            if (String.IsNullOrWhiteSpace(obj) || String.IsNullOrEmpty(productList))
            {
                return Json(new OperateResult() { HasError = true, Message = "参数丢失,请重新执行此操作" });
            }
            // The oper value is passed through unchanged to OrderBiz.EditReturnOrder, together
            // with the current user state.
            string type = GetRequestFormValue("oper");
            ErpReturnOrder inOrder = JsonConvert.DeserializeObject<ErpReturnOrder>(obj);
            List<ErpReturnOrderDetail> inProductList = JsonConvert.DeserializeObject<List<ErpReturnOrderDetail>>(productList);

            OperateResult result = OrderBiz.EditReturnOrder(inOrder, inProductList, UserState, type);
            return Json(result);
        }

        /// <summary>
        ///     删除
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult Delete(int id)
        {
            OperateResult result = OrderBiz.DelReturnOrder(id, UserState);
            return Json(result);
        }


        /// <summary>
        ///     获取附件列表
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult GetOrderFiles(int id)
        {

            OperateResult result = new OperateResult();
            try
            {
                // Attachments live in a per-order folder under the enterprise virtual path, such
                // as .../ReturnOrder/15/file.
                string subPath = WebSite.EnterpriceVirtualPath + "/ReturnOrder/" + id + "/file";
                string path = Server.MapPath(subPath);
               
                var list = FileOperate.GetFileNameList(path);
                // FileList is added only when the folder listing is not null; otherwise the result
                // carries no file list.
                if (list != null) result.PutValue("FileList", list);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return Json(result);
        }


        /// <summary>
        ///     删除附件列表-文件名返回
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult DeleteFile(string id, string fileName)
        {
            OperateResult result = new OperateResult();
            try
            {
                Dictionary<string, string> imageList = new Dictionary<string, string>();
                // Convert.ToInt32 makes a non-numeric id throw, which the catch reports as an
                // error. Path.GetFileName keeps only the last segment of the supplied name, so the
                // file removed is always inside this order's file folder.
                string subPath = WebSite.EnterpriceVirtualPath + "/ReturnOrder/" + Convert.ToInt32(id) + "/file/" + Path.GetFileName(fileName);
                string path = Server.MapPath(subPath);
               
                FileOperate.DeleteFile(path);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return Json(result);
        }

        /// <summary>
        /// Confirms several orders sent as a JSON array of ErpReturnOrder;
        /// OrderBiz.ReturnOrderlookThrough does the work and builds the result.
        /// </summary>
        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult lookThroughReturnOrder()
        {
            string orderList = GetRequestFormValue("orderList");
            if (string.IsNullOrWhiteSpace(orderList))
            {
                return Json(new OperateResult() { HasError = true, Message = "参数丢失,请重新执行此操作" });
            }
            List<ErpReturnOrder> orderGroup = JsonConvert.DeserializeObject<List<ErpReturnOrder>>(orderList);
            return Json(OrderBiz.ReturnOrderlookThrough(orderGroup, UserState));
        }

        /// <summary>
        ///     批量确认退货单
        /// </summary>        
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult lookThroughReturnOrderByOrderId()
        {
            OperateResult result=new OperateResult();
            string mess = string.Empty;
            int successOperate = 0;
            string orderIds = GetRequestFormValue("ReturnOrderIds");
            string statucode=GetRequestFormValue("statucode");
            if (string.IsNullOrWhiteSpace(orderIds)) return Json(new OperateResult { HasError = true, Message = "参数丢失,请重新执行此操作" });
            // Ids come pipe-separated with a trailing pipe, for example "12|15|", which becomes
            // ["12","15"] after trimming and splitting. Each element must parse as an int, or
            // Convert.ToInt32 throws.
            orderIds = orderIds.TrimEnd('|');

            string[] orderIdGroup = orderIds.Split('|');
            for (int i = 0; i < orderIdGroup.Length; i++)
            {
                int orderId = Convert.ToInt32(orderIdGroup[i]);
                // Each order is confirmed separately, so a failure on one does not stop the rest.
                // Error messages are appended to mess and successes are counted.
                result = OrderBiz.LookThrouReturnOrder(orderId, UserState);
                if (result.HasError) mess += result.Message;
                else successOperate++;
            }
            // The returned object is the result of the last order processed, so HasError reflects
            // only that order. Its message is replaced with the success count followed by the
            // collected errors; for example, 2 successes and 1 failure give "成功确认2个订单" plus that
            // failure's message.
            result.Message = "成功确认" + successOperate + "个订单\r\n" + mess;
            return Json(result);
        }

        /// <summary>
        ///     订单操作日志
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [UserRight(CheckRight = false)]
        public ActionResult OrderDialog(int  id)
        {
            using (EntityFrameworkContainer db = new EntityFrameworkContainer())
            {

                // Selects the log entries whose PrimaryKeyValue is this id and whose ContentTable
                // is ErpReturnOrder, joined to HgUser for the operator's real and login names,
                // newest first. The id is an int, so only digits are put into the string.
                string textSql = string.Format("select HgOperateLog.*,hguser.RealName,HgUser.LoginName from  HgOperateLog join HgUser on HgOperateLog.UserId=HgUser.UserId where PrimaryKeyValue='{0}' and ContentTable='ErpReturnOrder' order by  CreateTime desc", id);
                List<Dialog> dialogs = db.Database.SqlQuery<Dialog>(textSql).AsQueryable().ToList();
                return PartialView("_OrderOperateLog", dialogs);
            }
        }
    }
}
