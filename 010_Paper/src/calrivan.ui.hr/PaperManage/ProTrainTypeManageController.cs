/*
 * An MVC controller that lists, deletes, creates and edits ProTrainType records. Index turns the
 * posted search form into a list of SQLQuery filter clauses and passes them with paging values to
 * ProTrainBiz. It returns a partial view for AJAX calls and the full page otherwise. Del and the
 * POST Edit send the id or the bound entity to ProTrainBiz with UserState and return its result as
 * JSON. The GET Edit loads the form model: a blank entity for id 0, or the stored record.
 */
using calrivan.control;
using calrivan.entity.framework;
using calrivan.model.framework;
using calrivan.entity.hr.ViewEntity;
using calrivan.tools;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;

using calrivan.entity.hr;
using calrivan.model.hr;

namespace calrivan.ui.hr.PaperManage
{
    public class ProTrainTypeManageController : BaseController
    {
        #region  条件查询封送

        /// <summary>
        /// A name must start with a letter or underscore, then letters, digits, underscores or
        /// dots: "ProTrainType.Name" matches, "Name desc" does not.
        /// </summary>
        private static readonly Regex ColumnNamePattern = new Regex(@"^[A-Za-z_][A-Za-z0-9_\.]*$");

        private static string SqlEscape(string value)
        {
            // Doubles each single quote, so O'Neil becomes O''Neil inside the quoted literal.
            return value == null ? null : value.Replace("'", "''");
        }

        private static bool IsSafeColumnName(string value)
        {
            return !string.IsNullOrEmpty(value) && ColumnNamePattern.IsMatch(value);
        }

        private List<SQLQuery> GetSQLQueryList()
        {
            List<SQLQuery> list = new List<SQLQuery>();
            var searchKey = GetRequestFormValue("txtSearchKey");
            var dbegin = GetRequestFormValue("txtDateBegin").Trim();
            var dend = GetRequestFormValue("txtDateEnd").Trim();
            // Extends the end date to the last second of that day, so records created on the end
            // day fall inside the <= bound.
            if (!string.IsNullOrEmpty(dend)) dend += " 23:59:59";
            var choose = GetRequestFormValue("hidChoose");

            // hidChoose is either "CreateTime", which selects the date range, or a column name
            // that is put into the LIKE clause as {1}.
            if (choose != "CreateTime")
            {
                // If the column name fails the pattern, no keyword clause is added.
                if (!string.IsNullOrEmpty(searchKey) && IsSafeColumnName(choose))
                    list.Add(new SQLQuery(" {1} like '%{0}%'", SqlEscape(searchKey), choose));
            }
            else
            {
                // Picks the clause by which bounds are filled. If both are empty, no date clause
                // is added.
                if (!string.IsNullOrEmpty(dbegin) && !string.IsNullOrEmpty(dend))
                { list.Add(new SQLQuery(" (ProTrainType.CreateTime>='{0}' AND ProTrainType.CreateTime<='{1}')", SqlEscape(dbegin), SqlEscape(dend))); }
                else if (!string.IsNullOrEmpty(dbegin) && string.IsNullOrEmpty(dend))
                { list.Add(new SQLQuery(" ProTrainType.CreateTime>='{0}'", SqlEscape(dbegin))); }
                else if (string.IsNullOrEmpty(dbegin) && !string.IsNullOrEmpty(dend))
                { list.Add(new SQLQuery(" ProTrainType.CreateTime<='{0}'", SqlEscape(dend))); }
            }

            var StatusCode = GetRequestFormValue("StatusCode");
            if (!string.IsNullOrEmpty(StatusCode))
                list.Add(new SQLQuery(" StatusCode ='{0}'", SqlEscape(StatusCode)));

            var catalogIdpath = GetRequestFormValue("txtCatalogIdPath");
            if (!string.IsNullOrEmpty(catalogIdpath))
                list.Add(new SQLQuery(" CatalogIdPath LIKE '%{0}%'", SqlEscape(catalogIdpath)));

            return list;
        }
        #endregion

        public ActionResult Index(int pageIndex = 1, int pageSize = 10)
        {
            List<SQLQuery> qlist = null;
            qlist = GetSQLQueryList();
            // An empty list is still passed when no filter is set.
            var dataEntities = ProTrainBiz.GetProTrainTypeViewByPaging(qlist, pageIndex, pageSize);
            // AJAX searches get only the results partial, not the whole page.
            if (Request.IsAjaxRequest())
                return PartialView("_IndexSearchPost", dataEntities);
            return View(dataEntities);
        }

        [HttpPost]
        public ActionResult Del(int id)
        {
            return Json(ProTrainBiz.DelProTrainTypeById(id, UserState));
        }

        /// <summary>
        /// 新增，编辑,秘密权限判断
        /// </summary>
        /// <param name="proTrainType"></param>
        /// <returns></returns>
        [UserRight(ReplaceAction = "Edit")]
        [HttpPost]
        public ActionResult Edit(ProTrainType proTrainType)
        {
            return Json(ProTrainBiz.OpeateProTrainType(proTrainType, UserState));
        }

        /// <summary>
        /// 加载，编辑视图
        /// </summary>
        /// <param name="id">传0为新增，传其他值为编辑</param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Edit(long? id = 0)
        {
            var pid = id.Value;
            ProTrainType proTrainType = null;

            // An id of 0 means a new record, so the view gets an empty entity instead of a lookup.
            if (pid == 0)
            {
                proTrainType = new ProTrainType();
            }
            else
            {      
                proTrainType = ProTrainBiz.GetProTrainTypeById(pid);          
            }


            return View(proTrainType);
        }
    }
}
