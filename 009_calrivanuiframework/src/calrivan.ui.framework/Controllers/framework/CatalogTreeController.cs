/*
 * Returns catalog tree data as JSON text. LoadRoot starts from the root of a type and LoadCatalog
 * from a node by id, and each adds that node's direct children, sorted by OrderNo, under
 * "Children". LoadParentCatalogs returns the node's ancestor chain, including the node itself,
 * sorted by level. ConvertCatalogToJobject defines the field set that every node in these
 * responses shares. Each action opens its own EntityFrameworkContainer and returns an empty body
 * when the node is not found.
 */
using calrivan.entity.framework;
using calrivan.model.framework;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Web.Mvc;

namespace calrivan.ui.framework.Controllers.framework
{
    /// <summary>
    /// 目录树的控制器
    /// </summary>
    public class CatalogTreeController : Controller
    {
        #region 加载子目录

        /// <summary>
        /// 加载树的跟节点
        /// </summary>
        /// <param name="catalogType">diy分类code</param>
        /// <returns>json树</returns>
        [HttpPost]
        public ActionResult LoadRoot(string catalogType)
        {
            using (EntityFrameworkContainer db = new EntityFrameworkContainer())
            {
                // The root is the catalog of this type whose ParentCatalogId is 0; SingleOrDefault
                // throws if more than one such row exists.
                var catalog = db.HgCatalog.SingleOrDefault(d => d.ParentCatalogId == 0 && d.TypeCode == catalogType);
                if (catalog == null)
                {
                    return Content("");
                }

                // Wrapping the converted object in new JObject copies its properties; a Children
                // array is appended to the copy below.
                var jsonCatalog = new JObject(ConvertCatalogToJobject(catalog));

                //加载子记录
                var catalogs = db.HgCatalog.OrderBy(u => u.OrderNo).Where(u => u.ParentCatalogId == catalog.CatalogId);
                var childList = new JArray();
                // Enumerating executes the query, so it must happen while db is still open inside
                // the using block.
                foreach (var child in catalogs)
                {
                    childList.Add(new JObject(ConvertCatalogToJobject(child)));
                }
                jsonCatalog.Add("Children", childList);

                return Content(jsonCatalog.ToString());
            }
        }

        /// <summary>
        /// 通过id加载
        /// </summary>
        /// <param name="catalogId">目录id</param>
        /// <returns>json树</returns>
        [HttpPost]
        public ActionResult LoadCatalog(int catalogId)
        {
            using (EntityFrameworkContainer db = new EntityFrameworkContainer())
            {
                // Same response shape as LoadRoot, but the starting node is chosen by id instead
                // of by type.
                var catalog = db.HgCatalog.SingleOrDefault(d => d.CatalogId == catalogId);
                if (catalog == null)
                {
                    return Content("");
                }

                var jsonCatalog = new JObject(ConvertCatalogToJobject(catalog));

                //加载子记录
                var catalogs = db.HgCatalog.OrderBy(u => u.OrderNo).Where(u => u.ParentCatalogId == catalog.CatalogId);
                var childList = new JArray();
                foreach (var child in catalogs)
                {
                    childList.Add(new JObject(ConvertCatalogToJobject(child)));
                }
                jsonCatalog.Add("Children", childList);

                return Content(jsonCatalog.ToString());
            }
        }


        /// <summary>
        /// 加载父和子节点列表
        /// </summary>
        /// <param name="catalogId">目录id</param>
        /// <returns>父和子节点列表</returns>
        [HttpPost]
        public ActionResult LoadParentCatalogs(int catalogId)
        {
            using (EntityFrameworkContainer db = new EntityFrameworkContainer())
            {
                var catalog = db.HgCatalog.SingleOrDefault(d => d.CatalogId == catalogId);
                if (catalog == null)
                {
                    return Content("");
                }

                // A row counts as an ancestor when the selected node's path begins with that row's
                // path, so the result runs from the root down to the node itself, ordered top-down
                // by LevelNum.
                var catalogs = db.HgCatalog.Where(d => catalog.CatalogIdPath.StartsWith(d.CatalogIdPath)).OrderBy(d => d.LevelNum);

                var jsonCatalogs = new JArray();
                foreach (var node in catalogs)
                {
                    jsonCatalogs.Add(new JObject(ConvertCatalogToJobject(node)));
                }

                return Content(jsonCatalogs.ToString());
            }
        }
        #endregion
        /// <summary>
        /// 转换成json对象
        /// </summary>
        /// <param name="catalog">目录对象</param>
        /// <returns>json对象</returns>
        private JObject ConvertCatalogToJobject(HgCatalog catalog)
        {
            // Every tree response uses these eleven properties, so renaming or removing one
            // changes the JSON that callers receive.
            JObject jsonObj = new JObject();
            jsonObj.Add("CatalogId", catalog.CatalogId);
            jsonObj.Add("CatalogIdPath", catalog.CatalogIdPath);
            jsonObj.Add("CatalogName", catalog.CatalogName);
            jsonObj.Add("CreateTime", catalog.CreateTime);
            jsonObj.Add("Creator", catalog.Creator);
            jsonObj.Add("HasChild", catalog.HasChild);
            jsonObj.Add("LevelNum", catalog.LevelNum);
            jsonObj.Add("OrderNo", catalog.OrderNo);
            jsonObj.Add("ParentCatalogId", catalog.ParentCatalogId);
            jsonObj.Add("Remarks", catalog.Remarks);
            jsonObj.Add("TypeCode", catalog.TypeCode);

            return jsonObj;
        }
    }
}
