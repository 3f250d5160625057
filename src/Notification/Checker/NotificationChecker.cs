using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using KnowSEnsor.Sensors;
using KnowSEnsor.REST.DataObjects;
using KnowSEnsor.Settings;
using System.Windows;

namespace KnowSEnsor.Notification.Checker
{
    /// <summary>
    /// Polls the server for prompts during the configured hours and shows each one as a
    /// Yes/No/Later box. Prompts put off with Later come back through a 30 minute timer.
    /// </summary>
    class NotificationChecker
    {
        private SensorController sensorController;

        // logging
        Logger logger = new Logger(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name);

        // get the operating system
        System.Version osver = System.Environment.OSVersion.Version;

        /// <summary>
        /// Interval in ms for the reminder timer (30 minutes)
        /// </summary>
        private System.Timers.Timer reminderTimer = new System.Timers.Timer(1000 * 60 * 30);


        /// <summary>
        /// List for the notifications, which should were requested for showing later
        /// </summary>
        private List<NotificationData> laterNotifications = new List<NotificationData>();


        public NotificationChecker(SensorController sensorController)
        {
            this.sensorController = sensorController;
            this.reminderTimer.Elapsed+=new System.Timers.ElapsedEventHandler(reminderTimer_Elapsed);
            // The reminder timer only runs while laterNotifications has entries; ShowNotification
            // starts it when Later is chosen.
            this.reminderTimer.Enabled = false;
            this.reminderTimer.AutoReset = true;
        }

        /// <summary>
        /// Each tick shows at most one deferred prompt, the oldest first.
        /// </summary>
        void reminderTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {   
            // The list is shared with the polling thread and with other ticks, so a prompt is
            // taken from it under the lock and shown outside it.
            NotificationData notification = null;
            lock (this.laterNotifications)
            {
                // We still have to show some notifications, so show one of them
                if (this.laterNotifications.Count > 0)
                {
                    notification = this.laterNotifications.ElementAt(0);
                    this.laterNotifications.RemoveAt(0);

                    // Disable the timer if we don't have any more notifications to show.
                    if (this.laterNotifications.Count == 0)
                    {
                        // Stopped before showing because the message box blocks. Choosing Later again
                        // adds the prompt back and restarts the timer.
                        this.reminderTimer.Stop();
                    }
                }
            }
            if (notification != null)
            {
                this.ShowNotification(notification);
            }
            
            if (this.laterNotifications.Count == 0)
            {
                this.reminderTimer.Stop();
            }
        }

        /// <summary>
        /// Never returns, so it must be called on a thread of its own.
        /// </summary>
        public void Run()
        {
            // Define our own custom message boxes, so the action is more intuitive for the user
            System.Windows.Forms.MessageBoxManager.OK = "OK";
            System.Windows.Forms.MessageBoxManager.Cancel = "Cancel";
            System.Windows.Forms.MessageBoxManager.Yes = "Yes";
            System.Windows.Forms.MessageBoxManager.No = "No";
            System.Windows.Forms.MessageBoxManager.Abort = "Abort";
            // The captions set above apply to message boxes shown after Register.
            System.Windows.Forms.MessageBoxManager.Register();

            // The check comes before the five minute sleep, so the first poll happens at once.
            while (true)
            {
                //  Get settings first and only proceed if notifications are enabled
                if (ClientSettingsManager.Instance.Settings.EnableNotifications)
                {
                    //  Now check if we are in the interval for notifications
                    DateTime now = DateTime.Now;
                    // The date is dropped so the time of day compares with the TimeSpan settings;
                    // both ends of the range are inclusive.
                    TimeSpan currentTime =
                        new TimeSpan(now.Hour, now.Minute, now.Second);

                    if (currentTime >= ClientSettingsManager.Instance.Settings.NotificationTimeFrom
                        && currentTime <= ClientSettingsManager.Instance.Settings.NotificationTimeTo)
                    {
                        this.CheckNotifications();
                    }
                }

                //  Sleep until next try
                System.Threading.Thread.Sleep(1000 * 60 * 5);
                
            }
        }

       

        #region Communication with KC

