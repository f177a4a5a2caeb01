/*
 * Serves files under the current enterprise's upload directory as attachment downloads. Both
 * actions resolve a virtual path through EnterpriseFilePath, which throws unless the result lies
 * inside the enterprise root. They then read the whole file into memory and write it as
 * octet-stream with a URL-encoded file name. On any exception they instead write a script that
 * shows an alert and closes the window.
 */
using System.Web;
using System.Web.Mvc;
using calrivan.model.framework;

namespace calrivan.ui.framework
{
    public class DownLoadController : Controller
    {
        /// <summary>
        /// 虚拟路径对应的物理路径，不在当前企业的上传目录之内时拒绝
        /// </summary>
        private string EnterpriseFilePath(string virtualPath)
        {
            string realPath = System.IO.Path.GetFullPath(Server.MapPath(virtualPath));
            string rootPath = System.IO.Path.GetFullPath(Server.MapPath(calrivan.tools.WebSite.EnterpriceVirtualPath));
            // GetFullPath has already collapsed ".." segments, so "root/../other" resolves outside
            // the root and is rejected. Appending the separator keeps a sibling such as
            // "...\ent2\x" from matching the root "...\ent".
            if (!realPath.StartsWith(rootPath.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar, System.StringComparison.OrdinalIgnoreCase))
                throw new System.UnauthorizedAccessException();
            return realPath;
        }

        public ActionResult IndexDownLoad(string id, string fileName, string directoryName)
        {
            try
            {
                // The path is built as root/directoryName/id/file/fileName; for example "notice",
                // "5" and "a.pdf" give "<root>/notice/5/file/a.pdf".
                string filePath = calrivan.tools.WebSite.EnterpriceVirtualPath + "/" + directoryName + "/" + id + "/file/" + fileName;
                string realPath = EnterpriseFilePath(filePath);
                System.IO.FileStream stream = new System.IO.FileStream(realPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                // The whole file goes into one buffer sized from the stream length cast to int.
                byte[] bytes = new byte[(int)stream.Length];
                stream.Read(bytes, 0, bytes.Length);
                stream.Close();

                Response.Charset = "UTF-8";
                Response.ContentEncoding = System.Text.Encoding.GetEncoding("UTF-8");
                Response.ContentType = "application/octet-stream";

                Response.AddHeader("Content-Disposition", "attachment;filename=" +
                    Server.UrlEncode(fileName));

                Response.BinaryWrite(bytes);
                Response.Flush();
            }
            catch
            {
                // The rejection thrown by the path check lands here too, so it gets the same alert
                // as a missing file.
                Response.Write("<script type=\"text/javascript\">alert('文件下载失败！');window.close()</script>");
                Response.Flush();
                Response.End();
            }
            // The body was already written to Response, so no view is rendered.
            return new EmptyResult();
        }

        public ActionResult DownLoadFile(string filePath, string fileName)
        {
            try
            {
                // Unlike IndexDownLoad, the caller passes the virtual path whole.
                filePath = EnterpriseFilePath(filePath);
                // The stream below opens with default read-write access, which a read-only file
                // would refuse.
                calrivan.tools.FileOperate.RemoveFileReadOnly(filePath);
                System.IO.FileStream stream = new System.IO.FileStream(filePath, System.IO.FileMode.Open);
                byte[] bytes = new byte[(int)stream.Length];
                stream.Read(bytes, 0, bytes.Length);
                stream.Close();

                Response.Charset = "UTF-8";
                Response.ContentEncoding = System.Text.Encoding.GetEncoding("UTF-8");
                Response.ContentType = "application/octet-stream";

                Response.AddHeader("Content-Disposition", "attachment;filename=" +
                    Server.UrlEncode(fileName));

                Response.BinaryWrite(bytes);
                Response.Flush();
            }
            catch
            {
                Response.Write("<script type=\"text/javascript\">alert('文件下载失败！');window.close()</script>");
                Response.Flush();
                Response.End();
            }
            return new EmptyResult();
        }
    }
}
