/*
 * Lists operation log entries page by page, and a POSTed search form adds filters on title, key,
 * creator and content. The filter is built as an expression tree, so it can be passed to
 * OperateLogBiz along with the paging values.
 */
using System;
using System.Web;
using System.Web.Mvc;
using calrivan.control.page;
using calrivan.entity.framework;
using calrivan.model.framework;
using calrivan.tools;
using System.Linq.Expressions;
using calrivan.control;

namespace calrivan.ui.framework.Controllers.framework
{
    public class SysLogController : calrivan.model.framework.BaseController
    {
        // GET: /SysLog/

        public ActionResult Index(int pageIndex = 1, int pageSize = 10)
        {
            Expression<Func<HgOperateLog, bool>> whereExpression = null;
            // Only a POST builds a filter; a GET passes null, so the filter depends on the form.
            if (Request.HttpMethod == "POST")
            {
                whereExpression = CreateSearchEntry();
            }
            PagedList<HgOperateLog> page = calrivan.model.framework.OperateLogBiz.GetOperateLogViewByPaging(whereExpression, pageIndex, pageSize);
            if (Request.IsAjaxRequest())
                return PartialView("_indexSearchPost",page);
            return View(page);
        }

        private Expression<Func<HgOperateLog, bool>> CreateSearchEntry()
        {
            Expression<Func<HgOperateLog, bool>> whereExpression;

            // Starting from an always-true predicate lets each filled field be ANDed on, and an
            // empty form leaves it matching everything.
            whereExpression = PredicateExtensions.True<HgOperateLog>();
            var txtSearchKey=this.GetRequestFormValue("txtSearchKey");
            if (!string.IsNullOrEmpty(txtSearchKey))
            {
                // The keyword matches either the title or the primary key value; with txtCreator
                // "li" also set, an entry must match the keyword and have a Creator containing
                // "li".
                whereExpression = whereExpression.And(o => o.OperateTitle.Contains(txtSearchKey) || o.PrimaryKeyValue.Contains(txtSearchKey));
            }
            var txtCreator = this.GetRequestFormValue("txtCreator");
            if (!string.IsNullOrEmpty(txtCreator))
                whereExpression = whereExpression.And(o => o.Creator.Contains(txtCreator));
            var txtContent = this.GetRequestFormValue("txtContent");
            if (!string.IsNullOrEmpty(txtContent))
                whereExpression = whereExpression.And(o => o.Context.Contains(txtContent));

            return whereExpression;
        }
    }
}
