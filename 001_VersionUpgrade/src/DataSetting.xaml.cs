/*
 * A wizard page that collects where the database files go and how to reach and log in to the
 * server. On Next it checks the fields and copies them into the shared static UpgradeSetting, then
 * has SqlHelperExtend check them. If the check passes, or the existing database is dropped and
 * recreated, MainWindow moves on to the unzip step. Back returns to MainWindow's settings step.
 * The constructor must get the MainWindow, because all navigation goes through it.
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
    /// DataSetting.xaml 的交互逻辑
    /// </summary>
    public partial class DataSetting : UserControl
    {
        /// <summary>
        /// Host window, set only in the constructor; both navigation buttons call into it.
        /// </summary>
        MainWindow maimWindow = null;

        DateTime updateTime = DateTime.MinValue;
        //验证计时器
        private DispatcherTimer mDataTimer = null;        

        public DataSetting(MainWindow window)
        {
            InitializeComponent();
            maimWindow = window;
        }

        private void btnSelectFolder_Click(object sender, RoutedEventArgs e)
        {
            // The result of ShowDialog is not checked; only a non-empty selected path is copied,
            // so a dialog with no selection leaves the text box as it was.
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.ShowDialog();
            if (dialog.SelectedPath != string.Empty)
                txtDatabaseFilePath.Text = dialog.SelectedPath;
        }

        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            maimWindow.ShowSettingForm();
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // Only this check compares the raw text; the next three trim first, so a blank of
            // spaces fails those but not this one. The password is never required, so an empty
            // password goes through.
            if (txtDatabaseFilePath.Text == "")
            {
                MessageBox.Show("请正确选择数据库文件存放目录！","未选择数据库文件存放目录", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (txtDatabaseServer.Text.Trim() == "")
            {
                MessageBox.Show("请正确设置需要访问的数据库服务器！", "未设置数据库服务器", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (txtDatabaseName.Text.Trim() == "")
            {
                MessageBox.Show("请正确设置需要数据库名称！", "未设置数据库名称", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (txtUserName.Text.Trim() == "")
            {
                MessageBox.Show("请正确设置访问数据库服务器的登录名！", "未设置数据库访问登录名", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Values are written to the shared settings before the server check, so they stay
            // there even when the check below fails.
            UpgradeSetting.DatabaseFilePath = txtDatabaseFilePath.Text.Trim();
            UpgradeSetting.DatabaseServer = txtDatabaseServer.Text.Trim();
            UpgradeSetting.DatabaseName = txtDatabaseName.Text.Trim();
            UpgradeSetting.UserName = txtUserName.Text.Trim();
            UpgradeSetting.Password = txtPassword.Text.Trim();

            // Null or empty means the settings are usable. The exact text "OnExistDataBase" means
            // a database of that name already exists. Any other text is an error to show.
            string strMessage = SqlHelperExtend.CheckDatabaseSetting(UpgradeSetting.DatabaseServer,
                UpgradeSetting.DatabaseName, UpgradeSetting.DatabaseFilePath, UpgradeSetting.UserName, UpgradeSetting.Password);
            if (!string.IsNullOrEmpty(strMessage))
            {
                if (strMessage == "OnExistDataBase")
                {
                    MessageBoxResult result = MessageBox.Show("数据库" + UpgradeSetting.DatabaseName + "已经存在，删除现有数据库请选“是”！重新输入数据库名称选“否”", "数据库设置出错", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                    // Yes drops the existing database and creates it again under DatabaseFilePath.
                    // No does nothing more, so the user stays on this page to enter another name.
                    if (result == MessageBoxResult.Yes) //删除已有的数据库
                    {
                        strMessage = SqlHelperExtend.DeleteDatabase(UpgradeSetting.DatabaseServer,UpgradeSetting.DatabaseName, UpgradeSetting.UserName, UpgradeSetting.Password);
                        if (strMessage != "")
                            MessageBox.Show(strMessage + "\r\n,请手动删除该数据库或者重新输入数据库名称！", "删除数据库出错", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        else
                        {
                            strMessage = SqlHelperExtend.CreateDatabase(UpgradeSetting.DatabaseServer, UpgradeSetting.DatabaseName, UpgradeSetting.DatabaseFilePath, UpgradeSetting.UserName, UpgradeSetting.Password);
                            if (strMessage != "")
                            {
                                if (UpgradeSetting.DatabaseServer != "(local)" && UpgradeSetting.DatabaseServer != "127.0.0.1")
                                    strMessage += "\r\n最可能的原因是路径不存在,请手动创建好路径" + UpgradeSetting.DatabaseFilePath + "或把路径删除使数据库创建在默认位置.";
                                MessageBox.Show(strMessage, "数据库设置出错", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }
                            else
                                ShowNextForm();
                        }
                    }
                }
                else 
                {
                    MessageBox.Show(strMessage, "数据库设置出错", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }
            else 
                ShowNextForm();
        }

        /// <summary>
        /// Next step of the wizard, reached only after the database check or recreate succeeds.
        /// </summary>
        private void ShowNextForm()
        {

                maimWindow.ShowUnzipForm();
        }
    }
}
