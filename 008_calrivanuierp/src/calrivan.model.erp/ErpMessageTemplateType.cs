/*
 * Lists the placeholders offered for each message template type, mapping each placeholder to its
 * description. Only EnterpriseReplyMessage has entries; every other value, null included, gets an
 * empty dictionary. A new dictionary is built on each call, so callers may change it freely.
 */
using System.Collections.Generic;

namespace calrivan.model.erp
{
    /// <summary>
    /// 留言模板的类型及其参数
    /// </summary>
    public class ErpMessageTemplateType
    {
        /// <summary>
        /// 模板中可用的参数：键为占位符，值为说明；与 SyncCommon 的 GetTemplateOrderMessage 替换的一致，未知类型返回空集合
        /// </summary>
        public static Dictionary<string, string> GetMessageTemplatePara(string type)
        {
            Dictionary<string, string> para = new Dictionary<string, string>();
            // This is an exact, case-sensitive match on the type name.
            if (type != "EnterpriseReplyMessage")
                return para;
            para.Add("[订单号]", "订单号");
            para.Add("[客户名称]", "收件人");
            para.Add("[订单产品名称]", "订单的商品名称（逗号分隔）");
            para.Add("[追踪号]", "物流跟踪号");
            para.Add("[追踪链接]", "物流跟踪链接（空）");
            para.Add("[承运商]", "发货方式");
            para.Add("[追踪过程]", "物流跟踪过程（空）");
            para.Add("[卖家店铺名称]", "销售账号名称");
            para.Add("[国家]", "收件国家");
            para.Add("[收件人地址]", "收件人地址");
            para.Add("[邮编]", "邮编");
            para.Add("[卖家电话]", "发货仓库电话");
            para.Add("[订单金额]", "订单金额");
            para.Add("[最后更新时间]", "发货时间（未发货为下单时间）");
            return para;
        }
    }
}
