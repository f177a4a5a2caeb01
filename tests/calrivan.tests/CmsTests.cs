/*
 * Drives the portal and admin controllers of the content system end to end: each test calls
 * actions directly on controllers from TestSite and checks view models, ViewBag entries,
 * OperateResult messages, files on disk or database rows. The portal helpers chain into each
 * other. Register calls ToRegister, which fetches a fresh picture code from the session, then logs
 * in through Loging and reads the user id from a new controller's UserState. Session and cookies
 * live in HttpContext.Current and carry over between calls in one test, so tests call
 * TestSite.NewRequest wherever they need a new session or want to forward a captured cookie.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using calrivan.control;
using calrivan.entity.cms;
using calrivan.entity.framework;
using calrivan.entity.hr;
using calrivan.entity.hr.ViewEntity;
using calrivan.model.hr;
using calrivan.tools;
using calrivan.ui.cms;
using calrivan.ui.framework.Controllers.framework;
using Newtonsoft.Json.Linq;
using Xunit;
using static calrivan.tests.TestSite;

namespace calrivan.tests
{
    /// <summary>
    /// CMS：跨境商学院门户（访客、门户用户）、新闻、文件库、期刊、软件服务、论坛管理、群发邮件、错误页
    /// </summary>
    public class CmsTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test begins on a request set up here
        /// rather than one left behind by another test.
        /// </summary>
        public CmsTests()
        {
            TestSite.NewRequest();
        }

        [Fact]
        public void VisitorSeesHomeSearchLessonsLecturerAndSoftwareServices()
        {
            // Index returns no model to check; its lists go into ViewBag, and the test compares
            // them by training name in the order the action puts them.
            var index = Kjs("Index");
            index.Index();
            Assert.Equal(new[] { "店铺视觉设计", "跨境店铺运营实战" }, Names(index.ViewBag.JingPinKeCheng));
            Assert.Equal(new[] { "主图拍摄与美化", "速卖通开店入门" }, Names(index.ViewBag.DianPuYunYing));

            // Search reads the keyword from the posted form rather than from a parameter, so it
            // goes through Kjs's form fields.
            var search = Kjs("Search", "keyword", "视觉");
            Assert.Equal(new[] { "店铺视觉设计" }, Names(((ViewResult)search.Search()).Model));
            Assert.Empty((PagedList<NewsViewEntity>)search.ViewBag.hotNews);

            var lesson = Kjs("Lesson");
            // With a second argument Lesson selects a lesson and fills LessonName; with the id
            // alone it selects a training with its lecturer.
            Assert.Equal("速卖通开店入门", ((ProTrainViewEntity)((ViewResult)lesson.Lesson(1, 1)).Model).LessonName);
            var train = (ProTrainViewEntity)((ViewResult)lesson.Lesson(2)).Model;
            Assert.Equal("店铺视觉设计 李老师", train.TrainName + " " + train.LectuerName);

            var teacher = Kjs("TeacherDetail");
            Assert.Equal("王老师", ((ResLectuer)((ViewResult)teacher.TeacherDetail(1)).Model).LectuerName);
            Assert.Equal(new[] { "速卖通开店入门" }, ((List<ResLesson>)teacher.ViewBag.LessonList).Select(l => l.LessonName));

            Assert.Equal("ERP订单管理系统", ((CmsSoftWareService)((ViewResult)Kjs("ServicesChild").ServicesChild(1)).Model).SoftName);
            // A missing id does not throw; it redirects to the SysError action, and the test reads
            // that action from the route values.
            Assert.Equal("SysError", ((RedirectToRouteResult)Kjs("ServicesChild").ServicesChild(null)).RouteValues["action"]);
        }

        [Fact]
        public void VisitorOpensOnlyThePagesMarkedPublicAndIsSentToThePortalLogin()
        {
            // Filter runs the controller's own OnActionExecuting: a null Result lets the action
            // run, and a redirect to the portal login means the action needs a logged-in portal
            // user. Register also logs in, which is why LessonDetail then passes.
            Assert.Null(Filter("Search"));
            Assert.Null(Filter("ToRegister"));
            Assert.Equal("/KJS/Login", ((RedirectResult)Filter("LessonDetail")).Url);
            Assert.Equal("/KJS/Login", ((RedirectResult)Filter("AddZen")).Url);
            Register("cms_filter");
            Assert.Null(Filter("LessonDetail"));
        }

        [Fact]
        public void CourseCenterFiltersByCatalogTagsOrderAndPage()
        {
            // Course posts filter fields and returns training names. The same catalog 199 gives
            // two courses, and orderby=hot swaps them. The mark filter takes a comma list: "2"
            // matches two, "1,2" matches four. Page 2 at size 1 yields one item, and catalog 232
            // yields none.
            Assert.Equal(new[] { "店铺视觉设计", "跨境店铺运营实战" }, Course(1, 20, "typeid", "199"));
            Assert.Equal(new[] { "跨境店铺运营实战", "店铺视觉设计" }, Course(1, 20, "typeid", "199", "orderby", "hot"));
            Assert.Equal(new[] { "店铺视觉设计", "主图拍摄与美化" }, Course(1, 20, "mark", "2"));
            Assert.Equal(4, Course(1, 20, "mark", "1,2").Length);
            Assert.Equal(new[] { "跨境店铺运营实战" }, Course(2, 1));
            Assert.Empty(Course(1, 20, "typeid", "232"));
        }

        [Fact]
        public void PortalUserStudiesALessonWithProgressAndHistory()
        {
            int userId = Register("cms_study");
            var detail = Kjs("LessonDetail");
            Assert.Equal("跨境店铺运营实战", ((ProTrainViewEntity)((ViewResult)detail.LessonDetail(null, 1)).Model).TrainName);
            // LessonDetail opens or finds the user's grade record and exposes its id in ViewBag;
            // the study-hour calls below need it.
            long gradeId = detail.ViewBag.protrainGradeid;
            // A flag of 0 starts a new detail row and returns its id in MapData. The next call
            // passes that id with a flag of 1 to update the same row to 1.5 hours at position
            // "600".
            var started = TestSite.Result(Kjs("UpdateStudyHour").UpdateStudyHour(new ProTrainGradeDetail { TrainGradeId = gradeId, AttendHour = 0.5m }, 0));
            var detailId = (int)started.MapData["TrainGradeDetailId"];
            Assert.False(TestSite.Result(Kjs("UpdateStudyHour").UpdateStudyHour(new ProTrainGradeDetail { Id = detailId, TrainGradeId = gradeId, AttendHour = 1.5m, CurrentPoint = "600" }, 1)).HasError);
            Kjs("LessonDetail").LessonDetail(null, 1, 1);    // 编号同为 1 的课程章节，浏览记录与课程分开
            using (var db = new EntityHrContainer())
            {
                ProTrainGrade grade = db.ProTrainGrade.Find(gradeId);
                // Format "0.#" prints the stored hours without trailing zeros, so 1.50 becomes
                // "1.5". The grade is expected to be marked complete and tied to the registered
                // user.
                Assert.Equal("1.5 complete " + userId, grade.AttendHour.Value.ToString("0.#") + " " + grade.GradeStatusCode + " " + grade.AccountId);
                // The history rows are sorted by ordinal comparison so the check does not depend
                // on the order the database returns them.
                Assert.Equal(new[] { "公开课 速卖通开店入门", "活动课程 跨境店铺运营实战" }, db.ProHistoryRecord.Where(h => h.UserId == userId).Select(h => h.RecordType + " " + h.RecordName).AsEnumerable().OrderBy(r => r, StringComparer.Ordinal));
            }
        }

        [Fact]
        public void CommentsOnNewsAndLessonsAreListedUnderTheirItem()
        {
            // This reply is posted before any login, so it is expected under the anonymous name
            // "匿名".
            Assert.False(TestSite.Result(Kjs("SubmitReply", "Newid", "1", "content", "政策讲得清楚").SubmitReply()).HasError);
            var replies = (List<ResReply>)Kjs("GetNewsReply", "Newid", "1").GetNewsReply().Data;
            Assert.Contains(replies, r => r.Content == "政策讲得清楚" && r.ReplyUserName == "匿名");

            Register("cms_comment");
            // CommentReply takes content, item id and comment type, and returns the saved comment
            // carrying the logged-in login name.
            Assert.Equal("cms_comment", ((ResComment)Kjs("CommentReply").CommentReply("课程很实用", 2, "kccp").Data).CommentName);
            var lesson = Kjs("Lesson");
            lesson.Lesson(2);
            Assert.Contains((PagedList<ResComment>)lesson.ViewBag.CourseList, c => c.Content == "课程很实用");
        }

        [Fact]
        public void PortalForumTakesRepliesReportsAndOneBestReply()
        {
            Assert.Contains((PagedList<ResForum>)((ViewResult)Kjs("QA").QA()).Model, f => f.Subject == "开店需要准备哪些资料？");
            // Replying to a forum needs a portal login; without one the action returns a message
            // instead of throwing.
            Assert.Equal("未登录，请登录!", TestSite.Result(Kjs("PostForumSubject", "ID", "2", "Content", "x").PostForumSubject()).Message);

            Register("cms_forum");
            // The forum post itself goes through QAController, while replies, reports and
            // best-reply marking go through KJSController.
            Assert.False(TestSite.Result(TestSite.Controller<QAController>("QA", "PostForum", Form("Subject", "退货怎么处理？", "LabelCode", "help", "Content", "买家要求退货")).PostForum()).HasError);
            // LatestForum takes the first forum in "datetime" order, and this test relies on that
            // being the post just made.
            int id = LatestForum().ForumId;
            Assert.Equal("内容必填哦！", TestSite.Result(Kjs("PostForumSubject", "ID", id.ToString(), "Content", "").PostForumSubject()).Message);
            var first = (ResReply)Kjs("PostForumSubject", "ID", id.ToString(), "Content", "先和买家协商").PostForumSubject().Data;
            var second = (ResReply)Kjs("PostForumSubject", "ID", id.ToString(), "Content", "按平台规则办理").PostForumSubject().Data;
            // The report text is posted under the field name "centent", spelled as the action
            // reads it.
            Assert.False(TestSite.Result(Kjs("AddReport", "id", id.ToString(), "typeCode", "Forum", "centent", "广告").AddReport()).HasError);

            Assert.False(TestSite.Result(Kjs("GetGoogReply", "replyId", first.ReplyId.ToString(), "forumId", id.ToString()).GetGoogReply()).HasError);
            // Only one reply per forum can be the best answer; marking a second one is refused
            // with a message rather than replacing the first.
            Assert.Equal("已存在最佳答案，只能设置一个！", TestSite.Result(Kjs("GetGoogReply", "replyId", second.ReplyId.ToString(), "forumId", id.ToString()).GetGoogReply()).Message);

            var look = Kjs("LookForum", "id", id.ToString());
            var forum = (ResForum)((ViewResult)look.LookForum()).Model;
            // The report shows up in Accusation with a leading comma, and replyCount counts both
            // replies.
            Assert.Equal(",广告 2", forum.Accusation + " " + look.ViewBag.replyCount);
            // The best reply carries "最佳答案" in Remaark, and the other has an empty mark, hence the
            // trailing space after its content.
            Assert.Equal(new[] { "先和买家协商 最佳答案", "按平台规则办理 " }, ((PagedList<ResReply>)look.ViewBag.ForumList).Select(r => r.Content + " " + r.Remaark));
        }

        [Fact]
        public void ForumModerationDeletesRepliesAndPostsAndSetsTheBestReply()
        {
            TestSite.Login("admin");
            Assert.False(TestSite.Result(TestSite.Controller<QAController>("QA", "PostForum", Form("Subject", "待审核的帖子", "LabelCode", "tech", "Content", "x")).PostForum()).HasError);
            int id = LatestForum().ForumId;
            // The admin posts both replies through QAController; the moderation actions below then
            // act on their ReplyIds.
            var replies = new[] { "回复一", "回复二" }.Select(c => (ResReply)TestSite.Controller<QAController>("QA", "PostForumSubject", Form("ID", id.ToString(), "Content", c)).PostForumSubject().Data).ToList();

            Assert.Contains((PagedList<ResForum>)((ViewResult)Forum("Index").Index()).Model, f => f.ForumId == id);
            var look = Forum("LookForum");
            Assert.Equal("待审核的帖子", ((ResForum)((ViewResult)look.LookForum(id)).Model).Subject);
            Assert.Equal(2, ((PagedList<ResReply>)look.ViewBag.Reply).TotalItemCount);

            // SetGoodReply takes the forum id and reply id directly, unlike the portal's
            // form-based GetGoogReply.
            Assert.False(TestSite.Result(Forum("SetGoodReply").SetGoodReply(id, replies[1].ReplyId)).HasError);
            Assert.False(TestSite.Result(Forum("DelReply").DelReply(replies[0].ReplyId)).HasError);
            // Deleting one of two replies must lower the stored ReplyCount to 1.
            Assert.Equal(1, ResForumBiz.GetForum(id).ReplyCount);
            // Deleting the forum must also remove its replies, which are found by ReplyCode
            // "Forum" and ReplyCodeId equal to the forum id.
            Assert.False(TestSite.Result(Forum("DelForum").DelForum(id)).HasError);
            using (var db = new EntityHrContainer())
                Assert.False(db.ResForum.Any(f => f.ForumId == id) || db.ResReply.Any(r => r.ReplyCode == "Forum" && r.ReplyCodeId == id));
        }

        [Fact]
        public void FavouritesToggleAndLikesCountOncePerUser()
        {
            Register("cms_like1");
            // AddFavorite toggles: the first call adds the favourite and returns count 1, and the
            // same call again removes it and returns 0.
            Assert.Equal(1, TestSite.Result(Kjs("AddFavorite", "ID", "2", "EnumResType", "kczj").AddFavorite()).MapData["count"]);
            Assert.Equal(0, TestSite.Result(Kjs("AddFavorite", "ID", "2", "EnumResType", "kczj").AddFavorite()).MapData["count"]);
            Assert.Equal("重要参数丢失，请重新操作", TestSite.Result(Kjs("AddFavorite", "ID", "", "EnumResType", "kczj").AddFavorite()).Message);

            // AddZen counts each user once: a repeated like from the same user keeps the count at
            // 1.
            Assert.Equal(1, Kjs("AddZen", "ID", "2", "EnumResType", "kczj").AddZen().Data);
            Assert.Equal(1, Kjs("AddZen", "ID", "2", "EnumResType", "kczj").AddZen().Data);
            Assert.Equal("重要参数丢失，请重新操作", TestSite.Result(Kjs("AddZen", "ID", "", "EnumResType", "kczj").AddZen()).Message);
            // A new request drops the first user's session, so the next login likes as a different
            // user and the count rises to 2.
            TestSite.NewRequest();
            Register("cms_like2");
            Assert.Equal(2, Kjs("AddZen", "ID", "2", "EnumResType", "kczj").AddZen().Data);
        }

        [Fact]
        public void PortalLogsInBackToThePageItCameFromAndLogsOutToThePortal()
        {
            Register("cms_login");
            // Registering leaves the user logged in; the new request starts anonymous so the
            // lesson visit below is remembered as the page to return to.
            TestSite.NewRequest();
            Kjs("Lesson").Lesson(1, 1);
            Assert.Equal("密码输入不正确", Loging("cms_login", "wrong").Message);
            // A successful login returns the last visited portal page as ResultObject; the wrong
            // password only gives a message.
            Assert.Equal("/KJS/Lesson/1", Loging("cms_login", "abc123").ResultObject);
            // 注销请求带着登录的 Cookie，其结果不把已缓存的登录用户写回 Cookie（浏览器留下的是过期的 Cookie）
            HttpCookie login = HttpContext.Current.Response.Cookies["__user_state_cookie__"];
            // Only the login cookie is carried into the new request, so UserState must be rebuilt
            // from it.
            TestSite.NewRequest().Request.Cookies.Add(login);
            var kjs = Kjs("Logout");
            Assert.NotNull(kjs.UserState);
            var logout = kjs.Logout();
            ((IResultFilter)kjs).OnResultExecuting(new ResultExecutingContext(kjs.ControllerContext, logout));
            Assert.Equal("/KJS/index", ((RedirectResult)logout).Url);
            Assert.Null(HttpContext.Current.Session["__hg_service_user_login_session__"]);
            HttpCookieCollection cookies = HttpContext.Current.Response.Cookies;
            // Response.Cookies can hold more than one cookie with this name and its name indexer
            // returns the first, so the test walks the collection and checks that the last one is
            // already expired.
            Assert.True(Enumerable.Range(0, cookies.Count).Select(i => cookies[i]).Last(c => c.Name == "__user_state_cookie__").Expires < DateTime.Now);
        }

        [Fact]
        public void RegistrationGivesAPictureCodeRefusesEmptyAndTakenNamesAndTheNewUserLogsIn()
        {
            Kjs("Register").Register();
            // Opening the register page stores a five-character code in the session; Image renders
            // it as a picture.
            string code = (string)HttpContext.Current.Session["RegisterCode"];
            Assert.Equal(5, code.Length);
            var image = (FileContentResult)Kjs("Image").Image();
            // The first two bytes FF D8 are the JPEG start-of-image marker.
            Assert.Equal("image/jpeg FF-D8", image.ContentType + " " + BitConverter.ToString(image.FileContents, 0, 2));
            // 验证码只在服务端：GetCode 不把它交给页面，注册时核对，填错不能注册
            Assert.False(TestSite.Result(Kjs("GetCode").GetCode()).HasError);
            // The guess is chosen to differ from the real code in every case: if the code is AAAAA
            // it posts BBBBB.
            Assert.Equal("验证码错误！", TestSite.Result(Kjs("ToRegister", "user", "cms_nocode", "password", "abc123", "code", code == "AAAAA" ? "BBBBB" : "AAAAA").ToRegister()).Message);

            // Each ToRegister call fetches a new code first, so only the name checks decide these
            // outcomes: an empty name is refused and an existing name is reported as taken.
            Assert.Equal("数据丢失，请重新刷新注册！", ToRegister("", "x@calrivan.local").Message);
            Assert.Equal("当前登陆名已经存在", ToRegister("sysadmin", "s@calrivan.local").Message);
            Assert.False(ToRegister("cms_new", "cms_new@calrivan.local").HasError);
            Assert.False(Loging("cms_new", "abc123").HasError);
        }

        [Fact]
        public void ForgotPasswordMailsACodeThatSetsTheNewPassword()
        {
            Register("cms_forgot");
            TestSite.NewRequest();
            // The security code is only mailed when the email matches the account's email.
            Assert.Equal("账号：cms_forgot的邮箱不匹配！", TestSite.Result(Kjs("GetSecurityCode").GetSecurityCode("cms_forgot", "other@calrivan.local")).Message);
            Assert.False(TestSite.Result(Kjs("GetSecurityCode").GetSecurityCode("cms_forgot", "cms_forgot@calrivan.local")).HasError);
            // The mail is the newest file in the stub mail folder by name, which assumes file
            // names sort in sending order.
            string mail = Directory.GetFiles(stubs.SmtpServer.SmtpServer.MailDirectory).OrderBy(f => f).Last();
            // Headers and body are split at the first blank line, and the body is read as
            // Base64-encoded UTF-8 text.
            string body = Encoding.UTF8.GetString(Convert.FromBase64String(File.ReadAllText(mail).Split(new[] { "\r\n\r\n", "\n\n" }, 2, StringSplitOptions.None)[1]));
            // The code is the six characters after the five-character label "验证码是：".
            string code = body.Substring(body.IndexOf("验证码是：") + 5, 6);
            // The server keeps the code in the YanZhengCode response cookie, so that cookie must
            // be forwarded to the next request for the check to pass.
            HttpCookie cookie = HttpContext.Current.Response.Cookies["YanZhengCode"];

            TestSite.NewRequest();
            HttpContext.Current.Request.Cookies.Add(cookie);
            Assert.Equal("验证码错误！", UpdatePassword("cms_forgot", code == "000000" ? "111111" : "000000").Message);
            Assert.False(UpdatePassword("cms_forgot", code).HasError);
            // SubmitPassword reads the user from state left by the successful UpdatePassword call;
            // the new password then works for login.
            Assert.False(TestSite.Result(Kjs("SubmitPassword", "password", "newpass1").SubmitPassword()).HasError);
            Assert.False(Loging("cms_forgot", "newpass1").HasError);
        }

        [Fact]
        public void PasswordCodeIsRefusedWhenMissingOrExpired()
        {
            // With no YanZhengCode cookie the code counts as expired, and SubmitPassword refuses
            // because no code check has succeeded.
            Assert.Equal("验证码过期，请重新获取！", UpdatePassword("cms_x", "123456").Message);
            Assert.Equal("操作时间过长，请重新操作！", TestSite.Result(Kjs("SubmitPassword", "password", "x").SubmitPassword()).Message);
            // The cookie is built like the server's own: encrypted JSON with LoginName, Time and
            // Code. A time one minute in the past is expected to be rejected as no longer valid,
            // while the code itself matches.
            var expired = new JObject { { "LoginName", "cms_x" }, { "Time", DateTime.Now.AddMinutes(-1) }, { "Code", "123456" } };
            HttpContext.Current.Request.Cookies.Add(new HttpCookie("YanZhengCode", Encryption.Encrypt(expired.ToString())));
            Assert.Equal("验证码失效，请重新获取！", UpdatePassword("cms_x", "123456").Message);
            Assert.Equal("操作时间过长，请重新操作！", TestSite.Result(Kjs("SubmitPassword", "password", "x").SubmitPassword()).Message);
        }

        [Fact]
        public void NewsIsAddedWithContentAndPictureEditedShownCountedAndDeleted()
        {
            TestSite.Login("admin");
            // An empty title fails validation, and the error is read under the Title key.
            Assert.Equal("标题不允许为空", TestSite.Result(TestSite.Controller<NewsController>("News", "Edit", Form("NewsContent", "", "NewImg", "")).Edit(new CmsNews())).GetValue("Title"));
            string picture = Picture();
            // NewsContent is posted URL-encoded and stored decoded, and NewImg points at the
            // uploaded picture. ResultObject carries the new news id.
            var added = TestSite.Result(TestSite.Controller<NewsController>("News", "Edit", Form("NewsContent", "%3Cp%3E1%2B1%3C%2Fp%3E", "NewImg", picture)).Edit(new CmsNews { Title = "培训报名开始", CatalogId = 6 }));
            int id = (int)added.ResultObject;

            var edit = (NewsViewEntity)((ViewResult)TestSite.Controller<NewsController>("News", "Edit").Edit(id)).Model;
            // On save the picture is copied into the news item's own folder under NewPath/attach,
            // and NewImg is rewritten to that path.
            Assert.Equal("<p>1+1</p> /FileData/news/" + edit.NewPath + "/attach/cms-test.png", edit.Content + " " + edit.NewImg);
            Assert.True(File.Exists(Path.Combine(TestSite.SitePath, "FileData/news", edit.NewPath, "attach/cms-test.png")));
            Assert.False(TestSite.Result(TestSite.Controller<NewsController>("News", "Edit", Form("NewsContent", "v2", "NewImg", edit.NewImg)).Edit(new CmsNews { NewId = id, Title = "培训报名截止", CatalogId = 6 })).HasError);

            Assert.Contains(((PagedList<NewsViewEntity>)((ViewResult)TestSite.Controller<NewsController>("News", "Index").Index()).Model), n => n.Title == "培训报名截止");
            Assert.Equal("v2", ((NewsViewEntity)((ViewResult)TestSite.Controller<NewsController>("News", "Newsbulletin").Newsbulletin(id)).Model).Content);
            TestSite.Controller<NewsViewController>("NewsView", "Newsbulletin").Newsbulletin(id);
            TestSite.Controller<SoftViewController>("SoftView", "Newsbulletin").Newsbulletin(id);
            // Each of the three Newsbulletin views adds one to BrowseNumber: the admin view,
            // NewsView and SoftView, giving 3.
            Assert.Equal(3, calrivan.model.cms.NewsBiz.GetNewsViewEntity(id).BrowseNumber);

            Assert.False(TestSite.Result(TestSite.Controller<NewsController>("News", "Delete").Delete(id)).HasError);
            // Deleting removes the generated page file named by the id inside the news folder.
            Assert.False(File.Exists(Path.Combine(TestSite.SitePath, "FileData/news", edit.NewPath, id + ".shtml")));
            // A second delete of the same id fails with a not-found message instead of succeeding
            // silently.
            Assert.Equal("未发现编号为[" + id + "]的新闻", TestSite.Result(TestSite.Controller<NewsController>("News", "Delete").Delete(id)).Message);
            // The uploaded original is not removed by the news actions, so the test deletes it.
            File.Delete(Path.Combine(TestSite.SitePath, picture.TrimStart('/')));
        }

        [Fact]
        public void FileLibraryKeepsEachArticleInItsOwnFolder()
        {
            TestSite.Login("admin");
            var files = TestSite.Controller<FilesController>("Files", "Edit", Form("FilesContent", "说明", "FileImg", Picture()));
            // FilePath is used as the folder name, and each article gets a subfolder named by its
            // id.
            int id = (int)TestSite.Result(files.Edit(new CmsFiles { Title = "安全手册", FilePath = "2026-12-01", CatalogId = 7 })).ResultObject;
            string folder = "/FileData/files/2026-12-01/" + id;
            Assert.Equal("说明", ((FilesViewEntity)((ViewResult)TestSite.Controller<FilesController>("Files", "Edit").Edit(id)).Model).Content);
            Assert.Equal(new object[] { folder + "/cms-test.png" }, FilesOf(folder));
            TestSite.Controller<FilesController>("Files", "DeleteFiles").DeleteFiles(folder + "/cms-test.png");
            Assert.Empty(FilesOf(folder));

            // The index lists the new article with the two existing ones in this order.
            Assert.Equal(new[] { "安全手册", "报销流程", "员工手册" }, ((PagedList<FilesViewEntity>)((ViewResult)TestSite.Controller<FilesController>("Files", "Index").Index()).Model).Select(f => f.Title));
            Assert.False(TestSite.Result(TestSite.Controller<FilesController>("Files", "Delete").Delete(id)).HasError);
            // Deleting the article removes its whole folder.
            Assert.False(Directory.Exists(TestSite.SitePath + folder));
            File.Delete(Path.Combine(TestSite.SitePath, "UploadFiles/cms-test.png"));
        }

        [Fact]
        public void JournalsAreAddedSearchedEditedAndDeleted()
        {
            TestSite.Login("admin");
            // A title of only whitespace counts as empty and is refused.
            Assert.True(TestSite.Result(TestSite.Controller<NotesController>("Notes", "Edit").Edit(new CmsNotes { Title = " " })).HasError);
            var notes = new CmsNotes { Title = "2026年第3期", Nick = "秋季刊", Name = "企业内刊", Content = "质量月", CatalogId = 8 };
            // Edit fills NoteId on the passed object, so the second Edit of the same object
            // updates that record rather than adding another.
            Assert.False(TestSite.Result(TestSite.Controller<NotesController>("Notes", "Edit").Edit(notes)).HasError);
            notes.Title = "2026年第3期增刊";
            Assert.False(TestSite.Result(TestSite.Controller<NotesController>("Notes", "Edit").Edit(notes)).HasError);
            // The search key is posted as the form field txtSearchKey, and only the renamed
            // journal matches "增刊".
            var found = (PagedList<CmsNotes>)((ViewResult)Post<NotesController>("Notes", "Index", "txtSearchKey", "增刊").Index()).Model;
            Assert.Equal(new[] { notes.NoteId }, found.Select(n => n.NoteId));
            Assert.False(TestSite.Result(TestSite.Controller<NotesController>("Notes", "Delete").Delete(notes.NoteId)).HasError);
            Assert.Equal(2, ((PagedList<CmsNotes>)((ViewResult)TestSite.Controller<NotesController>("Notes", "Index").Index()).Model).TotalItemCount);
        }

        [Fact]
        public void SoftwareServicesAreEditedAndShownOnThePortal()
        {
            TestSite.Login("admin");
            Assert.Equal("软件名称不允许为空", TestSite.Result(TestSite.Controller<SoftWareController>("SoftWare", "Edit", Form("NewsContent", "", "Picurl", "")).Edit(new CmsSoftWareService())).GetValue("SoftName"));
            var soft = new CmsSoftWareService { SoftName = "移动学习App", ReleaseDate = new DateTime(2026, 12, 1) };
            // The description is posted as NewsContent and ends up in the record's Content, as the
            // portal check below shows.
            int id = (int)TestSite.Result(TestSite.Controller<SoftWareController>("SoftWare", "Edit", Form("NewsContent", "支持安卓", "Picurl", "")).Edit(soft)).ResultObject;
            soft.SoftId = id;
            soft.SoftName = "移动学习App 2.0";
            Assert.False(TestSite.Result(TestSite.Controller<SoftWareController>("SoftWare", "Edit", Form("NewsContent", "支持安卓和苹果", "Picurl", "")).Edit(soft)).HasError);
            Assert.Equal("移动学习App 2.0", ((PagedList<CmsSoftWareService>)((ViewResult)Post<SoftWareController>("SoftWare", "Index", "txtSearchKey", "App").Index()).Model).Single().SoftName);

            var shown = (CmsSoftWareService)((ViewResult)Kjs("ServicesChild").ServicesChild(id)).Model;
            Assert.Equal("移动学习App 2.0 支持安卓和苹果", shown.SoftName + " " + shown.Content);
            Assert.False(TestSite.Result(TestSite.Controller<SoftWareController>("SoftWare", "Delete").Delete(id)).HasError);
            // After Delete the lookup returns null rather than throwing.
            Assert.Null(calrivan.model.cms.SoftWareBiz.GetSoftWareById(id));
        }

        [Fact]
        public void BulkMailGoesOnceToEachAddressAndCountsTheMailsSent()
        {
            TestSite.Login("admin");
            // The stub mail folder may not exist before the first mail, so a missing folder counts
            // as zero files.
            int before = Directory.Exists(stubs.SmtpServer.SmtpServer.MailDirectory) ? Directory.GetFiles(stubs.SmtpServer.SmtpServer.MailDirectory).Length : 0;
            var send = TestSite.Controller<MessageController>("Message", "Send", Form("Content", "%3Cp%3E%E9%80%9A%E7%9F%A5%3C%2Fp%3E"));
            // Addresses may be separated by ';' or by a full-width '，'. The repeated address is
            // sent once, so 2 mails go out and 1 duplicate is reported.
            var result = TestSite.Result(send.Send(new MessageViewEntity { Title = "培训通知", Objects = "a1@calrivan.local;a2@calrivan.local，a1@calrivan.local" }));
            Assert.Equal(2, result.MapData["Count"]);
            Assert.Contains("重复邮件数：1", (string)result.MapData["message"]);
            Assert.Equal(before + 2, Directory.GetFiles(stubs.SmtpServer.SmtpServer.MailDirectory).Length);
        }

        [Fact]
        public void ErrorPagesOpen()
        {
            // SysError is called on a plain instance, with no controller context from TestSite.
            Assert.IsType<ViewResult>(new YaErrInfoController().SysError());
            TestSite.Login("admin");
            Assert.IsType<ViewResult>(TestSite.Controller<SelfCenterController>("SelfCenter", "SelfSysError").SelfSysError());
        }

        private static KJSController Kjs(string action, params string[] form)
        {
            // The form array lists field names and values in turn, and they are posted as the
            // request form for the action.
            return Post<KJSController>("KJS", action, form);
        }

        private static ForumController Forum(string action)
        {
            return TestSite.Controller<ForumController>("Forum", action);
        }

        private static string[] Names(object list)
        {
            // Portal course lists hold TrainOrLessonEntity items, and the tests compare them by
            // TrainName only.
            return ((IEnumerable<TrainOrLessonEntity>)list).Select(l => l.TrainName).ToArray();
        }

        private static string[] Course(int page, int pageSize, params string[] form)
        {
            return Names(((ViewResult)Kjs("CourseCenter", form).CourseCenter(page, pageSize)).Model);
        }

        private static object[] FilesOf(string folder)
        {
            // GetFilesList returns JSON whose data is an object with a "data" property holding an
            // ArrayList, so that property is read by reflection.
            object data = TestSite.Controller<FilesController>("Files", "GetFilesList").GetFilesList(folder).Data;
            return ((System.Collections.ArrayList)data.GetType().GetProperty("data").GetValue(data)).ToArray();
        }

        private static ActionResult Filter(string action)
        {
            var kjs = Kjs(action);
            // The action descriptor is looked up by name so the filter sees the action's own
            // attributes, as it would during a real request.
            var context = new ActionExecutingContext(kjs.ControllerContext, new ReflectedControllerDescriptor(typeof(KJSController)).FindAction(kjs.ControllerContext, action), new Dictionary<string, object>());
            ((IActionFilter)kjs).OnActionExecuting(context);
            return context.Result;
        }

        private static OperateResult ToRegister(string user, string email)
        {
            // GetCode refreshes the session code, which is then posted back so only the name and
            // email checks decide the result.
            Kjs("GetCode").GetCode();
            string code = (string)HttpContext.Current.Session["RegisterCode"];
            return TestSite.Result(Kjs("ToRegister", "user", user, "email", email, "phone", "13900000000", "password", "abc123", "code", code).ToRegister());
        }

        private static OperateResult Loging(string name, string password)
        {
            return TestSite.Result(Kjs("Loging", "name", name, "password", password).Loging());
        }

        private static OperateResult UpdatePassword(string user, string code)
        {
            return TestSite.Result(Kjs("UpdatePassword", "user", user, "code", code).UpdatePassword());
        }

        /// <summary>
        /// 注册门户用户（邮箱为 登录名@calrivan.local，密码 abc123）并登录，返回用户编号
        /// </summary>
        private static int Register(string loginName)
        {
            Assert.False(ToRegister(loginName, loginName + "@calrivan.local").HasError);
            Assert.False(Loging(loginName, "abc123").HasError);
            // A new controller reads UserState from the shared session, which confirms the login
            // persisted beyond the Loging call.
            return Kjs("Index").UserState.User.UserId;
        }

        private static ResForum LatestForum()
        {
            // LatestForum passes no label filter and sorts by "datetime", and the first entry is
            // taken as the newest post.
            return ResForumBiz.GetForumList(null, "0", "", "datetime").First();
        }

        /// <summary>
        /// 站点内的一张图片（~/UploadFiles/cms-test.png），返回其网址
        /// </summary>
        private static string Picture()
        {
            // The folder is created first because File.WriteAllBytes does not create missing
            // directories.
            Directory.CreateDirectory(Path.Combine(TestSite.SitePath, "UploadFiles"));
            File.WriteAllBytes(Path.Combine(TestSite.SitePath, "UploadFiles/cms-test.png"), Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC"));
            return "/UploadFiles/cms-test.png";
        }
    }
}
