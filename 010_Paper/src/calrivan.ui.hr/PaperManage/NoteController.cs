/*
 * Lists notes page by page, with an optional keyword filter on one of three fields chosen by
 * hidChoose, and deletes a note by id. Index builds its conditions with GetSQLQueryList and passes
 * them to ProTrainDetailBiz.GetAllNoteList, returning the results partial for AJAX requests and
 * the full view otherwise. Delete returns the business result as JSON.
 */
using calrivan.control;
using calrivan.entity.framework;
using calrivan.entity.hr;
using calrivan.entity.hr.ViewEntity;
using calrivan.model.framework;
using calrivan.model.hr;
using calrivan.tools;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using System.Web.Security;

namespace calrivan.ui.hr.PaperManage
{
    /// <summary> 随笔管理控制器 </summary>
    public class NoteController : BaseController
    {
        /// <summary> 转义SQL字符串常量中的单引号 </summary>
        private static string EscapeLiteral(string value)
        {
            // Doubling single quotes keeps the keyword inside the quoted LIKE pattern; null is
            // returned as null.
            return value == null ? null : value.Replace("'", "''");
        }
        /// <summary> 获取SQL语句列表 </summary>
        private List<SQLQuery> GetSQLQueryList()
        {
            List<SQLQuery> SQLQueryList = new List<SQLQuery>();
            string txtSearchKey = GetRequestFormValue("txtSearchKey");
            string hidChoose = GetRequestFormValue("hidChoose");
            // hidChoose selects the column: noteContent, lessonName for LessonName, or User for
            // LoginName. Any other value, or an empty keyword, adds no condition, so every note is
            // listed.
            if (hidChoose == "noteContent")
            {
                if (!string.IsNullOrEmpty(txtSearchKey))
                    SQLQueryList.Add(new SQLQuery(" noteContent like '%{0}%'", EscapeLiteral(txtSearchKey)));

            }
            else if (hidChoose == "lessonName")
            {
                if (!string.IsNullOrEmpty(txtSearchKey))
                    SQLQueryList.Add(new SQLQuery(" LessonName like '%{0}%'", EscapeLiteral(txtSearchKey)));
            }
            else if (hidChoose == "User")
            {
                if (!string.IsNullOrEmpty(txtSearchKey))
                    SQLQueryList.Add(new SQLQuery(" LoginName like '%{0}%'", EscapeLiteral(txtSearchKey)));
            }
            return SQLQueryList;
        }

        /// <summary> 分页查询首页 </summary>
        public ActionResult Index(int pageIndex = 1, int pageSize = 10)
        {
            List<SQLQuery> SQLQueryList = null;

            SQLQueryList = GetSQLQueryList();
            PagedList<NoteEntity> noteList = ProTrainDetailBiz.GetAllNoteList(SQLQueryList, pageIndex, pageSize);
            if (Request.IsAjaxRequest()) return PartialView("_IndexSearchPost", noteList);
            return View(noteList);
        }

        /// <summary>删除随笔 </summary>
        [HttpPost]
        public ActionResult Delete(int noteId)
        {
            // Deletion goes through ProTrainDetailBiz with the current user state, and its result
            // is returned as JSON.
            return Json(ProTrainDetailBiz.DeleteNoteById(noteId, this.UserState));
        }

    }
}
