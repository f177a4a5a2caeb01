/*
 * Serves the Q&A forum pages and actions: a thread list, a blank editor, a thread view with paged
 * replies, and JSON endpoints for posting a thread, replying, reporting and marking a good reply.
 * Each action reads query or form values, hands them to ResForumBiz, ResReplyBiz or SysSettingBiz,
 * and returns a full view, a partial view for AJAX requests, or JSON. Every action carries
 * UserRight with CheckRight set to false. Threads and replies take the author's id and name from
 * UserState.User and the client address from WebSite.GetIp.
 */
using calrivan.biz.fwk;
using calrivan.control;
using calrivan.entity.framework;
using calrivan.entity.hr;
using calrivan.model.framework;
using calrivan.model.hr;
using calrivan.tools;
using System;
using System.Web;
using System.Web.Mvc;
namespace calrivan.ui.framework.Controllers.framework
{
    public class QAController : BaseController
    {
        /// <summary>
        ///     帖子列表查询页面
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSite"></param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public ActionResult Forum(int pageIndex = 1, int pageSite = 10)
        {
            // The category id comes from the query string, while the order, search text and label
            // come from the posted form, so paging posts keep the id in the URL.
            string id = Request.QueryString["id"];
            string look = GetRequestFormValue("MyOrder");
            string inputText = GetRequestFormValue("centent");
            string labelCode = GetRequestFormValue("LabelCode");
            ViewBag.SysSettings = SysSettingBiz.GetSysSettingByGroup("EbcForum");

            //热门帖子列表

            ViewBag.HotForum = ResForumBiz.GetForumList(UserState, "0", "", "look", "",1,10);

            // The hot list above is a fixed first page of 10 with id "0" ordered by "look"; this
            // call applies the caller's filters and paging.
            var PageList = ResForumBiz.GetForumList(UserState, id, labelCode, look, inputText, pageIndex, pageSite);
            // AJAX paging or filtering gets only the _forumList partial built from the same page
            // list, while a normal request renders the full page, which also has HotForum and
            // SysSettings.
            if (Request.IsAjaxRequest())
            {
                return PartialView("_forumList", PageList);
            }
            return View(PageList);
        }

        /// <summary>
        ///     编辑贴子
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public ActionResult EditForum()
        {
            ViewBag.SysSettings = SysSettingBiz.GetSysSettingByGroup("EbcForum");
            return View(new ResForum());
        }

        /// <summary>
        ///     浏览贴子
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public ActionResult LookForum(int pageIndex = 1, int pageSite = 10)
        {
            var result = new ResForum();
            string id = Request.QueryString["id"];
            // On a POST the form id replaces the query id, so AJAX reply paging can send the id in
            // the form body.
            if (Request.HttpMethod == "POST")
            {
                id = Request.Form["id"];
            }
            if (!string.IsNullOrEmpty(id))
            {
                // UpForumLookCount receives the numeric id and returns the thread or null.
                // Convert.ToInt32 throws a FormatException on non-numeric text.
                result = ResForumBiz.UpForumLookCount(Convert.ToInt32(id));
                if (result != null)
                {
                    ViewBag.ID = result.ForumId;
                    ViewBag.PostId = result.PostId;

                    ViewBag.replyCount = result.ReplyCount;

                    ViewBag.ForumList = ResForumBiz.GetResReplyPageList(result.ForumId, pageIndex, pageSite);

                    // AJAX paging returns only the reply-list partial for the requested page
                    // instead of the whole thread view.
                    if (Request.IsAjaxRequest()) {
                        return PartialView("_lookForumList", ViewBag.ForumList);
                    }
                }
                else
                {
                    // A thread that cannot be found is shown as a placeholder with ForumId -1 and
                    // a "thread no longer exists" message.
                    result = new ResForum
                    {
                        ForumId = -1,
                        Subject = "该贴子已经不存在！",
                        Content = "该贴子已经不存在，请关闭此页面，预览其他帖子！"
                    };
                }
            }
            else
            {
                // A missing id produces the same -1 placeholder as a thread that was not found.
                result.ForumId = -1;
                result.Subject = "该贴子已经不存在！";
                result.Content = "该贴子已经不存在，请关闭此页面，预览其他帖子！";
            }
            return View(result);
        }

