/*
 * Manages per-session course study records (ProTrainGradeDetail) and per-lesson notes (HgNote).
 * Study records can be listed page by page, fetched by id, inserted as given or deleted. They can
 * also be saved from the player: OpeateProTrainGradeDetail inserts or updates one session, then
 * recomputes the attendance count and total hours on the parent ProTrainGrade row. Notes are
 * listed for one user and lesson, listed for admins with lesson and login names, added and
 * deleted. Each method opens its own EntityHrContainer, and the writing methods log the operation
 * with the permission cached for the caller's controller and action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using calrivan.control;
using calrivan.entity.hr;
using calrivan.model.framework;
using calrivan.tools;
using calrivan.entity.framework;
using System.Data.SqlClient;
using calrivan.entity.hr.ViewEntity;

namespace calrivan.model.hr
{
    public class ProTrainDetailBiz
    {
        #region 根据条件查询学员详情
        /// <summary>
        /// 根据条件查询学员详情
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public static PagedList<ProTrainGradeDetail> GetProTrainGradeDetailViewByPaging(ICollection<SQLQuery> filter,
           int pageIndex, int pageSize = 10)
        {
            using (var context = new EntityHrContainer())
            {
                StringBuilder sbSql = new StringBuilder();
                // Reads ProTrainGradeDetail with no joins; a null or empty filter returns all
                // rows, otherwise the first condition gets WHERE and the rest AND.
                sbSql.AppendLine("SELECT * from ProTrainGradeDetail ");              

                #region 分组合并查询条件

                if (filter != null)
                {
                    bool isfirst = true;
                    foreach (var sqlQuery in filter)
                    {
                        if (isfirst)
                            sbSql.Append(" WHERE ").Append(sqlQuery.ToString());
                        else
                            sbSql.Append(" AND ").Append(sqlQuery.ToString());
                        isfirst = false;
                    }
                }
                #endregion
                // Newest CreateTime first, passed to the pager as the sort rather than written
                // into the SQL.
                var order = "CreateTime desc";

                return context.Database.ProcedurePager<ProTrainGradeDetail>(sbSql.ToString(), order, pageIndex, pageSize);
            }
        }
        /// <summary>
        /// 根据ID查询学员
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static ProTrainGradeDetail GetProTrainGradeDetailById(int id)
        {
            using (EntityHrContainer context = new EntityHrContainer())
            {
                // Find looks up by primary key and returns null when no row has that id.
                return context.ProTrainGradeDetail.Find(id);
            }
        }
        #endregion

        #region 后台添加课程学习记录
        /// <summary>
        /// 后台添加课程学习记录
        /// </summary>
        /// <param name="proTrainGradeDetail"></param>
        /// <param name="userOperator"></param>
        /// <returns></returns>
        public static OperateResult OpeateProTrainInsertGradeDetail(ProTrainGradeDetail proTrainGradeDetail, UserState userOperator)
        {
            var result = new OperateResult();
            try
            {
                using (EntityHrContainer context = new EntityHrContainer())
                {
                    // The record is inserted exactly as passed in; unlike
                    // OpeateProTrainGradeDetail, no BeginTime is set and the parent ProTrainGrade
                    // totals are not recalculated.
                    context.ProTrainGradeDetail.Add(proTrainGradeDetail);
                    context.SaveChanges();
                }
                // Logging runs after SaveChanges and after the context is disposed, so the logged
                // Id is the value the record holds after the save.
                HgPermission actionpermission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "编辑ProTrainGradeDetail信息：" + proTrainGradeDetail.Id, actionpermission == null ? "" : actionpermission.PermissionCode, proTrainGradeDetail.Id.ToString(), "ProTrainGradeDetail", "");
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                // Only validation failures become an error result; any other exception, including
                // one from a null userOperator, propagates to the caller.
                result.HasError = true;
                result.Message = ex.Message;
                return result;
            }
            return result;
        }
        #endregion


        #region 添加修改课程学习记录
        /// <summary>
        /// 添加修改课程学习记录
        /// </summary>
        /// <param name="proTrainGradeDetail"></param>
        /// <param name="userOperator"></param>
        /// <returns></returns>
        public static OperateResult OpeateProTrainGradeDetail(ProTrainGradeDetail proTrainGradeDetail, long StatusCode, UserState userOperator)
        {
            var result = new OperateResult();
            try
            {
                using (EntityHrContainer context = new EntityHrContainer())
                {
                    // Id 0 means a new session, which is stamped with the start time and inserted
                    // through the context; any other Id updates an existing session.
                    if (proTrainGradeDetail.Id == 0)
                    {
                        proTrainGradeDetail.BeginTime = DateTime.Now;
                        context.ProTrainGradeDetail.Add(proTrainGradeDetail);
                        context.SaveChanges();
                    }
                    else
                    {
                        // EndTime and IsOnline are set on the passed object itself, so the caller
                        // sees these values after the call.
                        proTrainGradeDetail.EndTime = DateTime.Now;
                        proTrainGradeDetail.IsOnline = "Y";
                        //用sql语句保存
                        var sql = @" UPDATE PROTRAINGRADEDETAIL SET ATTENDHOUR=@ATTENDHOUR,ISONLINE=@ISONLINE,CURRENTPOINT=@CURRENTPOINT,ENDTIME=@ENDTIME WHERE ID=@ID";
                        // Only AttendHour, IsOnline, CurrentPoint and EndTime are written. Other
                        // stored columns keep their values whatever the passed object holds, and
                        // the context does not track this entity.
                        var param = new SqlParameter[]{
                            new SqlParameter("@ID",proTrainGradeDetail.Id),
                            new SqlParameter("@ENDTIME",proTrainGradeDetail.EndTime),
                            new SqlParameter("@CURRENTPOINT",proTrainGradeDetail.CurrentPoint),
                            new SqlParameter("@ISONLINE",proTrainGradeDetail.IsOnline),
                            new SqlParameter("@ATTENDHOUR",proTrainGradeDetail.AttendHour)
                        };
                        context.Database.ExecuteSqlCommand(sql, param);
                    }
                    // Runs after the detail insert or update, so the count and sum include this
                    // session. For example, if TrainGradeId 9 has sessions of 2 and 3 hours,
                    // ProTrainGrade 9 ends with AttendTimes 2 and AttendHour 5.
                    var sql2 = new StringBuilder();
                    sql2.AppendLine("UPDATE ProTrainGrade SET AttendTimes=(SELECT COUNT(*) FROM ProTrainGradeDetail WHERE ProTrainGradeDetail.TrainGradeId=ProTrainGrade.TrainGradeId),LessonUpdateTime=@updateTime ,AttendHour=(SELECT SUM(AttendHour) FROM ProTrainGradeDetail WHERE ProTrainGradeDetail.TrainGradeId=ProTrainGrade.TrainGradeId) ");
                    //关闭视频时修改activetrainType的状态为complete
                    if (StatusCode == 1)
                    {
                        // This date and @updateTime are date-only yyyy-MM-dd strings, so the time
                        // of day is not stored.
                        sql2.AppendFormat(", GradeStatusCode='complete',EndTime='{0}'", DateTime.Now.ToString("yyyy-MM-dd"));
                    }
                    // The WHERE is appended after the optional status columns so it always ends
                    // the statement.
                    sql2.AppendLine(" WHERE  TrainGradeId=@TrainGradeId");
                    var prarms2 = new SqlParameter[]{
                            new SqlParameter("@TrainGradeId",proTrainGradeDetail.TrainGradeId),
                            new SqlParameter("@updateTime",DateTime.Now.ToString("yyyy-MM-dd"))
                        };
                    context.Database.ExecuteSqlCommand(sql2.ToString(), prarms2);

                    // For an inserted session this is the Id held after SaveChanges; passing it
                    // back in later calls selects the update branch.
                    result.MapData.Add("TrainGradeDetailId", proTrainGradeDetail.Id);
                }
                HgPermission actionpermission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "编辑ProTrainGradeDetail信息：" + proTrainGradeDetail.Id, actionpermission == null ? "" : actionpermission.PermissionCode, proTrainGradeDetail.Id.ToString(), "ProTrainGradeDetail", "");
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                result.HasError = true;
                result.Message = ex.Message;
                return result;
            }
            return result;
        }

        /// <summary>
        /// 后台删除学习集合
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static OperateResult DelProTrainGradeDetailById(int id, UserState userOperator)
        {
            var result = new OperateResult();
            try
            {
                using (EntityHrContainer context = new EntityHrContainer())
                {
                    // A missing id is reported as an error result rather than an exception; the
                    // early return still disposes the context.
                    ProTrainGradeDetail dl = context.ProTrainGradeDetail.Find(id);
                    if (dl == null)
                    {
                        result.HasError = true;
                        result.Message = string.Format("未找到记录，或该记录已删除！");
                        return result;
                    }
                    context.ProTrainGradeDetail.Remove(dl);
                    HgPermission actionpermission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "删除信息：" + dl.Id, actionpermission == null ? "" : actionpermission.PermissionCode, dl.Id.ToString(), "ProTrainGradeDetail", "");
                    // The row is removed only by this SaveChanges; any exception here or above is
                    // caught and its message returned in the result.
                    context.SaveChanges();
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


        #region  HgNote 视频学习笔记添加和删除
        /// <summary>
        /// 查询笔记
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static List<HgNote> GetNoteList(int id, UserState state)
        {
            using (EntityHrContainer context = new EntityHrContainer())
            {
                // Returns only the calling user's notes for this lesson; state and state.User are
                // dereferenced and must be non-null.
                return context.HgNote.Where(p => p.LessionId == id && p.MemberId == state.User.UserId).ToList();
            }
        }
        public static PagedList<NoteEntity> GetAllNoteList(ICollection<SQLQuery> filter,
        int pageIndex, int pageSize = 10)
        {
            using (var context = new EntityHrContainer())
            {
                StringBuilder sbSql = new StringBuilder();
                // Left joins keep notes whose lesson or user row is missing, with LessonName or
                // LoginName then null.
                sbSql.AppendLine("select Id,NoteContent,LessonName ,LoginName  from HgNote left join ResLesson on HgNote.LessionId=ResLesson.LessonId");
                sbSql.AppendLine(" left join HgUser on HgNote.MemberId=HgUser.UserId");
                #region 分组合并查询条件

                if (filter != null)
                {
                    bool isfirst = true;
                    foreach (var sqlQuery in filter)
                    {
                        // AppendLine puts a line break after the keyword, which SQL reads as
                        // whitespace; the first condition gets where and the rest and.
                        if (isfirst)
                            sbSql.AppendLine(" where ").Append(sqlQuery.ToString());
                        else
                            sbSql.AppendLine(" and ").Append(sqlQuery.ToString());
                        isfirst = false;
                    }
                }
                #endregion
                var order = "Id desc";

                return context.Database.ProcedurePager<NoteEntity>(sbSql.ToString(), order, pageIndex, pageSize);
            }
        }
        //删除笔记
        public static OperateResult DeleteNoteById(int id, UserState userOperator)
        {
            var result = new OperateResult();
            try
            {
                using (EntityHrContainer context = new EntityHrContainer())
                {
                    // A missing id is handled the same way as in DelProTrainGradeDetailById, and
                    // any exception is caught and its message returned in the result.
                    HgNote dl = context.HgNote.Find(id);
                    if (dl == null)
                    {
                        result.HasError = true;
                        result.Message = string.Format("未找到记录，或该记录已删除！");
                        return result;
                    }
                    context.HgNote.Remove(dl);
                    HgPermission actionpermission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "删除信息：" + dl.Id, actionpermission == null ? "" : actionpermission.PermissionCode, dl.Id.ToString(), "HgNote", "");
                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                result.HasError = true;
                result.Message = ex.Message;
            }
            return result;
        }
        //添加笔记
        public static HgNote EditNote(string content, int lessionId, string playtime, UserState userOperator)
        {
            HgNote note = null;
            try
            {
                using (EntityHrContainer context = new EntityHrContainer())
                {
                    // Always creates a new note; no existing note is looked up or changed. The
                    // play time is stored twice, in PlayTime and in NoteCustomer1.
                    note = new HgNote();
                    note.MemberId = userOperator.User.UserId;
                    note.LessionId = lessionId;
                    note.NoteContent = content;
                    note.PlayTime = playtime;
                    note.NoteCustomer1 = playtime;
                    context.HgNote.Add(note);
                    HgPermission actionpermission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "新增hgNote信息：" + note.Id, actionpermission == null ? "" : actionpermission.PermissionCode, note.Id.ToString(), "HgNote", "");
                    context.SaveChanges();
                }
            }
            catch (Exception)
            {
                // Any failure, including one from the log call or SaveChanges, returns null
                // instead of the note, so callers check for null rather than read an error
                // message.
                note = null;
            }
            return note;
        }
        #endregion
    }
}
