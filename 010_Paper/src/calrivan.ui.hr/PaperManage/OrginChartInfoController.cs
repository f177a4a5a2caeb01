/*
 * Serves a paged report of ReportOrginPass rows filtered by posted search fields. Index calls
 * GetSQLQueryList, which reads the form values and builds one SQLQuery for each active filter. It
 * then hands that list, with the page index and size, to ChartBiz. AJAX requests get only the
 * _IndexSearchPost partial, and other requests get the full view.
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
    ///培训项目报表
    /// </summary>
    public class OrginChartInfoController : BaseController
    {
        //转义SQL字符串中的单引号
        private static string EscapeSqlValue(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal; for
            // example O'Hara becomes O''Hara, and null is returned as null.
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
                // Matches the posted path anywhere inside DeptIdPath, so rows whose path contains
                // the selected node are included.
                _sqls.Add(new SQLQuery(" DeptIdPath LIKE '%{0}%'", EscapeSqlValue(CurDepPath)));
            }
            //关键字搜索选择
            string CurSearchKey = GetRequestFormValue("txtSearchKey");
            string ChooseField = GetRequestFormValue("hidChoose");
            if (!string.IsNullOrEmpty(CurSearchKey))
            {
                // hidChoose selects the searched column; a value other than DepName, ProName or
                // ProCode adds no keyword condition.
                switch (ChooseField)
                {
                    case "DepName":
                        _sqls.Add(new SQLQuery(" DeptName like '%{0}%'", EscapeSqlValue(CurSearchKey)));
                        break;
                    case "ProName": _sqls.Add(new SQLQuery(" TrainName like '%{0}%'", EscapeSqlValue(CurSearchKey)));
                        break;
                    case "ProCode": _sqls.Add(new SQLQuery(" TrainNo like '%{0}%'", EscapeSqlValue(CurSearchKey)));
                        break;
                }
            }
            return _sqls;
        }

        // GET: /OrginChartInfo/
        public ActionResult Index(int pageIndex = 1, int pageSize = 10)
        {
            List<SQLQuery> sqls = null;
            sqls = GetSQLQueryList();
            PagedList<ReportOrginPass> list = ChartBiz.GetProOrginChartViewByPaging(sqls, pageIndex, pageSize);
            if (Request.IsAjaxRequest()) return PartialView("_IndexSearchPost", list);
            return View(list);
        }

    }
}
