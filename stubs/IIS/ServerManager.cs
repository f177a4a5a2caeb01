// IIS 管理的替代（stubs/IIS）：Microsoft.Web.Administration 在 NuGet 上没有，本机也没有 IIS。
// ServerManager 从程序目录下的 applicationHost.config（格式同 IIS 的同名文件）读取站点及其绑定，只有安装程序用到的成员。
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Microsoft.Web.Administration
{
    public class ServerManager : IDisposable
    {
        public ServerManager()
        {
            Sites = new SiteCollection();
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "applicationHost.config"));
            foreach (XmlElement node in doc.SelectNodes("/configuration/system.applicationHost/sites/site"))
            {
                Site site = new Site { Name = node.GetAttribute("name") };
                foreach (XmlElement binding in node.SelectNodes("bindings/binding"))
                    site.Bindings.Add(new Binding { BindingInformation = binding.GetAttribute("bindingInformation") });
                Sites.Add(site);
            }
        }

        public SiteCollection Sites { get; private set; }

        /// <summary>
        /// Does nothing here, because the constructor keeps no file open after reading, unlike the
        /// real ServerManager, which releases its native configuration objects.
        /// </summary>
        public void Dispose() { }
    }

    public class SiteCollection : List<Site>
    {
        /// <summary>
        /// 按名称（不区分大小写）取站点，没有时为 null
        /// </summary>
        public Site this[string name]
        {
            get { return Find(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }
    }

    public class Site
    {
        public string Name { get; set; }
        public List<Binding> Bindings { get; } = new List<Binding>();
    }

    public class Binding
    {
        /// <summary>
        /// IP:端口:主机头，如 *:80:
        /// </summary>
        public string BindingInformation { get; set; }
    }
}
