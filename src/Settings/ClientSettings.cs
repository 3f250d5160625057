/*
 * Holds the user's client preferences, defaulting to notifications on between 08:00 and 16:00 and
 * screenshots on. ClientSettingsManager stores it with DataContractSerializer, which, given
 * [Serializable] and no data-contract attributes, writes the protected fields themselves rather
 * than the properties.
 */
using System;
using System.Windows;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.CompilerServices;

namespace KnowSEnsor.Settings
{
    [Serializable]
    class ClientSettings
    {
        protected TimeSpan notificationFrom = new TimeSpan(8, 00, 00);
        protected TimeSpan notificationTo = new TimeSpan(16, 00, 00);
        protected bool enableNotifications = true;
        protected bool enableScreenShots = true;

        public ClientSettings() { }


        /// <summary>
        /// No check that From precedes To; whatever is set is kept and saved.
        /// </summary>
        public TimeSpan NotificationTimeFrom
        {
            get { return notificationFrom; }
            set { notificationFrom = value; }
        }

        public TimeSpan NotificationTimeTo
        {
            get { return notificationTo; }
            set { notificationTo = value; }
        }

        public bool EnableNotifications
        {
            get { return enableNotifications; }
            set { enableNotifications = value; }
        }

        public bool EnableScreenshots
        {
            get { return enableScreenShots; }
            set { enableScreenShots = value; }
        }

    }
}
