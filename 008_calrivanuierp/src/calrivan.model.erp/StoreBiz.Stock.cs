/*
 * Maintains stores and their shelf positions. Each method opens its own EntityErpContainer and
 * saves once at the end. SaveShellPosition checks the whole batch for empty or duplicate codes
 * before anything is written. EnableShellPosition flips the active flag, and
 * ShellPositionToSelectItemList offers only the active positions of one store, keyed by position
 * code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using calrivan.control;
using calrivan.entity.erp;
using calrivan.model.framework;
using calrivan.tools;

namespace calrivan.model.erp
{
    /// <summary>
    /// 仓库：启用停用、货位
    /// </summary>
    public partial class StoreBiz
    {
        /// <summary>
        /// 启用（type 为 true）或停用仓库
        /// </summary>
        public static OperateResult EnableStore(int storeId, string type, UserState user)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                ErpStore store = db.ErpStore.Find(storeId);
                if (store == null)
                    return new OperateResult { HasError = true, Message = "仓库不存在" };
                // Only the exact string "true" enables the store; any other value, including null
                // or "True", disables it.
                store.IsActive = type == "true";
                db.SaveChanges();
                return new OperateResult();
            }
        }

        public static PagedList<ErpShelfPosition> GetErpShelfPositionViewByPaging(List<SQLQuery> filter, int pageIndex, int pageSize)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // The filter list becomes the WHERE clause and pages are sorted by PositionCode.
                // Positions of every store are returned unless the filter limits them.
                return db.Database.ProcedurePager<ErpShelfPosition>("SELECT * FROM ErpShelfPosition" + OrderBiz.Where(filter), "PositionCode", pageIndex, pageSize);
            }
        }

        /// <summary>
        /// 保存货位（编号为 0 的新增，其余修改）；同一仓库中的货位编码不能重复
        /// </summary>
        public static OperateResult SaveShellPosition(List<ErpShelfPosition> positions, UserState user)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Each check returns before SaveChanges, so one bad item in the batch discards the
                // changes already staged for the earlier items.
                foreach (ErpShelfPosition item in positions)
                {
                    if (string.IsNullOrWhiteSpace(item.PositionCode))
                        return new OperateResult { HasError = true, Message = "货位编码不能为空" };
                    // Duplicates are checked inside the batch and against stored rows other than
                    // the item itself. Two new items both coded "A-01" in store 1 give a count of
                    // 2 and are rejected. Swapping codes between two existing positions also
                    // fails, because the stored rows still hold the old codes.
                    if (positions.Count(p => p.StoreId == item.StoreId && p.PositionCode == item.PositionCode) > 1
                        || db.ErpShelfPosition.Any(p => p.StoreId == item.StoreId && p.PositionCode == item.PositionCode && p.ShelfPositionId != item.ShelfPositionId))
                        return new OperateResult { HasError = true, Message = "货位编码[" + item.PositionCode + "]已存在" };
                    // An id that is above zero but not found falls back to inserting a new row.
                    // StoreId is only set on creation, so an edit never moves a position to
                    // another store.
                    ErpShelfPosition position = item.ShelfPositionId > 0 ? db.ErpShelfPosition.Find(item.ShelfPositionId) : null;
                    if (position == null)
                    {
                        // New positions start active, with the current user's real name as
                        // creator.
                        position = db.ErpShelfPosition.Add(new ErpShelfPosition { StoreId = item.StoreId, IsActive = true, CreateTime = DateTime.Now, Creator = user.User.RealName });
                    }
                    position.PositionCode = item.PositionCode;
                    position.PositionName = item.PositionName;
                    position.Remarks = item.Remarks;
                }
                db.SaveChanges();
                return new OperateResult();
            }
        }

        public static OperateResult DeleteShellPosition(int shelfPositionId, UserState user)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Deleting through a query means a missing id removes nothing and still returns
                // success.
                db.ErpShelfPosition.RemoveRange(db.ErpShelfPosition.Where(p => p.ShelfPositionId == shelfPositionId));
                db.SaveChanges();
                return new OperateResult();
            }
        }

        /// <summary>
        /// 货位启用、停用切换
        /// </summary>
        public static OperateResult EnableShellPosition(int shelfPositionId, UserState user)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                ErpShelfPosition position = db.ErpShelfPosition.Find(shelfPositionId);
                if (position == null)
                    return new OperateResult { HasError = true, Message = "货位不存在" };
                // The call alternates between active and inactive. An inactive position is left
                // out of the dropdown list and reported by the stock position check.
                position.IsActive = !position.IsActive;
                db.SaveChanges();
                return new OperateResult();
            }
        }

        /// <summary>
        /// 仓库中启用的货位（下拉选项：值为货位编码）
        /// </summary>
        public static List<SelectListItem> ShellPositionToSelectItemList(string storeId)
        {
            int id = ConvertUtil.ToInt(storeId);
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // ToList runs before Select, so the SelectListItem projection and its text
                // concatenation happen in memory rather than in the query.
                return db.ErpShelfPosition.Where(p => p.StoreId == id && p.IsActive).OrderBy(p => p.PositionCode).ToList()
                    .Select(p => new SelectListItem { Value = p.PositionCode, Text = p.PositionCode + " " + p.PositionName }).ToList();
            }
        }
    }
}
