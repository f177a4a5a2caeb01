/*
 * Extracts the bundled Data.zip from the current directory into a temporary folder under the
 * chosen site folder. It writes a per-file log and a byte-based progress bar while it runs, then
 * tells the main window to show the upgrade step. The extraction runs on a background thread, and
 * every UI update is marshalled through the Dispatcher. The Cancel button aborts that thread and
 * shuts down the application.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Threading;
using System.Timers;
using System.Windows.Threading;
using Upgrade.Biz;
using Microsoft.Win32;
using Ionic.Zip;
using System.IO.Compression;
using Utiliy;

namespace Upgrade
{
    /// <summary>
    /// UCUnzipFiles.xaml 的交互逻辑
    /// </summary>
    public partial class UCUnzipFiles : UserControl
    {

        MainWindow minWindow = null;
        
        /// <summary>
        /// Bytes from fully extracted entries. Each time an entry finishes, the last byte count of
        /// that entry is added here.
        /// </summary>
        double unzipByte = 0;
        /// <summary>
        /// Sum of the uncompressed sizes of all entries; it is used as the progress bar maximum.
        /// </summary>
        double totalBytes = 0;
        /// <summary>
        /// Bytes written so far for the entry being extracted; it is reset to zero when each new
        /// entry starts.
        /// </summary>
        double currentUnzipByte = 0;

        Thread thread = null;

        public UCUnzipFiles(MainWindow window)
        {
            InitializeComponent();
            minWindow = window;
        }

        public void StartUnzip()
        {
            try
            {
                string tempFolder = Path.Combine(UpgradeSetting.SiteFolder, "JallaZaTemp");
                string zipFile = Path.Combine(Environment.CurrentDirectory, "Data.zip");
                if (!File.Exists(zipFile))
                {
                    MessageBox.Show("安装数据包文件不存在，无法执行安装操作！", "文件不存在", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // An existing temp folder is deleted and created again, so no files from an
                // earlier run remain. If it cannot be removed, the user must clear it by hand and
                // extraction does not start.
                if (!Directory.Exists(tempFolder))
                {
                    Directory.CreateDirectory(tempFolder);
                }
                else
                {
                    try
                    {
                        FileHelper.DeleteFile(tempFolder);
                        Directory.CreateDirectory(tempFolder);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("请手动清空系统临时目录：" + tempFolder + "，然后重新安装！", "系统临时目录被占用或无访问权限", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }
                
                // Extraction is moved off the UI thread so the window stays responsive. The thread
                // is kept so Cancel can abort it.
                thread = new Thread(() => DoUnZipThread(tempFolder, zipFile));
                thread.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show("请尝试手动清空系统临时目录或联系我们在线客服QQ：10001000  [" + ex.ToString() + "]", "系统安装出现未知错误", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void DoUnZipThread(string sourceFolder, string zipFile)
        {
            try
            {
                // The extraction goes into the folder passed as sourceFolder, which is the temp
                // folder, and existing files there are overwritten without prompting.
                using (ZipFile zip = ZipFile.Read(zipFile))
                {
                    unzipByte = 0;
                    totalBytes = zip.Entries.Sum(e => e.UncompressedSize);
                    this.prUnzipProgress.Dispatcher.Invoke(new Action(() =>
                        {
                            this.prUnzipProgress.Minimum = 0;
                            this.prUnzipProgress.Maximum = totalBytes;
                        }));
                    zip.ExtractProgress += (zip_ExtractProgress);
                    zip.ExtractAll(sourceFolder, ExtractExistingFileAction.OverwriteSilently);
                }

                // The next step is shown only after ExtractAll returns and the archive is
                // disposed.
                minWindow.Dispatcher.Invoke(new Action(() =>
                {
                    minWindow.ShowUpgradeForm();
                }));
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                MessageBox.Show("释放安装数据包失败，请检查磁盘空间或文件是否被占用后重新安装！  [" + ex.Message + "]", "系统安装出现错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        void zip_ExtractProgress(object sender, ExtractProgressEventArgs e)
        {
            if (e.EventType == ZipProgressEventType.Extracting_BeforeExtractEntry)
            {
                // EntriesExtracted counts completed entries, so one is added to show the entry as
                // numbered from 1: the first of 3 appears as "(1/3)".
                string text = ">>释放文件(" + (e.EntriesExtracted + 1) + "/" + e.EntriesTotal + ")：" + e.CurrentEntry.FileName + "\n";
                txtUnzipResult.Dispatcher.Invoke(new Action(() =>
                {
                    this.txtUnzipResult.AppendText(text);
                }));
                currentUnzipByte = 0;
            }
            else if (e.EventType == ZipProgressEventType.Extracting_EntryBytesWritten)
            {
                currentUnzipByte = e.BytesTransferred;
                this.prUnzipProgress.Dispatcher.Invoke(new Action(() =>
                {
                    // The progress value is the sum of the finished entries and the current entry.
                    // For entries of 100 and 50 bytes, with 20 bytes of the second written,
                    // unzipByte is 100 and the bar shows 120.
                    this.prUnzipProgress.Value = (unzipByte + currentUnzipByte);
                }));
            }
            else if (e.EventType == ZipProgressEventType.Extracting_AfterExtractEntry)
            {
                // The current entry's final count is folded into the running total before the next
                // entry resets currentUnzipByte.
                unzipByte += currentUnzipByte;
            }
        }

        private void btnCalcel_Click(object sender, RoutedEventArgs e)
        {
            if (thread != null)
                thread.Abort();
            Application.Current.Shutdown();
        }
    }
}
