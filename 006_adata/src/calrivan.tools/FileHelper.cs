/*
 * Removes temporary upload and editor files from disk. Paths are built from
 * WebSite.EnterpricePhysicalPath plus a folder name, a Temp subfolder and a user id. The editor
 * folder Temp\{userId} and the upload folder Temp\file\{userId} are kept apart, so they can be
 * cleared separately or together. DeleteFiles is a separate recursive delete for any directory.
 */
using System;
using System.Web;
using System.IO;
using System.Drawing.Imaging;
namespace calrivan.tools
{
    public class FileHelper
    {
        /// <summary>
        /// 删除上传临时文件夹里的文件
        /// </summary>
        /// <param name="dir">文件目录</param>
        public static void DeleteFiles(string dir)
        {
            // Any exception, such as a locked file, ends the whole deletion silently; entries
            // already removed stay gone and the rest stay in place.
            try
            {
                if (Directory.Exists(dir)) //如果存在这个文件夹删除之 
                {
                    foreach (string d in Directory.GetFileSystemEntries(dir))
                    {
                        // File.Exists is false for a directory, so subfolders go to the recursive
                        // branch.
                        if (File.Exists(d))
                        {
                            File.Delete(d); //直接删除其中的文件  
                        }
                        else
                        {
                            DeleteFiles(d); //递归删除子文件夹
                        }
                    }
                    // Runs after the loop has emptied dir; the recursive flag also removes
                    // anything the loop left behind.
                    Directory.Delete(dir, true);
                }
            }
            catch { }
        }

        /// <summary>
        /// 删除编辑器临时文件
        /// </summary>
        public static void DeleteEditorTempFiles(string folderName, int userId)
        {
            // For example, folderName "news" and userId 5 give <root>\news\Temp\5.
            string tempPath = WebSite.EnterpricePhysicalPath + "\\" + folderName + "\\Temp\\" + userId;
            if (FileOperate.IsExistDirectory(tempPath))
            {
                //删除编辑器临时文件夹
                FileOperate.DeleteDirectory(tempPath);
            }
        }

        /// <summary>
        /// 删除上传临时文件
        /// </summary>
        public static void DeleteFileTempFiles(string folderName, int userId)
        {
            // Same layout with file before the user id, so the example above gives
            // <root>\news\Temp\file\5.
            string filePath = WebSite.EnterpricePhysicalPath + "\\" + folderName + "\\Temp\\file\\" + userId;
            if (FileOperate.IsExistDirectory(filePath))
            {
                //删除上传临时文件夹
                FileOperate.DeleteDirectory(filePath);
            }
        }

        /// <summary>
        /// 删除所有临时文件
        /// </summary>
        public static void DeleteAllTempFiles(string folderName, int userId)
        {
            string tempPath = WebSite.EnterpricePhysicalPath + "\\" + folderName + "\\Temp\\";
            // Clears the upload folder and then the editor folder, skipping each one that is
            // absent.
            if (FileOperate.IsExistDirectory(tempPath + "\\file\\" + userId))
            {
                //删除上传临时文件夹
                FileOperate.DeleteDirectory(tempPath + "file\\" + userId);
            }
            if (FileOperate.IsExistDirectory(tempPath + userId))
            {
                //删除编辑器临时文件夹
                FileOperate.DeleteDirectory(tempPath + userId);
            }
        }

        /// <summary>
        /// 当onDeleteFile事件引发执行该方法删除无用图片或文件
        /// </summary>
        /// <param name="id">存储文件名的ID</param>
        /// <param name="fileName">文件名</param>
        public static void DeleteTempFileOrFile(string id, string fileName, string folderName, int userId)
        {
            string filePath = WebSite.EnterpricePhysicalPath + "/" + folderName + "/" + id + "/file/" + fileName;
            // An id of exactly "0" marks a file not yet stored under a record, so the path
            // switches to Temp/{userId}/file. That folder sits inside the one
            // DeleteEditorTempFiles removes. A null id throws here.
            if (id.Equals("0"))//是临时文件删除该ID下的其中一个文件
            {
                filePath = WebSite.EnterpricePhysicalPath + "/" + folderName + "/Temp/" + userId + "/file/" + fileName;
            }

            if (FileOperate.IsExistFile(filePath))
            {
                FileOperate.DeleteFile(filePath);
            }
        }
    }
}