        /// <summary>
        ///     发帖
        /// </summary>
        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult PostForum()
        {
            var result = new OperateResult();
            string subject = Request.Form["Subject"];
            string labelCode = Request.Form["LabelCode"];
            string content = Request.Form["Content"];

            // The checks run in order and each one overwrites Message. With an empty label and an
            // empty subject, the reply carries only the subject message.
            if (string.IsNullOrEmpty(labelCode))
            {
                result.HasError = true;
                result.Message = "警告：问题标签还未选择！";
            }

            if (string.IsNullOrEmpty(subject))
            {
                result.HasError = true;
                result.Message = "警告：主题必填！";
            }
            // The limits are 200 characters for the subject and 1600 for the content. Null content
            // is accepted.
            if ((subject != null && subject.Length > 200) || (content != null && content.Length > 1600))
            {
                result.HasError = true;
                result.Message = "警告：主题标题或主题内容过长！";
            }
            if (!result.HasError)
            {
                // This runs only when every check passed. The OperateResult from AddForum replaces
                // the local one, and the new thread starts with ReturnID and ReturnNumber at 0.
                result = ResForumBiz.AddForum(new ResForum
                {
                    Subject = subject,
                    Content = content,
                    PostId = UserState.User.UserId,
                    PostName = UserState.User.RealName,
                    PostIP = WebSite.GetIp,
                    PostTime = DateTime.Now,
                    ReturnID = 0,
                    ReturnNumber = 0,
                    LabelCode = labelCode
                });
            }
            return Json(result);
        }

        /// <summary>
        ///     回复贴子
        /// </summary>
        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult PostForumSubject()
        {
            var result = new OperateResult();
            string id = Request.Form["ID"];
            string content = Request.Form["Content"];

            // Only the content is checked. A missing ID becomes 0 through Convert.ToInt32(null),
            // and non-numeric text throws.
            if (string.IsNullOrEmpty(content))
            {
                result.HasError = true;
                result.Message = "内容必填哦！";
                return Json(result);
            }


            var reply = new ResReply();

            // ReplyCode holds the Forum type name, and ReplyCodeId links the reply to the thread.
            reply.ReplyCode = ResplyType.Forum.ToString();
            reply.ReplyCodeId = Convert.ToInt32(id);
            reply.Content = content;
            reply.ReplyUserId = UserState.User.UserId;
            reply.ReplyUserName = UserState.User.RealName;
            reply.ReplyIp = WebSite.GetIp;
            reply.ReplyTime = DateTime.Now;

            using (var db = new EntityHrContainer())
            {
                db.ResReply.Add(reply);

                // The thread's reply count is updated through ResForumBiz before SaveChanges is
                // called on this context.
                ResForumBiz.UpForumReplyCount(reply.ReplyCodeId);

                db.SaveChanges();
            }


            // On success the reply entity itself is serialized, not an OperateResult, so the
            // client receives two different response shapes.
            return Json(reply);
        }

        /// <summary>
        ///     举报
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult AddReport()
        {
            var result = new OperateResult();
            string id = GetRequestFormValue("id");
            string typeCode = GetRequestFormValue("typeCode");
            string content = GetRequestFormValue("centent");

            // Both id and typeCode are required, and the report text may be empty.
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(typeCode))
            {
                result.HasError = true;
                result.Message = "数据丢失，请刷新页面重新操作！谢谢支持！";
            }
            else
            {
                result = ResForumBiz.AddReport(typeCode, Convert.ToInt32(id), content);
            }

            return Json(result);
        }

        /// <summary>
        ///     贴好赞
        /// </summary>
        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult GetGoogReply()
        {
            string replyId = Request.Form["replyId"];
            string forumId = Request.Form["forumId"];

            var result = new OperateResult();

            // Neither value is checked first. A missing value converts to 0 and non-numeric text
            // throws.
            result = ResReplyBiz.SetGoodReply(Convert.ToInt32(forumId), Convert.ToInt32(replyId));

            return Json(result);
        }
    }
}
