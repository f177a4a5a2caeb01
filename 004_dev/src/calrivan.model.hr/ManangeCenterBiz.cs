/*
 * Builds raw SQL Server queries that list the trainings and tests open right now to a user. A row
 * qualifies if it is assigned to the user directly (OwnerTypeCode 1, OwnerId equal to the user id)
 * or to the user's department or any ancestor department (OwnerTypeCode 2). Each query is built in
 * a StringBuilder as two SELECT branches joined by UNION, and GetSearchOrginStr supplies the
 * department-path OR condition for the second branch. The query methods each open and dispose
 * their own context, and either materialize results with Database.SqlQuery or hand the text to
 * ProcedurePager. GetExamStatus and GetExamMenu are standalone lookups.
 */
using calrivan.control;
using calrivan.entity.framework;
using calrivan.entity.hr;
using calrivan.entity.hr.ViewEntity;
using calrivan.model.framework;
using calrivan.tools;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;

namespace calrivan.model.hr
{
    /// <summary>
    /// 管理中心 业务逻辑
    /// </summary>
    public class ManangeCenterBiz
    {
        /// <summary>
        /// Returns open items whose training type ProItem is 'test'. The top count goes into the
        /// outer select and into both branches: for top 0 an empty string is inserted and no limit
        /// applies, and for top 5 each one becomes 'top 5'. UNION drops rows found by both
        /// branches, so a test assigned both directly and through a department is listed once.
        /// </summary>
        public static List<ProTrainManageTestEntity> ViewOwnerTestActive(UserState operateUser, int top = 0)
        {
            using (EntityHrContainer ser = new EntityHrContainer())
            {
                StringBuilder sbsql = new StringBuilder();
                sbsql.AppendFormat(" select {0} * from (  select {0} ProTrain.TrainName,ProTrainType.ProItem,ProTrainTest.* from ProTrain ", top > 0 ? "top " + top : "");
                sbsql.Append(" join  ProTrainAccount on ProTrain.TrainId=ProTrainAccount.TrainId ");
                sbsql.Append(" join ProTrainTest on ProTrain.TrainId=ProTrainTest.TrainId");
                sbsql.Append(" join  ProTrainType on ProTrainType.TrainTypeId=ProTrain.TrainTypeId ");
                sbsql.Append(" where   GETDATE() between ProTrain.BeginTime and  ProTrain.EndTime and  ProTrainAccount.OwnerTypeCode=1  and OwnerId=" + operateUser.User.UserId);
                sbsql.AppendFormat(" and  ProItem='test'");
                sbsql.Append(" union  ");
                sbsql.AppendFormat(" select {0} ProTrain.TrainName,ProTrainType.ProItem,ProTrainTest.* from ProTrain ", top > 0 ? "top " + top : "");
                sbsql.Append(" join ProTrainTest on ProTrain.TrainId=ProTrainTest.TrainId");
                sbsql.Append(" join ProTrainType on ProTrainType.TrainTypeId=ProTrain.TrainTypeId ");
                // ProItem inside the EXISTS subquery refers to the outer query's ProTrainType row,
                // so the type filter still applies to this branch.
                sbsql.AppendFormat(" where  GETDATE() between ProTrain.BeginTime and  ProTrain.EndTime and  exists( select DeptIdPath from   ProTrainAccount join HgDept on HgDept.DeptId=ProTrainAccount.OwnerId where ProTrainAccount.TrainId=ProTrain.TrainId and OwnerTypeCode=2  and  ({0} )  and  ProItem='{1}') ) as Temp order by BeginTime desc", GetSearchOrginStr(operateUser.Dept.DeptIdPath), "test");
                // ToList runs the query while the context is open; returning the deferred SqlQuery
                // result would enumerate it after the using block disposed the context.
                return ser.Database.SqlQuery<ProTrainManageTestEntity>(sbsql.ToString()).ToList();
            }
        }

