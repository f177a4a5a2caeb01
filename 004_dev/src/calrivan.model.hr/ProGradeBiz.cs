/*
 * Builds two paged admin queries over exam results as raw SQL and hands each to ProcedurePager on
 * its own EntityHrContainer. The first lists each test of a training with its training, type,
 * catalog and paper data plus a count of graded attempts. The second lists individual grade rows
 * with the user, paper and department. Both join the caller's SQLQuery items into one WHERE clause
 * and pass the sort as a separate order string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using calrivan.control;
using calrivan.entity.hr;
using calrivan.entity.framework;
using calrivan.model.framework;
using calrivan.tools;
using System.Data.SqlClient;
using System.Collections;
using calrivan.entity.hr.ViewEntity;

namespace calrivan.model.hr
{
    /// <summary>
    /// 考试成绩管理
    /// </summary>
    public class ProGradeBiz
    {
        #region 考试查询(后台)

        /// <summary>
        /// 后台：按条件分页查询考试信息汇总
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public static PagedList<PropaperEntity> GetProTrainPaperViewByPaging(
            ICollection<SQLQuery> filter,
            int pageIndex, int pageSize = 10)
        {
            using (var context = new EntityHrContainer())
            {
                StringBuilder sbSql = new StringBuilder();
                // GradeNums is a correlated subquery that counts ProTestGrade rows sharing this
                // row's PaperId and TrainId; for example, three graded attempts at paper 5 in
                // training 2 give GradeNums 3 on that test's row.
                sbSql.AppendLine("select TotalScore,ProTrain.TrainNo,ProTrainType.TrainTypeName,ProTrain.TrainName,ProTrainTest.*,HgCatalog.CatalogName,hgcatalog.CatalogIdPath,(select COUNT(*) from ProTestGrade where ProTestGrade.PaperId=ProTrainTest.PaperId and ProTestGrade.TrainId=ProTrainTest.TrainId) as GradeNums from  ProTrainTest");
                // These are inner joins, so a test is left out when its training, catalog, paper
                // or training type has no matching row.
                sbSql.AppendLine(" join ProTrain on ProTrain.TrainId=ProTrainTest.TrainId");
                sbSql.AppendLine(" join HgCatalog on ProTrain.CatalogId=HgCatalog.CatalogId");
                sbSql.AppendLine(" join ResPaper on ResPaper.PaperId=ProTrainTest.PaperId");
                sbSql.AppendLine(" join ProTrainType on ProTrain.TrainTypeId=ProTrainType.TrainTypeId");

                #region 分组合并查询条件

                // A null or empty filter adds no WHERE and returns every joined row. Otherwise the
                // first condition gets WHERE and each later one AND, so conditions A and B yield
                // "... WHERE A AND B"; each item's ToString() must be a complete SQL predicate.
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
                // The SELECT has no ORDER BY; newest BeginTime first is applied only through this
                // argument to the pager.
                var order = "BeginTime desc";
                return context.Database.ProcedurePager<PropaperEntity>(sbSql.ToString(), order, pageIndex, pageSize);
            }
        }
        #endregion

        #region 根据条件查询学员考试汇总详情
        /// <summary>
        /// 根据条件查询学员考试汇总详情
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public static PagedList<ProExamUserList> GetProTrainPaperUserListViewByPaging(ICollection<SQLQuery> filter,
           int pageIndex, int pageSize = 10)
        {
            using (var context = new EntityHrContainer())
            {
                StringBuilder sbSql = new StringBuilder();
                // One row per ProTestGrade record; inner joins drop grades whose user, paper or
                // the user's department has no row.
                sbSql.AppendLine("select HgDept.DeptIdPath,HgUser.RealName,HgUser.LoginName,HgUser.UserCode,ResPaper.PaperName,ProTestGrade.* from ProTestGrade");
                sbSql.AppendLine(" join HgUser on ProTestGrade.AccountId=hguser.UserId");
                sbSql.AppendLine(" join ResPaper on ProTestGrade.PaperId=ResPaper.PaperId");
                sbSql.AppendLine(" join HgDept on HgUser.DeptId=HgDept.DeptId");
                #region 分组合并查询条件

                // Conditions are joined the same way as in the summary query above.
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
                var order = "BeginTime desc";
                return context.Database.ProcedurePager<ProExamUserList>(sbSql.ToString(), order, pageIndex, pageSize);
            }
        }
        #endregion
    }
}
