/*
 * Drives the account features through real controllers and business classes via TestSite. Each
 * test logs in as a user such as admin or zhangsan, calls actions, and checks the returned
 * OperateResult, view model or stored data. The tests cover creating, searching, editing, role
 * assignment and deletion of users, the user picker, profile saving with cropped avatars, password
 * changes and the customer service view. Picture draws an image with a known layout and PostedFile
 * wraps it as an upload, so crop results can be checked by pixel colour.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using calrivan.control;
using calrivan.entity.framework;
using calrivan.model.framework;
using calrivan.tools;
using calrivan.ui.framework.Controllers.framework;
using calrivan.ui.framework.Controllers.shared;
using calrivan.ui.manage.Controllers.manage;
using Xunit;

namespace calrivan.tests
{
    /// <summary>
    /// 用户、选择用户、个人设置（头像、密码）、客服中心
    /// </summary>
    public class AccountTests
    {
        public AccountTests()
        {
            // xUnit builds a new instance for every test, so this runs before each one.
            TestSite.NewRequest();
        }

        internal static void Ok(ActionResult result)
        {
            OperateResult operateResult = TestSite.Result(result);
            // The result's own message becomes the assertion text, so a failing save shows the
            // reason.
            Assert.False(operateResult.HasError, operateResult.Message);
        }

        [Fact]
        public void AdminAddsSearchesEditsGivesRolesToAndDeletesAUser()
        {
            TestSite.Login("admin");
            var account = TestSite.Controller<AccountController>("Account", "Edit");
            var user = new HgUser { LoginName = "lisi", RealName = "李四", Password = "abc123", UserCode = "E002", DeptId = 2, UserSex = "女", UserState = EnumUserState.Normal };
            Ok(account.Edit(user));
            // A second save with the same login name and no UserId must fail, and the error comes
            // back under the key LoginName.
            Assert.Equal("当前登陆名已经存在", TestSite.Result(account.Edit(new HgUser { LoginName = "lisi", RealName = "李四二" })).GetValue("LoginName"));

            // Filters are SQL fragments with {0} placeholders: the department path starts with
            // 1/2/ and the real name contains 李, so only lisi in 研发部 should match.
            var found = UserBiz.GetUserViewByPaging(new List<SQLQuery> { new SQLQuery("HgDept.DeptIdPath like '{0}%'", "1/2/"), new SQLQuery("HgUser.RealName like '%{0}%'", "李") }, 1, 10);
            Assert.Equal(new[] { "lisi 研发部" }, found.Select(u => u.LoginName + " " + u.DeptName));

            // 编辑别的用户：保存姓名，操作员自己的姓名和新用户的性别不受影响
            user.RealName = "李四四";
            // An empty password on edit must keep the stored one, as the later Encrypt("abc123")
            // comparison checks.
            user.Password = "";
            Ok(account.Edit(user));
            Assert.Equal("系统管理员", account.UserState.User.RealName);
            HgUser saved = UserBiz.SelectUser(user.UserId);
            Assert.Equal("李四四 女 " + Encryption.Encrypt("abc123"), saved.RealName + " " + saved.UserSex + " " + saved.Password);

            // "2,1," is out of order and has a trailing comma; the test sorts the read-back ids
            // itself, so only the set {1, 2} is checked.
            Assert.False(UserBiz.SaveUserRole(user.UserId, "2,1,", account.UserState).HasError);
            var roles = (ViewResult)TestSite.Controller<AccountController>("Account", "SetUserRole").SetUserRole(user.UserId);
            Assert.Equal(new[] { 1, 2 }, ((List<int>)roles.ViewBag.UserRoleId).OrderBy(id => id));
            Assert.Equal(new[] { "部门经理", "员工" }, ((List<RoleViewEntity>)roles.Model).Select(r => r.RoleName));

            Ok(account.Delete(user.UserId));
            // A second delete must fail with the id in its message, and the user's rows in
            // HgUserRole must be gone as well.
            Assert.Equal("未发现编号为[" + user.UserId + "]的用户", TestSite.Result(account.Delete(user.UserId)).Message);
            using (var db = new EntityFrameworkContainer())
                Assert.False(db.HgUserRole.Any(r => r.UserId == user.UserId));
        }

        [Fact]
        public void UserPickerListsUsersAndSearchesByCodeOrNameWithinADepartment()
        {
            TestSite.Login("admin");
            var view = (ViewResult)TestSite.Controller<AccountController>("Account", "SelectUser").SelectUser(1, 0, "single", 10);
            Assert.Equal(new[] { "zhangsan", "admin" }, ((PagedList<UserViewEntity>)view.Model).Select(u => u.LoginName));
            Assert.Equal("single", view.ViewBag.selectType);

            // The same text E00 fills both placeholders, so a user matches on either code or name;
            // only 张三 matches within department path 1/.
            var found = UserBiz.GetUserViewByPaging(new List<SQLQuery> { new SQLQuery("(HgUser.UserCode LIKE '%{0}%' OR HgUser.RealName LIKE '%{1}%')", "E00", "E00"), new SQLQuery("HgDept.DeptIdPath LIKE '{0}%'", "1/") }, 1, 10);
            Assert.Equal(new[] { "张三" }, found.Select(u => u.RealName));
        }

        [Fact]
        public void UserSavesProfileWithAnUploadedAvatarCroppedIntoTheEnterpriseFolder()
        {
            TestSite.Login("zhangsan");
            // This is user 2's avatar folder under the demo enterprise; the finally block removes
            // it and the temporary upload folder so that reruns start clean.
            string imageFolder = Path.Combine(WebSite.FilePhysicalPath, "demo", "UserImage", "2");
            try
            {
                var setting = TestSite.Controller<AccountController>("Account", "UserSetting");
                // The photo type from the settings view supplies the type name, folder and source
                // URL that the crop needs.
                var photo = (PhotoTypeEntity)((ViewResult)setting.UserSetting()).ViewBag.PhotoTypeEntity;

                // 400×300 的蓝底图片，(100,50) 起 200×200 为橙色：裁剪该区域，按“user”像片类型存为 200×200 的 User.jpg
                var upload = TestSite.Result(TestSite.Controller<UploadController>("Upload", "UploadImage").UploadImage(new PostedFile("face.jpg", Picture(ImageFormat.Jpeg))));
                string webPath = (string)upload.GetValue("FileWebPath");
                // The upload lands in the demo enterprise's temporary folder for user 2 and comes
                // back as a full web URL.
                Assert.StartsWith("http://127.0.0.1:8080/UploadFiles/demo/Tem/2/", webPath);
                // With PhotoRate 1 the selection maps one to one onto the 400×300 picture, so
                // (100,50) with size 200×200 is exactly the orange square.
                var crop = new Photoinfo { PhotoTypeName = photo.PhotoTypeName, PhotoFolder = photo.PhotoFolder, HidSourceImage = webPath, SourceImageUrl = photo.SourceImageUrl, PhotoRate = 1, PointX = 100, PointY = 50, SelectedWidth = 200, SelectedHeight = 200 };
                HgUser user = UserBiz.SelectUser(2);
                user.Password = null;
                user.Email = "zs@calrivan.local";
                Ok(setting.UserSetting(user, crop));
                Assert.Equal("zs@calrivan.local", UserBiz.SelectUser(2).Email);
                // GetImage now finds the saved User.jpg and returns its site-relative path.
                Assert.Equal("UploadFiles/demo/UserImage/2/User.jpg", AccountController.GetImage(2, ""));
                using (var saved = new Bitmap(Path.Combine(imageFolder, "User.jpg")))
                    Assert.Equal("200×200 橙", saved.Width + "×" + saved.Height + " " + (saved.GetPixel(100, 100).B < 60 ? "橙" : "蓝"));

                // 另一种上传（UploadPic，用户临时目录）再由 UserPhoto 按缩放比 0.5 裁剪左上角
                var pic = TestSite.Result(TestSite.Controller<UploadController>("Upload", "UploadPic").UploadPic(new PostedFile("face.png", Picture(ImageFormat.Png))));
                // Reports the original 400-pixel width as a CSS length.
                Assert.Equal("400px", pic.GetValue("ImageWidth"));
                crop.HidSourceImage = "";
                // With HidSourceImage cleared, SourceImageUrl points the crop at the UploadPic
                // file in the user's temporary folder.
                crop.SourceImageUrl = UserBiz.GetUserWebPath(2) + pic.GetValue("FileName");
                crop.PhotoRate = 0.5m;
                crop.PointX = crop.PointY = 0;
                Ok(TestSite.Controller<AccountController>("Account", "UserPhoto").UserPhoto(crop));
                using (var saved = new Bitmap(Path.Combine(imageFolder, "User.jpg")))
                    Assert.Equal("蓝", saved.GetPixel(10, 10).B > 100 ? "蓝" : "橙");
                // GIF is refused by UploadPic, while the JPEG and PNG uploads above are accepted.
                Assert.Equal("上传的图片格式不正确.", TestSite.Result(TestSite.Controller<UploadController>("Upload", "UploadPic").UploadPic(new PostedFile("face.gif", Picture(ImageFormat.Gif)))).Message);

                user.Password = "abc";
                // The confirmation is read from the posted field txtRepassword, so abd against abc
                // must be refused.
                var mismatch = TestSite.Controller<AccountController>("Account", "UserSetting", new NameValueCollection { { "txtRepassword", "abd" } });
                Assert.Equal("用户密码与确认密码不一致", TestSite.Result(mismatch.UserSetting(user, crop)).Message);
                user.UserId = 1;
                // zhangsan is user 2, so saving with UserId 1 from zhangsan's own settings must be
                // refused.
                Assert.Equal("错误的参数信息, 只能保存本帐号的设置信息", TestSite.Result(setting.UserSetting(user, crop)).Message);
            }
            finally
            {
                // Runs even when an assertion fails, so the shared upload folders don't keep this
                // test's images.
                FileOperate.DeleteDirectory(imageFolder);
                FileOperate.DeleteDirectory(Path.Combine(WebSite.FilePhysicalPath, "demo", "Tem", "2"));
            }
        }

        [Fact]
        public void PasswordChangeChecksTheOldPasswordAndTheConfirmation()
        {
            TestSite.Login("zhangsan");
            // Both errors come back together, keyed by form field, so the old password is still
            // checked when the new pair already disagrees.
            Assert.Equal(new Dictionary<string, object> { { "txtNewpassword", "新密码和确认密码不一致" }, { "txtPassword", "原密码输入不正确" } }, ChangePassword("654321", "111111", "111112").MapData);
            // 123456 is zhangsan's current password, as the login form below also shows.
            Assert.False(ChangePassword("123456", "654321", "654321").HasError);

            var form = new NameValueCollection { { "txtEnterpriseCode", "demo" }, { "txtLoginName", "zhangsan" }, { "txtPassword", "123456" } };
            // Logging in with the old password now fails, which shows that the change was stored.
            Assert.Equal("密码输入不正确", ((OperateResult)TestSite.Controller<LoginController>("Login", "User", form).User().Data).Message);
            TestSite.Login("zhangsan", "654321");
            // Puts back 123456 so the account is as it was before the test.
            Assert.False(ChangePassword("654321", "123456", "123456").HasError);
        }

        private static OperateResult ChangePassword(string oldPassword, string newPassword, string rePassword)
        {
            var form = new NameValueCollection { { "txtPassword", oldPassword }, { "txtNewpassword", newPassword }, { "txtRepassword", rePassword } };
            // SaveNewpwd takes no arguments; all three passwords reach it only through the form.
            return TestSite.Result(TestSite.Controller<AccountController>("Account", "SaveNewpwd", form).SaveNewpwd());
        }

        [Fact]
        public void CustomerServicePageUsesTheViewNamedAfterTheAction()
        {
            TestSite.Login("zhangsan");
            var view = (ViewResult)TestSite.Controller<AccountController>("Account", "CustomerServiceCenter").CustomerServiceCenter();
            // An empty ViewName makes MVC use the action name, so the file check confirms that
            // this name resolves to an existing cshtml.
            Assert.Equal("", view.ViewName);
            Assert.True(File.Exists(Path.Combine(TestSite.SitePath, "Views", "Account", "CustomerServiceCenter.cshtml")));
        }

        /// <summary>
        /// 400×300 的蓝底图片，(100,50) 起 200×200 为橙色
        /// </summary>
        private static byte[] Picture(ImageFormat format)
        {
            // The image is returned as bytes in the requested format, so each upload decodes a
            // real JPEG, PNG or GIF file.
            using (var bitmap = new Bitmap(400, 300))
            using (var stream = new MemoryStream())
            {
                using (var g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.SteelBlue);
                    g.FillRectangle(Brushes.Orange, 100, 50, 200, 200);
                }
                bitmap.Save(stream, format);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// ContentType is built from the extension (face.jpg gives image/jpg), and every
        /// InputStream read gets a fresh stream at position 0, so the data can be read more than
        /// once.
        /// </summary>
        private class PostedFile : HttpPostedFileBase
        {
            private readonly string fileName;
            private readonly byte[] data;
            public PostedFile(string fileName, byte[] data) { this.fileName = fileName; this.data = data; }
            public override string FileName { get { return fileName; } }
            public override int ContentLength { get { return data.Length; } }
            public override string ContentType { get { return "image/" + System.IO.Path.GetExtension(fileName).TrimStart('.'); } }
            public override Stream InputStream { get { return new MemoryStream(data); } }
            public override void SaveAs(string filename) { File.WriteAllBytes(filename, data); }
        }
    }
}
