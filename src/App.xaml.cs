/*
 * Starts the application by setting the message box button labels and then creating one
 * SensorController, which is handed to both the main window and a NotificationChecker. It also
 * starts a NotificationTrigger and that checker, each on its own thread. Startup returns once the
 * window is shown and both threads are running.
 */
namespace KnowSEnsor {
    using System.Runtime.Serialization.Json;
    using System.Threading;
    using System.Windows;
    using System.Windows.Forms;
    using KnowSEnsor.REST.DataObjects;
    using KnowSEnsor.Notification.Checker;
    using KnowSEnsor.Notification.Trigger;
    using KnowSEnsor.Sensors;

    /// <summary>
    /// Interaction logic for App.xaml.
    /// </summary>
    public partial class App : System.Windows.Application {
        #region Methods (1) 

        // Private Methods (1) 

        /// <summary>
        /// Main method to create the application.
        /// </summary>
        /// <param name="sender">
        /// Application
        /// </param>
        /// <param name="e">
        /// Event Arguments.
        /// </param>
        private void Application_Startup(object sender, StartupEventArgs e) {
            // The label texts are assigned before Register is called so they are in place when
            // registration takes effect.
            MessageBoxManager.OK = "OK";
            MessageBoxManager.Cancel = "Cancel";
            MessageBoxManager.Yes = "Yes";
            MessageBoxManager.No = "No";
            MessageBoxManager.Abort = "Abort";
            MessageBoxManager.Register();
            #region Main Window
            // This single instance is shared by the window and the notification checker below.
            SensorController sensorController = new SensorController();
            MainWindow mainWindow = new MainWindow(sensorController);
            // Make sure window is shown.
            mainWindow.Show();
            #endregion

            #region Notifications Trigger Starting
            NotificationTrigger nTrigger = new NotificationTrigger();
            // Run executes on a separate thread, and because IsBackground is left unset it is a
            // foreground thread.
            Thread ntThread = new Thread(new ThreadStart(nTrigger.Run));
            ntThread.Start();
            #endregion

            #region Notifications Starting
            NotificationChecker nc = new NotificationChecker(sensorController);
            Thread ncThread = new Thread(new ThreadStart(nc.Run));
            // Apartment state can only be set before Start, so this call must come first.
            ncThread.SetApartmentState(ApartmentState.STA);
            ncThread.Start();
            #endregion
        }

        #endregion Methods 
    }
}
