/*
 * Creates orders from a posted form and serves the order pop-ups, the delivery edit and view
 * panels, the declaration, shipping-cost, currency-rate and address lookups, and the order
 * attachments. Edit reads the order, detail and delivery JSON fields and validates the order
 * number. It saves the header first so that OrderId can be stamped on every detail and delivery
 * row. It then expands combination products into their component lines, merges repeated plain
 * lines, moves the remark images into the order folder and may fill in a logistics mode. Most
 * other actions only parse form values and hand them to the Biz classes, returning JSON or a
 * partial view.
 */
using calrivan.entity.erp;
using calrivan.entity.framework;
using calrivan.model.erp;
using calrivan.model.framework;
using calrivan.tools;
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Mvc;


namespace calrivan.ui.erp
{
    /// <summary>
    /// 订单控制器
    /// </summary>
    public partial class OrderController : BaseController
    {
        #region Order CRUD


        /// <summary>
        /// 保存客户拆单产生的新订单
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public JsonResult Edit()
        {
            // Edit returns this result unless the remark branch replaces it with the outcome of
            // saving the comment.
            OperateResult result = new OperateResult();


            try
            {
                string orderJson = GetRequestFormValue("Order");
                string detailJson = GetRequestFormValue("OrderDetailList");
                string deliveryJson = GetRequestFormValue("Delivery");
                string paymentJson = GetRequestFormValue("PaymentRecord");
                // An ApiUserId that is not numeric makes Convert throw, and the catch at the end
                // turns that into an error result.
                int apiUserId = Convert.ToInt32(GetRequestFormValue("ApiUserId"));
                decimal orderAmount = Convert.ToDecimal(GetRequestFormValue("orderAmount"));

                // Remarks arrive URL-encoded HTML and are decoded here before their image paths
                // are rewritten further down.
                var orderRemarks = GetRequestFormValue("Remarks");
                orderRemarks = HttpUtility.UrlDecode(orderRemarks);

                // Without the order or detail JSON the method returns at once and touches no
                // database.
                if (string.IsNullOrWhiteSpace(orderJson) || string.IsNullOrEmpty(detailJson))
                {
                    result.HasError = true;
                    result.Message = "参数丢失,请重新执行此操作";
                    return Json(result);
                }

                #region 实体转换

                // Malformed JSON throws here and ends in the catch, so nothing has been saved yet
                // at this point.
                ErpOrder erporder = (ErpOrder)Newtonsoft.Json.JsonConvert.DeserializeObject(orderJson, typeof(ErpOrder));
                List<ErpOrderDetail> details = (List<ErpOrderDetail>)Newtonsoft.Json.JsonConvert.DeserializeObject(detailJson, typeof(List<ErpOrderDetail>));
                // The delivery stays null when its field is empty and is replaced by an empty
                // ErpDelivery before it is saved.
                ErpDelivery delivery = null;
                if (!string.IsNullOrEmpty(deliveryJson))
                    delivery = (ErpDelivery)Newtonsoft.Json.JsonConvert.DeserializeObject(deliveryJson, typeof(ErpDelivery));
                ErpPaymentRecord payment = null;
                if (!string.IsNullOrEmpty(paymentJson))
                    payment = (ErpPaymentRecord)Newtonsoft.Json.JsonConvert.DeserializeObject(paymentJson, typeof(ErpPaymentRecord));
               
                #endregion

                using (var dal = new EntityErpContainer())
                {
                        if (string.IsNullOrWhiteSpace(erporder.OrderNo.ToString()))
                        {
                            result.HasError = true;
                            result.PutValue("OrderNo", "订单单号不允许为空");
                            return Json(result);
                        }
                    //检查是否存在相同单号
                    if (OrderBiz.CheckExistOrderNo(erporder.OrderNo, erporder.OrderId))
                    {
                        result.HasError = true;
                        result.Message = "订单号存在重复，请重新填写"; 
                        return Json(result);
                    }

                    calrivan.entity.erp.ErpApiUser apiUser = ApiUserBiz.GetApiUserById(apiUserId);

                    #region 订单主数据

                    // Owner fields come from the API user picked in the form, while Creator is the
                    // logged-in operator.
                    erporder.UserId = apiUser.UserId;
                    erporder.UserHashCode = apiUser.UserHashCode;
                    erporder.CreateTime = DateTime.Now;
                    erporder.OrderTime = DateTime.Now;
                    erporder.Creator = UserState.User.RealName;//操作人
                    // Whatever status, payment, logistic and out-store values the client sent are
                    // overwritten with the starting states of a new order.
                    erporder.StatusCode = EnumOrderStatus.新订单;
                    erporder.RelationType = "Offline";

                    if (erporder.OrderTime.ToString() == "") erporder.OrderTime = DateTime.Now;
                    //订单付款状态
                    erporder.PaymentStatus = EnumOrderPaymentStatus.未付款;
                    erporder.LogisticStatus = EnumOrderLogisticStatus.无货态;
                    erporder.OutStoreStatus = EnumOrderOutStoreStatus.未出库;
                    erporder.OrderColumn8 = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"); 

                    // The header is saved on its own first so that erporder.OrderId holds the
                    // stored key before the detail and delivery rows use it. If a later step
                    // throws, this header stays in the database.
                    dal.ErpOrder.Add(erporder);
                    //保存到数据库中
                    dal.SaveChanges();

                    #endregion


                    #region 订单明细数据


                    // Holds the final detail lines: component lines from combination products,
                    // plus plain lines merged by spec and price.
                    List<ErpOrderDetail> tmpLst = new List<ErpOrderDetail>();
                    #region 组合商品转化为原始SKU
                    for (var i = 0; i < details.Count; i++)
                    {
                        var pid = details[i].ProductId;
                        //找当前商品ID（可能是组合商品ID）是否在库中，不能是单个商品
                        var temppro = dal.ErpProduct.Find(pid);
                        // A combination product is replaced by one line per component. For
                        // example, an ordered Num of 2, a ProductCount of 3 and a
                        // StandardSalePrice of 5 give a line with Num 6 and Amount 30.
                        if (temppro.ProductType == EnumProductType.组合商品.ToString())
                        {
                            var sublst = ProductBiz.GetSubProductLogisticList(pid);
                            foreach (var temp in sublst)
                            {
                                ErpOrderDetail tmp = new ErpOrderDetail();
                                tmp.OrderId = erporder.OrderId;
                                tmp.ProductId = temp.ProductId;
                                tmp.ProductName = temp.ProductName;
                                tmp.Sku = temp.SKU;
                                tmp.ProductSpecId = ConvertUtil.ToInt(temp.ProductSpecId);
                                tmp.ProductRealSku = temp.SKU;
                                tmp.Price = temp.StandardSalePrice;
                                // The casts to decimal keep the multiplication in decimal. This
                                // Amount is recomputed as Price times Num in the save loop, which
                                // gives the same value here.
                                tmp.Amount = (decimal)details[i].Num * (decimal)temp.ProductCount * temp.StandardSalePrice;
                                tmp.Num = details[i].Num * temp.ProductCount;
                                tmp.OutNum = 0;
                                tmp.AllocationNum = 0;
                                tmp.ProductPictureUrl = ProductBiz.GetProductImgPath(temp.ProductId, ConvertUtil.ToInt(temp.ProductSpecId));
                                tmp.DeclareCNName = temp.DeclareCNName;
                                tmp.DeclareENName = temp.DeclareENName;
                                tmp.DeclaredPrice = temp.DeclaredPrice;
                                tmp.DeclareWeight = temp.DeclareWeight;

                                tmpLst.Add(tmp);
                            }
                        }
                        else
                        {
                            // A plain line is merged with any earlier line in tmpLst that has the
                            // same ProductSpecId and Price. Component lines added earlier can also
                            // match. Component lines added later are never merged.
                            int productSpecID = Convert.ToInt32(details[i].ProductSpecId);
                            decimal price = details[i].Price;
                            var tp = tmpLst.Where(it => it.ProductSpecId == productSpecID && it.Price == price).FirstOrDefault();
                            if (tp == null) tmpLst.Add(details[i]);
                            else
                            {
                                //对已有的相同SKU进行合并                            
                                tmpLst.Remove(tp);
                                // The earlier line is removed and its Num is added to the current
                                // line. Two lines for spec 7 at price 10 with Num 1 and 2 become
                                // one line with Num 3.
                                details[i].Num = tp.Num + details[i].Num;
                                tmpLst.Add(details[i]);
                            }
                        }
                    }
                    #endregion
                    //保存已经拆分好的商品明细（此已经拆分商品可能还是组合的商品）
                    for (var i = 0; i < tmpLst.Count; i++)
                    {
                        // Every line, whether it came from the client or was expanded, is
                        // normalized here: OutNum is set to Num, Amount to Price times Num, and
                        // the currency is taken from the header.
                        tmpLst[i].OrderId = erporder.OrderId;
                        tmpLst[i].OutNum = tmpLst[i].Num; 
                        tmpLst[i].Amount = Convert.ToDecimal(tmpLst[i].Price * tmpLst[i].Num);
                        tmpLst[i].PriceCurrency = erporder.PriceCurrency;
                        // Sku is taken from ProductRealSku. Component lines set both to the same
                        // SKU, and plain lines keep whatever ProductRealSku the client sent.
                        tmpLst[i].Sku = tmpLst[i].ProductRealSku;
                        dal.ErpOrderDetail.Add(tmpLst[i]);
                    }
                    #endregion
                    #region  订单配送明细
                    /* 这里暂时默认是空，所有得字段都是Null值 */
                    if (delivery == null) delivery = new ErpDelivery();
                    // One delivery row is always created per order, even when no delivery JSON was
                    // posted.
                    delivery.OrderId = erporder.OrderId;
                    dal.ErpDelivery.Add(delivery);
                    #endregion


                    //保存到数据库中
                    dal.SaveChanges();

                    #region 将临时文件转移到订单目录

                    // Remark images are first uploaded under a temp folder for each user. Their
                    // URLs are rewritten to the order folder and the directory is moved, so the
                    // saved HTML points at the moved files.
                    if (!string.IsNullOrEmpty(orderRemarks))
                    {

                        string rootPath = HttpRuntime.AppDomainAppPath + "UploadFiles/" + WebSite.CurrentEnterpriseCode + "/Order";
                        orderRemarks = FileOperate.ReplaceHtmlImageUrl(orderRemarks, "/UploadFiles/" + WebSite.CurrentEnterpriseCode + "/Order/Temp/" + UserState.User.UserId, "/UploadFiles/" + WebSite.CurrentEnterpriseCode + "/Order/" + erporder.OrderId);
                        FileOperate.MoveDir(rootPath + "/Temp/" + UserState.User.UserId, rootPath + "/" + erporder.OrderId);

                        // The comment save result becomes the response of Edit, so a failure here
                        // is reported even though the order is already stored.
                        var commentType = GetRequestFormValue("OrderCommentType");
                        //保存描述信息
                        result = CommentBiz.SaveRelationComment("OrderComment", erporder.OrderId, orderRemarks, commentType, UserState);
                    }

                    #endregion

                    // Called after the second SaveChanges so that the saved detail rows are
                    // already in the database when it runs.
                    OrderBiz.UpdateOrderByOrderDetail(erporder.OrderId);

                    // A logistics mode is only matched automatically when the store or the
                    // logistics mode is unset. The matcher works on the same context and the
                    // delivery instance.
                    if (ConvertUtil.ToInt(delivery.StoreId) == 0 || ConvertUtil.ToInt(delivery.LogisticModeId) == 0)
                    {
                        var temp = SyncOrderBiz.MatchLogistichMode(erporder.OrderId, erporder.ErpOrderDetail.ToList(), delivery, dal);
                        if (!temp.HasError)
                        {
                            // The delivery is marked Modified so that whatever the matcher changed
                            // on it is written by this SaveChanges. When the matcher reports an
                            // error, the delivery is left as saved.
                            var mark = dal.Entry(delivery);
                            mark.State = System.Data.Entity.EntityState.Modified;
                            dal.SaveChanges();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Any failure is returned as an error result in JSON instead of an error page.
                result = ex.ToOperateResult();
            }

            return Json(result);
        }




        #endregion Order CRUD



        #region 订单详情弹窗

        /// <summary>
        /// Builds the operation-log pop-up of one order: log rows for ErpOrder with that key,
        /// joined to the acting user's names, newest first.
        /// </summary>
        [HttpPost]
        [UserRight(CheckRight = false)]
        public ActionResult GetOrderDialog(string orderid)
        {
            using (EntityFrameworkContainer dal = new EntityFrameworkContainer())
            {

                string sql = "select HgOperateLog.*,hguser.RealName,HgUser.LoginName from  HgOperateLog join HgUser on HgOperateLog.UserId=HgUser.UserId where PrimaryKeyValue=@orderid and ContentTable='ErpOrder' order by  CreateTime desc";
                // A null orderid is passed as an empty string so the SqlParameter always has a
                // value, and the query then matches no row.
                var list = dal.Database.SqlQuery<Dialog>(sql, new SqlParameter("@orderid", (object)orderid ?? string.Empty)).AsQueryable().ToList();
                return PartialView("_OrderDetailDialog", list);
            }
        }

        #endregion



        /// <summary>
        /// 货币转换
        /// </summary>
        /// <param name="currency"></param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult RateByCurrency(string currency = "USD")
        {
            OperateResult result = new OperateResult();
            decimal rate = new decimal(1);
            if (currency != "USD")
            {
                rate = CurrencyBiz.GetSalePriceRateProductByRate(currency);
            }
            result.PutValue("rate", rate);
            return Json(result);
        }


        #region 订单运费及关税

        /// <summary>
        /// 订单运费保存
        /// </summary>
        [HttpPost]
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public JsonResult SaveShippingCost()
        {
            // The order id and both amounts are parsed with ConvertUtil and passed on unchanged.
            // Validation and the write are done in OrderBiz.SaveShippingCost.
            int orderid = ConvertUtil.ToInt(GetRequestFormValue("orderId"));
            decimal shippingCost = ConvertUtil.ToDecimal(GetRequestFormValue("shippingCost"));
            decimal counterFee = ConvertUtil.ToDecimal(GetRequestFormValue("counterFee"));
            OperateResult result = OrderBiz.SaveShippingCost(orderid, shippingCost, counterFee, UserState);
            return Json(result);
        }


        #endregion


        /// <summary>
        /// 编辑配送窗口
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        [HttpGet]
        public ActionResult EditDelivery(int orderId)
        {
            // An order without a delivery row still gets an empty entity, so the edit panel
            // renders with blank fields.
            var delivery = OrderBiz.GetDeliveryByOrder(orderId);
            if (delivery == null)
                delivery = new OrderDeliveryViewEntity();
            var order = OrderBiz.GetOrderById(orderId);
            // The stored CustServiceName value is shown as its option title, looked up under
            // ErpLogisticMode for the order's RelationType.
            delivery.CustServiceName =FrameworkCacheStrategy.ColumnOptionCache.GetColumnOptionTitleByValue("ErpLogisticMode", order.RelationType, order.CustServiceName);

            ViewBag.OrderObject = order;
            return PartialView("_orderDeliveryEditPart", delivery);
        }


        /// <summary>
        /// 查看配送窗口
        /// </summary>
        /// <param name="deliveryOrderId"></param>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        [HttpGet]
        public ActionResult ViewDelivery(int? deliveryOrderId = 0)
        {
            OperateResult result = new OperateResult();
            // The view panel is filled the same way as the edit panel but uses the read-only
            // partial.
            var order = OrderBiz.GetOrderById(deliveryOrderId.Value);
            var delivery = OrderBiz.GetDeliveryByOrder(deliveryOrderId.Value);
            if (delivery == null)
                delivery = new OrderDeliveryViewEntity();
            delivery.CustServiceName =FrameworkCacheStrategy.ColumnOptionCache.GetColumnOptionTitleByValue("ErpLogisticMode", order.RelationType, order.CustServiceName);
            ViewBag.OrderObject = order;
            return PartialView("_orderDeliveryViewPart", delivery);
        }







        /// <summary>
        /// 编辑配送信息
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public JsonResult EditDelivery(ErpDelivery delivery)
        {
            OperateResult result = new OperateResult();
            // The delivery is read from the erpDelivery JSON field, not from the bound parameter.
            string deliveryJson = GetRequestFormValue("erpDelivery");
            if (string.IsNullOrWhiteSpace(deliveryJson))
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失,请重新执行此操作" });
            }
            ErpDelivery deliverydt = (ErpDelivery)Newtonsoft.Json.JsonConvert.DeserializeObject(deliveryJson, typeof(ErpDelivery));
             
            // On a failed save the result goes back as it is, with no rendered panel.
            result = OrderBiz.SaveOrderDeliver(deliverydt, UserState);
            if (result.HasError)
                return Json(result);

            //保存后重新读取配送信息用于显示
            var order = OrderBiz.GetOrderById(deliverydt.OrderId);
            var delivery2 = OrderBiz.GetDeliveryByOrder(deliverydt.OrderId);
            if (delivery2 == null)
                delivery2 = new OrderDeliveryViewEntity();
            delivery2.CustServiceName =FrameworkCacheStrategy.ColumnOptionCache.GetColumnOptionTitleByValue("ErpLogisticMode", order.RelationType, order.CustServiceName);
            ViewBag.OrderObject = order;
            // The refreshed view panel is sent back as HTML inside ResultObject, built from a
            // fresh read of the order and delivery.
            result.ResultObject = RenderPartialViewToString("_orderDeliveryViewPart", delivery2);
            return Json(result);
        }




        /// <summary>
        /// 保存订单的报关信息
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public JsonResult SaveDeclare(int? orderId)
        {
            OperateResult result = new OperateResult();

            // A missing id, or one below 1, is rejected before DeclareList is read.
            if (!orderId.HasValue || orderId < 1)
            {
                result.HasError = true;
                result.Message = "参数【orderId】丢失，请重进行此操作";
                return Json(result);
            }
            string deliverDeclareJson = GetRequestFormValue("DeclareList");
            if (string.IsNullOrEmpty(deliverDeclareJson))
            {
                result.HasError = true;
                result.Message = "参数【DeclareList】丢失，请重进行此操作";
                return Json(result);
            }
            // The declaration list is passed on as raw JSON, and parsing it is left to
            // OrderBiz.SaveOrderDeclare.
            result = OrderBiz.SaveOrderDeclare(orderId.Value, deliverDeclareJson, UserState);
            return Json(result);
        }


        /// <summary>
        /// 根据ID取发票信息
        /// </summary>
        /// <param name="CustomerId">客户ID</param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult GetInvoiceByRelationId(int CustomerId)
        { 
            // The other three arguments are passed as 0.
            return Json(CustomerBiz.GetOrderDefaultByUid(CustomerId, 0, 0, 0));
        }

        /// <summary>
        /// 根据客户ID取客户默认地址
        /// </summary>
        /// <param name="CustomerId">客户ID</param>
        /// <param name="AddressId">地址ID</param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult GetCustomerDefaultAddress(int CustomerId, int AddressId)
        {
            OperateResult result = new OperateResult();
            try
            {
                ErpAddress address = CustomerBiz.GetErpAddressDefault(CustomerId, AddressId);
                if (address != null)
                {
                    // Every property except ErpCustomer and ErpOrder is copied into a new
                    // ErpAddress by reflection. The returned JSON therefore carries plain address
                    // fields without those two related objects.
                    ErpAddress newerpadc = new ErpAddress();

                    var pro = typeof(ErpAddress).GetProperties();
                    foreach (var p in pro)
                    {
                        if (p.Name != "ErpCustomer" && p.Name != "ErpOrder")
                        {
                            p.SetValue(newerpadc, p.GetValue(address, null), null);
                        }
                    }
                    var country = CountryBiz.GetCountryByCode(address.Country);

                    // On success the client gets the bare address object, and otherwise an
                    // OperateResult, so callers must handle both shapes.
                    return Json(newerpadc);
                }
                else
                {
                    result.HasError = true;
                    result.Message = "该客户没有收货地址信息，请编辑！";
                    return Json(result);
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
                return Json(result);
            }
        }

        #region 上传文件处理
        /// <summary>
        /// 获取订单附件
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        [UserRight(CheckRight = false)]
        public JsonResult GetOrderFiles(int id)
        {
            OperateResult result = new OperateResult();

            try
            {
                // Attachments live under the enterprise virtual path in Order/{id}/file, and that
                // path is mapped to disk before listing.
                string path = calrivan.tools.WebSite.EnterpriceVirtualPath + "/Order/" + id + "/file";
                string rootPath = Server.MapPath(path);

                var filelist = FileOperate.GetFileNameList(rootPath);
                // FileList is only added when the helper returns a list. Otherwise the result
                // carries no file entry.
                if (filelist != null) result.PutValue("FileList", filelist);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }

            return Json(result);
        }

        /// <summary>
        /// 删除附件
        /// </summary>
        /// <param name="id"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        [HttpPost]
        [UserRight(CheckRight = false)]
        public JsonResult DeleteFile(string id, string fileName)
        {
            OperateResult result = new OperateResult();

            try
            {
                // Deletion goes to FileHelper with the "Order" area and the current user id, which
                // are passed along with the order id and file name.
                FileHelper.DeleteTempFileOrFile(id, fileName, "Order", UserState.User.UserId);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }

            return Json(result);
        }
        #endregion
    }
}
