/*
 * Exposes a stock-module switch read through the cached system settings. It is true only for the
 * exact string "true", so "True" or a missing setting reads as false.
 */
using calrivan.model.framework;

namespace calrivan.model.erp
{
    public partial class ErpSetting
    {
        /// <summary>
        /// 仓储设置（系统设置分组 ErpStockModule）
        /// </summary>
        public class ErpStockModule
        {
            /// <summary>
            /// 批次号允许重复
            /// </summary>
            public static bool BatchNoAllowRepeat
            {
                get { return FrameworkCacheStrategy.SysSettingCache.GetSettingValueByKey("ErpStockModule", "BatchNoAllowRepeat") == "true"; }
            }
        }
    }
}
