/*
 * Runs an online exam for the signed-in user and records its grade. Index and LoadPaper both ask
 * CheckIsContainExam about the user's grade rows. The exam is then resumed from an answer-sheet
 * XML under UserExam, or a paper JSON is loaded, numbered, optionally shuffled and handed to
 * CreateExamPaper, which inserts an in-progress grade row and writes the sheet. Index stores a
 * UserExamStateInfo in session, and LoadPaper refuses to run without it. PostUserAnswer saves
 * answers into that sheet and, for types "1" and "2", scores it and marks the row finished.
 */
#region 命名空间

using calrivan.entity.framework;
using calrivan.entity.hr;
using calrivan.entity.hr.ViewEntity;
using calrivan.model.framework;
using calrivan.model.hr;
using calrivan.tools;
using Microsoft.CSharp;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.IO;

#endregion

namespace calrivan.ui.hr.PaperManage
{
    public class OnLineExamController : BaseController
    {

        #region 开始考试
        /// <summary>
        /// Returns JSON with an error when no training test matches the id; otherwise it renders
        /// the view with the test, and the paper data goes in ViewBag.PaperInfo.
        /// </summary>
        [UserRight(CheckRight = false)]
        public ActionResult Index(long? id = 0)
        {
            OperateResult plateResult = new OperateResult();
            ProTestitemViewEntity testInfo = ProTrainBiz.GetProTrainTestById(id.Value);
            if (testInfo == null)
            {
                plateResult.HasError = true;
                plateResult.Message = "用户答卷失效，请重新登录考试，请联系管理员";
                return Json(plateResult);
            }

            long randPaperId = 0;
            long TrainId = testInfo.TrainId;
            long PaperId = testInfo.PaperId;
            int TestTime = 0;//总用时
            int AllowTimes = 0;
            string IsOrderQuestion = "N";
            DateTime endTime = DateTime.MinValue;
            string userPaperPath = "";
            string userGradeGuid = "";
            TestTime = testInfo.TestTime;
            AllowTimes = testInfo.AllowTimes;
            IsOrderQuestion = testInfo.IsOrderQuestion;
            // Caches test minutes, attempt limit and the shuffle flag in session so that later
            // LoadPaper calls can use them without looking the test up again.
            System.Web.HttpContext.Current.Session["userExam"] = new UserExamStateInfo { TestTime = TestTime, AllowTimes = AllowTimes, IsOrderQuestion = IsOrderQuestion };

            OperateResult tempPlateResult = new OperateResult();

            // *****************检查是否存在考试记录***********
            List<ProTestGrade> listQuery = ProTestGradeBiz.QueryListProTestGrade(PaperId, UserState.User.UserId, TrainId);
            ProTestGrade exgrade = null;
            // The status picks one of three paths: resume the newest still-timed attempt (IsExam,
            // exgrade set), start a new attempt (NoExamMy), or refuse because the attempt limit is
            // used up (NoExamOwer).
            ExamStatus examStatus = CheckIsContainExam(listQuery, AllowTimes, TestTime, out exgrade);
            // Assigned up front so the view always finds PaperInfo, even on branches that never
            // reassign it.
            ViewBag.PaperInfo = tempPlateResult;
            if (examStatus == ExamStatus.IsExam)
            {
                if (exgrade != null)
                {
                    // Same folder layout that CreateExamPaper writes to: site
                    // root/UserExam/train/paper/user/gradeId.xml.
                    userPaperPath = string.Format("{0}/UserExam/{1}/{2}/{3}/{4}.xml", WebSite.EnterpricePhysicalPath, TrainId, PaperId, UserState.User.UserId, exgrade.GradeId);
                    // Index reads the sheet with ReadUserPaperToObj, while LoadPaper uses
                    // ReadUserPaperXml for the same file.
                    tempPlateResult = ResExamBiz.ReadUserPaperToObj(userPaperPath);
                    if (tempPlateResult.GetValue("PaperData") == null)
                    {
                        plateResult.HasError = true;
                        plateResult.Message = "用户答卷数据丢失，请联系管理员";
                        ViewBag.PaperInfo = plateResult;
                    }
                    else
                    {
                        userGradeGuid = exgrade.GradeId;
                        tempPlateResult.MapData.Add("guid", userGradeGuid);
                        tempPlateResult.MapData.Add("ExamStatus", ExamStatus.IsExam);

                        // Remaining minutes equal the test length minus the time elapsed since
                        // BeginTime; for example, TestTime 60 and a start 25.5 minutes ago give
                        // 34.5. CheckTime already filtered out attempts at or past the limit.
                        TimeSpan ts = DateTime.Now - exgrade.BeginTime;
                        tempPlateResult.MapData.Add("Minutes", TestTime - ts.TotalMinutes);
                        ViewBag.PaperInfo = tempPlateResult;
                    }
                    // Returning here skips the shared tail near the end, which would add "guid" to
                    // MapData a second time.
                    return View(testInfo);
                }
                else
                {
                    plateResult.HasError = true;
                    plateResult.Message = "考试考试记录数据丢失，请联系管理员";
                }
            }
            else if (examStatus == ExamStatus.NoExamMy)
            {
                // The "N" format gives 32 hex digits without hyphens; the same value becomes the
                // grade row's GradeId and the answer-sheet file name.
                userGradeGuid = Guid.NewGuid().ToString("N");
                // Mode 1 loads the fixed paper JSON; any other code takes a random paper, whose Id
                // is kept as randPaperId and stored on the grade row as AttendPaperId.
                if (testInfo.SelectQuestionModeCode == 1)//普通
                {
                    userPaperPath = string.Format("{0}/RsExam/PaperJson/{1}/paperJson.json", WebSite.EnterpricePhysicalPath, PaperId);
                }
                else
                {
                    // 选择随机生成的额考试卷
                    ResRandPaper isExist = ResRandPaperBiz.GetRandExamPaper(PaperId);
                    randPaperId = isExist.Id;
                    userPaperPath = string.Format("{0}/RsExam/PaperRandJson/{1}/{2}.json", WebSite.EnterpricePhysicalPath, PaperId, isExist.RandJsonPaerId);
                }
                tempPlateResult = ResExamBiz.GetPaperJson(userPaperPath);
                if (!tempPlateResult.HasError)
                {
                    ResExamPaperEntity PaperData = JsonConvert.DeserializeObject<ResExamPaperEntity>(tempPlateResult.GetValue("PaperData").ToString());
                    // The activity's pass threshold replaces the paper file's, so the saved sheet
                    // carries the score needed for this training.
                    PaperData.PassScore = testInfo.PassGradeScore;
                    // Numbering continues across sections and happens before shuffling. Sections
                    // of 3 and 2 questions get ListOrder 1–3 and 4–5, and each question keeps its
                    // number after its section is reordered.
                    int index = 1;
                    foreach (ResPaperNodeInfo n in PaperData.PaperBodyInfo)
                    {
                        SortListIndex(ref index, n.QuestionList);
                        if (IsOrderQuestion == "Y")
                        {
                            n.QuestionList = this.RandomSortList<ResPaperNodeQuestionInfo>(n.QuestionList);
                        }
                    }
                    // Index stores the entity object itself, whereas LoadPaper stores it
                    // serialized as a JSON string.
                    tempPlateResult.PutValue("PaperData", PaperData);
                    tempPlateResult.MapData.Add("ExamStatus", ExamStatus.NoExamMy);
                    // The sheet saved here already holds the shuffled order, so resuming later
                    // shows the same order.
                    plateResult = CreateExamPaper(PaperId, testInfo.SelectQuestionModeCode, TrainId, PaperData, randPaperId, userGradeGuid);
                }
            }
            else
            {
                plateResult.HasError = true;
                tempPlateResult.MapData.Add("ExamStatus", ExamStatus.NoExamOwer);
                plateResult.Message = "该考试活动您已参加过了，目前受次数限制无法继续！如果需要，请联系管理员";
            }
            // Whatever failed on any branch is copied onto tempPlateResult, because that object,
            // not plateResult, is what the view receives.
            if (plateResult.HasError)
            {
                tempPlateResult.HasError = plateResult.HasError;
                tempPlateResult.Message = plateResult.Message;
            }
            tempPlateResult.MapData.Add("guid", userGradeGuid);
            ViewBag.PaperInfo = tempPlateResult;
            return View(testInfo);
        }
        /// <summary>
        /// 集合乱序
        /// </summary>
        /// <param name="ListT"></param>
        /// <returns></returns>
        public List<T> RandomSortList<T>(List<T> ListT)
        {
            // Each item is inserted at a random index from 0 to the current count, which builds a
            // random permutation in a new list and leaves the input untouched. For A, B, C: [A],
            // then B before or after A, then C in any of three gaps.
            Random random = new Random();
            List<T> newList = new List<T>();
            foreach (T item in ListT)
            {
                newList.Insert(random.Next(newList.Count + 1), item);
            }
            return newList;
        }

