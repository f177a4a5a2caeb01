/*
 * Serves the public pages of a course site: a home page that groups lessons by catalog, search and
 * course listings, question-and-answer and news pages, lesson playback, and the login,
 * registration and password reset flows. Actions read form or query values, pass them to static
 * Biz classes, and put the results in ViewBag or return them as JSON. Many page actions store a
 * return path in Session["Referrer_url"], which Loging and QQLoging hand back to the client.
 * Registration shares Session["RegisterCode"] between Register, GetCode, Image and ToRegister.
 * Password reset runs GetSecurityCode, then UpdatePassword, then SubmitPassword, all sharing the
 * encrypted "YanZhengCode" cookie.
 */
using calrivan.entity.cms;
using calrivan.entity.framework;
using calrivan.entity.hr;
using calrivan.entity.hr.ViewEntity;
using calrivan.tools;
using calrivan.model.cms;
using calrivan.model.framework;
using calrivan.model.hr;
using calrivan.model.manage;
using calrivan.model.cms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using System.Data;
using System.ComponentModel;
using System.Data.Entity;
using System.Data.SqlClient;


namespace calrivan.ui.cms
{
    /// <summary>
    /// UserState is checked against null before its User is read, either directly or through
    /// UserIsLoad. Anonymous callers are handled case by case: some actions store user id 0 and
    /// others reject the request.
    /// </summary>
    public class KJSController : CMSBaseController
    {



        // GET: KJS
        [UserRight(CheckRight = false)]
        public ActionResult Index()
        {



            // The lesson list is loaded once. The five GetLessonChilds calls below each filter
            // this in-memory list instead of querying per catalog.
            List<TrainOrLessonEntity> LessonList = KJSBiz.GetLessonList().OrderByDescending(w => w.TrainId).ToList();


            // Each call expands the catalog id to the ids whose CatalogIdPath contains it, then
            // keeps at most the four most recently created lessons.
            ViewBag.JingPinKeCheng = GetLessonChilds(199, LessonList);//精品课程
            ViewBag.DianPuYunYing = GetLessonChilds(231, LessonList);//店铺运营
            ViewBag.YunYinTuiGuang = GetLessonChilds(232, LessonList);//电商运营及推广
            ViewBag.ShiJueYunYin = GetLessonChilds(233, LessonList);//视觉运营
            ViewBag.KeHuFuWu = GetLessonChilds(234, LessonList);//客服服务


            // A null condition list is passed, so both lists below draw from all lessons and
            // differ only in the ordering clause passed as the last argument.
            List<SQLQuery> where = null;
            var hotlist = KJSBiz.GetLessonPage(where, 10, " order by LearnCount desc");//热门推荐10 

            ViewBag.HOT = hotlist;

            var newlist = KJSBiz.GetLessonPage(where, 10, " order by CreateTime desc"); //最新推荐10
            ViewBag.NewLesson = newlist;

            // Loging and QQLoging send the user back to this address after sign-in.
            Session["Referrer_url"] = "/KJS/Index";
            return View();
        }



        /// <summary>
        /// Returns the input list itself when it holds fewer than number items, otherwise a new
        /// list of the first number items. For example, 3 items with number 4 returns the same
        /// instance, and 7 items returns a new list of 4.
        /// </summary>
        private static List<T> Take<T>(List<T> obj, int number)
        {
            //判断是否会导致索引超限 
            if (obj.Count < number)
            {
                return obj;

            }
            else
                return obj.Take(number).ToList();
        }

        //根据课程就分类，返回课程集合
        private static List<TrainOrLessonEntity> GetLessonChilds(int ID, List<TrainOrLessonEntity> lessonList)
        {
            // The split is never empty, because GetCatalongChilds falls back to the input id when
            // no catalog matches.
            string[] ids = GetCatalongChilds(ID.ToString(), "proactiviy").Split(',');

            var list = new List<TrainOrLessonEntity>();
            foreach (var item in ids)
            {

                // Matching lessons are appended one id at a time, so the list is grouped by
                // catalog until the sort below. Each id string is converted to int inside the
                // predicate, once per lesson compared.
                list.AddRange(lessonList.Where(w => w.CatalogId == Convert.ToInt32(item)).ToList());
            }



            // For example, ids "5,8" with 3 and 2 matching lessons give 5 lessons. These are
            // sorted newest CreateTime first and cut to 4.
            return Take(list.OrderByDescending(w => w.CreateTime).ToList(), 4);
        }


        //培训类搜索结果页
        // GET: KJS/Search
        [UserRight(CheckRight = false)]
        public ActionResult Search(int page = 1, int pagesite = 20)
        {

            // A missing keyword becomes "", which turns each pattern below into '%%'. That matches
            // every non-null value, so the search then lists all lessons.
            string keyword = string.IsNullOrEmpty(Request.QueryString["keyword"]) ? "" : Request.QueryString["keyword"].Trim();

            keyword = ValidateHelper.ReplaceSQLChar(keyword);

            var where = new List<SQLQuery>();

            where.Add(new SQLQuery("TrainOrLessonEntity.CatalogName like '%" + keyword + "%' or TrainOrLessonEntity.TrainName like '%" + keyword + "%' or TrainOrLessonEntity.LectuerName like '%" + keyword + "%'"));

            // An empty ordering string is passed; page and pagesite select the page of lessons
            // that becomes the view model.
            var data = KJSBiz.GetLessonPage(where, "", page, pagesite);


            // Sidebar news: items in catalogs 235 or 237 whose title contains the same keyword,
            // first page of 10.
            var queryConditions = new List<SQLQuery>();
            queryConditions.Add(new SQLQuery("HgCatalog.CatalogId in (235,237)"));
            queryConditions.Add(new SQLQuery("CmsNews.Title like '%" + keyword + "%'"));

          // This capitalised Data goes to ViewBag.hotNews; the lowercase data above is the view
          // model.
          var Data = NewsBiz.GetNewsCatalogByPaging(queryConditions, 1,10);

            ViewBag.hotNews = Data;
            return View(data);
        }

