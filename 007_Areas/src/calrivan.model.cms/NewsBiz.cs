/*
 * Static data-access helpers for CMS news: listing, reading, counting views, saving and deleting,
 * each opening its own EntityCmsContainer and disposing it before returning. Saving writes the
 * database row first, then the body file and the image under a folder named by NewPath. Deleting
 * removes the same files, using a root path the caller passes. Paging, validation, image copying,
 * file writing, logging and the row delete are handed to CmsContentBiz.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calrivan.control;
using calrivan.entity.cms;
using calrivan.model.framework;
using calrivan.tools;

namespace calrivan.model.cms
{
    /// <summary>
    /// 新闻业务
    /// </summary>
    public static class NewsBiz
    {
        /// <summary>
        /// 获取最新的若干条新闻，排除已显示的新闻
        /// </summary>
        /// <param name="count">条数</param>
        /// <param name="excludeIds">已显示的新闻编号</param>
        /// <returns></returns>
        public static List<NewsViewEntity> GetTopNewsView(int count, int[] excludeIds)
        {
            using (EntityCmsContainer context = new EntityCmsContainer())
            {
                // Rows whose NewId is in excludeIds are skipped, and the rest are taken highest
                // NewId first, limited by Take(count); an empty array excludes nothing. The first
                // ToList runs the SQL, so CloneNews runs in memory on the loaded rows and is never
                // translated.
                return context.CmsNews.Where(n => !excludeIds.Contains(n.NewId)).OrderByDescending(n => n.NewId).Take(count)
                    .ToList().Select(NewsViewEntity.CloneNews).ToList();
            }
        }

        /// <summary>
        /// 新闻分页列表（条件可用 CmsNews、HgCatalog 的列），新的在前
        /// </summary>
        public static PagedList<NewsViewEntity> GetNewsCatalogByPaging(List<SQLQuery> filter, int pageIndex, int pageSize)
        {
            // Content is selected as null so the result has that column without reading the body.
            // The left join lets filters use HgCatalog columns and still keeps news with no
            // matching catalog.
            return CmsContentBiz.GetByPaging<NewsViewEntity>("select CmsNews.*, null as Content from CmsNews left join HgCatalog on CmsNews.CatalogId = HgCatalog.CatalogId",
                filter, "NewId desc", pageIndex, pageSize);
        }

        /// <summary>
        /// 新闻（不含正文），不存在返回 null
        /// </summary>
        public static NewsViewEntity GetNewsViewEntity(int? newId)
        {
            using (EntityCmsContainer context = new EntityCmsContainer())
            {
                // A null newId is looked up as 0.
                return NewsViewEntity.CloneNews(context.CmsNews.Find(newId ?? 0));
            }
        }

        /// <summary>
        /// 浏览次数加1
        /// </summary>
        public static void UpdateTheNewCount(int newId)
        {
            using (EntityCmsContainer context = new EntityCmsContainer())
            {
                // newId must exist: Find returns null otherwise, and the next line throws.
                CmsNews news = context.CmsNews.Find(newId);
                // A null count is treated as 0, so it becomes 1.
                news.BrowseNumber = (news.BrowseNumber ?? 0) + 1;
                context.SaveChanges();
            }
        }

        /// <summary>
        /// 保存新闻：正文存为 {appPath}/FileData/news/{NewPath}/{NewId}.shtml，图片复制到同目录的 attach 下
        /// </summary>
        /// <param name="news">新闻</param>
        /// <param name="content">正文</param>
        /// <param name="img">图片网址</param>
        /// <param name="appPath">站点物理根路径</param>
        /// <param name="userOperator">操作人</param>
        public static OperateResult SaveNewsObject(CmsNews news, string content, string img, string appPath, UserState userOperator)
        {
            return CmsContentBiz.Save(news.Title, "Title", "标题不允许为空", context =>
            {
                CmsNews entity = context.CmsNews.Find(news.NewId);
                if (entity == null)
                {
                    // NewPath is set only when the row is created, so later edits write into the
                    // same folder and the delete method rebuilds the same paths from it.
                    entity = context.CmsNews.Add(new CmsNews { NewPath = DateTime.Now.ToString("yyyyMMdd"), BrowseNumber = 0 });
                }
                // Only these four fields and the image are taken from the input; BrowseNumber and
                // NewPath keep their stored values.
                entity.CatalogId = news.CatalogId;
                entity.Title = news.Title;
                entity.KeyBoard = news.KeyBoard;
                entity.Summary = news.Summary;
                string dir = appPath + "/FileData/news/" + entity.NewPath + "/";
                // Runs on every save, and NewImg takes whatever SaveImage returns; the delete
                // method later removes attach/ plus this value.
                entity.NewImg = CmsContentBiz.SaveImage(appPath, img, dir + "attach");
                // Saved before the body is written because a new row gets its NewId only here, and
                // the .shtml file is named after that id.
                context.SaveChanges();
                CmsContentBiz.SaveContent(dir + entity.NewId + ".shtml", content);
                CmsContentBiz.Log(userOperator, "编辑新闻:" + entity.Title, entity.NewId, "CmsNews");
                return entity.NewId;
            });
        }

        /// <summary>
        /// 删除新闻及其正文和图片
        /// </summary>
        /// <param name="newId">新闻编号</param>
        /// <param name="filePath">新闻文件的根目录</param>
        /// <param name="userOperator">操作人</param>
        public static OperateResult DeleteNewsObject(int newId, string filePath, UserState userOperator)
        {
            return CmsContentBiz.Delete<CmsNews>(newId, "新闻", news =>
            {
                // filePath must be the news root that the save method uses
                // (appPath/FileData/news), since the folder is rebuilt from it plus NewPath.
                string dir = filePath + "/" + news.NewPath + "/";
                FileOperate.DeleteFile(dir + newId + ".shtml");
                if (!string.IsNullOrEmpty(news.NewImg))
                    FileOperate.DeleteFile(dir + "attach/" + news.NewImg);
                CmsContentBiz.Log(userOperator, "删除新闻:" + news.Title, newId, "CmsNews");
            });
        }
    }
}
