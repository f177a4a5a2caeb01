/*
 * Runs the training and exam module end to end through its MVC controllers and business classes.
 * Most tests log in a seeded user, call controller actions built by Ctrl, and check the returned
 * OperateResult, view data or database rows. Seeded activities, papers and lessons are found by
 * their codes through Id, which queries the HR database directly. TakeExam is shared by several
 * tests: it opens the exam page, posts answers keyed by question code with the guid the page
 * handed out, and reads back the grade row. Expected scores, counts and messages follow from the
 * seeded questions, participants and comments.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using calrivan.control;
using calrivan.entity.framework;
using calrivan.entity.hr;
using calrivan.entity.hr.ViewEntity;
using calrivan.model.hr;
using calrivan.tools;
using calrivan.ui.hr.PaperManage;
using Newtonsoft.Json;
using Xunit;

namespace calrivan.tests
{
    /// <summary>
    /// 培训活动、讲师与课程、参加人员、在线考试与学习、阅卷、成绩与统计（示例数据：活动 A002 学习、A003 考试，试卷 P101 固定卷、P102 随机卷）
    /// </summary>
    public class TrainExamTests
    {
        /// <summary>
        /// xUnit creates a new instance of the test class for every test, so this runs before each
        /// test and gives it a fresh request context.
        /// </summary>
        public TrainExamTests()
        {
            TestSite.NewRequest();
        }

        /// <summary>
        /// The route's controller name is the type name with "Controller" removed, so
        /// ProTrainManageController becomes ProTrainManage. The optional form supplies request
        /// fields that actions read themselves, such as trainList, txtSearchKey or StatusCode.
        /// </summary>
        private static T Ctrl<T>(string action, NameValueCollection form = null) where T : Controller, new()
        {
            return TestSite.Controller<T>(typeof(T).Name.Replace("Controller", ""), action, form);
        }

        /// <summary>
        /// Returns the first long from a raw query and disposes the context. First throws on an
        /// empty result, so a missing seed code fails at lookup rather than in a later assertion.
        /// Each call opens a new context, so every property read below runs its query again.
        /// </summary>
        private static long Id(string sql)
        {
            using (var db = new EntityHrContainer())
                return db.Database.SqlQuery<long>(sql).First();
        }

        // 示例数据按编号查找（登录后）：考试活动 A003、学习活动 A002 及其中的试卷和课程
        private static long A003 { get { return Id("select TrainId from ProTrain where TrainNo = 'A003'"); } }
        private static long A002 { get { return Id("select TrainId from ProTrain where TrainNo = 'A002'"); } }
        private static long P101 { get { return Id("select PaperId from ResPaper where PaperNo = 'P101'"); } }
        private static long P102 { get { return Id("select PaperId from ResPaper where PaperNo = 'P102'"); } }

        /// <summary>
        /// Finds the ProTrainTest item that links paperId to exam activity A003, narrowed to int
        /// for the OnLineExamController.Index calls.
        /// </summary>
        private static int Exam(long paperId)
        {
            return (int)Id("select ItemId from ProTrainTest where TrainId = " + A003 + " and PaperId = " + paperId);
        }

        /// <summary>
        /// The join to ResLesson lets a lesson item be named by LessonCode. For example,
        /// Lesson("L001") gives the item id of lesson L001 within activity A002.
        /// </summary>
        private static int Lesson(string lessonCode)
        {
            return (int)Id("select ItemId from ProTrainLesson join ResLesson on ResLesson.LessonId = ProTrainLesson.LessonId where TrainId = " + A002 + " and LessonCode = '" + lessonCode + "'");
        }

        [Fact]
        public void TrainingTypesAreAddedEditedAndOnlyNonSystemOnesDeleted()
        {
            TestSite.Login("admin");
            var type = new ProTrainType { TrainTypeNo = "T009", TrainTypeName = "综合活动", ProItem = "lesson,test,", IsSystem = "N" };
            // Edit writes the new TrainTypeId back onto the object, so the second call edits the
            // same row and the later lookup and delete can use the id.
            AccountTests.Ok(Ctrl<ProTrainTypeManageController>("Edit").Edit(type));
            type.TrainTypeName = "综合培训";
            AccountTests.Ok(Ctrl<ProTrainTypeManageController>("Edit").Edit(type));
            // Only the name is read back from the database. ProItem and IsSystem come from the
            // passed object, whose trailing comma in "lesson,test," is expected to be gone after
            // Edit.
            Assert.Equal("综合培训 lesson,test N", string.Join(" ", ProTrainBiz.GetProTrainTypeById(type.TrainTypeId).TrainTypeName, type.ProItem, type.IsSystem));
            // Type 1 is expected to be a system type. Del refuses it with one message that covers
            // both a missing and a system record.
            Assert.Equal("未找到id为1的记录，或该记录是系统默认项无法删除！", TestSite.Result(Ctrl<ProTrainTypeManageController>("Del").Del(1)).Message);
            AccountTests.Ok(Ctrl<ProTrainTypeManageController>("Del").Del((int)type.TrainTypeId));
        }

        [Fact]
        public void TrainingsKeepUniqueCodesAndAreDeletedWithTheirItemsByTheStoredProcedure()
        {
            TestSite.Login("admin");
            // Code A001 is checked with id 0, as for a new record. It must report an error because
            // a seeded activity already uses that code.
            Assert.True(TestSite.Result(Ctrl<ProTrainManageController>("ValitaeProTrainCode").ValitaeProTrainCode("A001", 0)).HasError);
            var ids = new List<long>();
            foreach (string name in new[] { "消防演练", "临时活动" })
            {
                var train = new ProTrain { TrainTypeId = 1, TrainName = name, Introduction = "全员%E5%8F%82%E5%8A%A0" };
                // Edit fills train.TrainId, which is collected so the deletions below can target
                // each new activity.
                OperateResult saved = TestSite.Result(Ctrl<ProTrainManageController>("Edit").Edit(train, new Photoinfo()));
                Assert.False(saved.HasError, saved.Message);
                ids.Add(train.TrainId);
            }
            Assert.Equal("全员参加", ProTrainBiz.GetProTrainById(ids[0]).Introduction);
            // A paper is attached to the first activity so the deletion can be shown to remove its
            // paper items too.
            AccountTests.Ok(Ctrl<ProTrainManageController>("ProTrainTestEdit").ProTrainTestEdit(new ProTrainTest { TrainId = ids[0], PaperId = 1, PaperName = "安全生产知识测试卷", AllowTimes = 1 }));

            // Del reads the activities to delete from the trainList JSON as well as its id
            // argument; both name the first activity here.
            var form = new NameValueCollection { { "trainList", JsonConvert.SerializeObject(new[] { new { TrainId = ids[0], TrainNo = "X" } }) } };
            Assert.Equal("1个活动已删除。", TestSite.Result(Ctrl<ProTrainManageController>("Del", form).Del((int)ids[0])).Message);
            // Deleting an activity that is already gone is reported as a failure count rather than
            // an exception.
            Assert.Equal("1个活动删除失败。", TestSite.Result(Ctrl<ProTrainManageController>("Del", form).Del((int)ids[0])).Message);
            Assert.Empty(ProTrainBiz.QueryProTrainTestView(ids[0]));
            form = new NameValueCollection { { "trainList", JsonConvert.SerializeObject(new[] { new { TrainId = ids[1] } }) } };
            // The activity removed is the one named in trainList, not the 0 argument, as the null
            // read-back of ids[1] shows.
            Assert.Equal("1个活动已删除。", TestSite.Result(Ctrl<ProTrainManageController>("DeleteTrainByIds", form).DeleteTrainByIds(0)).Message);
            Assert.Null(ProTrainBiz.GetProTrainById(ids[1]));
        }

        [Fact]
        public void LessonsAndPapersAreAttachedOnceAndLessonHoursKeptWhenNoneGiven()
        {
            TestSite.Login("admin");
            var lesson = new ResLesson { LessonCode = "L-T1", LessonName = "灭火器使用", LessonTypeCode = "normal", LectuerId = 1, LectuerName = "王安全", LessonHour = 1.5m };
            // The third argument is the lesson's HTML content. Opening the edit page returns it
            // through ViewBag.Content.
            AccountTests.Ok(Ctrl<LessonManageController>("Edit").Edit(lesson, new Photoinfo(), "<p>提、拔、握、压</p>"));
            // A second lesson with the same code is refused with the duplicate-code message even
            // though its other fields are empty.
            Assert.Equal("课程编号已存在", TestSite.Result(Ctrl<LessonManageController>("Edit").Edit(new ResLesson { LessonCode = "L-T1" }, new Photoinfo())).Message);
            Assert.Equal("<p>提、拔、握、压</p>", ((ViewResult)Ctrl<LessonManageController>("Edit").Edit(lesson.LessonId)).ViewBag.Content);

            var item = new ProTrainLesson { TrainId = A002, LessonId = lesson.LessonId, LessonName = lesson.LessonName };
            AccountTests.Ok(Ctrl<ProTrainManageController>("ProTrainLessonEdit").ProTrainLessonEdit(item));
            // The same lesson cannot be attached twice to one activity.
            Assert.Equal("已经录入，不能重复选择课程", TestSite.Result(Ctrl<ProTrainManageController>("ProTrainLessonEdit").ProTrainLessonEdit(new ProTrainLesson { TrainId = A002, LessonId = lesson.LessonId })).Message);
            // The item carried no LessonHour, so attaching it leaves the lesson's own 1.5 hours
            // unchanged.
            Assert.Equal(1.5m, ResLessonBiz.GetResLessonById(lesson.LessonId).LessonHour);
            // P101 is already attached to A003 in the seed data. Adding it again is refused with a
            // message that includes the paper's name.
            Assert.Equal("试卷名称为安全知识考试（固定卷） 已经存在于该活动，无法添加", TestSite.Result(Ctrl<ProTrainManageController>("ProTrainTestEdit").ProTrainTestEdit(new ProTrainTest { TrainId = A003, PaperId = P101 })).Message);

            // The lesson is detached from the activity before the lesson itself is deleted.
            AccountTests.Ok(Ctrl<ProTrainManageController>("DelProTrainLesson").DelProTrainLesson((int)item.ItemId));
            AccountTests.Ok(Ctrl<LessonManageController>("Del").Del((int)lesson.LessonId));
            // Deleting the lesson also removes its .shtml page under RsLesson in the enterprise
            // folder.
            Assert.False(File.Exists(WebSite.EnterpricePhysicalPath + "/RsLesson/" + lesson.LessonId + ".shtml"));
        }

        [Fact]
        public void ParticipantsAreImportedByNameIntoTheEnterpriseDatabaseAndDepartmentsRemovedByType()
        {
            TestSite.Login("admin");
            // Names are separated by CRLF and matched to existing users. Two names are imported,
            // and the unknown name is reported in the message rather than counted.
            var result = TestSite.Result(Ctrl<ProTrainManageController>("ImportUserData").ImportUserData(1, 1, "张三\r\n系统管理员\r\n王五"));
            Assert.Equal(2, result.GetValue("count"));
            Assert.Equal(" 用户名为王五的用户不存在系统中,请新增后导入.<br/>", result.Message);
            // Importing an already-authorised user is reported by name instead of adding a second
            // row.
            Assert.Contains("张三 该用户已经授权了", TestSite.Result(Ctrl<ProTrainManageController>("ImportUserData").ImportUserData(1, 1, "张三")).Message);
            // This value is checked again after the department removal, to show that it stays 1.
            Assert.Equal(1, ProTrainAccountBiz.GetTrainAccount(1, 2));

            // 部门 2 与用户 2（张三）编号相同：移除部门不动用户
            AccountTests.Ok(Ctrl<ProTrainManageController>("ProTrainAccountEdit").ProTrainAccountEdit("[{\"TrainId\":1,\"OwnerId\":1,\"OwnerTypeCode\":2},{\"TrainId\":1,\"OwnerId\":2,\"OwnerTypeCode\":2}]"));
            // Only department 2 is removed. The user with the same number 2 keeps its participant
            // row, as the unchanged value on the next line shows.
            AccountTests.Ok(Ctrl<ProTrainManageController>("ProTrainOrginDel").ProTrainOrginDel(2, 1));
            Assert.Equal(1, ProTrainAccountBiz.GetTrainAccount(1, 2));
            // Removes the user participants (OwnerTypeCode 1) of activity 1 found on the first
            // page of ten.
            foreach (var account in ProTrainAccountBiz.GetProTrainAccountViewByPaging(new List<SQLQuery> { new SQLQuery(" TrainId=1"), new SQLQuery(" OwnerTypeCode=1") }, 1, 10))
                AccountTests.Ok(Ctrl<ProTrainManageController>("ProTrainAccountDel").ProTrainAccountDel(account.TrainAccountId));
        }

        [Fact]
        public void LecturersKeepUniqueCodesAndAreDeleted()
        {
            TestSite.Login("admin");
            var lectuer = new ResLectuer { LectuerCode = "T-T1", LectuerName = "孙消防" };
            AccountTests.Ok(Ctrl<LectuerManageController>("Edit").Edit(lectuer, new Photoinfo()));
            // Saving writes an operate-log row for table ResLectuer. The newest such row must
            // carry the new lecturer id as PrimaryKeyValue.
            using (var db = new EntityFrameworkContainer())
                Assert.Equal(lectuer.LectuerId.ToString(), db.HgOperateLog.Where(l => l.ContentTable == "ResLectuer").OrderByDescending(l => l.LogId).First().PrimaryKeyValue);
            // With id 0 the existing code counts as a duplicate. With the lecturer's own id it
            // does not, so an edit that keeps its code is allowed.
            Assert.True(TestSite.Result(Ctrl<LectuerManageController>("ValitaeProLectuerCode").ValitaeProLectuerCode("T-T1", 0)).HasError);
            Assert.False(TestSite.Result(Ctrl<LectuerManageController>("ValitaeProLectuerCode").ValitaeProLectuerCode("T-T1", lectuer.LectuerId)).HasError);
            // The search key comes from the txtSearchKey form field, and only the new lecturer
            // matches it.
            var picked = (ViewResult)Ctrl<LectuerManageController>("SelectLectuer", new NameValueCollection { { "txtSearchKey", "孙" } }).SelectLectuer();
            Assert.Equal(new[] { "孙消防" }, ((PagedList<ProLectureEntity>)picked.Model).Select(l => l.LectuerName));
            AccountTests.Ok(Ctrl<LectuerManageController>("Del").Del((int)lectuer.LectuerId));
            // A second delete of the same lecturer returns the not-found message.
            Assert.Equal("未找到记录，或该记录已删除！", TestSite.Result(Ctrl<LectuerManageController>("Del").Del((int)lectuer.LectuerId)).Message);
        }

        /// <summary>
        /// 打开考试页并按试题编号作答、交卷，返回成绩记录（示例试卷的缓存在建库时生成）
        /// </summary>
        internal static ProTestGrade TakeExam(long paperId, Dictionary<string, string> answers)
        {
            // Index puts an OperateResult into ViewBag.PaperInfo. It carries the paper structure
            // under PaperData and this attempt's guid.
            var info = (OperateResult)((ViewResult)Ctrl<OnLineExamController>("Index").Index(Exam(paperId))).ViewBag.PaperInfo;
            Assert.False(info.HasError, info.Message);
            var paper = (ResExamPaperEntity)info.GetValue("PaperData");
            // Builds one entry per question across all paper nodes, with isComPose and
            // parentQuestinid sent as 0 for every question. A question whose code is not in
            // answers is sent with an empty answer, and keys that the paper does not contain are
            // ignored.
            var datalist = paper.PaperBodyInfo.SelectMany(n => n.QuestionList.Select(q => new { q.QuestionId, isComPose = 0, UserAnswer = answers.ContainsKey(q.QuestionCode) ? answers[q.QuestionCode] : "", q.ListOrder, pnodeid = n.PaperNodeId, parentQuestinid = 0 }));
            // The guid becomes the GradeId of the grade row read back below.
            string guid = (string)info.GetValue("guid");
            AccountTests.Ok(Ctrl<OnLineExamController>("PostUserAnswer").PostUserAnswer(paperId, A003, JsonConvert.SerializeObject(datalist), "1", guid));
            using (var db = new EntityHrContainer())
                return db.ProTestGrade.Single(g => g.GradeId == guid);
        }

        /// <summary>
        /// Answers are keyed by question code, so one dictionary serves both papers; each paper
        /// uses only the codes it contains.
        /// </summary>
        private static readonly Dictionary<string, string> Answers = new Dictionary<string, string> { { "Q101", "A" }, { "Q102", "B" }, { "Q103", "A,B" }, { "Q104", "B" }, { "Q105", "干粉;泡沫" }, { "Q106", "先断电" }, { "Q107", "A" }, { "Q108", "A" } };

        [Fact]
        public void LearnerTakesFixedAndRandomPapersWithinTheAllowedAttemptsAndGetsGraded()
        {
            TestSite.Login("zhangsan");
            var exams = (List<ProTrainTestEntity>)((ViewResult)Ctrl<OnLineExamController>("ExamProList").ExamProList(A003)).ViewBag.ListExamList;
            // zhangsan sees both A003 papers, allowed 2 attempts on the fixed paper and 1 on the
            // random one.
            Assert.Equal(new[] { "安全知识考试（固定卷） 2", "安全知识考试（随机卷） 1" }, exams.Select(e => e.ResPaperName + " " + e.AllowTimes));

            // 固定卷：单选 10+0、多选按比例 2/3×20、判断 10、填空 20，问答题待阅卷；53.33 分不及格（及格 60）
            // 计分规则按活动设定（按比例），考试页不提交规则
            ProTestGrade grade = TakeExam(P101, Answers);
            // The score is rounded to two places and joined with the pass flag and the status code
            // cast to int.
            Assert.Equal("53.33 N 1", Math.Round(grade.GradeScore, 2) + " " + grade.IsPass + " " + (int)grade.StatusCode);

            // LoadPaper 取考试页放入会话的时长与次数：第二次答题中，再次载入得到同一份答卷
            var second = (OperateResult)((ViewResult)Ctrl<OnLineExamController>("Index").Index(Exam(P101))).ViewBag.PaperInfo;
            // Reloading while the second attempt is open returns its guid and the IsExam status,
            // so no third attempt is started.
            var loaded = TestSite.Result(Ctrl<OnLineExamController>("LoadPaper").LoadPaper(P101, 1, A003));
            Assert.Equal(second.GetValue("guid"), loaded.GetValue("guid"));
            Assert.Equal(ExamStatus.IsExam, loaded.GetValue("ExamStatus"));
            // An empty answer list "[]" submits the second attempt, which uses up both allowed
            // attempts.
            AccountTests.Ok(Ctrl<OnLineExamController>("PostUserAnswer").PostUserAnswer(P101, A003, "[]", "1", (string)second.GetValue("guid")));
            var third = (OperateResult)((ViewResult)Ctrl<OnLineExamController>("Index").Index(Exam(P101))).ViewBag.PaperInfo;
            Assert.Equal("该考试活动您已参加过了，目前受次数限制无法继续！如果需要，请联系管理员", third.Message);

            // 随机卷：从 10 份抽题结果中取一份，3 题共 100 分
            ProTestGrade random = TakeExam(P102, Answers);
            Assert.Equal(100m, random.TotalScore);
            // A positive AttendPaperId identifies which drawn copy of the random paper this
            // attempt used.
            Assert.True(random.AttendPaperId > 0);
            // The random paper allows one attempt, so opening it again returns an error.
            Assert.True(((OperateResult)((ViewResult)Ctrl<OnLineExamController>("Index").Index(Exam(P102))).ViewBag.PaperInfo).HasError);
        }

        [Fact]
        public void ScoringRulesGiveSingleJudgeMultipleAndFillInAnswersTheirPoints()
        {
            // right and score are passed by ref. The single/judge pair shows that a wrong answer
            // leaves score at 0 even after a previous 10. score is reset before each later call,
            // so every assertion sees only that call's points.
            string right = ""; decimal score = 0;
            ResExamBiz.GetSingleOrJudgeAnswer("A", "A", 10, ref right, ref score);
            Assert.Equal("right 10", right + " " + score);
            ResExamBiz.GetSingleOrJudgeAnswer("B", "A", 10, ref right, ref score);
            Assert.Equal("error 0", right + " " + score);
            score = 0;
            // Under rule "1" points are proportional. With answer key A,B,D, picking A,B gives 2
            // of 3 × 30 = 20, marked part.
            ResExamBiz.GetMorChoose("1", "A,B,D", "A,B", 30, ref right, ref score);
            Assert.Equal("part 20", right + " " + score);
            score = 0;
            // Any wrong option, here C, gives error 0 even under the proportional rule.
            ResExamBiz.GetMorChoose("1", "A,B,D", "A,B,C", 30, ref right, ref score);
            Assert.Equal("error 0", right + " " + score);
            score = 0;
            // Rule "2" is all or nothing, so the same partial answer scores 0.
            ResExamBiz.GetMorChoose("2", "A,B,D", "A,B", 30, ref right, ref score);
            Assert.Equal("error 0", right + " " + score);
            score = 0;
            // Letters are compared without regard to case, so a,b matches A,B for the full 30.
            ResExamBiz.GetMorChoose("2", "A,B", "a,b", 30, ref right, ref score);
            Assert.Equal("right 30", right + " " + score);
            score = 0;
            // Blanks are split on ';' and '&' separates accepted alternatives within a blank. The
            // key 泡沫&水基 accepts 水基, so both blanks are right for 20.
            ResExamBiz.GetFillBoxAnswer("1", "干粉;泡沫&水基", "干粉;水基", 20, ref right, ref score);
            Assert.Equal("right 20", right + " " + score);
            score = 0;
            // Under rule "1" one right blank out of two gives 20 / 2 = 10. Note the result is
            // "Part" with a capital P, unlike the multiple-choice "part".
            ResExamBiz.GetFillBoxAnswer("1", "干粉;泡沫", "干粉;沙土", 20, ref right, ref score);
            Assert.Equal("Part 10", right + " " + score);
            score = 0;
            // Under rule "2" the same half-right fill-in scores 0.
            ResExamBiz.GetFillBoxAnswer("2", "干粉;泡沫", "干粉;沙土", 20, ref right, ref score);
            Assert.Equal("error 0", right + " " + score);
        }

        [Fact]
        public void CourseStudyRecordsHoursCompletesAndKeepsNotes()
        {
            TestSite.Login("zhangsan");
            // Index(null, item) opens lesson L001 in A002. ViewBag returns the learner's study
            // record id and the lesson's comments, seeded with one.
            var page = (ViewResult)Ctrl<OnLineTrainController>("Index").Index(null, Lesson("L001"));
            long gradeId = (long)page.ViewBag.protrainGradeid;
            Assert.Equal(new[] { "课程内容很实用。" }, ((PagedList<ResComment>)page.ViewBag.CourseList).Select(c => c.Content));
            var detail = new ProTrainGradeDetail { TrainGradeId = gradeId };
            // Saved first with flag 0 and no hours, then with 0.5 hours and flag 1. After the
            // second save the detail view reads complete 0.5.
            AccountTests.Ok(Ctrl<OnLineTrainController>("UpdateStudyHour").UpdateStudyHour(detail, 0));
            detail.AttendHour = 0.5m;
            AccountTests.Ok(Ctrl<OnLineTrainController>("UpdateStudyHour").UpdateStudyHour(detail, 1));
            // SQLQuery fills the {0} placeholder with the grade id string.
            var history = ProTrainGradeBiz.GetProGradeDetailLesonViewByPaging(new List<SQLQuery> { new SQLQuery(" ProTrainGrade.TrainGradeId={0}", gradeId.ToString()) }, 1, 10).Single();
            Assert.Equal("complete 0.5", history.GradeStatusCode + " " + history.AttendHour);

            // The last argument is a play position in seconds: 4500 s = 1 h 15 min, which the
            // lesson page lists as 01:15:00.
            HgNote note = (HgNote)((JsonResult)Ctrl<OnLineTrainController>("EditNote").EditNote("第二章：考勤", 1, "4500")).Data;
            Assert.Contains(((List<HgNote>)((ViewResult)Ctrl<OnLineTrainController>("Index").Index(null, Lesson("L001"))).ViewBag.listnote), n => n.Id == note.Id && n.PlayTime == "01:15:00");
            AccountTests.Ok(Ctrl<OnLineTrainController>("DeleteNoteById").DeleteNoteById(note.Id));
        }

        [Fact]
        public void HistoryListsTheLearnersCoursesExamsAndPagesByType()
        {
            TestSite.Login("zhangsan");
            // 课程 L002 与活动 A002 的编号相同（2），各记一条浏览记录
            Ctrl<OnLineTrainController>("Index").Index(null, Lesson("L002"));
            Ctrl<OnLineExamController>("ExamProList").ExamProList(A002);
            // The history keeps the course and the exam entries apart by RecordType, although
            // their ids are equal.
            var records = (PagedList<ProHistoryRecord>)((ViewResult)Ctrl<HistoryRecordController>("Index").Index()).Model;
            Assert.Contains(records, r => r.RecordName == "安全生产规范" && r.RecordType == "活动课程");
            Assert.Contains(records, r => r.RecordName == "新员工入职学习" && r.RecordType == "活动考试");
            var courses = (PagedList<ProTrainGradeEntity>)((ViewResult)Ctrl<HistorPrainController>("Index").Index()).Model;
            Assert.Contains(courses, c => c.LessonName == "安全生产规范");
            var exams = (PagedList<ProUserTestGradeEntity>)((ViewResult)Ctrl<HistoryExamController>("Index").Index()).Model;
            // Every exam history entry of zhangsan names one of the two A003 papers.
            Assert.All(exams, e => Assert.Contains(e.PaperName, new[] { "安全知识考试（固定卷）", "安全知识考试（随机卷）" }));
        }

        [Fact]
        public void JudgingScoresSubjectiveAnswersPassesByThePassMarkAndRescoringKeepsThem()
        {
            TestSite.Login("admin");
            ProTestGrade grade = TakeExam(P101, Answers);
            // Each submitted attempt's answers are read from an XML file under
            // UserExam/{train}/{paper}/1/{gradeId}.xml into editable judge entries.
            var judges = ResExamBiz.LoadXmlUserAnserJudge(WebSite.EnterpricePhysicalPath + "/UserExam/" + A003 + "/" + P101 + "/1/" + grade.GradeId + ".xml");
            // The last entry is the essay question, Q106 in the read-back below. It is given 25
            // points with a remark.
            var subjective = judges.Last();
            subjective.JudgeResult = "right"; subjective.JudgeScore = 25; subjective.JudgeRemarks = "要点齐全";
            // ListOrder is renumbered 1 to n before posting.
            for (int i = 0; i < judges.Count; i++) judges[i].ListOrder = i + 1;
            var judge = Ctrl<ProTestJudgeController>("PostJudgeScore");
            AccountTests.Ok(judge.PostJudgeScore(1, A003, grade.GradeId, P101, JsonConvert.SerializeObject(judges)));
            // An empty judge list is refused with the 参数丢失 message.
            Assert.Equal("参数丢失", TestSite.Result(judge.PostJudgeScore(1, A003, grade.GradeId, P101, "")).Message);
            using (var db = new EntityHrContainer())
            {
                var judged = db.ProTestGrade.Single(g => g.GradeId == grade.GradeId);
                // 53.33 objective points plus the 25 judged points give 78.33, which passes the
                // pass mark of 60.
                Assert.Equal("78.33 Y 0.67", Math.Round(judged.GradeScore, 2) + " " + judged.IsPass + " " + Math.Round(judged.GradeRate, 2));
                // Judging writes one answer row per entry, six for this paper.
                Assert.Equal(6, db.ProTestAnswer.Count(a => a.TestGradeid == grade.GradeId));
            }

            // 按“全对才得分”重新评客观题：多选题不再得分，问答题保留阅卷结果
            AccountTests.Ok(Ctrl<ProTestJudgeController>("AutoPostJudgeScore").AutoPostJudgeScore(1, A003, grade.GradeId, P101, "{\"MoreChooseRule\":\"2\",\"BoxRule\":\"2\"}"));
            // LoadExamData returns PaperData as a JSON string, unlike the object that Index
            // returns.
            var rescored = JsonConvert.DeserializeObject<ResExamPaperEntity>((string)TestSite.Result(Ctrl<ProTestJudgeController>("LoadExamData").LoadExamData(P101, A003, grade.GradeId, 1)).GetValue("PaperData"));
            var questions = rescored.PaperBodyInfo.SelectMany(n => n.QuestionList).ToDictionary(q => q.QuestionCode);
            // Q103 drops from 13.33 to 0 under the new rule, while the judged Q106 keeps right and
            // 25.0.
            Assert.Equal("error 0 right 25.0", questions["Q103"].UserAnswerIsRight + " " + questions["Q103"].UserQuestionGetValue + " " + questions["Q106"].UserAnswerIsRight + " " + questions["Q106"].UserQuestionGetValue);
            using (var db = new EntityHrContainer())   // 成绩随之改为答题卡的新得分
                Assert.Equal("65 Y", Math.Round(db.ProTestGrade.Single(g => g.GradeId == grade.GradeId).GradeScore, 2) + " " + db.ProTestGrade.Single(g => g.GradeId == grade.GradeId).IsPass);
        }

        [Fact]
        public void ResultsCopyAnswersIntoTheTableAreEditedDeletedAndListWhoHasNotTakenTheExam()
        {
            TestSite.Login("admin");
            ProTestGrade grade = TakeExam(P101, Answers);
            var results = Ctrl<AccountTestGradeController>("CreateGrade");
            // CreateGrade copies the attempt's answers into ProTestAnswer and flags the grade with
            // HasSaveAnswerToDb = Y, giving six rows.
            Assert.StartsWith("成功生成", TestSite.Result(results.CreateGrade(A003, P101)).Message);
            using (var db = new EntityHrContainer())
                Assert.Equal("Y 6", db.ProTestGrade.Single(g => g.GradeId == grade.GradeId).HasSaveAnswerToDb + " " + db.ProTestAnswer.Count(a => a.TestGradeid == grade.GradeId));
            AccountTests.Ok(Ctrl<ProTestGradeController>("DelCreateGrade").DelCreateGrade(A003, P101));
            // A train id of 0 is refused with the 参数丢失 message.
            Assert.Equal("参数丢失", TestSite.Result(Ctrl<ProTestGradeController>("DelCreateGrade").DelCreateGrade(0, P101)).Message);

            grade.GradeScore = 65; grade.IsPass = "Y";
            // EditGradeInfo takes a JSON array of grade objects and saves the changed score and
            // pass flag.
            AccountTests.Ok(Ctrl<AccountTestGradeController>("EditGradeInfo").EditGradeInfo(JsonConvert.SerializeObject(new[] { grade })));
            var list = (PagedList<ProTestGradeDetailEntity>)((ViewResult)Ctrl<ProTestGradeController>("ProExamListUser").ProExamListUser(1, 10, A003, P101)).Model;
            Assert.Contains(list, g => g.GradeId == grade.GradeId && g.GradeScore == 65 && g.IsPass == "Y");

            // 未考人员：参加的部门（研发部）与用户（admin）中没有该试卷成绩的人
            var notTaken = (PagedList<UserViewEntity>)((ViewResult)Ctrl<AccountTestGradeController>("ProNoExamListUser").ProNoExamListUser(1, 10, A003, P102)).Model;
            // The not-taken list holds no duplicate login names and only admin or zhangsan.
            Assert.Equal(notTaken.Select(u => u.LoginName).Distinct().Count(), notTaken.Count);
            Assert.DoesNotContain(notTaken, u => u.LoginName != "admin" && u.LoginName != "zhangsan");

            // DelGrade takes a JSON array of {id} objects, and an empty string is refused.
            AccountTests.Ok(Ctrl<AccountTestGradeController>("DelGrade").DelGrade("[{\"id\":\"" + grade.GradeId + "\"}]"));
            Assert.Equal("参数不能为空!", TestSite.Result(Ctrl<AccountTestGradeController>("DelGrade").DelGrade("")).Message);
        }

        [Fact]
        public void CourseStatisticsCountTheTrainingsParticipantsForEveryLesson()
        {
            TestSite.Login("admin");
            // Opening L002 as admin makes sure a study record exists before the statistics are
            // read.
            Ctrl<OnLineTrainController>("Index").Index(null, Lesson("L002"));
            var lessons = (PagedList<ProTrainEntity>)((ViewResult)Ctrl<ProTrainGradeController>("Index").Index()).Model;
            Assert.Equal(new[] { "新员工入职学习 安全生产规范", "新员工入职学习 新员工入职培训" }, lessons.Select(l => l.TrainName + " " + l.LessonName).OrderBy(s => s));
            // Process takes trainid/lessionid pairs with zero counts and returns them under
            // ListProcess with the counts filled in. Every lesson of A002 has 2 participants.
            var process = (List<ProlessonProcess>)TestSite.Result(Ctrl<ProTrainGradeController>("Process").Process(JsonConvert.SerializeObject(lessons.Select(l => new { trainid = l.TrainId, lessionid = l.LessonId, AllCount = 0, StudyCount = 0 })))).GetValue("ListProcess");
            Assert.All(process, p => Assert.Equal(2, p.AllCount));
            var notStudied = (PagedList<UserViewEntity>)((ViewResult)Ctrl<ProTrainGradeController>("NotHasStudyUser").NotHasStudyUser(1, 10, A002, Id("select LessonId from ResLesson where LessonCode = 'L002'"))).Model;
            var studied = (PagedList<HasStudyUserInfo>)((ViewResult)Ctrl<ProTrainGradeController>("HasStudyUser").HasStudyUser(1, 10, A002, Id("select LessonId from ResLesson where LessonCode = 'L002'"))).Model;
            // For L002, the users who have studied it plus those who have not add up to the same 2
            // participants.
            Assert.Equal(2, notStudied.Count + studied.Count);
            Assert.NotEmpty((PagedList<AccountTrainScheduleEntity>)((ViewResult)Ctrl<AccountTrainScheduleController>("Index").Index()).Model);
        }

        [Fact]
        public void ChartsCountPassesPerDepartmentAndQuestionAnswersAndHeadCounts()
        {
            TestSite.Login("admin");
            // Answers are given only for the random paper's questions, and all of them are right
            // for 100 and a pass.
            ProTestGrade grade = TakeExam(P102, new Dictionary<string, string> { { "Q101", "A" }, { "Q102", "A" }, { "Q107", "A" }, { "Q104", "B" }, { "Q108", "B" } });
            Assert.Equal("100 Y", grade.GradeScore + " " + grade.IsPass);
            AccountTests.Ok(Ctrl<ProTestGradeController>("CreateGrade").CreateGrade(A003, P102));
            // 部门里只有考试中的答卷（还没有是否通过）时，通过率图照常列出其余部门
            using (var db = new EntityHrContainer())
                db.Database.ExecuteSqlCommand("insert into ProTestGrade (GradeId, AccountId, PaperId, TrainId, AttendPaperId, StatusCode, BeginTime, EndTime, LastUpdateTime, TestTime, TotalScore, GradeScore, GradeRate, IsPass) " +
                    "select 'inprogress', UserId, " + Id("select PaperId from ResPaper where PaperNo = 'P001'") + ", " + Id("select TrainId from ProTrain where TrainNo = 'A001'") + ", 0, 0, GETDATE(), GETDATE(), GETDATE(), 60, 0, 0, 0, '' from HgUser where LoginName = 'zhangsan'");
            // The chart is read while the in-progress row exists, and the row is deleted before
            // any assertion so a failing check cannot leave it behind.
            var pass = (PagedList<ReportOrginPass>)((ViewResult)Ctrl<OrginChartInfoController>("Index").Index()).Model;
            using (var db = new EntityHrContainer())
                db.Database.ExecuteSqlCommand("delete from ProTestGrade where GradeId = 'inprogress'");
            // Department 总部 counts one pass and no failures for the random paper.
            Assert.Contains(pass, p => p.DeptName == "总部" && p.PaperName == "安全知识考试（随机卷）" && p.PassNums == 1 && p.NoPassNums == 0);
            var questions = (PagedList<ReportChart>)((ViewResult)Ctrl<QuestionChartController>("Index").Index()).Model;
            Assert.Contains(questions, q => q.RightNums >= 1);
            // The department chart is a JSON string in ViewBag.depinfo, and 研发部 is listed with a
            // head count of 1.
            Assert.Contains(JsonConvert.DeserializeObject<List<OrginChart>>((string)((ViewResult)Ctrl<OrginNumsController>("Dep").Dep()).ViewBag.depinfo), c => c.name == "研发部" && c.value == 1);
        }

        [Fact]
        public void CommentRepliesAreListedAndDeletedAsRepliesAndNotesModerated()
        {
            TestSite.Login("admin");
            // The comment id and reply text come from form fields.
            AccountTests.Ok(Ctrl<CommentController>("CommentReply", new NameValueCollection { { "CommentId", "1" }, { "Content", "谢谢" } }).CommentReply());
            var replies = (PagedList<ResReply>)((ViewResult)Ctrl<CommentController>("LookComment").LookComment(1)).ViewBag.Reply;
            ResReply reply = replies.Single(r => r.Content == "谢谢");
            // Deleting the reply leaves its comment 1 in place.
            AccountTests.Ok(Ctrl<CommentController>("DeleteReply").DeleteReply(reply.ReplyId));
            Assert.NotNull(new EntityHrContainer().ResComment.Find(1));
            var comments = (PagedList<ResComment>)((ViewResult)Ctrl<CommentController>("Index").Index()).Model;
            // The seeded comment with this text is expected to be absent from the moderation list.
            Assert.DoesNotContain(comments, c => c.Content == "课件请在学习页面查看。");
            // 类型筛选只列课程评论；新闻评论一行的删除删去该回复，不动编号相同的课程评论
            Assert.All((PagedList<ResComment>)((ViewResult)Ctrl<CommentController>("Index", new NameValueCollection { { "StatusCode", "Comment" } }).Index()).Model, c => Assert.Equal("评论", c.CommentType));
            ResComment news = comments.First(c => c.CommentType == "新闻评论");
            // Delete is given the row's CommentType along with its id.
            AccountTests.Ok(Ctrl<CommentController>("Delete").Delete(news.CommentId, news.CommentType));
            using (var db = new EntityHrContainer())
                Assert.Equal("True False", (db.ResComment.Find(news.CommentId) != null) + " " + (db.ResReply.Find(news.CommentId) != null));

            // hidChoose = User makes the search key match the note's user, so only admin's seeded
            // note is listed.
            var notes = (PagedList<NoteEntity>)((ViewResult)Ctrl<NoteController>("Index", new NameValueCollection { { "hidChoose", "User" }, { "txtSearchKey", "admin" } }).Index()).Model;
            Assert.Equal(new[] { "注意考勤制度。" }, notes.Select(n => n.NoteContent));
        }
    }
}
