using calrivan.entity.erp;

namespace calrivan.model.erp
{
    /// <summary>
    /// 客户（与订单任务的 CustomerBiz 相同，合并时以其为准）
    /// </summary>
    public partial class CustomerBiz
    {
        public static ErpCustomer GetCustomerById(int? customerId)
        {
            if (!customerId.HasValue) return null;
            using (EntityErpContainer db = new EntityErpContainer())
            {
                return db.ErpCustomer.Find(customerId.Value);
            }
        }
    }
}
