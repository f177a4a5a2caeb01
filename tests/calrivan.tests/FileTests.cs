/*
 * Drives the photo bank, Q&A forum, upload and download controllers end to end through the
 * TestSite harness, and checks the results against seeded sample data such as catalogs, photos and
 * forum posts. The constructor gives each test a fresh request with an admin login. Post encodes a
 * multipart body and sends it as the current request, so HttpContext.Current.Request.Form and
 * Files are filled before a controller is built on top of them. The helpers Photo, Forum, Look,
 * Search, Upload and Download each wrap the controller setup for one kind of action, and
 * TestSite.Result unwraps the OperateResult returned by an action. Tests delete the uploaded files
 * they check once they are done with them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.SessionState;
using calrivan.control;
using calrivan.entity.framework;
using calrivan.entity.hr;
using calrivan.model.framework;
using calrivan.model.hr;
using calrivan.tools;
using calrivan.ui.framework;
using calrivan.ui.framework.Controllers.framework;
using calrivan.ui.framework.Controllers.shared;
using calrivan.ui.manage.Controllers.manage;
using Xunit;

namespace calrivan.tests
{
    /// <summary>
    /// 图片库、问答论坛、文件上传与下载
    /// </summary>
    public class FileTests
    {
        /// <summary>
        /// Fixed byte payload, named for the image format, used as the content of image uploads and
        /// of the downloaded file so that bytes can be compared exactly.
        /// </summary>
        private static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC");

        /// <summary>
        /// xUnit builds a new instance for every test, so every test starts from its own request
        /// with admin logged in.
        /// </summary>
        public FileTests()
        {
            TestSite.NewRequest();
            TestSite.Login("admin");
        }

        [Fact]
        public void PhotoBankListsUploadsFromTheNetworkRenamesAndDeletes()
        {
            // Index with no filter lists every photo, including the seeded group photo in the
            // event catalog.
            var list = (PagedList<PhotoBankViewEntity>)((ViewResult)Photo("Index").Index()).Model;
            Assert.Contains(list, p => p.DisplayName == "年会合影" && p.CatalogName == "活动照片");

            // An empty JSON argument is refused before any URL is processed.
            Assert.Equal("参数丢失，请重新操作", TestSite.Result(Photo("UploadNetWork").UploadNetWork("")).Message);
            // Of the two URLs, the .png one is stored and the .txt one fails, which gives the "2
            // total, 1 ok, 1 failed" message. An empty catalogid falls back to the root photobank
            // catalog, as the next check shows.
            var added = TestSite.Result(Photo("UploadNetWork", new NameValueCollection { { "catalogid", "" } }).UploadNetWork("[{\"url\":\"http://img.example.com/logo.png\"},{\"url\":\"http://img.example.com/a.txt\"}]"));
            Assert.Equal("共2张,上传成功1张,失败1张", added.Message);
            var photo = ((List<HgPhotoBank>)added.MapData["Data"]).Single();
            Assert.Equal(CatalogBiz.GetRootCatalog("photobank").CatalogId, photo.CatalogId);

            // ReName takes a JSON array of id and new name. The name is posted with surrounding
            // spaces and read back trimmed.
            Assert.False(TestSite.Result(Photo("ReName").ReName("[{\"PhotoBankId\":" + photo.PhotoBankId + ",\"DisplayName\":\" 网络标志 \"}]")).HasError);
            Assert.Equal("网络标志", PhotoBankBiz.GetHgPhotoBank(photo.PhotoBankId).DisplayName);

            // The first delete succeeds. Deleting the same id again reports that the record is not
            // found rather than succeeding silently.
            Assert.False(TestSite.Result(Photo("Delete").Delete(photo.PhotoBankId)).HasError);
            Assert.Equal("未找到该条记录，或该记录已删除！", TestSite.Result(Photo("Delete").Delete(photo.PhotoBankId)).Message);
        }

        [Fact]
        public void PhotoCatalogFilterTakesTheCatalogAndItsChildrenByPathPrefix()
        {
            // Filtering by a catalog's CatalogIdPath matches photos whose catalog path starts with
            // it, so child catalogs are included. The root path therefore also returns the event
            // photo.
            var product = CatalogBiz.GetCatalogView("photobank", c => c.CatalogName == "产品图片").Single();
            Assert.Equal(new[] { "新品主图" }, Search(new NameValueCollection { { "txtCatalogIdPath", product.CatalogIdPath } }));
            Assert.Contains("年会合影", Search(new NameValueCollection { { "txtCatalogIdPath", CatalogBiz.GetRootCatalog("photobank").CatalogIdPath } }));
            Assert.Equal(new[] { "年会合影" }, Search(new NameValueCollection { { "txtSearchKey", "年会" } }));
            // Seeded photos are dated today, so a today-to-today range includes them and an end
            // date of yesterday excludes all of them.
            string today = DateTime.Today.ToString("yyyy-MM-dd");
            Assert.Contains("年会合影", Search(new NameValueCollection { { "txtDateBegin", today }, { "txtDateEnd", today } }));
            Assert.Empty(Search(new NameValueCollection { { "txtDateEnd", DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd") } }));
        }

        /// <summary>
        /// DisPlayUseSize splits the summed kilobytes into MB and KB: 120 + 2048 = 2168 KB is shown
        /// as "2MB 120KB".
        /// </summary>
        [Fact]
        public void UsageSizeSumsTheLocallyUploadedKilobytes()
        {
            // 示例数据：120KB + 2048KB；测试上传的小图片为 0KB
            Assert.Equal("2MB 120KB", PhotoBankBiz.DisPlayUseSize());
        }

        [Fact]
        public void BatchUploadKeepsNamesAndCatalogWithTheirFilesAndSkipsOtherFiles()
        {
            var party = CatalogBiz.GetCatalogView("photobank", c => c.CatalogName == "活动照片").Single();
            // Jpgname lists one DisplayName per posted file, in file order, and Jpgtype carries
            // the target catalog id. Three files are posted. The middle name pairs with
            // readme.txt, so it is dropped along with that file and Count is 2.
            var form = new NameValueCollection { { "Jpgname", "[{\"DisplayName\":\"红\"},{\"DisplayName\":\"说明\"},{\"DisplayName\":\"蓝\"}]" }, { "Jpgtype", party.CatalogId.ToString() } };
            Post("/photobank/batchupload", form, File("files", "red.png", Png), File("files", "readme.txt", Encoding.UTF8.GetBytes("text")), File("files", "blue.PNG", Png));
            var result = TestSite.Result(TestSite.Controller<PhotoBankController>("PhotoBank", "BatchUpload", HttpContext.Current.Request.Form).BatchUpload());
            Assert.False(result.HasError, result.Message);
            Assert.Equal(2, result.MapData["Count"]);

            var saved = PhotoBankBiz.QueryHgPhotoBank(p => p.DisplayName == "红" || p.DisplayName == "说明" || p.DisplayName == "蓝");
            // Ordering by id shows that the rows were inserted in the order of the posted files.
            Assert.Equal(new[] { "红", "蓝" }, saved.OrderBy(p => p.PhotoBankId).Select(p => p.DisplayName));
            Assert.All(saved, p => Assert.Equal(party.CatalogId, p.CatalogId));
            Assert.All(saved, p => Assert.True(System.IO.File.Exists(HttpContext.Current.Server.MapPath(p.Url))));
            // The stored file keeps the original extension with its case unchanged.
            Assert.EndsWith(".PNG", saved.Single(p => p.DisplayName == "蓝").Url);
            // Removes the rows and the files on disk so that other tests see only the seed data.
            PhotoBankBiz.DelMorPhotoBank(string.Join(",", saved.Select(p => p.PhotoBankId)), Photo("MoreDelete").UserState);
            saved.ForEach(p => System.IO.File.Delete(HttpContext.Current.Server.MapPath(p.Url)));
        }

        [Fact]
        public void PhotoInUseCannotBeDeletedAndPhotoUseErrorsAreReported()
        {
            var photo = ((List<HgPhotoBank>)TestSite.Result(Photo("UploadNetWork").UploadNetWork("[{\"url\":\"http://img.example.com/used.jpg\"}]")).MapData["Data"]).Single();
            // A use record ties the photo to a table, column and row id. IsMain marks it as the
            // main image for that row.
            string use = "[{\"UseTable\":\"ErpProduct\",\"UseId\":7,\"UseColumn\":\"ProductImage\",\"PhotoBankId\":" + photo.PhotoBankId + ",\"ListOrder\":1,\"IsMain\":true}]";
            Assert.False(TestSite.Result(Photo("EditHgPhotoBankUse").EditHgPhotoBankUse(use)).HasError);
            Assert.Equal(photo.PhotoBankId, PhotoBankBiz.QueryPlayHgPhotoBankUseList(7, "ErpProduct", "ProductImage").Single(p => p.IsMain).PhotoBankId);
            // Once a photo is in use, a single delete is refused with a message and the batch
            // delete returns ErrorCode "-1".
            Assert.Equal("您已经在其他地方使用了该图片！无法删除", TestSite.Result(Photo("Delete").Delete(photo.PhotoBankId)).Message);
            Assert.Equal("-1", TestSite.Result(Photo("MoreDelete").MoreDelete(photo.PhotoBankId.ToString())).ErrorCode);
            // An empty use array is treated as an error.
            Assert.True(TestSite.Result(Photo("EditHgPhotoBankUse").EditHgPhotoBankUse("[]")).HasError);
        }

        [Fact]
        public void ForumListsPostsAndTakesANewPost()
        {
            var forum = Forum("Forum");
            Assert.Contains((PagedList<ResForum>)((ViewResult)forum.Forum()).Model, f => f.Subject == "考试时间可以延长吗？");
            // The forum page puts the seeded system settings, two of them, into ViewBag.
            Assert.Equal(2, ((List<HgSysSetting>)forum.ViewBag.SysSettings).Count);
            Assert.IsType<ResForum>(((ViewResult)Forum("EditForum").EditForum()).Model);

            // A post without LabelCode is refused with a warning.
            Assert.Equal("警告：问题标签还未选择！", TestSite.Result(Forum("PostForum", "Subject", "无标签的帖子", "Content", "x").PostForum()).Message);
            Assert.False(TestSite.Result(Forum("PostForum", "Subject", "怎样修改密码？", "LabelCode", "平台使用", "Content", "在哪里改").PostForum()).HasError);
            // The X-Requested-With header makes Forum return a partial view. Filtering by label
            // and by the "centent" keyword field matches only the new post, whose poster is the
            // admin account's real name.
            var found = (PagedList<ResForum>)((PartialViewResult)Forum("Forum", "X-Requested-With", "XMLHttpRequest", "LabelCode", "平台使用", "centent", "修改密码").Forum()).Model;
            Assert.Equal("系统管理员", found.Single().PostName);
        }

        [Fact]
        public void ReplyIsListedUnderItsPostAndCounted()
        {
            int id = NewForum("回复会显示吗？");
            // Empty reply content is refused. A successful PostForumSubject returns the new
            // ResReply as its JSON Data.
            Assert.Equal("内容必填哦！", TestSite.Result(Forum("PostForumSubject", "ID", id.ToString(), "Content", "").PostForumSubject()).Message);
            var reply = (ResReply)Forum("PostForumSubject", "ID", id.ToString(), "Content", "会显示").PostForumSubject().Data;
            Assert.Equal(id, reply.ReplyCodeId);

            var look = Look(id);
            Assert.Equal(new[] { "会显示" }, ((PagedList<ResReply>)look.ViewBag.ForumList).Select(r => r.Content));
            // One reply gives replyCount 1. Viewing once through Look raises the post's LookCount
            // from 0 to 1.
            Assert.Equal(1, look.ViewBag.replyCount);
            Assert.Equal(1, ResForumBiz.GetForum(id).LookCount);
        }

        [Fact]
        public void BestReplyIsListedFirstAndItsPostUnderAnswered()
        {
            int id = NewForum("哪个回答最好？");
            var first = (ResReply)Forum("PostForumSubject", "ID", id.ToString(), "Content", "最好的回答").PostForumSubject().Data;
            Forum("PostForumSubject", "ID", id.ToString(), "Content", "后来的回答").PostForumSubject();
            // GetGoogReply marks the first reply as the best answer of the post.
            Assert.False(TestSite.Result(Forum("GetGoogReply", "replyId", first.ReplyId.ToString(), "forumId", id.ToString()).GetGoogReply()).HasError);

            var replies = (PagedList<ResReply>)Look(id).ViewBag.ForumList;
            Assert.Equal(new[] { "最好的回答", "后来的回答" }, replies.Select(r => r.Content));
            // The best reply is listed first and carries the "best answer" remark in Remaark.
            Assert.Equal("最佳答案", replies[0].Remaark);
            Assert.Contains(ResForumBiz.GetForumList(null, "0", "", "new").Select(f => f.ForumId), f => f == id);
            Assert.Contains("最好的回答", ResForumBiz.GetGoodReply(id));
        }

        [Fact]
        public void ReportAddsItsReasonOnceToThePostOrTheReply()
        {
            int id = NewForum("被举报的帖子");
            var reply = (ResReply)Forum("PostForumSubject", "ID", id.ToString(), "Content", "广告回复").PostForumSubject().Data;
            // The same reason is reported twice but stored once, as ",灌水". Each stored reason is
            // prefixed with a comma.
            Forum("AddReport", "id", id.ToString(), "typeCode", "Forum", "centent", "灌水").AddReport();
            Forum("AddReport", "id", id.ToString(), "typeCode", "Forum", "centent", "灌水").AddReport();
            // typeCode "Reply" records the report on the reply instead of the post.
            Forum("AddReport", "id", reply.ReplyId.ToString(), "typeCode", "Reply", "centent", "广告").AddReport();
            Assert.Equal(",灌水", ResForumBiz.GetForum(id).Accusation);
            Assert.Equal(",广告", ((PagedList<ResReply>)Look(id).ViewBag.ForumList).Single().Accusation);
            // An empty id is refused with the data-lost message.
            Assert.Equal("数据丢失，请刷新页面重新操作！谢谢支持！", TestSite.Result(Forum("AddReport", "id", "", "typeCode", "Reply").AddReport()).Message);
        }

        [Fact]
        public void UploadFileSavesUnderAGeneratedNameInUploadFiles()
        {
            // A null file is refused before anything is written.
            Assert.Equal("未发现上传的文件", TestSite.Result(TestSite.Controller<UploadController>("Upload", "UploadFile").UploadFile(null)).Message);
            var result = Upload("UploadFile", new NameValueCollection(), "说明.txt");
            // By default the file is saved under a digits-only generated name with the original
            // extension, and the original name is returned as oldName.
            Assert.Matches(@"^\d+\.txt$", (string)result.MapData["FileName"]);
            Assert.Equal("说明.txt", result.MapData["oldName"]);
            // With no targetFolder, the file goes to UploadFiles under the site root.
            string saved = Path.Combine(TestSite.SitePath, "UploadFiles", (string)result.MapData["FileName"]);
            Assert.Equal("文件内容", System.IO.File.ReadAllText(saved));
            System.IO.File.Delete(saved);
        }

        [Fact]
        public void UploadFileKeepsOrRenamesTheFileInTheTargetFolder()
        {
            // A unique folder per run keeps files left by other runs out of the listing.
            // Substring(2) strips "~/" to get the path relative to the site.
            string folder = "~/UploadFiles/demo/tests-" + Guid.NewGuid().ToString("N") + "/";
            string dir = Path.Combine(TestSite.SitePath, folder.Substring(2));
            // isRename=false keeps the uploaded name. newFilename replaces only the base name and
            // keeps the original extension.
            Assert.Equal("说明.txt", Upload("UploadFile", new NameValueCollection { { "targetFolder", folder }, { "isRename", "false" } }, "说明.txt").MapData["FileName"]);
            Assert.Equal("手册.txt", Upload("UploadFile", new NameValueCollection { { "targetFolder", folder }, { "newFilename", "手册" } }, "说明.txt").MapData["FileName"]);
            // Ordinal ordering makes the comparison of the two Chinese names deterministic.
            Assert.Equal(new[] { "手册.txt", "说明.txt" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void EditorUploadAnswersErrorAndUrlAsHtml()
        {
            Post("/upload/uploadeditor", new NameValueCollection(), File("imgFile", "red.png", Png));
            var json = (JsonResult)TestSite.Controller<UploadController>("Upload", "UploadEditor").UploadEditor();
            // The editor upload answers as JSON sent with a text/html content type. Its Hashtable
            // holds error (0 on success) and the url of the stored file.
            Assert.Equal("text/html;charset=UTF-8", json.ContentType);
            var answer = (Hashtable)json.Data;
            Assert.Equal(0, answer["error"]);
            string saved = Path.Combine(TestSite.SitePath, "UploadFiles", Path.GetFileName((string)answer["url"]));
            Assert.Equal(Png, System.IO.File.ReadAllBytes(saved));
            System.IO.File.Delete(saved);

            // The same bytes posted under a .txt name give error 1, so acceptance depends on the
            // file name and not on the content.
            Post("/upload/uploadeditor", new NameValueCollection(), File("imgFile", "a.txt", Png));
            Assert.Equal(1, ((Hashtable)((JsonResult)TestSite.Controller<UploadController>("Upload", "UploadEditor").UploadEditor()).Data)["error"]);
        }

        [Fact]
        public void CoursewareUploadRecordsOriginalAndStoredNamesOnTheLesson()
        {
            // The lesson row is inserted directly so that it has a LessonId for the upload folder.
            var lesson = new ResLesson { LessonName = "上传课件", CreateTime = DateTime.Now };
            using (var db = new EntityHrContainer())
            {
                db.ResLesson.Add(lesson);
                db.SaveChanges();
            }
            // The folder ends in "RsLesson\" plus the lesson id, and the stored files turn up in
            // UploadFiles/demo/RsLesson/<id>. Filename carries the original name that is recorded
            // on the lesson.
            var form = new NameValueCollection { { "folder", "~/UploadFiles/demo/RsLesson\\" + lesson.LessonId }, { "Filename", "第一章.pptx" } };
            Assert.False(Upload("UploadMultipleFile", form, "第一章.pptx").HasError);
            form["Filename"] = "第二章.pptx";
            Assert.False(Upload("UploadMultipleFile", form, "第二章.pptx").HasError);

            lesson = ResLessonBiz.GetResLessonById(lesson.LessonId);
            // Original names are appended comma-separated in upload order. SourceUrl lists the
            // stored names, which match the files in the folder.
            Assert.Equal("第一章.pptx,第二章.pptx", lesson.OldFileName);
            string dir = Path.Combine(TestSite.SitePath, "UploadFiles/demo/RsLesson", lesson.LessonId.ToString());
            Assert.Equal(lesson.SourceUrl.Split(',').OrderBy(n => n), Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void DownloadSendsTheStoredFileAndReportsAMissingOne()
        {
            // IndexDownLoad("download-test", name, "Files") is expected to read from
            // UploadFiles/demo/Files/download-test/file, so the file is written there first.
            string dir = Path.Combine(TestSite.SitePath, "UploadFiles/demo/Files/download-test/file");
            Directory.CreateDirectory(dir);
            System.IO.File.WriteAllBytes(Path.Combine(dir, "手册.pdf"), Png);

            var worker = Download(c => c.IndexDownLoad("download-test", "手册.pdf", "Files"));
            Assert.Equal(Png, worker.Output.ToArray());
            // The file name in Content-Disposition is URL-encoded.
            Assert.Equal("attachment;filename=" + HttpUtility.UrlEncode("手册.pdf"), worker.Headers["Content-Disposition"]);

            // A missing file does not throw. The failure text is written into the response body
            // instead.
            worker = Download(c => c.DownLoadFile("~/UploadFiles/demo/Files/download-test/file/无此文件.pdf", "无此文件.pdf"));
            Assert.Contains("文件下载失败", Encoding.UTF8.GetString(worker.Output.ToArray()));
            // Deletes the download-test folder, which is the parent of the file folder.
            Directory.Delete(Path.GetDirectoryName(dir), true);
        }

        /// <summary>
        /// form holds alternating key and value strings, which TestSite.Form turns into the request
        /// form.
        /// </summary>
        private static QAController Forum(string action, params string[] form)
        {
            return TestSite.Controller<QAController>("QA", action, TestSite.Form(form));
        }

        private static int NewForum(string subject)
        {
            Assert.False(TestSite.Result(Forum("PostForum", "Subject", subject, "LabelCode", "学习交流", "Content", subject).PostForum()).HasError);
            // The new post's id is found by subject. Single needs the subject to be unique, so
            // each test uses its own subject.
            return ResForumBiz.GetForumList(null, "0", "", "", subject).Single().ForumId;
        }

        private static QAController Look(int id)
        {
            // LookForum reads id from the current request, so a request carrying it is sent before
            // the controller is built. The action result is ignored and the test reads ViewBag
            // instead.
            Post("/qa/lookforum", new NameValueCollection { { "id", id.ToString() } });
            var look = Forum("LookForum", "id", id.ToString());
            look.LookForum();
            return look;
        }

        /// <summary>
        /// 如站点的请求管道中一样执行下载（Response.End 中止线程）
        /// </summary>
        private static TestSite.Worker Download(Action<DownLoadController> action)
        {
            // The send makes /download the current request, so the controller writes into this
            // worker's Output and Headers.
            var worker = TestSite.Send(new TestSite.Worker("/download", "GET"));
            // The non-public method is looked up by name through reflection. If no such member
            // exists, GetMethod returns null and the Invoke call throws.
            typeof(HttpContext).GetMethod("BeginTimeoutPossible", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(HttpContext.Current, null);
            try
            {
                action(TestSite.Controller<DownLoadController>("DownLoad", "Download"));
            }
            catch (ThreadAbortException)
            {
                // ResetAbort cancels the abort raised when the response ends, so the test thread
                // goes on and can inspect the captured output.
                Thread.ResetAbort();
            }
            return worker;
        }

        private static OperateResult Upload(string action, NameValueCollection form, string fileName)
        {
            // Every upload sends the same UTF-8 text under the field fileData, which the upload
            // test later reads back from disk.
            var request = Post("/upload/" + action, form, File("fileData", fileName, Encoding.UTF8.GetBytes("文件内容")));
            var controller = TestSite.Controller<UploadController>("Upload", action, HttpContext.Current.Request.Form);
            var file = new HttpPostedFileWrapper(HttpContext.Current.Request.Files["fileData"]);
            // Only "UploadFile" calls UploadFile. Any other action name goes to
            // UploadMultipleFile.
            return TestSite.Result(action == "UploadFile" ? controller.UploadFile(file) : controller.UploadMultipleFile(file));
        }

        private static PhotoBankController Photo(string action, NameValueCollection form = null)
        {
            return TestSite.Controller<PhotoBankController>("PhotoBank", action, form);
        }

        private static string[] Search(NameValueCollection form)
        {
            Post("/photobank/index", form);
            // The form is sent in the request and also handed to the controller, so both see the
            // same filter values.
            var controller = TestSite.Controller<PhotoBankController>("PhotoBank", "Index", form);
            return ((PagedList<PhotoBankViewEntity>)((ViewResult)controller.Index()).Model).Select(p => p.DisplayName).ToArray();
        }

        /// <summary>
        /// The tuple holds the form field name, the client file name and the raw content.
        /// </summary>
        private static Tuple<string, string, byte[]> File(string name, string fileName, byte[] content)
        {
            return Tuple.Create(name, fileName, content);
        }

        /// <summary>
        /// 以同一会话发出一个请求（POST 为 multipart/form-data，表单与文件由 Mono 自己解析），作为当前请求上下文
        /// </summary>
        private static TestSite.Worker Post(string path, NameValueCollection form, params Tuple<string, string, byte[]>[] files)
        {
            // A random boundary makes it unlikely that the separator occurs inside field values or
            // file bytes.
            string boundary = "----calrivan" + Guid.NewGuid().ToString("N");
            var body = new MemoryStream();
            Action<string> write = s => { byte[] b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); };
            // Each form field becomes one part. Values are written as they are, without escaping.
            foreach (string key in form)
                write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + key + "\"\r\n\r\n" + form[key] + "\r\n");
            foreach (var file in files)
            {
                write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + file.Item1 + "\"; filename=\"" + file.Item2 + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                // File bytes are written straight to the stream, not through UTF-8 text, so binary
                // content survives unchanged.
                body.Write(file.Item3, 0, file.Item3.Length);
                write("\r\n");
            }
            // The closing boundary ends in "--", which ends the multipart body.
            write("--" + boundary + "--\r\n");
            return TestSite.Send(new TestSite.Worker(path, "POST", body.ToArray(), "multipart/form-data; boundary=" + boundary));
        }
    }
}
