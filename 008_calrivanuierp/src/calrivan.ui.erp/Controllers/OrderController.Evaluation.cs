/*
 * Backs the automatic order evaluation screen. The listing action builds a list of SQLQuery filter
 * clauses, either from posted form fields or, on a plain GET, from the user's authorized API
 * accounts. It pages waiting-evaluation orders through AutoOperationOrder and fills ViewBag with
 * each order's detail rows, flag marks and status names. The other actions sync waiting orders for
 * Aliexpress accounts and queue evaluations for a comma-separated list of orders. They also read
 * and save three things: the evaluation score setting, the evaluation task's active flag and the
 * message template, which is found by its fixed title.
 */
using calrivan.control;
using calrivan.entity.erp;
using calrivan.entity.framework;
using calrivan.model.framework;
using calrivan.model.erp;
using calrivan.tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;

namespace calrivan.ui.erp
{
    public partial class OrderController : BaseController
    {
        /// <summary>
        /// erp_自动评价界面
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public ActionResult OrderAutoEvaluation(int pageIndex = 1, int pageSize = 20)
        {
            // Only on POST do filters come from the helper, which applies its own account
            // restriction; a GET builds the account restriction inline below.
            List<SQLQuery> parameters = null;
            if (Request.HttpMethod == "POST")
            {
                parameters = GetOrderAutoEvaluationQueryList();
            }
            else
            {
                parameters = new List<SQLQuery>();
                // ViewBag.AccountList is filled only on GET; a POST leaves it unset.
                List<ErpApiUser> authorizeList = ApiUserBiz.GetCurrentApiUserList(UserState);
                ViewBag.AccountList = authorizeList;
                if (!UserState.User.IsAdmin)
                {
                    if (authorizeList.Count > 0)
                    {
                        //客户授权单店铺或单平台只显示对应的店铺信息列表
                        string[] paramUserHashCode = authorizeList.Select(a => a.UserHashCode.ToString()).ToArray();
                        // Each hash code becomes a numbered, quoted placeholder, so two accounts
                        // give ErpOrder.UserHashCode in ('{0}','{1}') with the codes passed as the
                        // arguments.
                        string[] paraSus = paramUserHashCode.Select((s, i) => "'{" + i.ToString() + "}'").ToArray();
                        parameters.Add(new SQLQuery("ErpOrder.UserHashCode in (" + string.Join(",", paraSus) + ")", paramUserHashCode));
                    }
                    else
                    {
                        // A non-admin with no authorized accounts is limited to UserHashCode '0',
                        // which takes the place of an empty IN list.
                        parameters.Add(new SQLQuery("ErpOrder.UserHashCode ='0'", null));
                    }
                }
            }

            // Any value other than CombinPackage or SplitPackage, including an absent field, falls
            // to the default, which admits Normal, CombinPackage and SplitPackage orders.
            string mark = GetRequestFormValue("hidSystemMark");
            switch (mark)
            {
                case "CombinPackage"://选择合并
                    parameters.Add(new SQLQuery(" ErpOrder.OrderMark='{0}'", "CombinPackage"));
                    break;
                case "SplitPackage"://选择拆分
                    parameters.Add(new SQLQuery(" ErpOrder.OrderMark='{0}'", "SplitPackage"));
                    break;
                default://全部
                    parameters.Add(new SQLQuery(" (ErpOrder.OrderMark='{0}' OR ErpOrder.OrderMark='{1}' OR ErpOrder.OrderMark='{2}')", "CombinPackage", "Normal", "SplitPackage"));
                    break;
            }

            // Abandoned orders are excluded whatever the other filters are.
            parameters.Add(new SQLQuery(" ErpOrder.IsAbandoned={0}", "0"));

            //排序
            string sortQuery = string.Empty;
            string hidSort = GetRequestFormValue("hidSort");
            string hidSortType = GetRequestFormValue("hidSortType");
            // The sort column is accepted only when it is letters, digits, underscores and dots,
            // because it is concatenated into the sort text rather than passed as an argument. A
            // direction other than asc or desc (case-insensitive) is blanked, so hidSort=OrderNo
            // with hidSortType=up gives "OrderNo ".
            if (!string.IsNullOrEmpty(hidSort) && Regex.IsMatch(hidSort, @"^[A-Za-z0-9_\.]+$"))
            {
                if (!string.Equals(hidSortType, "asc", StringComparison.OrdinalIgnoreCase) && !string.Equals(hidSortType, "desc", StringComparison.OrdinalIgnoreCase)) hidSortType = string.Empty;
                sortQuery = hidSort + " " + hidSortType;
            }
            PagedList<OrderViewEntity> datapPaged = AutoOperationOrder.GetWaitEvaluatedOrderTableList(parameters, pageIndex, pageSize, sortQuery);

            // Collects the page's order ids twice: as an array for the detail query, and as a
            // string with a trailing comma, such as "12,15,", for the mark lookup.
            int[] orderIds = new int[datapPaged.Count];
            string orderIdsStr = string.Empty;
            int ii = 0;
            foreach (OrderViewEntity order in datapPaged)
            {
                orderIds[ii++] = order.OrderId;
                orderIdsStr += order.OrderId + ",";
            }
            
            var spk_List = new Dictionary<int, List<OrderViewDetailEntity>>();
            // Details for the whole page are fetched in one call and then grouped per order. An
            // order with no detail rows still gets an empty list, so the view can index spk_List
            // by any listed order id.
            var detailList = SyncOrderBiz.GetOrderDetailViewByOrderId(orderIds, "");
            for (int i = 0; i < orderIds.Length; i++)
            {
                spk_List[orderIds[i]] = detailList.Where(d => d.OrderId == orderIds[i]).ToList();
            }

            //订单小旗帜备注
            List<MarkRelationViewEntity> RelationMarkList = new List<MarkRelationViewEntity>();
            // On an empty page the mark lookup is skipped and the view gets an empty list.
            if (!string.IsNullOrEmpty(orderIdsStr)) RelationMarkList = MarkRelationBiz.GetRelationMarkByRelationIds("Order", orderIdsStr);
            ViewBag.MarkRelationList = RelationMarkList;
            ViewBag.OrderDetailList = spk_List;

            GetSaleType();
            Dictionary<string, string> states = new Dictionary<string, string>();
            // Maps each EnumOrderStatus numeric value, as a string key, to its member name; a
            // member whose value is 2 is stored under "2".
            foreach (var s in System.Enum.GetValues(typeof(EnumOrderStatus)))
            {
                int key = Convert.ToInt32(s);
                var val = Enum.GetName(typeof(EnumOrderStatus), s);
                states.Add(key.ToString(), val);
            }
            ViewBag.OrderStatusList = states;
            
            // Ajax requests get only the partial table; other requests get the full view with the
            // same paged model.
            if (Request.IsAjaxRequest()) return PartialView("_orderAutoEvaluation", datapPaged);
            else return View(datapPaged);
        }

