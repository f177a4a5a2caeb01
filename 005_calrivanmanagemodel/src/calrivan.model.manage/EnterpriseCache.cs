/*
 * Rebuilds the cached data for one enterprise and marks it as the current enterprise in the HTTP
 * session. ReloadEnterpriseCache first resolves the enterprise, either from the argument, from the
 * reserved code, or through a case-insensitive database lookup. It then clears that code's cache
 * and writes keys under "enterprise/{code}". Finally it stores an EnterpriseState in the session.
 * LoadEnterpriseCache is the instance entry point and delegates to it.
 */
using calrivan.entity.manage;
using calrivan.tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace calrivan.model.manage
{
    public class EnterpriseCache : IEnterpriseCache
    {
        /// <summary>
        /// Returns false when the code matches no enterprise or when any step throws. A
        /// caller-supplied enterprise skips the lookup, but the reserved code still takes its own
        /// branch below.
        /// </summary>
        public static bool ReloadEnterpriseCache(string enterpriseCode, MngEnterprise enterprise = null)
        {
            try
            {
                EntityManageContainer containers = new EntityManageContainer();
                if (enterprise == null)
                {
                    if (enterpriseCode == "__hg_enterprise_code__")
                    {
                        enterprise = new MngEnterprise();
                        enterprise.EnterpriseCode = "__hg_enterprise_code__";
                        enterprise.EnterpriseName = "默认公司名称";
                        enterprise.DatabaseName = WebSite.ManageDatabaseName;
                    }
                    else
                    {
                        // SingleOrDefault throws if two codes match ignoring case, and the catch
                        // turns that into false.
                        enterprise = containers.MngEnterprise.Where(e => e.EnterpriseCode.ToLower() == enterpriseCode.ToLower()).SingleOrDefault();
                        if (enterprise == null) { return false; }
                    }
                }

                StaticCacheStrategy.Enterprise.ClearEnterpriseCache(enterpriseCode);
                // This starts as the management database and is replaced by the enterprise's own
                // database for non-reserved codes. That value ends up in the session state.
                string databaseName = WebSite.ManageDatabaseName;
                if (enterpriseCode == "__hg_enterprise_code__")
                {
                    // The reserved code gets only these two attributes, with no applist,
                    // accounttype or tryoutendtime keys.
                    StaticCacheStrategy.Enterprise.AddCacheData("enterprise/" + enterpriseCode + "/attribute/databasename", WebSite.ManageDatabaseName);
                    StaticCacheStrategy.Enterprise.AddCacheData("enterprise/" + enterpriseCode + "/attribute/enterprisename", "默认公司名称");
                }
                else
                {
                    //缓存应用列表
                    IQueryable<MngEnterpriseApp> enterpriseApp = containers.MngEnterpriseApp.Where(s => s.EnterpriseId == enterprise.EnterpriseId);
                    List<string> appList = new List<string>();
                    foreach (MngEnterpriseApp item in enterpriseApp) { appList.Add(item.AppCode); }
                    databaseName = enterprise.DatabaseName;
                    StaticCacheStrategy.Enterprise.AddCacheData("enterprise/" + enterpriseCode + "/applist", appList);

                    //缓存公司名称
                    StaticCacheStrategy.Enterprise.AddCacheData("enterprise/" + enterpriseCode + "/attribute/databasename", enterprise.DatabaseName);
                    StaticCacheStrategy.Enterprise.AddCacheData("enterprise/" + enterpriseCode + "/attribute/enterprisename", enterprise.EnterpriseName);
                    StaticCacheStrategy.Enterprise.AddCacheData("enterprise/" + enterpriseCode + "/attribute/accounttype", enterprise.AccountType);
                    StaticCacheStrategy.Enterprise.AddCacheData("enterprise/" + enterpriseCode + "/attribute/tryoutendtime", enterprise.TryoutEndTime);
                }

                // The whole entity is cached under the bare key in both branches.
                StaticCacheStrategy.Enterprise.AddCacheData("enterprise/" + enterpriseCode, enterprise);
                //缓存当前企业
                EnterpriseState state = new tools.EnterpriseState();
                state.DatabaseName = databaseName;
                state.EnterpriseCode = enterpriseCode;
                // This needs a live HTTP context with session. If it throws, the method returns
                // false even though the cache entries were already written.
                tools.WebSite.CurrentHttpContext.Session["__hg_service_ent_code_session__"] = state;

                return true;
            }
            catch { return false; }
        }

        public bool LoadEnterpriseCache(string enterpriseCode)
        {
            // Passes no entity, so a non-reserved code is always looked up in the database.
            return ReloadEnterpriseCache(enterpriseCode);
        }
    }
}