        /// <summary>
        /// Checks if there are notifications to show. If there are some, execute them
        /// </summary>
        private bool CheckNotifications()
        {
            // Call KC
            try
            {
                //  Build the url
                String url = ServerConfiguration.Instance.BasUrl + "KCNotifications";

                //  Request notifications for today
                System.Net.HttpWebRequest webRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
                webRequest.ContentType = "application/json";
                webRequest.Method = "GET";

                //  Get the response
                System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)webRequest.GetResponse();
                using (System.IO.Stream s = response.GetResponseStream())
                {
                    using (System.IO.TextReader tr = new System.IO.StreamReader(s))
                    {
                        //  Decode the response
                        String response_text = tr.ReadToEnd();
                        // The body must decode to a JSON array. Anything else fails here and is
                        // logged by the general catch.
                        System.Collections.ArrayList decoded = (System.Collections.ArrayList)Procurios.Public.JSON.JsonDecode(response_text);

                        //  Depending on the notification command execute one action
                        foreach (dynamic entry in decoded)
                        {
                            // Prompts are shown one after another, and each box blocks until
                            // answered, so later entries wait.
                            NotificationData notification = new NotificationData(entry);

                            this.ShowNotification(notification);


                        }

                        return true;
                    }
                }

            }
            catch (System.Net.WebException e)
            {
                if (e.Status == System.Net.WebExceptionStatus.ConnectFailure)
                {
                    logger.log("KnowServer not available");
                }
                else
                {
                    logger.log(e);
                }
                e.Response?.Close();
            }
            catch (Exception e) { logger.log(e); }

            // Reached only when the request or decoding failed.
            return false;
        }

        private void ShowNotification(NotificationData notification)
        {
            // Re-registered so the Cancel button reads "Later" for this prompt only; the caption
            // goes back to "Cancel" at the end.
            System.Windows.Forms.MessageBoxManager.Unregister();

            System.Windows.Forms.MessageBoxManager.Cancel = "Later";
            System.Windows.Forms.MessageBoxManager.Register();        

            MessageBoxResult result = MessageBox.Show(notification.message, "KnowSelf Prompt", MessageBoxButton.YesNoCancel);

            // Unknown actions do nothing on Yes, and No just drops the prompt.
            if (result == MessageBoxResult.Yes)
            {
                // OPEN KNOWSELF
                if (notification.action == "open_knowself")
                {
                    this.OpenKnowself();
                }
                // WRITE TO DIARY
                else if(notification.action == "write_to_diary")
                {
                    this.WriteToDiary();
                }
                else if (notification.action == "record_project")
                {
                    this.RecordProject();
                }
            }
            // ASK LATER
            else if (result == MessageBoxResult.Cancel)
            {
                // Deferred prompts queue in arrival order and the timer shows one per 30 minute
                // interval.
                lock (this.laterNotifications)
                {
                    this.laterNotifications.Add(notification);
                }
                this.reminderTimer.Enabled = true;
                this.reminderTimer.Start();
            }

            System.Windows.Forms.MessageBoxManager.Unregister();

            System.Windows.Forms.MessageBoxManager.Cancel = "Cancel";
            System.Windows.Forms.MessageBoxManager.Register();
        }


        private void OpenKnowself()
        {
            String serverDetailsUrl = this.sensorController.getServerDetails();

            // Where this version test passes, the URL goes to explorer.exe in quotes so it stays
            // one argument. Otherwise it goes straight to the shell.
            if (osver >= new Version(6, 2))
            {
                Process.Start("explorer.exe", "\""+serverDetailsUrl+"\"");
            }
            else
            {
                Process.Start(serverDetailsUrl);
            }
        }

        private void WriteToDiary()
        {
            String diaryUrl = this.sensorController.getServerObservationsTabUrl();

            if (osver >= new Version(6, 2))
            {
                Process.Start("explorer.exe", "\"" + diaryUrl + "\"");
            }
            else
            {
                Process.Start(diaryUrl);
            }
        }

        /// <summary>
        /// Only shows the dialog and returns once it is closed.
        /// </summary>
        private void RecordProject()
        {
            // Ask user if he wants to stop current recording in order to start a new recording
            StartRecordingForm startRecordingForm = new StartRecordingForm();

            startRecordingForm.ShowDialog();
        }

        #endregion

    }
}
