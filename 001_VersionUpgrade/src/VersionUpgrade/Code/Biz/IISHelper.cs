/*
 * Answers two existence checks against the local IIS configuration through
 * Microsoft.Web.Administration. Each call opens its own ServerManager and disposes it.
 */
using System;
using System.Linq;
using Microsoft.Web.Administration;

namespace Upgrade.Biz
{
    /// <summary>
    /// IIS 站点查询
    /// </summary>
    public static class IISHelper
    {
        /// <summary>
        /// 是否已有该名称的站点
        /// </summary>
        public static bool IsExistWebSite(string siteName)
        {
            using (ServerManager manager = new ServerManager())
            {
                return manager.Sites[siteName] != null;
            }
        }

        /// <summary>
        /// 是否已有站点使用该绑定
        /// </summary>
        public static bool IsExistWebSiteBindings(string bindingInformation)
        {
            using (ServerManager manager = new ServerManager())
            {
                // Scans every binding of every site and compares the whole binding text, ignoring
                // case. The caller must pass the IP:port:host form IIS stores, such as "*:80:" for
                // all addresses on port 80 with no host.
                return manager.Sites.Any(site => site.Bindings.Any(binding => string.Equals(binding.BindingInformation, bindingInformation, StringComparison.OrdinalIgnoreCase)));
            }
        }
    }
}
