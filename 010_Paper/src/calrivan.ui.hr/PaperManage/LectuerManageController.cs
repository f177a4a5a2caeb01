/*
 * Serves the lecturer management pages: a paged list filtered by keyword, creation date and
 * catalog, deletion, saving and editing a lecturer with a photo, a lecturer code check, and a
 * paged picker for choosing lecturers. Both list actions turn posted form fields into a list of
 * SQLQuery conditions. They pass that list with the page numbers to
 * ResLectuerBiz.GetResLectureViewByPaging and return only the results partial for AJAX requests
 * and the full view otherwise. Form text placed inside quoted SQL literals goes through
 * EscapeLiteral, and a column name taken from the form is used only when IsValidColumnName accepts
 * it.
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
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using System.Web.Security;

namespace calrivan.ui.hr.PaperManage
{
    /// <summary> 讲师管理控制器 </summary>
    public class LectuerManageController : BaseController
    {
        /// <summary> 校验列名是否只含合法字符 </summary>
        private static bool IsValidColumnName(string name)
        {
            // Accepts a letter or underscore followed by letters, digits, underscores or dots. For
            // example, "ResLectuer.LectuerName" passes, while "Name;--" and "1st" fail; null or
            // empty returns false.
            return !string.IsNullOrEmpty(name) && Regex.IsMatch(name, @"^[A-Za-z_][A-Za-z0-9_\.]*$");
        }

        /// <summary> 转义SQL字符串常量中的单引号 </summary>
        private static string EscapeLiteral(string value)
        {
            // Each single quote is doubled so the value stays inside its quoted literal, for
            // example O'Neil becomes O''Neil; null is returned as null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary> 获取SQL语句列表 </summary>
        private List<SQLQuery> GetSQLQueryList()
        {
            List<SQLQuery> SQLQueryList = new List<SQLQuery>();
            string txtSearchKey = GetRequestFormValue("txtSearchKey");

            #region 关键字查询
            string txtDateBegin = GetRequestFormValue("txtDateBegin").Trim();
            string txtDateEnd = GetRequestFormValue("txtDateEnd").Trim();
            // Appending the end-of-day time makes a bare end date cover records created at any
            // time on that day, not just those up to its first moment.
            if (!String.IsNullOrEmpty(txtDateEnd))
                txtDateEnd += " 23:59:59";
            string hidChoose = GetRequestFormValue("hidChoose");
            // hidChoose names the column to search: any value other than CreateTime means a LIKE
            // keyword search on that column, while CreateTime switches to the date range.
            if (hidChoose != "CreateTime")
            {
                // With no keyword, or a column name that fails IsValidColumnName, no keyword
                // condition is added.
                if (!string.IsNullOrEmpty(txtSearchKey) && IsValidColumnName(hidChoose))
                    SQLQueryList.Add(new SQLQuery(" {1} like '%{0}%'", EscapeLiteral(txtSearchKey), hidChoose));
            }
            else//按时间查询
            {
                // Only the bounds that were entered produce a condition: both give a closed range,
                // one gives a one-sided bound, and none gives no date filter.
                if (!string.IsNullOrEmpty(txtDateBegin) && !String.IsNullOrEmpty(txtDateEnd))
                    SQLQueryList.Add(new SQLQuery(" (ResLectuer.CreateTime>='{0}' AND ResLectuer.CreateTime<='{1}')", EscapeLiteral(txtDateBegin), EscapeLiteral(txtDateEnd)));
                else if (!String.IsNullOrEmpty(txtDateBegin) && String.IsNullOrEmpty(txtDateEnd))
                    SQLQueryList.Add(new SQLQuery(" ResLectuer.CreateTime>='{0}'", EscapeLiteral(txtDateBegin)));
                else if (String.IsNullOrEmpty(txtDateBegin) && !String.IsNullOrEmpty(txtDateEnd))
                    SQLQueryList.Add(new SQLQuery(" ResLectuer.CreateTime<='{0}'", EscapeLiteral(txtDateEnd)));
            }
            #endregion

            #region 目录查询
            string txtCatalogIdPath = GetRequestFormValue("txtCatalogIdPath");
            // Matches rows whose CatalogIdPath contains the posted path text anywhere.
            if (!string.IsNullOrEmpty(txtCatalogIdPath))
                SQLQueryList.Add(new SQLQuery(" CatalogIdPath LIKE '%{0}%'", EscapeLiteral(txtCatalogIdPath)));
            #endregion

            return SQLQueryList;
        }

        /// <summary> 分页查询首页 </summary>
        public ActionResult Index(int pageIndex = 1, int pageSize = 10)
        {
            List<SQLQuery> SQLQueryList = null;
            SQLQueryList = GetSQLQueryList();
            PagedList<ProLectureEntity> proTrainList = ResLectuerBiz.GetResLectureViewByPaging(SQLQueryList, pageIndex, pageSize);

            // An AJAX search refreshes just the results partial, and a normal request renders the
            // full page.
            if (Request.IsAjaxRequest()) return PartialView("_IndexSearchPost", proTrainList);
            return View(proTrainList);
        }

        [HttpPost]
        public ActionResult Del(int id)
        {
            return Json(ResLectuerBiz.DelResLectuerById(id, this.UserState));
        }

        /// <summary> 保存讲师 </summary>
        [UserRight(ReplaceAction = "Edit")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(ResLectuer resLectuer, Photoinfo PhotoEntity, string FileName = "")
        {
            string webSitePath = WebSite.WebPhysicalPath;
            // Saving, including the photo data, is handed to ResLectuerBiz.OpeateResLectuer with
            // the current user state, and its OperateResult is returned as JSON.
            OperateResult result = ResLectuerBiz.OpeateResLectuer(resLectuer, PhotoEntity, this.UserState);
            return Json(result);
        }

        /// <summary> 编辑页 </summary>
        [HttpGet]
        public ActionResult Edit(long? id = 0)
        {
            long resCourseId = id.Value;
            ResLectuer resLectuer = null;
            // An id of 0, the default, opens a blank lecturer; any other id loads the stored
            // lecturer.
            if (resCourseId == 0)
            {
                resLectuer = new ResLectuer();//生成关联编号
                // The new lecturer gets the next LectuerCode value for the ResLectuer table from
                // ColumnBiz before the form is shown.
                resLectuer.LectuerCode = ColumnBiz.GetNextColumnCodeValue("ResLectuer", "LectuerCode");
            }
            else
            {
                resLectuer = ResLectuerBiz.GetResLectuerById(resCourseId);
            }

            #region ImageUpload
            // Clears the current user's temporary folder, then sets up the lecturer photo type
            // with the lecturer's existing image URL for the view.
            UserBiz.DeleteUserTemFolder(this.UserState.User.UserId, "");
            PhotoTypeEntity PhotoTypeEntity = PhotoTypeEntity.GetPhotoTypeEntity("lectuer");
            PhotoTypeEntity.SourceImageUrl = ResLectuerBiz.GetImage(resLectuer.LectuerId, "");
            ViewBag.PhotoTypeEntity = PhotoTypeEntity;
            #endregion
            return View(resLectuer);
        }

        /// <summary> 验证讲师编码是否重复 </summary>
        [UserRight(ReplaceAction = "Edit")]
        [HttpPost]
        public ActionResult ValitaeProLectuerCode(string code = "", long? id = 0)
        {
            // The business check gets both the code and the id of the lecturer being edited.
            return Json(ResLectuerBiz.ExitRsProCodeByCode(code, id.Value));
        }

        #region 选择讲师
        /// <summary> 获取讲师列表 </summary>
        private List<SQLQuery> GetChooseSQLQueryList()
        {
            List<SQLQuery> SQLQueryList = new List<SQLQuery>();

            #region 目录查询
            string txtQuestionCatalogIdPath = GetRequestFormValue("txtQuestionCatalogIdPath");
            if (!string.IsNullOrEmpty(txtQuestionCatalogIdPath))
                SQLQueryList.Add(new SQLQuery(" CatalogIdPath LIKE '%{0}%'", EscapeLiteral(txtQuestionCatalogIdPath)));
            #endregion

            #region 关键字查询
            string txtSearchKey = GetRequestFormValue("txtSearchKey");
            // One escaped keyword is matched against both LectuerName and LectuerCode.
            if (!string.IsNullOrEmpty(txtSearchKey))
                SQLQueryList.Add(new SQLQuery(" LectuerName LIKE '%{0}%' or  LectuerCode LIKE '%{0}%'", EscapeLiteral(txtSearchKey)));
            #endregion

            string trainId = Request["trainId"];
            return SQLQueryList;
        }

        /// <summary> 选择讲师 </summary>
        [UserRight(ReplaceAction = "Edit")]
        public ActionResult SelectLectuer(long? trainId = 0, string selectType = "single", int pageIndex = 1, int pageSize = 10)
        {
            List<SQLQuery> SQLQueryList = null;
            SQLQueryList = GetChooseSQLQueryList();
            // selectType and trainId reach the picker view through ViewBag, and the same paging
            // query as Index runs with the picker's filters.
            ViewBag.selectType = selectType;
            ViewBag.TrainId = trainId;
            PagedList<ProLectureEntity> proLectureList = ResLectuerBiz.GetResLectureViewByPaging(SQLQueryList, pageIndex, pageSize);
            if (Request.IsAjaxRequest()) return PartialView("_SelectLectuer", proLectureList);
            return View(proLectureList);
        }
        #endregion
    }
}