        /// <summary>
        /// Same two-branch shape as ViewOwnerTestActive, but for 'lesson' trainings, selecting only
        /// name, type, time window and id. The department branch checks accounts through EXISTS
        /// instead of a join, so a training linked to several matching departments still yields one
        /// row.
        /// </summary>
        public static List<ProTrainManageTrainEntity> ViewOwnerTrainActive(UserState operateUser, int top = 0)
        {
            using (EntityHrContainer ser = new EntityHrContainer())
            {
                StringBuilder sbsql = new StringBuilder();
                sbsql.AppendFormat(" select {0} * from ( select {0} ProTrain.TrainName,ProTrainType.ProItem,ProTrain.BeginTime,ProTrain.EndTime,ProTrain.TrainId from ProTrain ", top > 0 ? "top " + top : "");
                sbsql.Append(" join  ProTrainAccount on ProTrain.TrainId=ProTrainAccount.TrainId ");
                sbsql.Append(" join  ProTrainType on ProTrainType.TrainTypeId=ProTrain.TrainTypeId ");
                sbsql.Append(" where   GETDATE() between ProTrain.BeginTime and  ProTrain.EndTime and ProTrainAccount.OwnerTypeCode=1  and OwnerId=" + operateUser.User.UserId);
                sbsql.AppendFormat(" and  ProItem='{0}'", "lesson");
                sbsql.Append(" union  ");
                sbsql.AppendFormat(" select {0} ProTrain.TrainName,ProTrainType.ProItem,ProTrain.BeginTime,ProTrain.EndTime,ProTrain.TrainId from ProTrain ", top > 0 ? "top " + top : "");
                sbsql.Append("    join  ProTrainType on ProTrainType.TrainTypeId=ProTrain.TrainTypeId   ");
                sbsql.AppendFormat(" where  GETDATE() between ProTrain.BeginTime and  ProTrain.EndTime and  exists( select DeptIdPath from   ProTrainAccount join HgDept on HgDept.DeptId=ProTrainAccount.OwnerId where ProTrainAccount.TrainId=ProTrain.TrainId and OwnerTypeCode=2  and  ({0} )  and  ProItem='{1}') ) as Temp order by BeginTime desc", GetSearchOrginStr(operateUser.Dept.DeptIdPath), "lesson");
                return ser.Database.SqlQuery<ProTrainManageTrainEntity>(sbsql.ToString()).ToList();
            }
        }
        /// <summary>
        /// Returns the grade row's StatusCode as a string, or '未开始' when ProTestGradeBiz finds no
        /// row.
        /// </summary>
        public static string GetExamStatus(long tranid = 0, long pid = 0)
        {
            string re = "未开始";
            ProTestGrade ptgrad = ProTestGradeBiz.GetProTestGradeByTrainAndPid(pid, tranid);
            if (ptgrad != null)
            {
                re = ptgrad.StatusCode.ToString();
            }
            return re;
        }

        /// <summary>
        /// Builds an OR chain matching the given department path and every prefix of it that ends
        /// in '/'. For '/1/5/9/' the trailing slash is trimmed and Split yields '', '1', '5', '9'.
        /// The loop then emits DeptIdPath = '/' or '/1/' or '/1/5/' or '/1/5/9/', and the final
        /// 'or' is removed. Single quotes in a segment are doubled so the value stays inside its
        /// SQL literal. An empty path still yields the single clause '/', so Remove always has two
        /// characters to drop; a null path throws.
        /// </summary>
        public static string GetSearchOrginStr(string path)
        {
            string paths = "";
            StringBuilder sbsql = new StringBuilder();
            string[] ps = path.TrimEnd('/').Split('/');
            foreach (string p in ps)
            {
                paths = paths + p + "/";
                sbsql.AppendFormat(" DeptIdPath = '{0}' or", paths.Replace("'", "''"));
            }
            return sbsql.ToString().Remove(sbsql.ToString().Length - 2, 2);
        }
        /// <summary>
        /// /获取直属研修课
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="top"></param>
        /// <returns></returns>
        public List<ResLesson> ViewOwnerLesson(long userid, int top = 0)
        {
            using (EntityHrContainer ser = new EntityHrContainer())
            {
                StringBuilder sbsql = new StringBuilder();
                // top is always emitted, so the default of 0 gives 'select top 0' and an empty
                // list; callers need a positive count. Rows match on OwnerId alone, with no
                // OwnerTypeCode check.
                sbsql.AppendFormat(" select top {0} * from ProTrainLesson ", top);
                sbsql.Append(" join  ProTrainAccount on ProTrainLesson.TrainId=ProTrainAccount.TrainId ");
                sbsql.Append(" where   GETDATE() between BeginTime and EndTime and OwnerId=" + userid);
                return ser.Database.SqlQuery<ResLesson>(sbsql.ToString()).ToList();
            }
        }
        /// <summary>
        /// 获取直属研修考试
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="top"></param>
        /// <returns></returns>
        public List<ResLesson> ViewOwnerExam(long userid, int top = 0)
        {
            using (EntityHrContainer ser = new EntityHrContainer())
            {
                StringBuilder sbsql = new StringBuilder();
                // As in ViewOwnerLesson, the default top of 0 returns no rows; the join here is to
                // ProTrainTest.
                sbsql.AppendFormat(" select top {0} * from ProTrainTest ", top);
                sbsql.Append(" join  ProTrainAccount on ProTrainTest.TrainId=ProTrainAccount.TrainId ");
                sbsql.Append(" where   GETDATE() between BeginTime and EndTime and OwnerId=" + userid);
                return ser.Database.SqlQuery<ResLesson>(sbsql.ToString()).ToList();
            }
        }

