/*
 * Registers a single style bundle at ~/Content/css, made of site.css.
 */
using System.Web.Optimization;

namespace calrivan.ui.framework
{
    /// <summary>
    /// 脚本与样式打包配置
    /// </summary>
    public class BundleConfig
    {
        public static void RegisterBundles(BundleCollection bundles)
        {
            bundles.Add(new Bundle("~/Content/css", "~/Content/site.css"));
        }
    }
}
