/*
 * Checks the installer's logic outside its windows: site name and port rules, IIS site and binding
 * lookups, creating and dropping a database on the local SQL Server, unpacking the data package
 * with progress, and reading settings from an existing site's Web.config. The types in the Upgrade
 * and System.Windows namespaces below give UCSetting and UCUnzipFiles the members they use. Their
 * dispatchers run work inline, DispatcherTimer.Start raises Tick at once, and MessageBox.Show
 * throws, so timer-driven steps finish before the call returns and error dialogs show up as
 * exceptions. Results are read from the static UpgradeSetting fields, which keep their values from
 * one test to the next.
 */
using System;
using System.IO;
using System.Threading;
using Ionic.Zip;
using Upgrade;
using Upgrade.Biz;
using Utiliy;
using Xunit;

namespace calrivan.tests
{
    /// <summary>
    /// 001 安装程序（不含窗口）：站点设置、数据库设置、释放安装数据包、读取已有站点的配置
    /// </summary>
    public class InstallerTests
    {
        /// <summary>
        /// Each call creates a new uniquely named folder under the system temp path. The folder is
        /// not removed afterwards.
        /// </summary>
        private static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "calrivan-installer-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void SiteSettingsAcceptAFreeSiteNameAndPort()
        {
            // 同 UCSetting 下一步的检查：站点名称、端口、IIS 中的站点和绑定（主机头为空时是 *）
            Assert.False(UpgradeBiz.IsExistSpecialChar("小草 Site_1.0"));
            // "8080" passes IsNumber, while "-80", "80a" and full-width digits fail it.
            Assert.True(UpgradeBiz.IsNumber("8080"));
            Assert.False(IISHelper.IsExistWebSite("MySite"));
            // Bindings are written as ip:port:host. "*:8080:" means any address, port 8080 and no
            // host header.
            Assert.False(IISHelper.IsExistWebSiteBindings("*:8080:"));

            // 定时升级：到时同“下一步”，检查后记下站点设置，再到数据库设置
            var window = new MainWindow();
            var setting = new UCSetting(window);
            setting.txtSiteFolder.Text = NewFolder();
            setting.txtSite.Text = "MySite";
            setting.txtPort.Text = "8080";
            // SetUpgradeTime runs the same checks as the Next button. On success it stores the
            // site settings and opens the database settings form, which sets DataSettingShown.
            setting.SetUpgradeTime(DateTime.Now);
            Assert.True(window.DataSettingShown);
            // txtHost is left empty, so the host is stored as "*".
            Assert.Equal(setting.txtSiteFolder.Text + "|MySite|8080|*", string.Join("|", UpgradeSetting.SiteFolder, UpgradeSetting.Site, UpgradeSetting.Port, UpgradeSetting.Host));
        }

        [Fact]
        public void SiteSettingsRefuseSpecialCharsBadPortsAndTakenSites()
        {
            Assert.True(UpgradeBiz.IsExistSpecialChar("My/Site"));
            Assert.True(UpgradeBiz.IsExistSpecialChar("a<b>"));
            Assert.False(UpgradeBiz.IsNumber("80a"));
            Assert.False(UpgradeBiz.IsNumber("-80"));
            Assert.False(UpgradeBiz.IsNumber("８０"));
            // IIS 的默认站点（stubs/IIS/applicationHost.config）
            Assert.True(IISHelper.IsExistWebSite("default web site"));
            Assert.True(IISHelper.IsExistWebSiteBindings("*:80:"));
            var setting = new UCSetting(new MainWindow());
            setting.txtSiteFolder.Text = NewFolder();
            setting.txtSite.Text = "Default Web Site";
            setting.txtPort.Text = "80";
            // The refusal goes through MessageBox.Show, which throws. The exception message holds
            // the caption and text, including "site already exists".
            Assert.Contains("该站点已经存在", Assert.Throws<InvalidOperationException>(() => setting.SetUpgradeTime(DateTime.Now)).Message);
        }

