/*
 * Lists comments and questions, deletes comments or their replies, posts an administrator reply,
 * and shows one comment with its paged replies. GetSQLQueryList turns the posted search fields
 * into SQLQuery conditions, and Index passes them with the paging values to
 * ResReplyBiz.GetCommentList. LookComment reads the comment and its scene name through
 * EntityHrContainer, then asks ResReplyBiz for one page of that comment's replies. The list page
 * and the preview page each return only a partial view when refreshed by search or paging.
 */
using calrivan.control;
using calrivan.entity.framework;
using calrivan.entity.hr;
using calrivan.model.framework;
using calrivan.model.hr;
using calrivan.tools;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace calrivan.ui.hr.PaperManage
{
    public class CommentController : BaseController
    {
        #region 评论列表
        /// <summary>
        /// 查询条件
        /// </summary>
        /// <returns></returns>
        private List<SQLQuery> GetSQLQueryList()
        {
            // Conditions are added one by one, so an empty list means no filter comes from this
            // method.
            List<SQLQuery> query = new List<SQLQuery>();

            string txtSearchKey = GetRequestFormValue("txtSearchKey");//搜索结果
            string hidChoose = GetRequestFormValue("hidChoose");//搜索类型 场景名称或者学员姓名
            string StatusCode = GetRequestFormValue("StatusCode");//搜索类型 评论或者提问

            // Only one column is searched, picked by hidChoose. Any other value, including empty,
            // ignores txtSearchKey.
            if (hidChoose == "Content")
            { //搜索时

                if (!string.IsNullOrEmpty(txtSearchKey))
                {
                    // Single quotes are doubled so the term stays inside the quoted LIKE literal,
                    // e.g. O'Neil becomes O''Neil.
                    query.Add(new SQLQuery("Content like '%{0}%'", txtSearchKey.Replace("'", "''")));//按照内容搜索
                }
            }
            else if (hidChoose == "trainName")
            {
                if (!string.IsNullOrEmpty(txtSearchKey))
                {
                    // A scene-name search matches the Custom3 column.
                    query.Add(new SQLQuery(" Custom3 like '%{0}%'", txtSearchKey.Replace("'", "''")));
                }
            }
            else if (hidChoose == "User")
            { 
                if (!string.IsNullOrEmpty(txtSearchKey))
                {
                    query.Add(new SQLQuery(" CommentName like '%{0}%'", txtSearchKey.Replace("'", "''")));
                }
            }

            // StatusCode is checked apart from hidChoose, so a text filter and a type filter can
            // combine. Other values add no type condition.
            if (StatusCode == "Comment")  //评论或者提问
            {
                // This condition has no placeholder, so it takes an empty argument array.
                query.Add(new SQLQuery(" CommentType= '评论'", new string[0]));
            }
            else if (StatusCode == "Question")
            {
                query.Add(new SQLQuery(" CommentType = '提问'", new string[0]));
            }

            return query; 

        } 
        /// <summary>
        /// 场景回复列表
        /// </summary>
        /// <returns></returns>
        public ActionResult Index(int pageIndex = 1, int pageSize =10)
        {
            List<SQLQuery> query =  null;
            query = GetSQLQueryList();
            // pageIndex and pageSize pass through unchanged and default to page 1 with 10 rows.
            PagedList<ResComment> list = ResReplyBiz.GetCommentList(query, pageIndex, pageSize);

            // Ajax search and paging calls get only the result partial. A normal request gets the
            // full page.
            if (Request.IsAjaxRequest())
                return PartialView("_IndexSearchPost", list);
            else
                return View(list);
        }


        /// <summary>
        /// 删除评论
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Delete(int id, string type = "")
        {
           // A news comment is stored as a reply record, so its id is handed to DeleteReply. Every
           // other type deletes from the comment table.
           if (type == "新闻评论") //新闻评论是回复表的记录
               return DeleteReply(id);
           return Json(ResReplyBiz.DeleteCommentById(id, this.UserState));
        }

        /// <summary>
        /// 删除评论下的回复
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult DeleteReply(int id)
        {
            return Json(ResReplyBiz.DeleteReplyById(id, this.UserState));
        }
        /// <summary>
        /// 管理员回复
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public JsonResult CommentReply()
        {
            string CommentId = GetRequestFormValue("CommentId");
            string Content = GetRequestFormValue("Content");

            // Both fields are required. If either is missing, a JSON object with HasError is
            // returned without calling the business layer.
            if (string.IsNullOrEmpty(CommentId) ||string.IsNullOrEmpty(Content))
            {
                var res = new
                {
                    HasError = true,
                    Message = "参数丢失,请重新执行此操作"
                };
                return Json(res);
            }
            // Convert.ToInt32 throws a FormatException when CommentId is not numeric.
            OperateResult result = ResReplyBiz.CommentReply(Convert.ToInt32(CommentId),Content, this.UserState);
            return Json(result);
        }
        /// <summary>
        /// 预览页面
        /// </summary>
        /// <returns></returns>
        public ActionResult LookComment(int id,int pageIndex = 1)
        {
            ResComment entity = new ResComment();
  
            using (EntityHrContainer db = new EntityHrContainer())
            {
                // Find returns null for an unknown id, and that null becomes the view model.
                entity = db.ResComment.Find(id);
                // Empty defaults give the view values even when the comment or its scene is not
                // found.
                ViewBag.ID = "";//评论ID
                ViewBag.TrainName = ""; //场景名称
  
                if (entity != null)
                {
                    ViewBag.ID = entity.CommentId;//评论ID 用来回复
                    ProTrain train = db.ProTrain.Find(entity.TrainId);
                    if (train != null)
                    {
                        ViewBag.TrainName = train.TrainName; //场景名称
                    }
                }
            }
            // Replies are fetched for the requested id, 10 per page, whether or not the comment
            // exists.
            ViewBag.Reply = ResReplyBiz.GetResReplyPageList(id, ResplyType.Comment.ToString(), pageIndex, 10);//某评论下的回复
            // POST requests from reply paging get only the reply partial built from ViewBag.Reply.
            if (Request.HttpMethod == "POST")
                return PartialView("_ReplySearchPost", ViewBag.Reply);
            else
                return View(entity);

        } 
        #endregion
    }
}
