/*
 * Manages pools of pre-issued carrier tracking numbers, each pool tied to a logistics mode. It
 * lists pools with their counts, pages through numbers, creates and deletes pools and numbers,
 * imports numbers from a list or an Excel sheet, and hands numbers out to deliveries. An import
 * first goes through CheckImportTrackingNumError, which reads the sheet and reports problems per
 * row. ImportTrackNumDataTable then passes the column to SaveImportTrackNum, which checks for
 * duplicates again before inserting. TakeTrackingNum works in the caller's context and gives each
 * delivery the lowest unused number from pools of its logistics mode.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using calrivan.control;
using calrivan.entity.erp;
using calrivan.entity.framework;
using calrivan.model.framework;
using calrivan.tools;

namespace calrivan.model.erp
{
    /// <summary>
    /// 运单号池：物流方式预先取得的运单号（跟踪号），订单打印面单时依次取用
    /// </summary>
    public class TrackingNumPoolBiz
    {
        /// <summary>
        /// 运单号池列表（号码总数、已用数），条件可用 ErpTrackingNumPool 的列
        /// </summary>
        public static List<ErpTrackingNumPoolViewEntity> GetTeackNumPoolByPaging(List<SQLQuery> filter)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // TotalNum and UsedNum are correlated subqueries per pool, so a pool with 5
                // numbers, 2 of them used, shows 5 and 2; the clause from OrderBiz.Where is placed
                // before ORDER BY.
                return db.Database.SqlQuery<ErpTrackingNumPoolViewEntity>(@"SELECT ErpTrackingNumPool.*,
 (SELECT COUNT(*) FROM ErpTrackingNum WHERE ErpTrackingNum.TrackingNumPoolId = ErpTrackingNumPool.TrackingNumPoolId) AS TotalNum,
 (SELECT COUNT(*) FROM ErpTrackingNum WHERE ErpTrackingNum.TrackingNumPoolId = ErpTrackingNumPool.TrackingNumPoolId AND ErpTrackingNum.IsUsed = 1) AS UsedNum
 FROM ErpTrackingNumPool" + OrderBiz.Where(filter) + " ORDER BY ErpTrackingNumPool.TrackingNumPoolId").ToList();
            }
        }

        /// <summary>
        /// 运单号池的号码（第一页）
        /// </summary>
        public static PagedList<ErpTrackingNum> GetErpTrackNumByPaging(int trackingNumPoolId)
        {
            // Uses no extra filter, page 1 and a page size of 10.
            return GetErpTrackNumByPaging(trackingNumPoolId, null, 1, 10);
        }

        /// <summary>
        /// 运单号池的号码，条件可用 ErpTrackingNum 的列
        /// </summary>
        public static PagedList<ErpTrackingNum> GetErpTrackNumByPaging(int trackingNumPoolId, List<SQLQuery> filter, int pageIndex, int pageSize)
        {
            // The caller's list is copied, so adding the pool condition leaves it unchanged; a
            // null filter gives just the pool condition.
            var query = new List<SQLQuery>(filter ?? new List<SQLQuery>()) { new SQLQuery("ErpTrackingNum.TrackingNumPoolId = {0}", trackingNumPoolId) };
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Paging is done by ProcedurePager, keyed on TrackingNumId.
                return db.Database.ProcedurePager<ErpTrackingNum>("SELECT * FROM ErpTrackingNum" + OrderBiz.Where(query), "TrackingNumId", pageIndex, pageSize);
            }
        }

        /// <summary>
        /// 运单号池的号码（第一页，删除号码后刷新列表用）
        /// </summary>
        public static PagedList<ErpTrackingNum> GetErpTrackNumDetailView(int trackingNumPoolId)
        {
            return GetErpTrackNumByPaging(trackingNumPoolId);
        }

        /// <summary>
        /// 新增或修改运单号池（名称必填）
        /// </summary>
        public static OperateResult SaveTrackingNumPool(ErpTrackingNumPool pool, UserState user)
        {
            // A name made only of whitespace counts as empty.
            if (string.IsNullOrWhiteSpace(pool.TrackingNumPoolName))
                return new OperateResult { HasError = true, Message = "运单号池名称不允许为空" };
            using (EntityErpContainer db = new EntityErpContainer())
            {
                ErpTrackingNumPool saved = db.ErpTrackingNumPool.Find(pool.TrackingNumPoolId);
                // A positive id that is not found is an error; an id of 0 or below creates a new
                // pool.
                if (saved == null && pool.TrackingNumPoolId > 0)
                    return new OperateResult { HasError = true, Message = "运单号池不存在" };
                if (saved == null)
                {
                    // CreateTime and Creator are set only on creation, so edits keep the original
                    // values.
                    saved = new ErpTrackingNumPool { CreateTime = DateTime.Now, Creator = user.User.RealName };
                    db.ErpTrackingNumPool.Add(saved);
                }
                saved.TrackingNumPoolName = pool.TrackingNumPoolName;
                saved.LogisticModeId = pool.LogisticModeId;
                saved.Remarks = pool.Remarks;
                db.SaveChanges();
                // For a created pool, ResultObject is the id assigned by SaveChanges.
                return new OperateResult { ResultObject = saved.TrackingNumPoolId };
            }
        }

        /// <summary>
        /// 删除运单号池及其号码
        /// </summary>
        public static OperateResult DeleteTrackNumPoolObject(List<ErpTrackingNumPool> pools)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Pools are matched by id alone, and unknown ids are skipped without error;
                // numbers are removed before their pool, and every delete commits in the single
                // SaveChanges below.
                foreach (int poolId in pools.Select(p => p.TrackingNumPoolId))
                {
                    db.ErpTrackingNum.RemoveRange(db.ErpTrackingNum.Where(n => n.TrackingNumPoolId == poolId));
                    ErpTrackingNumPool pool = db.ErpTrackingNumPool.Find(poolId);
                    if (pool != null) db.ErpTrackingNumPool.Remove(pool);
                }
                db.SaveChanges();
                return new OperateResult();
            }
        }

        /// <summary>
        /// Deletes tracking numbers by TrackingNumId in one SaveChanges, used or not and whatever
        /// their pool; ids not found are ignored.
        /// </summary>
        public static OperateResult DeleteTrackNumObject(List<ErpTrackingNum> numbers)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                var ids = numbers.Select(n => n.TrackingNumId).ToList();
                db.ErpTrackingNum.RemoveRange(db.ErpTrackingNum.Where(n => ids.Contains(n.TrackingNumId)));
                db.SaveChanges();
                return new OperateResult();
            }
        }

        /// <summary>
        /// 号码加入运单号池：空号码略过；有重复或已在号码池中的号码时都不加入，Message 列出这些号码
        /// </summary>
        public static OperateResult SaveImportTrackNum(List<string> trackingNums, int trackingNumPoolId)
        {
            // Numbers are trimmed and blanks are dropped before any check, so " A1 " and "A1"
            // count as the same number.
            var numbers = trackingNums.Select(n => (n ?? "").Trim()).Where(n => n != "").ToList();
            using (EntityErpContainer db = new EntityErpContainer())
            {
                if (db.ErpTrackingNumPool.Find(trackingNumPoolId) == null)
                    return new OperateResult { HasError = true, Message = "运单号池不存在" };
                // Repeats within the list and numbers already stored in any pool are merged into
                // one list without duplicates; input A,A,B with B already stored reports A,B and
                // adds nothing.
                var repeated = numbers.GroupBy(n => n).Where(g => g.Count() > 1).Select(g => g.Key)
                    .Concat(db.ErpTrackingNum.Where(n => numbers.Contains(n.TrackingNum)).Select(n => n.TrackingNum).ToList()).Distinct().ToList();
                if (repeated.Count > 0)
                    return new OperateResult { HasError = true, Message = "运单号重复或已存在：" + string.Join(",", repeated) };
                // Reached only when nothing repeats, so the import is all or nothing.
                foreach (string number in numbers)
                    db.ErpTrackingNum.Add(new ErpTrackingNum { TrackingNumPoolId = trackingNumPoolId, TrackingNum = number, CreateTime = DateTime.Now });
                db.SaveChanges();
                // The count is taken after blanks are removed.
                return new OperateResult { Message = "导入" + numbers.Count + "个运单号" };
            }
        }

        /// <summary>
        /// 检查导入的 Excel（第 3 行为列名，列名见 HgViewSource 的 TrackingNumPool/Import），读出的数据放入 dt；返回错误信息
        /// </summary>
        public static StringBuilder CheckImportTrackingNumError(ref DataTable dt, string path)
        {
            StringBuilder errors = new StringBuilder();
            using (ExcelOperate excel = new ExcelOperate(path))
                dt = excel.GetNumSheetToDataTable(2);
            // A null table means the file could not be read as Excel; dt is replaced by an empty
            // table so the caller never gets null back.
            if (dt == null)
            {
                dt = new DataTable();
                return errors.Append("文件不是 Excel 文档<br/>");
            }
            // The header comes from the ChinaName of the view-source entry for field TrackingNum;
            // First throws if that entry is absent.
            HgViewSource column = ExcelBiz.GetHgViewSourceList("TrackingNumPool/Import", "TrackingNumPool").First(v => v.FieldName == "TrackingNum");
            // A missing column ends the check before any row is examined.
            if (!dt.Columns.Contains(column.ChinaName))
                return errors.Append("缺少列：" + column.ChinaName + "<br/>");
            // A cell that is not a string becomes null through "as string" and is then reported as
            // empty.
            var numbers = dt.Rows.Cast<DataRow>().Select(r => r[column.ChinaName] as string).ToList();
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // All stored numbers present in the sheet are fetched in one query; the values are
                // compared untrimmed here.
                var existing = db.ErpTrackingNum.Where(n => numbers.Contains(n.TrackingNum)).Select(n => n.TrackingNum).ToList();
                for (int i = 0; i < numbers.Count; i++)
                {
                    // Row numbers add 4 because data starts below the header on sheet row 3, so
                    // index 0 is row 4; IndexOf(...) < i flags only the second and later copies of
                    // a value, not its first occurrence.
                    if (string.IsNullOrWhiteSpace(numbers[i]))
                        errors.Append("第" + (i + 4) + "行：" + column.ChinaName + "不允许为空<br/>");
                    else if (existing.Contains(numbers[i]) || numbers.IndexOf(numbers[i]) < i)
                        errors.Append("第" + (i + 4) + "行：" + column.ChinaName + " " + numbers[i] + " 重复或已存在<br/>");
                }
            }
            // An empty builder means no problems were found.
            return errors;
        }

        /// <summary>
        /// 导入检查无误的 Excel 数据（列名为 viewSourceList 的 ChinaName）到运单号池
        /// </summary>
        public static OperateResult ImportTrackNumDataTable(DataTable dt, UserState user, List<HgViewSource> viewSourceList, int trackingNumPoolId)
        {
            // Unknown rows are not rechecked here, but SaveImportTrackNum still rejects the whole
            // batch if any number repeats.
            string column = viewSourceList.First(v => v.FieldName == "TrackingNum").ChinaName;
            return SaveImportTrackNum(dt.Rows.Cast<DataRow>().Select(r => r[column] as string).ToList(), trackingNumPoolId);
        }

        /// <summary>
        /// 订单配送还没有跟踪号的，按物流方式从运单号池取下一个未用的号码（号码标为已用并记下订单）
        /// </summary>
        internal static void TakeTrackingNum(EntityErpContainer db, List<int> orderIds)
        {
            // Only deliveries of the given orders that have a logistics mode are loaded, and those
            // that already carry a transit number are skipped below.
            foreach (ErpDelivery delivery in db.ErpDelivery.Where(d => orderIds.Contains(d.OrderId) && d.LogisticModeId != null).ToList())
            {
                if (!string.IsNullOrEmpty(delivery.LogisticTransitNo))
                    continue;
                // The lowest-id unused number is taken from any pool with the same logistics mode,
                // across pools.
                ErpTrackingNum next = (from n in db.ErpTrackingNum
                                       join p in db.ErpTrackingNumPool on n.TrackingNumPoolId equals p.TrackingNumPoolId
                                       where p.LogisticModeId == delivery.LogisticModeId && !n.IsUsed
                                       orderby n.TrackingNumId
                                       select n).FirstOrDefault();
                // When no free number exists, the delivery is left without one and no error is
                // raised.
                if (next == null)
                    continue;
                next.IsUsed = true;
                next.OrderId = delivery.OrderId;
                delivery.LogisticTransitNo = next.TrackingNum;
                // Saving inside the loop marks each number used before the next query, so two
                // deliveries of the same mode in one call never get the same number.
                db.SaveChanges();
            }
        }
    }
}