        /// <summary>
        /// 排序集合
        /// </summary>
        /// <param name="ListT"></param>
        /// <returns></returns>
        public List<ResPaperNodeQuestionInfo> SortListIndex(ref int index, List<ResPaperNodeQuestionInfo> ListT)
        {
            // Assigns consecutive ListOrder values starting at index and leaves index one past the
            // last value, so the caller can chain calls across sections; the list is changed in
            // place and returned.
            foreach (ResPaperNodeQuestionInfo item in ListT)
            {
                item.ListOrder = index++;
            }
            return ListT;
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public ActionResult LoadPaper(long? id = 0, int? type = 1, long? trainid = 0)
        {
            long randPaperId = 0;
            // LoadPaper is the JSON counterpart of Index, keyed by paper id, type and training id
            // instead of the test item id.
            long TrainId = trainid.Value;
            long PaperId = id.Value;
            int TestTime = 0;//总用时
            int AllowTimes = 0;
            string IsOrderQuestion = "N";
            DateTime endTime = DateTime.MinValue;
            string userPaperPath = "";
            string userGradeGuid = "";
            OperateResult plateResult = new OperateResult();
            // Depends on the session entry written by Index; without it the call ends with an
            // error JSON asking the user to log in again.
            if (System.Web.HttpContext.Current.Session["userExam"] != null)
            {
                UserExamStateInfo myExamInfo = System.Web.HttpContext.Current.Session["userExam"] as UserExamStateInfo;
                TestTime = myExamInfo.TestTime;
                AllowTimes = myExamInfo.AllowTimes;
                IsOrderQuestion = myExamInfo.IsOrderQuestion;
            }
            else
            {
                plateResult.HasError = true;
                plateResult.Message = "参数丢失，请重新登录，继续考试";
                return Json(plateResult);
            }
            OperateResult tempPlateResult = new OperateResult();

            // *****************检查是否存在考试记录***********
            List<ProTestGrade> listQuery = ProTestGradeBiz.QueryListProTestGrade(PaperId, UserState.User.UserId, TrainId);
            ProTestGrade exgrade = null;
            ExamStatus examStatus = CheckIsContainExam(listQuery, AllowTimes, TestTime, out exgrade);
            if (examStatus == ExamStatus.IsExam)
            {
                if (exgrade != null)
                {
                    // Same answer-sheet path as in Index and CreateExamPaper, built from the raw
                    // route values.
                    userPaperPath = string.Format("{0}/UserExam/{1}/{2}/{3}/{4}.xml", WebSite.EnterpricePhysicalPath, trainid, id, UserState.User.UserId, exgrade.GradeId);
                    tempPlateResult = ResExamBiz.ReadUserPaperXml(userPaperPath);
                    if (tempPlateResult.GetValue("PaperData") == null)
                    {
                        plateResult.HasError = true;
                        plateResult.Message = "用户答卷数据丢失，请联系管理员";
                    }
                    else
                    {
                        userGradeGuid = exgrade.GradeId;
                        tempPlateResult.MapData.Add("guid", userGradeGuid);
                        tempPlateResult.MapData.Add("ExamStatus", ExamStatus.IsExam);

                        TimeSpan ts = DateTime.Now - exgrade.BeginTime;
                        tempPlateResult.MapData.Add("Minutes", TestTime - ts.TotalMinutes);
                    }
                    return Json(tempPlateResult);
                }
                else
                {
                    plateResult.HasError = true;
                    plateResult.Message = "考试考试记录数据丢失，请联系管理员";
                }
            }
            else if (examStatus == ExamStatus.NoExamMy)
            {

                userGradeGuid = Guid.NewGuid().ToString("N");
                // 加载试卷文件

                switch (type)
                {
                    // Type 1 uses the fixed paper file; every other type takes a random paper, and
                    // type.Value is passed on to CreateExamPaper as the mode.
                    case 1:// 加载考试包的试卷
                        userPaperPath = string.Format("{0}/RsExam/PaperJson/{1}/paperJson.json", WebSite.EnterpricePhysicalPath, id);
                        break;
                    default:// 加载随机抽取试卷
                        ResRandPaper isExist = ResRandPaperBiz.GetRandExamPaper(id.Value);
                        randPaperId = isExist.Id;
                        userPaperPath = string.Format("{0}/RsExam/PaperRandJson/{1}/{2}.json", WebSite.EnterpricePhysicalPath, id, isExist.RandJsonPaerId);
                        break;
                }
                tempPlateResult = ResExamBiz.GetPaperJson(userPaperPath);
                if (!tempPlateResult.HasError)
                {
                    ResExamPaperEntity PaperData = JsonConvert.DeserializeObject<ResExamPaperEntity>(tempPlateResult.GetValue("PaperData").ToString());

                    // Unlike Index, PassScore is not overwritten here, so the sheet keeps the
                    // value from the paper file.
                    int index = 1;
                    foreach (ResPaperNodeInfo n in PaperData.PaperBodyInfo)
                    {
                        SortListIndex(ref index, n.QuestionList);
                        if (IsOrderQuestion == "Y")
                        {
                            n.QuestionList = this.RandomSortList<ResPaperNodeQuestionInfo>(n.QuestionList);
                        }
                    }
                    // Serialized to a string so the client receives the paper as JSON text inside
                    // PaperData.
                    tempPlateResult.PutValue("PaperData", JsonConvert.SerializeObject(PaperData));

                    plateResult = CreateExamPaper(PaperId, type.Value, TrainId, PaperData, randPaperId, userGradeGuid);
                }
            }
            else
            {
                plateResult.HasError = true;

                plateResult.Message = "该考试活动您已参加过了，目前受次数限制无法继续！如果需要，请联系管理员";

            }
            // As in Index, an error from creation or the attempt limit is moved onto the object
            // that is returned.
            if (plateResult.HasError)
            {
                tempPlateResult.HasError = plateResult.HasError;
                tempPlateResult.Message = plateResult.Message;
            }
            tempPlateResult.MapData.Add("guid", userGradeGuid);
            return Json(tempPlateResult);
        }

        /// <summary>
        /// 检查时间
        /// </summary>
        /// <param name="TimeExam"></param>
        /// <returns></returns>
        public bool CheckTime(DateTime beginTime, int TimeExam)
        {
            // Returns true only while elapsed minutes stay strictly below TimeExam. With a 10:00
            // start and 60 minutes, the result is true at 10:59:59 and false at 11:00; with
            // TimeExam 0 it is always false.
            TimeSpan ts = System.DateTime.Now - beginTime;

            if (ts.TotalMinutes >= TimeExam)
            {
                return false;
            }
            else
                return true;
        }
        /// <summary>
        /// 检查考试记录
        /// </summary>
        /// <returns></returns>
        public ExamStatus CheckIsContainExam(List<ProTestGrade> gradeList, int LimitCount, int TimeExam, out ProTestGrade defaultExam)
        {
            ExamStatus status = ExamStatus.None;
            defaultExam = null;
            // Count includes every grade row for this paper, user and training, whatever its
            // status, so expired or finished attempts all use up the limit.
            int Count = gradeList.Count;
            if (Count != 0)
            {
                //  考试中的
                var query3 = gradeList.Where(query => query.StatusCode == EnumExamStatus.考试中 && CheckTime(query.BeginTime, TimeExam)).OrderByDescending(query => query.BeginTime);
                if (query3.Count() != 0)
                {
                    // The newest live attempt is the one resumed; its return skips the limit check
                    // below.
                    defaultExam = query3.FirstOrDefault();
                    status = ExamStatus.IsExam;
                    return status;
                }
                else
                {
                    status = ExamStatus.NoExamMy;
                }
            }
            else
            {
                status = ExamStatus.NoExamMy;
            }
            // status is always NoExamMy at this point, so only the count decides. A limit of 0
            // means unlimited; for example, LimitCount 2 with two existing rows gives NoExamOwer.
            if ((status == ExamStatus.NoExamMy) && (Count < LimitCount || LimitCount == 0))
            {
                status = ExamStatus.NoExamMy;
            }
            else
            {
                status = ExamStatus.NoExamOwer;
            }
            return status;
        }
        /// <summary>
        /// 创建试卷
        /// </summary>
        /// <returns></returns>
        public OperateResult CreateExamPaper(long id, int type, long trainid, ResExamPaperEntity PaperInfo, long randid, string guid)
        {
            //*************检查用户文件夹***************
            string paperPath = string.Format("{0}/UserExam/{1}/{2}/{3}/", WebSite.EnterpricePhysicalPath, trainid, id, UserState.User.UserId);
            // The user's folder must exist before SaveXml writes the sheet into it.
            FileOperate.CreateDirectory(paperPath);
            paperPath += string.Format("{0}.xml", guid);

            // *****************初始话信息***********
            OperateResult tempPlateResult = new OperateResult();
            // Inserts the in-progress grade row. Its BeginTime drives the remaining-minutes and
            // CheckTime calculations, and GradeId links the row to the XML file name.
            tempPlateResult = ProTestGradeBiz.OpeateProTestGrade(new ProTestGrade()
            {
                AccountId = UserState.User.UserId,
                PaperId = id,
                TrainId = trainid,
                StatusCode = EnumExamStatus.考试中,
                TestTime = PaperInfo.ExamPaperInfo.TestTime,
                BeginTime = System.DateTime.Now,
                TotalScore = PaperInfo.ExamPaperInfo.TotalScore,
                EndTime = System.DateTime.Now,
                LastUpdateTime = System.DateTime.Now,
                LastTestIp = WebSite.GetIp,
                AttendPaperId = randid,
                GradeId = guid

            }, UserState);
            //***************生成答题卡**************
            if (!tempPlateResult.HasError)
            {
                // The answer sheet is written only after the row was saved, so a sheet never
                // exists without its row.
                tempPlateResult = ResExamBiz.SaveXml(paperPath, PaperInfo);
                // Callers show Message only when HasError is set, so this text appears only if
                // SaveXml reported a failure.
                tempPlateResult.Message = "生成答题卡失败";
            }
            else
                tempPlateResult.Message = "初始化考生信息失败！请联系管理员";
            // The guid is returned on every outcome, including failures.
            tempPlateResult.MapData.Add("guid", guid);
            return tempPlateResult;
        }
        #endregion

        #region 提交答案
        /// <summary>
        /// 用户答案
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        [UserRight(CheckRight = false)]
        public ActionResult PostUserAnswer(long? id = 0, long? trainid = 0, string datalist = "", string type = "", string paperid = "")
        {
            OperateResult plateResult = new OperateResult();
            // paperid passes through SafeSegment, so only its last path part becomes the file
            // name; this is the grade guid the client got from Index or LoadPaper.
            string paperPath = string.Format("{0}/UserExam/{1}/{2}/{3}/", WebSite.EnterpricePhysicalPath, trainid, id, UserState.User.UserId) + string.Format("{0}.xml", SafeSegment(paperid));
            //*************提交答案***************
            if (!string.IsNullOrEmpty(datalist) || id == 0 || trainid == 0)
            {
                string Minutes = "";
                //计分规则取该活动试卷设定的规则，不取页面提交的
                ProTestitemViewEntity testInfo = ProTrainBiz.GetProTrainTestByPid(trainid.Value, id.Value);
                // The scoring rule comes from the stored training test; a missing test or a null
                // rule deserializes "{}" into a default ScoreRule.
                ScoreRule scoreInfo = JsonConvert.DeserializeObject<ScoreRule>(testInfo == null ? "{}" : testInfo.GetScoreRule ?? "{}");

                // The posted datalist is JSON for a list of UserAnser; type is passed along
                // unchanged.
                plateResult = ResExamBiz.SaveUserAnswer(type, scoreInfo, paperPath, JsonConvert.DeserializeObject<List<ResExamBiz.UserAnser>>(datalist));
                // Only types "1" and "2" go on to grading and finishing the grade row; any other
                // type just saves the answers.
                if (!plateResult.HasError && (type == "1" || type == "2"))
                {

                    // Reads the score, percentage and pass score back from the sheet
                    // SaveUserAnswer has just updated.
                    OperateResult tempPlateResult = ResExamBiz.GetExamGrade(paperPath);

                    ProTestGrade grade = new ProTestGrade();

                    grade.AccountId = UserState.User.UserId;
                    grade.PaperId = id.Value;
                    // GradeId matches the row CreateExamPaper inserted, so OpeateProTestGrade
                    // works on that attempt.
                    grade.GradeId = paperid;
                    grade.TrainId = trainid.Value;
                    grade.StatusCode = EnumExamStatus.完成答题;
                    grade.GradeScore = Convert.ToDecimal(tempPlateResult.GetValue("UserScore"));
                    grade.GradeRate = Convert.ToDecimal(tempPlateResult.GetValue("UserPercent"));
                    grade.EndTime = System.DateTime.Now;
                    grade.LastUpdateTime = System.DateTime.Now;
                    grade.LastTestIp = WebSite.GetIp;

                    decimal pscore = Convert.ToDecimal(tempPlateResult.GetValue("UserPassScore"));

                    // Reaching the pass score counts as passing; for example, 60 against 60 gives
                    // "Y".
                    if (grade.GradeScore >= pscore)
                    {
                        grade.IsPass = "Y";
                        tempPlateResult.MapData.Add("IsPass", "通过");
                    }
                    else
                    {
                        grade.IsPass = "N";
                        tempPlateResult.MapData.Add("IsPass", "未通过");
                    }
                    // The client receives only the outcome of this row update.
                    plateResult = ProTestGradeBiz.OpeateProTestGrade(grade, UserState);
                    if (plateResult.HasError)
                    {
                        plateResult.Message = "服务器提交异常！结束考试！请联系管理员";
                    }
                    tempPlateResult.MapData.Add("RealName", UserState.User.RealName);
                    tempPlateResult.MapData.Add("UserSex", UserState.User.UserSex);
                    tempPlateResult.MapData.Add("LoginName", UserState.User.LoginName);
                    // The detailed result goes to TempData so that the next request, such as
                    // ViewExamResult, can show score, pass state and user details.
                    TempData["tempExam"] = tempPlateResult;
                }


            }

            return Json(plateResult);
        }



        //  查看考试结果
        [UserRight(CheckRight = false)]
        public ActionResult ViewExamResult()
        {
            return View();
        }
        #endregion

        #region 操作答题方法
        /// <summary>
        /// 修改附件操作
        /// </summary>
        /// <param name="Qid"></param>
        /// <param name="Time"></param>
        /// <param name="HasSave"></param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        [HttpPost]
        public ActionResult OperateQuestionEdit(string Qid, string Time, string HasSave)
        {
            OperateResult plateResult = new OperateResult();
            return Json(plateResult);
        }

        /// <summary>
        /// 操作题目的附件
        /// </summary>
        /// <param name="qid"></param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        [HttpGet]
        public ActionResult OperateQuestion(string qid, string trainid, string paperid, string operateType, string SaveCode)
        {
            // Each route value is cut down to its last path part, with "." or ".." turned into
            // "_", before it is joined into the folder path.
            trainid = SafeSegment(trainid);
            paperid = SafeSegment(paperid);
            SaveCode = SafeSegment(SaveCode);
            qid = SafeSegment(qid);
            operateType = SafeSegment(operateType);
            // Backslashes become forward slashes so the physical path uses one separator style
            // throughout.
            string operateDir = (WebSite.EnterpricePhysicalPath.Replace("\\", "/") + "/UserOperateExam/{0}/{1}/{2}/{3}");
            string filePath = string.Format(operateDir, trainid, paperid, UserState.User.UserId, SaveCode); ;
            FileOperate.CreateDirectory(filePath);
            // The file name is qid followed by operateType; for example, "q12" and ".docx" give
            // q12.docx, and saveType becomes "docx".
            string qidPath = filePath + "/" + qid + operateType;
            string saveType = operateType.Replace(".", "");
            bool exist = false;
            // The web URL mirrors the physical layout under EnterpriceWebPath.
            ViewBag.FileWebPathInfo = WebSite.EnterpriceWebPath + string.Format("/UserOperateExam/{0}/{1}/{2}/{3}/{4}{5}", trainid, paperid, UserState.User.UserId, SaveCode, qid, operateType);
            ViewBag.SaveUrl = qidPath;
            // If no saved file exists, the URL is cleared and HasSave is false, so the view offers
            // no existing file.
            if (System.IO.File.Exists(qidPath))// 判断文件是否存在
            {

                exist = true;
            }
            else
            {
                // 删除路径
                ViewBag.FileWebPathInfo = "";
            }
            ViewBag.Extend = saveType;
            ViewBag.HasSave = exist;
            return View();
        }

        /// <summary>
        /// 查看考试活动和组织状态
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public ActionResult ExamProList(long? id = 0)
        {
            // id 0, the default, sends the user to the error page instead of loading a training.
            if (id != 0)
            {
                ProTrainManageEntity model = ProTrainBiz.GetProTrainById(id.Value);
                // Test items for this training and the current user.
                ViewBag.ListExamList = ProTrainBiz.GetProTrainTestPaperItemById(id.Value, UserState.User.UserId);
                // Logs a history entry for the training under the exam resource type.
                ProHistoryRecordBiz.AddHistoryRecord(model.TrainName, EnumResType.考试.ToString(), (int)model.TrainId, this.UserState);
                return View(model);
            }
            else
            {
                Response.Redirect("~/YaErrInfo/SelfSysError");
                return View();
            }
        }
        #endregion

        private static string SafeSegment(string value)
        {
            // Path.GetFileName keeps only the text after the last separator; for example,
            // "a/b/c.xml" gives "c.xml".
            string name = Path.GetFileName(value);
            return (name == "." || name == "..") ? "_" : name;
        }

        /// <summary>
        /// Kept in session by Index and read back by LoadPaper.
        /// </summary>
        public class UserExamStateInfo
        {
            /// <summary>
            /// Exam length in minutes, compared with elapsed time by CheckTime.
            /// </summary>
            public int TestTime { get; set; }

            /// <summary>
            /// Attempt limit; 0 means no limit in CheckIsContainExam.
            /// </summary>
            public int AllowTimes { get; set; }

            /// <summary>
            /// "Y" shuffles the questions within each section.
            /// </summary>
            public string IsOrderQuestion { get; set; }
        }
    }
}
