/*
 * Lists the logged-in user's history records, optionally filtered by record name. Ajax refreshes
 * return only the result partial.
 */
using System;
using System.Collections.Generic;
using System.Web;
using calrivan.tools;
using calrivan.control;
using System.Web.Mvc;
using calrivan.entity.hr;
using calrivan.entity.framework;
using calrivan.model.hr;
using calrivan.model.framework;

namespace calrivan.ui.hr.PaperManage
{
    public class HistoryRecordController : BaseController
    {

        #region
        /// <summary>
        /// 查询条件
        /// </summary>
        /// <returns></returns>
        private List<SQLQuery> GetSQLQueryList()
        {
            List<SQLQuery> query = new List<SQLQuery>();
            string txtCatalogIdPath = GetRequestFormValue("txtCatalogIdPath");//左侧分类部分

            string txtSearchKey = GetRequestFormValue("txtSearchKey");//右侧搜索部分
            // An empty search key adds no name condition, so all of the user's records are listed.
            if (!string.IsNullOrEmpty(txtSearchKey))
            {
                // Quotes are doubled so the name stays inside the LIKE literal, e.g. a'b becomes
                // a''b.
                query.Add(new SQLQuery("RecordName like '%{0}%'", txtSearchKey.Replace("'", "''")));
            }
            //固定连接部分
            query.Add(new SQLQuery("ProHistoryRecord.UserId={0}", UserState.User.UserId.ToString()));
            // The list always ends with the ProHistoryRecord.UserId condition for the logged-in
            // user, so other users' records are excluded.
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
            // The paging defaults of 1 and 10 are passed straight through.
            PagedList<ProHistoryRecord> list = ProHistoryRecordBiz.GetProHistoryRecordViewByPaging(query, pageIndex, pageSize);

            // Ajax search and paging get only the partial. A normal request renders the full page.
            if (Request.IsAjaxRequest())
                return PartialView("_IndexSearchPost", list);
            else
                return View(list);
        }
        #endregion
    }
}
