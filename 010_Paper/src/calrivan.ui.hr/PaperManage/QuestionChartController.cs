/*
 * Serves a paged question and paper statistics report of ReportChart rows. GetSQLQueryList turns
 * the posted catalog path and keyword into SQLQuery conditions. Index passes them with the page
 * index and size to ChartBiz, returning the _IndexSearchPost partial for AJAX requests and the
 * full view otherwise.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using calrivan.common;
using calrivan.common.config;
using calrivan.tools;
using calrivan.entity.framework;
using calrivan.model.framework;
using calrivan.entity.hr;
using calrivan.entity.hr.ViewEntity;
using calrivan.model.hr;
using calrivan.model.framework.auth;
using calrivan.control;
using Newtonsoft.Json;
namespace calrivan.ui.hr.PaperManage
{
    /// <summary>
    ///试题试卷统计报表
    /// </summary>
    public class QuestionChartController : BaseController
    {
        //转义SQL字符串中的单引号
        private static string EscapeSqlValue(string value)
        {
            // Single quotes are doubled before the value is formatted into the quoted LIKE
            // pattern; null passes through unchanged.
            return value == null ? value : value.Replace("'", "''");
        }

        //根据选择，获取搜索条件
        private List<SQLQuery> GetSQLQueryList()
        {
            List<SQLQuery> _sqls = new List<SQLQuery>();
            //搜索条
            string CurDepPath = GetRequestFormValue("txtCatalogIdPath");
            if (!string.IsNullOrEmpty(CurDepPath))
            {
                // Although it is read into CurDepPath, the posted path is matched here against
                // CatalogIdPath, as a substring anywhere in it.
                _sqls.Add(new SQLQuery(" CatalogIdPath LIKE '%{0}%'", EscapeSqlValue(CurDepPath)));
            }
            string CurSearchKey = GetRequestFormValue("txtSearchKey");
            string ChooseField = GetRequestFormValue("hidChoose");

            // Only hidChoose equal to QuestionCode searches by code; every other value, empty
            // included, searches QuestionText.
            if (ChooseField != "QuestionCode")
            {
                if (!string.IsNullOrEmpty(CurSearchKey))
                {
                    _sqls.Add(new SQLQuery(" QuestionText like '%{0}%'", EscapeSqlValue(CurSearchKey)));
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(CurSearchKey))
                {
                    _sqls.Add(new SQLQuery(" QuestionCode like '%{0}%'", EscapeSqlValue(CurSearchKey)));
                }
            }
          
            return _sqls;
        }

        // GET: /QuestionChart/
        public ActionResult Index(int pageIndex = 1, int pageSize = 10)
        {
            List<SQLQuery> sqls = null;
            sqls = GetSQLQueryList();
            PagedList<ReportChart> list = ChartBiz.GetProTestAnswerViewByPaging(sqls, pageIndex, pageSize);
            if (Request.IsAjaxRequest()) return PartialView("_IndexSearchPost", list);
            return View(list);
        }

    }
}
