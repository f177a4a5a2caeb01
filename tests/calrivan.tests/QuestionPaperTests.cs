/*
 * Runs the question bank and exam paper controllers end to end against the test site as the admin
 * user. The constructor gives each test a fresh request and login. Small helpers build controllers
 * bound to an action and a posted form, unwrap their JSON results into OperateResult, and read
 * rows back through short-lived EntityHrContainer contexts to check what was saved or deleted.
 * Tests rely on seeded codes such as Q0001, P001 and A001, and create their own rows with T-
 * prefixed codes so they don't collide with that data.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using calrivan.control;
using calrivan.entity.framework;
using calrivan.entity.hr;
using calrivan.entity.hr.ViewEntity;
using calrivan.model.framework;
using calrivan.model.hr;
using calrivan.tools;
using calrivan.ui.hr.PaperManage;
using calrivan.ui.hr.QuestionManage;
using Newtonsoft.Json;
using NPOI.XSSF.UserModel;
using welsania.app.res;
using Xunit;

namespace calrivan.tests
{
    /// <summary>
    /// 题库与试卷（004、010）：试题的查询、编辑、删除、批量编辑、导入导出、题型、关联，试卷的列表、编辑、组卷、随机卷、预览、导出、审核与删除
    /// </summary>
    public class QuestionPaperTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so each test gets its own request and admin
        /// session before any helper builds a controller on it.
        /// </summary>
        public QuestionPaperTests()
        {
            TestSite.NewRequest();
            TestSite.Login("admin");
        }

        /// <summary>
        /// The form strings go to TestSite.Form unchanged; callers always pass them as name, value,
        /// name, value, for example Q("Edit", "hidMark", "") posts an empty hidMark.
        /// </summary>
        private static QuestionManageController Q(string action, params string[] form)
        {
            return TestSite.Controller<QuestionManageController>("QuestionManage", action, TestSite.Form(form));
        }

        private static PaperManageController P(string action, params string[] form)
        {
            return TestSite.Controller<PaperManageController>("PaperManage", action, TestSite.Form(form));
        }

        /// <summary>
        /// Every action under test answers with a JsonResult, and TestSite.Result turns it into the
        /// OperateResult whose HasError, Message and MapData the asserts read.
        /// </summary>
        private static OperateResult R(ActionResult result)
        {
            return TestSite.Result(result);
        }

        private static ResQuestion Question(string code)
        {
            // SingleOrDefault gives null when the code is gone, which the delete tests check for,
            // and throws if two rows share the code.
            using (var db = new EntityHrContainer()) return db.ResQuestion.SingleOrDefault(q => q.QuestionCode == code);
        }

        private static ResPaper Paper(long id)
        {
            // Find returns null for a missing key, so Paper(id) doubles as an existence check
            // after deletes.
            using (var db = new EntityHrContainer()) return db.ResPaper.Find(id);
        }

        private static long NewPaper(string no, int mode)
        {
            // Saves a paper header through the Edit action with an empty Photoinfo and a 30-minute
            // test time and returns the new id from MapData["id"]; the tests pass mode 1 for fixed
            // papers and 2 for random ones.
            return (long)R(P("Edit").Edit(new ResPaper { PaperNo = no, PaperName = "测试" + no, SelectQuestionModeCode = mode, TestTime = 30 }, new Photoinfo())).MapData["id"];
        }

        private static long NewNode(long pid, string name, string typeCode, decimal score)
        {
            // Single throws unless exactly one question type carries the code, so a wrong code
            // such as "Judge2" fails the test here rather than later.
            int type = ResQuestionTypeBiz.QueryQuestionTypeList().Single(t => t.TypeCode == typeCode).QuestionTypeId;
            // Creates a paper section whose QuestionScore is the score of each question in it,
            // with zero test time, and returns the PaperNodeId that later inserts and saves
            // target.
            return ((ResPaperNode)R(P("EditQuestionType").EditQuestionType(new ResPaperNode { PaperId = pid, PaperNodeName = name, QuestionTypeId = type, QuestionScore = score, QuestionTestTime = 0 })).MapData["resPaperNode"]).PaperNodeId;
        }

        private static void SetQuestionPassword(string value)
        {
            // The encryption test turns this setting on with "true" and writes it back in a
            // finally block, so other tests don't run with encrypted question text.
            SysSettingBiz.SaveSysSetting(new List<HgSysSetting> { new HgSysSetting { SettingGroup = "SetQuestionPassword", SettingKey = "QuestionPassword", SettingValue = value } });
        }

        [Fact]
        public void QuestionListSearchesByKeywordDateStatusCatalogAndType()
        {
            // Calls Index(1, 100) with the given form and unwraps the PagedList model into a plain
            // list for the asserts.
            Func<string[], List<ResQuestionEntity>> search = form => ((PagedList<ResQuestionEntity>)((ViewResult)Q("Index", form).Index(1, 100)).Model).ToList();
            Assert.Contains(search(new[] { "hidChoose", "QuestionText", "txtSearchKey", "火灾" }), q => q.QuestionCode == "Q0001");
            // Assert.All also passes on an empty result, so this line only proves that every hit
            // of the type filter is a judge question.
            Assert.All(search(new[] { "hidChoose", "QuestionCode", "QuestionBaseType", "3_Judge" }), q => Assert.Equal("判断题", q.TypeName));
            var fire = CatalogBiz.QueryRootCatalogBy("examquestion").Single(c => c.CatalogName == "消防知识");
            Assert.All(search(new[] { "hidChoose", "QuestionCode", "txtCatalogIdPath", fire.CatalogIdPath }), q => Assert.Equal("消防知识", q.CatalogName));
            // A start date of tomorrow must match nothing, since no question is created in the
            // future.
            Assert.Empty(search(new[] { "hidChoose", "CreateTime", "txtDateBegin", DateTime.Today.AddDays(1).ToString("yyyy-MM-dd") }));
            Assert.Contains(search(new[] { "hidChoose", "CreateTime", "txtDateBegin", "2000-01-01", "txtDateEnd", DateTime.Today.ToString("yyyy-MM-dd") }), q => q.QuestionCode == "Q0005");
            // 组合题的子题不单独列出
            Assert.DoesNotContain(search(new[] { "hidChoose", "QuestionCode", "txtSearchKey", "Q0010" }), q => q.QuestionCode == "Q0010");
        }

        [Fact]
        public void QuestionTextIsEncryptedWithThePasswordSettingAndCompositeKeepsItsSubQuestions()
        {
            // Encryption is turned on before the save so that the stored text is encrypted; the
            // finally block below turns it off even when an assert fails.
            SetQuestionPassword("true");
            try
            {
                // Text and options are URL-encoded as the browser form sends them, and the option
                // list ends with the ▎ separator.
                var question = new ResQuestion { QuestionCode = "T-ENC", QuestionTypeId = 1, QuestionBaseTypeCode = "Single", QuestionText = HttpUtility.UrlEncode("1+1=? 50%"), SelectAnswer = HttpUtility.UrlEncode("1▎2▎"), StandardAnswer = "B", HardGrade = "1", QuestionStatusCode = "1" };
                long id = (long)R(Q("Edit", "hidMark", "").Edit(question)).MapData["QuestionId"];
                ResQuestion saved = Question("T-ENC");
                Assert.NotEqual("1+1=? 50%", saved.QuestionText);
                // The options come back decoded and without the trailing separator: "1▎2▎" is
                // stored as "1▎2".
                Assert.Equal("1▎2", saved.SelectAnswer);
                // Opening the question for editing must decrypt the text again, the opposite of
                // the stored value checked just above.
                Assert.Equal("1+1=? 50%", ((ResQuestion)((ViewResult)Q("Edit").Edit(id)).Model).QuestionText);

                // The sub-question hangs under composite question Q0009 through ParentQuestionId
                // and is saved through EditCompose, not Edit.
                var sub = new ResQuestion { QuestionCode = "T-SUB", ParentQuestionId = (int)Question("Q0009").QuestionId, QuestionTypeId = 4, QuestionBaseTypeCode = "BoxType", QuestionText = "压力表指针应在____区", StandardAnswer = "绿色", HardGrade = "3" };
                Assert.False(R(Q("EditCompose").EditCompose(sub)).HasError);
                var view = (ViewResult)Q("Edit").Edit(Question("Q0009").QuestionId);
                // Sorting the codes makes the check independent of the order in which
                // SonQuestionInfo lists the children.
                Assert.Equal(new[] { "Q0010", "Q0011", "T-SUB" }, ((List<ResQuestionEntity>)view.ViewBag.SonQuestionInfo).Select(q => q.QuestionCode).OrderBy(c => c));
                // QuestionDepPwd decrypts the stored text, so the pair of asserts shows that
                // sub-questions are encrypted as well.
                Assert.Equal("压力表指针应在____区", ResQuestionBiz.QuestionDepPwd(Question("T-SUB").QuestionText));
                Assert.NotEqual("压力表指针应在____区", Question("T-SUB").QuestionText);
            }
            finally
            {
                SetQuestionPassword("");
            }
            // 编号重复的检查（新增与修改）
            Assert.True(R(Q("ValitaeQuestionCode").ValitaeQuestionCode("Q0001", 0)).HasError);
            // Passing the question's own id marks an edit of itself, which is not a duplicate,
            // while id 0 on the line above marks a new question and is refused.
            Assert.False(R(Q("ValitaeQuestionCode").ValitaeQuestionCode("Q0001", Question("Q0001").QuestionId)).HasError);
            Assert.False(R(Q("ValitaeQuestionCode").ValitaeQuestionCode("Q-NEW", 0)).HasError);
        }

        [Fact]
        public void QuestionDeleteIsRefusedWhileAPaperUsesIt()
        {
            // Q0001 belongs to a seeded paper, so Del refuses and returns this message instead of
            // deleting.
            Assert.Equal("该题目已关联试卷,请先删除关联试卷！", R(Q("Del").Del((int)Question("Q0001").QuestionId)).Message);
            Assert.False(R(Q("Edit", "hidMark", "").Edit(new ResQuestion { QuestionCode = "T-DEL1", QuestionTypeId = 5, QuestionBaseTypeCode = "Interlocution", QuestionText = "a" })).HasError);
            Assert.False(R(Q("Edit", "hidMark", "").Edit(new ResQuestion { QuestionCode = "T-DEL2", QuestionTypeId = 5, QuestionBaseTypeCode = "Interlocution", QuestionText = "b" })).HasError);
            Assert.False(R(Q("Del").Del((int)Question("T-DEL1").QuestionId)).HasError);
            Assert.Null(Question("T-DEL1"));

            // BatchDelete reads questionList as a JSON array of objects with a QuestionId field.
            var list = JsonConvert.SerializeObject(new[] { new { QuestionId = Question("T-DEL2").QuestionId }, new { QuestionId = Question("Q0002").QuestionId } });
            var result = R(Q("BatchDelete", "questionList", list).BatchDelete(0));
            // The result reports in QuestionIds only the id of Q0002, which stays, while T-DEL2 is
            // removed.
            Assert.Equal(Question("Q0002").QuestionId.ToString(), result.MapData["QuestionIds"]);
            Assert.Null(Question("T-DEL2"));
        }

        [Fact]
        public void BatchEditSetsStatusExpiryDifficultyCatalogAndTags()
        {
            Assert.False(R(Q("Edit", "hidMark", "").Edit(new ResQuestion { QuestionCode = "T-BAT", QuestionTypeId = 5, QuestionBaseTypeCode = "Interlocution", QuestionText = "c", HardGrade = "1", QuestionStatusCode = "1" })).HasError);
            long id = Question("T-BAT").QuestionId;
            var fire = CatalogBiz.QueryRootCatalogBy("examquestion").Single(c => c.CatalogName == "消防知识");
            int mark = MarkSettingBiz.GetMark("Question").First().MarkId;
            // An empty idList is refused with the data-lost message before any field is applied.
            Assert.Equal("数据丢失，请重新操作！", R(Q("BatchEditQuestion", "idList", "").BatchEditQuestion()).Message);
            // idList keeps a trailing comma as the page sends it; the status, expiry, difficulty,
            // catalog and tag fields are all applied to the one question.
            Assert.False(R(Q("BatchEditQuestion", "idList", id + ",", "QuestionStatusCode", "0", "OutdatedDate", "2030-01-01", "HardGrade_Select", "4", "CatalogId", fire.CatalogId.ToString(), "hidMark", mark.ToString()).BatchEditQuestion()).HasError);
            ResQuestion q = Question("T-BAT");
            // Comparing object arrays checks all four fields in one assert and shows every
            // mismatch at once.
            Assert.Equal(new object[] { "0", new DateTime(2030, 1, 1), "4", fire.CatalogId }, new object[] { q.QuestionStatusCode, q.OutdatedDate, q.HardGrade, q.CatalogId });
            // The tag link is looked up by the question id, so the batch edit must have written it
            // for that id.
            Assert.Contains(MarkSettingBiz.GetMarkByProductId((int)id), m => m.MarkId == mark);
        }

        [Fact]
        public void ExcelImportChecksRowsThenAddsAndUpdatesByCodeWithCatalogPath()
        {
            // Builds a temporary workbook in the import layout: headers on zero-based row 2 and
            // data from row 3, so the first data row is reported as row [4] in messages.
            Func<string[][], string> excel = rows =>
            {
                var book = new XSSFWorkbook();
                var sheet = book.CreateSheet("试题");
                string[] head = { "试题编号", "题型", "试题内容", "A", "B", "C", "D", "答案", "难度", "试题解析", "试题目录", "试题状态" };
                var headRow = sheet.CreateRow(2);
                for (int c = 0; c < head.Length; c++) headRow.CreateCell(c).SetCellValue(head[c]);
                for (int r = 0; r < rows.Length; r++)
                    for (int c = 0; c < rows[r].Length; c++) (sheet.GetRow(3 + r) ?? sheet.CreateRow(3 + r)).CreateCell(c).SetCellValue(rows[r][c]);
                // A GUID file name keeps parallel or repeated runs from overwriting each other's
                // files.
                string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
                using (var fs = File.Create(file)) book.Write(fs);
                return file;
            };
            // The row leaves the question text column empty, which the preview must reject.
            string bad = excel(new[] { new[] { "", "单选题", "", "甲", "乙", "", "", "A", "1", "", "消防知识", "1" } });
            var preview = R(Q("UploasQuestion").UploasQuestion(new TestSite.PostedFile(bad)));
            Assert.Equal("文档中第[4]行数据,[试题内容]列数据不能为空,请填写.\n", preview.Message);
            // After a failed check the import of the same file must also fail, not save part of
            // it.
            Assert.True(R(Q("ImportProductData").ImportProductData(Path.GetFileName(bad), 0)).HasError);

            // The first row has no code, so it is added, with its catalog given as a path; the
            // second reuses Q0007, so it updates that question.
            string good = excel(new[] {
                new[] { "", "单选题", "使用灭火器时应站在？", "上风处", "下风处", "", "", "A", "2", "", "试题分类/消防知识", "1" },
                new[] { "Q0007", "填空题", "火警电话是____。", "", "", "", "", "119", "1", "", "消防知识", "1" } });
            // The preview reports type "xls" even for an .xlsx file.
            Assert.Equal("xls", R(Q("UploasQuestion").UploasQuestion(new TestSite.PostedFile(good))).MapData["ImportDataType"]);
            // One row added plus one row updated gives this count message.
            Assert.Equal("成功录入1条，更新1条", R(Q("ImportProductData").ImportProductData(Path.GetFileName(good), 0)).Message);
            ResQuestion added;
            using (var db = new EntityHrContainer()) added = db.ResQuestion.Single(q => q.QuestionText == "使用灭火器时应站在？");
            var fire = CatalogBiz.QueryRootCatalogBy("examquestion").Single(c => c.CatalogName == "消防知识");
            // The path resolves to the 消防知识 catalog, and empty C and D columns are dropped, so
            // only two options are joined with ▎.
            Assert.Equal(new object[] { fire.CatalogId, "Single", "上风处▎下风处", "A" }, new object[] { added.CatalogId, added.QuestionBaseTypeCode, added.SelectAnswer, added.StandardAnswer });
            // A path with a segment that doesn't exist under the root catalog is an error.
            Assert.True(QuestionImportBiz.GetTreeCatalog("试题分类/消防/不存在", CatalogBiz.QueryRootCatalogBy("examquestion")).HasError);

            string text = Path.Combine(Path.GetTempPath(), "questions.txt");
            File.WriteAllText(text, "1.题目");
            // A .txt file is refused by its extension before it is read.
            Assert.Equal("导入文件类型不对，只能导入xls和xlsx格式的文件", R(Q("UploasQuestion").UploasQuestion(new TestSite.PostedFile(text))).Message);
            // The assignment inside the call makes text point at the copy, a plain text file with
            // an .xlsx name, which passes the extension check and fails on load.
            File.Copy(text, text = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx"));
            Assert.StartsWith("加载文档出错,系统无法识别该文档", R(Q("UploasQuestion").UploasQuestion(new TestSite.PostedFile(text))).Message);
        }

        [Fact]
        public void WordImportReadsTheTemplateAndSavesEachQuestionOfItsType()
        {
            // The template download is a FilePathResult pointing at the Word template in the site.
            var template = (FilePathResult)Q("ImportWordModule").ImportWordModule();
            Assert.EndsWith("/Model/ImportQuestionWord.docx", template.FileName);
            string copy = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".docx");
            // The template is copied to a temp file so parsing never opens the site's own copy.
            File.Copy(Path.Combine(TestSite.SitePath, "FileData/Model/ImportQuestionWord.docx"), copy);
            // CheckWordQuestion turns the document into plain text with [题型] headings, which
            // ImportProductWordData then parses.
            string text = ResQuestionBiz.CheckWordQuestion(copy, 1);
            Assert.Contains("[题型]:单选题\r\n\r\n1.发生触电事故时，首先应该？\r\nA.切断电源", text);
            Assert.Equal("成功录入3条", R(Q("ImportProductWordData").ImportProductWordData(text, 0)).Message);
            ResQuestion judge;
            // Taking the newest matching row keeps earlier imports of the same template from
            // affecting the check.
            using (var db = new EntityHrContainer()) judge = db.ResQuestion.Where(q => q.QuestionText == "灭火器应放在显眼、易取用的位置。").OrderByDescending(q => q.QuestionId).First();
            // A judge question gets the fixed options 正确▎错误, and CatalogId 0 puts it in the root
            // question catalog.
            Assert.Equal(new object[] { "Judge", "正确▎错误", "A", CatalogBiz.GetRootCatalog("examquestion").CatalogId }, new object[] { judge.QuestionBaseTypeCode, judge.SelectAnswer, judge.StandardAnswer, judge.CatalogId });

            var wrong = R(Q("ImportProductWordData").ImportProductWordData("1.没有题型\r\nA.甲\r\n\r\n[题型]:单选题\r\n\r\n2.没有选项和答案", 0));
            // All problems are collected into one message, each ending in <br/>, instead of
            // stopping at the first.
            Assert.Equal("第1题未设置题型（在其前面加一段“[题型]:单选题”）<br/>第2题（单选题）没有选项<br/>第2题没有答案<br/>", wrong.Message);
            Assert.Equal("请确认导入题库数据是否存在！", R(Q("ImportProductWordData").ImportProductWordData("", 0)).Message);

            // 上标、下标（Word 中的 H₂O、E=mc²）以 HTML 提交，如站点中一样经过请求验证
            string html = "[题型]:单选题\r\n\r\n1.H<sub>2</sub>O是？\r\nA.水\r\nB.盐\r\n[答案]:A\r\n\r\n2.E=mc<sup>2</sup>中c是？\r\nA.光速\r\nB.质量\r\n[答案]:A";
            // Puts a real form-encoded POST carrying HTML tags into the current request, so the
            // controller reads ImportData from request data.
            TestSite.Send(new TestSite.Worker("/questionmanage/importproductworddata", "POST", Encoding.UTF8.GetBytes("CatalogId=0&ImportData=" + HttpUtility.UrlEncode(html)), "application/x-www-form-urlencoded"));
            var route = new RouteData();
            route.Values["controller"] = "QuestionManage";
            route.Values["action"] = "ImportProductWordData";
            // 同站点 Web.config 的 requestValidationMode="2.0"：只在 ValidateInput 之后验证请求（测试宿主只读 machine.config）
            FieldInfo validationMode = typeof(HttpRequest).GetField("validateRequestNewMode", BindingFlags.NonPublic | BindingFlags.Static);
            // Because the field is static, it is set back in finally; left false it would change
            // validation for every later request in the process.
            validationMode.SetValue(null, false);
            try
            {
                ((IController)new QuestionManageController()).Execute(new RequestContext(new HttpContextWrapper(HttpContext.Current), route));
            }
            finally
            {
                validationMode.SetValue(null, true);
            }
            // Both texts must be stored with their sub and sup tags intact.
            using (var db = new EntityHrContainer()) Assert.Equal(2, db.ResQuestion.Count(q => q.QuestionText == "H<sub>2</sub>O是？" || q.QuestionText == "E=mc<sup>2</sup>中c是？"));
        }

        [Fact]
        public void ExportWritesTheChosenColumnsOfTheChosenQuestions()
        {
            HttpContext login = HttpContext.Current;
            // Export runs under a temporary context whose URL carries viewName and pageKey in the
            // query string; the login context is restored right after.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1:8080/questionmanage/export", "viewName=ResQuestion&pageKey=ResQuestion/Export"), new HttpResponse(new StringWriter()));
            var columns = (List<HgViewSource>)((ViewResult)Q("Export").Export()).Model;
            HttpContext.Current = login;
            // The mandatory columns are exactly code, type and text, in this order.
            Assert.Equal(new[] { "QuestionCode", "QuestionTypeId", "QuestionText" }, columns.Where(c => c.IsMust).Select(c => c.FieldName));
            string ids = Question("Q0001").QuestionId + "," + Question("Q0005").QuestionId;
            // Exports four chosen columns for two chosen question ids; ResultObject holds the file
            // name inside the user's temp folder.
            var result = R(Q("ExportExcel", "viewName", "ResQuestion", "pageKey", "ResQuestion/Export", "fieldName", "QuestionCode,QuestionTypeId,QuestionText,CatalogId", "hidChoose", "QuestionCode", "QuestionIds", ids).ExportExcel());
            string file = UserBiz.GetUserTemFolder(1) + result.ResultObject;
            using (var excel = new ExcelOperate(file))
            {
                DataTable dt = excel.GetNumSheetToDataTable(2);
                Assert.Equal(new[] { "试题编号", "题型", "试题内容", "试题目录" }, dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                // Joining columns 0, 1 and 3 checks code, type name and catalog name of both rows
                // in one assert.
                Assert.Equal(new[] { "Q0001|单选题|安全生产", "Q0005|判断题|消防知识" }, dt.Rows.Cast<DataRow>().Select(r => r[0] + "|" + r[1] + "|" + r[3]));
            }
            // An unknown pageKey has no column setup, so the export fails.
            Assert.True(R(Q("ExportExcel", "viewName", "ResQuestion", "pageKey", "ResQuestion/None", "fieldName", "QuestionCode").ExportExcel()).HasError);
        }

        [Fact]
        public void QuestionTypesAreAddedEditedAndDeletedWithTheirQuestions()
        {
            // A custom type named 情景题 is built on the Single base type.
            Assert.False(R(Q("QuestionTypeEdit").QuestionTypeEdit(new ResQuestionType { TypeName = "情景题", TypeCode = "Single", OrderFiled = 9 })).HasError);
            // Single asserts that the keyword finds exactly the new type.
            var type = ((PagedList<ResQuestionType>)((ViewResult)Q("QuestionType", "txtSearchKey", "情景").QuestionType()).Model).Single();
            type.TypeName = "情景单选题";
            Assert.False(R(Q("QuestionTypeEdit").QuestionTypeEdit(type)).HasError);
            Assert.Equal("情景单选题", ResQuestionTypeBiz.GetResQuestionTypeById(type.QuestionTypeId).TypeName);
            Assert.False(R(Q("Edit", "hidMark", "").Edit(new ResQuestion { QuestionCode = "T-TYPE", QuestionTypeId = type.QuestionTypeId, QuestionBaseTypeCode = "Single", QuestionText = "d" })).HasError);
            // Deleting the type also deletes the question saved with it, as the next line checks.
            Assert.False(R(Q("QuestionTypeDel").QuestionTypeDel(type.QuestionTypeId)).HasError);
            Assert.Null(Question("T-TYPE"));
            // A second delete of the same id reports the record as missing.
            Assert.Equal("未找到记录，或该记录已删除！", R(Q("QuestionTypeDel").QuestionTypeDel(type.QuestionTypeId)).Message);
        }

        [Fact]
        public void AssociationsShowThePapersOfAQuestionAndTheTrainingsOfThosePapers()
        {
            // ViewAssociation takes the question id as a string and lists the papers that use it.
            var papers = (PagedList<ResPaperEntity>)((ViewResult)Q("ViewAssociation").ViewAssociation(Question("Q0001").QuestionId.ToString())).Model;
            Assert.Contains(papers, p => p.PaperNo == "P001");
            long paper = papers.Single(p => p.PaperNo == "P001").PaperId;
            // ConnectionActive takes a paper id and lists the trainings that use that paper.
            var trainings = (PagedList<ProTrainManageEntity>)((ViewResult)Q("ConnectionActive").ConnectionActive(paper.ToString())).Model;
            Assert.Contains(trainings, t => t.TrainNo == "A001");
            // Q0008 is in no paper, so its list is empty.
            Assert.Empty((PagedList<ResPaperEntity>)((ViewResult)Q("ViewAssociation").ViewAssociation(Question("Q0008").QuestionId.ToString())).Model);
        }

        [Fact]
        public void PaperListAndPickerOfAuditedPapers()
        {
            var all = (PagedList<ResPaperEntity>)((ViewResult)P("Index", "hidChoose", "PaperNo", "txtSearchKey", "P00").Index(1, 100)).Model;
            Assert.Contains(all, p => p.PaperNo == "P001" && p.PaperType == "固定试卷");
            Assert.Contains(all, p => p.PaperNo == "P002" && p.PaperType == "随机试卷");
            // 示例随机卷在建库时已生成（同“保存并生成随机卷”）：10 份抽题结果
            Assert.Equal(10, ((PagedList<ResRandPaperEntity>)((ViewResult)P("PaperRandom").PaperRandom(1, 100, all.Single(p => p.PaperNo == "P002").PaperId)).Model).Count);
            NewPaper("T-DRAFT", 1);
            var audited = (PagedList<ResPaperEntity>)((ViewResult)P("ChoosePaper").ChoosePaper(0, "single", 1, 100)).Model;
            // Every paper the picker lists has status code 4, so the draft created above must be
            // absent.
            Assert.All(audited, p => Assert.Equal(4, (int)p.StatusCode));
            Assert.DoesNotContain(audited, p => p.PaperNo == "T-DRAFT");
        }

        [Fact]
        public void PaperHeaderIsSavedWithCoverTagsAndUniqueNumber()
        {
            string source = UserBiz.GetUserTemFolder(1) + "cover.png";
            // A 400 by 300 image is written into the admin's temp folder, where SourceImageUrl
            // below points.
            using (var bitmap = new System.Drawing.Bitmap(400, 300)) bitmap.Save(source, System.Drawing.Imaging.ImageFormat.Png);
            PhotoTypeEntity type = PhotoTypeEntity.GetPhotoTypeEntity("rspaper");
            // The crop takes 200 by 150 pixels from offset (10, 10) at rate 1.
            var photo = new Photoinfo { PhotoTypeName = "rspaper", PhotoFolder = type.PhotoFolder, SourceImageUrl = "UploadFiles/demo/Tem/1/cover.png", PhotoRate = 1, PointX = 10, PointY = 10, SelectedWidth = 200, SelectedHeight = 150 };
            int mark = MarkSettingBiz.GetMark("ExaminationPaper").First().MarkId;
            long id = (long)R(P("Edit", "hidMark", mark + ",").Edit(new ResPaper { PaperNo = "T-HEAD", PaperName = "封面试卷", SelectQuestionModeCode = 1, TestTime = 45 }, photo)).MapData["id"];
            // A new paper starts as Draft whatever its content.
            Assert.Equal(EnumPaperStatus.Draft, Paper(id).StatusCode);
            // The cropped cover is stored per paper id under PaperImg as Paper_200.jpg.
            Assert.Equal("UploadFiles/demo/PaperImg/" + id + "/Paper_200.jpg", ((PhotoTypeEntity)((ViewResult)P("Edit").Edit(id)).ViewBag.PhotoTypeEntity).SourceImageUrl);
            Assert.Contains(MarkSettingBiz.GetMarkByProductId((int)id), m => m.MarkId == mark);
            // As with question codes, id 0 means a new paper, so an existing number is a
            // duplicate, while the paper's own id is accepted.
            Assert.True(R(P("ValitaePaperNo").ValitaePaperNo("T-HEAD", 0)).HasError);
            Assert.False(R(P("ValitaePaperNo").ValitaePaperNo("T-HEAD", id)).HasError);

            // CatalogId 0 is posted with the expiry date and the paper must still take the new
            // date.
            Assert.False(R(P("BatchEditPaper", "idList", id.ToString(), "OutdatedDate", "2031-06-30", "CatalogId", "0").BatchEditPaper()).HasError);
            Assert.Equal(new DateTime(2031, 6, 30), Paper(id).OutdatedDate);
            Assert.Equal("数据丢失，请重新操作！", R(P("BatchEditPaper", "idList", "").BatchEditPaper()).Message);
        }

        [Fact]
        public void FixedPaperIsBuiltFromSectionsQuestionsAndSubScoresThenSaved()
        {
            long pid = NewPaper("T-FIX", 1);
            // Three sections: single choice at 10 per question, composite at 20, and a judge
            // section that stays empty.
            long single = NewNode(pid, "一、单选题", "Single", 10), compose = NewNode(pid, "二、组合题", "Compose", 20), empty = NewNode(pid, "三、空", "Judge", 5);
            // The chooser lists only questions of the section's base type.
            var chooser = (PagedList<ResQuestionEntity>)((ViewResult)Q("ChooseExamQuestion").ChooseExamQuestion(pid, "1", single.ToString(), "10", 1, 100)).Model;
            Assert.All(chooser, q => Assert.Equal("Single", q.QuestionBaseTypeCode));
            var searched = (PagedList<ResQuestionEntity>)((ViewResult)Q("ChooseExamQuestion", "txtSearchKey", "Q10").ChooseExamQuestion(pid, "1", single.ToString(), "10", 1, 100)).Model;
            // Searching by code still keeps to single-choice questions, so only Q101, Q102 and
            // Q107 match "Q10".
            Assert.Equal(new[] { "Q101", "Q102", "Q107" }, searched.Select(q => q.QuestionCode).OrderBy(c => c));   // 搜索编号时仍只列单选题
            // Two questions get ListOrder 1 and 2 and 10 points each.
            var picked = new[] { "Q0001", "Q0002" }.Select((c, i) => new ResPaperNodeQuestion { PaperId = pid, PaperNodeId = single, QuestionId = Question(c).QuestionId, ListOrder = i + 1, PaperQuestionScore = 10 });
            Assert.False(R(P("InsertPaperQuestionList", "listquestion", JsonConvert.SerializeObject(picked)).InsertPaperQuestionList()).HasError);
            // Inserting the composite returns the section's rows, whose PaperNodeIdIndex
            // identifies the composite inside the paper.
            var composite = (List<ResPaperNodeQuestion>)R(P("InsertPaperQuestion").InsertPaperQuestion(new ResPaperNodeQuestion { PaperId = pid, PaperNodeId = compose, QuestionId = Question("Q0009").QuestionId, ListOrder = 1, PaperQuestionScore = 20 })).MapData["PaperNode"];
            // Gives sub-question Q0010 its own score of 12 inside the composite.
            Assert.False(R(P("SaveComposeScore").SaveComposeScore("[{\"Questionid\":" + Question("Q0010").QuestionId + ",\"Score\":12}]", composite[0].PaperNodeIdIndex)).HasError);

            // 有空大题：生成出错（状态 3）
            var rows = ResPaperNodeQuestionBiz.QueryResPaperNodeQuestion(pid, single);
            // The first single question is raised to 15 before saving.
            rows[0].PaperQuestionScore = 15;
            string list = JsonConvert.SerializeObject(rows.Select(r => new ResPaperNodeQuestion { PaperNodeIdIndex = r.PaperNodeIdIndex, PaperId = pid, PaperNodeId = single, QuestionId = r.QuestionId, ListOrder = r.ListOrder, PaperQuestionScore = r.PaperQuestionScore }));
            // The empty section blocks the save and names itself in the message.
            Assert.Equal("三、空：没有设计题明细\n", R(P("SavePaper").SavePaper(pid, list, single)).Message);
            // A failed build leaves the paper at status 3.
            Assert.Equal(3, (int)Paper(pid).StatusCode);

            Assert.False(R(P("DelResPaperNode").DelResPaperNode(empty)).HasError);
            Assert.False(R(P("SavePaper").SavePaper(pid, list, single)).HasError);
            ResPaper paper = Paper(pid);
            // After removing the empty section the save passes: 2 singles plus 1 composite make 3
            // questions, and 15 + 10 + 20 = 45 points.
            Assert.Equal(new object[] { 2, 3, 45m }, new object[] { (int)paper.StatusCode, paper.QuestionNum, paper.TotalScore });
            // Saving writes the paper as JSON under RsExam/PaperJson/{paperId}/paperJson.json.
            var json = JsonConvert.DeserializeObject<ResExamPaperEntity>(File.ReadAllText(WebSite.EnterpricePhysicalPath + "/RsExam/PaperJson/" + pid + "/paperJson.json"));
            var sub = json.PaperBodyInfo.Single(n => n.PaperNodeId == compose).QuestionList.Single().QuestionCombine;
            // Only Q0010 carries its own score of 12; every other sub-question keeps the
            // composite's 20.
            Assert.All(sub, s => Assert.Equal(s.QuestionCode == "Q0010" ? 12m : 20m, s.PaperQuestionScore));
            // An empty question list can't be saved and asks the user to reopen the editor.
            Assert.Equal("参数丢失！请退出编辑，再进行编辑！", R(P("SavePaper").SavePaper(pid, "", single)).Message);

            // 移除试题、调整大题顺序与每题分数
            Assert.False(R(P("DelResPaperNodeListQuestion").DelResPaperNodeListQuestion(rows[1].PaperNodeIdIndex.ToString(), single)).HasError);
            // Renames the composite section, makes it first and sets 25 points for its question.
            string nodes = JsonConvert.SerializeObject(new[] { new { PaperNodeId = compose, PaperId = pid, ListOrder = 1, PaperNodeName = "一、组合题", PaperNodeDesc = "", QuestionScore = 25, QuestionTestTime = 0 } });
            Assert.False(R(P("EditPaperQuestionType", "listStr", nodes, "isUpdate", "true").EditPaperQuestionType()).HasError);
            // With the second single removed, the single section holds 1 question worth 15 and the
            // composite 1 worth 25; sorting the strings makes the order fixed.
            Assert.Equal(new[] { "一、单选题|1|15", "一、组合题|1|25" }, ResPaperNodeBiz.QueryResPaperNode(pid).Select(n => n.PaperNodeName + "|" + n.QuestionNum + "|" + n.TotalScore).OrderBy(n => n));
        }

        [Fact]
        public void RandomPaperDrawsEachVariantByTheStrategy()
        {
            long pid = NewPaper("T-RAND", 2);
            long node = NewNode(pid, "一、单选题", "Single", 50);
            // Adds a draw strategy item for the section; the test then asks it for 2 questions,
            // with RubOne also set to 2.
            var item = (ResPaperItem)R(P("EditPaperItem").EditPaperItem(new ResPaperItem { PaperId = pid, PaperNodeId = node, QuestionTypeId = 1, QuestionScore = 50, ExamTime = 0 })).MapData["resPaperItem"];
            item.RubOne = 2;
            item.QuestionNum = 2;
            string items = JsonConvert.SerializeObject(new[] { item });
            // Without a catalog the strategy is refused.
            Assert.Equal("请检查各大题的抽题策略项,题库目录\n", R(P("SaveRandPaper").SaveRandPaper(pid, items)).Message);

            var safety = CatalogBiz.QueryRootCatalogBy("examquestion").Single(c => c.CatalogName == "安全生产");
            var choose = R(P("UpdateCatalogPaperItem").UpdateCatalogPaperItem(safety.CatalogId.ToString(), "", item.PaperItemId));
            Assert.Equal("安全生产", choose.MapData["CatalogName"]);
            // The 安全生产 catalog holds exactly 2 questions of difficulty 1, the number the strategy
            // draws.
            Assert.Equal(2, ((List<QuestionHardGrde>)choose.MapData["hardgrade"]).Single(h => h.HardGrade == "1").count);
            item.CatalogName = "安全生产";
            // Saving with a catalog generates the random variants.
            Assert.False(R(P("SaveRandPaper").SaveRandPaper(pid, JsonConvert.SerializeObject(new[] { item }))).HasError);
            var variants = (PagedList<ResRandPaperEntity>)((ViewResult)P("PaperRandom").PaperRandom(1, 100, pid)).Model;
            Assert.Equal(10, variants.Count);
            foreach (var v in variants)
            {
                // Each variant is loaded by its RandJsonPaerId and parsed from the JSON in
                // PaperData.
                var paper = JsonConvert.DeserializeObject<ResExamPaperEntity>((string)R(P("LoadPaper").LoadPaper(pid, v.RandJsonPaerId)).MapData["PaperData"]);
                var drawn = paper.PaperBodyInfo.Single().QuestionList;
                // Each variant must draw 2 different questions, not the same one twice.
                Assert.Equal(2, drawn.Select(q => q.QuestionId).Distinct().Count());
                Assert.All(drawn, q => Assert.True(q.HardGrade == "1" && q.CatalogId == safety.CatalogId && q.QuestionBaseTypeCode == "Single" && q.PaperQuestionScore == 50));
                // Two questions at 50 points each give the 100-point total.
                Assert.Equal(100m, v.PaperSource);
            }
            // Generating variants leaves the paper at status 2, as a saved fixed paper.
            Assert.Equal(2, (int)Paper(pid).StatusCode);
        }

        [Fact]
        public void PreviewAndWordExportOfASavedPaper()
        {
            long pid = NewPaper("T-VIEW", 1);
            long node = NewNode(pid, "一、判断题", "Judge", 10);
            // While a section is empty, OutGDPaper returns a view with a message instead of a
            // file.
            Assert.Equal("一、判断题：此大题未设计", ((DocxPaperInfo)((ViewResult)P("OutGDPaper").OutGDPaper(pid)).Model).MessageInfo);
            R(P("InsertPaperQuestion").InsertPaperQuestion(new ResPaperNodeQuestion { PaperId = pid, PaperNodeId = node, QuestionId = Question("Q0005").QuestionId, ListOrder = 1, PaperQuestionScore = 10 }));
            var rows = ResPaperNodeQuestionBiz.QueryResPaperNodeQuestion(pid, node);
            Assert.False(R(P("SavePaper").SavePaper(pid, JsonConvert.SerializeObject(rows.Select(r => new ResPaperNodeQuestion { PaperNodeIdIndex = r.PaperNodeIdIndex, PaperId = pid, PaperNodeId = node, QuestionId = r.QuestionId, ListOrder = 1, PaperQuestionScore = 10 })), node)).HasError);

            // An empty variant id loads the fixed paper's saved JSON.
            var paper = JsonConvert.DeserializeObject<ResExamPaperEntity>((string)R(P("LoadPaper").LoadPaper(pid, "")).MapData["PaperData"]);
            Assert.Equal("电器着火时可以直接用水扑救。", paper.PaperBodyInfo.Single().QuestionList.Single().QuestionText);
            // Once the paper is saved, the same action returns a .docx named after the paper name,
            // "测试" plus its number.
            var word = (FileContentResult)P("OutGDPaper").OutGDPaper(pid);
            Assert.Equal("测试T-VIEW.docx", word.FileDownloadName);
            // The bytes are opened read-only with the Open XML SDK and the question text is looked
            // for in the body.
            using (var doc = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(new MemoryStream(word.FileContents), false))
                Assert.Contains("电器着火时可以直接用水扑救", doc.MainDocumentPart.Document.Body.InnerText);
            // An id with no paper returns the view with no document data.
            Assert.Null(((DocxPaperInfo)((ViewResult)P("OutGDPaper").OutGDPaper(-1)).Model).DocxDepInfoList);
        }

        [Fact]
        public void PapersAreAuditedInvalidatedAndDeletedOnlyWhenNoTrainingUsesThem()
        {
            long draft = NewPaper("T-A1", 1), saved = NewPaper("T-A2", 1), other = NewPaper("T-A3", 1);
            // Raw SQL puts the second paper at status 2, as if it were saved, without building its
            // content.
            using (var db = new EntityHrContainer()) db.Database.ExecuteSqlCommand("UPDATE ResPaper SET StatusCode=2 WHERE PaperId=" + saved);
            string two = JsonConvert.SerializeObject(new[] { new { PaperId = draft }, new { PaperId = saved } });
            Assert.False(R(P("AuditPaper", "paperList", two).AuditPaper()).HasError);
            // Auditing moves only the saved paper to 4; the draft stays at 0.
            Assert.Equal(new[] { 0, 4 }, new[] { (int)Paper(draft).StatusCode, (int)Paper(saved).StatusCode });
            // Invalidating sets the audited paper back to 2.
            Assert.False(R(P("InvalidPaper", "paperList", two).InvalidPaper()).HasError);
            Assert.Equal(2, (int)Paper(saved).StatusCode);

            long linked;
            using (var db = new EntityHrContainer()) linked = db.ResPaper.Single(p => p.PaperNo == "P001").PaperId;
            // P001 is used by a training, so Del refuses with this message.
            Assert.Equal("该试卷已关联活动,请先删除关联活动！", R(P("Del").Del((int)linked)).Message);
            // With id 0 the list in paperList is used; the draft is deleted and the linked paper's
            // id comes back in PaperIds as kept.
            var result = R(P("DeletePaperByPaperIds", "paperList", JsonConvert.SerializeObject(new[] { new { PaperId = draft }, new { PaperId = linked } })).DeletePaperByPaperIds(0));
            Assert.Equal(linked.ToString(), result.MapData["PaperIds"]);
            Assert.Null(Paper(draft));
            Assert.NotNull(Paper(linked));
            Assert.False(R(P("Del").Del((int)saved)).HasError);
            // The message counts the papers deleted.
            Assert.Equal("1份试卷已删除。", R(P("DeleteBatchPaper", "paperList", JsonConvert.SerializeObject(new[] { new { PaperId = other } })).DeleteBatchPaper()).Message);
            Assert.Null(Paper(saved));
            Assert.Null(Paper(other));
            long single = NewPaper("T-A4", 1);
            // Without a paperList, the id argument alone selects the paper to delete.
            Assert.False(R(P("DeletePaperByPaperIds").DeletePaperByPaperIds((int)single)).HasError);
            Assert.Null(Paper(single));

            // 试卷关联两个活动：本卷独用的活动随卷删除，与另一份试卷共用的活动保留
            long twoTrainings = NewPaper("T-A5", 1), sharing = NewPaper("T-A6", 1);
            using (var db = new EntityHrContainer())
            {
                db.Database.ExecuteSqlCommand("INSERT INTO ProTrain (TrainName) VALUES ('T-A5 独用'); INSERT INTO ProTrain (TrainName) VALUES ('T-A5 共用')");
                long own = db.ProTrain.Single(t => t.TrainName == "T-A5 独用").TrainId, shared = db.ProTrain.Single(t => t.TrainName == "T-A5 共用").TrainId;
                // The placeholders link the own training only to T-A5 and the shared training to
                // both T-A5 and T-A6.
                db.Database.ExecuteSqlCommand(string.Format("INSERT INTO ProTrainTest (TrainId, PaperId) VALUES ({0}, {2}), ({1}, {2}), ({1}, {3})", own, shared, twoTrainings, sharing));
            }
            // Deleting T-A5 removes the training only it used and keeps the one T-A6 still uses.
            R(P("DeleteBatchPaper", "paperList", JsonConvert.SerializeObject(new[] { new { PaperId = twoTrainings } })).DeleteBatchPaper());
            using (var db = new EntityHrContainer())
                Assert.Equal(new[] { "T-A5 共用" }, db.ProTrain.Where(t => t.TrainName.StartsWith("T-A5")).Select(t => t.TrainName).ToArray());
        }
    }
}
