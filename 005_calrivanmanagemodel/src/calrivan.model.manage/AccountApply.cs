/*
 * Lazily creates and caches one IAccountApply object, loaded by reflection from an assembly file
 * in the site's bin folder. After a successful load, every later read of Instance returns that
 * same cached object.
 */
using calrivan.tools;
using calrivan.entity.manage;

namespace calrivan.model.manage
{
    /// <summary>
    /// 负责账号申请的后台业务逻辑
    /// </summary>
    public static  class AccountApply
    {
        static IAccountApply accountApply = null;
        /// <summary>
        /// 接口实例
        /// </summary>
        public static IAccountApply Instance
        {
            get
            {
                if (accountApply == null)
                {
                    string fullName = System.IO.Path.Combine(WebSite.CurrentHttpContext.Server.MapPath("~/bin"), "calrivan.manage.trial.dll");
                    //使用LoadFrom加载是因为 .dll从缓存目录加载,而不是从原始目录加载, 为了热部署
                    System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFrom(fullName);//根据路径加载程序集对象
                    // CreateInstance returns null if the type name is not found, so the cast
                    // yields null and the next read tries the load again.
                    accountApply = (IAccountApply)assembly.CreateInstance("calrivan.manage.trial.TrialAccountApply"); //创件对象实例
                }
                return accountApply;
            }
        }
    }
}