        /// <summary>
        /// Returns the CatalogId of every catalog of typeCode whose CatalogIdPath contains
        /// CatalongId as a whole number, joined with commas. Whether the parent itself is included
        /// depends only on its own CatalogIdPath.
        /// </summary>
        private static string GetCatalongChilds(string CatalongId, string typeCode)
        {
            /* 
             * 获取一下父类下面的所有子类，用逗号隔开拼成的字符
             */


            string ids = "";

            // The (^|\D) and (\D|$) guards make the id match only as a whole run of digits. For id
            // 23, a path "1,23,40" matches, but "1,231" and "123" do not.
            var list = KJSBiz.GetCatalogList(typeCode).Where(w => Regex.IsMatch(w.CatalogIdPath, @"(^|\D)" + Regex.Escape(CatalongId) + @"(\D|$)")).ToList();

            foreach (HgCatalog item in list)
            {
                ids += item.CatalogId + ",";
            }
            // When nothing matched, the input id is returned as is, so callers building "IN (...)"
            // still get one id.
            if (string.IsNullOrEmpty(ids))
            {
                ids = CatalongId;
            }
            else
            {
                // Removes the separator left by the loop: "231,240," becomes "231,240".
                ids = ids.TrimEnd(',');
            }

            return ids;
        }

        /// <summary>
        /// 课程商城发布页面
        /// </summary>
        /// <returns></returns>
        // GET: KJS/CourseCenter
        [UserRight(CheckRight = false)]
        public ActionResult CourseCenter(int page = 1, int pagesite = 20)
        {


            List<SQLQuery> where = new List<SQLQuery>();

            // On POST, the type, tag list and sort choice come from the form. Missing values
            // become "".
            string typeid = string.IsNullOrEmpty(Request.Form["typeid"]) ? "" : Request.Form["typeid"].Trim(); //类别编号

            string mark = string.IsNullOrEmpty(Request.Form["mark"]) ? "" : Request.Form["mark"].Trim(); //标签ID  用逗号隔开

            string orderby = string.IsNullOrEmpty(Request.Form["orderby"]) ? "" : Request.Form["orderby"].Trim(); //最新或 是热门 

            // On a GET the type comes from the query string instead and is echoed to ViewBag.type.
            // mark and orderby are still read from Request.Form.
            if (Request.HttpMethod == "GET")      //如果是GET方式的提交
            {
                typeid = Request.QueryString["typeid"];
                ViewBag.type = typeid;
            }


            int typeNumber;
            // The parsed number only gates the filter. The original text goes to
            // GetCatalongChilds, which at least returns that text itself.
            if (!string.IsNullOrEmpty(typeid) && int.TryParse(typeid, out typeNumber))
            {
                where.Add(new SQLQuery("CatalogId IN (" + GetCatalongChilds(typeid, "proactiviy") + ")"));
            }
            // mark is a comma-separated list of tag ids. Quotes are doubled and each comma becomes
            // "','", so "3,7" becomes in ('3','7'). The subquery's RelationId values are then
            // matched against TrainId.
            if (!string.IsNullOrEmpty(mark))
            {
                StringBuilder sql = new StringBuilder();

                // The "--" comment ends at the line break that AppendLine adds, so the FROM line
                // below still belongs to the statement.
                sql.AppendLine("SELECT HgMarkRelation.RelationId --,HgMarkRelation.MarkId,HgMark.MarkKey,HgMark.MarkGroup ");
                sql.AppendLine("FROM HgMarkRelation left join HgMark on HgMarkRelation.MarkId=HgMark.MarkId");
                sql.AppendLine("where HgMark.MarkGroup in ('Program','Lesson') AND HgMark.MarkId in ('" + mark.Replace("'", "''").Replace(",", "','") + "')");

                where.Add(new SQLQuery("TrainId in ( " + sql.ToString() + " )")); //查询标签
            }



            var data = KJSBiz.GetLessonPage(where, "", page, pagesite);


            // An empty value or "moran" sorts newest first. Any other value sorts by LearnCount
            // descending.
            if (string.IsNullOrEmpty(orderby) || orderby == "moran")
            {
                orderby = "CreateTime desc";
                data = KJSBiz.GetLessonPage(where, orderby, page, pagesite);   //排序 1：按照最新排序 2：按照热度排序      

            }
            else
            {
                orderby = "LearnCount desc";
                data = KJSBiz.GetLessonPage(where, orderby, page, pagesite);    //排序 1：按照最新排序 2：按照热度排序      
            }
           


            //右侧热门课程

            var queryConditions = KJSBiz.GetLessonPage( null, 3, " order by LearnCount desc");   //热门课程  3个

            // Three most-learned lessons overall, regardless of the filters above.
            ViewBag.hotLesson = queryConditions;


            //相关推荐课程

            where.Clear();

            // where was cleared, so the two recommended lessons ignore the type and tag filters
            // and come from all lessons by LearnCount.
            var queryConditions2 = KJSBiz.GetLessonPage(where, 2, " order by LearnCount desc ");

            ViewBag.RecommendLesson = queryConditions2;

            // Ajax paging gets only the result partial. The ViewBag lists are still built but are
            // not used by that partial call.
            if (Request.IsAjaxRequest())
            {
                return PartialView("_CourseSearchPost", data);
            }
            else
                return View(data);
        }


        /// <summary>
        /// 线下培训页面
        /// </summary>
        /// <returns></returns>
        // GET: KJS/OfflineTrain

        [UserRight(CheckRight = false)]
        public ActionResult OfflineTrain()
        {
            return View();
        }



        /// <summary>
        /// 最佳问答
        /// </summary>
        /// <returns></returns>
        // GET: KJS/BestData
        [UserRight(CheckRight = false)]
        public ActionResult BestData(int page = 1, int pagesite = 5)
        {

            // Lists the same catalog pair the Search sidebar uses, 5 items per page by default.
            var queryConditions = new List<SQLQuery>();
            queryConditions.Add(new SQLQuery("HgCatalog.CatalogId in (235,237)"));
            var Data = NewsBiz.GetNewsCatalogByPaging(queryConditions, page, pagesite);

            return View(Data);
        }

