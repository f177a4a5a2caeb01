/*
 * Reads, saves, changes the status of and deletes exam papers held in ResPaper and the tables that
 * depend on it. Each method that touches the database opens its own EntityHrContainer, so no
 * context or other state is shared between calls. The list queries build SQL joined to HGCATALOG
 * and pass it to ProcedurePager, which pages the results sorted by CreateTime descending. Single
 * lookups and the mobile view use parameterized SqlQuery or LINQ. Write methods report failures
 * through OperateResult's HasError and Message, turning caught exceptions into that result, and
 * most record an operation log keyed by the permission cached for the caller's controller and
 * action. The batch edit and status methods take comma-separated id strings, which ToIdList
 * reduces to parsed numbers before they go into an IN list.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using calrivan.control;
using calrivan.model.framework;
using calrivan.entity.hr.ViewEntity;
using calrivan.entity.hr;
using calrivan.entity.framework;
using calrivan.tools;

namespace calrivan.model.hr
{
    /// <summary>
    /// Every member is static and the class holds no fields, so nothing carries over from one call
    /// to the next.
    /// </summary>
    public class ResPaperBiz
    {
        /// <summary>
        /// 分页查询
        /// </summary>
        public static PagedList<ResPaperEntity> GetResPaperViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            using (var context = new EntityHrContainer())
            {
                StringBuilder sb = new StringBuilder();
                // PaperType is computed in SQL from SelectQuestionModeCode: '1' maps to the
                // fixed-paper label, '2' to the random-paper label, and any other value yields
                // NULL.
                sb.AppendLine("SELECT RESPAPER.*,CatalogName,CatalogIdPath,CASE SelectQuestionModeCode WHEN '1' THEN '固定试卷' WHEN '2' THEN '随机试卷'  END  as PaperType  FROM RESPAPER ");
                sb.AppendLine("JOIN HGCATALOG ON RESPAPER.CATALOGID=HGCATALOG.CATALOGID");
                // Each SQLQuery is rendered with ToString. The first one opens the WHERE clause
                // and the rest are joined with AND, so filters A and B give the tail " WHERE A AND
                // B". A null or empty filter collection leaves the query unrestricted.
                if (filter != null)
                {
                    bool isFirst = true;
                    foreach (SQLQuery f in filter)
                    {
                        if (isFirst) sb.Append(" WHERE ").Append(f.ToString());
                        else sb.Append(" AND ").Append(f.ToString());

                        isFirst = false;
                    }
                }
                // The sort text goes to ProcedurePager separately from the query body, and
                // ProcedurePager applies pageIndex and pageSize to produce the PagedList; the
                // selected columns must map onto ResPaperEntity.
                string sortname = "CreateTime desc";
                return context.Database.ProcedurePager<ResPaperEntity>(sb.ToString(), sortname, pageIndex, pageSize);
            }
        }
        /// <summary>
        /// 分页查询试卷关联情况
        /// </summary>
        public static PagedList<ResPaperEntity> GetPaperAssociationByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            using (var context = new EntityHrContainer())
            {
                StringBuilder sb = new StringBuilder();
                // Joining ResPaperNodeQuestion produces one row per question in a paper, so the
                // outer DISTINCT over the derived table collapses them back to one row per paper.
                // Papers with no questions fall out of the inner join entirely, which limits this
                // list to papers that have questions attached.
                sb.AppendLine("select distinct* from (SELECT RESPAPER.*,CatalogName,CatalogIdPath FROM RESPAPER ");
                sb.AppendLine("JOIN HGCATALOG ON RESPAPER.CATALOGID=HGCATALOG.CATALOGID");
                sb.AppendLine("JOIN ResPaperNodeQuestion ON ResPaperNodeQuestion.PaperId=ResPaper.PaperId");
                // Filters are appended the same way as in GetResPaperViewByPaging, but they sit
                // inside the derived table and so may also refer to ResPaperNodeQuestion columns.
                if (filter != null)
                {
                    bool isFirst = true;
                    foreach (SQLQuery f in filter)
                    {
                        if (isFirst) sb.Append(" WHERE ").Append(f.ToString());
                        else sb.Append(" AND ").Append(f.ToString());

                        isFirst = false;
                    }
                }
                // The alias closes the derived table so the pager can treat the whole statement as
                // one source and sort it by CreateTime.
                sb.AppendLine(") as tbPaper");
                string sortname = "CreateTime desc";
                return context.Database.ProcedurePager<ResPaperEntity>(sb.ToString(), sortname, pageIndex, pageSize);
            }
        }
        /// <summary>
        /// 根据id 获取试卷信息
        /// </summary>
        public static ResPaperEntity GetResPaperById(long id)
        {
            using (var context = new EntityHrContainer())
            {
                StringBuilder strSql = new StringBuilder();
                strSql.AppendLine("SELECT RESPAPER.*,CatalogName,CatalogIdPath FROM RESPAPER ");
                strSql.AppendLine(" JOIN HGCATALOG ON RESPAPER.CATALOGID=HGCATALOG.CATALOGID");
                // PaperId is bound as a parameter. Because the catalog join is inner,
                // FirstOrDefault returns null both when the id does not exist and when the paper's
                // CatalogId has no HGCATALOG row.
                strSql.AppendFormat(" WHERE PaperId=@PaperId");
                SqlParameter[] sqlPara = new SqlParameter[] { new SqlParameter("@PaperId", id) };
                return context.Database.SqlQuery<ResPaperEntity>(strSql.ToString(), sqlPara).FirstOrDefault();
            }
        }
        /// <summary>
        /// 获取试卷图片
        /// </summary>
        public static string GetImage(long protrainid, string photoName = "Paper_200.jpg")
        {
            //如果没上传过图片，返回默认图片
            if (string.IsNullOrEmpty(photoName)) photoName = "Paper_200.jpg";

            // Builds a path relative to the site root; for example, enterprise code E1, id 5 and
            // the default name give UploadFiles/E1/PaperImg/5/Paper_200.jpg. Existence is checked
            // against the physical path, but the relative form is what is returned.
            photoName = string.Format("UploadFiles/{0}/PaperImg/{1}", WebSite.CurrentEnterpriseCode, protrainid) + "/" + photoName;
            if (!FileOperate.IsExistFile(Path.Combine(WebSite.WebPhysicalPath, photoName)))
            {
                // Whenever the file is absent under the paper's folder, including the default
                // name, the shared default image path is returned instead.
                photoName = "Content/DefaultImg/RsPaper_200.jpg";
            }
            return photoName;
        }
        /// <summary>
        /// 操作试卷
        /// </summary>
        public static OperateResult OpeateResPaper(ResPaper resPaper, Photoinfo photoType, UserState userOperator)
        {
            // Inserts when PaperId is 0 and updates otherwise, all in one context. The saved id is
            // returned in MapData under "id", and the optional cropped image is written only after
            // the context has closed.
            OperateResult or = new OperateResult();
            try
            {
                using (var context = new EntityHrContainer())
                {
                    //如果没添加目录，则设一个默认目录
                    if (resPaper.CatalogId == 0)
                    {
                        // A zero CatalogId is replaced with the CatalogId of the root catalog that
                        // CatalogBiz returns for "exampaper", so every saved paper carries a
                        // catalog.
                        HgCatalog model = CatalogBiz.GetRootCatalog("exampaper");
                        resPaper.CatalogId = model.CatalogId;
                    }

                    if (resPaper.PaperId == 0)
                    {
                        if (string.IsNullOrEmpty(resPaper.PaperClassCode))
                        {
                            // A new paper without a PaperClassCode gets the next value generated
                            // by ColumnBiz for the ResPaper PaperNo column.
                            resPaper.PaperClassCode = ColumnBiz.GetNextColumnCodeValue("ResPaper", "PaperNo");
                        }
                        // Status, creation time and creator are set only on insert; the update
                        // branch below keeps them out of the write.
                        resPaper.StatusCode = EnumPaperStatus.Draft;
                        resPaper.CreateTime = DateTime.Now;
                        resPaper.Creator = userOperator.User.UserId;

                        context.ResPaper.Add(resPaper);
                    }
                    else
                    {
                        // On update, the incoming detached object is attached as Modified, so
                        // every column is written from it except Creator, CreateTime and
                        // StatusCode. Those three are marked unmodified so an edit cannot change
                        // who created the paper, when it was created, or its status.
                        DbEntityEntry<ResPaper> ep = context.Entry<ResPaper>(resPaper);
                        ep.State = EntityState.Modified;
                        ep.Property(s => s.Creator).IsModified = false;
                        ep.Property(s => s.CreateTime).IsModified = false;
                        ep.Property(s => s.StatusCode).IsModified = false;
                    }
                    //创建操作日志
                    HgPermission permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    // The permission code comes from the cached permission matched to the caller's
                    // controller and action, with an empty string when none matches. The log goes
                    // through OperateLogBiz, not through this context.
                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "编辑ResPaper信息：" + resPaper.PaperId,
                        permission == null ? "" : permission.PermissionCode, resPaper.PaperId.ToString(), "ResPaper", "");
                    // After SaveChanges, resPaper.PaperId is read for MapData and for the photo
                    // folder; for an insert, Entity Framework places a store-generated key back on
                    // the entity.
                    context.SaveChanges();

                   
                    or.MapData.Add("id", resPaper.PaperId);
                }
                #region 写图片到对应目录
                // Photos are written only when a source image URL was supplied and it does not
                // point at a default image, recognised by the DefaultImg segment.
                if (!string.IsNullOrEmpty(photoType.SourceImageUrl) && !photoType.SourceImageUrl.Contains("DefaultImg"))
                {
                    // PhotoFolder is used as a format string whose placeholders {0} and {1}
                    // receive the enterprise code and the paper id, and the formatted path is
                    // stored back on photoType.
                    photoType.PhotoFolder = string.Format(photoType.PhotoFolder, WebSite.CurrentEnterpriseCode, resPaper.PaperId);
                    PhotoBiz.SaveObjectPhoto(photoType.PhotoTypeName, photoType.PhotoFolder, photoType.HidSourceImage, photoType.SourceImageUrl,
                        photoType.PhotoRate, photoType.PointX, photoType.PointY, (int)photoType.SelectedWidth, (int)photoType.SelectedHeight);
                }
                #endregion
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                // Only entity validation failures are converted into a result here; other
                // exceptions leave the method.
                or = ex.ToOperateResult();
            }
            return or;
        }
        /// <summary>
        /// 根据ID删除试卷
        /// </summary>
        public static OperateResult DelResPaperById(int id, UserState userOperator)
        {
            OperateResult or = new OperateResult();
            try
            {
                using (var context = new EntityHrContainer())
                {
                    // The int id is widened to long so Find receives a value of the ResPaper key
                    // type.
                    ResPaper model = context.ResPaper.Find((long)id);
                    // A missing paper returns an error result before any delete runs or any log is
                    // written.
                    if (model == null)
                    {
                        or.HasError = true;
                        or.Message = string.Format("未找到记录，或该记录已删除！");
                        return or;
                    }

                    //判断试卷是否被活动引用
                    var trainView = ProTrainBiz.GetConnectionTrainViewByPaging(new List<SQLQuery>() { new SQLQuery("ProTrainTest.PaperId={0}", new string[] { id.ToString() }) }, 1, 10);
                    // Only the first page of up to 10 linked activity rows is fetched; a count
                    // above zero is enough to refuse the delete.
                    if (trainView.Count > 0)
                    {
                        or.HasError = true;
                        or.Message = string.Format("该试卷已关联活动,请先删除关联活动！");
                        return or;
                    }
                    // Child rows in ResPaperNodeQuestion and ResPaperNode are deleted before the
                    // ResPaper row, in the same command batch, so the parent row goes last.
                    StringBuilder resPaperStr = new StringBuilder();
                    resPaperStr.AppendFormat(" DELETE FROM ResPaperNodeQuestion WHERE PaperId=@PaperId ");
                    resPaperStr.AppendFormat(" DELETE FROM ResPaperNode WHERE PaperId=@PaperId; ");


                    // Even with no linked activity view, a ProTrainTest row may still reference
                    // the paper. In that case, history records of type 活动考试 for its TrainId are
                    // also removed, with the numeric TrainId formatted into the text.
                    var test = context.ProTrainTest.Where(p => p.PaperId == id).FirstOrDefault();
                    if (test != null)
                    {
                        resPaperStr.AppendFormat(" DELETE dbo.ProHistoryRecord where RecordType='活动考试' and TypeCodeId={0};", test.TrainId);
                    }
                    resPaperStr.AppendFormat(" DELETE FROM ResPaper WHERE PaperId=@PaperId ");//试卷
                    SqlParameter[] sqlParas = new SqlParameter[] { new SqlParameter("@PaperId", id) };
                    // ExecuteSqlCommand returns the rows affected across the whole batch, so zero
                    // means none of the statements matched a row.
                    var number = context.Database.ExecuteSqlCommand(resPaperStr.ToString(), sqlParas);
                    if (number <= 0)
                    {
                        or.HasError = true;
                        or.Message = "删除失败";
                    }
                    //创建操作日志
                    HgPermission permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    // The log entry is written whether or not the batch affected rows, after any
                    // error flag has been set.
                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "删除信息：" + model.PaperId,
                        permission == null ? "" : permission.PermissionCode, model.PaperId.ToString(), "ResPaper", "");

                    context.SaveChanges();


                }
            }
            catch (Exception ex)
            {
                or = ex.ToOperateResult();
            }
            return or;
        }
        /// <summary>
        /// 批量删除试卷
        /// </summary>
        public static OperateResult DeletePaperObj(List<ResPaper> paperList, UserState userOperator)
        {
            OperateResult or = new OperateResult();
            try
            {
                using (var context = new EntityHrContainer())
                {
                    // successNum counts papers whose delete batch ran. Papers with a linked
                    // activity are skipped, and their ids are collected in hadRelationNum as a
                    // comma-terminated string.
                    int successNum = 0;
                    int allNum = paperList.Count;
                    string hadRelationNum = "";
                    List<SQLQuery> sql = new List<SQLQuery>();
                    foreach (ResPaper item in paperList)
                    {
                        sql = new List<SQLQuery> { new SQLQuery("ProTrainTest.PaperId={0}", new string[] { item.PaperId.ToString() }) };
                        var trainView = ProTrainBiz.GetConnectionTrainViewByPaging(sql, 1, 10);
                        if (trainView.Count > 0)
                        {
                            sql = new List<SQLQuery>();
                            hadRelationNum += item.PaperId + ",";
                        }
                        else
                        {
                            StringBuilder resPaperStr = new StringBuilder();
                            resPaperStr.AppendFormat(" DELETE FROM ResPaperNodeQuestion WHERE PaperId=@PaperId ");
                            resPaperStr.AppendFormat(" DELETE FROM ResPaperNode WHERE PaperId=@PaperId; ");
                            // Besides what DelResPaperById removes, this batch also deletes the
                            // paper's ProTestGrade rows.
                            resPaperStr.AppendFormat(" DELETE FROM ProTestGrade WHERE PaperId=@PaperId;");
                            var ProTest = context.ProTrainTest.Where(p => p.PaperId == item.PaperId).FirstOrDefault();
                            if (ProTest != null)
                            {
                                resPaperStr.AppendFormat(" DELETE dbo.ProHistoryRecord where RecordType='活动考试' and TypeCodeId={0};", ProTest.TrainId);
                            }
                            resPaperStr.AppendFormat(" DELETE FROM ResPaper WHERE PaperId=@PaperId; ");
                            SqlParameter[] sqlParas = new SqlParameter[] { new SqlParameter("@PaperId", item.PaperId) };
                            // Each paper gets its own command and parameter, so each deletion
                            // commits on its own rather than as part of one transaction for the
                            // whole list.
                            var number = context.Database.ExecuteSqlCommand(resPaperStr.ToString(), sqlParas);
                            if (number <= 0)
                            {
                                or.HasError = true;
                                or.Message = "删除失败";
                            }
                            // successNum is incremented even when number is 0, so a paper counts
                            // as deleted once its batch ran without throwing.
                            successNum++;
                        }
                        //创建操作日志
                        HgPermission permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                        // A log entry is written for each paper processed, skipped ones included,
                        // and SaveChanges runs once per iteration.
                        OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "删除试卷：" + item.PaperId,
                            permission == null ? "" : permission.PermissionCode, item.PaperId.ToString(), " ResPaper", "");
                        context.SaveChanges();
                    }
                    // Skipped ids are returned under PaperIds with the trailing comma trimmed; for
                    // example, linked papers 3 and 8 give "3,8".
                    or.MapData.Add("PaperIds", hadRelationNum.TrimEnd(','));
                    if (successNum > 0) or.Message = string.Format("{0}份试卷已删除。", successNum);
                    // When some papers were skipped, this message replaces the success message.
                    // For example, with 5 papers of which 2 were skipped, the result reports only
                    // the 2 failures.
                    if (allNum - successNum > 0) or.Message = string.Format("{0}份试卷删除失败。", allNum - successNum);
                }
            }
            catch (Exception ex)
            {
                // Papers handled before the exception stay deleted, because each batch was already
                // executed. The message is prefixed and HasError is forced to true.
                or = ex.ToOperateResult();
                or.HasError = true;
                or.Message = "删除试卷失败：" + or.Message;
            }
            return or;
        }
        /// <summary>
        /// 批量修改试卷
        /// </summary>
        public static OperateResult BatchEditPaper(string paperIds, string OutdatedDate, string CatalogId)
        {
            OperateResult or = new OperateResult();
            try
            {
                // Builds an UPDATE whose SET list holds only the fields supplied: OutdatedDate
                // when non-empty, and CatalogId when non-empty and not "0". Both are bound as
                // parameters.
                StringBuilder strBuilder = new StringBuilder();
                List<SqlParameter> sqlParas = new List<SqlParameter>();
                int num = 0;
                strBuilder.Append(  "UPDATE ResPaper SET  ");
                // The trailing comma is trimmed, and ToIdList then drops any piece that does not
                // parse as a number before the ids are placed in the IN list.
                paperIds = paperIds.TrimEnd(',');
                using (var context = new EntityHrContainer())
                {
                    if (!string.IsNullOrEmpty(OutdatedDate))
                    {
                        strBuilder.Append(" OutdatedDate=@OutdatedDate");
                        sqlParas.Add(new SqlParameter("@OutdatedDate", OutdatedDate));
                        num++;
                    }
                    if (!string.IsNullOrEmpty(CatalogId) && CatalogId != "0")
                    {
                        // The separator is needed only when both fields are set; both given yields
                        // "SET OutdatedDate=@OutdatedDate , CatalogId=@CatalogId".
                        if (!string.IsNullOrEmpty(OutdatedDate))
                        {
                            strBuilder.Append(" , ");
                        }
                        strBuilder.Append(" CatalogId=@CatalogId");
                        sqlParas.Add(new SqlParameter("@CatalogId", CatalogId));
                        num++;
                    }
                    strBuilder.Append("  WHERE PaperId IN (" + ToIdList(paperIds) + ")");
                    // With neither field supplied, num stays 0 and no statement runs, since the
                    // SET list would be empty; the result still reports success.
                    if (num > 0)
                    {
                        context.Database.ExecuteSqlCommand(strBuilder.ToString(), sqlParas.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors leave the default result in place and copy only the exception message.
                or.HasError = true;
                or.Message = ex.Message;
            }
            return or;
        }

        /// <summary>
        /// 批量审核试卷
        /// </summary>
        public static OperateResult EditPaperStatusCode(string paperIds,UserState userOperator)
        {
            OperateResult or = new OperateResult();
            try
            {
                StringBuilder strBuilder = new StringBuilder();
                int num = 0;
                // Moves only papers whose status is currently '2' to '4'; the WHERE clause leaves
                // papers in any other status unchanged.
                strBuilder.Append("UPDATE ResPaper SET  StatusCode='4'");
                paperIds = paperIds.TrimEnd(',');
                using (var context = new EntityHrContainer())
                {
                    
                    strBuilder.Append("  WHERE PaperId IN (" + ToIdList(paperIds) + ") and  StatusCode='2'");
                    // No parameters are bound, because the IN list holds only values that ToIdList
                    // re-rendered from parsed numbers.
                    context.Database.ExecuteSqlCommand(strBuilder.ToString());
                }
                // The log records the trimmed id string as received, including any pieces ToIdList
                // discarded.
                HgPermission permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "审核试卷：" + paperIds,
                            permission == null ? "" : permission.PermissionCode, paperIds, " ResPaper", "");
            }
            catch (Exception ex)
            {
                or.HasError = true;
                or.Message = ex.Message;
            }
            return or;
        }
        /// <summary>
        /// 批量作废试卷
        /// </summary>
        public static OperateResult EditPaperInvalid(string paperIds, UserState userOperator)
        {
            OperateResult or = new OperateResult();
            try
            {
                StringBuilder strBuilder = new StringBuilder();
                int num = 0;
                // This is the reverse transition: papers at status '4' return to '2', and then
                // each listed paper's test data is removed.
                strBuilder.Append("UPDATE ResPaper SET  StatusCode='2'");
                paperIds = paperIds.TrimEnd(',');
                using (var context = new EntityHrContainer())
                {

                    strBuilder.Append("  WHERE PaperId IN (" + ToIdList(paperIds) + ") and  StatusCode='4'");
                    context.Database.ExecuteSqlCommand(strBuilder.ToString());



                    // The loop splits the trimmed raw string rather than the ToIdList output, so
                    // Convert.ToInt64 throws on a non-numeric piece. The catch turns that into an
                    // error result after the status update has already run.
                    string[] paperId = paperIds.Split(',');
                    foreach (string item in paperId)
                    {
                        string TestPaper = "";
                        StringBuilder strSql = new StringBuilder();
                        long model_Paper = Convert.ToInt64(item);
                        // All ProTrainTest rows for the paper are loaded before any delete, so the
                        // loop still knows each TrainId whose answer folder must be cleared after
                        // the rows are gone.
                        List<ProTrainTest> listTest = context.ProTrainTest.Where(w => w.PaperId == model_Paper).ToList();
                        if (listTest.Count > 0)
                        {
                            foreach (ProTrainTest test in listTest)
                            {
                                // The result of DelProTestAnswerById replaces or, so unless an
                                // exception follows, the method returns whatever the last such
                                // call reported.
                                or = ProTestGradeBiz.DelProTestAnswerById(model_Paper, test.TrainId);
                                // Both deletes are keyed by PaperId alone, not by TrainId, so the
                                // first pass already removes the grade and test-link rows of every
                                // activity that uses this paper.
                                strSql.AppendFormat(" DELETE from ProTestGrade where PaperId=@paperId;");
                                strSql.AppendFormat(" DELETE from ProTrainTest where PaperId=@paperId;");
                                SqlParameter[] sqlParasTest = new SqlParameter[] { new SqlParameter("@PaperId", model_Paper) };
                                int delTest = context.Database.ExecuteSqlCommand(strSql.ToString(), sqlParasTest);
                                //删除活动里的文件
                                string delPath = HttpRuntime.AppDomainAppPath + "UploadFiles\\" + WebSite.CurrentEnterpriseCode + "\\UserExam\\" + test.TrainId + "\\" + model_Paper
                                    + "\\" + userOperator.User.UserId;
                                FileOperate.DeleteDirectory(delPath);
                            }
                        }
                    }
                }
                HgPermission permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "审核试卷：" + paperIds,
                           permission == null ? "" : permission.PermissionCode, paperIds, " ResPaper", "");
            }
            catch (Exception ex)
            {
                or.HasError = true;
                or.Message = ex.Message;
            }
            return or;
        }
        /// <summary>
        /// 删除试卷及试卷相关活动成绩
        /// </summary>
        /// <param name="paperList">试卷ID,活动ID</param>
        public static OperateResult DeleteBatchPaper(List<ResPaper> paperList, UserState userOperator)
        {
            OperateResult or = new OperateResult();
            try
            {
                using (var context = new EntityHrContainer())
                {
                    int successNum = 0;
                    int allNum = paperList.Count;
                    foreach (ResPaper item in paperList)
                    {
                        // The fixed statements delete the paper's items, random-paper rows,
                        // activity links, grades, nodes and the paper itself, and then the
                        // ProGrade rows for @trainId.
                        StringBuilder strSql = new StringBuilder();
                        strSql.AppendFormat(" DELETE from ResPaperItem where PaperId=@paperId;");
                        strSql.AppendFormat(" DELETE from ResRandPaper where PaperId=@paperId;");
                        strSql.AppendFormat(" DELETE from ProTrainTest where PaperId=@paperId;");
                        strSql.AppendFormat(" DELETE from ProTestGrade where PaperId=@paperId;");
                        strSql.AppendFormat(" DELETE FROM ResPaperNodeQuestion WHERE PaperId=@PaperId;");
                        strSql.AppendFormat(" DELETE FROM ResPaperNode WHERE PaperId=@PaperId; ");
                        strSql.AppendFormat(" DELETE FROM ResPaper WHERE PaperId=@PaperId;");
                        strSql.AppendFormat("DELETE dbo.ProGrade where TrainId=@trainId;");
                        int number =0;
                        // baseLength marks the end of the fixed statements. Each activity pass
                        // truncates back to it, which discards the activity-specific deletes
                        // appended by the previous pass.
                        int baseLength = strSql.Length;
                        //获得当前试卷的关联活动
                        List<ProTrainTest> list = context.ProTrainTest.Where(w => w.PaperId == item.PaperId).ToList();
                        foreach (ProTrainTest test in list)
                        {
                          strSql.Length = baseLength;
                          // number2 counts links from the same activity to other papers. Only when
                          // the activity uses no other paper are its history records, comments,
                          // replies, accounts and the ProTrain row itself deleted.
                          var  number2 = context.ProTrainTest.Where(w => w.TrainId == test.TrainId && w.PaperId != item.PaperId).Count();
                          if (number2 < 1)
                          {
                              strSql.AppendFormat(" DELETE dbo.ProHistoryRecord where RecordType='活动考试' and TypeCodeId=@trainId;");
                              strSql.AppendFormat(" delete dbo.ProHistoryRecord where RecordType='活动课程' and TypeCodeId=@trainId;");
                              strSql.AppendFormat("delete dbo.ResComment where TrainId=@trainId;");
                              strSql.AppendLine(@"delete from dbo.ResReply where ReplyCodeId in(select commentid from ResComment where TrainId=@trainId) and (ReplyCode='Course' or ReplyCode='Question')");
                              strSql.AppendFormat("DELETE dbo.ProTrainAccount where TrainId=@trainId;");
                              strSql.AppendFormat("DELETE dbo.ProTrain where TrainId=@trainId;");
                          }
                            // Both parameters are bound on every pass, so the fixed statements run
                            // again for each activity. Once the first pass has deleted the paper
                            // rows, repeating them only matters for the ProGrade rows of the
                            // current @trainId.
                            SqlParameter[] sqlParas = new SqlParameter[] { new SqlParameter("@PaperId", item.PaperId), new SqlParameter("@trainId", test.TrainId) };
                            number = context.Database.ExecuteSqlCommand(strSql.ToString(),sqlParas);
                        }
                        if (list.Count == 0) //未关联活动的试卷
                            number = context.Database.ExecuteSqlCommand(strSql.ToString(), new SqlParameter("@PaperId", item.PaperId), new SqlParameter("@trainId", 0));
                        successNum++;
                    }
                    if (successNum > 0) or.Message = string.Format("{0}份试卷已删除。", successNum);
                    if (allNum - successNum > 0) or.Message = string.Format("{0}份试卷删除失败。", allNum - successNum);
                }
            }
            catch (Exception ex)
            {
                // A failure stops the loop, but the batches already executed for earlier papers
                // are not undone.
                or = ex.ToOperateResult();
                or.HasError = true;
                or.Message = "删除试卷失败：" + or.Message;
            }
            return or;
        }
        /// <summary>
        /// 判断是否有试卷编号重复
        /// </summary>
        public static OperateResult ExitPaperNoByCode(string Code,long pid)
        {
            OperateResult or = new OperateResult();
            // An empty code is treated as not duplicated, with no database query.
            if (string.IsNullOrEmpty(Code))
            {
                or.HasError = false;
                return or;
            }
            try
            {
                using (var context = new EntityHrContainer())
                {
                    // A non-zero pid excludes the paper being edited, so re-saving a paper with
                    // its own PaperNo is not a clash. HasError set to true means another paper
                    // already uses the number.
                    var model = pid != 0 ? context.ResPaper.Where(p => p.PaperNo == Code && p.PaperId != pid).FirstOrDefault() : context.ResPaper.Where(p => p.PaperNo == Code).FirstOrDefault();
                    if (model == null)
                    {
                        or.HasError = false;
                    }
                    else
                    {
                        or.HasError = true;
                    }
                }
            }
            catch (Exception ex)
            {
                or = ex.ToOperateResult();
            }
            return or;
        }

        /// <summary>
        /// 将逗号分隔的ID串转换为只含数字的ID列表
        /// </summary>
        private static string ToIdList(string ids)
        {
            // Keeps only the pieces that parse as long and re-renders them; for example, "12,
            // 7,x,,3" gives "12,7,3", because the default integer style accepts surrounding
            // spaces. With no valid piece, the result is an empty string.
            List<string> list = new List<string>();
            foreach (string s in ids.Split(','))
            {
                long id;
                if (long.TryParse(s, out id)) list.Add(id.ToString());
            }
            return string.Join(",", list);
        }

        #region 手机获取试卷
        /// <summary>
        /// 获取手机端Word文字表达数据 
        /// </summary>
        public static DocxPaperInfo OutGDWordInfo(long pid, UserState userOperate)
        {
            OperateResult operateResult = new OperateResult();
            DocxPaperInfo DocxPaperInfo = new DocxPaperInfo();
            // The QuestionPassword setting decides whether stored question text is decrypted; only
            // the exact string "true" triggers EncryptionUtil.Decrypto.
            string isdown = SysSettingBiz.GetSysSettingValueByGroupAndKey("SetQuestionPassword", "QuestionPassword");
            using (var context = new EntityHrContainer())
            {
               ResPaper PaperModel = context.ResPaper.Where(p => p.PaperId == pid).FirstOrDefault();
               List<DocxDepInfo> DocxDeps = new List<DocxDepInfo>();
               // When the paper is not found, an empty DocxPaperInfo is returned with none of its
               // fields set here.
               if (PaperModel != null)
               {
                   // Sections are projected straight into DocxDepInfo inside the query, with no
                   // ordering clause, so ListOrder is copied for the caller to sort by.
                   DocxDeps = context.ResPaperNode
                          .Where(p => p.PaperId == pid)
                          .Select(query => new DocxDepInfo
                           {
                               ListOrder = query.ListOrder,
                               PaperNodeDesc = query.PaperNodeDesc,
                               PaperNodeId = query.PaperNodeId,
                               PaperNodeName = query.PaperNodeName,
                               QuestionNum = query.QuestionNum,
                               QuestionScore = query.QuestionScore,
                               TotalScore = query.TotalScore,
                               QuestionTypeId = query.QuestionTypeId
                           }).ToList();
                   if(DocxDeps!=null&&DocxDeps.Count>0)
                   {
                       int allQuestionNum = 0;
                       decimal allQuestionScore =0;
                   // For each section, questions come from an inner join of ResPaperNodeQuestion
                   // to ResQuestion, so links to missing questions drop out. The cast of
                   // QuestionTypeId to long requires that value to be non-null in the results.
                   foreach (DocxDepInfo item in DocxDeps)
                   {
                       //查询小题
                       List<DocxQuesiton> QuestionList = context.ResPaperNodeQuestion
                                     .Join(context.ResQuestion, query => query.QuestionId, DetailQuestion => DetailQuestion.QuestionId,
                                         (query, DetailQuestion) => new { query = query, DetailQuestion = DetailQuestion })
                                 .Where(p => p.query.PaperId == pid && p.query.PaperNodeId == item.PaperNodeId)
                                    .Select(query => new DocxQuesiton
                                    {
                                        AnswerNum = query.DetailQuestion.AnswerNum,
                                        CatalogId = query.DetailQuestion.CatalogId,
                                        EachOptionScore = query.DetailQuestion.EachOptionScore,
                                        HardGrade = query.DetailQuestion.HardGrade,
                                        OperateTypeCode = query.DetailQuestion.OperateTypeCode,
                                        ParentQuestionId = query.DetailQuestion.ParentQuestionId,
                                        QuestionAnalysis = query.DetailQuestion.QuestionAnalysis,
                                        QuestionBaseTypeCode = query.DetailQuestion.QuestionBaseTypeCode,
                                        QuestionCode = query.DetailQuestion.QuestionCode,
                                        QuestionId = query.DetailQuestion.QuestionId,
                                        QuestionText = query.DetailQuestion.QuestionText,
                                        QuestionTypeId = (long)query.DetailQuestion.QuestionTypeId,
                                        SelectAnswer = query.DetailQuestion.SelectAnswer,
                                        SelectAnswerScore = query.DetailQuestion.SelectAnswerScore,
                                        Source = query.DetailQuestion.Source,
                                        StandardAnswer = query.DetailQuestion.StandardAnswer,
                                        PaperQuestionScore = query.query.PaperQuestionScore,
                                        PaperQuestionExamTime = query.query.PaperQuestionExamTime
                                    }).ToList();
                                        
                           if (QuestionList != null && QuestionList.Count() > 0)
                           {
                               foreach (DocxQuesiton QuestionItem in QuestionList)
                               {
                                   if(isdown=="true")
                                   {
                                       QuestionItem.QuestionText = EncryptionUtil.Decrypto(QuestionItem.QuestionText);
                                   }
                                   else
                                   {
                                       QuestionItem.QuestionText = QuestionItem.QuestionText;
                                   }
                                  
                               }
                             item.DocxQuesitonList = new List<DocxQuesiton>();
                             // Totals accumulate only over sections that have questions. For
                             // example, 10 questions of 2 points and 5 of 4 points give 15
                             // questions and 40 points.
                             allQuestionNum += QuestionList.Count();
                             allQuestionScore += QuestionList.Sum(p => p.PaperQuestionScore);
                             item.DocxQuesitonList.AddRange(QuestionList);
                           }
                           else
                           {
                               // An empty section flags an error but does not stop the loop, so
                               // when several sections are empty the message names the last one.
                               DocxPaperInfo.HasError = true;
                               DocxPaperInfo.MessageInfo = string.Format("{0}：此大题未设计",item.PaperNodeName);
                           }

                   }
                   // The totals are assigned only to the loaded PaperModel; this method never
                   // calls SaveChanges on the context.
                   PaperModel.TotalScore = allQuestionScore;
                   PaperModel.QuestionNum = allQuestionNum;
                   DocxPaperInfo.DocxDepInfoList = DocxDeps;
                   DocxPaperInfo.PaperName = PaperModel.PaperName;
                   DocxPaperInfo.PaperTime = PaperModel.TestTime;
                   }
                   else
                   {
                       // A paper with no sections at all is reported as having no questions
                       // designed.
                       DocxPaperInfo.HasError = true;
                       DocxPaperInfo.MessageInfo = "试卷未设计任何题";
                   }
               }
            }
            return DocxPaperInfo;
        }
        #endregion
    }
    

}
