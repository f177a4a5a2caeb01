/*
 * Backs the edition admin pages. Index pages through EditionBiz, and the GET Edit loads one
 * edition together with every app for the form. The POST Edit and Delete hand the work to
 * EditionBiz with the operator's state and answer with its OperateResult as JSON.
 */
using System.Linq;
using System.Web.Mvc;
using calrivan.tools;
using calrivan.entity.manage;
using calrivan.model.framework;
using calrivan.model.manage;

namespace calrivan.ui.manage.Controllers.manage
{
    /// <summary>
    /// 版本控制器：版本（企业开通时可选的应用组合）的列表、编辑、删除
    /// </summary>
    public class EditionController : BaseController
    {
        /// <summary>
        /// 首页
        /// </summary>
        public ActionResult Index(int pageIndex = 1, int pageSize = 10)
        {
            return View(EditionBiz.GetEditionViewByPaging(null, pageIndex, pageSize));
        }

        /// <summary>
        /// 编辑:编辑版本及其应用
        /// </summary>
        [HttpGet]
        public ActionResult Edit(int? id)
        {
            using (EntityManageContainer context = new EntityManageContainer())
            {
                // A null id, or one that matches no row, gives a new unsaved edition, so the same
                // form also serves for adding.
                MngEdition edition = context.MngEdition.SingleOrDefault(e => e.EditionId == id) ?? new MngEdition();
                // ToList runs both queries here, because the view renders only after the action
                // returns and the context has been disposed.
                ViewBag.AppList = context.MngApp.OrderBy(a => a.OrderNo).ToList();
                ViewBag.EditionAppCodes = edition.MngEditionApp.Select(a => a.AppCode).ToList();
                return View(edition);
            }
        }

        /// <summary>
        /// 编辑:保存版本及其应用（appCodes 以逗号分隔）
        /// </summary>
        [HttpPost]
        public JsonResult Edit(MngEdition edition)
        {
            // The app list comes from the raw form field appCodes, outside the model binding of
            // edition.
            OperateResult operateResult = EditionBiz.SaveEditionObject(edition, GetRequestFormValue("appCodes"), this.UserState);
            return Json(operateResult);
        }

        /// <summary>
        /// 删除版本
        /// </summary>
        public JsonResult Delete(int editionId)
        {
            OperateResult operateResult = EditionBiz.DeleteEditionObject(editionId, this.UserState);
            return Json(operateResult);
        }
    }
}
