/*
 * Reads and writes exam grade records (ProTestGrade) and answer records (ProTestAnswer) through a
 * new EntityHrContainer for each call, disposed when the call ends. The paged queries all work the
 * same way: they build SQL text, append each SQLQuery filter's ToString with WHERE for the first
 * and AND for the rest, and pass the text and an ordering string to ProcedurePager. Single-row
 * reads use Find or LINQ. Writes either go through Entity Framework Add/Remove/Modified and
 * SaveChanges, or run raw parameterized SQL. Most writes then submit an operate log built from the
 * caller's UserState and the permission cached for its controller and action.
 */
using calrivan.entity.framework;
using calrivan.control;
using calrivan.entity.hr;
using calrivan.tools;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using calrivan.model.framework;
using System;
using calrivan.entity.hr.ViewEntity;
using System.Data;
namespace calrivan.model.hr
{
    #region 低级
        /// <summary>
    /// ProTestGrade操作业务类
    /// </summary>
    public class ProTestGradeBiz
    {
        /// <summary>
        /// 带参数的分页 
        /// </summary>
        /// <param name="filter">查询条件</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页条数</param>
        /// <returns>动态数据</returns>
        public static PagedList<ProTestAnswer> GetProTestAnswerViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            using (EntityHrContainer _db = new EntityHrContainer())
            {

                // 构建分页查询
                StringBuilder strSql = new StringBuilder();
                strSql.AppendLine("SELECT * from ProTestAnswer ");
                if (filter != null)
                {
                    bool firestWhere = true;

                    foreach (SQLQuery item in filter)
                    {
                        // The first filter opens the WHERE clause and every later one is joined
                        // with AND. For example, two filters "a" and "b" give "... WHERE a AND b".
                        // A null or empty filter collection leaves the query unfiltered.
                        if (firestWhere)
                            strSql.Append(" WHERE ").Append(item.ToString());
                        else
                            strSql.Append(" AND ").Append(item.ToString());
                        //表示已经过了第一次
                        firestWhere = false;
                    }
                }
               string orderFields="GradeId";
              //  存储过程分页
              return _db.Database.ProcedurePager<ProTestAnswer>(strSql.ToString(),orderFields,pageIndex,pageSize);
        
            }
        }

        /// <summary>
        /// 根据主键，获取ProTestAnswer对象
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static ProTestAnswer GetProTestAnswerById(int id)
        {
            using (EntityHrContainer _db = new EntityHrContainer())
            {
                // Find looks up by primary key and yields null when no row has this id; the
                // context is disposed once the value is returned.
                return _db.ProTestAnswer.Find(id);
            }
        }

        /// <summary>
        /// 提交操作ProTestAnswer
        /// </summary>     
        /// <param name="proTestAnswer">ProTestAnswer</param>
        /// <returns></returns>
        public static calrivan.tools. OperateResult OpeateProTestAnswer(ProTestAnswer proTestAnswer,UserState userOperator)
        {
            calrivan.tools.OperateResult result = new calrivan.tools.OperateResult();
            try
            {
                using (EntityHrContainer _db = new EntityHrContainer())
                {
                    // A GradeId of 0 is taken to mean the record has not been stored yet, so it is
                    // added. Any other value updates an existing row.
                    if (proTestAnswer.GradeId == 0)
                    {
                        _db.ProTestAnswer.Add(proTestAnswer);
                    }
                    else
                    {
                        // Attaching the entity as Modified makes SaveChanges write every mapped
                        // column from the passed object. Any property the caller left unset
                        // overwrites the stored value.
                        var entry = _db.Entry<ProTestAnswer>(proTestAnswer);
                        entry.State = System.Data.Entity.EntityState.Modified;
                    }
                    _db.SaveChanges();
                }
             
                // Reached only when SaveChanges did not throw, and runs after the context is
                // disposed. A permission that is missing from the cache logs an empty permission
                // code instead of failing.
                var permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId,userOperator.User.RealName, "编辑ProTestAnswer信息："+ proTestAnswer.GradeId, permission == null ? "" : permission.PermissionCode, proTestAnswer.GradeId.ToString(), "ProTestAnswer", "");

            }
            catch (System.Data.Entity.Validation.DbEntityValidationException e)
            {
                // Only entity validation errors are turned into an error result here; any other
                // exception from the save or the log call propagates to the caller.
                result = e.ToOperateResult();
            }
        
