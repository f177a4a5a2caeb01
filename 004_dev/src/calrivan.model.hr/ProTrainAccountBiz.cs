/*
 * Keeps the links between a training (TrainId) and its owners: rows with OwnerTypeCode 1 hold user
 * ids, as the import writes them, and rows with OwnerTypeCode 2 are matched against department
 * ids. Each method opens its own EntityHrContainer and disposes it before returning. Reads use raw
 * SQL or LINQ, while writes save changes and submit an operation log carrying the permission code
 * looked up for the caller's controller and action. The Excel import resolves each sheet row to a
 * user, drops users already linked or repeated in the sheet, and returns the new links as a
 * DataTable with row-numbered messages gathered in the OperateResult.
 */
using calrivan.control;
using calrivan.entity.framework;
using calrivan.tools;
using calrivan.model.framework;
using calrivan.entity.hr.ViewEntity;
using calrivan.entity.hr;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Text;

namespace calrivan.model.hr
{
	/// <summary>
	/// Static business methods only; no state is shared between calls beyond the database.
	/// </summary>
	public class ProTrainAccountBiz
	{
        /// <summary>
        /// 分页查询
        /// </summary>
        /// <param name="filter">查询条件</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页显示条数</param>
        /// <returns></returns>
        public static PagedList<ProTrainAccountEntity> GetProTrainAccountViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            using (var entity = new EntityHrContainer())
            {
                var sql = new StringBuilder();
                // Each account row is joined to its owning user and that user's department, so a
                // row whose OwnerId has no matching HgUser, or whose user has no matching HgDept,
                // is left out of the page.
                sql.AppendLine("SELECT ProTrainAccount.*,HgUser.RealName as OwnelName,HgUser.CreateTime,HgDept.DeptName,HgUser.LoginName,HgUser.UserCode from ProTrainAccount");             
                sql.AppendLine(" JOIN HgUser ON  ProTrainAccount.OwnerId=HgUser.USERID ");         
                sql.AppendLine(" JOIN HgDept ON HgDept.DeptId=HgUser.DeptId ");         
                // Each filter item is appended as raw SQL text: the first becomes the WHERE clause
                // and every later one is joined with AND. A null or empty filter leaves the query
                // unrestricted.
                if (filter != null)
                {
                    var first = true;
                    foreach (var query in filter)
                    {
                        if (first) sql.Append(" WHERE ").Append(query);
                        else sql.Append(" AND ").Append(query);
                        first = false;
                    }
                }
                // Sorts by the user's CreateTime from the join, newest first, and ProcedurePager
                // applies this ordering when cutting out the page.
                string order = "CreateTime DESC";
                return entity.Database.ProcedurePager<ProTrainAccountEntity>(sql.ToString(), order, pageIndex, pageSize);
            }
        }

        /// <summary>
        /// 获取部门 = DeptId
        /// </summary>
        /// <param name="trainid"></param>
        /// <returns></returns>
        public static List<ProTrainOrginEntity> GetProTrainOrginById(long trainid)
        {
            using (var entity = new EntityHrContainer())
            {
                var sql = new StringBuilder();
                // Lists every department with a [check] flag that is 'true' when this training has
                // an OwnerTypeCode 2 row whose OwnerId equals the DeptId. For example, with rows
                // for depts 5 and 7, depts 5 and 7 come back 'true' and all others 'false'; two
                // matching rows for one dept would return that dept twice.
                sql.AppendLine(
"SELECT HGDEPT.DEPTNAME AS name,HGDEPT.DeptId as id, HgDept.ParentDeptId as pid, case ISNULL(newTemp.OwnerId,-1) when -1 then 'false'  else 'true' END as [check]  FROM HgDept " +
 " left JOIN (select* from PROTRAINACCOUNT where   TRAINID=@TRAINID and OwnerTypeCode=2) newTemp ON  newTemp.OWNERID=HGDEPT.DEPTID  "
 );
                // The training id is passed as a parameter rather than being concatenated into the
                // SQL text.
                var pars = new[] { new SqlParameter("@TRAINID", trainid) };
                return entity.Database.SqlQuery<ProTrainOrginEntity>(sql.ToString(), pars).ToList();
            }
        }

