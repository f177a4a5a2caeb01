/*
 * Lists the logged-in user's lesson training grades, filtered by category path and lesson name.
 * After fetching a page, it fills in a last-update time for each row. Ajax calls get only the
 * result partial.
 */
using System;
using System.Collections.Generic;
using calrivan.tools;
using calrivan.control;
using System.Web;
using System.Web.Mvc;
using calrivan.entity.hr;
using calrivan.entity.hr.ViewEntity;
using calrivan.entity.framework;
using calrivan.model.hr;
using calrivan.model.framework;

namespace calrivan.ui.hr.PaperManage
{
    public class HistorPrainController : BaseController
    {
        #region
        /// <summary>
        /// 查询条件
        /// </summary>
        /// <returns></returns>
        private List<SQLQuery> GetSQLQueryList()
        {
            List<SQLQuery> query = new List<SQLQuery>();
            // The category path comes from the left-hand tree. It is matched anywhere in
            // CatalogIdPath, so a parent path also finds its child categories.
            string txtCatalogIdPath = GetRequestFormValue("txtCatalogIdPath");//左侧分类部分

            if (!string.IsNullOrEmpty(txtCatalogIdPath))
            {
                // Quotes are doubled so the value stays inside the LIKE literal.
                query.Add(new SQLQuery(" CatalogIdPath LIKE '%{0}%'", txtCatalogIdPath.Replace("'", "''")));
            }
            string txtSearchKey = GetRequestFormValue("txtSearchKey");//右侧搜索部分
            if (!string.IsNullOrEmpty(txtSearchKey))
            {
                // The lesson-name condition is qualified with ResLesson because the paged query
                // joins several tables.
                query.Add(new SQLQuery(" ResLesson.LessonName like '%{0}%'", txtSearchKey.Replace("'", "''")));
            }
            //固定连接部分
            query.Add(new SQLQuery(" ProTrainGrade.AccountId={0} ", UserState.User.UserId.ToString()));

            // The list always ends with the current user's AccountId condition, so only that
            // user's grades are returned whatever the form holds.
            return query;
        }
        /// <summary>
        /// 历史记录列表
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public ActionResult Index(int pageIndex = 1, int pageSize = 10)
        {
            List<SQLQuery> query = null;
            query = GetSQLQueryList();
            // The page is fetched first, so update times are looked up only for the rows shown.
            PagedList<ProTrainGradeEntity> list = ProTrainGradeBiz.GetProGradeDetailLesonViewByPaging(query, pageIndex, pageSize);
            foreach (var item in list)
            {
                // This is one extra lookup per row, so a page of 10 makes 10 more calls to
                // GetProGradeDetail.
                DateTime? LessonUpdateTime = ProTrainGradeBiz.GetProGradeDetail(item.TrainGradeId);
                if (LessonUpdateTime.HasValue)
                {
                    item.LessonUpdateTime = LessonUpdateTime;

                }
                else
                {
                    // With no detail time, the grade's CreateTime stands in as the update time.
                    item.LessonUpdateTime = item.CreateTime;
                }
            }

            // Ajax search and paging get only the result partial.
            if (Request.IsAjaxRequest())
                return PartialView("_IndexSearchPost", list);
            else
                return View(list);
        }
        #endregion
    }
}