        /// <summary>
        /// erp_同步等待订单
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "OrderAutoEvaluation")]
        public JsonResult SyntEvaluationOrder()
        {
            // Only the current user's accounts whose UserFrom is Aliexpress are synced, one after
            // another. The reply is the same fixed message for any number of accounts, including
            // none.
            List<ErpApiUser> users = ApiUserBiz.GetCurrentApiUserList(UserState).Where(m => m.UserFrom == EnumErpApi.Aliexpress.ToString()).ToList();
            foreach (ErpApiUser user in users)
            {                
                AutoOperationOrder.SyncWaitEvaluatedOrder(user);
            }
            return Json("同步完成");
        }

        /// <summary>
        /// 添加自动评价任务
        /// </summary>
        /// <param name="orderIds"></param>
        /// <param name="scode"></param>
        /// <param name="msgContent"></param>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "OrderAutoEvaluation")]
        public JsonResult SendEvaluation(string orderIds, string scode, string msgContent)
        {
            StringBuilder html = new StringBuilder();
            // The split does no trimming, so a trailing comma yields an empty entry that is still
            // passed to SendEvaluation. Each result message becomes one line of the returned HTML.
            string[] ordes = orderIds.Split(',');
            foreach (string s in ordes)
            {
                OperateResult result = AutoOperationOrder.SendEvaluation(s, scode, msgContent);
                html.AppendLine(result.Message + "<br/>");
            }
            return Json(html.ToString());
        }

        /// <summary>
        /// 自动评价模板信息及评论分数
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "OrderAutoEvaluation")]
        public JsonResult GetEvaluationMsg()
        {
            OperateResult result = new OperateResult();

            using (EntityErpContainer erpContext = new EntityErpContainer())
            {
                // The template is found by its fixed title, the same title the edit actions use.
                // FirstOrDefault takes the first row if several match.
                ErpMessageTemplate template = erpContext.ErpMessageTemplate.Where(m => m.Title == "评价信息模板").FirstOrDefault();
                string score = AutoOperationOrder.GetSysSettingValueByGroupAndKey(EnumSysSettingGroup.AutoEvaluation.ToString(), EnumAutoEvaluationSetting.EvaluationScore.ToString());
                // A missing or empty score setting is reported as "1".
                if (string.IsNullOrEmpty(score))
                {
                    result.MapData["score"] = "1";
                }
                else
                {
                    result.MapData["score"] = score;
                }
                // Without a template the content is an empty string, so the client gets both the
                // score and content keys either way.
                if (template == null)
                {
                    result.MapData["content"] = "";
                    return Json(result);
                }
                result.MapData["content"] = template.Content;
                return Json(result);
            }
        }

        /// <summary>
        /// 自动评价的评论和评分(自动评价的其他功能与自动提醒一样)
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "OrderAutoEvaluation")]
        [HttpGet]
        public ActionResult OrderAutoEvaluationEdit()
        {
            using (EntityErpContainer erpContext = new EntityErpContainer())
            {
                // Unlike GetEvaluationMsg, the stored value is passed to the view as is, without
                // the "1" default.
                ViewBag.Score = AutoOperationOrder.GetSysSettingValueByGroupAndKey(EnumSysSettingGroup.AutoEvaluation.ToString(), EnumAutoEvaluationSetting.EvaluationScore.ToString());
                ErpMessageTemplate template = erpContext.ErpMessageTemplate.Where(m => m.Title == "评价信息模板").FirstOrDefault();
                // A blank template has TemplateId 0, which tells the POST action to insert rather
                // than update.
                if (template == null) template = new ErpMessageTemplate();
                return View(template);
            }
        }

        /// <summary>
        /// 自动评价的评论和评分(自动评价的其他功能与自动提醒一样)
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "OrderAutoEvaluation")]
        [HttpPost]
        public ActionResult OrderAutoEvaluationEdit(ErpMessageTemplate template)
        {
            OperateResult result = new OperateResult();
            using (EntityFrameworkContainer framewrokContext = new EntityFrameworkContainer())
            {
                try
                {
                    // Text in taskId that is not a number makes Convert.ToInt32 throw
                    // FormatException, which the catch below turns into the result.
                    var para = new
                    {
                        taskId = Convert.ToInt32(GetRequestFormValue("taskId")),
                    };
                    string isActive = GetRequestFormValue("RemindPaymentState");
                    string score = GetRequestFormValue("score");
                    // Group and key equal the enum names the readers above use, so this is the
                    // same setting they read. SingleOrDefault throws if the pair occurs twice, and
                    // the catch reports it.
                    HgSysSetting sysSetting = framewrokContext.HgSysSetting.Where(s => s.SettingGroup == "AutoEvaluation" && s.SettingKey == "EvaluationScore").SingleOrDefault();
                    if (sysSetting == null)//没有则添加，存在则修改
                    {
                        sysSetting = new HgSysSetting();
                        sysSetting.SettingValue = score;
                        sysSetting.SettingGroup = "AutoEvaluation";
                        sysSetting.SettingKey = "EvaluationScore";
                        sysSetting.SettingTitle = "自动评价分数";
                        sysSetting.SettingType = EnumSysSettingType.Text;
                        sysSetting.AllowEdit = true;
                        sysSetting.OrderNo = 5;
                        sysSetting.SettingOption = "";
                        sysSetting.Remarks = "设置自动评价时自动评价分数";
                        framewrokContext.HgSysSetting.Add(sysSetting);
                    }
                    else
                    {
                        // The existing row is marked Modified as a whole, so all of its columns
                        // are written, not only SettingValue.
                        var entity = framewrokContext.Entry<HgSysSetting>(sysSetting);
                        entity.State = EntityState.Modified;
                        sysSetting.SettingValue = score;
                    }
                    HgTask task = framewrokContext.HgTask.Where(m => m.TaskId == para.taskId).FirstOrDefault();
                    // With no task, the setting change is never saved, because SaveChanges runs
                    // only in the other branch. HasError also skips the template update below.
                    if (task == null)
                    {
                        result.HasError = true;
                        result.Message = "自动评价任务不存在";
                    }
                    else
                    {
                        var entity = framewrokContext.Entry<HgTask>(task);
                        entity.State = EntityState.Modified;
                        // A checkbox posts "on" only when it is ticked; an unticked or absent box
                        // deactivates the task.
                        if (isActive == "on")
                        {
                            task.IsActive = true;
                        }
                        else
                        {
                            task.IsActive = false;
                        }
                        // One SaveChanges commits the score setting and the task flag together,
                        // before the edit event is raised for the saved task.
                        framewrokContext.SaveChanges();
                        TaskBiz.TriggerEditTaskEvent(task);
                    }
                }
                catch (Exception ex)
                {
                    result = ex.ToOperateResult();
                }
            }
            if (!result.HasError)
            {
                // The template is written in a separate context. A failure here leaves the setting
                // and task changes already committed, and only this exception is reported.
                using (EntityErpContainer erpContext = new EntityErpContainer())
                {
                    try
                    {
                        // TemplateId 0 means the blank template from the GET action was posted
                        // back. It is inserted under the fixed title that the readers look up.
                        if (template.TemplateId == 0)
                        {
                            template.Title = "评价信息模板";
                            template.IsActive = true;
                            template.CreateTime = DateTime.Now;
                            template.Creator = base.UserState.User.RealName;
                            erpContext.ErpMessageTemplate.Add(template);
                        }
                        else
                        {
                            // Only Content is copied onto the tracked row; the other posted fields
                            // are ignored.
                            erpContext.ErpMessageTemplate.Find(template.TemplateId).Content = template.Content;
                        }
                        erpContext.SaveChanges();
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
        /// Builds the POST filters from hidden form fields. Each clause carries numbered
        /// placeholders that are filled from the values passed with it. The caller then appends the
        /// order-mark and abandoned filters.
        /// </summary>
        private List<SQLQuery> GetOrderAutoEvaluationQueryList()
        {
            List<SQLQuery> parameters = new List<SQLQuery>();

            string Choose = GetRequestFormValue("hidChoose");
            string inputValue = GetRequestFormValue("txtSearchKey");

            if (Choose == "OrderNO")//订单编号
            {
                if (!string.IsNullOrEmpty(inputValue))
                {
                    // Leading and trailing commas are trimmed first. A single value gives a
                    // substring match, so "123" finds any OrderNo containing 123, while "A1,A2"
                    // becomes an exact in ('{0}','{1}') match.
                    string[] param = inputValue.Trim(',').Split(',');
                    int paraCount = param.Length;
                    if (paraCount == 1)
                    {
                        parameters.Add(new SQLQuery("( OrderNo like '%{0}%')", param));
                    }
                    else
                    {
                        string[] paraSus = param.Select((s, i) => "'{" + i.ToString() + "}'").ToArray();
                        parameters.Add(new SQLQuery("( OrderNo in(" + string.Join(",", paraSus) + "))", param));
                    }
                }
            }
            else if (Choose == "Contact")//客户编号
            {
                if (!string.IsNullOrEmpty(inputValue))
                {
                    parameters.Add(new SQLQuery("(Contact LIKE '%{0}%')", inputValue));
                }
            }
            //账号
            string apiAccountItems = GetRequestFormValue("hidApiAccountItems");
            if (!string.IsNullOrEmpty(apiAccountItems))
            {
                string[] param = apiAccountItems.Trim(',').Split(',');
                // The chosen account codes go through FilterOwnedHashCodes with the user state
                // before they become the IN list.
                param = ApiUserBiz.FilterOwnedHashCodes(UserState, param);
                string[] paraSus = param.Select((s, i) => "'{" + i.ToString() + "}'").ToArray();
                parameters.Add(new SQLQuery("ErpOrder.UserHashCode in (" + string.Join(",", paraSus) + ")", param));
            }
            else
            {
                // With no accounts chosen, admins get no account filter. Other users are limited
                // to their authorized accounts, or to '0' when they have none.
                if (!UserState.User.IsAdmin)
                {
                    //只查询已授权的接口用户
                    List<ErpApiUser> authorizeList = ApiUserBiz.GetCurrentApiUserList(UserState);
                    if (authorizeList.Count > 0)
                    {
                        //客户授权单店铺或单平台只显示对应的店铺信息列表
                        string[] paramUserHashCode = authorizeList.Select(a => a.UserHashCode.ToString()).ToArray();
                        string[] paraSus = paramUserHashCode.Select((s, i) => "{" + i.ToString() + "}").ToArray();
                        parameters.Add(new SQLQuery("ErpOrder.UserHashCode in (" + string.Join(",", paraSus) + ")", paramUserHashCode));
                    }
                    else
                    {
                        parameters.Add(new SQLQuery("ErpOrder.UserHashCode ='0'", null));
                    }
                }
            }
            string evaluationStatusCodes = GetRequestFormValue("hidEvaluationStatusCodes");
            if (!string.IsNullOrEmpty(evaluationStatusCodes))
            {
                // Evaluation status and order status are each applied as a single equality value,
                // not as a list.
                parameters.Add(new SQLQuery("ErpWaitEvaluated.IsEvaluation={0}", evaluationStatusCodes));
            }

            //订单状态
            string orderStatusCodes = GetRequestFormValue("hidOrderStatusCodes");
            if (!string.IsNullOrEmpty(orderStatusCodes))
            {
                parameters.Add(new SQLQuery("ErpOrder.StatusCode={0}", orderStatusCodes));
            }
            //发货店铺
            string store = GetRequestFormValue("hidStore");
            if (!string.IsNullOrEmpty(store))
            {
                parameters.Add(new SQLQuery("ErpDelivery.StoreId={0}", store));
            }
            //单品
            string skus = GetRequestFormValue("hidSkus");
            if (!string.IsNullOrEmpty(skus))
            {
                // hidSkus "1" keeps orders with more than one detail row; any other non-empty
                // value keeps orders with exactly one.
                if (skus == "1")
                {
                    parameters.Add(new SQLQuery("ErpOrder.orderId IN(SELECT OrderId FROM ErpOrderDetail group by  OrderId having COUNT(OrderId)>1)"));
                }
                else
                {
                    parameters.Add(new SQLQuery("ErpOrder.orderId IN(SELECT OrderId FROM ErpOrderDetail group by  OrderId having COUNT(OrderId)=1)"));
                }
            }
            //标记
            string mark = GetRequestFormValue("hidMark");
            if (!string.IsNullOrEmpty(mark))
            {
                // Keeps orders linked to the chosen mark in the Order group, the same group the
                // listing reads flag marks from.
                parameters.Add(new SQLQuery("ErpOrder.OrderId IN (SELECT RelationId FROM HgMarkRelation WHERE MarkGroup='Order' AND MarkId={0})", mark));
            }
            return parameters;
        }
    }
}