        /// <summary>
        /// 最佳问答详细页面
        /// </summary>
        /// <returns></returns>
        // GET: KJS/ChildData
        [UserRight(CheckRight = false)]
        public ActionResult ChildData()
        {
            string id = Request.QueryString["newid"];

            if (string.IsNullOrEmpty(id))
            {
                // HttpResponse.Redirect with one argument ends the response, so the return below
                // is not reached in normal processing. The relative "BestData" resolves against
                // /KJS/.
                Response.Redirect("BestData");
                return View();
            }
            else
            {
                // A non-numeric newid makes Convert.ToInt32 throw a FormatException.
                var model = NewsBiz.GetNewsViewEntity(Convert.ToInt32(id));

                if (model == null)
                {

                    return RedirectToAction("SysError", "YaErrInfo");
                }


                // The view counter is incremented only once the item is found.
                NewsBiz.UpdateTheNewCount(model.NewId);

                // The news id is kept so that a login started from this page returns to the same
                // item.
                Session["Referrer_url"] = "/KJS/childData?newid=" + id;
                return View(model);
            }

        }

        #region 评论

        /// <summary>
        /// 发布评论
        /// </summary>
        /// <returns></returns>
        // GET: KJS/SubmitReply
        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult SubmitReply()
        {
            // result starts as a success. Any exception, including a non-numeric Newid, is turned
            // into an error result, so the client always receives JSON.
            OperateResult result = new OperateResult();
            try
            {
                string content = Request.Form["content"];
                string newId = Request.Form["Newid"];
                var rep = new ResReply();
                
                // The ywzx code plus the news id is the key GetNewsReply filters on, so replies
                // written here show up there.
                rep.ReplyCode = ResplyType.ywzx.ToString(); //资源类型代码（Program系列，Lesson系列，Forum系列）
                rep.ReplyCodeId = Convert.ToInt32(newId); //对应编码ID
                rep.ReplyIp = WebSite.GetIp; //IP地址
                rep.ReplyTime = DateTime.Now; //发布时间
                rep.Content = content; //内容
                // Anonymous visitors may reply; they are stored with user id 0 and the name 匿名.
                if (UserState == null || UserState.User == null)
                {
                    rep.ReplyUserId = 0;
                    rep.ReplyUserName = "匿名";
                }
                else
                {
                    rep.ReplyUserId = UserState.User.UserId; //发布人
                    rep.ReplyUserName = UserState.User.RealName; //发布人用户名
                }

                using (EntityHrContainer db = new EntityHrContainer())
                {
                    db.ResReply.Add(rep);
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                result = OperateResultExtend.ToOperateResult(ex);
            }

            return Json(result);
        }

        // GET: KJS/GetNewsReply
        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult GetNewsReply()
        {
            using (EntityHrContainer db = new EntityHrContainer())
            {
                #region
                // A missing Newid leaves ID at 0, which matches replies stored with ReplyCodeId 0.
                string IntId = Request.Form["Newid"];
                int ID = 0;
                if (!string.IsNullOrEmpty(IntId))
                {
                    ID = Convert.ToInt32(IntId);
                }

                var reply = db.ResReply.Where(w => w.ReplyCode == ResplyType.ywzx.ToString() && w.ReplyCodeId == ID).ToList();
                if (reply != null)
                {
                    // Orders the replies by ReplyId.
                    reply = reply.OrderBy(w => w.ReplyId).ToList();
                    foreach (var item in reply)
                    {
                        // Accusation is overwritten in memory with the poster's photo URL for the
                        // JSON output. SaveChanges is never called, so the database value stays
                        // unchanged.
                        item.Accusation = HomeBiz.PhotoUrl(item.ReplyUserId, "男");   
                    }
                }
              

                // ToList has already materialised the replies, so they are plain objects when the
                // context is disposed at the end of the using.
                return Json(reply);

                #endregion
            }
        }



        #endregion


        // GET: KJS/SoftwareServices
        [UserRight(CheckRight = false)]
        public ActionResult SoftwareServices()
        {
            return View();
        }

        [UserRight(CheckRight = false)]
        public ActionResult ServicesChild(int? id)
        {


            // A missing id or id 0 goes to the error page before any lookup.
            if (id == null || id == 0)
            {
                return RedirectToAction("SysError", "YaErrInfo");
            }
            else
            {
                var model = calrivan.model.cms.SoftWareBiz.GetSoftWareById(Convert.ToInt32(id));

                // The body is read from a separate .shtml file named by SoftId under
                // FileData\soft\NewPath. For example, NewPath "a" and SoftId 12 give
                // ...\FileData\soft\a\12.shtml.
                string path = System.Web.HttpRuntime.AppDomainAppPath + "\\FileData\\soft\\" + model.NewPath + "\\" + model.SoftId + ".shtml";
                model.Content = FileOperate.ReadFile(path);

                // Picurl is stored as a bare file name and is rewritten here into a site-relative
                // URL under the attach folder.
                model.Picurl = "/FileData/soft/" + model.NewPath + "/attach/" + model.Picurl;
                return View(model);
            }



        }

        // GET: KJS/Recruitment
        [UserRight(CheckRight = false)]
        public ActionResult Recruitment()
        {
            return View();
        }
        /// <summary>
        /// 登录
        /// </summary>
        /// <returns></returns>
        // GET: KJS/Login

        [UserRight(CheckRight = false)]
        public ActionResult Login()
        {
            return View();
        }

        // GET: KJS/Loging
        //用户登陆
        [HttpPost]
        [UserRight(CheckRight = false)]
        public JsonResult Loging()
        {
            // The address saved by the last page that set Referrer_url, or the home page when no
            // page set one.
            string Referrer_url = string.Empty;
            if (Session["Referrer_url"] != null)
            {
                Referrer_url = Session["Referrer_url"].ToString();
            }
            else
            {
                Referrer_url = "/KJS/Index";
            }

            var result = new OperateResult();

            string loginName = Request.Form["name"];
            string pwd = Request.Form["password"];


            // ResultObject is then overwritten with the return address whether or not login
            // succeeded, so the client reads the redirect target from the same response.
            result = UserLogin.Login("__hg_enterprise_code__", loginName, pwd);

            result.ResultObject = Referrer_url;

            return Json(result);
        }

        /// <summary>
        /// QQ登陆
        /// </summary>
        /// <returns></returns>
        // GET: KJS/QQLoging
        [HttpPost]
        [UserRight(CheckRight = false)]
        public JsonResult QQLoging(QQUserInfo UserInfo)
        {
            var result = new OperateResult();



            // Same flow as Loging, but for a QQ user profile bound from the request.
            result = UserLogin.QQLogin("__hg_enterprise_code__", UserInfo);
            string Referrer_url = string.Empty;
            if (Session["Referrer_url"] != null)
            {
                Referrer_url = Session["Referrer_url"].ToString();
            }
            else
            {
                Referrer_url = "/KJS/Index";
            }
            result.ResultObject = Referrer_url;


            return Json(result);
        }





        [UserRight(CheckRight = false)]
        [HttpGet]
        public ActionResult Register()
        {
            // A new 5-character code is stored for this session each time the form is shown. Image
            // draws it and ToRegister checks it.
            string result = StringHelper.CreateRandomCode(5);
            Session["RegisterCode"] = result;
            return View();
        }

        /// <summary>
        /// 得到验证码图片（画出 Session["RegisterCode"] 中的验证码）
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public FileResult Image()
        {
            // Convert.ToString of a missing session value gives "", so an image is still produced
            // before any code exists.
            byte[] result = StringHelper.CreateImage(Convert.ToString(Session["RegisterCode"]));
            return new FileContentResult(result, "image/jpeg");
        }

        /// <summary>
        /// 换一个验证码(ajax)，验证码存入 Session["RegisterCode"]，不交给页面
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public JsonResult GetCode()
        {
            // Only the session value changes. The client must reload Image to show the new code.
            string result = StringHelper.CreateRandomCode(5);
            Session["RegisterCode"] = result;
            return Json(new OperateResult());
        }


        [HttpPost]
        [UserRight(CheckRight = false)]
        public JsonResult ToRegister()
        {
            var result = new OperateResult();

            var model = new HgUser();
            model.LoginName = Request.Form["user"];
            model.Email = Request.Form["email"];
            model.Mobile = Request.Form["phone"];
            model.Password = Request.Form["password"];

            // Login name and password are required; email and phone are passed through unchecked.
            if (string.IsNullOrEmpty(model.LoginName) || string.IsNullOrEmpty(model.Password))
            {

                result.HasError = true;
                result.Message = "数据丢失，请重新刷新注册！";
                return Json(result);
            }
            // The code is removed before comparing, so each code works for one attempt only. After
            // a wrong guess the client must call GetCode before retrying. The comparison ignores
            // case.
            object registerCode = Session["RegisterCode"];
            Session.Remove("RegisterCode");
            if (registerCode == null || !registerCode.ToString().Equals(Request.Form["code"], StringComparison.OrdinalIgnoreCase))
            {
                result.HasError = true;
                result.Message = "验证码错误！";
                return Json(result);
            }

            // New self-registered accounts get department 0, no admin flag, and creator id 1.
            model.DeptId = 0;

            model.IsAdmin = false;
            model.CreateId = 1;


            result = EnterpriseLogin.RegUserObject(model);
            return Json(result);
        }

        // GET: KJS/CheckUser
        public JsonResult CheckUser()
        {
            var result = new OperateResult();
            string user = Request.Form["user"];

            // HasError is set when the name is missing or already taken; an available name returns
            // a plain success.
            if (string.IsNullOrEmpty(user))
            {
                result.HasError = true;
                result.Message = "数据丢失，请重新刷新注册！";
                return Json(result);
            }

            bool isExists = EnterpriseLogin.CheckUser(user);
            if (isExists)
            {
                result.HasError = true;
                result.Message = "用户名已存在！";
            }

            return Json(result);
        }


        [UserRight(CheckRight = false)]
        public ActionResult Logout()
        {
            EnterpriseLogin.Logout();

            return Redirect(WebSite.ApplicationPath + "/KJS/index");
        }

        #region 忘记密码

        // GET: KJS/UpPassword
        [UserRight(CheckRight = false)]
        public ActionResult UpPassword()
        {
            return View();
        }


        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult YanZhengUser()
        {
            var result = new OperateResult();
            string user = Request.Form["user"];
            string email = Request.Form["email"];

            // The result of the user and email check is returned as is.
            result = UserBiz.YanZhengUser(user, email);


            return Json(result);
        }

        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult CheckUserLogin()
        {
            var result = new OperateResult();


            // HasError is set only when UserState itself is null.
            if (UserState == null)
            {
                result.HasError = true;
            }


            return Json(result);
        }

        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult GetSecurityCode(string LoginName, string EMail)
        {
            var result = new OperateResult();

            if (string.IsNullOrEmpty(LoginName) || string.IsNullOrEmpty(EMail))
            {
                result.HasError = true;
                result.Message = "数据丢失，请重新操作！";
            }
            else
            {
                // A code is generated and mailed only when the login name and email pair passes
                // YanZhengUser.
                result = UserBiz.YanZhengUser(LoginName, EMail);
                if (!result.HasError)
                {
                    string str = "";
                    using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
                    {
                        // Each random byte modulo 10 gives one digit, for six digits in total.
                        // Bytes 37 and 250 give "7" then "0". Leading zeros are possible, so the
                        // code is handled as a string throughout.
                        byte[] buffer = new byte[1];
                        for (int i = 0; i < 6; i++)
                        {
                            rng.GetBytes(buffer);
                            str += buffer[0] % 10;
                        }
                    }

                    string body = "尊敬的用户:" + LoginName + ":跨境商学院系统发送的验证码是：" + str + "；该验证码有效时间为 5 分钟，请注意自己的帐号安全，避免非本人操作！！";
                    // result now holds the mail outcome. The cookie below is written even if
                    // sending failed.
                    result = EmailHelper.SendMail(EmailSetting.ServerName, EmailSetting.EmailSender, EmailSetting.DisplayName, EMail.Trim(), LoginName, "跨境商学院--获取验证码", body, EmailSetting.AccountName, EmailSetting.AccountPwd, EmailSetting.IsEnableSSL);


                    // The code expires five minutes from now. The same instant goes into the
                    // payload and into the cookie's expiry.
                    DateTime dtTemp = DateTime.Now.Add(new TimeSpan(0, 0, 5, 0));

                    // The login name, expiry and code are kept only in this encrypted cookie
                    // payload, not on the server.
                    var Temp = new JObject();
                    Temp.Add(new JProperty("LoginName", LoginName));
                    Temp.Add(new JProperty("Time", dtTemp));
                    Temp.Add(new JProperty("Code", str));

                    string REStr = Encryption.Encrypt(Temp.ToString());
                    // An existing cookie is reused and its value replaced, so only the latest code
                    // is valid.
                    HttpCookie yanZhengCode = WebSite.CurrentHttpContext.Request.Cookies["YanZhengCode"];
                    if (yanZhengCode != null)
                    {
                        yanZhengCode.Value = REStr;


                    }
                    else
                    {
                        yanZhengCode = new HttpCookie("YanZhengCode", REStr);

                    }
                    // The browser drops the cookie at expiry. UpdatePassword and SubmitPassword
                    // also compare the stored Time against the current time.
                    yanZhengCode.Expires = dtTemp;
                    WebSite.CurrentHttpContext.Response.AppendCookie(yanZhengCode);



                }
            }


            return Json(result);
        }

        [HttpPost]
        [UserRight(CheckRight = false)]
        public JsonResult UpdatePassword()
        {
            var result = new OperateResult();
            string user = Request.Form["user"];
            string email = Request.Form["email"];

            string code = Request.Form["code"];

            HttpCookie yanZhengCode = WebSite.CurrentHttpContext.Request.Cookies["YanZhengCode"];

            if (yanZhengCode != null)
            {
                // The cookie value is decrypted back into the JSON written by GetSecurityCode.
                string jsone = calrivan.tools.Encryption.Decrypt(yanZhengCode.Value);


                dynamic Temp = JsonConvert.DeserializeObject(jsone);

                // Login name and code must match exactly, case included. Only a match that is also
                // unexpired leaves HasError false.
                if (Temp["LoginName"].ToString() == user && Temp["Code"].ToString() == code)
                {
                    if (Convert.ToDateTime(Temp["Time"].ToString()) <= DateTime.Now)
                    {

                        result.HasError = true;
                        result.Message = "验证码失效，请重新获取！";
                    }

                }
                else
                {
                    result.HasError = true;
                    result.Message = "验证码错误！";
                }
            }
            else
            {
                // A missing cookie means the code was never requested in this browser or its
                // expiry has passed.
                result.HasError = true;
                result.Message = "验证码过期，请重新获取！";
            }


            return Json(result);
        }


        [HttpPost]
        [UserRight(CheckRight = false)]
        public JsonResult SubmitPassword()
        {
            var result = new OperateResult();
            string password = Request.Form["password"];

            if (string.IsNullOrEmpty(password))
            {
                result.HasError = true;
                result.Message = "密码丢失，请重新提交";
                return Json(result);
            }

            HttpCookie yanZhengCode = WebSite.CurrentHttpContext.Request.Cookies["YanZhengCode"];
            if (yanZhengCode != null)
            {
                string jsone = calrivan.tools.Encryption.Decrypt(yanZhengCode.Value);


                dynamic Temp = JsonConvert.DeserializeObject(jsone);

                // Only the expiry is checked here. The account changed is the LoginName stored in
                // the cookie, not a form value.
                if (Convert.ToDateTime(Temp["Time"].ToString()) > DateTime.Now)
                {

                    // The new password is trimmed before it is stored.
                    result = UserBiz.ChangeUserPassword(Temp["LoginName"].ToString(), password.Trim());
                }
                else
                {
                    result.HasError = true;
                    result.Message = "操作时间过长，请重新操作！";
                }

            }
            else
            {
                result.HasError = true;
                result.Message = "操作时间过长，请重新操作！";
            }

            return Json(result);
        }



        #endregion


        #region 课程操作


        // GET: KJS/Lesson/Id
        [UserRight(CheckRight = false)]
        public ActionResult Lesson(long? id = 0, int opens = 0, int pageIndex = 1, int pageSize = 10)
        {

            // With the default id 0 the view gets an empty ProTrainViewEntity.
            if (id != 0)
            {


                Session["Referrer_url"] = "/KJS/Lesson/" + id;

                // opens == 1 is passed as a flag to the lookup.
                ProTrainViewEntity protrain = ProTrainBiz.GetProTrainLessonByProTrainId(id.Value, opens == 1, false);
                if (protrain != null)
                {
                    // Reviews (kccp) for the course's TrainId, paged by pageIndex and pageSize.
                    ViewBag.CourseList = ResReplyBiz.GetCourseList(ResplyType.kccp.ToString(), protrain.TrainId, pageIndex, pageSize);
                    // Ajax paging of reviews returns only the comment partial.
                    if (Request.IsAjaxRequest())
                    {
                        return PartialView("_CourseCommentPost", ViewBag.CourseList);
                    }
                    else
                    {
                        return View(protrain);
                    }


                }

                else
                {
                    return RedirectToAction("SysError", "YaErrInfo");

                }
            }
            else
                return View(new ProTrainViewEntity());
        }

        // GET: KJS/LessonDetail/Id
        public ActionResult LessonDetail(string TypeCode, long? id = 0, int opens = 0, int pageIndex = 1, int pageSize = 10)
        {
            // Anonymous visitors with opens 0 get a return address without the query; everyone
            // else keeps ?opens= so login returns to the same mode.
            if (UserState == null && opens == 0)
            {
                Session["Referrer_url"] = "/KJS/LessonDetail/" + id;
            }
            else
            {
                //opens为0时表示打开左侧的课程列表，为1时表示自由播放

                Session["Referrer_url"] = "/KJS/LessonDetail/" + id + "?opens=" + opens;
            }

            if (id != 0)
            {
                ViewBag.opens = opens;
                ProTrainViewEntity lesson = ProTrainBiz.GetProTrainLessonByProItemId(id.Value, opens == 1, true);


                if (lesson == null)
                {
                    return RedirectToAction("SysError", "YaErrInfo");
                }



                // The lesson body is read from UploadFiles\{enterprise
                // code}\RsLesson\{LessonId}.shtml.
                string path = System.Web.HttpRuntime.AppDomainAppPath + "UploadFiles\\" + WebSite.CurrentEnterpriseCode + "\\RsLesson\\" + lesson.LessonId + ".shtml";

                ViewBag.Content = FileOperate.ReadFile(path);

                List<HgNote> listnote = null;
                // Study tracking and notes are set up only when opens is not 1; otherwise listnote
                // stays null.
                if (opens != 1)
                {
                    // For anonymous visitors this returns an empty success without calling
                    // ProTrainGradeBiz.
                    OperateResult initResult = StartStudyInit(lesson.TrainId, lesson.LessonId, lesson.Integral);


                    long TrainGradeId = 0;

                    if (!initResult.HasError)
                    {

                        TrainGradeId = Convert.ToInt64(initResult.GetValue("TrainGradeId"));

                    }
                    // The view receives 0 when initialisation failed.
                    ViewBag.protrainGradeid = TrainGradeId;

                    listnote = ProTrainDetailBiz.GetNoteList((int)lesson.LessonId, UserState);

                    //这个循环是处理时间无法显示的BUG
                    foreach (var item in listnote)
                    {
                        // PlayTime holds seconds as text and is reformatted as hh:mm:ss. For
                        // example, "3725.4" rounds to 3725, giving m 62 and ss 5, then h 1 and m
                        // 2, so "01:02:05".
                        if (string.IsNullOrEmpty(item.PlayTime) == false)
                        {
                            int h = 0, m = 0;
                            int ss = int.Parse(Math.Round(Convert.ToDouble(item.PlayTime)).ToString());


                            if (ss > 60)
                            {
                                m = Convert.ToInt32(ss / 60);
                                ss = Convert.ToInt32(ss % 60);
                                if (m > 60)
                                {
                                    h = Convert.ToInt32(m / 60);
                                    m = Convert.ToInt32(m % 60);
                                }

                            }
                            item.PlayTime = zero(h) + ":" + zero(m) + ":" + zero(ss);
                        }
                        else
                            item.PlayTime = "0";
                    }



                }

                // The browse count is incremented on every call with a found lesson, in either
                // mode.
                KJSBiz.UpDateBrowserCount((int)lesson.LessonId);

                ViewBag.listnote = listnote;

                if (lesson != null)
                {
                    // With opens 0 the history record and comments are tied to the whole course
                    // (TrainId). Otherwise they are tied to the lesson, except the zjdy questions,
                    // which still use TrainId.
                    if (opens == 0)    //Iframe架构效果，第一次操作左侧树时的操作
                    {
                        var pro = ProTrainBiz.GetProTrainById(lesson.TrainId);
                        if (pro != null)
                        {
                            //添加浏览记录
                            ProHistoryRecordBiz.AddHistoryRecord(pro.TrainName, EnumResType.kcfw.ToString(), (int)pro.TrainId, UserState);
                        }

                        ViewBag.CourseList = ResReplyBiz.GetCourseList(ResplyType.kccp.ToString(), lesson.TrainId, pageIndex, pageSize);
                        ViewBag.QuestionList = ResReplyBiz.GetCourseList(ResplyType.wdpt.ToString(), lesson.TrainId, pageIndex, pageSize);

                        //分析类型并转换页面
                        if (TypeCode == ResplyType.kccp.ToString() || TypeCode == null)
                        {
                            if (Request.IsAjaxRequest())
                            {
                                return PartialView("_CourseCommentPost", ViewBag.CourseList);
                            }
                        }
                        else
                        {
                            if (Request.IsAjaxRequest())
                            {
                                return PartialView("_CourseCommentPost", ViewBag.QuestionList);
                            }
                        }
                    }
                    else
                    {
                        //添加浏览记录
                        ProHistoryRecordBiz.AddHistoryRecord(lesson.LessonName, EnumResType.kczj.ToString(), (int)lesson.LessonId, UserState);

                        // Lesson-level comments (zjpl) are keyed by LessonId.
                        ViewBag.CourseList = ResReplyBiz.GetCourseList(ResplyType.zjpl.ToString(), lesson.LessonId, pageIndex, pageSize);
                        ViewBag.QuestionList = ResReplyBiz.GetCourseList(ResplyType.zjdy.ToString(), lesson.TrainId, pageIndex, pageSize);

                        if (TypeCode == ResplyType.zjpl.ToString() || TypeCode == null)
                        {
                            if (Request.IsAjaxRequest())
                            {
                                return PartialView("_CourseCommentPost", ViewBag.CourseList);
                            }
                        }
                        else
                        {
                            if (Request.IsAjaxRequest())
                            {
                                return PartialView("_CourseCommentPost", ViewBag.QuestionList);
                            }
                        }

                    }

                }

                // Non-ajax requests always get the full page, with both lists in ViewBag.
                return View(lesson);


            }
            else
                return View();
        }


        //添加课程公共勇于右侧IFrme刷新不走启动学习进度

        // GET: /KJS/AddHistoryRecordoutUrl/Id
        public OperateResult AddHistoryRecordoutUrl(long? id = 0, int opens = 0)
        {
            var result = new OperateResult();
            // Records the same browse history as LessonDetail, without study initialisation or
            // count updates.
            ProTrainViewEntity lesson = ProTrainBiz.GetProTrainLessonByProItemId(id.Value, opens == 1, true);
            if (lesson != null)
            {
                if (opens == 0)    //Iframe架构效果，第一次操作左侧树时的操作
                {
                    var pro = ProTrainBiz.GetProTrainById(lesson.TrainId);
                    if (pro != null)
                    {
                        //添加浏览记录
                        result = ProHistoryRecordBiz.AddHistoryRecord(pro.TrainName, EnumResType.kcfw.ToString(), (int)pro.TrainId, UserState);
                    }

                }
                else
                {
                    //添加浏览记录
                    result = ProHistoryRecordBiz.AddHistoryRecord(lesson.LessonName, EnumResType.kczj.ToString(), (int)lesson.LessonId, UserState);

                }

            }

            return result;
        }


        public string zero(int i)
        {
            // Pads to two digits: 5 gives "05", and 12 stays "12".
            return (i < 10) ? ("0" + i) : i.ToString();
        }




        public OperateResult StartStudyInit(long TrainId = 0, long LessonId = 0, decimal earnIntegral = 0)
        {
            OperateResult result = new OperateResult();
            // Anonymous callers get a default success result that carries no TrainGradeId.
            if (UserState != null)
            {
                //提交数据    //修改课程状态

                result = ProTrainGradeBiz.InitProTrainGrade(new ProTrainGrade()
                {
                    TrainId = TrainId,
                    LessonId = LessonId,
                    BeginTime = DateTime.Now,
                    EarnIntegral = earnIntegral,
                    CreateTime = DateTime.Now,

                }, UserState);


            }

            return result;
        }

        //更新学习时长    //修改课程状态

        #region 课程评论


        // GET: KJS/UpdateStudyHour/Id
        [UserRight(CheckRight = false)]
        [HttpPost]
        public ActionResult UpdateStudyHour(ProTrainGradeDetail detail, long? StatusCode = 0)
        {

            // StatusCode defaults to 0 and is passed on with the bound detail and the current
            // UserState.
            return Json(ProTrainDetailBiz.OpeateProTrainGradeDetail(detail, StatusCode.Value, UserState));


        }

        // GET: KJS/CommentReply/Id   //评论
        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult CommentReply(string content, int TrainId, string TypeCode)
        {
            // The returned comment object is serialised directly as the response.
            var comment = ResReplyBiz.CommentContent(content, TrainId, TypeCode, UserState);
            return Json(comment);
        }

        #endregion

        #region 线上问答

        // GET: KJS/QA
        [UserRight(CheckRight = false)]
        public ActionResult QA(int pageIndex = 1, int pagesize = 10)
        {
            ViewBag.SysSettings = SysSettingBiz.GetSysSettingByGroup("EbcForum", null);


            // Request["id"] searches the query string, form, cookies and server variables in turn.
            string id = Request["id"];
            string myOrder = GetRequestFormValue("MyOrder");
            string centent = GetRequestFormValue("centent");
            string LabelCode = GetRequestFormValue("LabelCode");


            // The hot list uses fixed arguments: id "0", ordered by "look", first 10.
            ViewBag.HotForum = ResForumBiz.GetForumList(UserState, "0", "", "look", "", 1, 10);


            var data = ResForumBiz.GetForumList(UserState, id, LabelCode, myOrder, centent, pageIndex, pagesize);

            // Ajax paging returns only the list partial and leaves Referrer_url unchanged.
            if (Request.IsAjaxRequest())
            {
                return PartialView("_forumList", data);
            }
            else
                Session["Referrer_url"] = "/KJS/QA";

            return View(data);

        }


        /// <summary>
        /// 判段用户时实有登录
        /// </summary>
        /// <returns></returns>
        private OperateResult UserIsLoad()
        {
            // The shared login check for the forum and favourite actions. Callers continue only
            // when HasError is false.
            OperateResult result = new OperateResult();

            if (UserState == null || UserState.User == null)
            {
                result.HasError = true;
                result.Message = "未登录，请登录!";

            }

            return result;
        }

        // GET: KJS/LookForum/Id
        [UserRight(CheckRight = false)]
        public ActionResult LookForum(int pageIndex = 1, int pageSite = 10)
        {
            ResForum forum = new ResForum();
            string id = Request.QueryString["id"];

            // On POST, a form id replaces the query string id.
            if (Request.HttpMethod == "POST")      //如果是POST方式的提交
            {
                id = Request.Form["id"];
            }

            if (!string.IsNullOrEmpty(id))
            {

                // Each view, including ajax page changes, increments the look count and returns
                // the forum; null leads to the error page.
                forum = ResForumBiz.UpForumLookCount(Convert.ToInt32(id));




                #region


                if (forum != null)
                {
                    ViewBag.ID = forum.ForumId;
                    ViewBag.PostId = forum.PostId;
                    ViewBag.replyCount = forum.ReplyCount;
                    ViewBag.ForumList = ResForumBiz.GetResReplyPageList(forum.ForumId, pageIndex, pageSite);


                    if (Request.IsAjaxRequest())
                    {
                        return PartialView("_lookForumList", ViewBag.ForumList);
                    }
                }
                else
                {
                    return RedirectToAction("SysError", "YaErrInfo");
                }
                #endregion
            }
            else
            {
                return RedirectToAction("SysError", "YaErrInfo");
            }

            Session["Referrer_url"] = "/KJS/LookForum?id=" + id;
            return View(forum);
        }


        // GET: KJS/AddReport/Id
        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult AddReport()
        {
            OperateResult result = new OperateResult();
            string id = Request.Form["id"];
            string typeCode = Request.Form["typeCode"];
            string centent = Request.Form["centent"];

            // id and typeCode are checked before login, so missing data reports that message even
            // to anonymous users.
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(typeCode))
            {
                result.HasError = true;
                result.Message = "数据丢失，请刷新页面重新操作！谢谢支持！";

            }
            else
            {

                result = UserIsLoad();


                if (!result.HasError)
                {


                    result = ResForumBiz.AddReport(typeCode, Convert.ToInt32(id), centent);

                }

            }

            return Json(result);
        }

