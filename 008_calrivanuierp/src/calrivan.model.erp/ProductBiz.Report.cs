/*
 * Sales reports by product and SKU. The paged statistics, the ranking and the data export all
 * build their query with SalesSql, which groups details of non-abandoned orders and adds date
 * conditions to the caller's filter. The paged views sort by product and SKU, or by SaleNum
 * descending. The export returns a DataTable sorted by SaleNum. A second overload renders a given
 * header and data table into an Excel stream through ExcelOperate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using calrivan.control;
using calrivan.entity.erp;
using calrivan.tools;

namespace calrivan.model.erp
{
    /// <summary>
    /// 商品：产品销售报表、销量排行及其导出
    /// </summary>
    public partial class ProductBiz
    {
        /// <summary>
        /// 产品销售统计（下单时间在 begin、end 之间）
        /// </summary>
        public static PagedList<ProductSalesViewEntity> GetProductSalesByPaging(List<SQLQuery> filter, int pageIndex, string begin, string end, int pageSize)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                return db.Database.ProcedurePager<ProductSalesViewEntity>(SalesSql(filter, begin, end, null), "ProductId, Sku", pageIndex, pageSize);
            }
        }

        /// <summary>
        /// 销量排行（days 大于 0 时为最近 days 天的销量）
        /// </summary>
        public static PagedList<ProductSalesViewEntity> GetProductSalesRankByPaging(List<SQLQuery> filter, int pageIndex, string days, int pageSize, string sql)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Empty begin and end mean that only days limits the order time here.
                return db.Database.ProcedurePager<ProductSalesViewEntity>(SalesSql(filter, "", "", days), "SaleNum desc, ProductId", pageIndex, pageSize);
            }
        }

        /// <summary>
        /// 导出的销售数据（含主图列 MainPic），按销量排序
        /// </summary>
        public static DataTable ExportProductSalesExcel(List<SQLQuery> filter, string begin, string end, string days = null)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // The export applies begin, end and days together, so every condition that is
                // given must hold.
                return db.Database.SqlQueryForDataTable(SalesSql(filter, begin, end, days) + " ORDER BY SaleNum desc");
            }
        }

        public static MemoryStream ExportProductSalesExcel(DataTable head, int startRow, DataTable data, string title)
        {
            return ExcelOperate.TextAndImageExportInfoExcel(head, data, startRow, title, false);
        }

        /// <summary>
        /// 订单明细按商品和 SKU 汇总（作废的订单除外）；条件可用 ErpOrderDetail、ErpOrder、ErpProduct（名称、编码、主图）及无前缀的 Sku
        /// </summary>
        private static string SalesSql(List<SQLQuery> filter, string begin, string end, string days)
        {
            // The caller's filter is copied, and abandoned orders are always excluded.
            List<SQLQuery> where = new List<SQLQuery>(filter ?? new List<SQLQuery>()) { new SQLQuery("ErpOrder.IsAbandoned = 0") };
            if (!string.IsNullOrEmpty(begin))
                where.Add(new SQLQuery("ErpOrder.OrderTime >= '{0}'", begin.Replace("'", "''")));
            if (!string.IsNullOrEmpty(end))
                where.Add(new SQLQuery("ErpOrder.OrderTime <= '{0}'", end.Replace("'", "''")));
            // Example: days "7" adds OrderTime >= midnight seven days before today, which covers
            // those seven days plus today. A value that does not parse to a positive number adds
            // nothing.
            if (ConvertUtil.ToInt(days) > 0)
                where.Add(new SQLQuery("ErpOrder.OrderTime >= '{0}'", DateTime.Today.AddDays(-ConvertUtil.ToInt(days)).ToString("yyyy-MM-dd")));
            // Rows are grouped by the detail's Sku, so each SKU of a product forms its own row.
            // MAX only picks the name and picture per group. Amount * 1.0 keeps the sum
            // non-integer, and OrderCount counts distinct orders. The ErpProduct alias is a
            // subquery with four columns, so product filters can use only those columns.
            return "SELECT ErpOrderDetail.ProductId, MAX(ErpProduct.ProductName) AS ProductName, ErpOrderDetail.Sku, MAX(ErpProduct.MainPic) AS MainPic, SUM(ErpOrderDetail.Num) AS SaleNum,"
                + " SUM(ErpOrderDetail.Amount * 1.0) AS SaleAmount, COUNT(DISTINCT ErpOrderDetail.OrderId) AS OrderCount FROM ErpOrderDetail INNER JOIN ErpOrder ON ErpOrder.OrderId = ErpOrderDetail.OrderId"
                + " LEFT JOIN (SELECT ProductId, ProductCode, ProductName, MainPic FROM ErpProduct) ErpProduct ON ErpProduct.ProductId = ErpOrderDetail.ProductId"
                + OrderBiz.Where(where) + " GROUP BY ErpOrderDetail.ProductId, ErpOrderDetail.Sku";
        }
    }
}
