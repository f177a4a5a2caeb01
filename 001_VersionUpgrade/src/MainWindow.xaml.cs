/*
 * Runs an installer wizard in one window by replacing its Content at each step: a welcome panel
 * built in code, then the site settings, database settings and unzip controls, then a finish
 * label. The three step controls are built once in the constructor, and each is given this window.
 * The Show methods are public, so the steps can be moved from outside. The unzip step must be
 * entered through ShowUnzipForm, because that method also starts extraction.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Upgrade.Biz;

namespace Upgrade
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑：安装的各个步骤依次显示在本窗口中
    /// </summary>
    public partial class MainWindow : Window
    {
        UCSetting ucSetting = null;
        DataSetting dataSetting = null;
        UCUnzipFiles ucUnzipFiles = null;

        public MainWindow()
        {
            InitializeComponent();
            // Each step control is one instance that is reused, so input typed into a step is
            // still there when its form is shown again.
            ucSetting = new UCSetting(this);
            dataSetting = new DataSetting(this);
            ucUnzipFiles = new UCUnzipFiles(this);
            ShowUcWelcomeForm();
        }

        /// <summary>
        /// 欢迎
        /// </summary>
        public void ShowUcWelcomeForm()
        {
            Button btnNext = new Button { Content = "下一步", Width = 80, Height = 28, HorizontalAlignment = HorizontalAlignment.Right };
            btnNext.Click += delegate { ShowSettingForm(); };
            Content = new StackPanel { Width = 600, Height = 400, Children = { new Label { Content = "欢迎使用安装程序，请依次设置站点、数据库，然后释放安装数据包。", Height = 340 }, btnNext } };
        }

        /// <summary>
        /// 站点设置
        /// </summary>
        public void ShowSettingForm()
        {
            Content = ucSetting;
        }

        /// <summary>
        /// 数据库设置
        /// </summary>
        public void ShowDataSettingForm()
        {
            Content = dataSetting;
        }

        /// <summary>
        /// 释放安装数据包
        /// </summary>
        public void ShowUnzipForm()
        {
            Content = ucUnzipFiles;
            // The unzip view is set as the window content before StartUnzip runs, so it is already
            // on screen when extraction begins.
            ucUnzipFiles.StartUnzip();
        }

        /// <summary>
        /// 完成
        /// </summary>
        public void ShowUpgradeForm()
        {
            // The folder is combined with the site folder, so a site folder of D:\Site is shown as
            // D:\Site\JallaZaTemp.
            Content = new Label { Width = 600, Height = 400, Content = "安装完成，文件已释放到：" + Path.Combine(UpgradeSetting.SiteFolder, "JallaZaTemp") };
        }
    }
}