        /// <summary>
        /// Pages the open lesson trainings assigned directly or by department. The inner join to
        /// ProTrainLesson keeps only trainings that have lesson rows. Ordering and page slicing are
        /// left to ProcedurePager, which receives the unordered UNION text, the order string as
        /// given, and the page index and size.
        /// </summary>
        public static PagedList<ProTrainManageTrainEntity> GetOwnerTrainViewByPaging(UserState operateUser, int pageIndex, int pageSize = 10, long option = 0, string order = "")
        {
            string where = "";
            // option 0 means no catalog filter. Otherwise the catalog path must contain the id as
            // a whole segment: option 12 gives like '%/12/%', which matches '/3/12/40/' but not
            // '/3/120/'.
            if (option != 0)
            {
                where = string.Format(" and HgCatalog.CatalogIdPath like '%/{0}/%'", option);
            }
            using (EntityHrContainer ser = new EntityHrContainer())
            {
                StringBuilder sbsql = new StringBuilder();
                sbsql.AppendFormat(" select  ProTrain.*,ProTrainType.ProItem from ProTrain ");
                sbsql.Append(" join  ProTrainAccount on ProTrain.TrainId=ProTrainAccount.TrainId ");
                sbsql.Append(" join ProTrainLesson on ProTrain.TrainId=ProTrainLesson.TrainId");
                sbsql.Append(" join  ProTrainType on ProTrainType.TrainTypeId=ProTrain.TrainTypeId ");
                sbsql.Append(" join HgCatalog on ProTrain.CatalogId=HgCatalog.CatalogId");
                sbsql.AppendFormat(" where   GETDATE() between ProTrain.BeginTime and  ProTrain.EndTime and ProTrainAccount.OwnerTypeCode=1  and OwnerId={0} {1}", operateUser.User.UserId, where);
                sbsql.AppendFormat(" and  ProItem='lesson'");
                sbsql.Append(" union  ");
                sbsql.AppendFormat(" select ProTrain.*,ProTrainType.ProItem from ProTrain  ");
                sbsql.Append(" join ProTrainLesson on ProTrain.TrainId=ProTrainLesson.TrainId");
                sbsql.Append(" join  ProTrainType on ProTrainType.TrainTypeId=ProTrain.TrainTypeId  ");
                sbsql.Append(" join HgCatalog on ProTrain.CatalogId=HgCatalog.CatalogId");
                // Here the catalog filter sits inside the EXISTS subquery, where it still refers
                // to the outer HgCatalog row.
                sbsql.AppendFormat(" where  GETDATE() between ProTrain.BeginTime and  ProTrain.EndTime and  exists( select DeptIdPath from   ProTrainAccount join HgDept on HgDept.DeptId=ProTrainAccount.OwnerId where ProTrainAccount.TrainId=ProTrain.TrainId and OwnerTypeCode=2  and  ({0} )  and  ProItem='{1}' {2})", GetSearchOrginStr(operateUser.Dept.DeptIdPath), "lesson", where);
                string strOrder = order;
                return ser.Database.ProcedurePager<ProTrainManageTrainEntity>(sbsql.ToString(), strOrder, pageIndex, pageSize);
            }
        }
        public static PagedList<ProTrainManageTestEntity> GetOwnerExamViewByPaging(UserState operateUser, int pageIndex, int pageSize = 10, long option = 0, string order = "")
        {
            string where = "";
            if (option != 0)
            {
                where = string.Format(" and HgCatalog.CatalogIdPath like '%/{0}/%'", option);
            }
            using (EntityHrContainer ser = new EntityHrContainer())
            {
                StringBuilder sbsql = new StringBuilder();
                // ExamCount is a per-row correlated count of ProTestGrade rows for the same
                // training and paper.
                sbsql.AppendFormat(" select  ProTrain.TrainName,ProTrainType.ProItem,ProTrainTest.*,(select COUNT(*) from ProTestGrade where ProTestGrade.TrainId=ProTrainTest.TrainId and  ProTestGrade.PaperId=ProTrainTest.PaperId ) as ExamCount from ProTrain ");
                sbsql.Append(" join  ProTrainAccount on ProTrain.TrainId=ProTrainAccount.TrainId ");
                sbsql.Append(" join ProTrainTest on ProTrain.TrainId=ProTrainTest.TrainId");
                sbsql.Append(" join  ProTrainType on ProTrainType.TrainTypeId=ProTrain.TrainTypeId ");
                sbsql.Append(" join ResPaper on ResPaper.PaperId=ProTrainTest.PaperId");
                // Unlike the lesson paging method, the catalog filter applies to the paper's
                // catalog, reached through ResPaper, not to the training's catalog.
                sbsql.Append(" join HgCatalog on ResPaper.CatalogId=HgCatalog.CatalogId");
                sbsql.AppendFormat("   where   GETDATE() between ProTrain.BeginTime and  ProTrain.EndTime  and ProTrainAccount.OwnerTypeCode=1  and OwnerId={0} {1}", operateUser.User.UserId, where);
                sbsql.AppendFormat(" and  ProItem='test'");
                sbsql.Append(" union  ");
                sbsql.AppendFormat(" select ProTrain.TrainName,ProTrainType.ProItem,ProTrainTest.*,(select COUNT(*) from ProTestGrade where ProTestGrade.TrainId=ProTrainTest.TrainId and  ProTestGrade.PaperId=ProTrainTest.PaperId ) as ExamCount from ProTrain ");
                sbsql.Append(" join ProTrainTest on ProTrain.TrainId=ProTrainTest.TrainId");
                sbsql.Append(" join ProTrainType on ProTrainType.TrainTypeId=ProTrain.TrainTypeId ");
                sbsql.Append(" join ResPaper on ResPaper.PaperId=ProTrainTest.PaperId");
                sbsql.Append(" join HgCatalog on ResPaper.CatalogId=HgCatalog.CatalogId");
                sbsql.AppendFormat("   where GETDATE() between ProTrain.BeginTime and  ProTrain.EndTime and  exists( select DeptIdPath from  ProTrainAccount join HgDept on HgDept.DeptId=ProTrainAccount.OwnerId where ProTrainAccount.TrainId=ProTrain.TrainId and OwnerTypeCode=2  and  ({0} )  and  ProItem='{1}' {2})", GetSearchOrginStr(operateUser.Dept.DeptIdPath), "test", where);
                string strOrder = order;
                return ser.Database.ProcedurePager<ProTrainManageTestEntity>(sbsql.ToString(), strOrder, pageIndex, pageSize);
            }
        }

        public static List<HgCatalog> GetExamMenu()
        {
            // Selects the children of the root catalog whose TypeCode is 'exampaper' and whose
            // ParentCatalogId is 0. With no such root the comparison is against NULL and the list
            // is empty. With several, SQL Server raises an error, because the subquery must return
            // a single value.
            string sql = "select * from HgCatalog where ParentCatalogId=(select CatalogId from HgCatalog where TypeCode='exampaper' and ParentCatalogId=0)";
            // HgCatalog is read through EntityFrameworkContainer, not the HR container the other
            // methods use.
            using (EntityFrameworkContainer ser = new EntityFrameworkContainer())
            {
                return ser.Database.SqlQuery<HgCatalog>(sql).ToList();
            }
        }



    }
}
