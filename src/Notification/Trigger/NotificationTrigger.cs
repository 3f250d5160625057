using System;
using KnowSEnsor.Settings;

namespace KnowSEnsor.Notification.Trigger
{
    /// <summary>
    /// Asks the server every 30 minutes, during the configured hours, to queue the prompts that
    /// are due. NotificationChecker then fetches and shows them.
    /// </summary>
    class NotificationTrigger
    {
        // logging
        Logger logger = new Logger(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name);

        /// <summary>
        /// Never returns, so it must be called on a thread of its own.
        /// </summary>
        public void Run()
        {
            while (true)
            {
                this.TriggerNotifications();

                //  Sleep until next try
                System.Threading.Thread.Sleep(1000 * 60 * 30);
            }
        }

        /// <summary>
        /// One pass: while notifications are enabled and the time of day lies inside the
        /// configured hours (both ends inclusive), asks the server to queue the due prompts.
        /// Returns true when the server was asked and answered.
        /// </summary>
        internal bool TriggerNotifications()
        {
            if (!ClientSettingsManager.Instance.Settings.EnableNotifications)
            {
                return false;
            }
            DateTime now = DateTime.Now;
            TimeSpan currentTime = new TimeSpan(now.Hour, now.Minute, now.Second);
            if (currentTime < ClientSettingsManager.Instance.Settings.NotificationTimeFrom
                || currentTime > ClientSettingsManager.Instance.Settings.NotificationTimeTo)
            {
                return false;
            }

            try
            {
                String url = ServerConfiguration.Instance.BasUrl + "KCNotificationTrigger";
                System.Net.HttpWebRequest webRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
                webRequest.Method = "GET";
                using (System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)webRequest.GetResponse())
                {
                    return true;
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

            return false;
        }
    }
}
