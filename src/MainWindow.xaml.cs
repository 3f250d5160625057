/*
 * Hosts the sensor's main window and its system-tray menu, and runs an external server process
 * alongside them. The constructor builds the tray and window menus, subscribes to project updates
 * from ServerConfiguration, starts a one-second status timer and, when autostart is configured,
 * looks for Java and launches the server; the sensors themselves come from the SensorController
 * passed in. On every tick the tray entries are enabled or disabled to follow the server's
 * reported status. Private mode stops the sensors and starts a second timer whose interval doubles
 * each time the user declines to leave. Closing the window only hides it unless Exit set
 * user_exit; for an autostarted server, Exit first sends a shutdown and waits until the server is
 * no longer online.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using System.ComponentModel;
using System.Threading;
using KnowSEnsor.Sensors;
using System.Reflection;
using KnowSEnsor.Settings;
using KnowSEnsor.REST.DataObjects;
using Microsoft.Win32;

namespace KnowSEnsor
{
    /// <summary>
    /// Lets another form switch screenshots on or off through this window; the window's handler
    /// applies the setting and returns true.
    /// </summary>
    public delegate bool ManipulateScreenshotsDelegate(bool enable);
    /// <summary>
    /// Signature for project-list updates: the table maps string keys to ProjectData, and the
    /// activity is null when nothing is being recorded.
    /// </summary>
    public delegate void ProjectsUpdatedDelegate(Hashtable projects, ActitityData recordingActivity);

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        System.Windows.Forms.ContextMenu trayMenu = new System.Windows.Forms.ContextMenu();

        /// <summary>
        /// Logger named after the declaring class, which reflection resolves when the field is
        /// initialised.
        /// </summary>
        private Logger logger = new Logger(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name);

        private SensorController _sensorController;
        private string application_name = "KnowSensor";
        /// <summary>
        /// Captured once and compared against 6.2 to choose how server URLs are opened.
        /// </summary>
        private Version osver = Environment.OSVersion.Version;

        //Systray
        //Menu
        private System.Windows.Controls.MenuItem menuOpenApp = new System.Windows.Controls.MenuItem();
        private System.Windows.Controls.MenuItem menuMinimize = new System.Windows.Controls.MenuItem();
        private System.Windows.Controls.MenuItem menuSeparator = new System.Windows.Controls.MenuItem();
        private System.Windows.Controls.MenuItem menuSeparator2 = new System.Windows.Controls.MenuItem();

        //Windows Context Menu (right mouse button)

        private System.Windows.Forms.MenuItem trayOpenApp = new System.Windows.Forms.MenuItem();
        /// <summary>
        /// Tray entries are enabled and disabled by _timer_Tick according to the server status, and
        /// that handler tests trayOpenApp's state.
        /// </summary>
        private System.Windows.Forms.MenuItem trayOpenObservations = new System.Windows.Forms.MenuItem();
        private System.Windows.Forms.MenuItem trayShowSensor = new System.Windows.Forms.MenuItem();
        private System.Windows.Forms.MenuItem trayExit = new System.Windows.Forms.MenuItem();
        /// <summary>
        /// Submenu holding "New Project", a separator and one entry for each known project, kept up
        /// to date by ProjectsChanged.
        /// </summary>
        private System.Windows.Forms.MenuItem trayProjects = new System.Windows.Forms.MenuItem();
        private System.Windows.Forms.MenuItem trayAddNewProject = new System.Windows.Forms.MenuItem();
        /// <summary>
        /// Its Checked flag is the only record of whether private mode is on.
        /// </summary>
        private System.Windows.Forms.MenuItem trayPrivateMode = new System.Windows.Forms.MenuItem();
        /// <summary>
        /// Its text doubles as the screenshot state: Screenshots_Click reads it to decide which way
        /// to toggle.
        /// </summary>
        private System.Windows.Forms.MenuItem trayScreenshots = new System.Windows.Forms.MenuItem();
        private System.Windows.Forms.MenuItem traySettings = new System.Windows.Forms.MenuItem();
        /// <summary>
        /// Maps each project key to the tray MenuItem built for it, so repeated updates reuse and
        /// rename items instead of adding new ones.
        /// </summary>
        private System.Collections.Hashtable projectItems = new System.Collections.Hashtable();
        private System.Collections.Hashtable projectDataItems = new System.Collections.Hashtable();

        /// <summary>
        /// Disposed in Exit_Click, in Window_Closing and on the Java-not-found path before the
        /// process ends.
        /// </summary>
        private NotifyIcon trayIcon;

        /// <summary>
        /// Set by StartServer; StopServer writes to its standard input only when it was started
        /// with input redirected.
        /// </summary>
        Process serverProcess;

        /// <summary>
        /// Set only by Exit_Click; OnClosing uses it to tell a real exit from the close box, which
        /// merely hides the window.
        /// </summary>
        private Boolean user_exit;

        /// <summary>
        /// Ticks every second on the thread that created it, refreshing menu enablement and the
        /// status line.
        /// </summary>
        private System.Windows.Forms.Timer _timer;
        /// <summary>
        /// Private-mode reminder: started at 30 minutes and doubled after each refusal.
        /// </summary>
        private System.Windows.Forms.Timer privateTimer;
        /// <summary>
        /// Java bin directory read from the registry, with a trailing backslash, or empty when the
        /// lookup fails; reused to write the fallback batch file.
        /// </summary>
        private string lastInstalledJavaRegistry;

        #region Event Handler

        protected void Exit_Click(Object sender, EventArgs e)
        {
            // Set before Close so that OnClosing lets the window close instead of hiding it.
            user_exit = true;

            if (_sensorController.getServerAutostart()) //only stop server if it was started by sensor
            {
                // Blocks until the server reports offline, so the process does not end while the
                // server is still shutting down; without the shutdown sent (e.g. "/log") it
                // does not wait.
                if (this.StopServer())
                {
                    this.checkServerDown();
                }
            }

            trayIcon.Dispose();
            this.Close();
            logger.log("User exited " + application_name);

            // Ends the process outright after the window is closed, so other open forms or timers
            // cannot keep it running.
            Environment.Exit(Environment.ExitCode);
        }

        protected void Private_Click(Object sender, EventArgs e)
        {
            // The checked state is the toggle: unchecked means the click enters private mode.
            if (!trayPrivateMode.Checked)
            {
                trayPrivateMode.Checked = true;
                // Stops the sensors through the controller; afterwards the focus sensor is told to
                // close its last open event.
                _sensorController.stop();

                List<ISensor> sensors = _sensorController.GetSensorList();
                FocusSensor fs;
                foreach (ISensor s in sensors)
                {
                    // Matched by display name; only a sensor reporting exactly this name is cast
                    // and has its open event closed.
                    if (s.SensorName == "Focus Sensor")
                    {
                        fs = (FocusSensor)s;
                        fs.closeLastEventWhenStoppingSensor();
                    }
                }

                // The interval is reset to 30 minutes on each entry, undoing any doubling from an
                // earlier private session.
                this.privateTimer.Interval = 1800000; //30 min
                this.privateTimer.Start();
                // Start time that privateTimer_Tick reads to report how long private mode has
                // lasted.
                this.privateModeStartTime = DateTime.Now;
            }
            else
            {
                this.privateTimer.Stop();
                trayPrivateMode.Checked = false;
                // Leaving private mode passes the controller's full sensor list back to
                // startSensors.
                List<ISensor> sensors = _sensorController.GetSensorList();
                _sensorController.startSensors(sensors);
            }
        }

        /// <summary>
        /// Toggles using the menu text as state; ChangeSensorScreenshots keeps that text in step
        /// with the actual setting.
        /// </summary>
        protected void Screenshots_Click(Object sender, EventArgs e)
        {
            if (this.trayScreenshots.Text == "Disable Screenshots")
            {
                this._sensorController.enableScreenshots(false);
                this.trayScreenshots.Text = "Enable Screenshots";
            }
            else
            {
                this._sensorController.enableScreenshots(true);
                this.trayScreenshots.Text = "Disable Screenshots";
            }
        }

        /// <summary>
        /// Applies a screenshot setting and sets the menu text to offer the opposite action;
        /// SettingsForm receives it as a callback, and it always returns true.
        /// </summary>
        protected bool ChangeSensorScreenshots(bool enable)
        {
            this._sensorController.enableScreenshots(enable);
            this.trayScreenshots.Text = enable ? "Disable Screenshots" : "Enable Screenshots";
            return true;
        }

        protected void SetSensorSettings()
        {
            // Applies the saved EnableScreenshots value at startup, replacing the constructor's
            // default "Disable Screenshots" text when screenshots are off.
            this.ChangeSensorScreenshots(Settings.ClientSettingsManager.Instance.Settings.EnableScreenshots);
        }

        protected void Hide_Click(Object sender, EventArgs e)
        {
            logger.log("User hides " + application_name);
            this.Hide();
        }

        protected void Show_Click(Object sender, EventArgs e)
        {
            // Restores the normal state before showing, so a window that was minimised comes back
            // at full size.
            this.WindowState = System.Windows.WindowState.Normal;
            logger.log("User shows " + application_name);
            this.Show();
            this.Focus();
        }

        /// <summary>
        /// Opens the server URL with the system handler; OpenObservations_Click and
        /// trayIcon_DoubleClick make the same choice of launcher.
        /// </summary>
        protected void OpenTaskDetection_Click(Object sender, EventArgs e)
        {
            String serverUrl = _sensorController.getServerDetails();
            logger.log("User starts " + application_name + " using " + serverUrl);

            // Windows 8 reports version 6.2, so 6.2 and later route the quoted URL through
            // explorer.exe, while earlier versions hand it straight to the shell.
            if (osver >= new Version(6, 2)) //if Windows 8 or later
            {
                Process.Start("explorer.exe", "\"" + serverUrl + "\"");
            }
            else
            {
                Process.Start(serverUrl);
            }
        }

        #endregion

        #region SystemTrayIcon

        /// <summary>
        /// Uses the same opening logic as OpenTaskDetection_Click, but for the controller's
        /// observations URL.
        /// </summary>
        protected void OpenObservations_Click(Object sender, EventArgs e)
        {
            String serverUrl = _sensorController.getServerObservationsTabUrl();
            logger.log("User starts " + application_name + " using " + serverUrl);

            if (osver >= new Version(6, 2)) //if Windows 8 or later
            {
                Process.Start("explorer.exe", "\"" + serverUrl + "\"");
            }
            else
            {
                Process.Start(serverUrl);
            }
        }

        private DateTime privateModeStartTime;
        /// <summary>
        /// Reports how long private mode has lasted and offers to leave it. On No the interval
        /// doubles, so reminders come 30 minutes after entry, then 60 and 120 minutes after each
        /// previous reminder.
        /// </summary>
        private void privateTimer_Tick(object sender, EventArgs e)
        {
            TimeSpan ts = DateTime.Now - this.privateModeStartTime;
            // Hours come from the total elapsed time; minutes come from the Minutes component,
            // which counts minutes past the hour.
            int hours = (int)ts.TotalHours;
            int minutes = ts.Minutes;
            // Rounds to the nearest minute: 29 min 45 s is shown as 30 minutes.
            if (ts.Seconds >= 30)
            {
                minutes++;
            }
            string message;
            // Example: after 90 minutes, hours is 1 and minutes is 30, so the message reads "1
            // hours and 30 minutes".
            if(hours > 0)
            {
                message = "You have been for " + hours.ToString() + " hours and " + minutes.ToString() + " minutes in private mode. Would you like to exit the private mode now?";
            }
            else
            {
                message = "You have been for " + minutes.ToString() + " minutes in private mode. Would you like to exit the private mode now?";
            }
            var result = System.Windows.MessageBox.Show(message, "Exit the private mode?", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                // Same steps as the leave branch of Private_Click.
                this.privateTimer.Stop();
                trayPrivateMode.Checked = false;
                List<ISensor> sensors = _sensorController.GetSensorList();
                _sensorController.startSensors(sensors);
            }
            else
            {
                // Declining doubles the wait: 30 minutes becomes 60, then 120.
                this.privateTimer.Interval *= 2;
            }
        }

        /// <summary>
        /// Enables the menu items when the server reports "Online" and disables them otherwise,
        /// then refreshes the status text.
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e)
        {
            //Check if server is up and menus clickable
            if (_sensorController.getServerStatus() == "Online")
            {
                // Guarded by the current state, so the items are enabled once per
                // offline-to-online transition rather than on every tick.
                if (menuOpenApp.IsEnabled == false)
                {
                    menuOpenApp.IsEnabled = true;
                    trayOpenObservations.Enabled = false;
                }
                if (trayOpenApp.Enabled == false)
                {
                    trayOpenApp.Enabled = true;
                    trayOpenObservations.Enabled = true;
                    trayProjects.Enabled = true;
                    trayPrivateMode.Enabled = true;
                    trayScreenshots.Enabled = true;
                }
            }
            else
            {
                // Any status other than exactly "Online" counts as down.
                menuOpenApp.IsEnabled = false;

                trayOpenApp.Enabled = false;
                trayOpenObservations.Enabled = false;
                trayProjects.Enabled = false;
                trayPrivateMode.Enabled = false;
                trayScreenshots.Enabled = false;
            }

            // Shows the controller's idle-second count and the server status, refreshed every
            // second.
            counterDisplay.Text = "[Seconds without event: " + _sensorController.getIdleSeconds() + " ] " + "[Server: " + _sensorController.getServerStatus() + "]";

        }
        #endregion
        /// <summary>
        /// Sets up the tray items before InitializeComponent and then the XAML elements.
        /// _sensorController is assigned before the timer is started and before the server is
        /// started, and both of those read it.
        /// </summary>
        public MainWindow(SensorController sensorController)
        {
            // Create the tray menu.
            this.trayOpenApp.Text = "Open KnowSelf";
            this.trayOpenApp.Click += new EventHandler(OpenTaskDetection_Click);
            this.trayShowSensor.Text = "KnowSensor";
            this.trayShowSensor.Click += new EventHandler(Show_Click);
            this.trayExit.Text = "Exit";
            this.trayExit.Click += new EventHandler(Exit_Click);
            this.trayPrivateMode.Text = "Private Mode";
            this.trayPrivateMode.Click += new EventHandler(Private_Click);
            this.trayScreenshots.Text = "Disable Screenshots";
            this.trayScreenshots.Click += new EventHandler(Screenshots_Click);
            this.trayOpenObservations.Text = "Write to Diary"; 
            this.trayOpenObservations.Click += new EventHandler(OpenObservations_Click);
            this.traySettings.Text = "Settings";
            this.traySettings.Click += new EventHandler(this.traySettings_Click);

            this.trayProjects.Text = "Record a Project";
            this.trayAddNewProject.Text = "New Project";
            this.trayAddNewProject.Click += new EventHandler(this.NewProjectItem_Click);
            this.trayProjects.MenuItems.Add(trayAddNewProject);
            // A "-" caption renders as a separator, so projects added later appear below it.
            this.trayProjects.MenuItems.Add("-");

            this.trayMenu.MenuItems.Add(trayOpenApp);
            this.trayMenu.MenuItems.Add(this.trayShowSensor);
            // Enabled here, but the first timer tick disables it until the server reports Online.
            this.trayProjects.Enabled = true;
            this.trayMenu.MenuItems.Add(this.trayProjects);

            this.trayMenu.MenuItems.Add(this.trayOpenObservations);
            this.trayMenu.MenuItems.Add(this.trayPrivateMode);
            this.trayMenu.MenuItems.Add(this.trayScreenshots);
            this.trayMenu.MenuItems.Add(this.traySettings);

            this.trayMenu.MenuItems.Add(this.trayExit);

            // Create a tray icon; fall back to a standard system icon
            // if the custom icon cannot be loaded.
            trayIcon = new NotifyIcon();
            trayIcon.Text = "KnowSelf";
            try
            {
                // A relative path, resolved against the current working directory.
                Icon icon = new Icon(@"configuration/kc.ico");
                trayIcon.Icon = icon;
            }
            catch (Exception e)
            {
                // Any failure to load the file, not only a missing file, falls back to the system
                // application icon.
                trayIcon.Icon = new Icon(SystemIcons.Application, 40, 40);
                logger.log("Trayicon kc.ico has not been found; using default icon");
            }
            trayIcon.DoubleClick += new EventHandler(trayIcon_DoubleClick);
            // Add menu to tray icon and show it.
            trayIcon.ContextMenu = trayMenu;
            trayIcon.Visible = true;

            // Creates the XAML-defined elements used below (sensorListBox, sensorMenu,
            // Version_textblock); they are null before this call.
            InitializeComponent();
            _sensorController = sensorController;

            // Binding SensorList
            List<ISensor> sensorList = _sensorController.GetSensorList();
            // Binds the controller's sensor list; selecting a row drives
            // sensorListBox_SelectionChanged, and each row's checkbox starts or stops its sensor.
            this.sensorListBox.ItemsSource = sensorList;

            //Systray menues
            menuOpenApp.Header = "Open KnowSelf";
            menuOpenApp.ToolTip = "Open Web based KnowSelf Application";
            // The same handler serves both the WinForms and the WPF menus, because its (Object,
            // EventArgs) parameters accept RoutedEventArgs through delegate contravariance.
            menuOpenApp.Click += new RoutedEventHandler(OpenTaskDetection_Click);

            menuMinimize.Header = "Minimize";
            menuMinimize.ToolTip = "Minimize sensor to trayicon";
            menuMinimize.Click += new RoutedEventHandler(Hide_Click);

            // A disabled, non-focusable item used only as a visual divider between the two menu
            // entries.
            menuSeparator.Header = " | ";
            menuSeparator.Focusable = false;
            menuSeparator.IsEnabled = false;

            sensorMenu.Items.Add(menuOpenApp);
            sensorMenu.Items.Add(menuSeparator);
            sensorMenu.Items.Add(menuMinimize);      

            //init server
            ServerConfiguration conf = ServerConfiguration.Instance;

            // Project updates from the server configuration rebuild the tray's project submenu.
            conf.ProjectsUpdatedEvent += new ProjectsUpdatedDelegate(ProjectsChanged);

            this._timer = new System.Windows.Forms.Timer();
            // One-second polling of the server status and idle time.
            this._timer.Interval = 1000;
            this._timer.Tick += new System.EventHandler(this._timer_Tick);
            this._timer.Start();

            this.privateTimer = new System.Windows.Forms.Timer();
            // Only the handler is wired here; Private_Click sets the interval and starts the
            // timer.
            this.privateTimer.Tick += new System.EventHandler(this.privateTimer_Tick);

            //set version number
            this.Version_textblock.Text = Version_textblock.Text + " " + sensorController.getVersion();

            //start server
            if (_sensorController.getServerAutostart())
            {
                // Runs synchronously during construction, including the Java probes and any error
                // dialog.
                StartServer(_sensorController.getServerPath());
            }

            this.SetSensorSettings();
        }

        // Systemtrayicon
        private void traySettings_Click(Object sender, EventArgs e)
        {
            // The settings form gets this callback, so changes made there also update the tray
            // menu text.
            ManipulateScreenshotsDelegate function = new ManipulateScreenshotsDelegate(this.ChangeSensorScreenshots);
            SettingsForm settingsForm = new SettingsForm(function);
            settingsForm.Show();
        }
        private void trayIcon_DoubleClick(Object Sender, EventArgs e)
        {
            // Same behaviour as the tray's open entry, but logged as a start by double-click.
            String serverUrl = _sensorController.getServerDetails();
            logger.log("User starts " + application_name + " by doubleclick on icon using " + serverUrl);

            if (osver >= new Version(6, 2)) //if Windows 8 or later
            {
                Process.Start("explorer.exe", "\"" + serverUrl + "\"");
            }
            else
            {
                Process.Start(serverUrl);
            }
        }

        //ListView Checkboxes clicks  
        private void TextBlock_MouseDown(object sender, RoutedEventArgs e)
        {
            // Walks up from the clicked element to a ListViewItem ancestor, then selects and
            // focuses that row's sensor.
            DependencyObject curParent = System.Windows.Media.VisualTreeHelper.GetParent((DependencyObject)sender);
            int depth = 0;
            int listViewItemCounter = 0;
            // Stops at the Window, at depth 100, or once two ListViewItem ancestors have been
            // passed; the check runs after each step, so a count of two leaves curParent on the
            // second one.
            while (!(curParent is Window) && depth < 100 && listViewItemCounter != 2)
            {
                curParent = System.Windows.Media.VisualTreeHelper.GetParent(curParent);
                depth++;
                if (curParent is System.Windows.Controls.ListViewItem)
                {
                    listViewItemCounter++;
                }
            }
            // When the walk ends on the Window or at the depth cap, nothing is selected.
            if (curParent is System.Windows.Controls.ListViewItem)
            {
                // Maps the container back to its data item, an ISensor from the bound list.
                ISensor sensor = (ISensor)sensorListBox.ItemContainerGenerator.ItemFromContainer(curParent);
                this.sensorListBox.SelectedItem = sensor;
                Keyboard.Focus((System.Windows.Controls.ListViewItem)curParent);
            }
        }
        /// <summary>
        /// Selects the row first so the detail panel follows the checkbox, then starts the sensor
        /// bound to that row.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            TextBlock_MouseDown(sender, e);
            // The checkbox's DataContext is the row's sensor, inherited from the list item.
            ISensor sensor = (ISensor)((System.Windows.Controls.CheckBox)sender).DataContext;
            sensor.StartSensor();
        }
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            TextBlock_MouseDown(sender, e);
            ISensor sensor = (ISensor)((System.Windows.Controls.CheckBox)sender).DataContext;
            sensor.StopSensor();
        }

        // Click list
        private void sensorListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Cleared first so that at most one sensor's detail control is shown.
            DetailGrid.Children.Clear();
            ISensor sensor = (ISensor)((System.Windows.Controls.ListBox)sender).SelectedItem;
            // With the row deselected there is no sensor, and the detail panel stays empty.
            if (sensor == null)
            {
                return;
            }
            System.Windows.Controls.UserControl userControl = sensor.GetDetailControl();
            DetailGrid.Children.Add(userControl);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _sensorController.stop();
            trayIcon.Dispose();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            logger.log(application_name + " window has been loaded");
            // Hides the window as soon as it loads, so the application starts in the tray only.
            this.Hide();
        }

        //JAVA DETECTION
        private string GetLatestJavaVersionFromRegistry()
        {
            // Reads CurrentVersion and then that version's JavaHome, and returns JavaHome plus
            // "\bin\". Any failure, such as a missing key, yields an empty string.
            try
            {
                string latestJavaVersion = null;
                string sRegistry_x64_node = @"SOFTWARE\JavaSoft\Java Runtime Environment";
                // Forces the 64-bit registry view, so a 32-bit process reads the native key rather
                // than the redirected one.
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(sRegistry_x64_node))
                {
                    // A missing key makes OpenSubKey return null, the following call throws, and
                    // control lands in the catch.
                    string currentJavaVersion = key.GetValue("CurrentVersion").ToString();
                    using (RegistryKey subKey = key.OpenSubKey(currentJavaVersion))
                    {
                        latestJavaVersion = subKey.GetValue("JavaHome").ToString();
                    }
                    logger.log("Registry: installed java versions " + latestJavaVersion + "\\bin\\");
                    // Example: a JavaHome of X\jre gives X\jre\bin\, ready to have "java"
                    // appended.
                    return latestJavaVersion + "\\bin\\";
                }
            }
            catch (Exception ex)
            {
                logger.log("Exception when checking for installed java versions in registry");
                logger.log(ex.ToString());
                return "";
            }
        }

        /// <summary>
        /// Succeeds when "java" can be launched through PATH; the version text is read only for the
        /// log.
        /// </summary>
        private bool CheckJavaNative()
        {
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo("java", "-version ");
                psi.RedirectStandardOutput = true;
                psi.RedirectStandardError = true;
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                Process myProcess = new Process();
                myProcess.StartInfo = psi;
                myProcess.Start();
                // "java -version" writes to standard error, so that stream is read; reading to the
                // end also waits until the tool closes it.
                string javaversion = myProcess.StandardError.ReadToEnd();
                myProcess.Dispose();
                logger.log("Native java check: version " + javaversion);
                return true;
            }
            catch (Exception e)
            {
                logger.log("Native java check: no java version available");
                return false;
            }
        }

        /// <summary>
        /// Same probe, but launching java from the registry's bin directory; with an empty prefix
        /// it repeats the PATH lookup.
        /// </summary>
        private bool CheckJavaExtendedEnvironment(string javaRegistry)
        {
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo(javaRegistry + "java", "-version ");
                psi.RedirectStandardOutput = true;
                psi.RedirectStandardError = true;
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                Process myProcess = new Process();
                myProcess.StartInfo = psi;
                myProcess.Start();
                string javaversion = myProcess.StandardError.ReadToEnd();
                myProcess.Dispose();
                logger.log("Extended java check: version " + javaversion);
                return true;
            }
            catch (Exception e)
            {
                logger.log("Extended java check: no java version available");
                return false;
            }
        }


        // Server     
        private void StartServer(String serverPath)
        {
            // By default the window is hidden and input is redirected, which StopServer needs to
            // send its shutdown commands. The "/log" argument switches to a visible,
            // shell-launched window without redirection.
            ProcessWindowStyle style = ProcessWindowStyle.Hidden;
            Boolean redirectStandardInput = true;
            Boolean useShellExecute = false;

            //Check Destination
            if (serverPath == "" || serverPath == null)
            {
                logger.log("Error: no path to server was provided.");
                return;
            }

            //Checking Arguments passed in the command line
            String[] commandLineArgs = System.Environment.GetCommandLineArgs();
            // Any argument equal to "/log" switches the mode; repeating it only repeats the
            // message.
            foreach (string arg in commandLineArgs)
            {                
                if(arg == "/log")
                {
                    System.Windows.MessageBox.Show("Start Server in LOG-MODE");
                    style = ProcessWindowStyle.Normal; //server window is more visible then
                    redirectStandardInput = false;
                    useShellExecute = true;
                }
            }

            //JDK/JRE Check
            bool javaNative = false;
            bool javaExtended = false;
            // The registry lookup runs even when java on PATH works, so the field is refreshed on
            // every start.
            lastInstalledJavaRegistry = GetLatestJavaVersionFromRegistry();

            //Check for Java Native in Environment Variables
            javaNative = this.CheckJavaNative();
            // PATH is preferred; the registry path is tried only if "java" on PATH fails.
            if (!javaNative)
            {
                javaExtended = this.CheckJavaExtendedEnvironment(lastInstalledJavaRegistry);
            }

            try
            {
                //Configure process object
                serverProcess = new Process();
                // Paths are built by concatenation, so serverPath must end with a separator, and
                // the base is the current directory, not the executable's.
                string dir = System.IO.Directory.GetCurrentDirectory() + "\\";
                string serverdir = dir + serverPath;
                serverProcess.StartInfo.WorkingDirectory = serverdir;
                // Example: with serverdir D:\app\srv\ this yields
                // --args=file:"D:\app\srv\runner.args" "D:\app\srv\bundles".
                serverProcess.StartInfo.Arguments = "--args=file:\"" + serverdir + "runner.args\" \"" + serverdir + "bundles\"";
                logger.log("Server WorkingDirectory = " + serverProcess.StartInfo.WorkingDirectory);
                logger.log("Arguments = " + serverProcess.StartInfo.Arguments);

                // Chooses the launcher: the shipped batch file when java on PATH works, a
                // generated batch file bound to the registry's java otherwise, or exits when
                // neither works.
                if (javaNative)
                {
                    //Java Native
                    serverProcess.StartInfo.FileName = "\"" + serverdir + "pax-run.bat\"";
                }
                else if (javaExtended)
                {
                    //Java extended 
                    serverProcess.StartInfo.FileName = "\"" + serverdir + "pax-run-path.bat\"";
                    // The batch file is rewritten on each start so it follows the currently
                    // registered Java; the quoted java path is the only line that varies.
                    System.IO.TextWriter writer = new System.IO.StreamWriter(serverdir + "pax-run-path.bat");
                    writer.WriteLine("@echo off");
                    writer.WriteLine("SETLOCAL");
	                writer.WriteLine("set _SCRIPTS_=%~dp0");
	                writer.WriteLine("\"" + lastInstalledJavaRegistry + "java\" %JAVA_OPTS% -cp \".;%_SCRIPTS_%;%_SCRIPTS_%\\pax-runner-1.7.6.jar\" org.ops4j.pax.runner.Run %* ");
                    writer.Close();

                    logger.log("Writing new batch " + serverProcess.StartInfo.FileName + " file with java.exe extended to " + lastInstalledJavaRegistry);
                }
                else
                {
                    //Java NOT found				
                    MessageBoxResult res = System.Windows.MessageBox.Show("Server could not be started because Java was not found! \nPlease check that Java is installed and the Windows PATH contains the path to the Java Installation (something like c:\\Program Files\\Java\\jre6\\bin\\;).\n\nHow to check for existing Java Installations: http://java.com/en/download/help/update_runtime_settings.xml \nHot to edit PATH Variable: \nhttp://www.java.com/en/download/help/path.xml \n\nExiting TD Application Sensor. \n\nClick OK Button to open both links in your browser or "+((System.Windows.Forms.DialogResult.Cancel).ToString())+" to exit.", "Error starting TD Application.", MessageBoxButton.OKCancel);
                    // OK opens both help pages; either button then ends the application.
                    if (res == MessageBoxResult.OK)
                    {
                        System.Diagnostics.Process.Start("http://java.com/en/download/help/update_runtime_settings.xml");
                        System.Diagnostics.Process.Start("http://www.java.com/en/download/help/path.xml");
                    }  

                    trayIcon.Dispose();
                    this.Close();
                    logger.log("User exited " + application_name);
                    // Exits inside the try, so on this path the process ends here and the start
                    // code below never runs.
                    Environment.Exit(0);
                }

                // Shell execution cannot redirect streams, so "/log" mode turns both off together.
                serverProcess.StartInfo.RedirectStandardInput = redirectStandardInput;
                serverProcess.StartInfo.UseShellExecute = useShellExecute;
                serverProcess.StartInfo.WindowStyle = style;
                serverProcess.StartInfo.CreateNoWindow = true;
                serverProcess.Start();
                logger.log("Tasktetection Server has been initiated");

                // Checked right after the start, so it only catches a launcher that ended at once.
                if (serverProcess.HasExited)
                {
                    logger.log("Server start process has already exited...");
                }

            }
            catch(Exception e)
            {
                logger.log(e.ToString());
                logger.log("Unable to start Server.");
            }

        }

        //tell the server to shut down; true when the commands were sent
        private bool StopServer()
        {
            //server kann mit shutdown-exit-Befehl heruntergefahren werden, wenn pax-run.bat mit redirectstandardinput = true aufgerufen wird.
            if (serverProcess != null && serverProcess.StartInfo.RedirectStandardInput)
            {
                // Writes "shutdown" and then "exit" to the server console and closes its input.
                // Returns false when there is no process, when input was not redirected ("/log"
                // mode) or when writing throws.
                try
                {
                    serverProcess.StandardInput.WriteLine("shutdown");
                    serverProcess.StandardInput.WriteLine("exit");
                    serverProcess.StandardInput.Close();
                    return true;
                }
                catch (Exception e)
                {
                    logger.log(e);
                }
            }
            return false;
        }

        // Check if server responds
        private void checkServerDown()
        {
            // Polls every 500 ms until the status is anything but "Online". The fifth poll shows a
            // modal notice, and polling pauses until the user dismisses it.
            Boolean response = false;
            int counter = 0;
            while (!response)
            {
                counter++;
                if (counter == 5)
                {
                    System.Windows.MessageBox.Show("Waiting for server to shut down...");
                }
                // The status is refreshed explicitly on each pass because this loop holds the UI
                // thread, so the one-second timer cannot update it meanwhile.
                _sensorController.updateServerStatus();
                if (_sensorController.getServerStatus() == "Online")
                {
                    response = false;
                }
                else
                {
                    response = true;
                    Console.WriteLine("JA");
                }
                Thread.Sleep(500);
            }
        }

        // Hide only on main window calls
        protected override void OnClosing(CancelEventArgs e)
        {
            // The close proceeds only after Exit_Click has set user_exit; any other close is
            // cancelled and turned into a hide.
            if (user_exit)
            {
                System.Windows.MessageBox.Show(application_name + " has been stopped.");
            }
            else
            {
                // If the user clicks the window close box then hide window to trayicon
                e.Cancel = true; //cancel the closing event
                this.user_exit = false;
                System.Windows.MessageBox.Show(application_name + " minimized to icon.");
                logger.log("User minimizes " + application_name + " to trayicon");
                this.Hide();
            }
        }

        /// <summary>
        /// Reconciles the tray project items with the new table: adds items for new keys, renames
        /// and checks or unchecks existing ones, then removes items whose keys are gone.
        /// </summary>
        private void ProjectsChanged(Hashtable projects, ActitityData recordingActivity)
        {
            this.projectDataItems = projects;

            string activeProject = null;
            string activeActivity = null;
            if (recordingActivity != null)
            {
                activeProject = recordingActivity.project;
                activeActivity = recordingActivity.activity;
            }

            foreach (DictionaryEntry d in projects)
            {
                ProjectData data = (ProjectData)d.Value;
                string projectName = data.name;
                // Keys are cast to string, so a key of any other type would throw here.
                string projectNameId = (string)d.Key;

                System.Windows.Forms.MenuItem item;
                if (!this.projectItems.Contains(projectNameId))
                {
                    item = new System.Windows.Forms.MenuItem();
                    // The Tag carries the ProjectData that ProjectItem_Click hands to the start
                    // dialog.
                    item.Tag = data;
                    item.Click += new EventHandler(ProjectItem_Click);
                    // Appended after the separator, in the table's enumeration order.
                    this.trayProjects.MenuItems.Add(item);
                    this.projectItems.Add(projectNameId, item);
                }
                else
                {
                    item = (System.Windows.Forms.MenuItem)this.projectItems[projectNameId];
                }

                item.Text = projectName;
                // Matched by display name, not by key, so every project sharing the active name is
                // checked.
                if (projectName.Equals(activeProject))
                {
                    item.Checked = true;
                    // Example: project "Alpha" recording "Review" shows as "Alpha (Review)"; a
                    // blank activity leaves just "Alpha".
                    if (activeActivity != null && activeActivity.Trim().Length > 0)
                    {
                        item.Text = item.Text + " (" + activeActivity + ")";
                    }
                }
                else
                {
                    item.Checked = false;
                }
            }

            // The keys are copied first, because removing from a Hashtable while enumerating its
            // Keys would throw.
            foreach (string key in new ArrayList(this.projectItems.Keys))
            {
                if (!projects.Contains(key))
                {
                    System.Windows.Forms.MenuItem item = (System.Windows.Forms.MenuItem)this.projectItems[key];
                    this.trayProjects.MenuItems.Remove(item);
                    this.projectItems.Remove(key);
                }
            }
        }

        private void ProjectItem_Click(Object sender, EventArgs e)
        {
            System.Windows.Forms.MenuItem item = (System.Windows.Forms.MenuItem)sender;
            ProjectData data = (ProjectData)item.Tag;

            // A checked item is the project being recorded: clicking it offers to stop the
            // recording, while clicking any other item opens the start dialog for its project.
            if (!item.Checked)
            {
                StartRecordingForm startForm = new StartRecordingForm(data);
                startForm.ShowDialog();
            }
            else
            {
                var result = System.Windows.MessageBox.Show("Are you sure that you want to stop recording?", "Stop recording", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    ServerConfiguration.Instance.StopRecordingCurrentActivity(true);
                }
            }
        }

        private void NewProjectItem_Click(Object sender, EventArgs e)
        {
            NewProjectForm newForm = new NewProjectForm();
            newForm.ShowDialog();
        }
    }

}
