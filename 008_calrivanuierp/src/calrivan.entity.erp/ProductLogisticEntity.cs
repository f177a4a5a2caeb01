/*
 * One product line as printed on a shipping label: SKU, Chinese and English declaration names,
 * quantity, declared price and declared weight.
 */
namespace calrivan.entity.erp
{
    /// <summary>
    /// 面单上的订单商品（属性名即面单参数代码）
    /// </summary>
    public class ProductLogisticEntity
    {
        public string ProductSku { get; set; }
        public string ProductDeclareCNName { get; set; }
        public string ProductDeclareENName { get; set; }
        public int ProductNum { get; set; }
        public decimal ProductDeclaredPrice { get; set; }
        public decimal ProductDeclareWeight { get; set; }
    }
}