            return result;
        }

        /// <summary>
        /// 删除ProTestAnswer“删除方法”
        /// </summary>
        /// <param name="id">ProTestAnswer</param>
        /// <returns></returns>
        public static calrivan.tools. OperateResult DelProTestAnswerById(int id,UserState userOperator)
        {
            calrivan.tools.OperateResult result = new calrivan.tools.OperateResult();
            try
            {
                using (EntityHrContainer _db = new EntityHrContainer())
                {
                    // Find needs a tracked entity so that Remove can mark it for deletion before
                    // SaveChanges.
                    var model = _db.ProTestAnswer.Find(id);

                    if (model == null)
                    {
                        // A missing row returns an error result immediately, with no log entry and
                        // no delete.
                        result.HasError = true;
                        result.Message = string.Format("未找到记录，或该记录已删除！");
                        return result;
                    }

                    _db.ProTestAnswer.Remove(model);
                    // The log is submitted inside the context scope, before SaveChanges, so both
                    // calls sit under the general catch below.
                    var permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId,userOperator.User.RealName, "删除信息：" + model.GradeId, permission == null ? "" : permission.PermissionCode, model.GradeId.ToString(), "ProTestAnswer", "");
                    _db.SaveChanges();
                }
            }
            catch (Exception e)
            {
                // Unlike the save method above, this catches every exception type, so database
                // errors also come back as an OperateResult.
                result = e.ToOperateResult();
            }

            return result;
        }


        /// <summary>
        /// Removes all answers of every grade record for one train and paper, keyed by paper id
        /// (pid) and train id. It writes no operate log.
        /// </summary>
        public static calrivan.tools.OperateResult DelProTestAnswerById(long pid,long trainid)
        {
            calrivan.tools.OperateResult result = new calrivan.tools.OperateResult();
            try
            {
                
                using (EntityHrContainer _db = new EntityHrContainer())
                {
                    // Two statements run in one command. The first deletes answers whose
                    // TESTGRADEID belongs to grade rows of this train and paper. The second sets
                    // HasSaveAnswerToDb to 'N' on those same grade rows, marking them as not
                    // converted.
                    string sqlStr = @"DELETE FROM PROTESTANSWER WHERE TESTGRADEID IN(SELECT GradeId FROM  ProTestGrade WHERE  TrainId=@TrainId AND PaperId=@PaperId);UPDATE ProTestGrade SET HasSaveAnswerToDb='N' WHERE TrainId =@TrainId and PaperId=@PaperId";//更新表的状态为未转化
                     // The parameters are bound by name, so their order in the array does not have
                     // to match their order in the SQL.
                     SqlParameter[] para=new SqlParameter[2];
                     para[0] = new SqlParameter("@PaperId", pid);
                     para[1] = new SqlParameter("@TrainId", trainid);


                    _db.Database.ExecuteSqlCommand(sqlStr,para);
                        
                    // The SQL above has already executed, so this SaveChanges has no tracked
                    // changes to write.
                    _db.SaveChanges();
                }


            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }





        /// <summary>
        /// 带参数的分页 
        /// </summary>
        /// <param name="filter">查询条件</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页条数</param>
        /// <returns>动态数据</returns>
        public static PagedList<ProTestGradeEntity> GetProTestGradeViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            using (EntityHrContainer _db = new EntityHrContainer())
            {

                // 构建分页查询
                StringBuilder strSql = new StringBuilder();
                // UserNums counts distinct accounts with grades for this train and paper, by
                // counting the groups of a GROUP BY AccountId. For example, user A with two
                // attempts and user B with one give UserNums 2.
                strSql.AppendLine(@" SELECT  (select COUNT(*) userNums from (select COUNT(*) gnums from ProTestGrade where TrainId=PROTRAIN.TrainId and PaperId=RESPAPER.PAPERID group by AccountId) a) UserNums,ACCOUNTNUMS,CatalogIdPath,PROTRAIN.CreateTime,PROTRAIN.TRAINID,TRAINNAME,PROTRAINTEST.TESTTIME,PROTRAINTEST.BEGINTIME,PROTRAINTEST.ENDTIME,RESPAPER.TOTALSCORE,RESPAPER.PAPERID,RESPAPER.PAPERNAME,TrainNo FROM PROTRAIN" );
                // ACCOUNTNUMS counts all grade rows per train across papers, so the example above
                // gives 3. Because this is an inner join, trains with no grade rows never appear.
                strSql.AppendFormat(@" JOIN (SELECT COUNT(*) AS ACCOUNTNUMS,TRAINID FROM PROTESTGRADE GROUP BY TRAINID) AS GRADELIST ON PROTRAIN.TRAINID=GRADELIST.TRAINID ");
                strSql.AppendLine(" JOIN PROTRAINTEST ON PROTRAIN.TRAINID=PROTRAINTEST.TRAINID");
                strSql.AppendLine(" JOIN RESPAPER ON RESPAPER.PAPERID=PROTRAINTEST.PAPERID");
                // The catalog join supplies CatalogIdPath; a train whose CatalogId has no
                // HgCatalog row is dropped. Filter text lands after these joins, so it has to use
                // column names that resolve unambiguously across all joined tables.
                strSql.AppendLine(" JOIN HgCatalog ON HgCatalog.CatalogId=PROTRAIN.CatalogId");
                if (filter != null)
                {
                    bool firestWhere = true;

                    foreach (SQLQuery item in filter)
                    {
                        if (firestWhere)
                            strSql.Append(" WHERE ").Append(item.ToString());
                        else
                            strSql.Append(" AND ").Append(item.ToString());
                        //表示已经过了第一次
                        firestWhere = false;
                    }
                }
                // Newest trains come first.
                string orderFields = "CreateTime desc";
                //  存储过程分页
                return _db.Database.ProcedurePager<ProTestGradeEntity>(strSql.ToString(), orderFields, pageIndex, pageSize);

            }
        }

        /// <summary>
        /// 带参数的分页  用户查看的考试统计
        /// </summary>
        /// <param name="filter">查询条件</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页条数</param>
        /// <returns>动态数据</returns>
        public static PagedList<ProUserTestGradeEntity> GetProUserTestGradeViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            using (EntityHrContainer _db = new EntityHrContainer())
            {

                // 构建分页查询
                StringBuilder strSql = new StringBuilder();
                // Produces one row per grade attempt. BeginTime and EndTime come from the attempt
                // itself rather than from the test schedule.
                strSql.AppendLine(" SELECT PROTESTGRADE.GradeScore,CatalogIdPath,PROTRAIN.CreateTime,PROTRAIN.TRAINID,TRAINNAME,PROTRAINTEST.TESTTIME,PROTESTGRADE.BEGINTIME,PROTESTGRADE.ENDTIME,RESPAPER.TOTALSCORE,RESPAPER.PAPERID,RESPAPER.PAPERNAME FROM PROTRAIN");
                strSql.AppendLine(" JOIN  PROTESTGRADE  ON PROTRAIN.TRAINID=PROTESTGRADE.TRAINID ");
                // Joining on both train and paper keeps each attempt matched only to the test of
                // its own paper.
                strSql.AppendLine(" JOIN PROTRAINTEST ON PROTRAIN.TRAINID=PROTRAINTEST.TRAINID AND PROTRAINTEST.PAPERID=PROTESTGRADE.PAPERID");
                strSql.AppendLine(" JOIN RESPAPER ON RESPAPER.PAPERID=PROTRAINTEST.PAPERID");
                strSql.AppendLine(" JOIN HgCatalog ON HgCatalog.CatalogId=PROTRAIN.CatalogId");
                if (filter != null)
                {
                    bool firestWhere = true;

                    foreach (SQLQuery item in filter)
                    {
                        if (firestWhere)
                            strSql.Append(" WHERE ").Append(item.ToString());
                        else
                            strSql.Append(" AND ").Append(item.ToString());
                        //表示已经过了第一次
                        firestWhere = false;
                    }
                }
                // The same ordering as the train statistics list, by train creation time, newest
                // first.
                string orderFields = "CreateTime desc";
                //  存储过程分页
                return _db.Database.ProcedurePager<ProUserTestGradeEntity>(strSql.ToString(), orderFields, pageIndex, pageSize);

            }
        }

        /// <summary>
        /// 带参数的分页  查询 考试管理详情
        /// </summary>
        /// <param name="filter">查询条件</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页条数</param>
        /// <returns>动态数据</returns>
        public static PagedList<calrivan.entity.hr.ViewEntity.ProTestGradeDetailEntity> GetProTestGradeListPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            using (EntityHrContainer _db = new EntityHrContainer())
            {

                // 构建分页查询
                var strSql = new StringBuilder();
                // Each grade row is enriched with the user's name and codes and with the
                // department name and path. Grade rows whose AccountId or DeptId has no match are
                // excluded by the inner joins.
                strSql.AppendLine("select HgDept.DeptName,HgDept.DeptIdPath,ProTestGrade.*,HgUser.RealName,hguser.LoginName,hguser.UserCode from  ProTestGrade ");
                strSql.AppendLine(" join HgUser on HgUser.UserId=ProTestGrade.AccountId");
                strSql.AppendLine(" join HgDept on HgUser.DeptId=HgDept.DeptId");

                if (filter != null)
                {
                    bool firestWhere = true;

                    foreach (SQLQuery item in filter)
                    {
                        if (firestWhere)
                            strSql.Append(" WHERE ").Append(item.ToString());
                        else
                            strSql.Append(" AND ").Append(item.ToString());
                        //表示已经过了第一次
                        firestWhere = false;
                    }
                }
                // Attempts are listed by their start time, oldest first.
                string orderFields = "BeginTime";
                //  存储过程分页
                return _db.Database.ProcedurePager<ProTestGradeDetailEntity>(strSql.ToString(), orderFields, pageIndex, pageSize);

            }
        }

        /// <summary>
        /// 根据主键，获取ProTestGrade对象
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static ProTestGrade GetProTestGradeById(long id)
        {
            using (EntityHrContainer _db = new EntityHrContainer())
            {
                // The key is a long here, unlike the int used for answers. The result is null when
                // nothing matches.
                return _db.ProTestGrade.Find(id);
            }
        }
        /// <summary>
        /// 根据试卷与培训，获取最近一次的ProTestGrade对象
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="trainid"></param>
        /// <returns></returns>
        public static ProTestGrade GetProTestGradeByTrainAndPid(long pid,long trainid)
        {
            using (EntityHrContainer _db = new EntityHrContainer())
            {
                // Among all attempts for this train and paper, the one with the latest BeginTime
                // is returned, or null when there are none.
                return _db.ProTestGrade.Where(p => p.TrainId == trainid && p.PaperId==pid).OrderByDescending(p=>p.BeginTime).FirstOrDefault();
            }
        }


        /// <summary>
        /// 根据考试记录生成用户答题记录
        /// </summary>
        /// <param name="testGrade"></param>
        /// <param name="trainid"></param>
        /// <param name="pid"></param>
        /// <returns></returns>
        public static calrivan.tools. OperateResult InsertGrade(List<ProTestGrade> testGrade,long trainid,long pid)
        {
            // The result is replaced on each loop pass, so the returned HasError reflects the last
            // record processed. The message carries the counts for all records, and an empty list
            // returns a no-error result whose message reports 0 successes and 0 failures.
            var result = new calrivan.tools.OperateResult();
            string path = "";
            int o = 0,j=0;
            string test="";
            StringBuilder strLog = new StringBuilder();
            StringBuilder strLogs = new StringBuilder();
           

            foreach (ProTestGrade t in testGrade)
            {
                // Each attempt's answers are read from an XML file under the site path, laid out
                // as train id, then paper id, then account id, with the grade id as the file name.
                path = string.Format(@"{0}/UserExam/{1}/{2}/{3}/{4}.xml", WebSite.EnterpricePhysicalPath,trainid, pid,t.AccountId,t.GradeId);
                // GetUserAnswer also hands back text through test; that text is what gets appended
                // to the error report when generating SQL for the record fails.
                var userAnswer = ResExamBiz.GetUserAnswer(path,out test);////获取用户的题目
                result = ResExamBiz.Stringsql(userAnswer, t.GradeId);//获取SQL语句
                if (result.HasError)
                {
                    // j counts failures and o counts successes. Both feed the summary message, so
                    // for example 8 successes and 2 failures give counts 8 and 2.
                    j = j + 1;
                    strLog.Append(test);//全部记录错误报告
                }
                else
                {
                    o = o+1;
                }
            }
            // On failure the collected error text comes first, followed by the count summary;
            // otherwise the message is the summary alone.
            string logInfo = string.Format("成功生成{0},失败{1}", o, j);
             if(j>0)
                result.Message = strLog.ToString() + " " + logInfo;
             else result.Message =  logInfo;
             return result;

        }

        /// <summary>
        /// 根据试卷与课程的主键，获取ProTestGrade对象列表
        /// </summary>     
        /// <returns></returns>  
        public static List<ProTestGrade> QueryListProTestGrade(long pid,long tranid)
        {
            using (EntityHrContainer _db = new EntityHrContainer())
            {
                // Returns every attempt for the paper and train, or an empty list when there are
                // none.
                return _db.ProTestGrade.Where(p => p.PaperId == pid && p.TrainId == tranid).ToList();
            }
        }

        /// <summary>
        /// Narrows the overload above to one account. Note the parameter order: paper id, user id,
        /// then train id.
        /// </summary>
        public static List<ProTestGrade> QueryListProTestGrade(long pid,long userid, long tranid)
        {
            using (EntityHrContainer _db = new EntityHrContainer())
            {
                // The list is materialized before the context is disposed, so callers can use it
                // afterwards.
                return _db.ProTestGrade.Where(p => p.PaperId == pid && p.TrainId == tranid && p.AccountId==userid).ToList();
            }
        }

        /// <summary>
        /// 提交操作ProTestGrade
        /// </summary>     
        /// <param name="proTestGrade">ProTestGrade</param>
        /// <returns></returns>
        public static calrivan.tools.OperateResult OpeateProTestGrade(ProTestGrade proTestGrade, UserState userOperator)
        {
            calrivan.tools.OperateResult result = new calrivan.tools.OperateResult();
            try
            {
                using (EntityHrContainer _db = new EntityHrContainer())
                {

                    // An existing row must match both AccountId and GradeId. A GradeId belonging
                    // to a different account counts as absent and leads to an insert.
                    var model = _db.ProTestGrade.FirstOrDefault(p => p.AccountId == proTestGrade.AccountId && p.GradeId == proTestGrade.GradeId);


                    
                    if (model == null)
                    {
                        // New rows are only added to the context here; they are written by the
                        // SaveChanges below.
                        _db.ProTestGrade.Add(proTestGrade);
                    }else
                    {

                        // An existing row is updated by raw SQL limited to the listed columns, so
                        // BeginTime, TrainId, PaperId and other columns keep their stored values.
                        string sqlstrcount = @" UPDATE  ProTestGrade SET  EndTime=@EndTime, LastUpdateTime=@LastUpdateTime,GradeScore=@GradeScore,IsPass=@IsPass,StatusCode=@StatusCode,IsReExam=@IsReExam,UserAnswer=@UserAnswer,LastTestIp=@LastTestIp,IsValid=@IsValid,EarnIntegral=@EarnIntegral,GradeRate=@GradeRate where AccountId=@AccountId   and GradeId=@GradeId ";
                        // EndTime and LastUpdateTime are sent as text formatted to whole seconds,
                        // so a time of 14:03:07.450 is stored as 14:03:07. The nullable values
                        // become DBNull when absent.
                        SqlParameter[] para = new SqlParameter[]
                        {
                            new SqlParameter("@EndTime", proTestGrade.EndTime.ToString("yyyy-MM-dd HH:mm:ss")),
                            new SqlParameter("@LastUpdateTime", proTestGrade.LastUpdateTime.ToString("yyyy-MM-dd HH:mm:ss")),
                            new SqlParameter("@GradeScore", (object)proTestGrade.GradeScore ?? DBNull.Value),
                            new SqlParameter("@IsPass", (object)proTestGrade.IsPass ?? DBNull.Value),
                            new SqlParameter("@StatusCode", (object)(int)proTestGrade.StatusCode),
                            new SqlParameter("@IsReExam", (object)proTestGrade.IsReExam ?? DBNull.Value),
                            new SqlParameter("@UserAnswer", (object)proTestGrade.UserAnswer ?? DBNull.Value),
                            new SqlParameter("@LastTestIp", (object)proTestGrade.LastTestIp ?? DBNull.Value),
                            new SqlParameter("@IsValid", (object)proTestGrade.IsValid ?? DBNull.Value),
                            new SqlParameter("@EarnIntegral", (object)proTestGrade.EarnIntegral ?? DBNull.Value),
                            new SqlParameter("@AccountId", (object)proTestGrade.AccountId ?? DBNull.Value),
                            new SqlParameter("@GradeId", (object)proTestGrade.GradeId ?? DBNull.Value),
                            new SqlParameter("@GradeRate", (object)proTestGrade.GradeRate ?? DBNull.Value)
                        };

                        // ExecuteSqlCommand returns the affected row count. The error branch is
                        // entered only on a negative count, so an update that touches 0 rows is
                        // not treated as an error.
                        if (_db.Database.ExecuteSqlCommand(sqlstrcount, para) < 0)
                        {
                            result.HasError = true;
                            result.Message = "服务器操作异常，请联系管理员";
                        }
                    }

                    // Inserts the added entity in the new-row case; after the raw update there is
                    // nothing tracked to save.
                    _db.SaveChanges();
                }
                // The log runs even when the update branch set HasError, because that path does
                // not throw.
                var permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId,userOperator.User.RealName, "编辑ProTestGrade信息：" + proTestGrade.GradeId, permission == null ? "" : permission.PermissionCode, proTestGrade.GradeId.ToString(), "ProTestGrade", "");

            }
            catch (System.Data.Entity.Validation.DbEntityValidationException e)
            {
                result = e.ToOperateResult();
            }

            return result;
        }

        /// <summary>
        /// 提交操作ProTestGrade列表
        /// </summary>     
        /// <param name="proTestGradeList">ProTestGrade</param>
        /// <returns></returns>
        public static calrivan.tools.OperateResult OpeateProTestListGrade(List<ProTestGrade> proTestGradeList, UserState userOperator)
        {
            calrivan.tools.OperateResult result = new calrivan.tools.OperateResult();
            try
            {
                string contStr = "";
                using (EntityHrContainer _db = new EntityHrContainer())
                {

                    foreach (var it in proTestGradeList)
                    {
                        contStr = contStr + it.GradeId + ",";
                        // Each item updates its row by GradeId alone, with no account check, and
                        // runs as a separate command.
                        string sqlStr = " UPDATE  ProTestGrade SET  EndTime=@EndTime, BeginTime=@BeginTime,GradeScore=@GradeScore,IsPass=@IsPass,StatusCode=@StatusCode,TestTime=@TestTime where   GradeId=@GradeId ";
                        SqlParameter[] para = new SqlParameter[]
                        {
                            new SqlParameter("@EndTime", (object)it.EndTime ?? DBNull.Value),
                            new SqlParameter("@BeginTime", (object)it.BeginTime ?? DBNull.Value),
                            new SqlParameter("@GradeScore", (object)it.GradeScore ?? DBNull.Value),
                            new SqlParameter("@IsPass", (object)it.IsPass ?? DBNull.Value),
                            new SqlParameter("@StatusCode", (object)(int)it.StatusCode),
                            new SqlParameter("@TestTime", (object)it.TestTime ?? DBNull.Value),
                            new SqlParameter("@GradeId", (object)it.GradeId ?? DBNull.Value)
                        };
                        _db.Database.ExecuteSqlCommand(sqlStr, para);
                    }

                    // Every change here is raw SQL, so this SaveChanges has nothing tracked to
                    // write.
                    _db.SaveChanges();
                }
                var permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                // A single log entry covers the whole batch; an empty list still logs, with an
                // empty id list.
                OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId,userOperator.User.RealName, "批量编辑ProTestGrade信息：" + contStr.TrimEnd(','), permission == null ? "" : permission.PermissionCode, "", "ProTestGrade", "");

            }
            catch (System.Data.Entity.Validation.DbEntityValidationException e)
            {
                result = e.ToOperateResult();
            }

            return result;
        }


        /// <summary>
        /// Saves a re-scored attempt, either by insert or by updating only its scoring columns. It
        /// writes no operate log.
        /// </summary>
        public static calrivan.tools.OperateResult OpeateProTestUserGrade(ProTestGrade proTestGrade, UserState userOperator)
        {
            calrivan.tools.OperateResult result = new calrivan.tools.OperateResult();
            try
            {
                using (EntityHrContainer _db = new EntityHrContainer())
                {

                    // The same AccountId and GradeId existence check as OpeateProTestGrade.
                    var model = _db.ProTestGrade.FirstOrDefault(p => p.AccountId == proTestGrade.AccountId && p.GradeId == proTestGrade.GradeId);



                    if (model == null)
                    {
                        _db.ProTestGrade.Add(proTestGrade);

                    }
                    else
                    {
                        // GradeId and HasSaveAnswerToDb are taken from the stored row (model), so
                        // the conversion flag is written back with its current database value.
                        // Only the time, score, pass flag and rate come from the argument.
                        string sqlstrcount = @" UPDATE  ProTestGrade SET LastUpdateTime=@LastUpdateTime,GradeScore=@GradeScore,IsPass=@IsPass,GradeRate=@GradeRate,HasSaveAnswerToDb=@HasSaveAnswerToDb where GradeId=@GradeId ";
                        SqlParameter[] para = new SqlParameter[]
                        {
                            new SqlParameter("@LastUpdateTime", (object)proTestGrade.LastUpdateTime ?? DBNull.Value),
                            new SqlParameter("@GradeScore", (object)proTestGrade.GradeScore ?? DBNull.Value),
                            new SqlParameter("@IsPass", (object)proTestGrade.IsPass ?? DBNull.Value),
                            new SqlParameter("@GradeRate", (object)proTestGrade.GradeRate ?? DBNull.Value),
                            new SqlParameter("@GradeId", (object)model.GradeId ?? DBNull.Value),
                            new SqlParameter("@HasSaveAnswerToDb", (object)model.HasSaveAnswerToDb ?? DBNull.Value)
                        };
                        if (_db.Database.ExecuteSqlCommand(sqlstrcount, para) < 0)
                        {
                            result.HasError = true;
                            result.Message = "服务器操作异常，请联系管理员";
                        }

                    }

                    // Only the insert case has a tracked change to save.
                    _db.SaveChanges();
                }

            }
            catch (System.Data.Entity.Validation.DbEntityValidationException e)
            {
                result = e.ToOperateResult();
            }

            return result;
        }






        /// <summary>
        /// 删除ProTestGrade
        /// </summary>
        /// <param name="id">ProTestGrade</param>
        /// <returns></returns>
        public static calrivan.tools. OperateResult DelProTestGradeById(int id, UserState userOperator)
        {
            calrivan.tools.OperateResult result = new calrivan.tools.OperateResult();
            try
            {
                using (EntityHrContainer _db = new EntityHrContainer())
                {
                    // The id is looked up with Find and then removed through the context.
                    var model = _db.ProTestGrade.Find(id);

                    // A missing record returns an error result without logging.
                    if (model == null)
                    {
                        result.HasError = true;
                        result.Message = string.Format("未找到记录，或该记录已删除！");
                        return result;
                    }

                    // Removal is only applied at SaveChanges, after the log has been submitted.
                    _db.ProTestGrade.Remove(model);
                    var permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId,userOperator.User.RealName, "删除信息：" + model.GradeId, permission == null ? "" : permission.PermissionCode, model.GradeId.ToString(), "ProTestGrade", "");
                    _db.SaveChanges();
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from the log call, is returned as an error result.
                result = e.ToOperateResult();
            }

            return result;
        }


        /// <summary>
        /// 批量删除
        /// </summary>
        /// <param name="gradeid">ProTestGrade</param>
        /// <returns></returns>
        public static calrivan.tools. OperateResult DelGradeidlist(string[] gradeid, UserState userOperator)
        {
            calrivan.tools.OperateResult result = new calrivan.tools.OperateResult();
            try
            {
                using (EntityHrContainer _db = new EntityHrContainer())
                {
                    List<SqlParameter> para = new List<SqlParameter>();
                    // Builds one named parameter per id. For example, ["5","9"] gives @GradeId0
                    // and @GradeId1, and the values are passed as strings for SQL Server to
                    // convert.
                    for (int k = 0; k < gradeid.Length; k++)
                        para.Add(new SqlParameter("@GradeId" + k, (object)gradeid[k] ?? DBNull.Value));
                    // The parameter names joined by commas form the IN list, e.g.
                    // "@GradeId0,@GradeId1".
                    string glist = string.Join(",", para.Select(p => p.ParameterName));
                    string sqlstr = @"DELETE FROM PROTESTGRADE WHERE GRADEID IN(" + glist +")";

                    // An empty array produces "IN()", which SQL Server rejects; the resulting
                    // exception comes back as an error result. Only grade rows are deleted; their
                    // answer rows are not touched here.
                    _db.Database.ExecuteSqlCommand(sqlstr, para.ToArray());
                    var permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId,userOperator.User.RealName, "批量删除信息考试记录", permission == null ? "" : permission.PermissionCode,  "","ProTestGrade", "");
                    _db.SaveChanges();
                }
            }
            catch (Exception e)
            {
                result = e.ToOperateResult();
            }

            return result;
        }

        /// <summary>
        /// 带参数的分页 
        /// </summary>
        /// <param name="filter">查询条件</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页条数</param>
        /// <returns></returns>
        public static PagedList<UserViewEntity> GetProTestGradeNoGetListPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10, long paperid = 0, long trainid = 0)
        {
            using (EntityHrContainer _db = new EntityHrContainer())
            {

                // 构建分页查询
                StringBuilder strSql = new StringBuilder();
                // Finds users assigned to the train who have no attempt for this paper. A user
                // qualifies if one of their department ancestors is assigned (OwnerTypeCode 2), or
                // if the user is assigned directly (OwnerTypeCode 1). The '/' prefix lets a
                // department match anywhere in the path: '/1/5/9' contains '/5/' and so matches
                // department 5. The paper and train ids are formatted into the text as numbers.
                strSql.AppendFormat("select UserInfo.*,HgDept.DeptName,HgDept.DeptIdPath from ( select *from HgUser where  exists( select DeptIdPath from   ProTrainAccount join HgDept on HgDept.DeptId=ProTrainAccount.OwnerId where ProTrainAccount.TrainId={1} and OwnerTypeCode=2 and '/'+(select UserDept.DeptIdPath from HgDept UserDept where UserDept.DeptId=HgUser.DeptId) like '%/'+CONVERT(varchar,HgDept.DeptId)+'/%'   )  union select * from HgUser where UserId in(select OwnerId from ProTrainAccount where OwnerTypeCode=1 and TrainId={1})) UserInfo join HgDept on UserInfo.DeptId=HgDept.DeptId where UserInfo.UserId not in(select distinct AccountId from ProTestGrade where TrainId={1} and PaperId={0}) ", paperid, trainid);
                if (filter != null)
                {
                    // The base query already ends in its own WHERE clause, so every filter is
                    // appended with AND.
                    foreach (SQLQuery item in filter)
                    {
                            strSql.Append(" AND ").Append(item.ToString());
                    }
                }
                // Ordering is by the user's CreateTime column, which comes from UserInfo.*.
                string orderFields = "CreateTime";
                //  存储过程分页
                return _db.Database.ProcedurePager<UserViewEntity>(strSql.ToString(), orderFields, pageIndex, pageSize);

            }
        }

        #endregion


        /// <summary>
        ///  用户考试
        /// </summary>
        /// <param name="filter">查询条件</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页条数</param>
        /// <returns>动态数据</returns>
        public static PagedList<ProTestuserGradeEntity> GetProTestUserGradeViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            using (EntityHrContainer _db = new EntityHrContainer())
            {

                // 构建分页查询
                StringBuilder strSql = new StringBuilder();
                // Produces one row per train and account pair taken from the grouped grade rows.
                // BeginTime is the earliest attempt start for that pair across all papers of the
                // train.
                strSql.AppendLine(@" select * from ( select (select top 1 BeginTime from ProTestGrade where TrainId=ProTrain.TrainId and AccountId=b.AccountId order by BeginTime)as BeginTime,AccountId,ProTrain.TrainName,ProTrain.TrainId,ProTrain.TrainNo,HgUser.LoginName,HgUser.RealName,HgDept.DeptIdPath,HgDept.DeptName from ProTrain   join (select TrainId,AccountId from ProTestGrade group by TrainId,AccountId)b  on b.TrainId=ProTrain.TrainId");
                strSql.AppendLine(" join HgUser on HgUser.UserId=b.AccountId");
                // Wrapping the joins in the derived table Info lets the filters and the BeginTime
                // ordering use the output column names unqualified.
                strSql.AppendLine(" join HgDept on HgUser.DeptId=HgDept.DeptId ) Info");
                if (filter != null)
                {
                    bool firestWhere = true;

                    foreach (SQLQuery item in filter)
                    {
                        if (firestWhere)
                            strSql.Append(" WHERE ").Append(item.ToString());
                        else
                            strSql.Append(" AND ").Append(item.ToString());
                        //表示已经过了第一次
                        firestWhere = false;
                    }
                }
                // Pairs whose first attempt is most recent come first.
                string orderFields = "BeginTime desc";
                //  存储过程分页
                return _db.Database.ProcedurePager<ProTestuserGradeEntity>(strSql.ToString(), orderFields, pageIndex, pageSize);

            }
        }

    }
}
