/*
 * Serves two paged searches of training grades: a list per training and lesson, and a per-user
 * grade list for one chosen training and lesson. Each action builds a list of SQL filter fragments
 * from posted form fields and passes it with the page number and size to ProTrainGradeBiz. It
 * renders a partial view for AJAX requests and the full view otherwise. Both builders read the
 * same form fields but map them to different columns: catalog path, training number and training
 * name for the first list, and department path, user code and real name for the second.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using calrivan.tools;
using calrivan.model.framework;
using calrivan.model.hr;
using calrivan.model.manage;
using calrivan.entity.hr.ViewEntity;
using calrivan.entity.framework;

namespace calrivan.ui.hr.PaperManage
{
    /// <summary>
    /// 类名：AccountTrainGrade
    /// 描述：学员培训成绩(查询)
    /// </summary>
    public class AccountTrainGradeController : BaseController
    {
        /// <summary>
        /// 生成搜索参数
        /// </summary>
        private List<SQLQuery> GetSQLQueryList()
        {
            List<SQLQuery> queryList = new List<SQLQuery>();
            string txtCatalogIdPath = GetRequestFormValue("txtCatalogIdPath");
            // The posted path is matched anywhere inside CatalogIdPath, and each single quote is
            // doubled first so it cannot end the SQL string literal, e.g. O'Neil becomes O''Neil.
            if (!string.IsNullOrEmpty(txtCatalogIdPath))
            { queryList.Add(new SQLQuery(" CatalogIdPath LIKE '%{0}%'", txtCatalogIdPath.Replace("'", "''"))); }

            //搜索条件
            string txtSearchKey = GetRequestFormValue("txtSearchKey");
            string hidChoose = GetRequestFormValue("hidChoose");

            // Any hidChoose other than "TrainNo", including an empty one, searches by training
            // name, and an empty search key adds no condition at all.
            if (hidChoose == "TrainNo")
            {
                if (!string.IsNullOrEmpty(txtSearchKey))
                { queryList.Add(new SQLQuery(" TrainNo like '%{0}%'", txtSearchKey.Replace("'", "''"))); }
            }
            else
            {
                if (!string.IsNullOrEmpty(txtSearchKey))
                { queryList.Add(new SQLQuery(" TrainName like '%{0}%'", txtSearchKey.Replace("'", "''"))); }
            }

            return queryList;
        }

        public ActionResult Index(int pageIndex = 1, int pageSize = 10)
        {
            //参数信息
            List<SQLQuery> queryList = null;
            queryList = GetSQLQueryList();
            var modelPage = ProTrainGradeBiz.GetProGradeLesonViewByPaging(queryList, pageIndex, pageSize);
            // AJAX requests from searching or paging get only the _IndexSearchPost list markup,
            // while a plain request renders the whole page.
            if (this.Request.IsAjaxRequest())
                return PartialView("_IndexSearchPost", modelPage);
            else
                return View(modelPage);
        }

        private List<SQLQuery> GetSQLQueryUserInfoList()
        {
            List<SQLQuery> queryList = new List<SQLQuery>();
            string txtCatalogIdPath = GetRequestFormValue("txtCatalogIdPath");
            // Here the same txtCatalogIdPath field filters on the user's department path rather
            // than the training catalog.
            if (!string.IsNullOrEmpty(txtCatalogIdPath))
            { queryList.Add(new SQLQuery(" DeptIdPath LIKE '%{0}%'", txtCatalogIdPath.Replace("'", "''"))); }

            //搜索条件
            string txtSearchKey = GetRequestFormValue("txtSearchKey");
            string hidChoose = GetRequestFormValue("hidChoose");

            // Only "UserNo" switches the keyword to UserCode, and every other choice searches
            // RealName.
            if (hidChoose == "UserNo")
            {
                if (!string.IsNullOrEmpty(txtSearchKey))
                { queryList.Add(new SQLQuery(" UserCode like '%{0}%'", txtSearchKey.Replace("'", "''"))); }
            }
            else
            {
                if (!string.IsNullOrEmpty(txtSearchKey))
                { queryList.Add(new SQLQuery(" RealName like '%{0}%'", txtSearchKey.Replace("'", "''"))); }
            }

            return queryList;
        }

        /// <summary>
        /// 用户列表画面
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public ActionResult ProTrainListUser(int pageIndex = 1, int pageSize = 10,
            long? trainid = 0, long? lessonid = 0)
        {
            //参数信息
            List<SQLQuery> queryList = null;

            queryList = GetSQLQueryUserInfoList();
            // The training and lesson filters are always appended, so with the default ids the
            // conditions read ProTrainGrade.TrainId=0 and ProTrainGrade.LessonId=0.
            queryList.Add(new SQLQuery(" ProTrainGrade.TrainId={0}", trainid.ToString()));
            queryList.Add(new SQLQuery(" ProTrainGrade.LessonId={0}", lessonid.ToString()));

            // The ids are handed to the view alongside the paged model.
            ViewBag.Trainid = trainid;
            ViewBag.lessonid = lessonid;

            var modelPage = ProTrainGradeBiz.GetProGradeDetailLesonViewByPaging(queryList, pageIndex, pageSize);
            if (this.Request.IsAjaxRequest())
                return PartialView("_IndexUserList",modelPage);
            else
                return View(modelPage);
        }
    }
}
