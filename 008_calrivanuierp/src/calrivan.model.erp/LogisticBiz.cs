/*
 * Reads and saves carriers and shipping plans through EntityErpContainer, and posts form data to
 * the carrier service whose base address is set in appSettings. Each method opens and disposes its
 * own context, except MatchLogisticPlan, which runs its lookups in the context the caller passes
 * in. Plan listing and single-plan reads use the raw SQL in PlanViewSql, which adds store name and
 * mode text to each plan row. LogisticModeBiz also uses CallLogisticService to refresh a carrier's
 * modes. WedoExpressActiveAuthInfo writes the returned token only onto the object passed in.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Text;
using calrivan.control;
using calrivan.entity.erp;
using calrivan.model.framework;
using calrivan.tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace calrivan.model.erp
{
    /// <summary>
    /// 物流商与物流方案；物流商接口（地址为 appSettings 的 LogisticServiceUrl）
    /// </summary>
    public class LogisticBiz
    {
        /// <summary>
        /// The left joins keep a plan row even when its store or mode row is gone; StoreName or
        /// LogisticMode is then null. Callers append either a WHERE clause or filter text to this
        /// SQL.
        /// </summary>
        private const string PlanViewSql = @"SELECT ErpLogisticPlan.*, ErpStore.StoreName, ErpLogisticMode.LogisticMode FROM ErpLogisticPlan
 LEFT JOIN ErpStore ON ErpStore.StoreId = ErpLogisticPlan.StoreId LEFT JOIN ErpLogisticMode ON ErpLogisticMode.LogisticModeId = ErpLogisticPlan.LogisticModeId";

        /// <summary>
        /// 调用物流商接口：以表单提交到 {LogisticServiceUrl}{path}，返回 JSON 对象（出错时含 Error）
        /// </summary>
        internal static JObject CallLogisticService(string path, NameValueCollection values)
        {
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                // The path is appended directly to the configured base address; a missing setting
                // leaves just the path. Network and HTTP failures throw here instead of coming
                // back as an Error field.
                byte[] answer = client.UploadValues(ConfigurationManager.AppSettings["LogisticServiceUrl"] + path, values);
                // The body is decoded as UTF-8 and must be a JSON object, or Parse throws.
                return JObject.Parse(Encoding.UTF8.GetString(answer));
            }
        }

        public static List<ErpLogistic> GetLogisticList()
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // The list is built inside the using block because the context is disposed on
                // return.
                return db.ErpLogistic.OrderBy(l => l.SortNumber).ToList();
            }
        }

        public static ErpLogistic GetLogisticInfoById(int logisticId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Find returns null for an unknown id.
                return db.ErpLogistic.Find(logisticId);
            }
        }

        /// <summary>
        /// 微递物流激活：以账号（LogisticColumn4）和密码（LogisticColumn5）取得授权码，放入 LogisticColumn6
        /// </summary>
        public static OperateResult WedoExpressActiveAuthInfo(ErpLogistic logistic)
        {
            try
            {
                JObject answer = CallLogisticService("WedoExpress/activate", new NameValueCollection { { "account", logistic.LogisticColumn4 }, { "password", logistic.LogisticColumn5 } });
                if (answer["Error"] != null)
                    return new OperateResult { HasError = true, Message = "微递物流激活失败：" + answer["Error"] };
                // Only the in-memory object gets the token, so the caller must save logistic
                // afterwards; a reply without Token sets the column to null.
                logistic.LogisticColumn6 = (string)answer["Token"];
                return new OperateResult();
            }
            catch (Exception ex)
            {
                // Request and parse exceptions become an error result, so callers do not receive a
                // throw.
                return ex.ToOperateResult();
            }
        }

        #region 物流方案

        /// <summary>
        /// 物流方案列表（按 OrderNo 排序），条件可用 ErpLogisticPlan 的列
        /// </summary>
        public static PagedList<LogisticPlanViewEntity> GetLogisticPlanViewByPaging(List<SQLQuery> filter, int pageIndex, int pageSize)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // The sort is OrderNo, then LogisticPlanId, so plans with equal OrderNo still page
                // in a stable order.
                return db.Database.ProcedurePager<LogisticPlanViewEntity>(PlanViewSql + OrderBiz.Where(filter), "OrderNo, LogisticPlanId", pageIndex, pageSize);
            }
        }

        public static LogisticPlanViewEntity GetLogisticPlanView(int? logisticPlanId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // A null id is sent as 0; FirstOrDefault returns null when no plan matches.
                return db.Database.SqlQuery<LogisticPlanViewEntity>(PlanViewSql + " WHERE ErpLogisticPlan.LogisticPlanId = {0}", logisticPlanId ?? 0).FirstOrDefault();
            }
        }

        /// <summary>
        /// 新增或修改物流方案（名称、发货仓库、物流方式必填；RuleJson 为规则数组）
        /// </summary>
        public static OperateResult SaveLogisticPlanObject(ErpLogisticPlan plan, UserState user)
        {
            OperateResult result = new OperateResult();
            // All three checks run before returning, so the caller gets one MapData entry for each
            // missing field.
            if (string.IsNullOrWhiteSpace(plan.LogisticPlanName)) result.PutValue("LogisticPlanName", "物流方案名称不允许为空");
            // The negated comparison rejects zero and negative values, and null as well if the
            // property is nullable.
            if (!(plan.StoreId > 0)) result.PutValue("StoreId", "请选择发货仓库");
            if (!(plan.LogisticModeId > 0)) result.PutValue("LogisticModeId", "请选择物流方式");
            if (result.MapData.Count > 0)
            {
                result.HasError = true;
                return result;
            }
            try
            {
                using (EntityErpContainer db = new EntityErpContainer())
                {
                    // An id of 0 means a new plan. Any other id is attached as modified without
                    // being loaded first.
                    if (plan.LogisticPlanId == 0)
                    {
                        plan.CreateTime = DateTime.Now;
                        plan.Creator = user.User.RealName;
                        db.ErpLogisticPlan.Add(plan);
                    }
                    else
                    {
                        var entry = db.Entry(plan);
                        // Every mapped column is written from plan, so the caller must supply all
                        // fields, not only the changed ones.
                        entry.State = System.Data.Entity.EntityState.Modified;
                        // The creation fields are excluded, so an edit keeps the stored creator
                        // and time even if plan leaves them empty.
                        entry.Property(p => p.CreateTime).IsModified = false;
                        entry.Property(p => p.Creator).IsModified = false;
                    }
                    db.SaveChanges();
                }
                // SaveChanges fills in the generated key, so both new and edited plans report
                // their id.
                result.ResultObject = plan.LogisticPlanId;
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        public static OperateResult DeleteLogisticPlanObject(int logisticPlanId, UserState user)
        {
            return OrderBiz.Remove<ErpLogisticPlan>(logisticPlanId, "物流方案不存在");
        }

        /// <summary>
        /// 订单适用的物流方案：按 OrderNo 取第一个规则全部满足的启用方案。
        /// 规则为 [{"RuleType":"Account","RuleValue":"销售账号 UserHashCode,..."},{"RuleType":"Country","RuleValue":"国家代码,..."}]，没有规则的方案适用于所有订单
        /// </summary>
        public static ErpLogisticPlan MatchLogisticPlan(int orderId, EntityErpContainer db)
        {
            // This uses the caller's context and disposes nothing, so the caller keeps control of
            // the context's lifetime.
            ErpOrder order = db.ErpOrder.Find(orderId);
            if (order == null)
                return null;
            ErpAddress address = order.AddressId.HasValue ? db.ErpAddress.Find(order.AddressId.Value) : null;
            // Only these two rule types can match; a rule of any other type fails ContainsKey and
            // rules out its plan. An order without an address passes a Country rule only if that
            // rule's list contains an empty entry.
            var values = new Dictionary<string, string>
            {
                { "Account", order.UserHashCode.ToString() },
                { "Country", address == null ? "" : address.Country }
            };
            // Only active plans are tried, lowest OrderNo first, and the first plan whose rules
            // all hold is returned.
            foreach (ErpLogisticPlan plan in db.ErpLogisticPlan.Where(p => p.IsActive).OrderBy(p => p.OrderNo).ToList())
            {
                // A RuleJson that is null, empty or does not start with '[' counts as no rules,
                // and All on an empty array is true, so such a plan matches every order.
                JArray rules = (plan.RuleJson ?? "").TrimStart().StartsWith("[") ? JArray.Parse(plan.RuleJson) : new JArray();
                // Example: the rule {RuleType:"Country",RuleValue:"us, ca"} with an address
                // country of "US" splits and trims to "us" and "ca"; the case-insensitive Contains
                // finds "US", so the plan is returned.
                if (rules.All(r => values.ContainsKey((string)r["RuleType"] ?? "")
                    && ((string)r["RuleValue"] ?? "").Split(',').Select(v => v.Trim()).Contains(values[(string)r["RuleType"]], StringComparer.OrdinalIgnoreCase)))
                    return plan;
            }
            // The result is also null when no active plan matches.
            return null;
        }

        #endregion
    }
}
