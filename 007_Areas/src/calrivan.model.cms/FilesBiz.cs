/*
 * Lists, saves and deletes file-library articles through the shared content helpers. Saving
 * creates the row first when needed, to get its generated id. That id and FilePath then fix the
 * article directory, which receives the copied image and the description file. Deletion removes
 * the row, then the article directory, then logs.
 */
using System;
using System.Collections.Generic;
using calrivan.control;
using calrivan.entity.cms;
using calrivan.model.framework;
using calrivan.tools;

namespace calrivan.model.cms
{
    /// <summary>
    /// 文件库业务
    /// </summary>
    public static class FilesBiz
    {
        /// <summary>
        /// 文件库文章分页列表（条件可用 CmsFiles、HgCatalog 的列），新的在前
        /// </summary>
        public static PagedList<FilesViewEntity> GetFilesCatalogByPaging(List<SQLQuery> filter, int pageIndex, int pageSize)
        {
            // The left join keeps articles with no catalog row, and filters may name columns from
            // either table. "null as Content" gives the view entity's Content a value to bind; it
            // is filled later.
            return CmsContentBiz.GetByPaging<FilesViewEntity>("select CmsFiles.*, null as Content from CmsFiles left join HgCatalog on CmsFiles.CatalogId = HgCatalog.CatalogId",
                filter, "FileId desc", pageIndex, pageSize);
        }

        /// <summary>
        /// 保存文章：文件目录为 {appPath}/FileData/files/{FilePath}/{FileId}/，说明存为其下的 des/{FileId}.shtml，图片复制到该目录
        /// </summary>
        /// <param name="files">文章</param>
        /// <param name="content">说明</param>
        /// <param name="img">图片网址</param>
        /// <param name="appPath">站点物理根路径</param>
        /// <param name="userOperator">操作人</param>
        public static OperateResult SaveFilesObject(CmsFiles files, string content, string img, string appPath, UserState userOperator)
        {
            return CmsContentBiz.Save(files.Title, "Title", "标题不允许为空", context =>
            {
                // An id of 0 or any unknown id is treated as a new article.
                CmsFiles entity = context.CmsFiles.Find(files.FileId);
                if (entity == null)
                {
                    // Saved at once so the database assigns FileId, which the directory path
                    // needs. A blank FilePath defaults to the current date in yyyy-MM-dd form.
                    entity = context.CmsFiles.Add(new CmsFiles { FilePath = string.IsNullOrWhiteSpace(files.FilePath) ? DateTime.Now.ToString("yyyy-MM-dd") : files.FilePath });
                    context.SaveChanges();
                }
                entity.CatalogId = files.CatalogId;
                entity.Title = files.Title;
                entity.KeyBoard = files.KeyBoard;
                entity.Summary = files.Summary;
                // For example, appPath "X", FilePath "p" and id 7 give "X/FileData/files/p/7/".
                string dir = appPath + "/FileData/files/" + entity.FilePath + "/" + entity.FileId + "/";
                // A blank image URL sets FileImg to "", clearing any previous image.
                entity.FileImg = CmsContentBiz.SaveImage(appPath, img, dir);
                context.SaveChanges();
                CmsContentBiz.SaveContent(dir + "des/" + entity.FileId + ".shtml", content);
                CmsContentBiz.Log(userOperator, "编辑文件库文章:" + entity.Title, entity.FileId, "CmsFiles");
                // The id becomes the ResultObject of the returned OperateResult.
                return entity.FileId;
            });
        }

        /// <summary>
        /// 删除文章及其文件目录
        /// </summary>
        /// <param name="fileId">文章编号</param>
        /// <param name="filePath">文件库的根目录</param>
        /// <param name="userOperator">操作人</param>
        public static OperateResult DeleteFilesObject(int fileId, string filePath, UserState userOperator)
        {
            return CmsContentBiz.Delete<CmsFiles>(fileId, "文章", files =>
            {
                // Removes the whole article directory, including the image and des/ folder, under
                // the given library root.
                FileOperate.DeleteDirectory(filePath + "/" + files.FilePath + "/" + fileId);
                CmsContentBiz.Log(userOperator, "删除文件库文章:" + files.Title, fileId, "CmsFiles");
            });
        }
    }
}
