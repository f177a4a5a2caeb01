/*
 * Serves the activity module of the HR model with paged and single-row reads of activity types,
 * activities, their linked exam papers and their linked lessons, plus insert, update and delete
 * for each. Every method is static and opens its own EntityHrContainer in a using block, so calls
 * share no state. Reads use raw SQL with bound SqlParameter values, or the ProcedurePager
 * extension fed with filter clauses. Writes go through Entity Framework change tracking or batched
 * DELETE statements. A successful write is followed by an OperateLogBiz entry, and caught failures
 * reach callers as OperateResult objects.
 */
using calrivan.control;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Web;
using calrivan.entity.framework;
using calrivan.entity.hr;
using calrivan.entity.hr.ViewEntity;
using calrivan.model.framework;
using calrivan.tools;
using calrivan.model.hr;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Data;
namespace calrivan.model.hr
{
	/// <summary>
	/// Holds only static methods and keeps no cached data. Each method loads what it needs from the
	/// database, so callers may use them in any order.
	/// </summary>
	public class ProTrainBiz
    {
        #region 考试类型管理

        /// <summary>
        /// 查询活动类型
        /// </summary>
        /// <param name="filter">查询条件</param>
        /// <param name="pageIndex">第几页</param>
        /// <param name="pageSize">每页记录数</param>
        /// <returns>返回实体集合</returns>
        public static PagedList<ProTrainTypeEntity> GetProTrainTypeViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            // The context is created for this call and disposed when the method leaves the using
            // block.
            using (var conn = new EntityHrContainer())
            {
                var sql = new StringBuilder();
                // Joins each type to the user who created it so the creator's RealName comes back
                // with the row. The inner join leaves out any type whose Creator has no HgUser
                // row.
                sql.AppendLine("SELECT ProTrainType.*,HgUser.RealName from ProTrainType join HgUser on ProTrainType.Creator=HgUser.UserId ");

                // Each SQLQuery is written into the SQL through its string form: the first one
                // gets WHERE and later ones get AND. For two items A and B the text ends in "...
                // WHERE A AND B". A null or empty collection leaves the query with no WHERE
                // clause.
                if (filter != null)
                {
                    var first = true;
                    foreach (var item in filter)
                    {
                        if (first)
                            sql.Append(" WHERE ").Append(item);
                        else
                            sql.Append(" AND ").Append(item);

                        first = false;
                    }
                }

                // The sort is passed to ProcedurePager apart from the SQL text and lists the
                // newest types first. The column must exist in the selected rows.
                var orderBy = "CreateTime desc";

                return conn.Database.ProcedurePager<ProTrainTypeEntity>(sql.ToString(), orderBy, pageIndex, pageSize);
            }
        }

        /// <summary>
        /// 根据活动类型id查询实体
        /// </summary>
        /// <param name="id">实体id</param>
        /// <returns>返回活动类型实体</returns>
        public static ProTrainType GetProTrainTypeById(long id)
        {
            using (var conn = new EntityHrContainer())
            {
                // Find looks up by primary key and returns null when no row has that id.
                return conn.ProTrainType.Find(id);
            }
        }

        /// <summary>
        /// 活动类型的数据添加或者修改
        /// </summary>
        /// <param name="proTrainType">活动类型实体</param>
        /// <param name="userOperator">操作人对象实体</param>
        /// <returns>返回操作结果 </returns>
        public static OperateResult OpeateProTrainType(ProTrainType proTrainType, UserState userOperator)
        {
            var result = new OperateResult();
            try
            {
                // Trailing commas are stripped before saving, so "A,B," is stored as "A,B" and
                // "A,,," as "A". ProItem must not be null here, because TrimEnd would throw a
                // NullReferenceException, which is not the exception type caught below.
                proTrainType.ProItem = proTrainType.ProItem.TrimEnd(',');
                using (var conn = new EntityHrContainer())
                {
                    // A TrainTypeId of 0 marks a new type. The creation time and the creator are
                    // stamped from the current user, and the entity is added for insert.
                    if (proTrainType.TrainTypeId == 0)
                    {
                        proTrainType.CreateTime = DateTime.Now;
                        proTrainType.Creator = userOperator.User.UserId;
                        conn.ProTrainType.Add(proTrainType);
                    }
                    else
                    {
                        // Any other id is treated as an update of an existing row. The detached
                        // entity is attached as Modified, so all of its columns are written except
                        // the three excluded next.
                        var entry = conn.Entry(proTrainType);
                        entry.State = EntityState.Modified;
                        // Creator, CreateTime and IsSystem keep their stored values whatever the
                        // caller sends. The insert-time stamps stay, and a system type cannot be
                        // made deletable through this method, because DelProTrainTypeById only
                        // removes rows whose IsSystem is "N".
                        entry.Property(s => s.Creator).IsModified = false;
                        entry.Property(s => s.CreateTime).IsModified = false;
                        entry.Property(s => s.IsSystem).IsModified= false;
                    }
                    // A validation error thrown here skips the log below and lands in the catch.
                    // Other exception types are not caught and reach the caller.
                    conn.SaveChanges();
                }

                //日志
                var uc = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "编辑ProTrainType信息：" + proTrainType.TrainTypeId, uc == null ? "" : uc.PermissionCode, proTrainType.TrainTypeId.ToString(), "ProTrainType");
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                result.HasError = true;
                result.Message = ex.Message;
            }