		/// <summary>
        /// 查询一个实体对象
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public static ProTrainAccount GetProTrainAccountById(int id)
		{
			using (var entity = new EntityHrContainer())
			{
				return entity.ProTrainAccount.Find(id);
			}
		}

		public static OperateResult OpeateProTrainAccount(ProTrainAccount proTrainAccount, UserState userOperator)
		{
			var result = new OperateResult();
			try
			{
				using (var entity = new EntityHrContainer())
				{
					// A TrainAccountId of 0 marks a new row to insert; any other value attaches
					// the object as modified, so all of its columns are written back.
					if (proTrainAccount.TrainAccountId == 0)
					{
						entity.ProTrainAccount.Add(proTrainAccount);
					}
					else
					{
						entity.Entry(proTrainAccount).State = EntityState.Modified;
					}
					entity.SaveChanges();
				}

			    // The log is written only after SaveChanges succeeds; if no permission matches the
			    // controller and action, an empty permission code is logged.
			    var hgper = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
				OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "编辑ProTrainAccount信息：" + proTrainAccount.TrainAccountId, hgper == null ? "" : hgper.PermissionCode, proTrainAccount.TrainAccountId.ToString(), "ProTrainAccount", "");
			}
			catch (System.Data.Entity.Validation.DbEntityValidationException ex)
			{
				result = ex.ToOperateResult();
			}
			return result;
		}

        /// <summary>
        /// Makes the stored owners of one training and owner type match the given list: new owners
        /// are inserted, missing ones deleted, and shared ones left untouched.
        /// </summary>
        public static OperateResult OpeateProTrainAccountList(List<ProTrainAccount> proTrainAccountList, UserState userOperator)
        {
            var result = new OperateResult();
            try
            {
                using (var entity = new EntityHrContainer())
                {
                    //复制操作
                    var trainid = proTrainAccountList[0].TrainId;
                    // The first element supplies the training and owner type for the whole batch,
                    // so the list must contain at least one item.
                    var types = proTrainAccountList[0].OwnerTypeCode;
                    // Loaded up front because both branches delete from this set of currently
                    // stored rows.
                    var parentlist = entity.ProTrainAccount.Where(p => p.TrainId == trainid && p.OwnerTypeCode == types).ToList();

                    //清空操作
                    if (proTrainAccountList[0].OwnerId == 0)
                    {                      
                        // A clear request with nothing stored is reported as an error, and nothing
                        // is saved or logged.
                        if (parentlist.Count == 0)                     
                        {
                            result.HasError = true;
                            result.Message = "您未选择需要添加的组织架构！";
                            return result;
                        }
                        entity.ProTrainAccount.RemoveRange(parentlist);
                    }
                    else
                    {
                        //获取数据的交集从交集中删除重复的数据（DeptId，ParentDeptId）
                        var queryinfo = entity.ProTrainAccount.Where(p => p.TrainId == trainid && p.OwnerTypeCode == types).Select(p => p.OwnerId).ToArray();
                        var querylist = proTrainAccountList.Where(p => p.TrainId == trainid && p.OwnerTypeCode == types).Select(p => p.OwnerId).ToArray();
                        // Incoming items whose OwnerId is already stored are skipped, so existing
                        // rows keep their ids.
                        var copylist = proTrainAccountList.Where(p => !queryinfo.Contains(p.OwnerId)).ToList();
                        entity.ProTrainAccount.AddRange(copylist);
                        // This query is not limited by training or type, but the Except against
                        // parentlist below limits the deletions to this training and type. Both
                        // queries run in the same context, so a row present in both is the same
                        // tracked object and Except matches it.
                        var delBizProducts = entity.ProTrainAccount.Where(p => querylist.Contains(p.OwnerId)).ToList();
                        var querysc = parentlist.Except(delBizProducts).ToList();
                        entity.ProTrainAccount.RemoveRange(querysc);
                    }
                    // The inserts and deletes are committed together in this one SaveChanges.
                    entity.SaveChanges();
                }
                var hgper = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                // The batch is logged once, under the training id instead of a row id.
                OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "批量编辑ProTrainAccount信息：" + proTrainAccountList[0].TrainId, hgper == null ? "" : hgper.PermissionCode, proTrainAccountList[0].TrainId.ToString(), "ProTrainAccount", "");
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

		public static OperateResult DelProTrainAccountById(long id, UserState userOperator)
		{
			var result = new OperateResult();
			try
			{
				using (var entity = new EntityHrContainer())
				{
					// A missing id is reported as an error result, with nothing logged.
					var model = entity.ProTrainAccount.Find(id);
					if (model == null)
					{
						result.HasError = true;
						result.Message = string.Format("未找到记录，或该记录已删除！");
						return result;
					}
					entity.ProTrainAccount.Remove(model);

					var hgper = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
					// The operation log is submitted before SaveChanges runs, and any exception
					// from either call, not only validation errors, is turned into the result.
					OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "删除信息：" + model.TrainAccountId, hgper == null ? "" : hgper.PermissionCode, model.TrainAccountId.ToString(), "ProTrainAccount", "");
					entity.SaveChanges();
				}
			}
			catch (Exception ex)
			{
				result = ex.ToOperateResult();
			}
			return result;
		}


        /// <summary>
        /// 根据owerid和trainid删除数据
        /// </summary>
        /// <param name="trainId"></param>
        /// <param name="owerid"></param>
        /// <param name="userOperator"></param>
        /// <returns></returns>
        public static OperateResult DelProTrainAccountByOwerIdAndTrainId(long trainId,long owerid,UserState userOperator)
        {
            var result = new OperateResult();
            try
            {
                using (var entity = new EntityHrContainer())
                {
                    // Only OwnerTypeCode 2 rows are matched, so this removes a department link; if
                    // several rows match, just the first is removed.
                    var model = entity.ProTrainAccount.Where(p => p.OwnerId == owerid && p.TrainId == trainId && p.OwnerTypeCode == 2).FirstOrDefault();
                    if (model == null)
                    {
                        result.HasError = true;
                        result.Message = string.Format("未找到记录，或该记录已删除！");
                        return result;
                    }
                    entity.ProTrainAccount.Remove(model);

                    var hgper = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "删除信息：" + model.TrainAccountId, hgper == null ? "" : hgper.PermissionCode, model.TrainAccountId.ToString(), "ProTrainAccount", "");
                    entity.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 查询TrainAccount中是否已经有数据
        /// </summary>
        /// <param name="trainId"></param>
        /// <param name="owerid"></param>
        /// <returns></returns>
        public static int GetTrainAccount(long trainId, long owerid)
        {
            using (var entity = new EntityHrContainer())
            {
                // Counts the OwnerTypeCode 1 links of this user to this training; callers treat 0
                // as not yet linked.
                var account = entity.ProTrainAccount.Where(p => p.OwnerId == owerid && p.TrainId == trainId && p.OwnerTypeCode == 1).Count();
                return account;
            }
        }

        /// <summary>
        /// 把excel中的结果插入到本例datatable表中
        /// </summary>
        /// <param name="TrainId"></param>
        /// <param name="tb"></param>
        /// <param name="result"></param>
        /// <param name="i"></param>
        /// <param name="user"></param>
        private static void AddAccountMethod(int TrainId,DataTable tb,OperateResult result,int i,HgUser user)
        {
            // Three outcomes: a count of 0 may add a row, a count of 1 adds a message, and a
            // larger count does nothing.
            var trainsql = GetTrainAccount(TrainId, user.UserId);
            //如果值为0表示，该用户未授权
            if (trainsql < 1)
            {
                var type = true;
                //通过循环检查该用户是否在excel中已经重复授权
                for (var traindt=0;traindt<tb.Rows.Count;traindt++)
                {
                    if (user.UserId == Convert.ToInt32(tb.Rows[traindt]["OwnerId"]))
                    {
                        type = false;
                    }
                }
                if(type)
                {
                    var newRow = tb.NewRow();
                    // Column order matches the table built in ExcelImport: TrainId, OwnerId,
                    // IsFromBatch "N", IsReexam "N", and OwnerTypeCode 1.
                    newRow[0] = TrainId;
                    newRow[1] = user.UserId;
                    newRow[2] = "N";
                    newRow[3] = "N";
                    newRow[4] = 1;
                    tb.Rows.Add(newRow);
                }
            }
            else if(trainsql==1)
            {
                // The reported row number is i + 4; for example, the first data row (i = 0) is
                // reported as row 4.
                result.Message += "行号为 " + (i + 4) + " 且用户名为" + user.RealName + "已经授权,不能重复授权<br/>";
            }
        }

        /// <summary>
        /// 通过excel文件导入认证内容到系统中
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="TrainId"></param>
        /// <param name="result"></param>
        /// <param name="useroperator"></param>
        /// <returns></returns>
        public static DataTable ExcelImport(string fileName, int TrainId, OperateResult result, UserState useroperator)
        {
            // The user list is loaded once and then searched in memory for each sheet row.
            var userlist = UserBiz.GetUserList(true);
            DataTable dtable = new DataTable();
            dtable.Columns.Add("TrainId", typeof(long));
            dtable.Columns.Add("OwnerId", typeof(int));
            dtable.Columns.Add("IsFromBatch", typeof(string));
            dtable.Columns.Add("IsReexam", typeof(string));
            dtable.Columns.Add("OwnerTypeCode", typeof(int));
            //获取excel文件路径
            var userFile = WebSite.EnterpricePhysicalPath + "/" + useroperator.User.UserId + "/userImportData/";
            var baseFullPath = Path.GetFullPath(userFile);
            var filePath = Path.GetFullPath(Path.Combine(userFile, fileName));
            if (!filePath.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase))
            {
                result.HasError = true;
                result.Message += "文件路径无效,请重新上传后导入.<br/>";
                result.MapData.Add("message", result.Message);
                return dtable;
            }
            var excel = new ExcelOperate(filePath);
            // Columns are read by position: 0 is the user id, 1 the login name, and 2 the real
            // name. DBNull cells become 0 or an empty string.
            var dt2 = excel.GetNumSheetToDataTable(2);
            //循环excel文件表格
            for (var i = 0; i < dt2.Rows.Count; i++)
            {
                var id = dt2.Rows[i][0].GetType() == typeof(System.DBNull) ? 0 : Convert.ToInt32(dt2.Rows[i][0]);
                var loginName = dt2.Rows[i][1].GetType() == typeof(System.DBNull) ? "" : dt2.Rows[i][1].ToString();
                var realName = dt2.Rows[i][2].GetType() == typeof(System.DBNull) ? "" : dt2.Rows[i][2].ToString();
                // A row is matched by id first, then by login name only when the id is 0, then by
                // real name only when both are missing. For example, a row with id 0 and login
                // name "abc" is looked up by "abc" and its name cell is ignored.
                if (id != 0)
                {
                    var user = userlist.Where(p => p.UserId == id).FirstOrDefault();
                    if (user != null)
                    {
                        AddAccountMethod(TrainId, dtable, result, i, user);
                    }
                    else
                    {
                        result.Message += "行号为 " + (i + 4) + " 且编号为" + id + "的用户不存在系统中,请新增后导入.<br/>";
                    }
                }
                if (id == 0 && loginName != "")
                {
                    var user = userlist.Where(p => p.LoginName == loginName).FirstOrDefault();
                    // The count is not used here; a login name matching several users takes the
                    // first one.
                    var count = userlist.Where(p => p.LoginName == loginName).Count();
                    if (user != null)
                    {
                        AddAccountMethod(TrainId, dtable, result, i, user);
                    }
                    else
                    {
                        result.Message += "行号为 " + (i + 4) + " 且账号为" + loginName + "的用户不存在系统中,请新增后导入.<br/>";
                    }
                }
                if (id == 0 && loginName == "" && realName != "")
                {
                    var user = userlist.Where(p => p.RealName == realName).FirstOrDefault();
                    var count = userlist.Where(p => p.RealName == realName).Count();
                    if (user != null)
                    {
                        // A real name shared by more than one user is not resolved, and the row is
                        // left for manual entry.
                        if (count > 1)
                        {
                            result.Message += "行号为 " + (i + 4) + " 账号为" + loginName + "该用户,系统中存在重名情况，程序无法判断,请手动添加.<br/>";
                        }
                        else
                        {
                            AddAccountMethod(TrainId, dtable, result, i, user);
                        }
                    }
                    else
                    {
                        result.Message += "编号为 " + id + " 的用户不存在系统中,请新增后导入.<br/>";
                    }
                }
            }
            // The accumulated messages are also placed in MapData under "message"; the error flag
            // is set only by the path check, so rows that fail to resolve produce messages alone.
            result.MapData.Add("message", result.Message);
            return dtable;
        }
    }
}
