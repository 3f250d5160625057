using System.Windows;
using KnowSEnsor.Settings;
using System;

namespace KnowSEnsor
{
    /// <summary>
    /// Interaction logic for SettingsForm.xaml
    /// </summary>
    public partial class SettingsForm : Window
    {
        // the interval in minutes (15, 30 or 60) which the new notification time should consider
        private int minutesInterval = 15;

        /// <summary>
        /// Given the new screenshot setting after each save; may be null.
        /// </summary>
        private ManipulateScreenshotsDelegate changeDelegate;

        public SettingsForm(ManipulateScreenshotsDelegate del)
        {
            InitializeComponent();
            changeDelegate = del;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Initialise the combo box
            for (int hour = 0; hour < 24; hour++)
            {
                // With a 15 minute step this yields 96 entries, 00:00:00 to 23:45:00, and both
                // boxes get the same list.
                for (int min = 0; min < 60; min += this.minutesInterval)
                {
                    TimeSpan time = new TimeSpan(hour, min, 0);
                    // Anonymous items: DisplayMemberPath and SelectedValuePath below look up Text
                    // and Value by name, so those property names must stay in step.
                    cbkNotificationsFrom.Items.Add(new {Text = time.ToString(), Value = time});
                    cbkNotificationsTo.Items.Add(new {Text = time.ToString(), Value = time});
                }
            }

            // set up the combobox
            cbkNotificationsFrom.DisplayMemberPath = "Text";
            cbkNotificationsFrom.SelectedValuePath = "Value";
            cbkNotificationsTo.DisplayMemberPath = "Text";
            cbkNotificationsTo.SelectedValuePath = "Value";

            // Get settings & fill the combo
            this.LoadSettings();
        }

        /// <summary>
        /// Load the settings into the view elements
        /// </summary>
        private void LoadSettings()
        {
            // Selection matches by TimeSpan value, so a stored time that is not on a listed step
            // leaves the box with no selection.
            this.cbkNotificationsFrom.SelectedValue = ClientSettingsManager.Instance.Settings.NotificationTimeFrom;
            this.cbkNotificationsTo.SelectedValue = ClientSettingsManager.Instance.Settings.NotificationTimeTo;

            this.chkNotificationsEnabled.IsChecked= ClientSettingsManager.Instance.Settings.EnableNotifications;
            this.chkScreenshotsEnabled.IsChecked = ClientSettingsManager.Instance.Settings.EnableScreenshots;
        }

        /// <summary>
        /// Save the given values
        /// </summary>
        private void SaveSettings()
        {
            // Both boxes need a selection here, since SelectedValue is cast straight to TimeSpan.
            ClientSettingsManager.Instance.Settings.NotificationTimeFrom = (TimeSpan)this.cbkNotificationsFrom.SelectedValue;
            ClientSettingsManager.Instance.Settings.NotificationTimeTo = (TimeSpan)this.cbkNotificationsTo.SelectedValue;
            ClientSettingsManager.Instance.Settings.EnableNotifications = (bool)this.chkNotificationsEnabled.IsChecked;

            ClientSettingsManager.Instance.Settings.EnableScreenshots = (bool)this.chkScreenshotsEnabled.IsChecked;
            // Save the settings
            ClientSettingsManager.Instance.Save();

            // Called after Save so the receiver acts on the value already stored.
            if (changeDelegate != null) changeDelegate(ClientSettingsManager.Instance.Settings.EnableScreenshots);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // On failed validation the form stays open with the user's choices intact.
            if (this.validateSettings())
            {
                this.SaveSettings();
                this.Close();
            }
        }

        /// <summary>
        /// Validate the options selected (valid ranges, and so on ... )
        /// </summary>
        /// <returns></returns>
        private bool validateSettings()
        {
            // Checking for valid time ranges
            if ((bool)chkNotificationsEnabled.IsChecked && (TimeSpan)cbkNotificationsFrom.SelectedValue >= (TimeSpan)cbkNotificationsTo.SelectedValue)
            {
                // From must be strictly earlier than To, so a range past midnight such as 22:00 to
                // 06:00 is refused. No check is made when notifications are off.
                MessageBox.Show("Please choose a valid time range for noticications!", "Notifications timerane not valid!");
                return false;
            }

            return true;
        }


        private void bntCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
