/*
 * Serves a paged search of trainees' training progress. GetSQLQueryList turns the posted catalog
 * path and search key into SQL filter fragments, with single quotes doubled. Index passes them
 * with the page number and size to ProTrainGradeBiz.GetAccountTrainScheduleByPaging. The result
 * goes to the _IndexSearchPost partial for AJAX requests and to the full view otherwise.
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
    /// 类名：AccountTrainSchedule
    /// 描述：学员培训进度(查询)
    /// </summary>
    public class AccountTrainScheduleController : BaseController
    {
        /// <summary>
        /// 生成搜索参数
        /// </summary>
        private List<SQLQuery> GetSQLQueryList()
        {
            List<SQLQuery> queryList = new List<SQLQuery>();
            string txtCatalogIdPath = GetRequestFormValue("txtCatalogIdPath");
            // An empty path adds no filter, so every catalog is listed.
            if (!string.IsNullOrEmpty(txtCatalogIdPath))
            { queryList.Add(new SQLQuery(" CatalogIdPath LIKE '%{0}%'", txtCatalogIdPath.Replace("'", "''"))); }

            //搜索条件
            string txtSearchKey = GetRequestFormValue("txtSearchKey");
            string hidChoose = GetRequestFormValue("hidChoose");

            // Only "TrainNo" searches the training number, and any other hidChoose value searches
            // the training name when a key is given.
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
            var modelPage = ProTrainGradeBiz.GetAccountTrainScheduleByPaging(queryList, pageIndex, pageSize);
            if (this.Request.IsAjaxRequest())
                return PartialView("_IndexSearchPost", modelPage);
            else
                return View(modelPage);
        }
    }
}
