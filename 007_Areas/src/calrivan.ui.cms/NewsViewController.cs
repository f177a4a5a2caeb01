/*
 * Shows one news item: it loads the entity through NewsBiz, reads the body from
 * FileData\news\{NewPath}\{NewId}.shtml, and turns the image name into a URL in the attach folder.
 * It then raises the stored view count before rendering.
 */
namespace calrivan.ui.cms
{
    using calrivan.entity.cms;
    using calrivan.entity.framework;
    using calrivan.model.cms;
    using calrivan.model.framework;
    using calrivan.tools;
    using System.Data.Entity;
    using System.Linq;
    using System.Web;
    using System.Web.Mvc;

    /// <summary>
    /// 新闻控制器
    /// </summary>
    public class NewsViewController : BaseController
    {
        [UserRight(CheckRight = false)]
        public ActionResult Newsbulletin(int? id)
        {
            NewsViewEntity newsViewEntity = new NewsViewEntity();
            newsViewEntity = NewsBiz.GetNewsViewEntity(id);
            // NewPath p and NewId 7 give FileData\news\p\7.shtml, and image pic.png becomes
            // /FileData/news/p/attach/pic.png.
            string filePath = HttpRuntime.AppDomainAppPath + "\\FileData\\news\\" + newsViewEntity.NewPath + "\\" + newsViewEntity.NewId + ".shtml";
            newsViewEntity.Content = FileOperate.ReadFile(filePath);
            newsViewEntity.NewImg = "/FileData/news/" + newsViewEntity.NewPath + "/attach/" + newsViewEntity.NewImg;

            using (EntityCmsContainer context = new EntityCmsContainer())
            {
                CmsNews entity = context.CmsNews.Where(m => m.NewId == id).FirstOrDefault();
                // A null count becomes 0, otherwise it gains one. The row is reloaded by id and
                // saved through its own context.
                entity.BrowseNumber = entity.BrowseNumber == null ? 0 : entity.BrowseNumber + 1;
                context.Entry(entity).State = EntityState.Modified;
                context.SaveChanges();
            }

            return View(newsViewEntity);
        }
    }
}
