/*
 * Serves a paged search of users' exam grades. GetSQLQueryList builds filters for the department
 * path, an optional BeginTime date range and a keyword. Depending on hidChoose, the keyword
 * matches the training name, the training number or the user's real or login name. Index pages the
 * results through ProTestGradeBiz. It then asks ChartBiz for grade data covering only the accounts
 * on the current page and puts it in ViewBag.UserGrade.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    /// 类名：AccountUserGrade
    /// 描述：用户考试成绩(查询)
    /// </summary>
    public class AccountUserGradeController : BaseController
    {
        /// <summary>
        /// 生成搜索参数
        /// </summary>
        private List<SQLQuery> GetSQLQueryList()
        {
            List<SQLQuery> queryList = new List<SQLQuery>();
            string txtCatalogIdPath = GetRequestFormValue("txtCatalogIdPath");
            if (!string.IsNullOrEmpty(txtCatalogIdPath))
            { queryList.Add(new SQLQuery(" DeptIdPath LIKE '%{0}%'", txtCatalogIdPath.Replace("'", "''"))); }

            //搜索条件
            string txtSearchKey = GetRequestFormValue("txtSearchKey");
            string hidChoose = GetRequestFormValue("hidChoose");


            string beginTime, endTime;
            beginTime = GetRequestFormValue("txtDateBegin").Trim().Replace("'", "''");
            endTime = GetRequestFormValue("txtDateEnd").Trim().Replace("'", "''");
            // The end date gets " 23:59:59" so that the whole last day is included, e.g. a posted
            // day D becomes "D 23:59:59".
            if (!string.IsNullOrEmpty(endTime))
                endTime = endTime + " 23:59:59";
            // The date range applies only when hidChoose is "CreateTime", and it filters the
            // BeginTime column. Either bound may be missing, giving a one-sided condition, and
            // with both empty no condition is added.
            if (hidChoose == "CreateTime")
            {
                if(!string.IsNullOrEmpty(beginTime)&&!string.IsNullOrEmpty(endTime))
                    queryList.Add(new SQLQuery(" (BeginTime>='{0}' AND BeginTime<='{1}')", beginTime, endTime));
                else if (!string.IsNullOrEmpty(beginTime) && string.IsNullOrEmpty(endTime))
                    queryList.Add(new SQLQuery(" BeginTime>='{0}'", beginTime));
                else if (string.IsNullOrEmpty(beginTime) && !string.IsNullOrEmpty(endTime))
                    queryList.Add(new SQLQuery(" BeginTime<='{0}'", endTime));
            }

            // This keyword choice is independent of the date branch, so with hidChoose
            // "CreateTime" a non-empty key still falls to the name search below.
            if (hidChoose == "TrainName")
            {
                if (!string.IsNullOrEmpty(txtSearchKey))
                { queryList.Add(new SQLQuery(" TrainName like '%{0}%'", txtSearchKey.Replace("'", "''"))); }
            }
            else if (hidChoose == "TrainNo")
            {
                if (!string.IsNullOrEmpty(txtSearchKey))
                { queryList.Add(new SQLQuery(" TrainNo like '%{0}%'", txtSearchKey.Replace("'", "''"))); }
            }
            else
            {
                if (!string.IsNullOrEmpty(txtSearchKey))
                { queryList.Add(new SQLQuery(" ( RealName like '%{0}%' or LoginName like'%{0}%')", txtSearchKey.Replace("'", "''"))); }
            }

            return queryList;
        }

        public ActionResult Index(int pageIndex = 1, int pageSize = 10)
        {
            //参数信息
            List<SQLQuery> queryList = null;
            queryList = GetSQLQueryList();
            var modelPage = ProTestGradeBiz.GetProTestUserGradeViewByPaging(queryList, pageIndex, pageSize);
            // Only the AccountIds of the rows on the current page are sent, so the grade data
            // covers just the users shown.
            ViewBag.UserGrade = ChartBiz.QueryGradeList(modelPage.Select(p => p.AccountId).ToArray());
            if (this.Request.IsAjaxRequest())
                return PartialView("_IndexSearchPost", modelPage);
            else
                return View(modelPage);
        }
    }
}
