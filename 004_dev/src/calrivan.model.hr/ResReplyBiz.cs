/*
 * Holds the data-access helpers behind forum posts, comments on courses and news, and the replies
 * attached to them, all read and written through EntityHrContainer. Every method opens its own
 * context, does its work and disposes it, so nothing is shared between calls and each write is
 * committed by that method's single SaveChanges. Replies point at their parent through ReplyCode
 * and ReplyCodeId, so CommentReply, GetResReplyPageList and GetResReplyList must use the same code
 * string to find each other's rows. Several writes also record an operation-log entry, looked up
 * from the caller's controller and action, before saving.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using calrivan.entity.hr;
using calrivan.control;
using calrivan.model.framework;
using calrivan.entity.framework;
using calrivan.tools;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
namespace calrivan.model.hr
{
    /// <summary>
    /// Stateless static class; callers need no instance and no particular call order, since each
    /// method stands alone.
    /// </summary>
    public class ResReplyBiz
    {

        #region 缴押查询
        /// <summary>
        /// 增加资源外链处理
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static OperateResult AddResReply(ResReply model)
        {
            // A freshly built OperateResult is returned untouched on success, so callers see its
            // default state unless an exception replaces it.
            var rslt = new OperateResult();
            try
            {
                using (var dbContext = new EntityHrContainer())
                {
                    dbContext.ResReply.Add(model);
                    dbContext.SaveChanges();
                }

            }
            catch (Exception ex)
            {
                // Any failure while adding or saving turns into an error result instead of
                // propagating.
                rslt = ex.ToOperateResult();
            }
            return rslt;
        }

        /// <summary>
        /// Loads one forum post by id and counts the view in the same call, so reading a post
        /// always writes to the database.
        /// </summary>
        public static ResForum GetForumModel(int ID)
        {
            using (var db = new EntityHrContainer())
            {
                var model = db.ResForum.Where(w => w.ForumId == ID).FirstOrDefault();
                // A post never viewed has a null LookCount and becomes 1; a post at 5 becomes 6.
                model.LookCount = model.LookCount.HasValue ? model.LookCount + 1 : 1;
                var se = db.Entry(model);
                // Marking the entry Modified makes SaveChanges issue an UPDATE for this row even
                // though it was already tracked from the query.
                se.State = EntityState.Modified;//第4種方式的關鍵
                // LookCount is flagged explicitly so the incremented view count is among the
                // columns written.
                se.Property(s => s.LookCount).IsModified = true;//第4種方式的關鍵      
                db.SaveChanges();
                // The returned entity already carries the new count, so callers can show it
                // without reloading.
                return model;
            }
        }

        /// <summary>
        /// 公用资源-论坛模块 类型为：Reply
        /// calrivan.entity.hr.ResplyType.Reply
        /// </summary>
        /// <param name="type"></param>
        /// <param name="codeId"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSite"></param>
        /// <returns></returns>
        public static PagedList<ResReply> GetForumList(string type, int codeId, int pageIndex = 0, int pageSite = 10)
        {
            using (var db = new EntityHrContainer())
            {
                // Selects replies of one kind (type) belonging to one parent (codeId); no ordering
                // is applied before paging.
                var list = db.ResReply.Where(w => w.ReplyCodeId == codeId && w.ReplyCode == type).ToPagedList(pageIndex, pageSite);
                return list;
            }
        }

        public static PagedList<ResForum> GetForumPageList(int ForumId, int pageIndex = 0, int pageSite = 10)
        {
            using (var db = new EntityHrContainer())
            {
               
                // Child posts point at their parent through ReturnID; the highest ForumId, which
                // is the newest, comes first.
                var result = db.ResForum.Where(w => w.ReturnID==ForumId).OrderByDescending(w => w.ForumId).ToPagedList(pageIndex, pageSite);
                return result;
            }
        }

        /// <summary>
        /// Gives the largest ReturnNumber among a post's children, e.g. children numbered 1, 2 and
        /// 3 give 3.
        /// </summary>
        public static int? GetForumPageList(int ForumId)
        {
            using (var db = new EntityHrContainer())
            {
               var Result = db.ResForum.Where(w => w.ReturnID == ForumId);
               // Without children the method answers 0 rather than null, so a caller can add 1 to
               // get the first number.
               if (Result.Count() == 0)
               {
                   return 0;
               }
               Result = db.ResForum.Where(w => w.ReturnID == ForumId).OrderByDescending(w => w.ReturnNumber);
               // Can still yield null if the top row's ReturnNumber column is null, which is why
               // the return type is int?.
               return Result.FirstOrDefault().ReturnNumber;

            }
        }
        #endregion


        #region 界面课程评论区添加评论

        //评论表
        /// <summary>
        /// 添加课件评论
        /// </summary>
        /// <param name="content"></param>
        /// <param name="id"></param>
        /// <param name="TypeCode"></param>
        /// <param name="userOperator"></param>
        /// <returns></returns>
        public  static ResComment CommentContent(string content, int id, string TypeCode, calrivan.model.framework.UserState userOperator)
        {
            // Stays null unless the insert succeeds; a null return is the only failure signal this
            // method gives.
            ResComment Model = null;
            try
            {
                using (var db = new EntityHrContainer())
                {
                    Model = new ResComment();
                    Model.CommentType = TypeCode;
                    Model.TrainId = Convert.ToInt32(id);
                    Model.CommentUserId = userOperator.User.UserId;
                    Model.CommentName = userOperator.User.RealName;
                    // Records the requesting client's address, read from the current web request.
                    Model.CommentIp = WebSite.GetIp;
                    Model.CommentTime = DateTime.Now;
                    Model.Content = content;
                    db.ResComment.Add(Model);
                    // The parent's comment count is updated before this comment is saved, through
                    // a separate call outside this context.
                    KJSBiz.UpDateCommentCount(id);
                    var permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    // Writes the "new ResComment" log entry; a missing permission mapping is
                    // logged with an empty permission code.
                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "新增ResComment信息：" + Model.CommentId, permission == null ? "" : permission.PermissionCode, Model.CommentId.ToString(), "ResComment", "");

                    db.SaveChanges();
                }
                
                return Model;
            }
            catch (Exception)
            {
                // Every exception, including a failed save, is swallowed and reported only as a
                // null result.
                Model = null;
               
            }
            return Model;
        }

       


        public static PagedList<ResComment> GetCourseList(string type, long trainId, int pageIndex = 0, int pageSite = 10)
        {
            using (var dbContext = new EntityHrContainer())
            {
                 // Builds raw SQL because ProcedurePager pages a SQL text rather than a LINQ
                 // query.
                 StringBuilder sb = new StringBuilder();
                sb.AppendLine("SELECT ResComment.* from ResComment ");
                // Doubling single quotes keeps type inside its literal, so O'Brien becomes
                // 'O''Brien'; null becomes an empty string, and trainId is numeric so it is
                // appended directly.
                sb.AppendLine("where CommentType='" + (type ?? "").Replace("'", "''") + "' and TrainId=" + trainId);
                // Passed to the pager as its sort clause: newest comments first.
                var orderBy = "CommentId desc";
                return dbContext.Database.ProcedurePager<ResComment>(sb.ToString(), orderBy, pageIndex, pageSite);
     
            }
        }
        #endregion


        #region 删除课程评论

        //评论表
        /// <summary>
        /// 删除评论
        /// </summary>
        /// <param name="id"></param>
        /// <param name="userOperator"></param>
        /// <returns></returns>
        public static OperateResult DeleteCommentById(int id, calrivan.model.framework.UserState userOperator)
        {
            // Reports failure through HasError and Message rather than exceptions.
            var result = new OperateResult();
            try
            {
                using (var db = new EntityHrContainer())
                {
                     var Model = db.ResComment.Find(id);
                     // A missing id returns an error result without touching the log or the
                     // database.
                     if (Model == null)
                     {
                         result.HasError = true;
                         result.Message = string.Format("未找到记录，或该记录已删除！");
                         return result;
                     }
                    db.ResComment.Remove(Model);

                    var permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    // The log entry is queued before SaveChanges, so it is written whether or not
                    // the delete later fails.
                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "删除信息：" + Model.CommentId, permission == null ? "" : permission.PermissionCode, Model.CommentId.ToString(), "ResComment", "");

                    db.SaveChanges();
                }

                
            }
            catch (Exception ex)
            {
                // Unlike CommentContent, failures keep their exception message for the caller.
                result.HasError = true;
                result.Message = ex.Message;
            }
            return result;
        }


        #endregion

        /// <summary>
        /// 获取课程置底评论数量
        /// </summary>
        /// <param name="commentType"></param>
        /// <param name="ID"></param>
        /// <returns></returns>
        public static int GetCommentCount(string commentType, long ID)
        {
            // Counts comments of one type on one item.
            using (var db = new EntityHrContainer())
            {
                // All matching rows are loaded into memory and then counted, so the cost grows
                // with the number of comments.
                var list = db.ResComment.Where(w => w.CommentType == commentType && w.TrainId == ID).ToList();
                if (list == null)
                {
                    return 0;
                }
                return list.Count;
            }
        }
        /// <summary>
        /// 删除评论的回复
        /// </summary>
        public static OperateResult DeleteReplyById(int id, UserState userOperator)
        {
            // This method has no try/catch: lookup, logging and save errors reach the caller as
            // exceptions, unlike DeleteCommentById.
            var result = new OperateResult();
            using (var db = new EntityHrContainer())
            {
                var model = db.ResReply.Find(id);
                if (model == null)
                {
                    result.HasError = true;
                    result.Message = "未找到记录，或该记录已删除！";
                    return result;
                }
                db.ResReply.Remove(model);
                var permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "删除信息：" + model.ReplyId, permission == null ? "" : permission.PermissionCode, model.ReplyId.ToString(), "ResReply", "");
                db.SaveChanges();
            }
            return result;
        }

        #region 课程交流区，评论对话

        /// <summary>
        /// 课程交流区，评论对话
        /// </summary>
        /// <param name="id"></param>
        /// <param name="content"></param>
        /// <param name="userOperator"></param>
        /// <returns></returns>
        public static OperateResult CommentReply(int id, string content, UserState userOperator)
        {

            var result = new OperateResult();
            try
            {
                using (var eFCGzCaseDB = new EntityHrContainer())
                {
                    ResReply model = new ResReply();
                    // Tagging the reply with the Comment code makes its ReplyCodeId a comment id;
                    // GetResReplyPageList and GetResReplyList find these rows only when called
                    // with that same code string.
                    model.ReplyCode = ResplyType.Comment.ToString();
                    // Convert.ToInt32 on an int returns the same value.
                    model.ReplyCodeId = Convert.ToInt32(id);
                    model.ReplyUserId = userOperator.User.UserId;
                    model.ReplyUserName = userOperator.User.RealName;
                    model.ReplyIp = WebSite.GetIp;
                    model.ReplyTime = DateTime.Now;
                    model.Content = content;

                    eFCGzCaseDB.ResReply.Add(model);
                    var permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    // Records a "new ResReply" log entry before the save commits.
                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "新增ResReply信息：" + model.ReplyId, permission == null ? "" : permission.PermissionCode, model.ReplyId.ToString(), "ResReply", "");

                    eFCGzCaseDB.SaveChanges();
                }

            }
            catch (Exception ex)
            {
                // Any failure, including a failed save, becomes an error result rather than an
                // exception.
                result = ex.ToOperateResult();
            }
            return result;

        }
       
     #endregion

        #region 查询评论回复列表
        /// <summary>
        /// 获取每页数据，有分页参数
        /// </summary>
        public static PagedList<ResReply> GetResReplyPageList(int CommentId, string ReplyCode, int pageIndex = 0, int pageSite = 10)
        {

            using (var eFCGzCaseDB = new EntityHrContainer())
            {
                // Newest replies first, one page at a time.
                var result
                = eFCGzCaseDB.ResReply.Where(w => w.ReplyCodeId == CommentId && w.ReplyCode == ReplyCode)
            .OrderByDescending(w => w.ReplyId)
            .ToPagedList(pageIndex, pageSite);
                return result;
            }
        }

        /// <summary>
        /// 无分页条件查询
        /// </summary>
        /// <returns></returns>
        public static List<ResReply> GetResReplyList(int CommentId, string ReplyCode)
        {

            using (var eFCGzCaseDB = new EntityHrContainer())
            {
                // Unlike the paged version, returns every reply oldest first, which suits showing
                // a whole thread in order.
                return eFCGzCaseDB.ResReply.Where(w => w.ReplyCodeId == CommentId && w.ReplyCode == ReplyCode).OrderBy(w => w.ReplyId).ToList();
            }
        }

        #endregion


        #region 查询评论回复列表
        /// <summary>
        /// 获取公开课评论列表
        /// </summary>
        public static PagedList<ResComment> GetCommentList(ICollection<SQLQuery> filter, int pageIndex = 0, int pageSize = 10)
        {
            // Merges news replies and course comments into one list shaped as ResComment, so one
            // pager and one set of filters serve both.
            using (var dbContext = new EntityHrContainer())
            {
                 StringBuilder sb = new StringBuilder();
                 //新闻评论与课程评论合并后再加查询条件
                 sb.AppendLine("SELECT * FROM (SELECT ResReply.ReplyId as CommentId, ResReply.Content ,ResReply.ReplyUserName as CommentName, ResReply.ReplyUserId as CommentUserId,");
                 // News rows reuse the comment columns: the news id becomes TrainId and the fixed
                 // label marks the source.
                 sb.AppendLine("ResReply.ReplyIp as CommentIp,ResReply.ReplyTime as CommentTime,CmsNews.NewId as TrainId ,'新闻评论' as CommentType,");
                 // For news rows Custom2 carries the article path and Custom3 its title; Custom1
                 // stays null.
                 sb.AppendLine("null as Custom1 , CmsNews.NewPath as Custom2, CmsNews.Title as Custom3 FROM  ResReply ");
                 // Only replies whose code equals the zero value of ResplyType, rendered by its
                 // ToString, are treated as news replies.
                 sb.AppendLine("JOIN CmsNews ON ResReply.ReplyCodeId=CmsNews.NewId AND ResReply.ReplyCode='" + default(ResplyType) + "'");
                 sb.AppendLine("UNION ALL");
                 sb.AppendLine("SELECT CommentId, Content, CommentName, CommentUserId, CommentIp, CommentTime, ResComment.TrainId, ");
                 // Known comment types become display labels; a type not listed here comes out as
                 // NULL.
                 sb.AppendLine("Case CommentType when  'Comment' then '评论' when 'Question' then '提问' when 'LessonComment' then '公开课件评论' when 'LessonQuiz' then '公开课件提问' end as CommentType,");
                 // The left join keeps comments whose TrainId has no ProTrain row, with a null
                 // Custom1; the outer alias c lets filters refer to the merged column names.
                 sb.AppendLine(" Custom2, Custom3,ProTrain.TrainName as Custom1 from ResComment left join ProTrain on ProTrain.TrainId=ResComment.TrainId) c ");
                // A null filter returns every merged row.
                if (filter != null)
                {
                    bool flag = true;
                    // 添加查询条件
                    foreach (var s in filter)
                    {
                        // The first condition opens a WHERE and later ones join with AND, e.g.
                        // filters A and B give "where A and B"; each SQLQuery's text is inserted
                        // as is.
                        if (flag)
                            sb.AppendLine(" where ").Append(s.ToString());
                        else
                            sb.AppendLine(" and ").Append(s.ToString());
                        flag = false;
                    }
                }
                // Sorts by CommentId, which holds ReplyId values for news rows and CommentId
                // values for comment rows.
                var orderBy = "CommentId desc";
                return dbContext.Database.ProcedurePager<ResComment>(sb.ToString(), orderBy, pageIndex, pageSize);
                
            }
        }

        #endregion
        #region  置顶问题
        /// <summary>
        /// 置顶问题
        /// </summary>
        /// <param name="forumId"></param>
        /// <param name="replyid"></param>
        /// <returns></returns>
        public static OperateResult SetGoodReply(int forumId,int replyid)
        {
            // Lets a forum thread have one best answer, marked by writing a remark on the chosen
            // reply.
            OperateResult result = new OperateResult();
            try
            {
                using (var dbContext = new EntityHrContainer())
                {
                    // Any Forum-type reply on this thread with a non-null Remaark, whatever its
                    // text, counts as an existing best answer.
                    var resComment = dbContext.ResReply.Where(w => w.ReplyCodeId == forumId && w.ReplyCode == ResplyType.Forum.ToString() && w.Remaark !=null).FirstOrDefault();
                    if (resComment != null)
                    {
                        result.HasError = true;
                        result.Message = "已存在最佳答案，只能设置一个！";
                        return result;
                    }
                    // The reply to mark is loaded by its own id; the thread id only drives the
                    // check above.
                    resComment = dbContext.ResReply.Find(replyid);
                    resComment.Remaark = "最佳答案";
                    var se = dbContext.Entry(resComment);
                    se.State = EntityState.Modified;//第4種方式的關鍵
                    // Only the remark is flagged, so the update carries the best-answer mark set
                    // just above.
                    se.Property(s => s.Remaark).IsModified = true;//第4種方式的關鍵      

                    dbContext.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // Lookup and save failures come back as an error result rather than an exception.
                result = ex.ToOperateResult();
            }
            return result;
        }
        #endregion
    }

}
