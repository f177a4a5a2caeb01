/*
 * Serves the currency admin pages: a paged list that can also pull currencies in through
 * CurrencyBiz.SyncCurrency, an edit form read straight from EntityFrameworkContainer, and JSON
 * actions for save, delete and marking the main currency. Filtering reaches the business layer as
 * a list of SQLQuery fragments built from the posted search box. Each write is passed through to
 * CurrencyBiz, and its OperateResult is returned as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using calrivan.entity.framework;
using calrivan.model.framework;
using calrivan.tools;
using calrivan.control;

namespace calrivan.ui.framework.Controllers.framework
{
    public class CurrencyController : BaseController
    {
        #region 币种管理
        /// <summary>
        /// 币种管理
        /// </summary>
        /// <returns></returns>
        public ActionResult Index(int pageIndex=1)
        {
            // Stays null on GET, so the first page load calls GetHgCurrencyViewByPaging with no
            // filter list at all.
            List<SQLQuery> sqlQueryList = null;
            if (Request.HttpMethod == "POST")
            {
                sqlQueryList = GetSQLQueryList();
                //同步币种
                if (GetRequestFormValue("chapterID") == "upload")
                {
                    // When the posted chapterID is "upload", each synced currency is saved through
                    // AddHgCurrency before the list is read, so the page shown already includes
                    // them; the OperateResult of each save is not checked.
                    List<HgCurrency> currencyList = CurrencyBiz.SyncCurrency();
                    foreach (HgCurrency hc in currencyList)
                    {
                        CurrencyBiz.AddHgCurrency(hc);
                    }
                  
                }
            }
            
            // Page size is fixed at 20 and pageIndex defaults to 1. Ajax searches get only the
            // _indexSearchPost partial so the list can be swapped in place, while full requests
            // get the whole view.
            PagedList<HgCurrency> currencyPageList = CurrencyBiz.GetHgCurrencyViewByPaging(sqlQueryList, pageIndex,20);
            if (Request.IsAjaxRequest()) return PartialView("_indexSearchPost", currencyPageList);
            return View(currencyPageList);
        }

        /// <summary>
        /// 删除币种
        /// </summary>
        /// <param name="CurrencyName"></param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult Delete(string CurrencyName)
        {
            OperateResult _result = model.framework.CurrencyBiz.DeleteHgCurrency(CurrencyName);
            return Json(_result);
        }

        [HttpGet]
        public ActionResult Edit(string CurrencyName)
        {
            // A missing name opens an empty form for a new currency, so ViewBag.OperateType is set
            // only when an existing record is loaded.
            if (CurrencyName == null) return View(new HgCurrency());
            using (EntityFrameworkContainer db = new EntityFrameworkContainer())
            {
                ViewBag.OperateType = CurrencyName;
                // SingleOrDefault throws if more than one row has this name, and yields null for
                // none, which becomes a 404.
                HgCurrency h = db.HgCurrency.SingleOrDefault(s => s.CurrencyName == CurrencyName);
                if (h == null) return HttpNotFound();
                return View(h);
            }
           
        }

        [HttpPost]
       
        public JsonResult Edit(HgCurrency hcy)
        {
            // New and changed currencies both go through AddHgCurrency.
            OperateResult _result = CurrencyBiz.AddHgCurrency(hcy);
            return Json(_result);

        }

        /// <summary>
        /// 把查询条件生成lambda 表达式，这个是用在sql 查询里，如果你用的不是sql 你的程序也以类似的逻辑
        /// </summary>
        /// <returns></returns>
        private Expression<Func<HgCurrency, bool>> CreateSearchEntry()
        {
            var finalExpression = PredicateExtensions.True<HgCurrency>();
            //获取查询条件
            string txtSearchKey = GetRequestFormValue("txtSearchKey");

            //查询语句追加到sql查询语句中
            if (!string.IsNullOrEmpty(txtSearchKey))
            {
                finalExpression = finalExpression.And(u => u.CurrencyName.Contains(txtSearchKey));

            }
            return finalExpression;
        }

        /// <summary>
        /// 获取查询条件列表，形成SQLQuery，然后放入SQLQueryList
        /// </summary>
        /// <returns></returns>
        private List<SQLQuery> GetSQLQueryList()
        {
            List<SQLQuery> sqlQueryList = new List<SQLQuery>();
            //获取查询条件
            string txtSearchKey = GetRequestFormValue("txtSearchKey");
            
            //查询语句追加到sql查询语句中
            if (!string.IsNullOrEmpty(txtSearchKey))
            {
                // Single quotes are doubled so the search text stays inside the SQL string
                // literal, e.g. a'b becomes a''b, and the surrounding % signs match that text
                // anywhere in the name.
                sqlQueryList.Add(new SQLQuery("(HgCurrency.CurrencyName like '%{0}%')", txtSearchKey.Replace("'", "''")));
            }
            return sqlQueryList;
        }

        /// <summary>
        /// 设置主币种
        /// </summary>
        /// <param name="currencyName"></param>
        /// <returns></returns>
        [UserRight(CheckRight=false)]
        public JsonResult SetIsMain(string currencyName)
        {
            // Whatever rule decides the main currency lives in SetCurrencyIsMain; this action only
            // relays its result.
            OperateResult _result = calrivan.model.framework.CurrencyBiz.SetCurrencyIsMain(currencyName);
            return Json(_result);
        }
        #endregion
    }
}