        [Fact]
        public void DatabaseSetupCreatesFindsAndDropsTheDatabase()
        {
            Assert.NotNull(TestSite.SitePath); // 数据库在测试的临时目录中
            string name = "Setup" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string folder = NewFolder();
            // An empty string means success, and the first check also creates the database.
            Assert.Equal("", SqlHelperExtend.CheckDatabaseSetting("(local)", name, folder, "sa", "123456"));
            Assert.True(SqlHelperExtend.IsExistDatabase("(local)", "sa", "123456", name));
            // Once the database exists, the check returns the "OnExistDataBase" marker and a
            // second create fails with a "create database failed" message.
            Assert.Equal("OnExistDataBase", SqlHelperExtend.CheckDatabaseSetting("(local)", name, folder, "sa", "123456"));
            Assert.StartsWith("创建数据库失败", SqlHelperExtend.CreateDatabase("(local)", name, folder, "sa", "123456"));
            Assert.Equal("", SqlHelperExtend.DeleteDatabase("(local)", name, "sa", "123456"));
            Assert.False(SqlHelperExtend.IsExistDatabase("(local)", "sa", "123456", name));
        }

        [Fact]
        public void UnzipExtractsThePackageIntoTheSiteFolderWithFullProgress()
        {
            string dir = NewFolder();
            using (ZipFile zip = new ZipFile())
            {
                // Zero-filled entries of 20000 and 3000 bytes make the expected progress total
                // 20000 + 3000 = 23000.
                zip.AddEntry("Web.config", new byte[20000]);
                zip.AddEntry("bin/site.dll", new byte[3000]);
                zip.Save(Path.Combine(dir, "Data.zip"));
            }
            UpgradeSetting.SiteFolder = Path.Combine(dir, "site");
            // A leftover file in JallaZaTemp checks that the folder is cleared before extraction.
            string temp = Path.Combine(UpgradeSetting.SiteFolder, "JallaZaTemp");
            Directory.CreateDirectory(temp);
            File.WriteAllText(Path.Combine(temp, "old.txt"), "上次安装的文件");

            var window = new MainWindow();
            var unzip = new UCUnzipFiles(window);
            string current = Environment.CurrentDirectory;
            Environment.CurrentDirectory = dir; // 安装数据包在当前目录
            try
            {
                unzip.StartUnzip();
                // Extraction finishes by calling ShowUpgradeForm, which sets Finished. The wait
                // gives up after 30 seconds.
                Assert.True(window.Finished.WaitOne(30000));
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }
            Assert.Equal(20000, new FileInfo(Path.Combine(temp, "Web.config")).Length);
            Assert.Equal(3000, new FileInfo(Path.Combine(temp, "bin", "site.dll")).Length);
            Assert.False(File.Exists(Path.Combine(temp, "old.txt")));
            // "(2/2)" counts the extracted entries out of the total.
            Assert.Contains("(2/2)", unzip.txtUnzipResult.Text);
            Assert.Equal(23000, unzip.prUnzipProgress.Value);
            Assert.Equal(unzip.prUnzipProgress.Maximum, unzip.prUnzipProgress.Value);
        }

        [Fact]
        public void LoadSettingReadsTheDatabaseSettingsOfAnExistingSite()
        {
            string site = NewFolder();
            // A folder without Web.config is reported as an error.
            Assert.True(UpgradeSetting.LoadSetting(site, "1.0").HasError);
            // appSettings DatabaseUser and DatabasePwd land in UserName and Password. The site
            // folder passed in becomes SiteFolder.
            File.WriteAllText(Path.Combine(site, "Web.config"), "<configuration><appSettings><add key=\"DatabaseServer\" value=\"10.0.0.5\" />"
                + "<add key=\"DatabaseUser\" value=\"hr\" /><add key=\"DatabasePwd\" value=\"pwd\" /><add key=\"DatabaseName\" value=\"HgManage\" />"
                + "<add key=\"DatabaseFilePath\" value=\"D:\\Data\" /></appSettings></configuration>");
            OperateResult result = UpgradeSetting.LoadSetting(site, "1.0");
            Assert.False(result.HasError, result.Message);
            Assert.Equal("10.0.0.5|hr|pwd|HgManage|D:\\Data|" + site, string.Join("|", UpgradeSetting.DatabaseServer, UpgradeSetting.UserName,
                UpgradeSetting.Password, UpgradeSetting.DatabaseName, UpgradeSetting.DatabaseFilePath, UpgradeSetting.SiteFolder));
        }
    }
}