            return result;
        }
        /// <summary>
        /// 删除指定编号活动类型实体
        /// </summary>
        public static OperateResult DelProTrainTypeById(int id, UserState userOperator)
        {
            var result = new OperateResult();
            try
            {
                using (var conn = new EntityHrContainer())
                {
                    // The IsSystem filter means system-default types are never found here. A
                    // missing id and a protected row therefore produce the same error message.
                    var proTrainType = conn.ProTrainType.FirstOrDefault(p => p.TrainTypeId == id&&p.IsSystem == "N");

                    if (proTrainType == null)
                    {
                        result.HasError = true;
                        result.Message = string.Format("未找到id为{0}的记录，或该记录是系统默认项无法删除！", id);
                        return result;
                    }
                    // Remove only marks the row; the DELETE is sent by SaveChanges further down.
                    conn.ProTrainType.Remove(proTrainType);

                    var uc = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "删除信息：" + proTrainType.TrainTypeId, uc == null ? "" : uc.PermissionCode, proTrainType.TrainTypeId.ToString(), "ProTrainType");
                    conn.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                result.HasError = true;
                result.Message = ex.Message;
            }
            return result;

        }
        #endregion

        #region 活动管理管理
        /// <summary>
        /// 查询实体集合
        /// </summary>
        /// <param name="filter">查询条件</param>
        /// <param name="pageIndex">第几页</param>
        /// <param name="pageSize">每页记录数</param>
        /// <returns>返回实体集合</returns>
        public static PagedList<ProTrainManageEntity> GetProTrainViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            using (var conn = new EntityHrContainer())
            {
                var sql = new StringBuilder();
                // The inner joins to ProTrainType and HgCatalog add the type name and the catalog
                // name and path, so an activity whose type or catalog row is missing does not
                // appear. Filters are chained with WHERE and AND as in GetProTrainTypeViewByPaging
                // and can refer to columns of all three tables.
                sql.AppendLine("SELECT ProTrain.*,ProTrainType.TrainTypeName,HgCatalog.CatalogName,HgCatalog.CatalogIdPath from ProTrain join ProTrainType on ProTrain.TrainTypeId=ProTrainType.TrainTypeId join HgCatalog on ProTrain.CatalogId=HgCatalog.CatalogId");
                if (filter != null)
                {
                    var first = true;
                    foreach (var item in filter)
                    {
                        if (first)
                            sql.Append(" WHERE ").Append(item);
                        else
                            sql.Append(" AND ").Append(item);

                        first = false;
                    }
                }

                // Newest activities come first.
                var orderBy = "CreateTime desc";
                return conn.Database.ProcedurePager<ProTrainManageEntity>(sql.ToString(), orderBy, pageIndex, pageSize);
            }
        }

        /// <summary>
        /// Pages the activities that have at least one linked exam paper. The inner joins to
        /// ProTrainTest and RESPAPER drop activities without one, and the outer DISTINCT collapses
        /// the repeated activity rows produced when an activity has several papers.
        /// </summary>
        public static PagedList<ProTrainManageEntity> GetConnectionTrainViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            using (var conn = new EntityHrContainer())
            {
                var sql = new StringBuilder();
                // The joined query becomes a derived table, so DISTINCT and the pager's sort apply
                // to its result. Only activity, type and catalog columns are selected, so an
                // activity linked to three papers yields three identical rows, which DISTINCT
                // reduces to one.
                sql.AppendLine("select distinct* from (SELECT ProTrain.*,ProTrainType.TrainTypeName,HgCatalog.CatalogName,HgCatalog.CatalogIdPath from ProTrain join ProTrainType on ProTrain.TrainTypeId=ProTrainType.TrainTypeId join HgCatalog on ProTrain.CatalogId=HgCatalog.CatalogId");
                sql.AppendLine("join dbo.ProTrainTest on dbo.ProTrainTest.TrainId=ProTrain.TrainId");
                sql.AppendLine("join RESPAPER ON RESPAPER.paperId=ProTrainTest.PaperId");
                // Filters go inside the derived table, so they can test ProTrainTest and RESPAPER
                // columns, such as a paper id, even though those columns are not returned.
                if (filter != null)
                {
                    var first = true;
                    foreach (var item in filter)
                    {
                        if (first)
                            sql.Append(" WHERE ").Append(item);
                        else
                            sql.Append(" AND ").Append(item);

                        first = false;
                    }
                }
                // Closes the derived table. SQL Server requires an alias for a subquery used in
                // FROM.
                sql.AppendLine(") as tbTrain");
                var orderBy = "CreateTime desc";
                return conn.Database.ProcedurePager<ProTrainManageEntity>(sql.ToString(), orderBy, pageIndex, pageSize);
            }
        }

        /// <summary>
        /// 根据id查询实体
        /// </summary>
        /// <param name="id">实体id</param>
        /// <returns>返回实体</returns>
        public static ProTrainManageEntity GetProTrainById(long id)
        {
            using (var conn = new EntityHrContainer())
            {
                var sql = new StringBuilder();
                sql.AppendLine("SELECT ProTrain.*,ProTrainType.TrainTypeName,HgCatalog.CatalogName,HgCatalog.CatalogIdPath from ProTrain join ProTrainType on ProTrain.TrainTypeId=ProTrainType.TrainTypeId");
                sql.AppendLine(" JOIN HGCATALOG ON PROTRAIN.CATALOGID=HGCATALOG.CATALOGID");
                // The id is bound as @TrainId instead of being written into the text.
                sql.AppendFormat(" WHERE TrainId=@TrainId");
                var para = new SqlParameter[] { 
                    new SqlParameter("@TrainId",id)
                };
                // Returns null when no activity matches. Because of the inner joins, it also
                // returns null when the activity's type or catalog row is missing.
                return conn.Database.SqlQuery<ProTrainManageEntity>(sql.ToString(), para).FirstOrDefault();
            }
        }
        /// <summary>
        /// 获取考试项目列表
        /// </summary>
        public static List<ProTrainTestEntity> GetProTrainTestPaperItemById(long id, long uid)
        {
            using (var conn = new EntityHrContainer())
            {
                var sql = new StringBuilder();
                // Returns one row per exam paper linked to activity @TrainId. HasExamCount is a
                // correlated count of ProTestGrade rows for account @AccountId on the same paper
                // and activity: it is 2 when that account has two grade rows for the paper, and 0
                // when it has none.
                sql.AppendLine("select ResPaper.PaperName as ResPaperName,ResPaper.TotalScore,ResPaper.PaperNote,ResPaper.Remarks,(select COUNT(*) from  ProTestGrade where AccountId=@AccountId and PaperId=ProTrainTest.PaperId and TrainId=ProTrainTest.TrainId) as HasExamCount,ProTrainTest.* from ProTrainTest join ResPaper on ProTrainTest.PaperId=ResPaper.PaperId where ProTrainTest.TrainId=@TrainId ");
                var para = new SqlParameter[] { new SqlParameter("@TrainId", id), new SqlParameter("@AccountId", uid) };
                return conn.Database.SqlQuery<ProTrainTestEntity>(sql.ToString(),para).ToList();
            }
        }

        /// <summary>
        /// Returns a site-relative image path for an activity. This is the uploaded photo if that
        /// file exists on disk, and otherwise the shared default image.
        /// </summary>
        public static string GetImage(long protrainid, string photoName = "RsPro_200.jpg")
        {
            // A null or empty name falls back to the default file name.
            if (string.IsNullOrEmpty(photoName)) photoName = "RsPro_200.jpg";
            // For activity 15 and the default name, this builds "UploadFiles/<enterprise
            // code>/RsProImg/15/RsPro_200.jpg", with the code taken from the current site.
            photoName = string.Format("UploadFiles/{0}/RsProImg/{1}", WebSite.CurrentEnterpriseCode, protrainid) + "/" + photoName;

            // Existence is checked against the physical path under the web root, but the value
            // returned stays relative in every case.
            if (!calrivan.tools.FileOperate.IsExistFile(Path.Combine(WebSite.WebPhysicalPath, photoName)))
            {
                photoName = "Content/DefaultImg/RsPro_200.jpg";
            }

            return photoName;
        }

        /// <summary>
        /// 活动添加或者修改
        /// </summary>
        /// <param name="proTrain">实体</param>
        /// <param name="userOperator">操作人对象实体</param>
        /// <returns>返回操作结果 </returns>
        public static OperateResult OpeateProTrain(ProTrain proTrain, Photoinfo photoType, UserState userOperator)
        {
            var result = new OperateResult();
            try
            {
                using (var conn = new EntityHrContainer())
                {
                    // A CatalogId of 0 means no catalog was chosen. The activity is then placed
                    // under the root catalog that CatalogBiz returns for that key.
                    if (proTrain.CatalogId == 0)
                    {
                        var catalog = CatalogBiz.GetRootCatalog("proactiviy");
                        proTrain.CatalogId = catalog.CatalogId;
                    }
                    // Introduction is URL-decoded before storing, so "%3Cp%3E" becomes "<p>".
                    proTrain.Introduction = HttpUtility.UrlDecode(proTrain.Introduction);
                    // UpdateTime and Creator are set on every save. On updates Creator is excluded
                    // from the UPDATE, so only an insert records the current user as creator.
                    proTrain.UpdateTime = DateTime.Now;
                    proTrain.Creator = userOperator.User.UserId;
                    // A TrainId of 0 marks a new activity.
                    if (proTrain.TrainId == 0)
                    {
                        //获取条码
                        if (string.IsNullOrEmpty(proTrain.TrainNo))
                        {
                            // When no number was supplied, one is requested from
                            // ColumnBiz.GetNextColumnCodeValue for ProTrain.TrainNo. A number sent
                            // by the caller is kept.
                            proTrain.TrainNo = ColumnBiz.GetNextColumnCodeValue("ProTrain", "TrainNo");
                        }
                        //class -名称等于课程编号
                        if (!string.IsNullOrEmpty(proTrain.TrainExt01))
                        {
                            // On insert only, a non-empty TrainExt01 replaces TrainName. Updates
                            // keep whatever TrainName the caller sent.
                            proTrain.TrainName = proTrain.TrainExt01;
                        }
                        proTrain.CreateTime = DateTime.Now;
                        proTrain.Creator = userOperator.User.UserId;
                        conn.ProTrain.Add(proTrain);
                    }
                    else
                    {
                        // Updates write every column of the detached entity except Creator and
                        // CreateTime. Fields the caller left unset are therefore written as they
                        // are.
                        var entry = conn.Entry(proTrain);
                        entry.State = EntityState.Modified;
                        entry.Property(s => s.Creator).IsModified = false;
                        entry.Property(s => s.CreateTime).IsModified = false;
                    }
                    // The photo folder, MapData and the log below all read TrainId after this
                    // save. For a new activity they depend on the key the insert produced.
                    conn.SaveChanges();
                }

                // A photo is saved only when a source image was given and its URL does not contain
                // "DefaultImg". A form that still shows the default image therefore does not copy
                // it into the activity's folder.
                if (!string.IsNullOrEmpty(photoType.SourceImageUrl) && !photoType.SourceImageUrl.Contains("DefaultImg"))
                {
                    // PhotoFolder is a format string: {0} receives the enterprise code and {1} the
                    // activity id. This is why the folder can only be resolved after the save has
                    // fixed the id.
                    photoType.PhotoFolder = string.Format(photoType.PhotoFolder, WebSite.CurrentEnterpriseCode, proTrain.TrainId);
                    PhotoBiz.SaveObjectPhoto(photoType.PhotoTypeName, photoType.PhotoFolder, photoType.HidSourceImage, photoType.SourceImageUrl, photoType.PhotoRate, photoType.PointX, photoType.PointY, (int)photoType.SelectedWidth, (int)photoType.SelectedHeight);
                }

                // The activity id is returned to the caller in MapData under "id".
                result.MapData.Add("id",proTrain.TrainId);

                //日志
                var uc = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "编辑ProTrain信息：" + proTrain.TrainId, uc == null ? "" : uc.PermissionCode, proTrain.TrainId.ToString(), "ProTrain");
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                result.HasError = true;
                result.Message = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// 查询课程的所有属性
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static ProitemViewEntity QueryProItem(long id)
        {
            using (var conn = new EntityHrContainer())
            {
                var sql = new StringBuilder();
                // The left join keeps activities that have no test; their LateTime, ProhibitTime
                // and testTime come back null. With several tests there are several rows, and
                // because the query has no ORDER BY, FirstOrDefault may return any one of them.
                sql.Append(" select ProTrain.*,ProTrainType.ProItem,ProTrainTest.LateTime,ProTrainTest.ProhibitTime,ProTrainTest.testTime from ProTrain");
                sql.Append("  join ProTrainType on ProTrain.TrainTypeId=ProTrainType.TrainTypeId");
                sql.Append(" left join ProTrainTest on ProTrainTest.TrainId=ProTrain.TrainId");
                sql.Append(" where ProTrain.TrainId=@TrainId");
                var para = new SqlParameter[] { new SqlParameter("@TrainId", id) };
                var query = conn.Database.SqlQuery<ProitemViewEntity>(sql.ToString(),para).FirstOrDefault();
                
                return query;
            }
        }

        /// <summary>
        /// 根据id删除实体
        /// </summary>
        /// <param name="id">实体id</param>
        /// <returns>返回操作结果</returns>
        public static OperateResult DelProTrainById(int id, UserState userOperator)
        {
            var result = new OperateResult();
            try
            {
                using (var conn = new EntityHrContainer())
                {
                    // Find returns null for an unknown id, which is reported as an error without
                    // running any DELETE.
                    var proTrain = conn.ProTrain.Find(id);
                    if (proTrain == null)
                    {
                        result.HasError = true;
                        result.Message = string.Format("未找到记录，或该记录已删除！");
                        return result;
                    }
                    // Dependent rows are deleted first (account links, then linked tests, then the
                    // activity itself), all in one batch bound to the same @TrainId.
                    var sql = new StringBuilder();
                    sql.AppendFormat(" DELETE FROM ProTrainAccount WHERE TrainId=@TrainId ");
                    sql.AppendFormat(" DELETE FROM ProTrainTest WHERE TrainId=@TrainId; ");
                    sql.AppendFormat(" DELETE FROM ProTrain WHERE TrainId=@TrainId ");
                    var para = new SqlParameter[] { new SqlParameter("@TrainId",id)};
                    // ExecuteSqlCommand returns the number of rows the batch affected. Zero or
                    // less is reported as a failed delete.
                    var qu = conn.Database.ExecuteSqlCommand(sql.ToString(),para);
                    if (qu <= 0)
                    {
                        result.HasError = true;
                        result.Message = "删除失败";
                    }

                    var uc = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "删除信息：" + proTrain.TrainId, uc == null ? "" : uc.PermissionCode, proTrain.TrainId.ToString(), "ProTrain");

                    conn.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                result.HasError = true;
                result.Message = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Deletes several activities one at a time through the proDeleteProTrainObj stored
        /// procedure. For each activity the procedure reports a success count and an error text
        /// through output parameters.
        /// </summary>
        public static OperateResult DeleteTrainObj(List<ProTrain> trainList, UserState userOperator)
        {
            var result = new OperateResult();
            try
            {
                using (var conn = new EntityHrContainer())
                {
                    int iSuccCount = 0;
                    int iTotalCount = trainList.Count;

                    foreach (var prot in trainList)
                    {
                        // The output parameters are created fresh for each activity, so one call's
                        // values are never read for the next.
                        var sqlSuccCount = new SqlParameter()
                        {
                            ParameterName = "@successCount",
                            Value = 0,
                            Direction = ParameterDirection.Output
                        };
                        // The error text is declared as a string with Size 256, which is the
                        // length available for the text read back.
                        var xmlerrorMessage = new SqlParameter()
                        {
                            ParameterName = "@errorMessage",
                            Value = "",
                            Direction = ParameterDirection.Output,
                            DbType = DbType.String,
                            Size = 256
                        };

                        conn.Database.ExecuteSqlCommand(
                            "proDeleteProTrainObj @trainId,@successCount OUTPUT,@errorMessage OUTPUT",
                            new SqlParameter("@trainId", prot.TrainId),
                            sqlSuccCount,
                            xmlerrorMessage);

                        // Any count above 0 counts as success. ConvertUtil.ToInt is given 0 as its
                        // default value.
                        int count = ConvertUtil.ToInt(sqlSuccCount.Value, 0);
                        if (count > 0)
                        {
                            iSuccCount++;
                            //日志
                            var uc = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                            // Only successful deletions are logged, with one entry per activity
                            // keyed by its TrainId.
                            OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "删除活动,考试或课程数据也将删除！" + prot.TrainNo, uc == null ? "" : uc.PermissionCode, prot.TrainId.ToString(), "ProTrain", "删除活动！");
                        }
                        else
                        {
                            // Each failure appends an HTML line break, the activity number and the
                            // procedure's error text to Message.
                            result.Message += string.Format("<br/>活动【{0}】：删除失败，{1}", prot.TrainNo, xmlerrorMessage.Value);
                        }
                    }

                    // A non-zero iSuccCount sets the deleted-count message. A gap between the
                    // total and the successes, such as 4 - 3 = 1, sets the failed-count message.
                    if (iSuccCount > 0)
                        result.Message = string.Format("{0}个活动已删除。", iSuccCount);

                    if (iTotalCount - iSuccCount > 0)
                        result.Message = string.Format("{0}个活动删除失败。", iTotalCount - iSuccCount);
                }
            }
            catch (Exception ex)
            {
                // ToOperateResult builds the result from the exception. HasError is then forced to
                // true and the message gets a delete-failed prefix. No transaction spans this
                // loop, so activities handled in earlier iterations stay deleted.
                result = ex.ToOperateResult();
                result.HasError = true;
                result.Message = "删除活动失败：" + result.Message;
            }

            return result;
        }

        /// <summary>
        /// 批量删除活动及其关联数据
        /// </summary>
        public static OperateResult DeleteTrainList(List<ProTrain> trainList, UserState userOperator)
        {
            var result = new OperateResult();
            try
            {
                using (var conn = new EntityHrContainer())
                {
                    int iSuccCount = 0;
                    int iTotalCount = trainList.Count;

                    foreach (var prot in trainList)
                    {
                        // Runs five deletes per activity, dependents first: account links, linked
                        // tests, test grades, history records whose RecordType is the activity
                        // label and whose TypeCodeId is this id, and finally the activity.
                        var sql = new StringBuilder();
                        sql.Append(" DELETE FROM ProTrainAccount WHERE TrainId=@TrainId ");
                        sql.Append(" DELETE FROM ProTrainTest WHERE TrainId=@TrainId; ");
                        sql.Append(" DELETE FROM ProTestGrade WHERE TrainId=@TrainId;");
                        sql.Append(" DELETE FROM ProHistoryRecord WHERE RecordType='活动' and TypeCodeId=@TrainId;");
                        sql.Append(" DELETE FROM ProTrain WHERE TrainId=@TrainId;");
                        var para = new SqlParameter[] { new SqlParameter("@TrainId", prot.TrainId) };
                        // Each activity whose batch runs without an exception is counted as
                        // deleted.
                        conn.Database.ExecuteSqlCommand(sql.ToString(), para);
                        iSuccCount++;

                        //日志
                        var uc = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                        OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "删除活动！" + prot.TrainId, uc == null ? "" : uc.PermissionCode, prot.TrainId.ToString(), "ProTrain", "删除活动！");
                    }

                    if (iSuccCount > 0)
                        result.Message = string.Format("{0}个活动已删除。", iSuccCount);

                    if (iTotalCount - iSuccCount > 0)
                        result.Message = string.Format("{0}个活动删除失败。", iTotalCount - iSuccCount);
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop. Activities processed before it have already had
                // their batch executed.
                result = ex.ToOperateResult();
                result.HasError = true;
                result.Message = "删除活动失败：" + result.Message;
            }

            return result;
        }
        #endregion

        #region 活动加入文章,课程,test
        /// <summary>
        /// 活动课程视图列表
        /// </summary>
        public static List<ProLessonitemViewEntity> QueryProTrainLessonView(long id)
        {
            using (var conn = new EntityHrContainer())
            {
                var sql = new StringBuilder();
                // Returns one row per lesson of the activity. LessonHours defaults to 0 when null.
                // The left join to ResLectuer keeps lessons without a lecturer and gives them a
                // placeholder lecturer name.
                sql.AppendLine("SELECT ProTrainLesson.ItemId, TrainId, ProTrainLesson.LessonId, ProTrainLesson.LessonName, ProTrainLesson.Integral, ProTrainLesson.LessonType, BeginTime, EndTime, ListOrder, ProTrainLesson.IsFree, ProTrainLesson.PlayTimeDefault, ProTrainLesson.PayAmount, ISNULL(ProTrainLesson.LessonHours,0) as LessonHours,ResLesson.LessonName,ProTrainLesson.Integral,ResLesson.LessonCode,ISNULL(ResLectuer.LectuerName,'暂无讲师') as LectuerName,ResLesson.LessonHour from ProTrainLesson");
                sql.AppendFormat(" JOIN ResLesson ON ResLesson.LessonId=ProTrainLesson.LessonId ");
                sql.AppendFormat(" Left JOIN ResLectuer ON ResLectuer.LectuerId=ResLesson.LectuerId ");
                // The latest begin time comes first.
                sql.AppendFormat(" where TrainId=@TrainId order by BeginTime desc ");
                var para = new SqlParameter[] { new SqlParameter("@TrainId", id) };
                var query = conn.Database.SqlQuery<ProLessonitemViewEntity>(sql.ToString(), para).ToList();
                return query;
            }
        }

        /// <summary>
        /// 活动考试视图列表
        /// </summary>
        public static List<ProTestitemViewEntity> QueryProTrainTestView(long id)
        {
            using (var conn = new EntityHrContainer())
            {
                var sql = new StringBuilder();
                // Returns each linked test with its paper's name, question count and number. The
                // inner join drops tests whose paper row is missing.
                sql.AppendLine("SELECT ProTrainTest.*,ResPaper.PaperName,ResPaper.QuestionNum,ResPaper.PaperNo from ProTrainTest");
                sql.AppendFormat(" JOIN ResPaper ON ResPaper.PaperId=ProTrainTest.PaperId ");
                sql.AppendFormat(" where TrainId=@TrainId order by beginTime desc ");
                var para = new SqlParameter[] { new SqlParameter("@TrainId", id) };
                var query = conn.Database.SqlQuery<ProTestitemViewEntity>(sql.ToString(), para).ToList();
                return query;
            }
        }

        /// <summary>
        /// 活动考试视图列表
        /// </summary>
        public static ProTestitemViewEntity GetProTrainTestById(long id)
        {
            using (var conn = new EntityHrContainer())
            {
                var sql = new StringBuilder();
                sql.AppendLine("SELECT ProTrainTest.*,ResPaper.SelectQuestionModeCode,ResPaper.PaperName,ResPaper.QuestionNum,ResPaper.PaperNo,ResPaper.Remarks,ResPaper.PaperNote,ResPaper.TotalScore from ProTrainTest");
                sql.AppendFormat(" JOIN ResPaper ON ResPaper.PaperId=ProTrainTest.PaperId ");
                // Looks up a single test link by ItemId, adding the paper's question mode,
                // remarks, notes and total score. FirstOrDefault gives null when nothing matches.
                sql.AppendFormat(" where ItemId=@ItemId order by beginTime desc ");
                var para = new SqlParameter[] { new SqlParameter("@ItemId", id) };
                var query = conn.Database.SqlQuery<ProTestitemViewEntity>(sql.ToString(), para).FirstOrDefault();
                return query;
            }
        }

        /// <summary>
        /// 活动考试视图列表
        /// </summary>
        public static ProTestitemViewEntity GetProTrainTestByPid(long id, long pid)
        {
            using (var conn = new EntityHrContainer())
            {
                var sql = new StringBuilder();
                sql.AppendLine("SELECT ProTrainTest.*,ResPaper.SelectQuestionModeCode,ResPaper.PaperName,ResPaper.QuestionNum,ResPaper.PaperNo,ResPaper.Remarks,ResPaper.PaperNote from ProTrainTest");
                sql.AppendFormat(" JOIN ResPaper ON ResPaper.PaperId=ProTrainTest.PaperId ");
                // Finds the link for one paper within one activity. OpeateProTrainTest refuses a
                // second insert of the same pair, so at most one row is expected. Parameter order
                // here is activity id first, paper id second.
                sql.AppendFormat(" where ProTrainTest.TrainId=@TrainId and ProTrainTest.PaperId=@PaperId order by beginTime desc ");
                var para = new SqlParameter[] { new SqlParameter("@TrainId",id), new SqlParameter("@PaperId", pid) };
                var query = conn.Database.SqlQuery<ProTestitemViewEntity>(sql.ToString(), para).FirstOrDefault();
                return query;
            }
        }
        /// <summary>
        /// Runs the same lookup as GetProTrainTestByPid with the arguments in the opposite order:
        /// paper id first, activity id second. Passing them in the other method's order queries a
        /// different pair.
        /// </summary>
        public static ProTestitemViewEntity GetProTrainTestByPIdAndTrainId(long paperid, long trainid)
        {
            using (var conn = new EntityHrContainer())
            {
                var sql = new StringBuilder();
                sql.AppendLine("SELECT ProTrainTest.*,ResPaper.SelectQuestionModeCode,ResPaper.PaperName,ResPaper.QuestionNum,ResPaper.PaperNo,ResPaper.Remarks,ResPaper.PaperNote from ProTrainTest");
                sql.AppendFormat(" JOIN ResPaper ON ResPaper.PaperId=ProTrainTest.PaperId ");
                sql.AppendFormat(" where ProTrainTest.PaperId=@PaperId and ProTrainTest.TrainId=@TrainId order by beginTime desc ");
                var para = new SqlParameter[] { new SqlParameter("@PaperId", paperid), new SqlParameter("@TrainId", trainid) };
                var query = conn.Database.SqlQuery<ProTestitemViewEntity>(sql.ToString(), para).FirstOrDefault();
                return query;
            }
        }

        /// <summary>
        /// 活动考试添加或者修改
        /// </summary>
        /// <param name="proTrainTest">实体</param>
        /// <param name="userOperator">操作人对象实体</param>
        /// <returns>返回操作结果 </returns>
        public static OperateResult OpeateProTrainTest(ProTrainTest proTrainTest, UserState userOperator)
        {
            var result = new OperateResult();
            try
            {
                using (var conn = new EntityHrContainer())
                {
                    // An ItemId of 0 marks a new link between an activity and a paper.
                    if (proTrainTest.ItemId == 0)
                    {
                        // A paper can be linked to an activity only once. An existing
                        // TrainId/PaperId pair stops the insert with an error that names the
                        // paper.
                        var pt = conn.ProTrainTest.FirstOrDefault(p => p.TrainId == proTrainTest.TrainId && p.PaperId == proTrainTest.PaperId);
                        if (pt != null)
                        {
                            result.HasError = true;
                            result.Message = string.Format("试卷名称为{0} 已经存在于该活动，无法添加", pt.PaperName);
                            return result;
                        }
                        conn.ProTrainTest.Add(proTrainTest);
                    }
                    else
                    {
                        // Edits attach the link as Modified, so every column, including TrainId
                        // and PaperId, is written from the caller's entity.
                        var entry = conn.Entry(proTrainTest);
                        entry.State = EntityState.Modified;
                    }
                    conn.SaveChanges();
                }

                //日志
                var uc = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "编辑ProTrainTest信息：" + proTrainTest.ItemId, uc == null ? "" : uc.PermissionCode, proTrainTest.ItemId.ToString(), "ProTrainTest");
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                result.HasError = true;
                result.Message = ex.Message;
            }

            // Only a successful save puts the saved entity into MapData under "ProItem".
            if (!result.HasError)
            {
                result.MapData.Add("ProItem", proTrainTest);
            }
            return result;
        }

        /// <summary>
        ///  根据id删除实体
        /// </summary>
        /// <param name="id">实体id</param>
        /// <returns>返回操作结果</returns>
        public static OperateResult DelProTrainTestById(int id, UserState userOperator)
        {
            var result = new OperateResult();
            try
            {
                using (var conn = new EntityHrContainer())
                {
                    // Find returns null for an unknown id, which is reported as an error.
                    var proTrainTest = conn.ProTrainTest.Find(id);
                    if (proTrainTest == null)
                    {
                        result.HasError = true;
                        result.Message = string.Format("未找到记录，或该记录已删除！");
                        return result;
                    }
                    conn.ProTrainTest.Remove(proTrainTest);

                    var uc = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "删除信息：" + proTrainTest.ItemId, uc == null ? "" : uc.PermissionCode, proTrainTest.ItemId.ToString(), "ProTrainTest");

                    conn.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                result.HasError = true;
                result.Message = ex.Message;
            }
            return result;
        }

        #endregion
        #region 活动选修课
        /// <summary>
        /// 查询实体集合
        /// </summary>
        /// <param name="filter">查询条件</param>
        /// <param name="pageIndex">第几页</param>
        /// <param name="pageSize">每页记录数</param>
        /// <returns>返回实体集合</returns>
        public static PagedList<ProTrainTest> GetProTrainTestViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            using (var conn = new EntityHrContainer())
            {
                var sql = new StringBuilder();
                // Pages plain ProTrainTest rows with the same WHERE/AND filter building. Rows are
                // sorted by CreateTime ascending, unlike the activity lists.
                sql.AppendLine("SELECT * from ProTrainTest ");

                if (filter != null)
                {
                    var first = true;
                    foreach (var item in filter)
                    {
                        if (first)
                            sql.Append(" WHERE ").Append(item);
                        else
                            sql.Append(" AND ").Append(item);

                        first = false;
                    }
                }

                var orderBy = "CreateTime";

                return conn.Database.ProcedurePager<ProTrainTest>(sql.ToString(), orderBy, pageIndex, pageSize);
            }
        }

        /// <summary>
        /// 活动选修课视图列表
        /// </summary>
        /// <param name="filter">查询条件</param>
        /// <param name="pageIndex">第几页</param>
        /// <param name="pageSize">每页记录数</param>
        /// <returns>返回实体集合</returns>
        public static PagedList<ProTrainLesson> GetProTrainLessonViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            using (var conn = new EntityHrContainer())
            {
                var sql = new StringBuilder();
                // Returns ResLesson columns plus the link row's Integral, BeginTime and EndTime,
                // materialized as ProTrainLesson. Filters can refer to either table.
                sql.AppendLine("SELECT ResLesson.*,ProTrainLesson.Integral,ProTrainLesson.BeginTime,ProTrainLesson.EndTime from ProTrainLesson ");
                sql.AppendLine("JOIN ResLesson  ON ProTrainLesson.LessonId=ResLesson.LessonId ");
                if (filter != null)
                {
                    var first = true;
                    foreach (var item in filter)
                    {
                        if (first)
                            sql.Append(" WHERE ").Append(item);
                        else
                            sql.Append(" AND ").Append(item);

                        first = false;
                    }
                }

                var orderBy = "CreateTime";

                return conn.Database.ProcedurePager<ProTrainLesson>(sql.ToString(), orderBy, pageIndex, pageSize);
            }
        }

        /// <summary>
        /// 根据id查询实体
        /// </summary>
        /// <param name="id">实体id</param>
        /// <returns>返回实体</returns>
        public static ProTrainLesson GetProTrainLessonById(long id)
        {
            using (var conn = new EntityHrContainer())
            {
                return conn.ProTrainLesson.Find(id);
            }
        }

        /// <summary>
        /// 根据课程发布获取课程详细信息
        /// </summary>
        /// <param name="id">课程发布ID</param>
        /// <returns>返回视图实体</returns>
        public static ProTrainViewEntity GetProTrainLessonByProTrainId(long id)
        {
            using (var conn = new EntityHrContainer())
            {
                var sql = new StringBuilder();
                // Returns one row per lesson linked to the activity, each carrying all ProTrain
                // columns plus lesson and lecturer details. Null counts default to 0, and a
                // missing lecturer gets a placeholder name.
                sql.AppendLine("SELECT ProTrainLesson.ItemId,ResLectuer.LectuerName,ResLectuer.Intruduction,ProTrain.*,ResLesson.LessonTypeCode,ResLesson.LessonInTroduction,ISNULL(ProTrainLesson.LessonId,0) as LessonId,ISNULL(ResLectuer.LectuerName,'暂无讲师') as LectuerName,ResLesson.OldFileName,ResLesson.SourceUrl,ISNULL(ResLesson.BrowseCount,0) as BrowseCount,ISNULL(CommentCount,0) as CommentCount  from ProTrain");
                sql.AppendFormat(" JOIN ProTrainLesson ON ProTrainLesson.TrainId=ProTrain.TrainId ");
                sql.AppendFormat(" JOIN ResLesson ON ResLesson.LessonId=ProTrainLesson.LessonId ");
                sql.AppendFormat("Left JOIN ResLectuer ON ResLesson.LectuerId=ResLectuer.LectuerId ");
                sql.AppendFormat(" where ProTrain.TrainId=@TrainId order by beginTime desc ");
                var para = new SqlParameter[] { new SqlParameter("@TrainId", id) };
                var query = conn.Database.SqlQuery<ProTrainViewEntity>(sql.ToString(), para).ToList();
                // The first row stands for the activity, and LessonCount records how many rows
                // matched: an activity with three lessons returns its first row with LessonCount
                // 3. With no lessons the list is empty and null is returned.
                if (query!=null && query.Count() > 0)
                {
                    ProTrainViewEntity result = query.FirstOrDefault();
                    result.LessonCount = query.Count();
                    return result;
                }
                return query.FirstOrDefault();
            }
        }

        /// <summary>
        /// 根据课程发布项目编号获取课程详细信息
        /// </summary>
        /// <param name="id">课程发布项目编号</param>
        /// <param name="opens">是否开放课程，1是，0否</param>
        /// <param name="querChild">是否根据项目编号查询</param>
        /// <returns>返回视图实体</returns>
        public static ProTrainViewEntity GetProTrainLessonByProItemId(long id, bool opens, bool querChild = false)
        {
            using (var conn = new EntityHrContainer())
            {
                var sql = new StringBuilder();
                // When opens is true, activities are not queried at all. The id is treated as a
                // ResLesson.LessonId, and the lesson is returned only when its OPens flag is true;
                // otherwise the result is null.
                if (opens)
                {
                    // For open lessons, ItemId, TrainId and LessonId are all filled with the
                    // lesson id, so TrainId in this result holds a lesson id.
                    var query = conn.ResLesson.Where(Lesson => (Lesson.OPens == true))
                                .Select(Lesson => new ProTrainViewEntity
                                {
                                    ItemId = Lesson.LessonId,
                                    TrainId = Lesson.LessonId,
                                    LessonId = Lesson.LessonId,
                                    LessonName = Lesson.LessonName,
                                    LessonType = Lesson.LessonType,
                                    LessonTypeCode = Lesson.LessonTypeCode,
                                    SourceUrl = Lesson.SourceUrl,
                                    LessonInTroduction = Lesson.LessonInTroduction,
                                    OldFileName = Lesson.OldFileName
                                });
                    var result = query.FirstOrDefault(w => w.LessonId == id);
                    return result;
                }
                // The SQL path joins the activity, the lesson link, the lesson and the optional
                // lecturer. A null LessonId becomes 0, and a missing lecturer gets a placeholder
                // name.
                sql.AppendLine("SELECT ProTrainLesson.ItemId,ResLesson.LessonTypeCode,ResLesson.LessonInTroduction,ISNULL(ProTrainLesson.LessonId,0)as LessonId,ISNULL(ResLectuer.LectuerName,'暂无讲师') as LectuerName,ResLectuer.Intruduction,CommentCount,ProTrain.*,ResLesson.OldFileName,ResLesson.SourceUrl,ResLesson.LessonName  from ProTrain");
                sql.AppendFormat(" JOIN ProTrainLesson ON ProTrainLesson.TrainId=ProTrain.TrainId ");
                sql.AppendFormat(" JOIN ResLesson ON ResLesson.LessonId=ProTrainLesson.LessonId ");
                sql.AppendFormat("Left JOIN ResLectuer ON ResLesson.LectuerId=ResLectuer.LectuerId ");
                // querChild picks the key. True matches ItemId, a single lesson link; false
                // matches the activity's TrainId and returns all of its lessons.
                if (querChild) sql.AppendFormat(" where ItemId=@id order by beginTime desc ");
                else
                sql.AppendFormat(" where ProTrainLesson.TrainId=@id order by beginTime desc ");
                var para = new SqlParameter[] { new SqlParameter("@id", id) };
                var query1 = conn.Database.SqlQuery<ProTrainViewEntity>(sql.ToString(), para).ToList();
                // As in the single-argument GetProTrainLessonByProTrainId, the first row comes
                // back with LessonCount set to the number of rows, or null is returned when
                // nothing matched. With querChild, the count covers only the rows for that ItemId.
                if (query1 != null && query1.Count() > 0)
                {
                    ProTrainViewEntity result = query1.FirstOrDefault();
                    result.LessonCount = query1.Count();
                    return result;
                }
                return query1.FirstOrDefault();

            }
        }
        /// <summary>
        /// 根据课程发布ID获取课程详细信息
        /// </summary>
        /// <param name="id">课程发布ID</param>
        /// <param name="opens">是否开放课程，1是，0否</param>
        /// <param name="querChild">是否根据项目编号查询</param>
        /// <returns>返回视图实体</returns>
        public static ProTrainViewEntity GetProTrainLessonByProTrainId(long id, bool opens, bool querChild = false)
        {
            using (var conn = new EntityHrContainer())
            {
                var sql = new StringBuilder();
                // Open lessons are read straight from ResLesson by LessonId, as in
                // GetProTrainLessonByProItemId, with KeyBoard taken from LessonExt01.
                if (opens)
                {
                    var query = conn.ResLesson.Where(Lesson => (Lesson.OPens == true))
                                .Select(Lesson => new ProTrainViewEntity
                                {
                                    ItemId = Lesson.LessonId,
                                    TrainId = Lesson.LessonId,
                                    LessonId = Lesson.LessonId,
                                    LessonName = Lesson.LessonName,
                                    LessonType = Lesson.LessonType,
                                    LessonTypeCode = Lesson.LessonTypeCode,
                                    SourceUrl = Lesson.SourceUrl,
                                    LessonInTroduction = Lesson.LessonInTroduction,
                                    KeyBoard = Lesson.LessonExt01
                                });
                    var result = query.FirstOrDefault(w => w.LessonId == id);
                    return result;
                }
                // For activity lessons, KeyBoard comes from ProTrain.TrainExt01 instead, and
                // BrowseCount and CommentCount default to 0.
                sql.AppendLine("SELECT ProTrainLesson.ItemId,ResLesson.LessonTypeCode,ResLesson.SourceUrl,ISNULL(ProTrainLesson.LessonId,0)as LessonId,ISNULL(ResLectuer.LectuerName,'暂无讲师') as LectuerName,ResLectuer.Intruduction,ProTrain.*,ISNULL(ResLesson.BrowseCount,0) as BrowseCount,ISNULL(CommentCount,0) as CommentCount,ProTrain.TrainExt01 as KeyBoard  from ProTrain");
                sql.AppendFormat(" JOIN ProTrainLesson ON ProTrainLesson.TrainId=ProTrain.TrainId ");
                sql.AppendFormat(" JOIN ResLesson ON ResLesson.LessonId=ProTrainLesson.LessonId ");
                sql.AppendFormat(" Left JOIN ResLectuer ON ResLesson.LectuerId=ResLectuer.LectuerId ");
                sql.AppendFormat(" where ProTrain.TrainId=@TrainId order by beginTime desc ");
                var para = new SqlParameter[] { new SqlParameter("@TrainId", id) };
                // Returns the first row with LessonCount equal to the number of linked lessons, or
                // null when the activity has none.
                var query1 = conn.Database.SqlQuery<ProTrainViewEntity>(sql.ToString(), para).ToList();
                if (query1 != null && query1.Count() > 0)
                {
                    ProTrainViewEntity result = query1.FirstOrDefault();
                    result.LessonCount = query1.Count();
                    return result;
                }
                return query1.FirstOrDefault();
            }
        }

        /// <summary>
        /// 活动课程添加或者修改
        /// </summary>
        /// <param name="proTrainLesson">实体</param>
        /// <param name="userOperator">操作人对象实体</param>
        /// <returns>返回操作结果 </returns>
        public static OperateResult OpeateProTrainLesson(ProTrainLesson proTrainLesson, UserState userOperator)
        {
            var result = new OperateResult();
            try
            {

                // A missing BeginTime or EndTime is set to the current time. A link saved without
                // dates therefore starts and ends at the moment of saving.
                if (!proTrainLesson.BeginTime.HasValue)
                {
                    proTrainLesson.BeginTime = DateTime.Now;
                }
                if (!proTrainLesson.EndTime.HasValue)
                {
                    proTrainLesson.EndTime = DateTime.Now;
                }
                using (var conn = new EntityHrContainer())
                {
                    if (proTrainLesson.ItemId == 0)
                    {
                        // A lesson can be linked to an activity once. A second insert of the same
                        // TrainId/LessonId pair returns an error without saving anything.
                        var proLeson = conn.ProTrainLesson.Where(p => p.TrainId == proTrainLesson.TrainId && p.LessonId == proTrainLesson.LessonId).Count();
                        if (proLeson > 0)
                        {
                            return new OperateResult() { HasError = true, Message = "已经录入，不能重复选择课程" };
                        }
                        conn.ProTrainLesson.Add(proTrainLesson);
                    }
                    else
                    {
                        var entry = conn.Entry(proTrainLesson);
                        entry.State = EntityState.Modified;
                    }

                    // A non-null, non-zero LessonHours is copied onto the lesson's own LessonHour
                    // as a decimal, so 2 becomes 2m. A value of 0 or null leaves ResLesson
                    // unchanged.
                    if (proTrainLesson.LessonHours != null && proTrainLesson.LessonHours != 0)
                    {
                        //课时统计
                        var proLesson = conn.ResLesson.Where(w => w.LessonId == proTrainLesson.LessonId).FirstOrDefault();
                        var entry = conn.Entry(proLesson);
                        entry.State = EntityState.Modified;
                        proLesson.LessonHour = Convert.ToDecimal(proTrainLesson.LessonHours);
                    }
                    conn.SaveChanges();
                    // MapData returns the ResLesson row, read again after the save, under
                    // "ProTrainLesson", and the link's ItemId under "ItemId".
                    result.MapData.Add("ProTrainLesson",conn.ResLesson.Where(p=>p.LessonId == proTrainLesson.LessonId).FirstOrDefault());
                    result.MapData.Add("ItemId", proTrainLesson.ItemId);
                }

                //日志
                var uc = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "编辑ProTrainLesson信息：" + proTrainLesson.ItemId, uc == null ? "" : uc.PermissionCode, proTrainLesson.ItemId.ToString(), "ProTrainLesson");
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                // Only validation errors are converted to an OperateResult; other exceptions reach
                // the caller.
                result = ex.ToOperateResult();
            }

            return result;
        }

        /// <summary>
        /// 根据id删除实体
        /// </summary>
        /// <param name="id">实体id</param>
        /// <returns>返回操作结果</returns>
        public static OperateResult DelProTrainLessonById(int id, UserState userOperator)
        {
            var result = new OperateResult();
            try
            {
                using (var conn = new EntityHrContainer())
                {
                    // The id is cast to long before Find. Find returns null when no link has that
                    // key.
                    var proTrainLesson = conn.ProTrainLesson.Find((long)id);
                    if (proTrainLesson == null)
                    {
                        result.HasError = true;
                        result.Message = string.Format("未找到记录，或该记录已删除！");
                        return result;
                    }
                    conn.ProTrainLesson.Remove(proTrainLesson);

                    var uc = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "删除信息：" + proTrainLesson.ItemId, uc == null ? "" : uc.PermissionCode, proTrainLesson.ItemId.ToString(), "ProTrainLesson");

                    conn.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // Any exception is turned into the result through ToOperateResult.
                result = ex.ToOperateResult();
            }
            return result;
        }
        #endregion
        #region 活动编码校验
        /// <summary>
        /// 通过页面放回编码判断数据库是否存在
        /// </summary>
        /// <param name="Code">自定义code</param>
        /// <returns></returns>
        public static OperateResult ExitRsProCodeByCode(string Code,long qid)
        {
            var result= new OperateResult();
            // An empty code is reported as free without any lookup.
            if (string.IsNullOrEmpty(Code)) { result.HasError = false; return result; }
            try
            {
                using (var conn = new EntityHrContainer())
                {
                    ProTrain trainRs = null;
                    // A qid of 0 means a new activity, so any row with this code is a clash.
                    // Otherwise the activity being edited is excluded: code "A1" with qid 5 is
                    // free when only activity 5 uses it.
                    if (qid == 0)
                    {
                        trainRs = conn.ProTrain.Where(p => p.TrainNo == Code).FirstOrDefault();
                    }
                    else
                    {
                        trainRs = conn.ProTrain.Where(p=>p.TrainNo==Code&&p.TrainId!=qid).FirstOrDefault();
                    }
                    // HasError true means another activity already uses the code. A failure of the
                    // check itself goes through the catch instead.
                    if (trainRs == null) result.HasError=false; else result.HasError=true;
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }
        #endregion

        #region 活动周期
        /// <summary>
        /// 查询所有项目
        /// </summary>
        /// <returns>返回查询结果集</returns>
        public static List<ProTrainType> QueryProTrainTypeList()
        {
            using (var conn = new EntityHrContainer())
            {
                // Loads every activity type, with no filter and no sort.
                return conn.ProTrainType.ToList();
            }
        }
        /// <summary>
        /// 通过活动id查询
        /// </summary>
        public static List<ProTrainViewEntity> GetProTrainList(long trainId)
        {
            using (var conn = new EntityHrContainer())
            {
                var sql = new StringBuilder();
                // Returns one row per lesson linked to the activity, combining link, activity and
                // lesson columns. The inner join drops lessons whose ResLesson row is missing.
                sql.AppendLine("select ProTrainLesson.*,ProTrain.*,ResLesson.LessonTypeCode,ResLesson.SourceUrl,ResLesson.LessonHour from ProTrain  join ProTrainLesson on ProTrain.TrainId=ProTrainLesson.TrainId");
                sql.AppendLine("  join ResLesson on ResLesson.LessonId=ProTrainLesson.LessonId ");
                sql.AppendLine(" where ProTrainLesson.TrainId=@TrainId");
                var para = new SqlParameter[] { new SqlParameter("@TrainId", trainId) };
                var query = conn.Database.SqlQuery<ProTrainViewEntity>(sql.ToString(), para).ToList();
                return query;
            }
        }
        #endregion
    }
}
