/*
 * Manages back-office journal entries, which are stored wholly in the database with no body file
 * on disk. Index pages through NotesBiz and applies filters only on POST. Edit shows either a
 * blank or a loaded CmsNotes, and saving and deleting go through NotesBiz together with the
 * current UserState.
 */
namespace calrivan.ui.cms
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using System.Web.Mvc;

    using calrivan.model.cms;
    using calrivan.entity.cms;
    using calrivan.control;
    using calrivan.tools;
    using calrivan.entity.framework;
    using calrivan.model.framework;

    /// <summary>
    /// 期刊控制器
    /// </summary>
    public class NotesController : BaseController
    {
        #region 期刊列表
        /// <summary>
        /// GET gives a null filter list and an unfiltered page. POST builds filters from the form,
        /// and Ajax requests receive only the _indexSearchPost partial.
        /// </summary>
        public ActionResult Index(int pageIndex = 1, int pageSize = 10)
        {
            //sql参数结合
            List<SQLQuery> sqlQuaryList = null;
            if (Request.HttpMethod == "POST")
            {
                sqlQuaryList = GetSQLQueryList();
            }

            PagedList<CmsNotes> models = NotesBiz.GetNotesCatalogByPaging(sqlQuaryList, pageIndex, pageSize);

            if (Request.IsAjaxRequest())
                return PartialView("_indexSearchPost", models);
            else
                return View(models);
        }

        [HttpPost]
        public JsonResult Delete(int noteId)
        {
            // Only the id and UserState are passed, with no folder path, since notes have no
            // files.
            OperateResult res = NotesBiz.DeleteNotesObject(noteId, UserState);
            return Json(res);
        }

        [HttpGet]
        public ActionResult Edit(int? id)
        {
            // catalogId goes to ViewBag only when it is present, non-empty and non-zero.
            // Non-numeric text makes Convert.ToInt32 throw.
            if (Request != null && Request.QueryString["catalogId"] != null && Request.QueryString["catalogId"] != "")
            {
                int catalogId = Convert.ToInt32(Request.QueryString["catalogId"]);
                if (catalogId != 0)
                {
                    ViewBag.IndexPageCatalogId = catalogId;
                }
            }

            if (id == null || id == 0)
            {
                // A null or zero id gives a blank note whose CatalogId is set to 0.
                CmsNotes notes = new CmsNotes();
                notes.CatalogId = 0;
                return View(notes);
            }

            CmsNotes model;

            using (EntityCmsContainer context = new EntityCmsContainer())
            {
                // The record is looked up by NoteId inside the using block and rendered after the
                // block closes. A missing record returns 404.
                model = context.CmsNotes.SingleOrDefault(s => s.NoteId == id);
                if (model == null)
                {
                    return HttpNotFound();
                }
            }

            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [ValidateInput(false)]
        public JsonResult Edit(CmsNotes notes)
        {
            // The bound CmsNotes and UserState go straight to NotesBiz. ValidateInput(false) lets
            // HTML in the posted fields through.
            OperateResult res = NotesBiz.SaveNotesObject(notes, UserState);
            return Json(res);
        }
        #endregion

        //sql查询字符串绑定
        private List<SQLQuery> GetSQLQueryList()
        {
            // The keyword is matched in four columns, so the same value fills all four
            // placeholders. The catalog path matches as a prefix and the title anywhere.
            List<SQLQuery> sqlQuaryList = new List<SQLQuery>();

            string txtSearchKey = EscapeSqlValue(GetRequestFormValue("txtSearchKey"));
            if (!string.IsNullOrEmpty(txtSearchKey))
                sqlQuaryList.Add(new SQLQuery("(CmsNotes.Title like '%{0}%' or CmsNotes.Nick like '%{1}%' or CmsNotes.Name like '%{2}%' or CmsNotes.Content like '%{3}%')", txtSearchKey, txtSearchKey, txtSearchKey, txtSearchKey));

            string catalogIdPath = EscapeSqlValue(GetRequestFormValue("txtCatalogIdPath"));
            if (!string.IsNullOrEmpty(catalogIdPath))
                sqlQuaryList.Add(new SQLQuery("HgCatalog.CatalogIdPath like '{0}%'", catalogIdPath));

            string titleString = EscapeSqlValue(GetRequestFormValue("txtTile"));
            if (!string.IsNullOrEmpty(titleString))
                sqlQuaryList.Add(new SQLQuery("CmsNotes.Title like '%{0}%'", titleString));

            return sqlQuaryList;
        }

        //sql字符串转义
        private static string EscapeSqlValue(string value)
        {
            // Single quotes are doubled, so a'b becomes a''b. Null or empty values return
            // unchanged and add no condition.
            return string.IsNullOrEmpty(value) ? value : value.Replace("'", "''");
        }
    }
}
