/*
 * Serves data access for training grade records, their detail rows and ProGrade rows. Every method
 * opens its own EntityHrContainer or EntityFrameworkContainer and disposes it before returning, so
 * no context or tracked entity is shared between calls. The paged listings build raw SQL text and
 * append the caller's SQLQuery conditions, the first after WHERE and the rest after AND. They then
 * pass that text, an order-by column and the page arguments to ProcedurePager. The write methods
 * insert when the key is 0, otherwise attach the entity as Modified, and then submit an operation
 * log with the permission code found for the caller's controller and action. The counting and
 * progress methods run hand-written SQL through SqlQuery, including a recursive department walk
 * that decides which users belong to a training.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Entity.Validation;
using calrivan.control;
using calrivan.tools;
using calrivan.entity.hr;
using calrivan.entity.framework;
using calrivan.model.framework;
using calrivan.entity.hr.ViewEntity;

namespace calrivan.model.hr
{
	/// <summary>
	/// 培训成绩管理模块 - 数据处理类
	/// </summary>
	public class ProTrainGradeBiz
	{
		#region ProTrainGrade

        /// <summary>
        /// 通过分页查询指定的 ProTrainGrade 实体集合
        /// </summary>
        /// <param name="filter">过滤表达式.</param>
        /// <param name="pageIndex">数据页的页索引.</param>
        /// <param name="pageSize">数据页的页大小.</param>
        /// <returns>ProTrainGrade 实体集合</returns>
        public static PagedList<ProTrainGrade> GetProTrainGradeViewByPaging( ICollection<SQLQuery> filter, int pageIndex, int pageSize=10)
        {
            // Each call gets a fresh context, which is disposed when the using block ends.
            using (EntityHrContainer db = new EntityHrContainer())
            {
                StringBuilder ssql = new StringBuilder();
                // The base query has no WHERE clause of its own, so the filter loop below decides
                // which keyword starts each condition.
                ssql.AppendLine("SELECT * from ProTrainGrade ");
             
                // A null filter and an empty collection give the same result: no condition is
                // appended and every row is paged.
                if (filter != null)
                {
                    // The flag makes only the first condition use WHERE. For example, filters [a,
                    // b] produce " WHERE a AND b".
                    bool first = true;
                    foreach (var query in filter)
                    {
                        if (first)
                            ssql.Append(" WHERE ").Append(query);
                        else
                            ssql.Append(" AND ").Append(query);
                        first = false;
                    }
                }
                // The ordering is not part of the SQL text. It goes to the pager as a separate
                // argument, newest CreateTime first.
                string orderby = "CreateTime desc";
                // pageSize defaults to 10 when the caller omits it.
                return db.Database.ProcedurePager<ProTrainGrade>(ssql.ToString(), orderby, pageIndex, pageSize);
            }
        }

		/// <summary>
		/// 获取实体 - ProTrainGrade
		/// </summary>
		/// <returns>Entity</returns>
		public static ProTrainGrade GetProTrainGradeById(int id)
		{
			using (EntityHrContainer db = new EntityHrContainer())
			{
				// Find looks in the context first and then queries by primary key. It returns null
				// when no row has this id.
				ProTrainGrade entity = db.ProTrainGrade.Find(id);
				return entity;
			}
		}

        /// <summary>
        /// 初始化培训成绩
        /// </summary>
        /// <param name="proTrainGrade">培训成绩实体</param>
        /// <param name="userOperator">操作用户实体</param>
        /// <returns></returns>
        public static OperateResult InitProTrainGrade(ProTrainGrade proTrainGrade, UserState userOperator)
        {
            // A new OperateResult stands for success unless the catch block below replaces it.
            OperateResult operateResult = new OperateResult();
            try
            {
                // Both AccountId and Creator are overwritten with the calling user's id, whatever
                // the caller put there.
                proTrainGrade.AccountId = userOperator.User.UserId;
                proTrainGrade.Creator = userOperator.User.UserId;

                using (EntityHrContainer db = new EntityHrContainer())
                {
                    // The duplicate check uses TrainId, LessonId and Creator, so each user gets at
                    // most one grade row per lesson of a training through this method.
                    var exist =
                        db.ProTrainGrade.Where(
                            p => p.TrainId == proTrainGrade.TrainId && p.LessonId == proTrainGrade.LessonId && p.Creator == userOperator.User.UserId).FirstOrDefault();

                    long id = 0;
                    // Only a missing row is inserted. A repeat call for the same user, training
                    // and lesson returns the existing id and leaves that row unchanged.
                    if (exist == null)
                    {
                        db.ProTrainGrade.Add(proTrainGrade);
                        db.SaveChanges();
                        // SaveChanges writes back the database-generated key, so TrainGradeId is
                        // valid only after the save.
                        id = proTrainGrade.TrainGradeId;
                    }
                    else
                    {
                        id = exist.TrainGradeId;
                    }
                    // Both branches return the id under the key "TrainGradeId". For example, if an
                    // existing row has id 57, the value is 57.
                    operateResult.PutValue("TrainGradeId", id);
                }
            }
            catch (DbEntityValidationException e)
            {
                // Only entity validation errors become an error result here. Any other exception
                // reaches the caller.
                operateResult = e.ToOperateResult();
            }
            return operateResult;
        }

		/// <summary>
		/// 编辑实体 - ProTrainGrade
		/// </summary>
		/// <param name="proTrainGrade">实体</param>
		/// <param name="userOperator">操作用户</param>
		/// <returns>操作结果</returns>
		public static OperateResult OpeateProTrainGrade(ProTrainGrade proTrainGrade, UserState userOperator)
		{
			OperateResult operateResult = new OperateResult();
			try
			{
				using (EntityHrContainer db = new EntityHrContainer())
				{
					// A key of 0 marks a new record. Any other value is treated as an existing row
					// to overwrite.
					if (proTrainGrade.TrainGradeId == 0)
					{
						// CreateTime and Creator are stamped only on insert.
						proTrainGrade.CreateTime = DateTime.Now;
                        proTrainGrade.Creator = userOperator.User.UserId;
						db.ProTrainGrade.Add(proTrainGrade);
					}
					else
					{
						// Attaching as Modified marks every property changed, so each column is
						// written from the passed object, not just the fields the caller touched.
						var entry = db.Entry(proTrainGrade);
						entry.State = System.Data.Entity.EntityState.Modified;
                        // With these two excluded, the stored creator and creation time survive
                        // even if the incoming object carries defaults for them.
                        entry.Property(s => s.Creator).IsModified = false;           //禁止修改创建人字段
                        entry.Property(s => s.CreateTime).IsModified = false;        //禁止修改创建时间字段
					}
					// Saving before logging means that on insert the generated TrainGradeId is
					// already set when it goes into the log text.
					db.SaveChanges();
				}
                //写入操作日志
                var permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                // The log is written only if SaveChanges returned without throwing. When no
                // permission matches the controller and action, an empty code is logged.
                OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "编辑ProTrainGrade信息："
                                + proTrainGrade.TrainGradeId, permission == null ? "" : permission.PermissionCode, proTrainGrade.TrainGradeId.ToString(), "ProTrainGrade", "");
			}
			catch (DbEntityValidationException e)
			{
				// Validation errors raised by the save skip the log call and come back as the
				// result.
				operateResult = e.ToOperateResult();
			}
			return operateResult;
		}

		/// <summary>
		/// 删除实体 - ProTrainGrade
		/// </summary>
		/// <param name="id">实体编号</param>
		/// <returns>操作结果</returns>
		public static OperateResult DelProTrainGradeById(int id, UserState userOperator)
		{
			OperateResult operateResult = new OperateResult();
			try
			{
                using (EntityHrContainer db = new EntityHrContainer())
                {
                    ProTrainGrade entityToDel = db.ProTrainGrade.Find(id);
                    // A missing record produces an error result without throwing, and nothing is
                    // logged or saved.
                    if (entityToDel == null)
                    {
                        operateResult.HasError = true;
                        operateResult.Message = string.Format("未找到记录，或该记录已删除！");
                        return operateResult;
                    }
                    // Remove only marks the entity as deleted. The row is removed from the
                    // database at SaveChanges below.
                    db.ProTrainGrade.Remove(entityToDel);

                    //写入操作日志
                    var permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "删除信息：" + entityToDel.TrainGradeId,
                        permission == null ? "" : permission.PermissionCode, entityToDel.TrainGradeId.ToString(), "ProTrainGrade", "");

                    db.SaveChanges();
                }
			}
			catch (Exception e)
			{
				// Unlike the edit methods, delete turns any exception into an error result.
				operateResult = e.ToOperateResult();
			}
			return operateResult;
		}
		#endregion

        /// <summary>
        /// 获取培训成绩分页数据根据PagedList{ProTrainGrade}
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <returns></returns>
        public static PagedList<ProTrainEntity> GetProGradeViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            using (EntityHrContainer db = new EntityHrContainer())
            {
                StringBuilder ssql = new StringBuilder();
                // Returns one row per training and lesson pair, through the ProTrainLesson link
                // table. Trainings with no linked lesson do not appear because these are inner
                // joins.
                ssql.AppendLine("SELECT PROTRAIN.TRAINNAME,PROTRAIN.TRAINID,RESLESSON.* FROM  PROTRAIN JOIN PROTRAINLESSON ON PROTRAINLESSON.TRAINID=PROTRAIN.TRAINID JOIN RESLESSON ON  RESLESSON.LESSONID=PROTRAINLESSON.LESSONID ");
                // Inner joins to the catalog and training type drop trainings without a matching
                // row there. They also let filter conditions refer to columns of those tables.
                ssql.AppendLine(" JOIN Hgcatalog ON  Hgcatalog.Catalogid=PROTRAIN.Catalogid");
                ssql.AppendLine(" JOIN ProTrainType ON  ProTrainType.TrainTypeId=ProTrain.TrainTypeId");
                if (filter != null)
                {
                    bool first = true;
                    foreach (var query in filter)
                    {
                        if (first)
                            ssql.Append(" WHERE ").Append(query);
                        else
                            ssql.Append(" AND ").Append(query);
                        first = false;
                    }
                }
                // Rows are paged newest first by CreateTime.
                string orderby = "CreateTime desc";
                return db.Database.ProcedurePager<ProTrainEntity>(ssql.ToString(), orderby, pageIndex, pageSize);
            }
        }
        /// <summary>
        /// 获取培训成绩分页数据根据PagedList{ProTrainGrade}
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <returns></returns>
        public static PagedList<ProTrainEntity> GetProGradeLesonViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            using (EntityHrContainer db = new EntityHrContainer())
            {
                StringBuilder ssql = new StringBuilder();
                // ISNULL supplies LessonId 0 and a placeholder lecturer name when those values are
                // null. RESLESSON.CREATETIME is selected so the CreateTime ordering below has a
                // column to sort on.
                ssql.AppendLine("SELECT PROTRAIN.TRAINNAME,PROTRAIN.TRAINID,PROTRAINLESSON.INTEGRAL,RESLESSON.LESSONNAME,RESLESSON.LESSONHOUR,ISNULL(ProTrainLesson.LessonId,0)as LessonId,ISNULL(ResLectuer.LectuerName,'暂无讲师') as LectuerName,RESLESSON.CREATETIME,CatalogIdPath FROM  PROTRAIN JOIN ProTrainLesson ON  ProTrainLesson.TrainId=protrain.TrainId JOIN RESLESSON ON  RESLESSON.LESSONID=ProTrainLesson.LESSONID ");
                // The left join keeps lessons that have no lecturer row. Their lecturer name then
                // falls back to the ISNULL placeholder above.
                ssql.AppendLine(" Left JOIN RESLECTUER ON  RESLESSON.LECTUERID=RESLECTUER.LectuerId");
                // These inner joins make catalog and training type columns, such as CatalogIdPath,
                // available to filters and drop trainings lacking either.
                ssql.AppendLine(" JOIN HgCatalog ON HgCatalog.CatalogId=PROTRAIN.CatalogId");
                ssql.AppendLine(" JOIN ProTrainType ON  ProTrainType.TrainTypeId=ProTrain.TrainTypeId");
                if (filter != null)
                {
                    bool first = true;
                    foreach (var query in filter)
                    {
                        if (first)
                            ssql.Append(" WHERE ").Append(query);
                        else
                            ssql.Append(" AND ").Append(query);
                        first = false;
                    }
                }
                // The sort uses the lesson's CreateTime, which is the one selected in the column
                // list.
                string orderby = "CreateTime desc";
                return db.Database.ProcedurePager<ProTrainEntity>(ssql.ToString(), orderby, pageIndex, pageSize);
            }
        }
        /// <summary>
        /// 获取培训成绩分页数据根据PagedList{ProTrainGrade}
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <returns></returns>
        public static PagedList<AccountTrainScheduleEntity> GetAccountTrainScheduleByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            using (EntityHrContainer db = new EntityHrContainer())
            {
                StringBuilder ssql = new StringBuilder();
                // The derived table TEMPINFO groups grade rows per TrainId. LESSONNUMS counts the
                // lessons linked to the training, STARTCOUNT counts grade rows, AVGHOUR averages
                // AttendHour and AVGTIMES averages AttendTimes. AttendTimes is converted to
                // decimal so SQL Server does not average integers; for example, values 1 and 2
                // give 1.5, not 1. Trainings with no grade rows do not appear.
                ssql.AppendLine("SELECT TEMPINFO.*,PROTRAIN.CreateTime, PROTRAIN.TRAINNAME,PROTRAIN.TRAINNO FROM (SELECT PROTRAINGRADE.TRAINID,(SELECT COUNT(*) FROM PROTRAINLESSON WHERE PROTRAINLESSON.TRAINID=PROTRAINGRADE.TRAINID)AS LESSONNUMS,COUNT(*) STARTCOUNT,AVG(ATTENDHOUR) AVGHOUR,AVG(CONVERT(decimal,AttendTimes)) AVGTIMES FROM PROTRAINGRADE GROUP BY PROTRAINGRADE.TRAINID) TEMPINFO JOIN PROTRAIN ON TEMPINFO.TRAINID=PROTRAIN.TRAINID ");
                // The catalog join lets filters restrict by catalog columns. Trainings without a
                // matching catalog are dropped.
                ssql.AppendLine(" JOIN Hgcatalog ON  Hgcatalog.Catalogid=PROTRAIN.Catalogid");
                if (filter != null)
                {
                    bool first = true;
                    foreach (var query in filter)
                    {
                        if (first)
                            ssql.Append(" WHERE ").Append(query);
                        else
                            ssql.Append(" AND ").Append(query);
                        first = false;
                    }
                }
                // CreateTime here comes from PROTRAIN, so schedules are ordered by training
                // creation time, newest first.
                string orderby = "CreateTime desc";
                return db.Database.ProcedurePager<AccountTrainScheduleEntity>(ssql.ToString(), orderby, pageIndex, pageSize);
            }
        }
        /// <summary>
        /// 获取培训成绩分页数据根据PagedList{ProTrainGrade}
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <returns></returns>
        public static PagedList<ProTrainGradeEntity> GetProGradeDetailLesonViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            using (EntityHrContainer db = new EntityHrContainer())
            {
                StringBuilder ssql = new StringBuilder();
                // Returns one row per grade record, widened with its catalog path, training name,
                // lesson name and hours, and the user's name, login and code.
                ssql.AppendLine("SELECT PROTRAINGRADE.*,CatalogIdPath,PROTRAIN.TRAINNAME,RESLESSON.LESSONNAME,RESLESSON.LessonHour,HGUSER.REALNAME,HGUSER.LOGINNAME,HGUSER.USERCODE FROM  PROTRAINGRADE ");
                ssql.AppendLine(" JOIN PROTRAIN ON PROTRAINGRADE.TRAINID= PROTRAIN.TRAINID");
                ssql.AppendLine(" JOIN RESLESSON ON RESLESSON.LESSONID=PROTRAINGRADE.LESSONID");
                ssql.AppendLine(" JOIN HgCatalog ON HgCatalog.CatalogId=PROTRAIN.CatalogId");
                // ACCOUNTID is matched to HGUSER.USERID. Grades whose training, lesson or user row
                // is missing are dropped by these inner joins.
                ssql.AppendLine(" JOIN HGUSER ON HGUSER.USERID=PROTRAINGRADE.ACCOUNTID");
                if (filter != null)
                {
                    bool first = true;
                    foreach (var query in filter)
                    {
                        if (first)
                            ssql.Append(" WHERE ").Append(query);
                        else
                            ssql.Append(" AND ").Append(query);
                        first = false;
                    }
                }
                // Ordering by CREATETIME sorts the grade rows newest first.
                string orderby = "CREATETIME desc";
                return db.Database.ProcedurePager<ProTrainGradeEntity>(ssql.ToString(), orderby, pageIndex, pageSize);
            }
        }
        /// <summary>
        ///人数统计
        /// </summary>
        /// <param name="trainid"></param>
        /// <param name="lessonid"></param>
        /// <returns></returns>
        public static List<TrainCount> NumsCount(long trainid, long lessonid)
        {
            using (EntityHrContainer db = new EntityHrContainer())
            {
                StringBuilder ssql = new StringBuilder();
                // The recursive CTE starts from departments assigned to the training
                // (OWNERTYPECODE 2) at RANK 0. It then adds each department whose PARENTDEPTID is
                // already in the set, one level higher each time. For example, if A is assigned, B
                // is under A and C is under B, the ranks are 0, 1 and 2. Users of all those
                // departments are unioned with users assigned directly (OWNERTYPECODE 1). UNION
                // removes duplicates, so a user reached both ways is listed once. The leading
                // semicolon ends any previous statement, which T-SQL requires before WITH.
                ssql.AppendFormat( ";WITH HGO AS(SELECT *,0 AS RANK FROM HGDEPT WHERE  DEPTID IN(SELECT OWNERID FROM PROTRAINACCOUNT WHERE OWNERTYPECODE=2 AND TRAINID={0}) UNION ALL SELECT H.*,H1.RANK+1 FROM HGDEPT H JOIN HGO H1 ON H.PARENTDEPTID=H1.DEPTID )SELECT * FROM (SELECT HgUser.UserId  FROM HGO JOIN HGUSER ON HGUSER.DEPTID=HGO.DEPTID UNION SELECT HgUser.UserId  FROM HGUSER JOIN HGDEPT ON HGUSER.DEPTID=HGDEPT.DEPTID WHERE USERID IN(SELECT OWNERID FROM PROTRAINACCOUNT WHERE OWNERTYPECODE=1 AND TRAINID={0})) AS TEMP  ", trainid, lessonid);
                // SqlQuery maps the UserId column onto TrainCount by name. The list length is the
                // number of distinct users.
                return db.Database.SqlQuery<TrainCount>(ssql.ToString()).ToList();
            }
        }
        /// <summary>
        /// 获取学习进度
        /// </summary>
        /// <param name="trainid"></param>
        /// <param name="lessionid"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public static List<TrainStudyHourAndTimes> StudyResult(long trainid, long lessionid, string userid)
        {
            // userid is a comma-separated list whose parts may carry spaces or single quotes.
            List<string> accountIds = new List<string>();
            foreach (var part in (userid ?? string.Empty).Split(','))
            {
                long accountId;
                // Each part is stripped of spaces and single quotes and kept only if it parses as
                // a long. It is then written back from the parsed number, so "'12', x,7" becomes
                // "12,7".
                if (long.TryParse(part.Trim().Trim('\'').Trim(), out accountId))
                    accountIds.Add(accountId.ToString());
            }
            // When nothing parses, the IN list becomes NULL. That matches no rows, so an empty
            // list is returned.
            string safeIds = accountIds.Count > 0 ? string.Join(",", accountIds) : "NULL";
            StringBuilder ssql = new StringBuilder();
            // The left join keeps grade rows with no detail rows, and ISNULL turns their missing
            // hour sum into 0. COUNT(*) counts joined rows, so a grade with 3 detail rows gives
            // StudyNums 3 and one with none gives 1. Grouping by AccountId yields one row per
            // account.
            ssql.AppendFormat("select isnull(sum(ProTrainGradeDetail.AttendHour),0) StudyHour,COUNT(*) StudyNums,AccountId from ProTrainGrade left join ProTrainGradeDetail on ProTrainGrade.TrainGradeId=ProTrainGradeDetail.TrainGradeId where TrainId={0} and LessonId={1} and AccountId in({2}) group by AccountId ", trainid, lessionid, safeIds);
            // The context is opened only after the SQL text is complete.
            using (EntityHrContainer db = new EntityHrContainer())
            {
                return db.Database.SqlQuery<TrainStudyHourAndTimes>(ssql.ToString()).ToList();
            }
        }
           /// <summary>
        /// 获取已参加培训人数
        /// </summary>
        /// <param name="trainid"></param>
        /// <param name="lessonid"></param>
        /// <returns></returns>
        public static int NumsHasStudyCount(long trainid,long lessonid)
        {
            using (EntityHrContainer db = new EntityHrContainer())
            {
                StringBuilder ssql = new StringBuilder();
                // Counts the grade rows stored for this training and lesson pair.
                ssql.AppendFormat("SELECT COUNT(*) as Nums FROM PROTRAINGRADE WHERE TRAINID={0} and LESSONID={1}", trainid, lessonid);
                // An aggregate COUNT without GROUP BY always returns exactly one row, so
                // FirstOrDefault yields a row whose Nums is read.
                return db.Database.SqlQuery<TrainHasStudyCount>(ssql.ToString()).FirstOrDefault().Nums;
            }
        }
        /// <summary>
        /// 获取应该参培人数
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="trainid"></param>
        /// <param name="lessonid"></param>
        /// <returns></returns>
        public static PagedList<UserViewEntity> GetUserViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10,long trainid=0,long lessonid=0)
        {
            // This method queries through EntityFrameworkContainer, not the HR container used
            // elsewhere in the class.
            using (EntityFrameworkContainer db = new EntityFrameworkContainer())
            {
                StringBuilder ssql = new StringBuilder();
                //用WITH方法循环返回指定节点包括父节点的所有下级

                ssql.AppendFormat(";WITH HGO AS(SELECT *,0 AS RANK FROM HGDEPT WHERE  DEPTID IN(SELECT OWNERID FROM PROTRAINACCOUNT WHERE OWNERTYPECODE=2 AND TRAINID={0}) UNION ALL SELECT H.*,H1.RANK+1 FROM HGDEPT H JOIN HGO H1 ON H.PARENTDEPTID=H1.DEPTID )", trainid);
                // Uses the same department walk as NumsCount but returns full user rows with
                // department name and id path. For directly assigned users these come from HGDEPT.
                // Wrapping the union as TEMP lets the filters below apply to the combined set.
                ssql.AppendFormat("SELECT * FROM (SELECT HGO.DEPTNAME,HGO.DEPTIDPATH,HGUSER.*  FROM HGO JOIN HGUSER ON HGUSER.DEPTID=HGO.DEPTID UNION SELECT HGDEPT.DEPTNAME,HGDEPT.DEPTIDPATH,HGUSER.* FROM HGUSER JOIN HGDEPT ON HGUSER.DEPTID=HGDEPT.DEPTID WHERE USERID IN(SELECT OWNERID FROM PROTRAINACCOUNT WHERE OWNERTYPECODE=1 AND TRAINID={0})) AS TEMP ", trainid);
                if (filter != null)
                {
                    bool first = true;
                    foreach (var query in filter)
                    {
                        if (first)
                            ssql.Append(" where ").Append(query);
                        else
                            ssql.Append(" and ").Append(query);
                        first = false;
                    }
                }
                // Paging here is done with ToPagedList on the SqlQuery result rather than
                // ProcedurePager, and no ordering is given. With the default trainid of 0, only
                // departments and users assigned to training 0 match.
                return db.Database.SqlQuery<UserViewEntity>(ssql.ToString()).ToPagedList(pageIndex, pageSize);
            }
        }
        /// <summary>
        /// 获取应该已参培信息
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public static PagedList<HasStudyUserInfo> GetUserStudyViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            using (EntityFrameworkContainer db = new EntityFrameworkContainer())
            {
                StringBuilder ssql = new StringBuilder();
                // Returns one row per grade record joined to its user and department, so a user
                // with several grade rows appears once for each.
                ssql.AppendFormat("SELECT PROTRAINGRADE.BeginTime,HGUSER.*,HGDEPT.DeptIdPath,HGDEPT.DeptName FROM PROTRAINGRADE");
                ssql.AppendFormat(" JOIN HGUSER ON PROTRAINGRADE.ACCOUNTID=HGUSER.USERID");
                ssql.AppendFormat(" JOIN HGDEPT ON HGDEPT.DEPTID=HGUSER.DEPTID");

                if (filter != null)
                {
                    bool first = true;
                    foreach (var query in filter)
                    {
                        if (first)
                            ssql.Append(" where ").Append(query);
                        else
                            ssql.Append(" and ").Append(query);
                        first = false;
                    }
                }
                // Rows are ordered by the grade's BeginTime, latest first.
                string orderby = "BeginTime desc";
                return db.Database.ProcedurePager<HasStudyUserInfo>(ssql.ToString(), orderby, pageIndex, pageSize);
            }
        }

        #region ProGrade

        /// <summary>
        /// 获取实体 - ProGrade
        /// </summary>
        /// <returns>Entity</returns>
        public static ProGrade GetProGradeById(long id)
        {
            using (EntityHrContainer db = new EntityHrContainer())
            {
                // Find takes a long key here, looks in the context first, and returns null when no
                // row matches.
                ProGrade entity = db.ProGrade.Find(id);
                return entity;
            }
        }
        /// <summary>
        /// 获取最近一次学习的开始时间
        /// </summary>
        /// <param name="TrainGradeId"></param>
        /// <returns></returns>
          public static DateTime? GetProGradeDetail(long TrainGradeId)
        {
            using (EntityHrContainer db = new EntityHrContainer())
            {
              // The maximum BeginTime among this grade's detail rows is computed as a single
              // database query.
              return db.ProTrainGradeDetail.Where(e => e.TrainGradeId == TrainGradeId).Select(e => e.BeginTime).Max();
                
            }

        }


        /// <summary>
        /// 编辑实体 - ProGrade
        /// </summary>
        /// <param name="proGrade">实体</param>
        /// <param name="userOperator">操作用户</param>
        /// <returns>操作结果</returns>
        public static OperateResult OpeateProGrade(ProGrade proGrade, UserState userOperator)
        {
            OperateResult operateResult = new OperateResult();
            try
            {
                using (EntityHrContainer db = new EntityHrContainer())
                {
                    // A GradeId of 0 means insert. Unlike the training grade path, no creator or
                    // creation time is stamped here.
                    if (proGrade.GradeId == 0)
                    {
                        db.ProGrade.Add(proGrade);
                    }
                    else
                    {
                        var entry = db.Entry(proGrade);
                        // Marking the attached entity as Modified writes every column from the
                        // passed object, with no property excluded.
                        entry.State = System.Data.Entity.EntityState.Modified;
                    }
                    // The save comes first so a newly generated GradeId is available for the log
                    // text below.
                    db.SaveChanges();
                }
                //写入操作日志
                var permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                // The log is submitted only after a successful save, with an empty permission code
                // when no permission matches the controller and action.
                OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "编辑ProGrade信息："
                                + proGrade.GradeId, permission == null ? "" : permission.PermissionCode, proGrade.GradeId.ToString(), "ProGrade", "");
            }
            catch (DbEntityValidationException e)
            {
                // Only validation errors are turned into an error result. Any other exception
                // propagates to the caller.
                operateResult = e.ToOperateResult();
            }
            return operateResult;
        }


        /// <summary>
        /// 删除实体 - ProGrade
        /// </summary>
        /// <param name="id">实体编号</param>
        /// <returns>操作结果</returns>
        public static OperateResult DelProGradeById(int id, UserState userOperator)
        {
            OperateResult operateResult = new OperateResult();
            try
            {
                using (EntityHrContainer db = new EntityHrContainer())
                {
                    ProGrade entityToDel = db.ProGrade.Find(id);
                    // A missing row yields an error result and skips both logging and saving.
                    if (entityToDel == null)
                    {
                        operateResult.HasError = true;
                        operateResult.Message = string.Format("未找到记录，或该记录已删除！");
                        return operateResult;
                    }
                    // The entity is only marked for deletion here. The DELETE runs at SaveChanges.
                    db.ProGrade.Remove(entityToDel);

                    //写入操作日志
                    var permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "删除信息：" + entityToDel.GradeId,
                        permission == null ? "" : permission.PermissionCode, entityToDel.GradeId.ToString(), "ProGrade", "");

                    db.SaveChanges();
                }
            }
            catch (Exception e)
            {
                // Any exception, not just validation failures, is returned as an error result.
                operateResult = e.ToOperateResult();
            }
            return operateResult;
        }
        #endregion

    }
}