        // GET: KJS/GetGoogReply/Id
        [HttpPost]
        [UserRight(CheckRight = false)]
        public JsonResult GetGoogReply()
        {
            OperateResult result = new OperateResult();

            string replyId = Request.Form["replyId"];
            string forumId = Request.Form["forumId"];

            result = UserIsLoad();

            if (!result.HasError)
            {

                // Convert.ToInt32 on a missing form value returns 0.
                result = ResReplyBiz.SetGoodReply(Convert.ToInt32(forumId), Convert.ToInt32(replyId));

            }


            return Json(result);
        }


        // GET: KJS/PostForumSubject/Id
        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult PostForumSubject()
        {

            OperateResult result = new OperateResult();

            result = UserIsLoad();


            if (!result.HasError)
            {



                string ID = Request.Form["ID"];
                string Content = Request.Form["Content"];

                if (string.IsNullOrEmpty(Content))
                {
                    result.HasError = true;
                    result.Message = "内容必填哦！";
                    return Json(result);
                }


                var reply = new ResReply();
                // The reply code is the name of the enum's zero-valued member.
                reply.ReplyCode = default(ResplyType).ToString(); //资源类型代码（Program系列，Lesson系列，Forum系列）
                // A missing ID converts to 0.
                reply.ReplyCodeId = Convert.ToInt32(ID); //对应编码ID
                reply.Content = Content; //内容
                reply.ReplyUserId = UserState.User.UserId; //发布人
                reply.ReplyUserName = UserState.User.RealName; //发布人用户名
                reply.ReplyIp = WebSite.GetIp; //IP地址
                reply.ReplyTime = DateTime.Now; //发布时间


                // The try/finally disposes the context just as a using block would.
                EntityHrContainer db = new EntityHrContainer();

                try
                {
                    db.ResReply.Add(reply);

                    ResForumBiz.UpForumReplyCount(reply.ReplyCodeId);

                    db.SaveChanges();
                }
                finally
                {

                    if (db != null)
                        ((IDisposable)db).Dispose();
                }



                // The client receives the reply entity itself rather than an OperateResult.
                return Json(reply);
            }
            else
                return Json(result);


        }

