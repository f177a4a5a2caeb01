/*
 * Produces label data for a set of orders as a DataTable whose column names are label parameter
 * codes. One SQL query joins each order to its recipient address, the country's English name, its
 * delivery, the logistic mode and the sender address stored with RelationType 'lgsend' and
 * RelationId 0. Per-order declaration names and totals are then added from the order details.
 * Unless previewing, TrackingNumPoolBiz.TakeTrackingNum is called on the same context before the
 * query runs, so numbers it assigns can be read by that query.
 */
using System;
using System.Data;
using System.Linq;
using calrivan.entity.erp;
using calrivan.tools;

namespace calrivan.model.erp
{
    /// <summary>
    /// 订单：面单数据
    /// </summary>
    public partial class OrderBiz
    {
        /// <summary>
        /// 面单数据的查询：列名为面单参数代码（收件人；发件人为发货地址设置 lgsend；物流方式、跟踪号、物流单号）
        /// </summary>
        private const string OrderLogisticSql = @"SELECT ErpOrder.OrderId, ErpOrder.OrderNo, r.Contact AS RecipientName, r.Company AS RecipientCompany, r.Address AS RecipientAddress,
 r.City AS RecipientCity, r.Province AS RecipientProvince, r.ZipCode AS RecipientZipCode, r.Country AS RecipientCountry, HgCountry.EnglishName AS RecipientCountryName,
 r.MobilePhone AS RecipientMobilePhone, r.TelePhone AS RecipientPhone, s.Contact AS SendName, s.Company AS SendCompany, s.Address AS SendAddress, s.City AS SendCity,
 s.ZipCode AS SendZipCode, s.TelePhone AS SendPhone, ErpLogisticMode.LogisticMode AS LogisticModeName, ErpDelivery.LogisticTransitNo,
 ErpDelivery.LogisticTransitNo AS LogisticTransitNoPic, ErpDelivery.LogisticNo AS LogisticOrderNo, ErpDelivery.LogisticNo AS LogisticNoPic
 FROM ErpOrder LEFT JOIN ErpAddress r ON r.AddressId = ErpOrder.AddressId LEFT JOIN HgCountry ON HgCountry.DoubleCharacterCode = r.Country
 LEFT JOIN ErpDelivery ON ErpDelivery.OrderId = ErpOrder.OrderId LEFT JOIN ErpLogisticMode ON ErpLogisticMode.LogisticModeId = ErpDelivery.LogisticModeId
 LEFT JOIN ErpAddress s ON s.RelationId = 0 AND s.RelationType = 'lgsend'";

        /// <summary>
        /// 订单的面单数据（orderIds 以 , 或 | 分隔）：每个订单一行，另有报关品名（DeliveryDeclareENName、DeliveryDeclareCNName，各明细以 , 连接）、
        /// 件数 DeliveryNum、申报价值 DeliveryDeclaredPrice、重量 DeliveryDeclareWeight；
        /// 配送还没有跟踪号的，从其物流方式的运单号池取下一个号码（isPreview 为 true 时不取）
        /// </summary>
        public static DataTable GetOrderLogisticByOrderIds(string orderIds, bool isPreview)
        {
            // DefaultIfEmpty(0) keeps the IN list from being empty: an input with no ids builds
            // "IN (0)" instead of "IN ()".
            var ids = ParseIds(orderIds).DefaultIfEmpty(0).ToList();
            using (EntityErpContainer db = new EntityErpContainer())
            {
                if (!isPreview)
                    TrackingNumPoolBiz.TakeTrackingNum(db, ids);
                // The sender address join has no condition on the order, so the same sender row is
                // attached to every order row.
                DataTable table = db.Database.SqlQueryForDataTable(OrderLogisticSql + " WHERE ErpOrder.OrderId IN (" + string.Join(",", ids) + ") ORDER BY ErpOrder.OrderId");
                foreach (string column in new[] { "DeliveryDeclareENName", "DeliveryDeclareCNName", "DeliveryNum", "DeliveryDeclaredPrice", "DeliveryDeclareWeight" })
                    table.Columns.Add(column);
                foreach (DataRow row in table.Rows)
                {
                    int orderId = Convert.ToInt32(row["OrderId"]);
                    // Details are loaded with one query per order row.
                    var details = db.ErpOrderDetail.Where(d => d.OrderId == orderId).OrderBy(d => d.OrderDetailId).ToList();
                    // Distinct keeps a name that several details share from appearing more than
                    // once.
                    row["DeliveryDeclareENName"] = string.Join(",", details.Select(d => d.DeclareENName).Distinct());
                    row["DeliveryDeclareCNName"] = string.Join(",", details.Select(d => d.DeclareCNName).Distinct());
                    row["DeliveryNum"] = details.Sum(d => d.Num);
                    // Declared price and weight are per unit and are multiplied by quantity.
                    // Example: details of 3 units at 2.5 and 1 unit at 4.0 give a declared value
                    // of 11.5.
                    row["DeliveryDeclaredPrice"] = details.Sum(d => d.DeclaredPrice * d.Num);
                    row["DeliveryDeclareWeight"] = details.Sum(d => d.DeclareWeight * d.Num);
                }
                return table;
            }
        }
    }
}
