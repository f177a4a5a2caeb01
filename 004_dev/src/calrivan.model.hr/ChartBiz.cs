/*
 * Builds report and chart data for training exams with raw SQL. It covers right and error rates
 * per question, pass rates per department and paper, each account's best scores, and which
 * departments took part in each training. The paged methods share one pattern: a fixed query is
 * built in a StringBuilder, and each SQLQuery is appended as its string form after WHERE, then
 * AND. The text then goes with a fixed sort column, page index and page size to ProcedurePager.
 * The list methods splice an id array into an IN clause and run it with SqlQuery.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using calrivan.control;
using calrivan.tools;
using calrivan.entity.hr;

using calrivan.entity.hr.ViewEntity;
using calrivan.entity.framework;

namespace calrivan.model.hr
{
    public class ChartBiz
    {
        /// <summary>
        /// Answers are counted per question and judge result, then pivoted so each question gets
        /// RightNums and ErrorNums, joined with its question text and catalog. Percentinfo is right
        /// over total, and the CASE returns 0 when both counts are 0. For example, 3 right and 1
        /// error gives 3/4 = 0.75.
        /// </summary>
        public static PagedList<ReportChart> GetProTestAnswerViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            using (var db = new EntityHrContainer())
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(@"select QuestionCode,CatalogName,c.*,ResQuestion.QuestionText,ResQuestion.CatalogId,ResQuestion.HardGrade,case when (rightNums+errorNums)=0 then 0 else  CONVERT(decimal,rightNums)/(CONVERT(decimal,rightNums+errorNums)) end  Percentinfo,CatalogIdPath
 from (select QuestionId,'RightNums'=max(case when JudgeResult='right' then nums else 0 end),'ErrorNums'=max(case when JudgeResult='error' then nums else 0 end) from (select QuestionId,JudgeResult,COUNT(*)nums from ProTestAnswer group by QuestionId,JudgeResult) as b group by QuestionId ) as c join ResQuestion on c.QuestionId=ResQuestion.QuestionId 
 join HgCatalog  on ResQuestion.CatalogId=HgCatalog.CatalogId ");
                // Conditions go after the last join, so they act on the outer joined rows and can
                // use columns of c, ResQuestion or HgCatalog. The first one opens the WHERE clause
                // and each later one is joined with AND.
                if (filter != null)
                {
                    var first = true;

                    foreach (var q in filter)
                    {
                        if (first)
                            sb.Append(" WHERE ").Append(q.ToString());
                        else
                            sb.Append(" AND ").Append(q.ToString());

                        first = false;
                    }
                }

                var order = "QuestionId";

                return db.Database.ProcedurePager<ReportChart>(sb.ToString(), order, pageIndex, pageSize);
            }
        }

        /// <summary>
        /// For each account, paper and training, the highest-scoring grade row is taken. If a
        /// passing row also exists, its IsPass, GradeScore and GradeRate replace those of the best
        /// row. Accounts are then counted by department and pass flag and pivoted into PassNums and
        /// NoPassNums.
        /// </summary>
        public static PagedList<ReportOrginPass> GetProOrginChartViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            using (var db = new EntityHrContainer())
            {
                StringBuilder sb = new StringBuilder();

                // Every grouped row comes from at least one counted Y or N account, so the divisor
                // is at least 1. For example, 6 passes and 2 failures give 6/8 = 0.75.
                sb.Append(@"select d.TrainId,protrain.TrainName,PaperName,HgDept.*,d.NoPassNums,d.PassNums,CONVERT(decimal,PassNums)/(CONVERT(decimal,NoPassNums+PassNums)) Percentinfo from (select TrainId,PaperId,c.DeptId,'PassNums'=max(case when c.IsPass='Y' then c.countNum else 0 end),'NoPassNums'=max(case when c.IsPass='N' then c.countNum else 0 end) from
 (select COUNT(IsPass) countNum, IsPass,HgDept.DeptId,PaperId,TrainId from 
(select a.TrainId,a.GradeId,a.AccountId,a.PaperId,a.AttendPaperId,a.TotalScore,case b.IsPass when 'Y' then b.IsPass  else a.IsPass END IsPass,
 case b.IsPass when 'Y' then b.GradeScore else a.GradeScore end GradeScore ,
 case b.IsPass when 'Y' then b.GradeRate else a.GradeRate  end  GradeRate
 from 
  (select * from ProTestGrade a where not exists(select 1 from ProTestGrade where AccountId = a.AccountId and PaperId = a.PaperId and TrainId = a.TrainId and GradeScore > a.GradeScore)) as a 
  left join 
  (select * from ProTestGrade a where a.IsPass='Y' and not exists(select 1 from ProTestGrade where IsPass='Y' and AccountId = a.AccountId and PaperId = a.PaperId and TrainId = a.TrainId and GradeScore > a.GradeScore) )b on a.AccountId=b.AccountId and a.PaperId=b.PaperId and a.TrainId=b.TrainId)Chart 

 join HgUser on HgUser.UserId=Chart.AccountId
 join HgDept on HgUser.DeptId=HgDept.DeptId where Chart.IsPass in ('Y','N')
 group by HgDept.DeptId,IsPass,PaperId,TrainId
 ) as c group by DeptId,PaperId,TrainId
 ) d
  join HgDept on HgDept.DeptId=d.DeptId
 join ResPaper on ResPaper.PaperId=d.PaperId
  join ProTrain on protrain.TrainId=d.TrainId");
                if (filter != null)
                {
                    var first = true;

                    foreach (var q in filter)
                    {
                        if (first)
                            sb.Append(" WHERE ").Append(q.ToString());
                        else
                            sb.Append(" AND ").Append(q.ToString());

                        first = false;
                    }
                }

                var order = "DeptId";

                return db.Database.ProcedurePager<ReportOrginPass>(sb.ToString(), order, pageIndex, pageSize);
            }
        }

        /// <summary>
        /// For each training, paper and account in usrlist, Passscore is the best passing score and
        /// NoPassscore the best failing score, each 0 when no attempt of that kind exists. IsPass
        /// is 'N' exactly when Passscore is 0. Attempts of 55 (N) and 80 (Y) give 80, 55 and 'Y'.
        /// </summary>
        public static List<Gradeinfo> QueryGradeList(long[] usrlist)
        {
            // An empty array returns an empty list without a query, which also keeps the SQL from
            // ending in an empty IN ().
            if (usrlist.Length > 0)
            {
                string userlist = string.Format("select  PaperName,UserGrade.*,case UserGrade.Passscore when 0 then 'N' else 'Y' end IsPass  from (select TrainId,PaperId,AccountId,MAX(case when IsPass='Y' then GradeScore  else 0 end  ) Passscore,MAX(case when IsPass='N' then GradeScore else 0 end  ) NoPassscore  from ProTestGrade group by TrainId,PaperId,AccountId)as UserGrade join ResPaper on UserGrade.PaperId=ResPaper.PaperId where AccountId in({0})", string.Join(",", usrlist.ToArray()));

                using (var entity = new EntityHrContainer())
                {
                    return entity.Database.SqlQuery<Gradeinfo>(userlist).ToList();
                }
            }
            else
            {
                return new List<Gradeinfo>();
            }
        }



        /// <summary>
        /// Lists each training and department pair where at least one user of that department has a
        /// grade row, with training and department details. The distinct keyword drops repeats from
        /// users with several grade rows.
        /// </summary>
        public static PagedList<ProTrainChart> GetProTrainChartViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            using (var db = new EntityHrContainer())
            {
                StringBuilder sb = new StringBuilder();

                sb.Append(@" select  ProTrain.BeginTime,ProTrain.TrainId,b.DeptId,TrainName,TrainNo,HgDept.DeptName,HgDept.DeptIdPath from (select distinct TrainId,DeptId from ProTestGrade 
 join HgUser on HgUser.UserId=ProTestGrade.AccountId) b
 join HgDept on HgDept.DeptId= b.DeptId
  join ProTrain on ProTrain.TrainId=b.TrainId");
                if (filter != null)
                {
                    var first = true;

                    foreach (var q in filter)
                    {
                        if (first)
                            sb.Append(" WHERE ").Append(q.ToString());
                        else
                            sb.Append(" AND ").Append(q.ToString());

                        first = false;
                    }
                }

                var order = "BeginTime";

                return db.Database.ProcedurePager<ProTrainChart>(sb.ToString(), order, pageIndex, pageSize);
            }
        }


        /// <summary>
        /// Uses the same per-account aggregation as QueryGradeList, limited to the given trainings,
        /// and adds the user's DeptId, the paper's TotalScore and the test's beginTime. UsreScore
        /// is Passscore when IsPass is 'Y' and NoPassscore otherwise. For example, failing attempts
        /// of 40 and 55 give IsPass 'N' and UsreScore 55.
        /// </summary>
        public static List<ProGradeinfo> QueryDepGradeInfo(long[] Trainid)
        {
            if (Trainid.Length > 0)
            {
                string userlist = string.Format("select HgUser.DeptId,ResPaper.TotalScore,ProTrainTest.beginTime,info.*,case when IsPass='Y' then Passscore else NoPassscore end as UsreScore from (select  PaperName,UserGrade.*,case UserGrade.Passscore when 0 then 'N' else 'Y' end IsPass  from (select TrainId,PaperId,AccountId,MAX(case when IsPass='Y' then GradeScore  else 0 end  ) Passscore,MAX(case when IsPass='N' then GradeScore else 0 end  ) NoPassscore  from ProTestGrade group by TrainId,PaperId,AccountId)as UserGrade join ResPaper on UserGrade.PaperId=ResPaper.PaperId)info join ProTrainTest on ProTrainTest.PaperId=info.PaperId join ResPaper on ResPaper.PaperId=ProTrainTest.PaperId join HgUser on info.AccountId=HgUser.UserId where info.TrainId in({0})", string.Join(",", Trainid.ToArray()));

                // This query runs on an EntityFrameworkContainer, not the EntityHrContainer used
                // by the other methods here.
                using (var entity = new EntityFrameworkContainer())
                {
                    return entity.Database.SqlQuery<ProGradeinfo>(userlist).ToList();
                }
            }
            else
            {
                return new List<ProGradeinfo>();
            }
        }

    }
}