// 测试中代替 WPF（Mono 没有 WPF）：站点设置 UCSetting 和释放数据包的控件 UCUnzipFiles 用到的成员，调度器直接在调用线程上执行
namespace Upgrade
{
    public class MainWindow
    {
        /// <summary>
        /// Set by ShowUpgradeForm, which is how the unzip test learns that extraction has finished.
        /// </summary>
        public readonly ManualResetEvent Finished = new ManualResetEvent(false);
        public System.Windows.Threading.Dispatcher Dispatcher = new System.Windows.Threading.Dispatcher();
        public void ShowUpgradeForm() { Finished.Set(); }
        public bool DataSettingShown;
        /// <summary>
        /// Only records that the database settings step was reached.
        /// </summary>
        public void ShowDataSettingForm() { DataSettingShown = true; }
        public void ShowUcWelcomeForm() { }
    }

    public partial class UCSetting
    {
        /// <summary>
        /// Controls read and written by UCSetting. The tests fill the text boxes before calling
        /// SetUpgradeTime.
        /// </summary>
        internal System.Windows.Controls.TextBox txtSiteFolder = new System.Windows.Controls.TextBox(), txtSite = new System.Windows.Controls.TextBox(),
            txtPort = new System.Windows.Controls.TextBox(), txtHost = new System.Windows.Controls.TextBox();
        internal System.Windows.Controls.Control gdUpgradeTime = new System.Windows.Controls.Control(), lblUpgradeTime = new System.Windows.Controls.Control(),
            lblLastTime = new System.Windows.Controls.Control(), btnNext = new System.Windows.Controls.Control(), btnSelectFolder = new System.Windows.Controls.Control();
        private void InitializeComponent() { }
    }

    public class FormSetTime
    {
        /// <summary>
        /// ShowDialog returns at once, so opening the set-time form does nothing.
        /// </summary>
        public FormSetTime(UCSetting ucs) { }
        public System.Windows.Window Owner;
        public void ShowDialog() { }
    }

    public partial class UCUnzipFiles
    {
        internal System.Windows.Controls.ProgressBar prUnzipProgress = new System.Windows.Controls.ProgressBar();
        internal System.Windows.Controls.TextBox txtUnzipResult = new System.Windows.Controls.TextBox();
        private void InitializeComponent() { }
    }
}

namespace System.Windows
{
    public enum MessageBoxButton { OK }
    public enum MessageBoxImage { Error, Warning, Exclamation }
    public class RoutedEventArgs : EventArgs { }
    public enum Visibility { Visible, Hidden }
    public class Window
    {
        /// <summary>
        /// No window is ever found, so callers get null.
        /// </summary>
        public static Window GetWindow(object element) { return null; }
    }
    public static class MessageBox
    {
        /// <summary>
        /// The dialog becomes an InvalidOperationException with the message "caption：text", which
        /// lets tests catch the error.
        /// </summary>
        public static void Show(string text, string caption, MessageBoxButton button, MessageBoxImage image) { throw new InvalidOperationException(caption + "：" + text); }
    }
    public class Application
    {
        /// <summary>
        /// One shared instance, and Shutdown does nothing, so the process keeps running.
        /// </summary>
        public static Application Current { get; } = new Application();
        public void Shutdown() { }
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        /// <summary>
        /// Runs the action on the calling thread and returns only after it has finished.
        /// </summary>
        public void Invoke(Action action) { action(); }
    }

    /// <summary>计时器：启动时即触发一次</summary>
    public class DispatcherTimer
    {
        public TimeSpan Interval;
        public event EventHandler Tick;
        /// <summary>
        /// Tick is raised on the calling thread before Start returns. Interval is never read.
        /// </summary>
        public void Start() { Tick(this, EventArgs.Empty); }
        public void Stop() { }
    }
}

namespace System.Windows.Controls
{
    public class UserControl { }
    public class Control
    {
        public System.Windows.Visibility Visibility;
        public object Content;
        public bool IsEnabled;
    }
    public class ProgressBar
    {
        public System.Windows.Threading.Dispatcher Dispatcher = new System.Windows.Threading.Dispatcher();
        /// <summary>
        /// The unzip test compares Value with Maximum to confirm the progress is full.
        /// </summary>
        public double Minimum, Maximum, Value;
    }
    public class TextBox
    {
        public System.Windows.Threading.Dispatcher Dispatcher = new System.Windows.Threading.Dispatcher();
        public string Text = "";
        /// <summary>
        /// Each call appends, so the text collects every progress line.
        /// </summary>
        public void AppendText(string text) { Text += text; }
    }
}
