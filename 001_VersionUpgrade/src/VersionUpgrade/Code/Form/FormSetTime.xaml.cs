/*
 * A dialog where the user picks a day and a time of day. The two are joined into one DateTime and
 * passed back to the UCSetting that opened it through SetUpgradeTime.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Upgrade
{
    /// <summary>
    /// FormSetTime.xaml 的交互逻辑
    /// </summary>
    public partial class FormSetTime : Window
    {
        UCSetting ucSetting = null;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ucs"></param>
        public FormSetTime(UCSetting ucs)
        {
            InitializeComponent();
            ucSetting = ucs;
            // Both pickers are limited to no earlier than the moment the dialog was built.
            tpUpgradeDate.MinDate = DateTime.Now;
            tpUpgradeime.MinDate = DateTime.Now;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DateTime selectTime = GetSelectedDateTime();
            ucSetting.SetUpgradeTime(selectTime);
            // Cancel closes without calling SetUpgradeTime, so the earlier upgrade time stays.
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Takes the day from the date picker and adds the hour, minute and second from the time
        /// picker; milliseconds are dropped. For example, a time of 14:30:05 gives midnight of the
        /// chosen day plus 14 h 30 min 5 s.
        /// </summary>
        private DateTime GetSelectedDateTime()
        {
            DateTime returnValue;
            DateTime selectDate = tpUpgradeDate.Value;
            returnValue = selectDate.Date;
            DateTime selectTime = tpUpgradeime.Value;
            returnValue = returnValue.AddHours(selectTime.Hour);
            returnValue = returnValue.AddMinutes(selectTime.Minute);
            returnValue = returnValue.AddSeconds(selectTime.Second);
            return returnValue;
        }
    }
}
