/*
 * Renders the system error page from a plain MVC Controller rather than BaseController, with the
 * user right check turned off.
 */
using System.Web;
using System.Web.Mvc;
using calrivan.entity.framework;

namespace calrivan.ui.cms
{
    public class YaErrInfoController : Controller
    {
        //
        // GET: /YaErrInfo/

        /// <summary>
        /// 错误页面
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public ActionResult SysError()
        {
            return View();
        }

    }
}
