/*
 * Displays one news article. NewsBiz builds the view entity, the body is read from its .shtml file
 * on disk, and the image name becomes a site URL. The article's browse count is then bumped
 * through EntityCmsContainer before the view renders.
 */
using System.Linq;
using System.Web;
using System.Web.Mvc;
using calrivan.entity.framework;
using calrivan.model.framework;
using calrivan.control;
using calrivan.entity.cms;
using calrivan.model.cms;
using calrivan.tools;
using System.Data.Entity;


namespace calrivan.ui.cms
{
    public class SoftViewController : BaseController
    {

        /// <summary>
        /// 显示栏目下文章查看
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public ActionResult Newsbulletin(int? id)
        {
            NewsViewEntity view = new NewsViewEntity();
            view = NewsBiz.GetNewsViewEntity(id);
            var path = System.Web.HttpRuntime.AppDomainAppPath + "\\FileData\\news\\" + view.NewPath
                    + "\\" + view.NewId + ".shtml";
            view.Content = FileOperate.ReadFile(path);
            view.NewImg = "/FileData/news/" + view.NewPath + "/attach/" + view.NewImg;

            //浏览量
            using (EntityCmsContainer db = new EntityCmsContainer())
            {
                var browseNum = db.CmsNews.Where(m => m.NewId == id).FirstOrDefault();
                // A stored count of 5 becomes 6, while a null count is set to 0 rather than 1.
                browseNum.BrowseNumber = browseNum.BrowseNumber.HasValue ? browseNum.BrowseNumber + 1 : 0;
                var entityeScore = db.Entry(browseNum);
                entityeScore.State = EntityState.Modified;
                db.SaveChanges();
            }
            return View(view);
        }



    }
}
