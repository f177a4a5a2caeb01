// 替代 Microsoft.AspNet.Web.Optimization（NuGet 上不提供）：只含站点调用的成员，打包的登记保存在集合中。
using System.Collections.Generic;

namespace System.Web.Optimization
{
    public class Bundle
    {
        public Bundle(string virtualPath, params string[] files)
        {
            Path = virtualPath;
            Files = new List<string>(files);
        }

        public string Path { get; private set; }
        public List<string> Files { get; private set; }
    }

    public class BundleCollection : List<Bundle>
    {
    }

    public static class BundleTable
    {
        /// <summary>
        /// Only stores registrations; unlike the library, nothing bundles or minifies the files.
        /// </summary>
        private static readonly BundleCollection bundles = new BundleCollection();

        public static BundleCollection Bundles { get { return bundles; } }
    }
}
