/*
 * Reads lessons and trainings for a course listing and updates per-lesson counters. SqlQuery
 * builds one union query that merges open lessons and trainings of type 'train' into
 * TrainOrLessonEntity rows. The list and page methods reuse that text, append filter conditions,
 * and then either pass the order to the pager or append it directly. The two counter methods each
 * load one ResLesson, add one to a nullable count and save it. They report failures through
 * OperateResult instead of throwing.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using calrivan.entity.hr;
using calrivan.control;
using calrivan.tools;
using System.Data.Entity;
using calrivan.entity.framework;
using System.Data.SqlClient;

namespace calrivan.model.hr
{
    public class KJSBiz
    {
        /// <summary>
        /// 获取知识点列表
        /// </summary>
        /// <param name="typeCode"></param>
        /// <returns></returns>
        public static List<HgCatalog> GetCatalogList(string typeCode = "")
        {
            using (var entity = new EntityFrameworkContainer())
            {
                // Only catalogs with a nonzero ParentCatalogId and the given TypeCode are
                // returned, so entries whose ParentCatalogId is 0 are left out.
                return entity.HgCatalog.Where(w => w.ParentCatalogId != 0 && w.TypeCode == typeCode).ToList();
            }

        }



        /// <summary>
        /// The union is wrapped as the derived table TrainOrLessonEntity, so callers can append a
        /// WHERE on its column names. UNION ALL matches columns by position, so both branches list
        /// the same 13 columns in the same order. Lesson rows carry opens = 1, and training rows
        /// carry opens = 0 with an empty LessonType and SourceUrl.
        /// </summary>
        private static string SqlQuery()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("select * from (");
            sb.AppendLine("SELECT ResLesson.LessonId as TrainId,ResLesson.LessonTypeCode as LessonType,ResLesson.SourceUrl as SourceUrl, HgCatalog.CatalogId as CatalogId, HgCatalog.CatalogName, ResLesson.LessonCode as TrainNo ");
            sb.AppendLine(",ResLesson.LearnCount,ResLesson.LessonName as TrainName, ResLesson.LectuerId,ResLesson.LectuerName, cast( 1 as bit) as opens ,ResLesson.CreateTime as CreateTime,ResLesson.LessonExt01 as KeyBoard");
            // Lessons are listed under the catalog reached through hgcataloglink.RelateCatalogId,
            // not under their own CatalogId.
            sb.AppendLine("FROM ResLesson join hgcataloglink on resLesson.CatalogId=hgcataloglink.CatalogId join HgCatalog on hgcataloglink.RelateCatalogId=HgCatalog.CatalogId  ");
            sb.AppendLine("where Opens=1");
            sb.AppendLine("union all");
            sb.AppendLine("select  ProTrain.TrainId,'' as LessonType,'' as SourceUrl, HgCatalog.CatalogId as CatalogId, HgCatalog.CatalogName, ProTrain.TrainNo,LectuerTB.LearnCount,ProTrain.TrainName,");
            sb.AppendLine("LectuerTB.LectuerId,LectuerTB.LectuerName,cast( 0 as bit) as opens ,ProTrain.CreateTime as CreateTime,ProTrain.TrainExt01 as KeyBoard");
            sb.AppendLine("from ProTrain join HgCatalog on ProTrain.CatalogId=HgCatalog.CatalogId");
            sb.AppendLine("join ( ");
            sb.AppendLine("select * from (");
            // For each training, lessons are grouped by lecturer with LearnCount summed, and
            // row_number keeps the row where group_idx = 1. Because it orders by the partition key
            // itself, the ORDER BY does not decide which lecturer is kept. A training with two
            // lecturers shows one of them and only that lecturer's LearnCount sum.
            sb.AppendLine("select ProTrainLesson.TrainId,ResLesson.LectuerId,ResLesson.LectuerName,SUM(ResLesson.LearnCount) LearnCount,");
            sb.AppendLine("row_number() over( partition by  ProTrainLesson.TrainId order by ProTrainLesson.TrainId )as group_idx from ");
            sb.AppendLine("ResLesson inner join ProTrainLesson on ProTrainLesson.LessonId=ResLesson.LessonId group by TrainId ,LectuerId,LectuerName)tb");
            sb.AppendLine("where group_idx=1 )as LectuerTB  on LectuerTB.TrainId=ProTrain.TrainId");
            sb.AppendLine(" join ProTrainType on ProTrainType.TrainTypeId=ProTrain.TrainTypeId ");
            sb.AppendLine(" where ProTrainType.TrainTypeNo='train'");
            sb.AppendLine(") TrainOrLessonEntity");
            return sb.ToString();
        }
        public static List<TrainOrLessonEntity> GetLessonList()
        {
            // The list starts empty and the catch discards any exception, so an empty result means
            // either no rows or a failed query.
            List<TrainOrLessonEntity> list = new List<TrainOrLessonEntity>();
            try
            {
                using (var db = new EntityHrContainer())
                {
                    list = db.Database.SqlQuery<TrainOrLessonEntity>(SqlQuery()).ToList();
                }
            }
            catch
            {
            }
            return list;
        }

        /// <summary>
        /// In the paged form, filters become a WHERE on the wrapped union and orderby goes to the
        /// pager as its sort column.
        /// </summary>
        public static PagedList<TrainOrLessonEntity> GetLessonPage(ICollection<SQLQuery> filter, string orderby, int page = 1, int pagesite = 20)
        {
            using (var db = new EntityHrContainer())
            {
                StringBuilder sb = new StringBuilder();

                sb.Append(SqlQuery());


                if (filter != null)
                {
                    var first = true;

                    foreach (var q in filter)
                    {
                        if (first)
                            sb.Append(" where ").Append(q.ToString());
                        else
                            sb.Append(" and ").Append(q.ToString());

                        first = false;
                    }
                }

                return db.Database.ProcedurePager<TrainOrLessonEntity>(sb.ToString(), orderby, page, pagesite);

            }
        }

        /// <summary>
        /// In the unpaged form, orderBy is appended right after the filters with no separator, so
        /// it must carry its own leading space and ORDER BY keyword.
        /// </summary>
        public static List<TrainOrLessonEntity> GetLessonPage(ICollection<SQLQuery> filter, int top = 0, string orderBy = "")
        {
            using (var db = new EntityHrContainer())
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(SqlQuery());
                if (filter != null)
                {
                    bool first = true;
                    foreach (var q in filter)
                    {
                        if (first) sb.Append(" where ").Append(q.ToString());
                        else sb.Append(" and ").Append(q.ToString());
                        first = false;
                    }
                }
                if (!string.IsNullOrEmpty(orderBy)) sb.Append(orderBy);
                var query = db.Database.SqlQuery<TrainOrLessonEntity>(sb.ToString());
                // When top is above 0, Take limits rows while the results are read. The SQL text
                // itself has no row limit.
                return top > 0 ? query.Take(top).ToList() : query.ToList();
            }
        }

        /// <summary>
        /// 浏览次数累加+1
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static OperateResult UpDateBrowserCount(int id)
        {
            OperateResult result = new OperateResult();
            try
            {
                using (EntityHrContainer db = new EntityHrContainer())
                {
                    var jy = db.ResLesson.Where(p => p.LessonId == id).FirstOrDefault();
                    // A null count is treated as 0, so the first view stores 1, and a count of 4
                    // becomes 5. If no lesson has this id, jy is null and the exception is caught
                    // into HasError and Message.
                    jy.BrowseCount = jy.BrowseCount == null ? 1 : (jy.BrowseCount + 1);
                    var jm = db.Entry<ResLesson>(jy);
                    // Marking the entry Modified makes SaveChanges write the entity back as an
                    // update.
                    jm.State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();
                }
            }
            catch (Exception e)
            {
                result.HasError = true;
                result.Message = e.Message;
            }
            return result;
        }
        /// <summary>
        /// 评论次数累加+1
        /// </summary>
        /// <param name="lessonId"></param>
        /// <returns></returns>
        public static OperateResult UpDateCommentCount(int lessonId)
        {
            OperateResult result = new OperateResult();
            try
            {
                using (EntityHrContainer db = new EntityHrContainer())
                {
                    var jy = db.ResLesson.Where(p => p.LessonId == lessonId).FirstOrDefault();
                    // Same rule as the browse count: null becomes 1, and any other value goes up
                    // by one.
                    jy.CommentCount = jy.CommentCount == null ? 1 : (jy.CommentCount + 1);
                    var jm = db.Entry<ResLesson>(jy);
                    jm.State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();
                }
            }
            catch (Exception e)
            {
                result.HasError = true;
                result.Message = e.Message;
            }
            return result;
        }
    }
}
