/*
 * Serves the user administration and personal settings pages: listing and paging users, creating
 * and editing them, assigning roles, and letting the signed-in user change their profile, photo
 * and password. The private builders turn posted search fields into lists of SQLQuery filter
 * fragments. The list actions pass these, with page numbers, to UserBiz.GetUserViewByPaging, and
 * Ajax requests get back only the partial result table. Writes go through UserBiz, RoleBiz and
 * PhotoBiz, and each returns an OperateResult that is sent to the browser as JSON. The
 * session-held UserState is passed to the business calls as the acting user, and it is reloaded or
 * patched after the signed-in user's own record changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using calrivan.entity.framework;
using calrivan.tools;
using calrivan.model.framework;
using calrivan.entity.hr;
using calrivan.entity.hr.ViewEntity;
using System.IO;
using System.Data.Entity;


namespace calrivan.ui.framework.Controllers.framework
{
    public class AccountController : BaseController
    {
        #region "用户管理"
        [UserRight(CheckRight = false)]
        public ActionResult UserIndex(int pageIndex = 1, int pageSize = 10)
        {
            // A GET leaves the filter list null so the first page is unfiltered, while a POST from
            // the search form builds the filter list from the posted fields.
            List<SQLQuery> querys = null;
            if (Request.HttpMethod == "POST")
            {
                querys = GetSQLQueryList();
            }
            var q = UserBiz.GetUserViewByPaging(querys, pageIndex, pageSize);

            // An Ajax search only replaces the result table, so it gets the partial view and not
            // the full page.
            if (Request.IsAjaxRequest()) return PartialView("_indexSearchPost", q);

            return View(q);
        }

        [HttpPost]
        public JsonResult Delete(int userId)
        {
            // The acting user's state goes along with the id so the business layer can decide on
            // and record the deletion; its result is returned to the caller unchanged.
            var result = UserBiz.DeleteUserObject(userId, UserState);
            return Json(result);
        }

        [HttpGet]
        public ActionResult Edit(int? id)
        {
            // The optional DeptId query value is kept for the view only when it parses to a
            // non-zero number. A non-numeric value such as "abc" makes Convert.ToInt32 throw.
            var deptId = Request.QueryString["DeptId"];
            if (!string.IsNullOrEmpty(deptId))
            {
                int iDeptId = Convert.ToInt32(deptId);
                if (iDeptId != 0)
                {
                    ViewBag.indexPageDeptId = iDeptId;
                }
            }

            // A missing or zero id means a new user, so the form is shown with a blank HgUser.
            if (id == null || id == 0)
            {
                return View(new HgUser());
            }

            using (EntityFrameworkContainer db = new EntityFrameworkContainer())
            {
                HgUser model = db.HgUser.SingleOrDefault(s => s.UserId == id);
                if (model == null) return HttpNotFound();

                return View(model);
            }
        }

        [UserRight(CheckRight = true)]
        [HttpPost]
        public JsonResult Edit(HgUser user)
        {
            var objResult = UserBiz.SaveUserObject(user, UserState);

            if (!objResult.HasError)
            {
                // When users edit their own record, the cached RealName in the session is updated
                // so the page shows the new name without a reload.
                if (user.UserId == UserState.User.UserId) UserState.User.RealName = user.RealName;
                objResult.MapData.Add("RealName", user.LoginName);
            }

            return Json(objResult);
        }

        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public ActionResult SetUserRole(int? id)
        {
            // Role assignment needs an existing user, so a null or zero id gives 404 for both GET
            // and POST.
            if (id == null || id == 0)
                return HttpNotFound();

            if (HttpContext.Request.HttpMethod == "GET")
            {
                using (EntityFrameworkContainer db = new EntityFrameworkContainer())
                {
                    HgUser user = db.HgUser.SingleOrDefault(s => s.UserId == id);
                    if (user == null) return HttpNotFound();

                    List<int> userRoleIds = new List<int>();
                    // Collects the ids of the roles this user already holds so the view can mark
                    // them among the full role list from RoleBiz.GetRoleView.
                    var q = from r in db.HgUserRole where r.UserId == user.UserId select r;
                    foreach (var r in q)
                    {
                        userRoleIds.Add(r.RoleId);
                    }

                    var roles = RoleBiz.GetRoleView(null);

                    ViewBag.UserModel = user;
                    ViewBag.UserRoleId = userRoleIds;

                    return View(roles);
                }
            }
            else
            {
                // The posted roleIds value is passed through as read from the form, and
                // UserBiz.SaveUserRole interprets it.
                var roleIds = GetRequestFormValue("roleIds");
                var result = UserBiz.SaveUserRole(id.Value, roleIds, UserState);

                return Json(result);
            }
        }
        #endregion

        #region "个性设置"
        [UserRight(CheckRight = false)]
        [HttpGet]
        public ActionResult UserSetting()
        {
            // Clears the user's temporary upload folder before the settings page opens, so a crop
            // left over from an earlier visit is not offered again.
            UserBiz.DeleteUserTemFolder(UserState.User.UserId, "");
            PhotoTypeEntity photoTypeEntity = PhotoTypeEntity.GetPhotoTypeEntity("user");
            // An empty photo name makes GetImage fall back to User.jpg, or to the default image
            // when that file is absent.
            photoTypeEntity.SourceImageUrl = GetImage(UserState.User.UserId, "");

            ViewBag.PhotoTypeEntity = photoTypeEntity;
            return View(UserState.User);
        }

        [ValidateAntiForgeryToken]
        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult UserSetting(HgUser user, Photoinfo photoType)
        {
            OperateResult or = new OperateResult();

            // The posted UserId must match the signed-in user, so one account cannot overwrite
            // another account's settings through this form.
            if (user.UserId != UserState.User.UserId)
            {
                or.HasError = true;
                or.Message = "错误的参数信息, 只能保存本帐号的设置信息";
                return Json(or);
            }

            // An empty password field means the password stays unchanged, so the confirmation
            // check is made only when a new one was typed.
            if (!string.IsNullOrEmpty(user.Password))
            {
                var txtRepassword = GetRequestFormValue("txtRepassword");
                if (user.Password != txtRepassword)
                {
                    or.HasError = true;
                    or.PutValue("Password", "用户密码与确认密码不一致");
                    or.Message = "用户密码与确认密码不一致";

                    return Json(or);
                }
            }

            // The "user" photo type holds a folder template whose {0} and {1} are filled with the
            // enterprise code and the user id. For example, user 42 gets their own folder under
            // the current enterprise.
            photoType.PhotoFolder = string.Format(PhotoTypeEntity.GetPhotoTypeEntity("user").PhotoFolder, WebSite.CurrentEnterpriseCode, UserState.User.UserId);
            // The selected crop width and height are cast to int, which drops any fractional part,
            // for example 120.7 becomes 120.
            or = PhotoBiz.SaveObjectPhoto(photoType.PhotoTypeName, photoType.PhotoFolder, photoType.HidSourceImage, photoType.SourceImageUrl, photoType.PhotoRate, photoType.PointX, photoType.PointY, (int)photoType.SelectedWidth, (int)photoType.SelectedHeight);

            // The profile is saved only after the photo saved without error, so a failed photo
            // leaves the user record untouched.
            if (!or.HasError)
            {
                or = UserBiz.SaveUserSetting(user);
            }

            // On success the session copy of the user is reloaded from storage so later pages see
            // the saved values.
            if (!or.HasError) UserState.LoadUser(user.UserId);

            return Json(or);
        }

        //后台用户头像
        [UserRight(CheckRight = false)]
        public ActionResult UserPhoto()
        {
            UserBiz.DeleteUserTemFolder(UserState.User.UserId, "");
            PhotoTypeEntity photoTypeEntity = PhotoTypeEntity.GetPhotoTypeEntity("user");
            photoTypeEntity.SourceImageUrl = GetImage(UserState.User.UserId, "");

            ViewBag.PhotoTypeEntity = photoTypeEntity;
            return View(UserState.User);
        }

        [UserRight(CheckRight = false)]
        [HttpPost]
        public ActionResult UserPhoto(Photoinfo photoType)
        {
            // Same folder rule and photo save as the settings post, but no profile fields are
            // touched.
            photoType.PhotoFolder = string.Format(PhotoTypeEntity.GetPhotoTypeEntity("user").PhotoFolder, WebSite.CurrentEnterpriseCode, UserState.User.UserId);
            OperateResult or = PhotoBiz.SaveObjectPhoto(photoType.PhotoTypeName, photoType.PhotoFolder, photoType.HidSourceImage, photoType.SourceImageUrl, photoType.PhotoRate, photoType.PointX, photoType.PointY, (int)photoType.SelectedWidth, (int)photoType.SelectedHeight);
            return Json(or);
        }

        [HttpGet]
        [UserRight(CheckRight = false)]
        public ActionResult ChangePwd()
        {
            return View(UserState.User);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [UserRight(CheckRight = false)]
        public JsonResult SaveNewpwd()
        {
            OperateResult or = new OperateResult();

            string oldpassword = GetRequestFormValue("txtPassword");
            string newpassword = GetRequestFormValue("txtNewpassword");
            string repassword = GetRequestFormValue("txtRepassword");

            // All three fields go to ChangeUserPassword, which checks the old password and the
            // match of the new pair. The session user is reloaded only when it reports no error.
            or = UserBiz.ChangeUserPassword(UserState.User, oldpassword, newpassword, repassword);
            if (!or.HasError) UserState.LoadUser(UserState.User.UserId);

            return Json(or);
        }
        #endregion

        #region "private method"

        /// <summary>
        /// 创建查询lambda表达式
        /// </summary>
        /// <returns></returns>
        private System.Linq.Expressions.Expression<Func<UserViewEntity, bool>> CreateSearchEntry()
        {
            // Starts from an always-true predicate and ANDs one condition for each non-empty
            // field, so an empty form matches every user.
            Expression<Func<UserViewEntity, bool>> expLambd = PredicateExtensions.True<UserViewEntity>();

            var txtSearchKey = GetRequestFormValue("txtSearchKey");
            if (!string.IsNullOrEmpty(txtSearchKey))
            {
                expLambd = expLambd.And(u => u.RealName.Contains(txtSearchKey) || u.LoginName.Contains(txtSearchKey));
            }

            //组织机构
            var txtDeptIdPath = GetRequestFormValue("txtDeptIdPath");
            if (!string.IsNullOrEmpty(txtDeptIdPath))
                expLambd = expLambd.And(u => u.DeptIdPath.StartsWith(txtDeptIdPath));

            //工号
            var txtUserCode = GetRequestFormValue("txtUserCode");
            if (!string.IsNullOrEmpty(txtUserCode)) expLambd = expLambd.And(u => u.UserCode.Contains(txtUserCode));

            //邮箱
            var txtEmail = GetRequestFormValue("txtEmail");
            if (!string.IsNullOrEmpty(txtEmail)) expLambd = expLambd.And(u => u.Email.Contains(txtEmail));

            //状态
            var txtUserStatus = GetRequestFormValue("txtUserStatus");
            // Only "1" and "-1" filter by state; any other value, including empty, adds no state
            // condition.
            if (txtUserStatus == "1")
                expLambd = expLambd.And(u => (int)u.UserState == 1);
            else if (txtUserStatus == "-1")
                expLambd = expLambd.And(u => (int)u.UserState == -1);

            return expLambd;
        }

        /// <summary>
        /// 获取搜索条件
        /// </summary>
        /// <returns></returns>
        private List<SQLQuery> GetSQLQueryList()
        {
            // Builds the same filters as CreateSearchEntry, but as SQL fragments with {n}
            // placeholders and arguments. Text values pass through EscapeSqlText because they are
            // placed inside quoted LIKE patterns.
            List<SQLQuery> list = new List<SQLQuery>();

            var txtSearchKey = GetRequestFormValue("txtSearchKey");
            if (!string.IsNullOrEmpty(txtSearchKey)) list.Add(new SQLQuery("(HgUser.RealName like '%{0}%' or HgUser.LoginName like '%{1}%')", EscapeSqlText(txtSearchKey), EscapeSqlText(txtSearchKey)));

            //组织机构
            var txtDeptIdPath = GetRequestFormValue("txtDeptIdPath");
            if (!string.IsNullOrEmpty(txtDeptIdPath))
                list.Add(new SQLQuery("HgDept.DeptIdPath like '{0}%'", EscapeSqlText(txtDeptIdPath)));

            //工号
            var txtUserCode = GetRequestFormValue("txtUserCode");
            if (!string.IsNullOrEmpty(txtUserCode)) list.Add(new SQLQuery("HgUser.UserCode like '%{0}%'", EscapeSqlText(txtUserCode)));

            //邮箱
            var txtEmail = GetRequestFormValue("txtEmail");
            if (!string.IsNullOrEmpty(txtEmail)) list.Add(new SQLQuery("HgUser.Email like '%{0}%'", EscapeSqlText(txtEmail)));

            //状态
            var txtUserStatus = GetRequestFormValue("txtUserStatus");
            if (txtUserStatus == "1")
                list.Add(new SQLQuery("HgUser.UserState = {0}", 1.ToString()));
            else if (txtUserStatus == "-1")
                list.Add(new SQLQuery("HgUser.UserState = {0}", (-1).ToString()));

            return list;
        }

        [UserRight(CheckRight = false)]
        public ActionResult SelectUser(int pageIndex = 1, int id = 0, string selectType = "", int pageSize = 10)
        {
            // The filter list starts empty rather than null, so a GET lists all users unfiltered.
            List<SQLQuery> querys = new List<SQLQuery>();
            if (Request.HttpMethod == "POST")
            {
                querys = GetSQLQueryMoreList();
            }
            // selectType is handed to the view as given and plays no part in the query.
            ViewBag.selectType = selectType;

            var q = UserBiz.GetUserViewByPaging(querys, pageIndex, pageSize);

            if (Request.IsAjaxRequest()) return PartialView("_selectUser", q);

            return View(q);
        }

        private List<SQLQuery> GetSQLQueryMoreList()
        {
            List<SQLQuery> list = new List<SQLQuery>();

            var txtSearchKey = GetRequestFormValue("txtSearchKey");
            if (!string.IsNullOrEmpty(txtSearchKey))
            {
                // The picker's keyword search matches UserCode or RealName, where the admin list
                // matches RealName or LoginName.
                list.Add(new SQLQuery("(HgUser.UserCode LIKE '%{0}%' OR HgUser.RealName LIKE '%{1}%')", EscapeSqlText(txtSearchKey), EscapeSqlText(txtSearchKey)));
            }

            //组织机构
            var txtDeptIdPath = GetRequestFormValue("txtDeptIdPath");
            if (!string.IsNullOrEmpty(txtDeptIdPath))
            {
                list.Add(new SQLQuery("HgDept.DeptIdPath LIKE '{0}%'", EscapeSqlText(txtDeptIdPath)));
            }
            return list;
        }

        private static string EscapeSqlText(string value)
        {
            // Doubles each single quote so the value stays inside a quoted SQL literal, for
            // example O'Neil becomes O''Neil. Null is returned as null.
            return value == null ? value : value.Replace("'", "''");
        }
        #endregion

        //返回给客户服务中心的请求
        [UserRight(CheckRight = false)]
        public ActionResult CustomerServiceCenter() => View("");

        /// <summary>
        /// 获取用户照片
        /// </summary>
        /// <param name="protrainid"></param>
        /// <param name="photoName"></param>
        /// <returns></returns>
        public static string GetImage(long protrainid, string photoName = "User.jpg")
        {
            // Callers pass an empty name, so it falls back to User.jpg, the same value as the
            // parameter default.
            if (string.IsNullOrEmpty(photoName)) photoName = "User.jpg";
            // For user 42 the path becomes UploadFiles/{enterprise code}/UserImage/42/User.jpg,
            // relative to the site root.
            photoName = string.Format("UploadFiles/{0}/UserImage/{1}", WebSite.CurrentEnterpriseCode, protrainid) + "/" + photoName;
            // Existence is checked on the physical disk path, but the relative path is returned
            // for use as a URL. A missing file gives the shared default image.
            if (!FileOperate.IsExistFile(Path.Combine(WebSite.WebPhysicalPath, photoName)))
            {
                //图片不存在则使用默认头像
                photoName = "Content/images/pet.png";
            }
            return photoName;
        }

    }
}
