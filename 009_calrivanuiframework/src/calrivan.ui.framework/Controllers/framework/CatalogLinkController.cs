/*
 * Manages the links between a channel and catalogs. LinkCatalog renders the page with the
 * channel's link list, and LinkAjaxLoadCatalog re-renders only the "_LinkCatalog" partial from the
 * same query. Del and Edit pass the request and the current UserState to HgCatalogLinkBiz and
 * return its result as JSON. All four actions set CheckRight to false on UserRight.
 */
using calrivan.entity.framework;
using ViewEntity = calrivan.entity.framework.ViewEntity;
using calrivan.model.framework;
using System.Collections.Generic;
using System.Web.Mvc;

namespace calrivan.ui.framework.Controllers.framework
{
    /// <summary>
    /// 资讯-栏目相管理
    /// </summary>
    public class CatalogLinkController : BaseController
    {
        /// <summary>
        /// 页面进入的视图
        /// </summary>
        /// <param name="id">频道id</param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public ActionResult LinkCatalog(int? id = 0)
        {
            // ViewBag.CatalogId carries the channel id into the view alongside the link list.
            ViewBag.CatalogId = id;

            //查询列表
            List<ViewEntity.ViewCatalogLink> linkList = HgCatalogLinkBiz.QueryHgCatalogLinkList((int)id);
            return View(linkList);
        }

        /// <summary>
        /// 刷新关系列表的视图
        /// </summary>
        /// <param name="id">频道id</param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public ActionResult LinkAjaxLoadCatalog(int? id = 0)
        {
            //查询列表
            List<ViewEntity.ViewCatalogLink> linkList = HgCatalogLinkBiz.QueryHgCatalogLinkList((int)id);
            return PartialView("_LinkCatalog", linkList);
        }

        /// <summary>
        /// 删除关系
        /// </summary>
        /// <param name="id">要删除的id</param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public ActionResult Del(int? id = 0)
        {
            return Json(HgCatalogLinkBiz.DelHgCatalogLinkById((int)id,UserState));
        }

        /// <summary>
        /// 编辑关系
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public ActionResult Edit(HgCatalogLink linkInfo)
        {
            // RelateDate is stamped with the server's local time, overwriting any value posted by
            // the client.
            linkInfo.RelateDate = System.DateTime.Now;
            return Json(HgCatalogLinkBiz.OpeateHgCatalogLink(linkInfo, UserState));
        }
    }
}
