using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using KnowSEnsor.REST.DataObjects;

namespace KnowSEnsor.Sensors
{
    /// <summary>
    /// Owns the sensors and the local event store, and keeps the server status. The server
    /// settings come from the appSettings of App.config.
    /// </summary>
    public class SensorController
    {
        private List<ISensor> sensorList = new List<ISensor>();
        private FocusSensor focusSensor;
        private SQLClient sqlClient;

        private string serverUrl;
        private string serverObservationsUrl;
        private bool serverAutostart;
        private string serverPath;
        private string serverStatus = "Offline";

        /// <summary>
        /// Refreshes the server status every 5 seconds.
        /// </summary>
        private System.Timers.Timer statusTimer = new System.Timers.Timer(5000);

        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        public SensorController()
        {
            serverUrl = ConfigurationManager.AppSettings["ServerUrl"] ?? "http://localhost:8182/";
            serverObservationsUrl = ConfigurationManager.AppSettings["ServerObservationsUrl"] ?? "http://localhost:8182/observations";
            serverAutostart = "true".Equals(ConfigurationManager.AppSettings["ServerAutostart"], StringComparison.OrdinalIgnoreCase);
            serverPath = ConfigurationManager.AppSettings["ServerPath"] ?? "";

            // The SQLite file, its screenshots folder and client_config.cfg lie in the current
            // directory.
            string baseDir = Directory.GetCurrentDirectory();
            sqlClient = new SQLClient(baseDir);

            focusSensor = new FocusSensor(Path.Combine(baseDir, "screenshots"));
            focusSensor.SensorDataEvent += new SensorDataDelegate(sensor_DataEvent);
            sensorList.Add(focusSensor);
            startSensors(sensorList);

            statusTimer.Elapsed += (sender, e) => updateServerStatus();
            statusTimer.Start();
        }

        private void sensor_DataEvent(Object sender, Object data)
        {
            sqlClient.Send(data, ((IData)data).toLogString());
        }

        public List<ISensor> GetSensorList()
        {
            return sensorList;
        }

        public void startSensors(List<ISensor> sensors)
        {
            foreach (ISensor sensor in sensors)
            {
                sensor.StartSensor();
            }
        }

        public void stop()
        {
            foreach (ISensor sensor in sensorList)
            {
                sensor.StopSensor();
            }
        }

        public void enableScreenshots(bool enable)
        {
            focusSensor.EnableScreenshots = enable;
        }

        public string getServerDetails()
        {
            return serverUrl;
        }

        public string getServerObservationsTabUrl()
        {
            return serverObservationsUrl;
        }

        public bool getServerAutostart()
        {
            return serverAutostart;
        }

        public string getServerPath()
        {
            return serverPath;
        }

        /// <summary>
        /// "Online" when the last check reached the server's web address, else "Offline".
        /// </summary>
        public string getServerStatus()
        {
            return serverStatus;
        }

        public void updateServerStatus()
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(serverUrl);
                request.Timeout = 3000;
                using (WebResponse response = request.GetResponse())
                {
                    serverStatus = "Online";
                }
            }
            catch (Exception ex)
            {
                // An error answer holds its connection until it is closed.
                (ex as WebException)?.Response?.Close();
                serverStatus = "Offline";
            }
        }

        /// <summary>
        /// Seconds since the last keyboard or mouse input.
        /// </summary>
        public uint getIdleSeconds()
        {
            LASTINPUTINFO lastInput = new LASTINPUTINFO();
            lastInput.cbSize = (uint)Marshal.SizeOf(lastInput);
            GetLastInputInfo(ref lastInput);
            return ((uint)Environment.TickCount - lastInput.dwTime) / 1000;
        }

        public string getVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
