/*
 * Shows the personal-center system error page, with the user right check turned off.
 */
using calrivan.entity.framework;
using calrivan.model.framework;
using System.Web.Mvc;

namespace calrivan.ui.cms
{
    public class SelfCenterController : BaseController
    {

        [UserRight(CheckRight = false)]
        public ActionResult SelfSysError()
        {
            return View();
        }
    }
}
