/*
 * Keeps one browsing-history row per user, item and item kind, and lists those rows page by page.
 * AddHistoryRecord maps the incoming type code to a stored label. It then either updates the
 * matching row with a new time, name and count plus one, or inserts a new row, and writes an
 * operation log before saving. The paged query joins each row to HgUser for the real name and
 * orders newest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using calrivan.tools;
using calrivan.control;
using calrivan.entity.hr;
using calrivan.model.framework;
using calrivan.entity.framework;
using System.Data.Entity;
using calrivan.entity.hr.ViewEntity;

namespace calrivan.model.hr
{
    public class ProHistoryRecordBiz
    {
        #region 浏览记录查询

        public static PagedList<ProHistoryRecord> GetProHistoryRecordViewByPaging(
            ICollection<SQLQuery> filter,
            int pageIndex, int pageSize = 10)
        {
            using (var context = new EntityHrContainer())
            {
                StringBuilder sbSql = new StringBuilder();
                // The inner join on HgUser drops records whose user has no row, and RealName is
                // returned under the UserName column.
                sbSql.AppendLine(" SELECT RecordId, RecordName, RecordType, TypeCodeId, ProHistoryRecord.UserId, RealName as UserName, RecordTime, Record1, Record2, RecordCount FROM ProHistoryRecord  join HgUser on ProHistoryRecord.userId=HgUser.UserId");
                #region 分组合并查询条件

                // A null or empty filter lists all records; otherwise the first condition gets
                // WHERE and the rest AND.
                if (filter != null)
                {
                    bool isfirst = true;
                    foreach (var sqlQuery in filter)
                    {
                        if (isfirst)
                            sbSql.Append(" WHERE ").Append(sqlQuery.ToString());
                        else
                            sbSql.Append(" AND ").Append(sqlQuery.ToString());
                        isfirst = false;
                    }
                }
                #endregion
                var order = "RecordTime desc";
                return context.Database.ProcedurePager<ProHistoryRecord>(sbSql.ToString(), order, pageIndex, pageSize);
            }
        }
        #endregion

        #region 插入编辑浏览记录

        public static OperateResult AddHistoryRecord(string Name, string Type, int TypeCodeId, UserState userOperator)
        {
            // A null userOperator reads and writes nothing, and the result comes back without an
            // error. Only entity validation failures are caught into the result; other exceptions
            // reach the caller.
            var result = new OperateResult();
            try
            {
                using (EntityHrContainer context = new EntityHrContainer())
                {
                    if (userOperator != null)
                    {
                        // "Train" or kcfw map to the activity-course label, "Lesson" or kczj to
                        // the open-class label, and any other value, null included, to the
                        // activity-exam label. The lookup below uses the mapped label, so both
                        // spellings of one kind share a row.
                        if (Type == "Train" || Type == EnumResType.kcfw.ToString())        //门户的课程
                            Type = "活动课程";
                        else if (Type == "Lesson" || Type == EnumResType.kczj.ToString())  //门户的课程章节
                            Type = "公开课";
                        else
                            Type = "活动考试";
                        // A row is matched on TypeCodeId, user and mapped type. For example, user
                        // 12 opening lesson 7 a second time finds the first visit's row and raises
                        // its RecordCount by one instead of adding a row.
                        var proHistoryRecord = context.ProHistoryRecord.Where(p => p.TypeCodeId == TypeCodeId && p.UserId == userOperator.User.UserId && p.RecordType == Type).FirstOrDefault();//查询有没有浏览记录 有则修改 
                        if (proHistoryRecord != null)
                        {
                            var entry = context.Entry(proHistoryRecord);
                            // Marking the whole entry Modified writes every column on save; UserId
                            // and UserName are then excluded, so the stored owner and name keep
                            // their values.
                            entry.State = EntityState.Modified;
                            entry.Property(s => s.UserId).IsModified = false;
                            entry.Property(s => s.UserName).IsModified = false;

                            proHistoryRecord.RecordTime = DateTime.Now;
                            proHistoryRecord.RecordCount = proHistoryRecord.RecordCount + 1;
                            proHistoryRecord.RecordName = Name;
                        }
                        else
                        {
                            proHistoryRecord = new ProHistoryRecord();
                            proHistoryRecord.RecordName = Name;
                            proHistoryRecord.RecordType = Type;
                            proHistoryRecord.TypeCodeId = TypeCodeId;
                            proHistoryRecord.UserId = userOperator.User.UserId;
                            proHistoryRecord.UserName = userOperator.User.RealName;
                            proHistoryRecord.RecordTime = DateTime.Now;
                            proHistoryRecord.RecordCount = proHistoryRecord.RecordCount + 1;
                            context.ProHistoryRecord.Add(proHistoryRecord);
                        }
                        HgPermission actionpermission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                        OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "新增浏览记录" + proHistoryRecord.RecordId, actionpermission == null ? "" : actionpermission.PermissionCode, proHistoryRecord.RecordId.ToString(), "ProHistoryRecord", "");
                        // The update or the insert is written here by this single SaveChanges
                        // call.
                        context.SaveChanges();
                    }
                }
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                result.HasError = true;
                result.Message = ex.Message;
                return result;
            }
            return result;
        }
        #endregion
    }
}
