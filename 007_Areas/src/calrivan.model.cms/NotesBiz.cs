/*
 * Static CMS journal helpers that page, save and delete CmsNotes rows through CmsContentBiz;
 * unlike the news and software helpers, they write and remove no files.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using calrivan.control;
using calrivan.entity.cms;
using calrivan.model.framework;
using calrivan.tools;

namespace calrivan.model.cms
{
    /// <summary>
    /// 期刊业务
    /// </summary>
    public static class NotesBiz
    {
        /// <summary>
        /// 期刊分页列表（条件可用 CmsNotes、HgCatalog 的列），新的在前
        /// </summary>
        public static PagedList<CmsNotes> GetNotesCatalogByPaging(List<SQLQuery> filter, int pageIndex, int pageSize)
        {
            // HgCatalog is joined only so filters can use its columns; only CmsNotes columns are
            // returned.
            return CmsContentBiz.GetByPaging<CmsNotes>("select CmsNotes.* from CmsNotes left join HgCatalog on CmsNotes.CatalogId = HgCatalog.CatalogId",
                filter, "NoteId desc", pageIndex, pageSize);
        }

        /// <summary>
        /// 保存期刊
        /// </summary>
        public static OperateResult SaveNotesObject(CmsNotes notes, UserState userOperator)
        {
            return CmsContentBiz.Save(notes.Title, "Title", "标题不允许为空", context =>
            {
                // The passed object is attached as it is: NoteId 0 inserts it, and any other id
                // marks every property modified, so all columns are overwritten with the caller's
                // values.
                context.Entry(notes).State = notes.NoteId == 0 ? EntityState.Added : EntityState.Modified;
                context.SaveChanges();
                CmsContentBiz.Log(userOperator, "编辑期刊:" + notes.Title, notes.NoteId, "CmsNotes");
                // No id is handed back to Save.
                return null;
            });
        }

        /// <summary>
        /// 删除期刊
        /// </summary>
        public static OperateResult DeleteNotesObject(int noteId, UserState userOperator)
        {
            return CmsContentBiz.Delete<CmsNotes>(noteId, "期刊", notes => CmsContentBiz.Log(userOperator, "删除期刊:" + notes.Title, noteId, "CmsNotes"));
        }
    }
}
