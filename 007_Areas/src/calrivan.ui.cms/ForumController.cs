/*
 * Serves the forum pages: it lists forums and shows one forum with its paged replies, rendering
 * partial views for AJAX or POST refreshes. It also exposes JSON actions that delete a forum with
 * its replies, delete a single reply and recount the forum's replies, or mark a reply as good.
 * Listing and reply paging go through ResForumBiz and marking goes through ResReplyBiz, while both
 * deletions work directly on an EntityHrContainer. Every JSON action turns a thrown exception into
 * an OperateResult rather than letting it escape.
 */
using calrivan.control;
using calrivan.entity.hr;
using calrivan.model.framework;
using calrivan.model.hr;
using calrivan.tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Mvc;
using calrivan.entity.framework;

namespace calrivan.ui.cms
{
    public class ForumController : BaseController
    {
        //
        // GET: /Forum/

        public ActionResult Index(int pageIndex = 1)
        {
            // Filter, sort and search values are read from posted form fields rather than the
            // query string, and the page size is fixed at 10.
            string choose = GetRequestFormValue("hidChoose");
            string orderby = GetRequestFormValue("hidOrderBy");
            string search = GetRequestFormValue("txtSearchKey");
            PagedList<ResForum> forums = ResForumBiz.GetForumList(this.UserState, "0", choose, orderby, search, pageIndex, 10);
            // AJAX searches get only the results partial, so the page can swap the list in place.
            if (Request.IsAjaxRequest())
            {
                return PartialView("_IndexSearchPost", forums);
            }
            return View(forums);
        }

        //
        // GET: /Forum/LookForum/5

        public ActionResult LookForum(int id, int pageIndex = 1)
        {
            var forum = ResForumBiz.GetForum(id);
            ViewBag.Reply = ResForumBiz.GetResReplyPageList(id, pageIndex, 10);
            ViewBag.ID = forum.ForumId;

            // A POST, used for paging replies, returns only the reply list partial; the forum
            // itself is loaded either way.
            if (Request.HttpMethod == "POST")
            {
                return PartialView("_ReplySearchPost", ViewBag.Reply);
            }
            return View(forum);

        }

        [UserRight(CheckRight=true)]
        public JsonResult DelForum(int id)
        {
            var result = new OperateResult();
            try
            {
                using (EntityHrContainer en = new EntityHrContainer())
                {
                    var model = en.ResForum.Find(id);
                    if (model != null)
                    {
                        en.ResForum.Remove(model);
                        // Replies belong to a forum when their ReplyCode is the Forum type name
                        // and their ReplyCodeId equals the forum id. They are removed in the same
                        // context, so the single SaveChanges below deletes the forum and its
                        // replies together.
                        var relist = en.ResReply.Where(w => w.ReplyCode == ResplyType.Forum.ToString() && w.ReplyCodeId == model.ForumId).ToList();
                        if (relist != null)
                        {
                            foreach (var reinfo in relist)
                            {
                                en.ResReply.Remove(reinfo);
                            }
                        }
                        en.SaveChanges();
                    }
                }

            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }

            return Json(result);
        }

        [UserRight(CheckRight = true)]
        public JsonResult DelReply(int id)
        {
            var result = new OperateResult();
            try
            {
                using (EntityHrContainer en = new EntityHrContainer())
                {
                    var model = en.ResReply.Find(id);
                    if (model != null)
                    {
                        var forum = en.ResForum.Find(model.ReplyCodeId);
                        en.ResReply.Remove(model);
                        // The reply must be saved away before recounting, because the Count query
                        // runs against the database. Without this save the deleted reply would
                        // still be counted, so a forum with 4 replies would stay at 4 instead of
                        // becoming 3.
                        en.SaveChanges();
                        if (forum != null)
                        {
                            var entityForum = en.Entry(forum);
                            entityForum.State = System.Data.Entity.EntityState.Modified;
                            forum.ReplyCount = en.ResReply.Where(w => w.ReplyCode == "Forum" && w.ReplyCodeId == forum.ForumId).Count();
                        }
                        en.SaveChanges();
                    }
                }

            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }

            return Json(result);
        }

        [UserRight(CheckRight=false)]
        public JsonResult SetGoodReply(int forumId, int replyid)
        {
            var result = new OperateResult();
            try
            {
                result = ResReplyBiz.SetGoodReply(forumId, replyid);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }

            return Json(result);
        }

    }
}
