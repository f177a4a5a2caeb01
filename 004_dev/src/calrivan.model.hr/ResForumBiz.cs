/*
 * Static data-access helpers for forum posts and their replies. Each method opens its own
 * EntityHrContainer context and disposes it before returning, so no state is shared between calls.
 * Posting, view and reply counters, and reports write to ResForum or ResReply. The listing methods
 * read top-level posts (ReturnID 0), and the replies linked to a post through ReplyCode "Forum"
 * and ReplyCodeId. GetGoodReply builds an HTML snippet that summarizes a post from its marked
 * reply, its newest reply or its own content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calrivan.entity.hr;
using calrivan.control;
using calrivan.tools;
using calrivan.model.framework;
using calrivan.model.hr;
using System.Linq.Expressions;
using System.Web.Mvc;

namespace calrivan.model.hr
{
    /// <summary>
    /// 论坛帖子
    /// </summary>
    public class ResForumBiz
    {
        /// <summary>
        /// 发帖
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static OperateResult AddForum(ResForum model)
        {
            // The default-constructed result is returned on success; any exception thrown while
            // adding or saving is converted through ToOperateResult instead of reaching the
            // caller.
            OperateResult result = new OperateResult();
            try
            {
                using (EntityHrContainer context = new EntityHrContainer())
                {
                    context.ResForum.Add(model);
                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }
        /// <summary>
        /// 根据编号获取帖子
        /// </summary>
        /// <param name="id"></param>
        public static ResForum GetForum(int id)
        {
            using (EntityHrContainer context = new EntityHrContainer())
            {
                
                // Find looks the post up by primary key and yields null when no post has that key.
                return context.ResForum.Find(id);

            }
        }
        /// <summary>
        /// 增加浏览次数
        /// </summary>
        public static ResForum UpForumLookCount(int ID)
        {
            using (EntityHrContainer context = new EntityHrContainer())
            {
                // When no post matches the id, nothing is saved and null is returned.
                var forum = context.ResForum.Where(w => w.ForumId == ID).FirstOrDefault();
                if (forum != null)
                {
                    // A null count counts as zero, so the first view stores 1; a count of 4
                    // becomes 5.
                    forum.LookCount = forum.LookCount == null ? 1 : forum.LookCount + 1;
                    // Marking the entry Modified makes SaveChanges write an update for the loaded
                    // post.
                    var s = context.Entry(forum);
                    s.State = System.Data.Entity.EntityState.Modified;
                    s.Property(a => a.LookCount).IsModified = true;
                    context.SaveChanges();//进行更新
                }
                return forum;
            }
        }
        /// <summary>
        /// 回复增加数量
        /// </summary>
        public static ResForum UpForumReplyCount(int ID)
        {
            using (EntityHrContainer context = new EntityHrContainer())
            {
                var forum = context.ResForum.Where(w => w.ForumId == ID).FirstOrDefault();
                // Same null-as-zero increment as the view count, applied to ReplyCount; this
                // method expects the id to match an existing post.
                forum.ReplyCount = forum.ReplyCount == null ? 1 : forum.ReplyCount + 1;
                var s = context.Entry(forum);
                s.State = System.Data.Entity.EntityState.Modified;
                s.Property(a => a.ReplyCount).IsModified = true;
                context.SaveChanges();//进行更新
                return forum;
            }
        }
        /// <summary>
        /// 帖子举报
        /// </summary>
        /// <param name="code"></param>
        /// <param name="id"></param>
        /// <param name="centent"></param>
        /// <returns></returns>
        public static OperateResult AddReport(string code, int id, string centent)
        {
            OperateResult result = new OperateResult()
            {
            };
            using (EntityHrContainer context = new EntityHrContainer())
            {
                // id is already an int, so this conversion leaves the value unchanged.
                var ids = Convert.ToInt32(id);
                // code picks the table: "Reply" updates a ResReply row and "Forum" a ResForum row;
                // any other value changes nothing, though SaveChanges still runs.
                if (code == "Reply")
                {
                    var reply = context.ResReply.Find(ids);
                    // Report texts build up as a comma-joined string and are skipped when already
                    // present as a substring: null plus "spam" gives ",spam", then "abuse" gives
                    // ",spam,abuse", and a later "spa" is skipped.
                    if (reply.Accusation == null || !reply.Accusation.Contains(centent))
                    {
                        reply.Accusation = reply.Accusation + "," + centent;
                    }
                    var s = context.Entry(reply);
                    s.State = System.Data.Entity.EntityState.Modified;
                    s.Property(a => a.Accusation).IsModified = true;
                }
                else if (code == "Forum")
                {
                    var form = context.ResForum.Find(ids);
                    if (form.Accusation == null || !form.Accusation.Contains(centent))
                    {
                        form.Accusation = form.Accusation + "," + centent;
                    }
                    var s = context.Entry(form);
                    s.State = System.Data.Entity.EntityState.Modified;
                    s.Property(a => a.Accusation).IsModified = true;
                }
                context.SaveChanges();//进行更新
            }


            // The result is returned as constructed whatever branch ran.
            return result;
        }
        /// <summary>
        /// 获取帖子列表
        /// </summary>
        /// <param name="id"></param>
        /// <param name="lableCode"></param>
        /// <param name="orderBy"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSite"></param>
        /// <returns></returns>
        public static PagedList<ResForum> GetForumList(UserState userOperator,string id = "0", string lableCode = "", string orderBy = "", string centent = "", int pageIndex = 0, int pageSite = 10)
        {
            using (EntityHrContainer context = new EntityHrContainer())
            {
                List<ResForum> forum = new List<ResForum>(); 
                // Convert.ToInt32 turns a null string into 0, so a null or "0" id lists every
                // top-level post; any other number keeps only posts whose PostId equals it.
                int ID = Convert.ToInt32(id);
                if (ID == 0 || id == null)
                {
                    // The query runs here, so the label, subject and ordering steps below all work
                    // on the in-memory list.
                    forum = context.ResForum.Where(w => w.ReturnID == 0).ToList();
                }
                else
                {
                    forum = context.ResForum.Where(w => w.ReturnID == 0 && w.PostId == ID).ToList();
                }
                if (!string.IsNullOrEmpty(lableCode))
                {
                    forum = forum.Where(w => w.LabelCode == lableCode).ToList();
                }
                if (!string.IsNullOrEmpty(centent))
                {
                    // String.Contains on the in-memory list is ordinal and case-sensitive, so
                    // "Pay" does not match "payroll".
                    forum = forum.Where(w => w.Subject.Contains(centent)).ToList();
                }
                if (!string.IsNullOrEmpty(orderBy))
                {
                    // orderBy is compared after ToLower, so "HOT" and "hot" behave alike; an
                    // unrecognized value leaves the list in the order it was loaded, without the
                    // ForumId sort.
                    if (orderBy.ToLower() == "hot")   //及时论坛最热帖
                    {
                        forum = forum.OrderByDescending(w => w.ReplyCount).ToList();
                    }
                    else if (orderBy.ToLower() == "new")//已有最佳答案的帖子
                    {
                        List<ResForum> forum1 = new List<ResForum>();
                        // "new" keeps only posts that have a Forum reply whose Remaark is "最佳答案",
                        // in the order those replies come back, and adds a post once for each such
                        // reply.
                        var replys = context.ResReply.Where(p => p.ReplyCode == "Forum" && p.Remaark == "最佳答案").ToList();
                        foreach (var item in replys)
                        {
                            var b = forum.Where(p => p.ForumId == item.ReplyCodeId).FirstOrDefault();
                            if (b != null)
                            {
                                forum1.Add(b);
                            }
                        }
                        forum = forum1;
                    }
                    else if (orderBy.ToLower() == "datetime") //按照发帖时间排序
                    {
                        forum = forum.OrderByDescending(w => w.PostTime).ToList();
                    }
                    else if (orderBy.ToLower() == "userid") //当前用户的帖子
                    {
                        // "userid" filters rather than sorts, to posts by the current user; this
                        // is the only place userOperator is read.
                        forum = forum.Where(w => w.PostId == userOperator.User.UserId).ToList();
                    }
                    else if (orderBy.ToLower() == "look") //按照浏览量排序
                    {
                        forum = forum.OrderByDescending(w => w.LookCount).ToList();
                    }
                    else if (orderBy.ToLower() == "accusation") //按照举报排序
                    {
                        // Accusation is text, so this sorts the comma-joined report strings in
                        // descending text order rather than by how many reports a post has; posts
                        // with null Accusation come last.
                        forum = forum.OrderByDescending(w => w.Accusation).ToList();
                    }

                }
                else
                {
                    // With no orderBy, the highest ForumId comes first.
                    forum = forum.OrderByDescending(w => w.ForumId).ToList();
                }
                // pageIndex and pageSite are passed straight to ToPagedList.
                return forum.ToPagedList(pageIndex, pageSite);
            }
        }
        /// <summary>
        /// 获取相应列表
        /// </summary>
        /// <param name="ForumId"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSite"></param>
        /// <returns></returns>
        public static PagedList<ResReply> GetResReplyPageList(int ForumId, int pageIndex = 0, int pageSite = 10)
        {
            using (EntityHrContainer context = new EntityHrContainer())
            {
                // Replies with a Remaark come first, then replies with any report, then the newest
                // by ReplyTime; sorting and paging are composed on the query before ToPagedList
                // runs.
                var reply = context.ResReply.Where(w => w.ReplyCodeId == ForumId && w.ReplyCode == ResplyType.Forum.ToString()).OrderByDescending(w => w.Remaark != null).ThenByDescending(w => w.Accusation != null).ThenByDescending(w => w.ReplyTime).ToPagedList(pageIndex, pageSite);
                return reply;


            }
        }
        /// <summary>
        /// 获取用户相应的数量
        /// </summary>
        /// <param name="UserId"></param>
        /// <returns></returns>
        public static int GetResReplyCount(int UserId)
        {
            using (EntityHrContainer context = new EntityHrContainer())
            {
                // Counts this user's replies of every ReplyCode, not only forum replies.
                var reply = context.ResReply.Where(w => w.ReplyUserId == UserId).Count();
                return reply;
            }
        }
        /// <summary>
        /// 获取当前论坛用户发帖数量
        /// </summary>
        /// <param name="UserId"></param>
        /// <returns></returns>
        public static int GetResForumCount(int UserId)
        {
            using (EntityHrContainer context = new EntityHrContainer())
            {
                var Count = context.ResForum.Where(w => w.PostId == UserId).Count();
                return Count;
            }
        }

        public static string GetGoodReply(int id)
        {
            using (EntityHrContainer context = new EntityHrContainer())
            {
                // Matches replies to this post by ReplyCodeId and by the enum name of
                // ResplyType.Forum, the same filter the reply page list uses.
                var reply = context.ResReply.Where(w => w.ReplyCodeId == id && w.ReplyCode == ResplyType.Forum.ToString()).ToList();
                string comment = string.Empty;
                if (reply != null && reply.Count > 0)
                {
                    // A reply with any Remaark wins; otherwise the reply with the latest ReplyTime
                    // is shown.
                    var result = reply.Where(w => w.Remaark != null).FirstOrDefault();
                    if (result != null)
                    {
                        comment = result.Content;
                    }
                    else
                    {
                        comment = reply.OrderByDescending(w => w.ReplyTime).FirstOrDefault().Content;
                    }
                    // The text passes through Stringformat(150) and HtmlEncode before being
                    // wrapped, so only the fixed markup is emitted as raw HTML.
                    comment = "<i class='iconfont iconA'><img src='/Content/images/yuan.png'></i><a style='padding-left:5px;'>" + System.Web.HttpUtility.HtmlEncode(comment.Stringformat(150)) + "</a>";
                }
                else
                {
                    // When the post has no forum replies, the post's own Content is shown, without
                    // the icon.
                    comment = "<a style='padding-left:5px;'>" + System.Web.HttpUtility.HtmlEncode(context.ResForum.Find(id).Content.Stringformat(150)) + "</a>";
                }
                return comment;
            }
        }
    }
}
