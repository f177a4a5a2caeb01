/*
 * Receives uploaded files over HTTP, writes them to disk and answers with JSON. Most actions
 * follow the same path. They read the posted file and form fields, map a target folder and confine
 * it to ~/UploadFiles/ through IsInUploadRoot. They then pick a stored name, refuse extensions
 * listed in ScriptExtensions, and save. UploadMultipleFile also takes a record id from the folder
 * text and passes comma-joined name lists, kept in Session, to ResLessonBiz. UploadEditor and the
 * image actions check extensions against allow-lists instead, and UploadOperateController repeats
 * the office-file save using the two static checks.
 */
using calrivan.entity.cms;
using calrivan.tools;
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using System.Drawing.Imaging;
using calrivan.entity.framework;
using System.Drawing;
using calrivan.entity.hr;
using calrivan.model.hr;
using calrivan.model.framework;

namespace calrivan.ui.framework.Controllers.shared
{
    public class UploadController : calrivan.model.framework.BaseController
    {
        /// <summary>
        /// Assigned only by UploadEditor from WebSite.CurrentHttpContext, and read only within that
        /// action.
        /// </summary>
        HttpContext context = null;

        /// <summary>
        /// 上传图片预览
        /// </summary>
        /// <param name="fileData">上传文件对象</param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public JsonResult UploadFile(HttpPostedFileBase fileData)
        {
            // The result carries HasError, Message and values added with PutValue. Any exception
            // is turned into a result by ToOperateResult, so the caller always gets JSON back.
            OperateResult result = new OperateResult();
            try
            {
                if (fileData == null || fileData.ContentLength < 1)
                {
                    result.HasError = true;
                    result.Message = "未发现上传的文件";
                    return Json(result);
                }

                // These settings come from the raw form collection of HttpContext.Current rather
                // than from action parameters.
                string targetFolder = System.Web.HttpContext.Current.Request.Form["targetFolder"];//目标物理文件夹
                string isRename = System.Web.HttpContext.Current.Request.Form["isRename"];//是否重命名
                string newFilename = System.Web.HttpContext.Current.Request.Form["newFilename"];//新文件名【不包含扩展名】
                if (string.IsNullOrWhiteSpace(targetFolder)) targetFolder = "~/UploadFiles/";//默认为UploadFiles目录
                // The virtual folder is mapped to a physical path before the root check, so a
                // value like "~/UploadFiles/../bin" resolves outside the root and is refused.
                string targetDir = Server.MapPath(targetFolder);
                if (!IsInUploadRoot(Server, targetDir))
                {
                    result.HasError = true;
                    result.Message = "目标路径不正确";
                    return Json(result);
                }
                FileOperate.CreateDirectory(targetDir);
                string OldFilename = fileData.FileName;
                string extName = Path.GetExtension(OldFilename);//后缀名 后缀名 .mp4

                string Newname = "";
                // Only the literal "false", in any letter case, keeps the client's file name; a
                // missing value, "true" or any other text leads to renaming.
                if (isRename != null && isRename.ToLower() == "false")
                {
                    Newname = OldFilename;
                }
                else
                {
                    // The GUID's 32-bit hash is turned into text, and a leading minus sign is
                    // trimmed. For example, a hash of -12345 with ".mp4" gives "12345.mp4".
                    Newname = Guid.NewGuid().GetHashCode().ToString().TrimStart('-') + extName;
                    if (!string.IsNullOrEmpty(newFilename))
                    {
                        // A caller-supplied base name replaces the generated one, but the
                        // extension is still taken from the original upload name.
                        Newname = newFilename.ToString().TrimStart('-') + extName;
                    }
                }

                string contentType = fileData.ContentType;
                int totalLen = fileData.ContentLength;
                // GetFileName drops any directory part, so "a/b/x.jpg" becomes "x.jpg" and the
                // save stays inside targetDir.
                Newname = Path.GetFileName(Newname);
                // The extension check runs on the final name because that is the name written to
                // disk.
                if (IsScriptFile(Newname))
                {
                    result.HasError = true;
                    result.Message = "不允许上传该类型的文件";
                    return Json(result);
                }
                fileData.SaveAs(Path.Combine(targetDir, Newname));
                // The client gets the stored name, the original name and the extension, so it can
                // refer to the file later.
                result.PutValue("FileName", Newname);

                result.PutValue("oldName", OldFilename);
                result.PutValue("extName", extName);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return Json(result);
        }

        /// <summary>
        /// 上传多个课件文件
        /// </summary>
        /// <param name="fileData"></param>
        /// <returns></returns>
         [UserRight(CheckRight = false)]
        public JsonResult UploadMultipleFile(HttpPostedFileBase fileData)
        {
             OperateResult result = new OperateResult();
             try
             {
                 if (fileData == null || fileData.ContentLength < 1)
                 {
                     result.HasError = true;
                     result.Message = "未发现上传的文件";
                     return Json(result);
                 }

                 // Both values are URL-decoded, and the folder keeps only the text from the first
                 // '~' on. For example, "x~/UploadFiles/L\42" becomes "~/UploadFiles/L\42". With
                 // no '~', IndexOf returns -1 and Substring throws, which ends in the catch.
                 string targetFolder = HttpUtility.UrlDecode(HttpContext.Request.Form["folder"]);//目标物理文件夹
                 string TargetFilename = HttpUtility.UrlDecode(HttpContext.Request.Form["Filename"]);
                 targetFolder = targetFolder.Substring(targetFolder.IndexOf('~'), targetFolder.Length - targetFolder.IndexOf('~'));
                 string isRename = HttpContext.Request.Form["isRename"];//是否重命名
                 string newFilename = HttpContext.Request.Form["newFilename"];//新文件名【不包含扩展名】
                 if (string.IsNullOrWhiteSpace(targetFolder)) targetFolder = "~/UploadFiles/";//默认为UploadFiles目录
                 string targetDir = Server.MapPath(targetFolder);
                 if (!IsInUploadRoot(Server, targetDir))
                 {
                     result.HasError = true;
                     result.Message = "目标路径不正确";
                     return Json(result);
                 }
                 FileOperate.CreateDirectory(targetDir);
                 string OldFilename = fileData.FileName;
                 string extName = Path.GetExtension(OldFilename);//后缀名 .mp4

                 
                 string Newname = string.Empty;
                 if (isRename != null && isRename.ToLower() == "false")
                 {
                     Newname = OldFilename;
                 }
                 else
                 {

                     Newname = Guid.NewGuid().GetHashCode().ToString().TrimStart('-') + extName;
                     if (!string.IsNullOrEmpty(newFilename))
                     {
                         Newname = newFilename.ToString().TrimStart('-') + extName;
                     }
                 }

                 //获取文件信息
                 #region 获取文件信息
                 string contentType = fileData.ContentType;
                 int totalLen = fileData.ContentLength;
                 #endregion

                 Newname = Path.GetFileName(Newname);
                 if (IsScriptFile(Newname))
                 {
                     result.HasError = true;
                     result.Message = "不允许上传该类型的文件";
                     return Json(result);
                 }
                 // Backslashes are swapped for the platform separator before saving.
                 fileData.SaveAs(Path.Combine(targetDir, Newname).Replace('\\', Path.DirectorySeparatorChar));//路径中的 \ 按本机的目录分隔符处理

                  #region 更新课件信息
                 // newName holds the posted Filename and oldName holds the stored name, each with
                 // a trailing comma, ready to be appended to the session lists.
                 var newName=TargetFilename+ ",";
                 var oldName = Newname + ",";
                 // The record id is the text after the last backslash of the folder. For
                 // "~/UploadFiles/Lesson\42", length 23 and last backslash at 20, the length is 23
                 // - 20 - 1 = 2 and Substring(21, 2) gives "42". With no backslash the whole
                 // folder is taken, and Convert.ToInt64 throws.
                 var sessionLength = targetFolder.Length - targetFolder.LastIndexOf('\\') - 1;
                 var idstring = targetFolder.Substring(targetFolder.LastIndexOf('\\') + 1, sessionLength);
                 var lesson = ResLessonBiz.GetResLessonById(Convert.ToInt64(idstring));
                 this.Session["id"] = idstring;
                 if (this.Session["id"].ToString() != idstring)
                 {
                     this.Session["OldFileName"] = null;
                     this.Session["NewFileName"] = null;
                 }
                 // Names the record already stores seed the lists only when both OldFileName and
                 // SourceUrl are non-empty; otherwise the lists start empty.
                 if (!string.IsNullOrEmpty(lesson.OldFileName)&&(!string.IsNullOrEmpty(lesson.SourceUrl)))
                 {

                     this.Session["OldFileName"] = lesson.OldFileName + ",";
                     this.Session["NewFileName"] = lesson.SourceUrl + ",";
                 }
                 else
                 {
                     this.Session["OldFileName"] = null;
                     this.Session["NewFileName"] = null;
                 }

                 // Concatenating a null session value yields an empty string. For example,
                 // "a.doc," + "b.doc," + "," gives "a.doc,b.doc,,".
                 this.Session["OldFileName"] = this.Session["OldFileName"] + newName + ",";
                 this.Session["NewFileName"] = this.Session["NewFileName"] + oldName + ",";
     
                 // TrimEnd strips every trailing comma, so "a.doc,b.doc,," is stored as
                 // "a.doc,b.doc". The JSON returned is the update's result, not the file details.
                 result = ResLessonBiz.UpFileUpdateResLesson(Convert.ToInt64(idstring), this.Session["OldFileName"].ToString().TrimEnd(','), this.Session["NewFileName"].ToString().TrimEnd(','));
                    #endregion
             }
             catch (Exception ex)
             {
                 result = ex.ToOperateResult();
             }
             return Json(result);
        }


        /// <summary>
        /// Success returns {error: 0, url}, and showError returns {error: 1, message}. Both are
        /// sent with a text/html content type.
        /// </summary>
        [UserRight(CheckRight = false)]
         [HttpPost]
         public ActionResult UploadEditor()
         {
             context = WebSite.CurrentHttpContext;
             // savePath is the virtual folder for disk writes, while saveUrl is the matching web
             // address put into the reply.
             String aspxUrl = WebSite.ApplicationPath;
             // 文件保存目录相对路径
             String savePath = "~/UploadFiles/";
             String saveUrl = aspxUrl + "/UploadFiles/";
             //定义允许上传的文件扩展名
             Hashtable extTable = new Hashtable();
             extTable.Add("image", "gif,jpg,jpeg,png,bmp");
             extTable.Add("flash", "swf,flv");
             extTable.Add("media", "swf,flv,mp3,wav,wma,wmv,mid,avi,mpg,asf,rm,rmvb");
             extTable.Add("file", "doc,docx,xls,xlsx,ppt,htm,html,txt,zip,rar,gz,bz2");

             //最大文件大小
             int maxSize = 1000000;

             HttpPostedFile imgFile = context.Request.Files["imgFile"];
             if (imgFile == null)
             {
                 return showError("请选择文件。");
             }


             // The saveFilePath query value replaces both the disk folder and the URL prefix. It
             // still has to pass the root check below.
             string path1111 = context.Request.QueryString["saveFilePath"];
             if (!String.IsNullOrEmpty(path1111))
             {
                 savePath = path1111;
                 saveUrl = aspxUrl + "/" + path1111;
             }
             string dirPath = context.Server.MapPath(savePath);
             if (!IsInUploadRoot(Server, dirPath))
             {
                 return showError("上传目录不正确。");
             }
             if (!Directory.Exists(dirPath))
             {
                 FileOperate.CreateDirectory(dirPath);
             }


             // dir picks which extension list applies and defaults to "image"; keys not in
             // extTable are refused.
             String dirName = context.Request.QueryString["dir"];
             if (String.IsNullOrEmpty(dirName))
             {
                 dirName = "image";
             }
             if (!extTable.ContainsKey(dirName))
             {
                 return showError("文件类型名不正确。");
             }

             string fileName = imgFile.FileName;
             string fileExt = Path.GetExtension(fileName).ToLower();



             //检查文件大小
             if (imgFile.InputStream == null || imgFile.InputStream.Length > maxSize)
             {
                 // Reached when the stream is longer than maxSize, 1,000,000 bytes. For example, a
                 // 1,048,576-byte file fails here.
                 return showError("上传文件大小超过限制。");
             }



             // The extension is lowercased and its dot removed before the lookup. For example,
             // ".JPG" becomes "jpg", which is in the image list.
             if (string.IsNullOrEmpty(fileExt) || Array.IndexOf(((String)extTable[dirName]).Split(','), fileExt.Substring(1).ToLower()) == -1)
             {
                 return showError("上传文件扩展名是不允许的扩展名。\n只允许" + ((String)extTable[dirName]) + "格式。");
             }


             // The stored name is a timestamp down to ten-thousandths of a second. The invariant
             // culture keeps the digits and calendar the same whatever the thread culture.
             string newFileName = DateTime.Now.ToString("yyyyMMddHHmmss_ffff", DateTimeFormatInfo.InvariantInfo) + fileExt;
             string filePath = Path.Combine(dirPath, newFileName);

             imgFile.SaveAs(filePath);


             // Address handed back to the editor so it can insert the uploaded file.
             String fileUrl = saveUrl + "/" + newFileName;

             Hashtable hash = new Hashtable();
             hash["error"] = 0;
             hash["url"] = fileUrl;
             return Json(hash, "text/html;charset=UTF-8");
         }

        /// <summary>
        /// 预览上传
        /// </summary>
        /// <param name="fileData"></param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult UploadImage(HttpPostedFileBase fileData)
        {
            OperateResult result = new OperateResult();
            try
            {
                if (fileData == null || fileData.ContentLength < 1)
                {
                    result.HasError = true;
                    result.Message = "未发现上传的图片";
                    return Json(result);
                }

                string fileName = fileData.FileName;//原始文件名
                string extName = Path.GetExtension(fileName);//后缀名
                //验证是否为图片格式
                string strExt = @".gif|.jpg|.jpeg|.png|.bmp";
                // The extension is matched against the pipe-separated alternatives without regard
                // to case.
                if (!Regex.IsMatch(extName, strExt, RegexOptions.IgnoreCase))
                {
                    result.HasError = true;
                    result.Message = "请上传的图片";
                    return Json(result);
                }

                string contentType = fileData.ContentType;
                int totalLen = fileData.ContentLength;
                try{
                      // Decoding with validateImageData set to true checks that the bytes are a
                      // real image. A decode failure throws, and the inner catch reports it with
                      // the same message as a bad extension.
                      Image img = System.Drawing.Image.FromStream(fileData.InputStream, false, true);
                      if (img != null)
                      {
                          var newFileName = Guid.NewGuid().GetHashCode().ToString().TrimStart('-') + extName;
                          // The file is saved under the user's temp folder, but the returned web
                          // path is built separately. Both must name the same folder for the link
                          // to work.
                          var saveFileName = UserBiz.GetUserTempFolder(base.UserState.User.UserId, "") +"/"+ newFileName;
                          //保存临时文件
                          fileData.SaveAs(saveFileName);
                          //返回文件路径
                          result.PutValue("FileWebPath", WebSite.WebRootPath + string.Format( "/UploadFiles/{0}/Tem/{1}/{2}",WebSite.CurrentEnterpriseCode, base.UserState.User.UserId, newFileName));
                      }
                      else
                      {
                          result.HasError = true;
                          result.Message = "请上传的图片";
                          return Json(result);
                      }


               }
                catch(Exception er ){
                      result.HasError = true;
                      result.Message = "请上传的图片";
                      return Json(result);

                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return Json(result);
        }



        /// <summary>
        /// 暂存图片预览
        /// </summary>
        /// <param name="fileData">上传文件对象</param>
        /// <returns></returns>
        [HttpPost]
        [UserRight(CheckRight = false)]
        public ActionResult UploadPic(HttpPostedFileBase fileData)
        {
            OperateResult result = new OperateResult();
            try
            {
                if (fileData == null || fileData.ContentLength < 1)
                {
                    result.HasError = true;
                    result.Message = "未发现上传的文件.";
                    return Json(result);
                }

                string targetFolder = System.Web.HttpContext.Current.Request.Form["targetFolder"];//目标物理文件夹
                string isRename = System.Web.HttpContext.Current.Request.Form["isRename"];//是否重命名
                // With no folder given, the user's temp folder is used. A supplied folder goes to
                // IsInUploadRoot without MapPath, so it must already be a physical path.
                if (string.IsNullOrWhiteSpace(targetFolder)) targetFolder = UserBiz.GetUserTemFolder(base.UserState.User.UserId, "");
                else if (!IsInUploadRoot(Server, targetFolder))
                {
                    result.HasError = true;
                    result.Message = "目标路径不正确.";
                    return Json(result);
                }
                string oldfilename  = fileData.FileName;//原始文件名
                string extName = Path.GetExtension(oldfilename);//后缀名
                //验证是否为图片格式
                if (extName.Equals(".jpg", StringComparison.OrdinalIgnoreCase) || extName.Equals(".jpeg", StringComparison.OrdinalIgnoreCase) || extName.Equals(".png", StringComparison.OrdinalIgnoreCase) || extName.Equals(".bmp", StringComparison.OrdinalIgnoreCase))
                {
                    FileOperate.CreateDirectory(targetFolder);

                    // The "N" format gives 32 hex digits with no hyphens, so the name has no
                    // characters that need escaping.
                    string filename = Guid.NewGuid().ToString("N") + extName;
                    string contentType = fileData.ContentType;
                    int totalLen = fileData.ContentLength;
                    fileData.SaveAs(Path.Combine(targetFolder, filename));
                    result.PutValue("FileName", filename);
                    // The saved file is reopened to read its pixel size. Dispose releases the file
                    // lock that Image.FromFile holds, so the file can be moved or deleted
                    // afterwards.
                    Image img = Image.FromFile(Path.Combine(targetFolder, filename));
                    result.PutValue("ImageWidth", img.Width + "px");//返回文件宽度
                    result.PutValue("ImageHeight", img.Height + "px");//返回文件高度

                    img.Dispose();
                }
                else
                {
                    result.HasError = true;
                    result.Message = "上传的图片格式不正确.";
                }

            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return Json(result);
        }

        /// <summary>
        /// 保存头像
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult SavePhoto()
        {
            OperateResult result = new OperateResult();
            try
            {
                /// 获得表单提交过来的数据
                string photoTypeName = base.GetRequestFormValue("photoTypeName");
                string photoFolder = base.GetRequestFormValue("photoFolder");
                string sourceImageUrl = base.GetRequestFormValue("sourceImageUrl");
                // Every value is parsed strictly, so a missing or malformed field throws and is
                // reported through the catch. The selection width and height may carry decimals,
                // which are cut off: "120.7" becomes 120. pointX and pointY must be whole numbers.
                decimal widthHeightRatio = decimal.Parse(base.GetRequestFormValue("photoRate"));
                int selectedX = int.Parse(base.GetRequestFormValue("pointX"));
                int selectedY = int.Parse(base.GetRequestFormValue("pointY"));
                int selectedWidth = (int)double.Parse(base.GetRequestFormValue("selectedWidth"));
                int selectedHeight = (int)double.Parse(base.GetRequestFormValue("selectedHeight"));
                string oldFileName = base.GetRequestFormValue("hidSourceImage");

                // Cropping and saving are left to PhotoBiz; this action only gathers the inputs
                // and returns its result.
                result = calrivan.model.framework.PhotoBiz.SaveObjectPhoto(photoTypeName, photoFolder, oldFileName, sourceImageUrl, widthHeightRatio, selectedX, selectedY, selectedWidth, selectedHeight);

            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return Json(result);
        }


        /// <summary>
        /// Builds the editor's failure reply with error set to 1 and the same text/html content
        /// type as success.
        /// </summary>
        private ActionResult showError(string message)
        {
            Hashtable hash = new Hashtable();
            hash["error"] = 1;
            hash["message"] = message;
            return Json(hash, "text/html;charset=UTF-8");
        }
        public bool IsReusable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Compared after lowercasing, so every entry must be lowercase and start with a dot.
        /// </summary>
        private static readonly string[] ScriptExtensions = { ".asp", ".aspx", ".asa", ".asax", ".ascx", ".ashx", ".asmx", ".axd", ".cer", ".cdx", ".cs", ".vb", ".cshtml", ".vbhtml", ".config", ".master", ".svc", ".rem", ".soap", ".shtml", ".shtm", ".stm", ".dll", ".exe", ".bat", ".cmd", ".php", ".jsp" };

        /// <summary>
        /// Both paths are normalised with GetFullPath, which resolves "..", and given exactly one
        /// trailing separator. The root itself therefore passes, while a sibling such as
        /// "C:\app\UploadFiles2\" does not start with "C:\app\UploadFiles\" and fails. A null path
        /// makes GetFullPath throw, and callers catch that.
        /// </summary>
        internal static bool IsInUploadRoot(HttpServerUtilityBase server, string path)
        {
            string root = Path.GetFullPath(server.MapPath("~/UploadFiles/")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Trailing dots and spaces are trimmed first, because Windows drops them when it creates a
        /// file. For example, "page.aspx. " is checked as ".aspx" and matches.
        /// </summary>
        internal static bool IsScriptFile(string fileName)
        {
            string ext = Path.GetExtension(fileName.TrimEnd('.', ' '));
            return Array.IndexOf(ScriptExtensions, ext.ToLowerInvariant()) != -1;
        }

        [UserRight(CheckRight = false)]
        public JsonResult UploadOperateOfficeFile(HttpPostedFileBase fileData)
        {
            OperateResult result = new OperateResult();
            try
            {
                if (fileData == null || fileData.ContentLength < 1)
                {
                    result.HasError = true;
                    result.Message = "未发现上传的文件";
                    return Json(result);
                }

                // SaveUsr is a full physical file path, including the name. The request indexer
                // looks it up across query, form, cookies and server variables. The file is
                // written exactly there once both checks pass.
                string SaveUsr = System.Web.HttpContext.Current.Request["SaveUsr"];
                if (!IsInUploadRoot(Server, SaveUsr) || IsScriptFile(SaveUsr))
                {
                    result.HasError = true;
                    result.Message = "目标路径不正确";
                    return Json(result);
                }
                fileData.SaveAs(SaveUsr);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return Json(result);
        }

     
    }

    /// <summary>
    /// Derives from the plain MVC Controller rather than BaseController and carries no UserRight
    /// attribute. It reuses UploadController's static root and extension checks, so the save rules
    /// stay the same.
    /// </summary>
    public class UploadOperateController : Controller
    {
        public JsonResult UploadOperateOfficeFile(HttpPostedFileBase fileData)
        {
            OperateResult result = new OperateResult();
            try
            {
                if (fileData == null || fileData.ContentLength < 1)
                {
                    result.HasError = true;
                    result.Message = "未发现上传的文件";
                    return Json(result);
                }

                // Read and checked exactly as in UploadController.UploadOperateOfficeFile: the
                // path must fall inside ~/UploadFiles/ and must not end in a listed script
                // extension.
                string SaveUsr = System.Web.HttpContext.Current.Request["SaveUsr"];
                if (!UploadController.IsInUploadRoot(Server, SaveUsr) || UploadController.IsScriptFile(SaveUsr))
                {
                    result.HasError = true;
                    result.Message = "目标路径不正确";
                    return Json(result);
                }
                fileData.SaveAs(SaveUsr);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return Json(result);
        }
    }
}
