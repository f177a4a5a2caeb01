/*
 * Handles the payment-reminder feature of the order controller: saving its settings, sending
 * reminder messages for chosen orders, building search filters for the reminder list, reading the
 * stored template, and passing text to a translation service. The edit action writes two settings
 * rows and switches a scheduled task in the framework database. Only if that step raised no error
 * does it insert or update the message template in a separate ERP context, so a failure there
 * leaves the first save in place. Sending loads orders by id, resolves each order's seller API
 * account, queues one message per order and flags successful orders before a single final save.
 */
using System;
using System.Web;

using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

using calrivan.entity.framework;
using calrivan.entity.erp;

using calrivan.tools;

using System.Web.Mvc;


using calrivan.model.framework;
using calrivan.model;
using calrivan.entity;
using calrivan.model.erp;

namespace calrivan.ui.erp
{
    /// <summary>
    /// 订单
    /// </summary>
    public partial class OrderController : BaseController
    {

        #region 催付管理
        [UserRight(CheckRight = true, ReplaceAction = "OrderRemindPayment")]
        [HttpPost]
        public ActionResult OrderRemindPaymentEdit(ErpMessageTemplate template)
        {
            var result = new OperateResult();

            // This conversion sits outside the try block, so a value Convert cannot parse throws
            // out of the action instead of becoming an OperateResult.
            var taskId = Convert.ToInt32(GetRequestFormValue("taskId"));

            // Only the exact value "on" (what a ticked checkbox posts) activates the task further
            // down; a missing or other value deactivates it.
            var remindPaymentState = GetRequestFormValue("RemindPaymentState");//催付是否开启
            var remindTime = GetRequestFormValue("RemindTime");//自动催付时间
            using (var hgDb = new EntityFrameworkContainer())
            {
                try
                {
                    // SingleOrDefault throws if two rows share this group and key; the catch below
                    // turns that into an error result, which also skips the template step.
                    var setObj = hgDb.HgSysSetting.SingleOrDefault(s => s.SettingGroup == "RemindPayment" && s.SettingKey == "RemindTime");
                    if (setObj == null)
                    {
                        HgSysSetting sys = new HgSysSetting();
                        sys.SettingValue = remindTime;
                        sys.SettingGroup = "RemindPayment";
                        sys.SettingKey = "RemindTime";
                        sys.SettingTitle = "自动催付时间";
                        sys.SettingType = calrivan.entity.framework.EnumSysSettingType.Text;
                        sys.AllowEdit = true;
                        sys.OrderNo = 5;
                        sys.SettingOption = "";
                        sys.Remarks = "设置自动催付时订单在下单多少分钟后未付款自动提醒";
                        hgDb.HgSysSetting.Add(sys);
                    }
                    else
                    {
                        // The entity is already tracked, so setting its state before the value
                        // still saves the new value, with all columns marked modified.
                        hgDb.Entry(setObj).State = System.Data.Entity.EntityState.Modified;
                        setObj.SettingValue = remindTime;
                    }


                    var RemindOrderValue1 = GetRequestFormValue("RemindOrderValue1");
                    var RemindOrderValue2 = GetRequestFormValue("RemindOrderValue2");
                    // Both bounds are stored in one text setting, e.g. "100" and "500" become
                    // "100-500"; two empty fields store "-".
                    var val = RemindOrderValue1 + "-" + RemindOrderValue2;
                    var setObj2 =hgDb.HgSysSetting.SingleOrDefault(s => s.SettingGroup == "RemindPayment" && s.SettingKey == "RemindOrderValue");
                    if (setObj2 == null)
                    {
                        HgSysSetting sys = new HgSysSetting();
                        sys.SettingValue = val;
                        sys.SettingGroup = "RemindPayment";
                        sys.SettingKey = "RemindOrderValue";
                        sys.SettingTitle = "自动催付时间";
                        sys.SettingType = calrivan.entity.framework.EnumSysSettingType.Text;
                        sys.AllowEdit = true;
                        sys.OrderNo = 10;
                        sys.SettingOption = "";
                        sys.Remarks = "设置自动催付时自动催付的订单总额范围";
                        hgDb.HgSysSetting.Add(sys);
                    }
                    else
                    {
                        hgDb.Entry(setObj2).State = System.Data.Entity.EntityState.Modified;
                        setObj2.SettingValue = val;
                    }




                    //开启关闭自动催付任务


                    var taskObj = hgDb.HgTask.Where(m => m.TaskId == taskId).FirstOrDefault();
                    // When the task is missing, SaveChanges is never reached, so the two setting
                    // changes above are discarded and HasError stops the template update.
                    if (taskObj == null)
                    {
                        result.HasError = true;
                        result.Message = "自动催付任务不存在";
                    }
                    else
                    {
                        hgDb.Entry(taskObj).State = System.Data.Entity.EntityState.Modified;
                        if (remindPaymentState == "on")
                        {
                            taskObj.IsActive = true;
                        }
                        else
                        {
                            taskObj.IsActive = false;
                        }
                        // Saves both settings and the task flag together; the edit event is raised
                        // only after they are stored.
                        hgDb.SaveChanges();
                        TaskBiz.TriggerEditTaskEvent(taskObj);
                    }
                }
                catch (Exception ex)
                {

                    // Any exception here, including a duplicate setting row, replaces the result
                    // and blocks the template step.
                    result = ex.ToOperateResult();
                }
            }

            if (!result.HasError)
            {
                using (calrivan.entity.erp.EntityErpContainer hgDb = new calrivan.entity.erp.EntityErpContainer())
                {
                    try
                    {
                        // A TemplateId of 0 means the posted template is new; its fixed title is
                        // what GetRemidMsg searches for later.
                        if (template.TemplateId == 0)
                        {
                            template.Title = "催付信息模板";
                            template.IsActive = true;
                            template.CreateTime = DateTime.Now;
                            template.Creator = UserState.User.RealName;

                            hgDb.ErpMessageTemplate.Add(template);
                        }
                        else
                        {
                            // Only the content is copied onto the stored template; if no row has
                            // this id, Find yields null and the resulting exception is caught
                            // below.
                            hgDb.ErpMessageTemplate.Find(template.TemplateId).Content = template.Content;
                        }
                        hgDb.SaveChanges();

                    }
                    catch (Exception ex)
                    {
                        result = ex.ToOperateResult();
                    }
                }
            }
            return Json(result);
        }

