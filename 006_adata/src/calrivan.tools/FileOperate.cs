/*
 * Static file and directory helpers that run every path through LocalPath first. Backslashes are
 * turned into forward slashes on systems whose separator is not a backslash. Most helpers check
 * existence before acting, so missing files or directories are skipped. The write helpers create
 * missing parent directories first.
 */
using System.Collections;
using System.IO;
using System.Text;
using System.Web;

namespace calrivan.tools
{
    /// <summary>
    /// 文件与目录操作（路径中的 \ 按本机的目录分隔符处理）
    /// </summary>
    public static class FileOperate
    {
        internal static string LocalPath(string path)
        {
            // On Windows the path is unchanged. Elsewhere "a\b.txt" becomes "a/b.txt".
            return path == null || Path.DirectorySeparatorChar == '\\' ? path : path.Replace('\\', '/');
        }

        public static bool IsExistFile(string filePath)
        {
            return File.Exists(LocalPath(filePath));
        }

        public static bool IsExistDirectory(string directoryPath)
        {
            return Directory.Exists(LocalPath(directoryPath));
        }

        public static void CreateDirectory(string directoryPath)
        {
            Directory.CreateDirectory(LocalPath(directoryPath));
        }

        /// <summary>
        /// 删除目录及其全部内容
        /// </summary>
        public static void DeleteDirectory(string directoryPath)
        {
            // The true argument deletes the contents recursively.
            if (IsExistDirectory(directoryPath))
                Directory.Delete(LocalPath(directoryPath), true);
        }

        /// <summary>
        /// 清空目录中的文件和子目录，保留目录本身
        /// </summary>
        public static void ClearDirectory(string directoryPath)
        {
            var dir = new DirectoryInfo(LocalPath(directoryPath));
            if (!dir.Exists) return;
            foreach (FileInfo file in dir.GetFiles()) file.Delete();
            // Each subdirectory is removed with all its contents.
            foreach (DirectoryInfo sub in dir.GetDirectories()) sub.Delete(true);
        }

        public static void DeleteFile(string filePath)
        {
            if (IsExistFile(filePath))
            {
                // The read-only flag is cleared first, because File.Delete fails on read-only
                // files.
                RemoveFileReadOnly(filePath);
                File.Delete(LocalPath(filePath));
            }
        }

        public static void RemoveFileReadOnly(string filePath)
        {
            var file = new FileInfo(LocalPath(filePath));
            // Missing files are ignored.
            if (file.Exists && file.IsReadOnly)
                file.IsReadOnly = false;
        }

        /// <summary>
        /// 读取文本文件，文件不存在返回空串
        /// </summary>
        public static string ReadFile(string filePath)
        {
            // Read as UTF-8.
            return IsExistFile(filePath) ? File.ReadAllText(LocalPath(filePath), Encoding.UTF8) : string.Empty;
        }

        /// <summary>
        /// 创建（覆盖）文件，目录不存在时创建
        /// </summary>
        public static void CreateFile(string filePath, byte[] content)
        {
            filePath = LocalPath(filePath);
            // Path.GetDirectoryName must yield a directory here, so filePath needs a directory
            // part.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            // Any existing file is overwritten.
            File.WriteAllBytes(filePath, content);
        }

        /// <summary>
        /// 向文本文件追加内容，文件不存在时创建
        /// </summary>
        public static void AppendFile(string filePath, string content)
        {
            filePath = LocalPath(filePath);
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            // Appended as UTF-8.
            File.AppendAllText(filePath, content, Encoding.UTF8);
        }

        /// <summary>
        /// 目录下的文件名列表，目录不存在返回null
        /// </summary>
        public static ArrayList GetFileNameList(string directoryPath)
        {
            if (!IsExistDirectory(directoryPath))
                return null;
            var list = new ArrayList();
            // Lists file names only, without paths, subdirectories or recursion.
            foreach (string file in Directory.GetFiles(LocalPath(directoryPath)))
                list.Add(Path.GetFileName(file));
            return list;
        }

        /// <summary>
        /// 移动目录中的全部文件到新目录（合并）
        /// </summary>
        public static void MoveDir(string sourcePath, string destPath)
        {
            sourcePath = LocalPath(sourcePath);
            destPath = LocalPath(destPath);
            if (!Directory.Exists(sourcePath)) return;
            Directory.CreateDirectory(destPath);
            foreach (string file in Directory.GetFiles(sourcePath))
            {
                string target = Path.Combine(destPath, Path.GetFileName(file));
                // An existing file at the target is deleted first, because File.Move does not
                // overwrite.
                if (File.Exists(target)) File.Delete(target);
                File.Move(file, target);
            }
            foreach (string dir in Directory.GetDirectories(sourcePath))
                MoveDir(dir, Path.Combine(destPath, Path.GetFileName(dir)));
            // The source tree is removed once its contents have moved.
            Directory.Delete(sourcePath, true);
        }

        /// <summary>
        /// 站点网址路径转为相对物理路径（去掉开头的 ~ 和 /）
        /// </summary>
        public static string FormatUrlToPath(string url)
        {
            // On Windows, "~/upload/a%20b.png" becomes "upload\a b.png", and null becomes an empty
            // string.
            return HttpUtility.UrlDecode(url ?? "").TrimStart('~').TrimStart('/', '\\').Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// 替换html中图片地址的目录部分
        /// </summary>
        public static string ReplaceHtmlImageUrl(string html, string oldUrl, string newUrl)
        {
            // Replaces every occurrence of oldUrl anywhere in the text, not only inside image
            // tags.
            return string.IsNullOrEmpty(html) ? html : html.Replace(oldUrl, newUrl);
        }
    }
}
