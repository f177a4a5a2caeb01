/*
 * Returns paged personal history lists for exams, training lessons and activities. Each method
 * selects rows from one grade table joined to training tables and appends each SQLQuery as a WHERE
 * or AND condition. It then passes the text to ProcedurePager with a fixed BeginTime order, newest
 * first.
 */
using System.Linq;
using System.Text;
using System.Collections.Generic;
using calrivan.entity.hr;
using calrivan.control;
using calrivan.tools;
using System.Data.Entity;
using calrivan.entity.framework;
using calrivan.entity.hr.ViewEntity;

namespace calrivan.model.hr
{
    public class ManageExam
    {
        /// <summary>
        /// 获取考试历史记录列表
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public static PagedList<ProHistoryExam> GetOwnerHistoryExamViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            using (var db = new EntityHrContainer())
            {
                StringBuilder sb = new StringBuilder();
                
                // Each ProTestGrade row repeats once per ProTrainAccount row sharing its TrainId
                // and once per ProTrainTest row sharing its PaperId, unless the filters narrow
                // these joins. TrainId and PaperId exist in more than one joined table, so
                // conditions on them need a table prefix.
                sb.AppendLine(" select ProTestGrade.* from ProTestGrade  ");
                sb.Append(" join  ProTrainAccount on ProTestGrade.TrainId=ProTrainAccount.TrainId ");
                sb.Append(" join ProTrainTest on ProTestGrade.PaperId=ProTrainTest.PaperId");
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

                // The sort column is qualified with the table name so that it refers to the grade
                // row's BeginTime.
                var order = "ProTestGrade" + ".BeginTime desc";

                return db.Database.ProcedurePager<ProHistoryExam>(sb.ToString(), order, pageIndex, pageSize);
            }
        }

        /// <summary>
        ///获取培训历史记录
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public static PagedList<ProHistoryTrain> GetOwnerHistoryTrainViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            using (var db = new EntityHrContainer())
            {
                StringBuilder sb = new StringBuilder();
                // Lesson grades follow the same pattern. A ProTrainGrade row repeats for each
                // ProTrainAccount row matching its TrainId and each ProTrainLesson row matching
                // its LessonId.
                sb.AppendLine(" select ProTrainGrade.* from ProTrainGrade  ");
                sb.Append("  join  ProTrainAccount on ProTrainGrade.TrainId=ProTrainAccount.TrainId ");
                sb.Append("  join ProTrainLesson on ProTrainGrade.LessonId=ProTrainLesson.LessonId");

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

                var order = "ProTrainGrade" + ".BeginTime desc";

                return db.Database.ProcedurePager<ProHistoryTrain>(sb.ToString(), order, pageIndex, pageSize);
            }
        }

         /// <summary>
        ///获取活动历史记录
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public static PagedList<ProHistoryActive> GetOwnerHistoryActiveViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            using (var db = new EntityHrContainer())
            {
                StringBuilder sb = new StringBuilder();
                // Each ProGrade row gains the training's name, begin and end times and the
                // training type's ProItem, joined through TrainId and then TrainTypeId.
                sb.AppendLine(" select ProGrade.*,ProTrain.TrainName,ProTrain.BeginTime,ProTrain.EndTime,ProTrainType.ProItem from ProGrade  ");
                sb.Append(" join ProTrain on ProTrain.TrainId=ProGrade.TrainId");
                 sb.Append(" join ProTrainType on ProTrainType.TrainTypeId=ProTrain.TrainTypeId");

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

                // Activities are ordered by the training's BeginTime, newest first, not by a time
                // on the grade row.
                var order = "ProTrain" + ".BeginTime desc";

                return db.Database.ProcedurePager<ProHistoryActive>(sb.ToString(), order, pageIndex, pageSize);
            }
        }
        
  
       
    }
}