        /// <summary>
        /// 发送催付信息
        /// </summary>
        /// <param name="orderIds"></param>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "OrderRemindPayment")]
        public JsonResult SendRemindPayment(string orderIds, string msgContent)
        {
            // Collects one HTML line per order (ending in <br/>) plus any exception message,
            // returned to the caller as a single JSON string.
            StringBuilder sbLog = new StringBuilder();
                using (calrivan.entity.erp.EntityErpContainer hgDb = new calrivan.entity.erp.EntityErpContainer())
                {
                    try
                    {
                        // Ids that do not parse as long are dropped, e.g. "12, abc,34" keeps "12"
                        // and "34" and the query becomes "in (12,34)"; input with no valid id
                        // produces "in ()".
                        var idList = (orderIds ?? "").Split(',').Select(s => s.Trim()).Where(s => { long n; return long.TryParse(s, out n); });
                        StringBuilder strQuery = new StringBuilder();
                        strQuery.AppendLine("select * from ErpOrder where OrderId in (" + String.Join(",", idList) + ")");
                        // Rows returned by Database.SqlQuery are not tracked by the context, which
                        // is why each updated order is attached through Entry below.
                        var orders = hgDb.Database.SqlQuery<ErpOrder>(strQuery.ToString()).ToList();

                        foreach (var order in orders)
                        {

                            // Orders whose seller account cannot be resolved are logged and
                            // skipped, so they keep their unreminded state.
                            var apiUser = calrivan.model.erp.ApiUserBiz.GetApiUserByUserHashCode(order.UserHashCode);
                            if (apiUser == null)
                            {
                                sbLog.AppendLine("订单[" + order.OrderNo + "]未发现卖家客户信息，催付信息发送失败<br/>");
                                continue;
                            }

                            //msgContent 为模版内容+订单信息            
                            var content = calrivan.model.erp.AutoOperationOrder.GetContent(order.OrderId, msgContent);

                            // A failure for one order is only logged; the loop carries on with the
                            // next order.
                            var opResult = SyncMessageBiz.AddOrderMessage(
                                apiUser,
                                order.RelationType,
                                order.RelationId,
                                content);
                            if (!opResult.HasError)
                            {
                                //修改订单的催付状迹
                                hgDb.Entry(order).State = System.Data.Entity.EntityState.Modified;
                                // The Entry call just before attaches the untracked order as
                                // Modified, so SaveChanges writes these two fields along with its
                                // other columns.
                                order.IsRemindPayment = true;
                                order.RemindPaymentTime = DateTime.Now;

                                sbLog.AppendLine("订单[" + order.OrderNo + "]催付信息发送成功<br/>");
                            }
                            else
                            {
                                sbLog.AppendLine("订单[" + order.OrderNo + "]催付信息发送失败(" + opResult.Message + ")<br/>");
                            }
                        }
                        // Flags for all successful orders are written in this one save; if it
                        // throws, none are stored even though the log already reports them as
                        // sent.
                        hgDb.SaveChanges();

                    }
                    catch (Exception ex)
                    {
                        ex.ToOperateResult();
                        // The exception text is appended to the same log, so the caller sees it
                        // after any per-order lines already written.
                        sbLog.AppendLine(ex.Message);
                    }
                }

            return Json(sbLog.ToString());
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// Turns posted hidden form fields into SQLQuery conditions, each pairing a template that
        /// has numbered placeholders with its argument values; empty fields add no condition.
        /// </summary>
        private List<SQLQuery> GetOrderRemindPaymentQueryList()
        {
            var queryList = new List<SQLQuery>();

            var searchType = GetRequestFormValue("hidChoose");
            var searchKey = GetRequestFormValue("txtSearchKey");
            //单据号
            if (searchType == "OrderNO")
            {
                if (!string.IsNullOrEmpty(searchKey))
                {
                    // Trim removes leading and trailing commas, e.g. "A1,B2," gives two keys; a
                    // single key is matched with LIKE, several keys must match exactly.
                    var keyArray = searchKey.Trim(',').Split(',');
                    var strLength = keyArray.Length;
                    if (strLength == 1)
                    {
                        queryList.Add(new SQLQuery("( OrderNo like '%{0}%')", keyArray));
                    }
                    else
                    {
                        // Builds one quoted placeholder per key, e.g. three keys give
                        // "'{0}','{1}','{2}'" for the IN list.
                        var jointStr = keyArray.Select((s, i) => "'{" + i + "}'").ToArray();
                        queryList.Add(new SQLQuery("( OrderNo in(" + String.Join(",", jointStr) + "))", keyArray));
                    }

                }
            }
            //收货人
            else if (searchType == "Contact")
            {
                if (!string.IsNullOrEmpty(searchKey))
                {
                    queryList.Add(new SQLQuery("(Contact LIKE '%{0}%')", searchKey));
                }
            }

            //api渠道账号
            var apiAccountItems = GetRequestFormValue("hidApiAccountItems");
            if (!string.IsNullOrEmpty(apiAccountItems))
            {
                var keyArray = apiAccountItems.Trim(',').Split(',');
                // Explicitly chosen accounts are reduced to those the current user owns before
                // they reach the condition.
                keyArray = ApiUserBiz.FilterOwnedHashCodes(UserState, keyArray);
                var jointStr = keyArray.Select((s, i) => "'{" + i + "}'").ToArray();
                queryList.Add(new SQLQuery("ErpOrder.UserHashCode in (" + String.Join(",", jointStr) + ")", keyArray));
            }
            else
            {
                //如果不是管理员 查询当前卖家所有账号的
                if (UserState.User.IsAdmin == false)
                {
                    var apiUserList = ApiUserBiz.GetCurrentApiUserList(UserState);
                    if (apiUserList.Count > 0)
                    {
                        var keyArray = apiUserList.Select(a => a.UserHashCode.ToString()).ToArray();

                        var jointStr = keyArray.Select((s, i) => "{" + i + "}").ToArray();
                        queryList.Add(new SQLQuery("ErpOrder.UserHashCode in (" + String.Join(",", jointStr) + ")", keyArray));
                    }
                    else
                    {
                        // A user with no API accounts gets a condition that pins UserHashCode to
                        // '0' instead of having no account filter.
                        queryList.Add(new SQLQuery("ErpOrder.UserHashCode ='0'", null));
                    }
                }
            }

            //是否催付过
            var pay = GetRequestFormValue("hidOrderStatusCodes");
            if (!string.IsNullOrEmpty(pay))
            {
                // The posted value is passed straight through as the IsRemindPayment comparison
                // value.
                queryList.Add(new SQLQuery("ErpOrder.IsRemindPayment={0}", pay));

            }


            // 配送方式
            var shippingId = GetRequestFormValue("hidStore");

            if (!string.IsNullOrEmpty(shippingId))
            {
                // This condition refers to ErpDelivery columns, so the query built from this list
                // has to include that table.
                queryList.Add(new SQLQuery("ErpDelivery.StoreId={0}", shippingId));
            }


            //sku 数量
            var skus = GetRequestFormValue("hidSkus");

            if (!string.IsNullOrEmpty(skus))
            {
                // "1" selects orders with more than one detail row; any other non-empty value
                // selects orders with exactly one.
                if (skus == "1")
                {
                    queryList.Add(new SQLQuery("ErpOrder.orderId IN(SELECT OrderId FROM ErpOrderDetail group by  OrderId having COUNT(OrderId)>1)"));
                }
                else
                {
                    queryList.Add(new SQLQuery("ErpOrder.orderId IN(SELECT OrderId FROM ErpOrderDetail group by  OrderId having COUNT(OrderId)=1)"));
                }
            }

            //订单备注
            var mark = GetRequestFormValue("hidMark");
            if (!string.IsNullOrEmpty(mark))
            {
                // Matches orders linked to the chosen mark through HgMarkRelation rows in the
                // 'Order' group.
                queryList.Add(new SQLQuery("ErpOrder.OrderId IN (SELECT RelationId FROM HgMarkRelation WHERE MarkGroup='Order' AND MarkId={0})", mark));
            }



            return queryList;
        }


        #endregion

        #region 百度翻译
        [UserRight(CheckRight = false)]
        public JsonResult BaiduTranslateApi(string query, string from, string to)
        {


            // The service address comes from the BaiduTranslateUrl app setting.
            String url = System.Configuration.ConfigurationManager.AppSettings["BaiduTranslateUrl"];

            // Only the text itself is URL-encoded; from and to are appended as given.
            string queryStr = "q=" + HttpUtility.UrlEncode(query) + "&client_id=YOUR_CLIENT_ID&from=" + from + "&to=" + to;

            var result = calrivan.tools.BaiduTranslateApi.request(url, queryStr);
            var json = Newtonsoft.Json.Linq.JObject.Parse(result);
            var jarr = json.GetValue("trans_result") as Newtonsoft.Json.Linq.JArray;
            string strResult = "";
            // Each entry's "dst" text is followed by a newline, e.g. two segments "a" and "b" give
            // "a\nb\n".
            foreach (var item in jarr)
            {
                strResult = strResult + ((item as Newtonsoft.Json.Linq.JObject).GetStringValue("dst", "")) + "\n";

            }

            return Json(strResult);
        }
        #endregion

        /// <summary>
        /// 获取订单自动催付模板信息
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "OrderRemindPayment")]
        public JsonResult GetRemidMsg()
        {
            using (calrivan.entity.erp.EntityErpContainer hgDb = new calrivan.entity.erp.EntityErpContainer())
            {
                // Finds the template by the fixed title given when it was first created in
                // OrderRemindPaymentEdit; if none exists, an empty string is returned.
                var messageinfo = hgDb.ErpMessageTemplate.Where(m => m.Title == "催付信息模板").FirstOrDefault();
                if (messageinfo == null)
                {
                    return Json("");
                }
                return Json(messageinfo.Content);
            }
        }
    }
}