        #endregion

        #region 课程中心相关服务

        // GET: KJS/AddFavorite/Id
        public JsonResult AddFavorite()
        {
            OperateResult result = new OperateResult();
            int count = 0;

            result = UserIsLoad();


            if (!result.HasError)
            {





                string ID = Request.Form["ID"];
                string EnumResType = Request.Form["EnumResType"];

                // The || chain short-circuits, so an empty ID never reaches Convert.ToInt32; a
                // non-numeric ID still throws.
                if (string.IsNullOrEmpty(ID)
                    || Convert.ToInt32(ID) <= 0
                    || string.IsNullOrEmpty(EnumResType)
                   )
                {
                    result.HasError = true;
                    result.Message = "重要参数丢失，请重新操作";
                    return Json(result);
                }

                count = ResFavoriteBiz.AddResFavorite(new ResFavorite()
                {
                    FavoriteTime = DateTime.Now,
                    FavoriteState = true,
                    FavoriteUserId = UserState.User.UserId,
                    RelatId = Convert.ToInt32(ID),
                    FavoriteType = EnumResType,
                });

                // The count returned by AddResFavorite is passed back to the client under the key
                // "count".
                result.PutValue("count", count);



            }


            return Json(result);
        }

        // GET: KJS/AddZen/Id
        public JsonResult AddZen()
        {

            var result = new OperateResult();

            string ID = Request.Form["ID"];
            string EnumResType = Request.Form["EnumResType"];
            if (string.IsNullOrEmpty(ID)
                || Convert.ToInt32(ID) <= 0
                || string.IsNullOrEmpty(EnumResType))
            {
                result.HasError = true;
                result.Message = "重要参数丢失，请重新操作";
                return Json(result);
            }

            var zen = new ResLike();
            zen.LikeTime = DateTime.Now;
            zen.LikeState = true;
            zen.RelatId = Convert.ToInt32(ID);
            zen.LikeType = EnumResType;

            int userId = 0;

            // Likes are accepted without login and are stored with user id 0.
            if (UserState != null && UserState.User != null)
            {
                userId = UserState.User.UserId;
            }

            zen.LikeUserId = userId;
            // The response carries only the like count below, not AddLike's result.
            result = ResLikeBiz.AddLike(zen);

            //返回赞的数值
            int count = ResLikeBiz.GetLikeCount(zen.RelatId, zen.LikeType);



            return Json(count);
        }

        #endregion

        #region 师资详情
        /// <summary>
        /// 师资详情页
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        // GET: KJS/TeacherDetail/Id
        [UserRight(CheckRight = false)]
        public ActionResult TeacherDetail(long? id = 0)
        {

            // Only the explicit 0 is rejected here; an unknown lecturer is caught after the
            // lookup.
            if (id == 0)
            {
                return RedirectToAction("SysError", "YaErrInfo");
            }


            // The lecturer's lessons are loaded before the lecturer is confirmed to exist.
            ViewBag.LessonList = ResLessonBiz.GetResLessonByLectuerId(id.Value);

            ResLectuer lectuer = ResLectuerBiz.GetResLectuerById(id.Value);
            if (lectuer == null)
            {
                return RedirectToAction("SysError", "YaErrInfo");
            }

            return View(lectuer);


        }
        #endregion


        #endregion



    }
}
