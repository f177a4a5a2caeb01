/*
 * Builds order chart data for the current user's API accounts and returns it as JSON. A GET loads
 * the orders through OrderBiz and returns them serialized as a string, together with per-status
 * counts and one sample order per RelationType. A POST takes that same string back from the form,
 * optionally narrowed to one RelationType. Both paths then keep only orders from the last `days`
 * days and count them per distinct OrderTime. OrderStatisticsCompare exists for the Distinct call
 * that produces the one-per-RelationType list.
 */
namespace calrivan.ui.erp
{
    using calrivan.model.erp;
    using calrivan.entity.erp;
    using calrivan.control;
    using calrivan.tools;
    using calrivan.model.framework;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using System.Web;
    using System.Web.Mvc;
    using System.IO;
    using Newtonsoft.Json;
    using System.Runtime.Serialization.Json;

    /// <summary>
    /// Treats two OrderStatistics as equal when their RelationType matches, ignoring every other
    /// property, so Distinct keeps one entry per platform type.
    /// </summary>
    public class OrderStatisticsCompare : IEqualityComparer<calrivan.entity.erp.OrderStatistics>
    {
        #region IEqualityComparer<OrderStatistics> 成员

        public bool Equals(calrivan.entity.erp.OrderStatistics x, calrivan.entity.erp.OrderStatistics y)
        {
            //Check whether the compared objects reference the same data.   
            if (Object.ReferenceEquals(x, y)) return true;

            //Check whether any of the compared objects is null.   
            if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
                return false;

            //Check whether the RelationType properties are equal.   
            return x.RelationType == y.RelationType;

        }

        /// <summary>
        /// The hash is taken from RelationType alone, which keeps it consistent with Equals: items
        /// that compare equal always hash alike.
        /// </summary>
        public int GetHashCode(calrivan.entity.erp.OrderStatistics orderstorenum)
        {
            //Check whether the object is null   
            if (Object.ReferenceEquals(orderstorenum, null)) return 0;
            //Get hash code for the RelationType field.   
            int hashOrderStoreID = orderstorenum.RelationType.GetHashCode();
            return hashOrderStoreID;
        }

        #endregion
    }


    /// <summary>
    /// OrderStatistics Info 控制类
    /// </summary> 
    public class OrderStatisticsController : BaseController
    {


        /// <summary>
        /// GET and POST share this action, and the branch is chosen from Request.HttpMethod. The
        /// GET response carries the serialized list that a later POST sends back in
        /// "jsonOrderList".
        /// </summary>
        [calrivan.entity.framework.UserRight(CheckRight = false)]
        public JsonResult JsonChart(string RelationType, int? days = 30)
        {
            calrivan.tools.OperateResult result = new calrivan.tools.OperateResult();

            //图表的过滤条件以api账号的平台类型（RelationType）为准
            ViewBag.RelationType = null;
            List<OrderStatistics> data = new List<OrderStatistics>();
            List<OrderStatistics> newdata = new List<OrderStatistics>();
            List<OrderStatistics> chartdata = new List<OrderStatistics>();
            Dictionary<string, int> statuscount = new Dictionary<string, int>();
            string jsonData = "";

            if (Request.HttpMethod == "GET")
            {
                List<SQLQuery> queryList = null;

                List<ErpApiUser> apiAccount = ApiUserBiz.GetCurrentApiUserList(this.UserState);
                ViewBag.AccountList = apiAccount;

                queryList = new List<SQLQuery>();
                if (apiAccount.Count > 0)
                {
                    string[] userid = apiAccount.Select(a => a.UserId).ToArray();
                    // Builds one quoted placeholder per account, e.g. two user ids give
                    // "ErpOrder.UserId in ('{0}','{1}')" with the ids passed as the values.
                    string[] strParams = userid.Select((s, i) => "'{" + i.ToString() + "}'").ToArray();
                    queryList.Add(new SQLQuery("ErpOrder.UserId in (" + string.Join(",", strParams) + ")", userid));
                }
                else
                {
                    // With no API accounts the query still gets a UserId condition, pinned to a
                    // literal value, rather than being left without one.
                    queryList.Add(new SQLQuery("ErpOrder.UserId =" + "'no_record'", null));
                }

                data = OrderBiz.GetChartOrder(queryList);

                // Distinct keeps the first order seen for each RelationType. It runs on the full
                // list before the date filter, and on a POST this list stays empty.
                newdata = data.Distinct(new OrderStatisticsCompare()).ToList();//去除重复项

                chartdata = data;
                using (MemoryStream stream = new MemoryStream())
                {
                    DataContractJsonSerializer dataJson = new DataContractJsonSerializer(
                    typeof(
                    List<OrderStatistics>));
                    // The whole loaded list is serialized, not the date-filtered one, so a POST
                    // can re-filter it by RelationType without another database query.
                    dataJson.WriteObject(stream, chartdata);
                    jsonData = Encoding.UTF8.GetString(stream.ToArray());
                    stream.Flush();
                    stream.Close();

                }
                // These counts cover every loaded order, because the date filter further down has
                // not run yet. They are only added on a GET.
                statuscount.Add("OrderTreat", data.Where(p => p.StatusCode == EnumOrderStatus.Treat).Count());
                statuscount.Add("Ordershipped", data.Where(p => p.StatusCode == EnumOrderStatus.Shipped).Count());
                statuscount.Add("Orderpicking", data.Where(p => p.StatusCode == EnumOrderStatus.Picking).Count());
                result.PutValue("OrderStatus", statuscount);
            }

            if (Request.HttpMethod == "POST")
            {
                // On a POST the client-supplied JSON replaces the database query, and the same
                // string is echoed back as `data`.
                jsonData = GetRequestFormValue("jsonOrderList");
                data = JsonConvert.DeserializeObject<List<OrderStatistics>>(jsonData);
                if (!string.IsNullOrEmpty(RelationType))
                {
                    data = data.Where(groupData => groupData.RelationType == RelationType).ToList();
                }
            }

            //查询条件
            DateTime minDateTime = DateTime.Now.Subtract(new TimeSpan(days.Value, 0, 0, 0));

            // With days = 30, an order is kept only if its OrderTime converts to a time within the
            // last 30 days and is not in the future.
            data = data.Where(p => Convert.ToDateTime(p.OrderTime) >= minDateTime && Convert.ToDateTime(p.OrderTime) <= DateTime.Now).ToList();//写入所需要日期范围内的Order
            // Groups on the exact OrderTime value. Three orders with the same OrderTime become one
            // entry with Num = 3, and all other properties stay at their defaults.
            data = (from groupData in data
                    group groupData by groupData.OrderTime into newinfo
                    select new OrderStatistics()
                    {
                        Num = newinfo.Count(),
                        OrderTime = newinfo.First().OrderTime,


                    }).ToList();
            // AllowGet is needed so the GET branch can return this JSON. Result only holds
            // OrderStatus when the request was a GET.
            var indexJson = new ConfigurableJsonResult()
            {
                Data = new { Result = result, data = jsonData, newdata = data, UnreviewedQuery = newdata },
                JsonRequestBehavior = JsonRequestBehavior.AllowGet
            };
            return indexJson;
        }
    }
}
