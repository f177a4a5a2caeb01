/*
 * Serves the catalog management pages. Index builds a filter expression from the request, asks
 * CatalogBiz for the matching catalogs, and renders either the full page or, for AJAX posts, the
 * search-result partial. On GET the filter lists the direct children of the type's root. On POST
 * it reads form fields to filter by subtree path or by a chosen parent, optionally narrowed by
 * name. CreateSearchEntry also sets ViewBag.CurrentCatalog, and Edit, Delete and CheckCatalogName
 * hand their work to CatalogBiz and return its OperateResult as JSON.
 */
using calrivan.entity.framework;
using calrivan.model.framework;
using calrivan.tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Linq.Expressions;

namespace calrivan.ui.framework.Controllers.framework
{
    /// <summary>
    /// 产品分类管理
    /// </summary>
    public class CatalogController : BaseController
    {
        /// <summary>
        /// 入口，渲染主框架
        /// </summary>
        /// <param name="catalogType">分类的code值</param>
        /// <returns>视图</returns>
        public ActionResult Index(string catalogType)
        {
            // CreateSearchEntry also fills ViewBag.CurrentCatalog as a side effect, so this call
            // has to stay ahead of returning the view.
            Expression<Func<HgCatalog, bool>> searchEntry = CreateSearchEntry(catalogType);

            List<HgCatalog> data = CatalogBiz.GetCatalogView(catalogType, searchEntry);

            ViewBag.CatalogTypeCode = catalogType;

            // An AJAX search re-renders only the result list through the "_indexSearchPost"
            // partial, while a normal request renders the whole page around the same data.
            if (Request.IsAjaxRequest())
               return PartialView("_indexSearchPost",data);
            else
                return View(data);
        }

        /// <summary>
        /// 添加子类和修改目录
        /// </summary>
        /// <param name="catalogType">diy分类名称</param>
        /// <returns>视图</returns>
        [HttpGet]
        public ActionResult Edit(string catalogType, int? id)
        {
            // A missing or zero id means a new catalog, so the form is prefilled in memory rather
            // than loaded from the database.
            if (id == null || id == 0)
            {
                int parentId;
                string parentCatalogId = Request.QueryString["parentCatalogId"];
                // A missing or non-numeric parentCatalogId query value falls back to 0; for
                // example "abc" gives parentId 0.
                if (!int.TryParse(parentCatalogId, out parentId))
                {
                    parentId = 0;
                }
                // OrderNo is prefilled from CatalogBiz.GetMaxOrderNo for the same type code.
                return View(new HgCatalog()
                {
                    ParentCatalogId = parentId,
                    TypeCode = catalogType,
                    OrderNo = CatalogBiz.GetMaxOrderNo(catalogType)
                });
            }
            else
            {
                using (EntityFrameworkContainer db = new EntityFrameworkContainer())
                {
                    HgCatalog product = db.HgCatalog.Find(id);
                    // An id with no matching row returns 404 instead of an empty form.
                    if (product == null)
                    {
                        return HttpNotFound();
                    }
                    return View(product);
                }
            }
        }

        /// <summary>
        /// 保存分类对象
        /// </summary>
        /// <param name="catalog">分类对象</param>
        /// <returns>json对象</returns>
        [HttpPost]
        public JsonResult Edit(HgCatalog catalog)
        {
            OperateResult result = CatalogBiz.SaveCatalogObject(catalog, UserState);

            // Json without JsonRequestBehavior.AllowGet is acceptable here because the action only
            // accepts POST.
            return Json(result);
        }

        /// <summary>
        /// 删除分类对象
        /// </summary>
        /// <param name="catalogId">分类id</param>
        /// <returns>json对象</returns>
        [HttpPost]
        public JsonResult Delete(int catalogId)
        {
            OperateResult result = CatalogBiz.DeleteCatalogObject(catalogId, UserState);

            return Json(result);
        }

        /// <summary>
        /// 创建搜索入口
        /// </summary>
        /// <param name="catalogType"></param>
        /// <returns></returns>
        private Expression<Func<HgCatalog, bool>> CreateSearchEntry(string catalogType)
        {
            // Starting from an always-true predicate lets each later filter be appended with And,
            // whichever branches apply.
            Expression<Func<HgCatalog, bool>> searchEntry = PredicateExtensions.True<HgCatalog>();
            if (HttpContext.Request.HttpMethod == "GET")
            {
                //set current catalog
                var rootCatalog = CatalogBiz.GetRootCatalog(catalogType);
                // On the first page load only direct children of this type's root are listed, and
                // the root becomes the current catalog shown in the view.
                ViewBag.CurrentCatalog = rootCatalog;

                //根类别下的
                searchEntry = searchEntry.And(d => d.ParentCatalogId == rootCatalog.CatalogId);
            }
            else
            {
                var txtContainsChild = GetRequestFormValue("txtContainsChild");
                string txtCatalogName = GetRequestFormValue("txtCatalogName");
                #region 包含子目录
                // A value of "1" selects a whole subtree: a prefix match on CatalogIdPath keeps
                // every catalog whose path begins with the posted path, and an empty path adds no
                // path filter at all.
                if (txtContainsChild == "1")
                {
                    string txtCatalogIdPath = GetRequestFormValue("txtCatalogIdPath");

                    if (!string.IsNullOrEmpty(txtCatalogIdPath))
                        searchEntry = searchEntry.And(u => u.CatalogIdPath.StartsWith(txtCatalogIdPath));
                }
                #endregion
                #region 指定目录
                else
                {
                    // Otherwise only direct children of the posted parent are listed; int.Parse
                    // throws if the field is missing or not a number.
                    int parentId = int.Parse(GetRequestFormValue("txtParentCatalogId"));
                    searchEntry = searchEntry.And(d => d.ParentCatalogId == parentId);


                    //set current catalog
                    ViewBag.CurrentCatalog = CatalogBiz.GetCatalogById(parentId);

                }
                // The name filter is a substring match and applies in both branches.
                if (!string.IsNullOrEmpty(txtCatalogName))
                    searchEntry = searchEntry.And(d => d.CatalogName.Contains(txtCatalogName));
                #endregion
            }


            return searchEntry;
        }
        #region 验证
        /// <summary>
        /// 检查目录名称
        /// </summary>
        /// <param name="checkValue">被检测的目录名称</param>
        /// <param name="id">目录id</param>
        /// <param name="parentid">父id</param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public JsonResult CheckCatalogName(string checkValue, long? id = 0, long? parentid = 0)
        {
            // The result starts without an error, and only a return value of -1 from
            // CatalogBiz.CheckCatalogName marks the name as rejected.
            OperateResult result = new OperateResult();
            try
            {
                // id and parentid default to 0, but an explicitly null value makes .Value throw,
                // which the catch below turns into a result.
                int num = CatalogBiz.CheckCatalogName(checkValue.Trim(), id.Value, parentid.Value);
               if(num==-1)
               {
                    result.HasError = true;
                }    
            }
            catch (Exception ex)
            {
                // Any exception is converted by ToOperateResult and still returned as JSON rather
                // than as an error page.
                result = ex.ToOperateResult();
            }
            return Json(result);
        }
        #endregion

    }

}
