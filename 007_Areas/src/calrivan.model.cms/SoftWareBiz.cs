/*
 * Static CMS helpers for software-service entries, built like the news helpers. They cover paged
 * listing, lookup by id, saving with a description file and image under a NewPath folder, and
 * deleting the row together with those files.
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
    /// 软件服务业务
    /// </summary>
    public static class SoftWareBiz
    {
        /// <summary>
        /// 软件服务分页列表，新发布的在前
        /// </summary>
        public static PagedList<CmsSoftWareService> GetCmsSoftWareServiceByPaging(List<SQLQuery> filter, int pageIndex, int pageSize)
        {
            // SoftId desc breaks ties between entries that share a ReleaseDate.
            return CmsContentBiz.GetByPaging<CmsSoftWareService>("select * from CmsSoftWareService", filter, "ReleaseDate desc, SoftId desc", pageIndex, pageSize);
        }

        /// <summary>
        /// 软件服务，不存在返回 null
        /// </summary>
        public static CmsSoftWareService GetSoftWareById(int softId)
        {
            using (EntityCmsContainer context = new EntityCmsContainer())
            {
                // The entity is returned after its context is disposed, so it is detached.
                return context.CmsSoftWareService.Find(softId);
            }
        }

        /// <summary>
        /// 保存软件服务：说明存为 {appPath}/FileData/soft/{NewPath}/{SoftId}.shtml，图片复制到同目录的 attach 下
        /// </summary>
        /// <param name="soft">软件服务</param>
        /// <param name="content">说明</param>
        /// <param name="picurl">图片网址</param>
        /// <param name="appPath">站点物理根路径</param>
        /// <param name="userOperator">操作人</param>
        public static OperateResult SaveNewsObject(CmsSoftWareService soft, string content, string picurl, string appPath, UserState userOperator)
        {
            return CmsContentBiz.Save(soft.SoftName, "SoftName", "软件名称不允许为空", context =>
            {
                CmsSoftWareService entity = context.CmsSoftWareService.Find(soft.SoftId);
                if (entity == null)
                {
                    // NewPath is fixed at creation, so the description, the image and the delete
                    // paths stay in one folder.
                    entity = context.CmsSoftWareService.Add(new CmsSoftWareService { NewPath = DateTime.Now.ToString("yyyyMMdd") });
                }
                entity.SoftName = soft.SoftName;
                // DateTime.MinValue, the value of an unset DateTime, is replaced by the current
                // time.
                entity.ReleaseDate = soft.ReleaseDate == DateTime.MinValue ? DateTime.Now : soft.ReleaseDate;
                string dir = appPath + "/FileData/soft/" + entity.NewPath + "/";
                // Recomputed on each save; the delete method removes attach/ plus the stored
                // Picurl.
                entity.Picurl = CmsContentBiz.SaveImage(appPath, picurl, dir + "attach");
                // Must come before SaveContent: a new row's SoftId is known only after this call,
                // and it names the .shtml file.
                context.SaveChanges();
                CmsContentBiz.SaveContent(dir + entity.SoftId + ".shtml", content);
                CmsContentBiz.Log(userOperator, "编辑软件服务:" + entity.SoftName, entity.SoftId, "CmsSoftWareService");
                return entity.SoftId;
            });
        }

        /// <summary>
        /// 删除软件服务及其说明和图片
        /// </summary>
        /// <param name="softId">软件服务编号</param>
        /// <param name="filePath">软件服务文件的根目录</param>
        /// <param name="userOperator">操作人</param>
        public static OperateResult DeleteObject(int softId, string filePath, UserState userOperator)
        {
            return CmsContentBiz.Delete<CmsSoftWareService>(softId, "软件服务", soft =>
            {
                // filePath must match the appPath/FileData/soft root used by the save method,
                // since the folder is rebuilt from it plus NewPath.
                string dir = filePath + "/" + soft.NewPath + "/";
                FileOperate.DeleteFile(dir + softId + ".shtml");
                // An empty Picurl skips the image delete.
                if (!string.IsNullOrEmpty(soft.Picurl))
                    FileOperate.DeleteFile(dir + "attach/" + soft.Picurl);
                CmsContentBiz.Log(userOperator, "删除软件服务:" + soft.SoftName, softId, "CmsSoftWareService");
            });
        }
    }
}
