/*
 * Builds the detail page for one synced online order. It loads the order by id, then puts its
 * detail rows, address, delivery, sales account, customer and messages into ViewBag, using empty
 * entities where a lookup returns null. It flags whether an active store holds rows without a
 * product id. Last, it sets a status label and renders the view with the relation-linked messages
 * as its model.
 */
#region

using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using calrivan.entity.erp;
using calrivan.entity.framework;
using calrivan.model.erp;
using calrivan.model.framework;

#endregion

namespace calrivan.ui.erp
{
    /// <summary>
    ///     订单
    /// </summary>
    public partial class OrderController : BaseController
    {
        [UserRight(CheckRight = true, ReplaceAction = "OrderDetails")]
        public ActionResult ViewOnlineOrder(int id)
        {
            var order = SyncOrderBiz.GetErpOrderById(id);
            // Returns 404 when the id matches no order; everything below assumes a non-null order.
            if (order == null) return HttpNotFound();
            var idlist = new[] { order.OrderId };
            ViewBag.OrderDetailView = SyncOrderBiz.GetOrderDetailViewByOrderId(idlist, "");
            // A missing AddressId is passed as 0, and a null result becomes an empty ErpAddress so
            // the view never reads null.
            var address = AddressBiz.GetAddressById(order.AddressId ?? 0);
            ViewBag.OrderAddress = address ?? new ErpAddress();
            var delivery = OrderBiz.GetDeliveryByOrder(order.OrderId);
            if (delivery == null) delivery = new OrderDeliveryViewEntity();
            // Replaces the delivery's service name with the option title found under
            // "ErpLogisticMode" for the order's relation type and stored service name.
            delivery.CustServiceName = FrameworkCacheStrategy.ColumnOptionCache.GetColumnOptionTitleByValue("ErpLogisticMode", order.RelationType, order.CustServiceName);
            ViewBag.OrderDelivery = delivery;
            if (!string.IsNullOrEmpty(order.UserHashCode.ToString())) {
                var apiuserinfo = ApiUserBiz.GetApiUserByUserHashCode(order.UserHashCode);
                ViewBag.SaleAccount = apiuserinfo == null ? new ErpApiUser() : apiuserinfo;
            }
            var cust = CustomerBiz.GetCustomerById(order.CustId);
            ViewBag.OrderCustomer = cust == null ? new ErpCustomer() : cust;
            // Messages are fetched by RelationId, while comments and site messages use the id
            // passed in.
            var messagelist = SyncMessageBiz.GetOrderMessageByOrderRelationId(order.RelationId);
            var commentlist = SyncMessageBiz.GetOrderCommentById(id);
            var comandmemolist = SyncMessageBiz.GetMessageByOrderId(id);
            //获取模板备注
            if (comandmemolist.Count > 0)
                ViewBag.MessageGroupId = comandmemolist.First().GroupKey;
            else
                ViewBag.MessageGroupId = "";
            // Set true only when the delivery's store exists and is active and at least one detail
            // row has ProductId 0.
            ViewBag.CheckProSKU = false;
            if (ViewBag.OrderDetailView != null)
            {
                if (delivery.StoreId > 0)
                {
                    var store = StoreBiz.GetStoreById((int)delivery.StoreId);
                    if (store != null && store.IsActive)
                    {
                        var list = ViewBag.OrderDetailView as IList<OrderViewDetailEntity>;
                        var proviewList = list.Where(info => info.ProductId == 0);
                        if (proviewList.Count() > 0)
                        {
                            ViewBag.CheckProSKU = true;
                        }
                    }
                }
            }
            SetCurrentOrderStatus(order, delivery);
            ViewBag.SiteMessageList = comandmemolist;
            ViewBag.OrderObject = order;
            ViewBag.MessageList = commentlist;
            return View(messagelist);
        }

        private void SetCurrentOrderStatus(ErpOrder order, ErpDelivery delivery)
        {
            var statusMessage = "已下单";

            // Checks run from the latest stage down and the first match wins. For example, a
            // printed, paid order below Delivery shows 已打印, not 已付款.
            if (order.StatusCode.Value >= EnumOrderStatus.Delivery) {
                statusMessage = "已发货";
            } else if (order.IsPrint) {
                statusMessage = "已打印";
            } else if (order.AllocationStatus == EnumAllocationStatus.OutOfStock) {
                statusMessage = "已配货";
            } else if (order.StatusCode.Value > EnumOrderStatus.New) {
                statusMessage = "已审核";
            } else if (order.PaymentStatus == EnumOrderPaymentStatus.Paid) {
                statusMessage = "已付款";
            }
            ViewBag.CurrentOrderStatus = statusMessage;
        }
    }
}
