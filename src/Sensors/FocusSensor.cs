using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Controls;
using System.Windows.Threading;
using KnowSEnsor.REST.DataObjects;

namespace KnowSEnsor.Sensors
{
    /// <summary>
    /// Records which application and window have the focus: once a second it checks the
    /// foreground window, and raises an event of type "focus" when another window got the focus.
    /// While screenshots are enabled, each focus change also saves a PNG of that window.
    /// </summary>
    public class FocusSensor : ISensor, INotifyPropertyChanged
    {
        public event SensorDataDelegate SensorDataEvent;
        public event PropertyChangedEventHandler PropertyChanged;

        private Logger logger = new Logger(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name);

        private DispatcherTimer timer = new DispatcherTimer();
        private string screenshotDir;
        private bool isActive = true;
        private bool isRunning;
        private bool isStopable = true;

        // The window that has the focus now, and what was recorded of it.
        private IntPtr lastWindow = IntPtr.Zero;
        private string lastApplication;
        private string lastTitle;

        private TextBlock detailText = new TextBlock();
        private UserControl detailControl = new UserControl();

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll")]
        private static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        /// <summary>
        /// screenshotDir is the folder that the screenshots are saved in.
        /// </summary>
        public FocusSensor(string screenshotDir)
        {
            this.screenshotDir = screenshotDir;
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += new EventHandler(timer_Tick);
            detailText.Margin = new System.Windows.Thickness(4);
            detailText.TextWrapping = System.Windows.TextWrapping.Wrap;
            detailControl.Content = detailText;
        }

        public String SensorName
        {
            get { return "Focus Sensor"; }
        }

        public Boolean IsActive
        {
            get { return isActive; }
            set { isActive = value; }
        }

        /// <summary>
        /// Raises PropertyChanged when it changes, so that the sensor list's check box follows it.
        /// </summary>
        public Boolean IsRunning
        {
            get { return isRunning; }
            set
            {
                if (isRunning != value)
                {
                    isRunning = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("IsRunning"));
                    }
                }
            }
        }

        public Boolean IsStopable
        {
            get { return isStopable; }
            set { isStopable = value; }
        }

        public bool EnableScreenshots { get; set; }

        public void StartSensor()
        {
            timer.Start();
            IsRunning = true;
        }

        public void StopSensor()
        {
            timer.Stop();
            IsRunning = false;
        }

        public UserControl GetDetailControl()
        {
            return detailControl;
        }

        /// <summary>
        /// Ends the open focus now with an event of type "focus_end", and forgets the window, so
        /// that the focused window is recorded afresh when the sensor runs again.
        /// </summary>
        public void closeLastEventWhenStoppingSensor()
        {
            if (lastWindow != IntPtr.Zero)
            {
                RaiseEvent("focus_end", lastApplication, lastTitle);
                lastWindow = IntPtr.Zero;
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            IntPtr window = GetForegroundWindow();
            if (window == IntPtr.Zero || window == lastWindow)
            {
                return;
            }
            lastWindow = window;

            StringBuilder title = new StringBuilder(GetWindowTextLength(window) + 1);
            GetWindowText(window, title, title.Capacity);
            lastTitle = title.ToString();
            uint processId;
            GetWindowThreadProcessId(window, out processId);
            try
            {
                lastApplication = Process.GetProcessById((int)processId).ProcessName;
            }
            catch (ArgumentException)
            {
                // The process has ended since it had the focus.
                lastApplication = "";
            }

            detailText.Text = "Application: " + lastApplication + "\nWindow: " + lastTitle;
            RaiseEvent("focus", lastApplication, lastTitle);
            if (EnableScreenshots)
            {
                TakeScreenshot(window, lastApplication);
            }
        }

        private void RaiseEvent(string type, string application, string title)
        {
            if (SensorDataEvent != null)
            {
                EventData eventData = new EventData(Environment.UserName, Environment.MachineName, SensorName,
                    DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"), type, application,
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(title)));
                SensorDataEvent(this, eventData);
            }
        }

        /// <summary>
        /// Saves the window's rectangle of the screen as a PNG; a window without an area (such as
        /// a minimized one) gives none.
        /// </summary>
        private void TakeScreenshot(IntPtr window, string application)
        {
            RECT rect;
            GetWindowRect(window, out rect);
            int width = rect.Right - rect.Left;
            int height = rect.Bottom - rect.Top;
            if (width <= 0 || height <= 0)
            {
                return;
            }
            try
            {
                Directory.CreateDirectory(screenshotDir);
                string file = Path.Combine(screenshotDir, DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-" + application + ".png");
                using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(width, height))
                using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
                {
                    graphics.CopyFromScreen(rect.Left, rect.Top, 0, 0, new System.Drawing.Size(width, height));
                    bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Png);
                }
            }
            catch (Exception ex)
            {
                logger.log(ex);
            }
        }
    }
}
