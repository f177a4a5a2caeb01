/*
 * Two thin file-system helpers: a delete that takes either a file or a directory path, and a
 * directory creation that allows an existing folder.
 */
using System.IO;

namespace Utiliy
{
    /// <summary>
    /// 文件操作
    /// </summary>
    public static class FileHelper
    {
        /// <summary>
        /// 删除文件；是目录时删除该目录及其全部内容
        /// </summary>
        public static void DeleteFile(string path)
        {
            // The path is checked as a file first. A directory is removed recursively with all its
            // contents. A path that is neither is ignored.
            if (File.Exists(path))
                File.Delete(path);
            else if (Directory.Exists(path))
                Directory.Delete(path, true);
        }

        /// <summary>
        /// 创建目录（已存在时不处理）
        /// </summary>
        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }
    }
}
