/*
 * Business operations for lesson records: paged and filtered listing, lookups by id or lecturer,
 * image path resolution with fallbacks to default pictures, a popularity ranking, create and
 * update with an operation log and optional photo crop, single and batch deletion with dependent
 * rows, lesson code uniqueness checks, and removal of uploaded lesson files. Every database method
 * opens and disposes its own EntityHrContainer, so returned entities are detached from any
 * context. Most write methods report through an OperateResult instead of throwing. Image helpers
 * check the physical file under WebSite.WebPhysicalPath and fall back to files under
 * Content/DefaultImg when it is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Data.Entity;

using calrivan.entity.hr;
using calrivan.entity.hr.ViewEntity;
using calrivan.tools;
using calrivan.control;
using calrivan.entity.framework;
using calrivan.model.framework;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;

namespace calrivan.model.hr
{
    public class ResLessonBiz
    {
        /// <summary>
        /// Folder names placed between the enterprise code and the object id under UploadFiles; the
        /// web image helpers take one of these as imgType.
        /// </summary>
        public class ImageDefaultImageTypeCode
        {
            public const string Lesson = "RsLessonImg";
            public const string lecture = "ResLectuerImg";
            public const string RsPro = "RsProImg";
            public const string Paper = "PaperImg";
        }
        /// <summary>
        /// 分页获得课程库信息
        /// </summary>
        /// <param name="filter">筛选条件</param>
        /// <param name="pageIndex">当前页</param>
        /// <param name="pageSize">每页记录数</param>
        /// <returns></returns>
        public static PagedList<ProLessonEntity> GetResLessonViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            using (EntityHrContainer db = new EntityHrContainer())
            {
                StringBuilder strsql = new StringBuilder();
                // Inner joins mean a lesson whose Creator has no HgUser row, or whose CatalogId
                // has no HgCatalog row, is left out of the result.
                strsql.AppendLine("SELECT ResLesson.*,HgUser.RealName,CatalogName,CatalogIdPath from ResLesson join HgUser on ResLesson.Creator=HgUser.UserId  join HgCatalog on ResLesson.CatalogId=HgCatalog.CatalogId");
                if (filter != null)
                {
                    // The first condition is prefixed with WHERE and every later one with AND, so
                    // all filters must hold; a null or empty filter adds no WHERE clause and lists
                    // every joined lesson.
                    bool first = true;
                    foreach (var item in filter)
                    {
                        if (first)
                            strsql.Append(" WHERE ").Append(item.ToString());
                        else
                            strsql.Append(" AND ").Append(item.ToString());

                        first = false;
                    }
                }
                // Newest lessons come first; ProcedurePager applies this ordering and cuts out the
                // page given by pageIndex and pageSize.
                string orderby = "CreateTime desc";
                return db.Database.ProcedurePager<ProLessonEntity>(strsql.ToString(), orderby, pageIndex, pageSize);
            }
        }


        public static ResLesson GetResLessonById(long id)
        {
            using (EntityHrContainer context = new EntityHrContainer())
            {
                // Find returns null when no lesson has this id.
                return context.ResLesson.Find(id);
            }
        }

        /// <summary>
        /// 根据讲师ID查询课程信息
        /// </summary>
        /// <param name="id">讲师ID</param>
        /// <returns>返回课程列表</returns>
        public static List<ResLesson> GetResLessonByLectuerId(long id)
        {
            using (EntityHrContainer db = new EntityHrContainer())
            {
                // An empty list, not null, comes back when the lecturer has no lessons.
                return db.ResLesson.Where(w=> w.LectuerId==id).ToList();
            }
        }
        /// <summary>
        /// 获取web端课程图片
        /// </summary>
        /// <param name="photoName">照片文件名</param>
        /// <param name="protrainid">源文档id</param>
        /// <returns></returns>
        public static String GetWebImage(long protrainid, string photoName = "RsPro_200.jpg", String defaultImage = "RsLesson_200.jpg", string imgType = ImageDefaultImageTypeCode.Lesson)
        {
            // An empty photo name falls back to defaultImage, so the path built below points at
            // that name inside the object's own folder before the existence check.
            if (string.IsNullOrEmpty(photoName))
                photoName = defaultImage;
            // For example, enterprise code "abc", imgType "RsLessonImg", id 5 and photo "a.jpg"
            // give "UploadFiles/abc/RsLessonImg/5/a.jpg", which is checked against the physical
            // site root.
            string PhotoName = String.Format("UploadFiles/{0}/{1}/{2}", WebSite.CurrentEnterpriseCode, imgType, protrainid) + "/" + photoName;
            if (!FileOperate.IsExistFile(Path.Combine(WebSite.WebPhysicalPath, PhotoName)))
            {
                // A missing file is replaced by the default picture under the web root, built with
                // forward slashes.
                PhotoName = String.Format("{0}/Content/DefaultImg/{1}", WebSite.WebRootPath, defaultImage);
            }
            else
            {
                PhotoName = Path.Combine(WebSite.WebRootPath, PhotoName);
            }
            // Path.Combine can insert a backslash on Windows, so backslashes are turned into
            // forward slashes to keep the result usable as a URL.
            PhotoName = PhotoName.Replace("\\", "/");
            return PhotoName;
        }
        /// <summary>
        /// 获取课程图片
        /// </summary>
        /// <param name="photoName">照片文件名</param>
        /// <param name="protrainid">源文档id</param>
        /// <returns></returns>
        public static String GetImage(long protrainid, string photoName = "RsPro_200.jpg")
        {
            if (string.IsNullOrEmpty(photoName))
                photoName = "RsPro_200.jpg";
            photoName = String.Format("UploadFiles/{0}/RsLessonImg/{1}", WebSite.CurrentEnterpriseCode, protrainid) + "/" + photoName;
            if (!FileOperate.IsExistFile(Path.Combine(WebSite.WebPhysicalPath, photoName)))
            {
                photoName = "Content/DefaultImg/RsLesson_200.jpg";
            }
            return photoName;
        }


        /// <summary>
        ///获取公开课图片
        /// </summary>
        /// <param name="photoName">照片文件名</param>
        /// <param name="protrainid">源文档id</param>
        /// <returns></returns>
        public static String GetPublicImage(long protrainid, string photoName = "RsPro_200.jpg")
        {
            if (string.IsNullOrEmpty(photoName))
                photoName = "RsPro_200.jpg";
            photoName = String.Format("UploadFiles/{0}/RsLessonImg/{1}", WebSite.CurrentEnterpriseCode, protrainid) + "/" + photoName;
            if (!FileOperate.IsExistFile(Path.Combine(WebSite.WebPhysicalPath, photoName)))
            {
                photoName = "Content/DefaultImg/DefaultPublicClass.jpg";
            }
            return photoName;
        }
       
        /// <summary>
        ///获取公开课图片
        /// </summary>
        /// <param name="photoName">照片文件名</param>
        /// <param name="protrainid">源文档id</param>
        /// <returns></returns>
        public static String GetPublicWebImage(long protrainid, string photoName = "RsPro_200.jpg", String defaultImage = "DefaultPublicClass.jpg", string imgType = ImageDefaultImageTypeCode.Lesson)
        {
            if (string.IsNullOrEmpty(photoName))
                photoName = defaultImage;
            string PhotoName = String.Format("UploadFiles/{0}/{1}/{2}", WebSite.CurrentEnterpriseCode, imgType, protrainid) + "/" + photoName;
            if (!FileOperate.IsExistFile(Path.Combine(WebSite.WebPhysicalPath, PhotoName)))
            {
                PhotoName = String.Format("{0}/Content/DefaultImg/{1}", WebSite.WebRootPath, defaultImage);
            }
            else
            {
                PhotoName = Path.Combine(WebSite.WebRootPath, PhotoName);
            }
            PhotoName = PhotoName.Replace("\\", "/");
            return PhotoName;
        }
        /// <summary>
        /// 获取热门课程
        /// </summary>
        /// <param name="top">条数</param>
        /// <returns></returns>
        public static List<HotLesson> GetHotLesson(int top)
        {
            StringBuilder sb = new StringBuilder();
            // The inner query counts grade detail rows for each lesson and training pair, keeps
            // the top rows by that count, and uses a left join so a lesson without a lecturer
            // still appears with the placeholder lecturer name; the outer join then adds ItemId
            // from ProTrainLesson for the same lesson and training.
            sb.AppendFormat("select tmp.*,ProTrainLesson.ItemId from (select top {0} HotLesson.*,ISNULL(ResLectuer.LectuerName,'暂无讲师') as LectuerName,ResLesson.LessonName from  (select count(*) nums,LessonId,TrainId from  ProTrainGradeDetail join ProTrainGrade on ProTrainGrade.TrainGradeId=ProTrainGradeDetail.TrainGradeId group by LessonId,TrainId)as HotLesson join ResLesson on ResLesson.LessonId=HotLesson.LessonId Left join ResLectuer on ResLesson.LectuerId=ResLectuer.LectuerId order by nums desc) tmp,ProTrainLesson where tmp.LessonId=ProTrainLesson.LessonId and tmp.TrainId=ProTrainLesson.TrainId", top);
            using (EntityHrContainer context = new EntityHrContainer())
            {
                return context.Database.SqlQuery<HotLesson>(sb.ToString()).ToList();
            }
        }
        /// <summary>
        /// 课程操作
        /// </summary>
        /// <param name="resLesson">课程实体</param>
        /// <param name="photoType">图片类型</param>
        /// <param name="userOperator">用户操作类型</param>
        /// <returns>返回课程操作结果</returns>
        public static OperateResult OpeateResLesson(ResLesson resLesson, Photoinfo photoType, UserState userOperator)
        {
            OperateResult operateResult = new OperateResult();
            try
            {
                using (EntityHrContainer db = new EntityHrContainer())
                {
                    // A CatalogId of 0 means no catalog was chosen, so the lesson is placed in the
                    // root "lesson" catalog.
                    if (resLesson.CatalogId == 0)
                    {
                        HgCatalog cata = CatalogBiz.GetRootCatalog("lesson");
                        resLesson.CatalogId = cata.CatalogId;
                    }
                    // LessonId 0 marks a new lesson; any other value is treated as an existing row
                    // to overwrite.
                    if (resLesson.LessonId == 0)
                    {
                        resLesson.CreateTime = DateTime.Now;
                        resLesson.Creator = userOperator.User.UserId;
                        // When LessonExt01 is filled in it replaces the lesson name before insert.
                        if (!string.IsNullOrEmpty(resLesson.LessonExt01))
                        {
                            resLesson.LessonName = resLesson.LessonExt01;
                        }
                        db.ResLesson.Add(resLesson);
                    }
                    else
                    {

                        // The detached entity is attached as fully modified, so every column is
                        // written from the passed object except those excluded below.
                        DbEntityEntry<ResLesson> lesson = db.Entry(resLesson);
                        lesson.State = System.Data.Entity.EntityState.Modified;
                        // Creator and CreateTime keep their stored values, because an edited
                        // entity does not carry them reliably.
                        lesson.Property(s => s.Creator).IsModified = false;
                        lesson.Property(s => s.CreateTime).IsModified = false;
                        // For lesson types other than out_weburl and normal, the file name and
                        // source url are kept as stored; for those types UpFileUpdateResLesson
                        // sets them separately after an upload.
                        if (resLesson.LessonTypeCode!="out_weburl"&&resLesson.LessonTypeCode!="normal")
			{
                             lesson.Property(s => s.OldFileName).IsModified = false;
                             lesson.Property(s => s.SourceUrl).IsModified = false;
			}
                    }
                    // The log entry carries the permission code of the current controller and
                    // action, or an empty string when none is cached.
                    HgPermission hgpermission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "编辑ResLesson信息：" + resLesson.LessonId, hgpermission == null ? "" : hgpermission.PermissionCode, resLesson.LessonId.ToString(), "ResLesson");
                    // Saving comes before the photo step so that a new lesson has its stored
                    // LessonId, which goes into the photo folder and the returned map.
                    db.SaveChanges();
                }
                // The photo is only processed when a source image was supplied and it is not one
                // of the default pictures under DefaultImg.
                if (!string.IsNullOrEmpty(photoType.SourceImageUrl) && !photoType.SourceImageUrl.Contains("DefaultImg"))
                {
                    // PhotoFolder is a format string: {0} receives the enterprise code placeholder
                    // and {1} the lesson id.
                    photoType.PhotoFolder = string.Format(photoType.PhotoFolder, "__hg_enterprise_code__", resLesson.LessonId);
                    PhotoBiz.SaveObjectPhoto(photoType.PhotoTypeName, photoType.PhotoFolder, photoType.HidSourceImage, photoType.SourceImageUrl,
                        photoType.PhotoRate, photoType.PointX, photoType.PointY, (int)photoType.SelectedWidth, (int)photoType.SelectedHeight);
                }
                // Callers read the saved lesson id from MapData under the key "id".
                operateResult.MapData.Add("id", resLesson.LessonId);
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException e)
            {
                operateResult = e.ToOperateResult();
            }
            return operateResult;
        }

        /// <summary>
        /// Writes only the stored file name and source url of an existing lesson, after a file
        /// upload.
        /// </summary>
        public static OperateResult UpFileUpdateResLesson(long id, string oldName = "", string SourceName = "")
        {
            OperateResult operateResult = new OperateResult();
            try
            {
                using (EntityHrContainer db = new EntityHrContainer())
                {
                    // If no lesson has this id, Find returns null and the next line throws, which
                    // the validation-only catch below does not handle.
                    ResLesson lesson = db.ResLesson.Find(id);
                    lesson.SourceUrl = SourceName;
                    lesson.OldFileName = oldName;
                    DbEntityEntry<ResLesson> model = db.Entry(lesson);
                    model.State = System.Data.Entity.EntityState.Modified;
                    // Marking both properties modified, after the whole entry is set to Modified,
                    // makes sure these two columns are in the update.
                    model.Property(s => s.SourceUrl).IsModified = true;
                    model.Property(s => s.OldFileName).IsModified = true;
                    db.SaveChanges();

                }
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException e)
            {
                operateResult = e.ToOperateResult();
            }
            return operateResult;
        }

        /// <summary>
        /// 保存讲课课库百度云文件
        /// </summary>
        /// <param name="task"></param>
        public static bool SaveTask(LibraryTask task)
        {
            using (EntityHrContainer context = new EntityHrContainer())
            {
                try
                {
                    task.CreateTime = DateTime.Now;
                    context.LibraryTask.Add(task);
                    context.SaveChanges();
                }
                catch (Exception ex)
                {
                    OperateResult op = ex.ToOperateResult();
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// 删除课程
        /// </summary>
        /// <param name="id">课程Id</param>
        /// <returns>返回删除课程结果</returns>
        public static OperateResult DelResLessonById(int id, UserState userOperator)
        {
            OperateResult operateResult = new OperateResult();
            try
            {
                using (EntityHrContainer db = new EntityHrContainer())
                {
                    // The parameter is an int while lesson ids elsewhere are long; Find is called
                    // with the int value as given.
                    ResLesson model = db.ResLesson.Find(id);
                    if (model == null)
                    {
                        operateResult.HasError = true;
                        operateResult.Message = string.Format("未找到记录，或该记录已删除！");
                        return operateResult;
                    }
                    // Only the first history record of type "活动课程" or "公开课" pointing at this
                    // lesson is removed.
                    ProHistoryRecord Prohistory = db.ProHistoryRecord.FirstOrDefault(h => h.TypeCodeId == id && (h.RecordType == "活动课程" || h.RecordType == "公开课"));
                    if (Prohistory != null)
                    {
                        db.ProHistoryRecord.Remove(Prohistory);
                    }
                    db.ResLesson.Remove(model);
                    HgPermission hgpermission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    // The log uses the id read from the loaded entity before SaveChanges commits
                    // the removal.
                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "删除信息：" + model.LessonId, hgpermission == null ? "" : hgpermission.PermissionCode, model.LessonId.ToString(), "ResLesson");
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                operateResult = ex.ToOperateResult();
            }
            return operateResult;
        }

        /// <summary>
        /// 批量删除课程
        /// </summary>
        /// <param name="lessonList"></param>
        /// <param name="userOperator"></param>
        /// <returns></returns>
        public static OperateResult DeleteBatchLesson(List<ResLesson> lessonList, UserState userOperator)
        {
            OperateResult operateResult = new OperateResult();
            try
            {
                using (EntityHrContainer db = new EntityHrContainer())
                {
                    int rows = 0, total = lessonList.Count;
                    // Each lesson is deleted with its own SQL batch run at once, so lessons
                    // handled before an exception stay deleted even though the catch below reports
                    // failure.
                    foreach (ResLesson item in lessonList)
                    {
                        // Only the first training link found for the lesson is used; its TrainId
                        // drives the training-level deletes below.
                        var test = db.ProTrainLesson.Where(w => w.LessonId == item.LessonId).FirstOrDefault();

                        StringBuilder sqlStr = new StringBuilder();
                        // Statements run in this order inside a single command: history, the
                        // lesson row, then notes that reference the lesson.
                        sqlStr.AppendFormat(" delete dbo.ProHistoryRecord where (RecordType='活动课程' or RecordType='公开课') and TypeCodeId=@lessonId;");//删除历史记录
                        sqlStr.AppendFormat(" delete dbo.ResLesson where LessonId=@lessonId;");  //删除课程
                        sqlStr.AppendFormat(" delete dbo.HgNote where LessionId=@lessonId;");  //删除笔记
                        if (test != null)
                        {
                            // The lessons in the training are counted before this batch runs, so a
                            // count of 1 means this lesson is the training's last one.
                            var trainLessonCount = db.ProTrainLesson.Where(w => w.TrainId == test.TrainId).ToList().Count();

                            // Grade details go before grades because they are selected through the
                            // grade rows of this training and lesson.
                            sqlStr.AppendFormat(" delete ProTrainGradeDetail where TrainGradeId in (select TrainGradeId from ProTrainGrade where TrainId=@trainId and LessonId=@lessonId);"); //删除培训班成绩明细
                            sqlStr.AppendFormat(" delete dbo.ProTrainGrade where TrainId=@trainId and LessonId=@lessonId;"); //删除培训班成绩
                            // This removes every training link of the lesson, not only the one for
                            // the TrainId used above.
                            sqlStr.AppendFormat(" delete dbo.ProTrainLesson where LessonId=@lessonId;"); //删除要课程设置信息

                            // For example, if training 7 holds lessons 3 and 4, deleting 3 sees a
                            // count of 2 and keeps the training; deleting 4 later sees 1 and
                            // removes training 7 with its comments, replies, accounts and history.
                            if (trainLessonCount <= 1)
                            {
                                sqlStr.AppendFormat(" delete dbo.ProHistoryRecord where RecordType='活动课程' and TypeCodeId=@trainId;");//删除历史记录
                                // Replies are removed before the comments they point to, since
                                // they are selected through ResComment.
                                sqlStr.AppendFormat(" delete from dbo.ResReply where ReplyCodeId in(select commentid from ResComment where TrainId=@trainId) and (ReplyCode='Course' or ReplyCode='Question');");//删除课堂评价回复
                                sqlStr.AppendFormat(" delete dbo.ResComment where TrainId=@trainId;"); //删除课堂评价信息
                                sqlStr.AppendFormat(" delete dbo.ProTrainAccount where TrainId=@trainId;"); //删除人员设置信息
                                sqlStr.AppendFormat(" DELETE dbo.ProTrain where TrainId=@trainId;"); //删除活动
                            }
                        }
                        else
                        {
                            // A lesson with no training link gets an empty link object so @trainId
                            // still has a value; the SQL for this case never uses it.
                            test = new ProTrainLesson();
                        }

                        SqlParameter[] param = new SqlParameter[]{
                        new SqlParameter("@lessonId",item.LessonId),
                        new SqlParameter("@trainId",test.TrainId)};

                        // ExecuteSqlCommand runs the whole batch immediately and returns the total
                        // number of rows affected across all statements; 0 marks the delete as
                        // failed.
                        int ret = db.Database.ExecuteSqlCommand(sqlStr.ToString(), param);
                        if (ret <= 0)
                        {
                            operateResult.HasError = true;
                            operateResult.Message = "删除失败";
                        }
                        rows++;
                        HgPermission hgpermission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                        OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "删除信息：" + item.LessonId, hgpermission == null ? "" : hgpermission.PermissionCode, item.LessonId.ToString(), "ResLesson");
                        // SaveChanges has no tracked changes here, because all deletes went
                        // through raw SQL.
                        db.SaveChanges();
                    }
                    // The message reports the count of lessons processed; a later assignment
                    // replaces it when the failure count is positive.
                    if (rows > 0)
                        operateResult.Message = string.Format("{0}个课程已删除。", rows);
                    if (total - rows > 0)
                        operateResult.Message = string.Format("{0}个课程删除失败。", total - rows);
                }
            }
            catch (Exception ex)
            {
                operateResult = ex.ToOperateResult();
                // On any exception the result is forced into an error with a prefixed message, and
                // the remaining lessons are not processed.
                operateResult.HasError = true;
                operateResult.Message = "删除课程失败：" + operateResult.Message;
            }
            return operateResult;
        }

        /// <summary>
        /// 检查编码是否存在
        /// </summary>
        /// <param name="Code"></param>
        /// <returns></returns>
        public static OperateResult ExitRsProCodeByCode(string Code,long qid)
        {
            OperateResult operateResult = new OperateResult();
            if (string.IsNullOrEmpty(Code))
            {
                operateResult.HasError = false;
                return operateResult;
            }
            try
            {
                using (EntityHrContainer db = new EntityHrContainer())
                {
                    ResLesson queryResLesson = null;
                    // A qid of 0 means a new lesson, so any match counts; otherwise the lesson
                    // with id qid is excluded, letting a lesson keep its own code while being
                    // edited.
                    if (qid == 0)
                    {
                         queryResLesson= db.ResLesson.Where(p => p.LessonCode == Code).FirstOrDefault();
                    }
                    else
                    {
                         queryResLesson = db.ResLesson.Where(p => p.LessonCode == Code&&p.LessonId!=qid).FirstOrDefault();
                    }
 
                    if (queryResLesson == null)
                    {
                        operateResult.HasError = false;
                    }
                    else
                    {
                        operateResult.HasError = true;
                    }
                }
            }
            catch (Exception e)
            {
                // A database failure produces the error result from the exception, which callers
                // may read the same way as a taken code.
                operateResult = e.ToOperateResult();
            }
            return operateResult;
        }


        /// <summary>
        /// 文件夹删除
        /// </summary>
        /// <returns></returns>
        public static OperateResult DeleteFolder(long LessonId, string targetFolder, string type)
        {
            OperateResult operateResult = new OperateResult();
            try
            {
                // All deletes are confined to the enterprise's RsLesson upload folder under the
                // application root.
                String basePath = System.Web.HttpRuntime.AppDomainAppPath + "UploadFiles/" + WebSite.CurrentEnterpriseCode + "/RsLesson";
                String path = basePath;
                // With no targetFolder the path is the base folder itself.
                if (!string.IsNullOrEmpty(targetFolder)) path = path + "/" + targetFolder;
                // Both paths are made absolute so that segments such as ".." are resolved before
                // comparing; a trailing separator is trimmed from the base for an exact prefix
                // test.
                string fullBase = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                string fullPath = Path.GetFullPath(path);
                // The target must equal the base or lie below it; for example "../other" resolves
                // outside RsLesson and returns "路径无效" without deleting anything.
                if (!fullPath.Equals(fullBase, StringComparison.OrdinalIgnoreCase)
                    && !fullPath.StartsWith(fullBase + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    operateResult.HasError = true;
                    operateResult.Message = "路径无效";
                    return operateResult;
                }
                path = fullPath;
                // Only the exact text "Directory" removes a whole folder; any other type deletes a
                // single file, and a missing file is ignored.
                if (type == "Directory")
                {
                    FileOperate.DeleteDirectory(path);
                }
                else
                {
                    if (System.IO.File.Exists(path))
                    {
                        System.IO.File.Delete(path);
                    }
                }
            }
            catch (Exception ex)
            {
                operateResult = ex.ToOperateResult();
            }
            return operateResult;
        }
    }
}
