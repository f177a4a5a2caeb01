/*
 * Serves the message-template pages of the sync area: listing, editing, deleting and picking
 * templates, and filling one template with an order's data. Reads go straight to
 * EntityErpContainer, and each action opens and disposes its own context. Saving and deleting go
 * through SyncMessageBiz with the current UserState and come back as an OperateResult in JSON.
 * GetTemplateOrderMessage takes the order rows from MessageTemplateBiz, folds them into one set of
 * values and puts those values in place of the bracketed placeholders in the template's Content.
 */
using calrivan.entity.erp;
using calrivan.entity.framework;
using calrivan.model.erp;
using calrivan.tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace calrivan.ui.erp.Controllers.sync
{
    /// <summary>
    /// 同步系统（邮件、纠纷等）常用操作控制器
    /// </summary>
    public class SyncCommonController : calrivan.model.framework.BaseController
    {

        public ActionResult MessageTemplate()
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Newest templates come first because the list is sorted by TemplateId descending.
                List<ErpMessageTemplate> model = db.ErpMessageTemplate.AsQueryable().OrderByDescending(t => t.TemplateId).ToList();
                if (model == null) model = new List<ErpMessageTemplate>();
                return View(model);
            }
        }

        [HttpGet]
        public ActionResult EditTemplate(int? id)
        {
            // The placeholder list for the editor is loaded before the id check, so both the new
            // and the edit view get it.
            ViewBag.TemplatePara = ErpMessageTemplateType.GetMessageTemplatePara("EnterpriseReplyMessage");
            // A missing, zero or negative id opens the form with an empty template, which is the
            // path for creating one.
            if (!id.HasValue || id < 1) return View(new ErpMessageTemplate());

            using (EntityErpContainer db = new EntityErpContainer())
            {
                // SingleOrDefault gives null when no template has this id, and that becomes a 404;
                // more than one match would throw.
                ErpMessageTemplate model = db.ErpMessageTemplate.Where(t => t.TemplateId == id).SingleOrDefault();
                if (model == null) return HttpNotFound();

                return View(model);
            }
        }

        [HttpPost]
        public JsonResult EditTemplate(ErpMessageTemplate template)
        {
            // Inserting versus updating and any validation are left to SyncMessageBiz; the
            // OperateResult is returned as JSON for the page script.
            OperateResult operateResult = SyncMessageBiz.SaveMessageTemplateObject(template, UserState);
            return Json(operateResult);
        }

        [HttpPost]
        public JsonResult DeleteTemplate(int id)
        {
            OperateResult operateResult = SyncMessageBiz.DeleteMessageTemplate(id, UserState);
            return Json(operateResult);
        }

        [UserRight(CheckRight = false)]
        public ActionResult SelectTemplate()
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Only templates with IsActive set are offered for selection, newest first.
                List<ErpMessageTemplate> model = db.ErpMessageTemplate.Where(m => m.IsActive == true).AsQueryable().OrderByDescending(t => t.TemplateId).ToList();
                if (model == null) model = new List<ErpMessageTemplate>();
                return View(model);
            }
        }

        [UserRight(CheckRight = false)]
        public JsonResult GetTemplateOrderMessage(int orderId, int TemplateId)
        {
            OperateResult operateResult = new OperateResult();
            //商品名称
            string productName = "";
            //运费
            decimal shippingMoney = 0;
            //订单号
            string OrderNo = "";
            //运费付款时间
            DateTime PayTime = new DateTime();
            //发货方式
            string payServiceName = "";
            //追踪号 
            string LogisticTransitNo = string.Empty;
            //地址
            string Address = string.Empty;
            //区域
            string Country = string.Empty;
            //收件人
            string CustomerUserName = string.Empty;
            //Phone
            string Phone = string.Empty;
            //账号名称
            string UserName = string.Empty;
            //邮编
            string ZipCode = string.Empty;
            // The values below are all taken from these order rows.
            List<MessageTemplateCouml> product = MessageTemplateBiz.GetTemplateMessage(orderId);
                if (product.Count == 0)
                {
                }
                else
                {
                    // Product names build up across rows, while every other value is overwritten,
                    // so the last row wins; e.g. rows with products "A" then "B" give productName
                    // "A,B" and the customer, address, amount and order number of the "B" row.
                    foreach (var item in product)
                    {
                        if (string.IsNullOrEmpty(productName))
                        {
                            productName += item.ProductName;
                        }
                        else
                        {
                            productName = productName + "," + item.ProductName;
                        }
                        shippingMoney = item.TotalAmount;
                        // A row without OperateTime falls back to the current time.
                        PayTime = item.OperateTime ?? DateTime.Now;
                        CustomerUserName = item.CustomerName;
                        LogisticTransitNo = item.LogisticTransitNo;
                        Address = item.Address;
                        Country = item.Country;
                        payServiceName = item.ServiceName;
                        Phone = item.Phone;
                        UserName = item.UserName;
                        ZipCode = item.ZipCode;
                        OrderNo = item.OrderNo;
                    }
                }
               
           
                using (EntityErpContainer context = new EntityErpContainer())
                {
                    var template = context.ErpMessageTemplate.Find(TemplateId);
                    // An unknown TemplateId returns HasError without any Content.
                    if (template == null)
                    {
                        operateResult.HasError = true;
                        return Json(operateResult);
                    }
                    // With no order rows the placeholders are left as they are, and the raw
                    // template text is returned.
                    if (product.Count == 0)
                    {
                    }
                    else 
                    {
                        template.Content = template.Content.Replace("[订单号]", OrderNo);
                        template.Content = template.Content.Replace("[客户名称]", CustomerUserName);
                        template.Content = template.Content.Replace("[订单产品名称]", productName);
                        template.Content = template.Content.Replace("[追踪号]", LogisticTransitNo);
                        // The tracking link and tracking history placeholders are cleared with an
                        // empty string because no value for them is gathered here.
                        template.Content = template.Content.Replace("[追踪链接]", "");
                        template.Content = template.Content.Replace("[承运商]", payServiceName);
                        template.Content = template.Content.Replace("[追踪过程]", "");
                        template.Content = template.Content.Replace("[卖家店铺名称]", UserName);
                        template.Content = template.Content.Replace("[国家]", Country);
                        template.Content = template.Content.Replace("[收件人地址]", Address);
                        template.Content = template.Content.Replace("[邮编]", ZipCode);
                        template.Content = template.Content.Replace("[卖家电话]", Phone);
                        // The amount and the time are formatted with the default ToString, so
                        // their text follows the server's current culture.
                        template.Content = template.Content.Replace("[订单金额]", shippingMoney.ToString());
                        template.Content = template.Content.Replace("[最后更新时间]", PayTime.ToString());
                    }
                    // The filled text reaches the caller under the "Content" key of MapData.
                    operateResult.MapData.Add("Content", template.Content);
                }
           
            return Json(operateResult);
        }
    }
}
