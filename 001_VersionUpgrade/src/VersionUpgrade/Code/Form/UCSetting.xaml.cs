/*
 * Collects the IIS site settings (install folder, site name, port and optional host header),
 * checks them and stores them in the shared UpgradeSetting before asking the main window for the
 * data-setting step. The same checks can run unattended: a scheduled time starts a one-second
 * DispatcherTimer whose tick shows a countdown and, once the time is reached, calls the Next
 * handler as if it were clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Upgrade.Biz;
using Utiliy;

namespace Upgrade
{
    /// <summary>
    /// UCSetting.xaml 的交互逻辑
    /// </summary>
    public partial class UCSetting : UserControl
    {
        /// <summary>
        /// Owner window that switches between the steps; it is set once in the constructor and used
        /// by the Back and Next paths.
        /// </summary>
        MainWindow maimWindow = null;

        /// <summary>
        /// Target time of a scheduled upgrade, compared against DateTime.Now on each tick; it holds
        /// DateTime.MinValue until SetUpgradeTime is called.
        /// </summary>
        DateTime updateTime = DateTime.MinValue;
        //验证计时器
        private DispatcherTimer mDataTimer = null;

        public UCSetting(MainWindow window)
        {
            InitializeComponent();
            maimWindow = window;
        }

        private void btnSelectFolder_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.ShowDialog();
            // A cancelled dialog leaves SelectedPath empty, so the folder text box keeps its
            // previous value.
            if (dialog.SelectedPath != string.Empty)
                txtSiteFolder.Text = dialog.SelectedPath;
        }

        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            maimWindow.ShowUcWelcomeForm();
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (txtSiteFolder.Text.Trim() == "")
            {
                MessageBox.Show("未选择设置安装目录！", "请设置要安装的WEB目录", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (txtSite.Text.Trim() == "")
            {
                MessageBox.Show("未选择WEB站点名称！", "请设置WEB站点名称", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (UpgradeBiz.IsExistSpecialChar(txtSite.Text.Trim()))
            {
                MessageBox.Show("WEB站点名称不能包含特殊字符！", "请设置正确的WEB站点名称", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (txtPort.Text.Trim() == "")
            {
                MessageBox.Show("未选择WEB站点访问端口！", "请设置WEB站点访问端口", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (!UpgradeBiz.IsNumber(txtPort.Text.Trim()))
            {
                MessageBox.Show("WEB站点端口只能是数字！", "请设置正确的WEB站点端口", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // Together with the digits-only check, this limits the port to at most four digits:
            // "8080" passes and "65535" is rejected.
            if (txtPort.Text.Trim().Length > 4)
            {
                MessageBox.Show("WEB站点端口不能大于4位数！", "请设置正确的WEB站点端口", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            UpgradeSetting.SiteFolder = txtSiteFolder.Text.Trim();
            UpgradeSetting.Site = txtSite.Text.Trim();
            UpgradeSetting.Port = txtPort.Text.Trim();
            // An empty host header becomes "*", which matches any host in the binding check below.
            if (txtHost.Text.Trim() == "")
            {
                UpgradeSetting.Host = "*";
            }
            else
            {
                UpgradeSetting.Host = txtHost.Text.Trim();
            }

            //检查WEB站点
            bool hasSite = false;
            hasSite = IISHelper.IsExistWebSite(UpgradeSetting.Site);
            // An existing IIS site with this name stops the step with a message; the existing site
            // is left as it is.
            if (hasSite)
            {
                MessageBox.Show("该站点已经存在，您确定删除现有的站点继续安装吗？", "请设置正确的WEB站点", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            //检查主机头和端口号
            hasSite = (IISHelper.IsExistWebSiteBindings(UpgradeSetting.Host + ":" + UpgradeSetting.Port + ":"));
            if (hasSite)
            {
                MessageBox.Show("主机头和端口号已被其它站点占用,请修改主机头或端口号！", "请设置正确的WEB站点主机头或端口号", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            ShowNextForm();
        }

        private void ShowNextForm()
        {
                maimWindow.ShowDataSettingForm();
        }

        /// <summary>
        /// 设置升级时间
        /// </summary>
        /// <param name="dateTime"></param>
        internal void SetUpgradeTime(DateTime dateTime)
        {
            updateTime = dateTime;
            // The schedule panel is shown and Next and folder selection are disabled, so only the
            // timer or Cancel Time moves the flow on.
            gdUpgradeTime.Visibility = System.Windows.Visibility.Visible;
            lblUpgradeTime.Content = dateTime.ToString();
            btnNext.IsEnabled = false;
            btnSelectFolder.IsEnabled = false;

            // Any earlier timer is stopped before a new one replaces it, so only the newest
            // schedule keeps ticking.
            if (mDataTimer != null)
            {
                mDataTimer.Stop();
            }
            mDataTimer = new DispatcherTimer();
            mDataTimer.Interval = new TimeSpan(0, 0, 1);
            mDataTimer.Tick += new EventHandler(mDataTimer_Tick);
            mDataTimer.Start();
        }

        private void mDataTimer_Tick(object sender, EventArgs e)
        {
            DateTime currentTime = DateTime.Now;
            if (currentTime >= updateTime)
            {
                mDataTimer.Stop();
                // The timer is stopped first, so the validation messages can appear at most once.
                // The handler is called with a null RoutedEventArgs because it never reads its
                // arguments.
                btnNext_Click(btnNext, null);
            }
            else
            {
                TimeSpan lastTimeSpan = updateTime - currentTime;
                // Only the Hours, Minutes and Seconds parts are shown, without padding: 1 h 5 min
                // 3 s left shows "1:5:3", and whole days are not displayed.
                lblLastTime.Content = lastTimeSpan.Hours + ":" + lastTimeSpan.Minutes + ":" + lastTimeSpan.Seconds;
            }
        }

        private void btnSetTime_Click(object sender, RoutedEventArgs e)
        {
            // The time dialog is modal, owned by this control's window, and receives this control.
            new FormSetTime(this) { Owner = Window.GetWindow(this) }.ShowDialog();
        }

        private void btnCancelTime_Click(object sender, RoutedEventArgs e)
        {
            // Stopping the timer together with hiding the panel and re-enabling both buttons
            // undoes what SetUpgradeTime set up.
            if (mDataTimer != null)
            {
                mDataTimer.Stop();
            }
            gdUpgradeTime.Visibility = System.Windows.Visibility.Hidden;
            btnNext.IsEnabled = true;
            btnSelectFolder.IsEnabled = true;
        }
    }
}
