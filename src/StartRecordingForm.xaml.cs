/*
 * Dialog for starting a new recorded activity. It fills a project combo box from
 * ServerConfiguration's project table and keeps the chosen project in sync with the box by id. On
 * confirm it stops the current activity and, if that succeeds, starts recording the typed name and
 * comment under the chosen project. A separate button swaps this dialog for the new-project form.
 */
namespace KnowSEnsor {
    using KnowSEnsor.REST.DataObjects;
    using System.Collections;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// Interaction logic for StartRecordingForm.xaml.
    /// </summary>
    public partial class StartRecordingForm : Window {
        #region Fields (1) 

        /// <summary>
        /// Backing field for SelectedProject, which stays null until a project is assigned.
        /// </summary>
        private ProjectData selectedProject;

        #endregion Fields 

        #region Constructors (2) 

        public StartRecordingForm() {
            InitializeComponent();
            this.Reload(ServerConfiguration.Instance.Projects);
        }

        /// <summary>
        /// Reload runs first and selects index 0, then the setter replaces that selection with the
        /// given project's id.
        /// </summary>
        public StartRecordingForm(ProjectData selectedProject) {
            InitializeComponent();
            this.Reload(ServerConfiguration.Instance.Projects);
            this.SelectedProject = selectedProject;
        }

        #endregion Constructors 

        #region Properties (1) 

        public ProjectData SelectedProject {
            get {
                return this.selectedProject;
            }
            set {
                // Only a changed reference updates the combo box, so reassigning the same project
                // does nothing.
                if (this.selectedProject != value) {
                    this.selectedProject = value;
                    this.cbkProject.SelectedValue = this.selectedProject.id;
                }
            }
        }

        #endregion Properties 

        #region Destructors (1) 

        /// <summary>
        /// Detaches the ProjectsUpdatedEvent handler from ServerConfiguration's event.
        /// </summary>
        public void Dispose() {
            ServerConfiguration.Instance.ProjectsUpdatedEvent -= ProjectsUpdatedEvent;
        }

        #endregion Destructors 

        #region Methods (5) 

        // Public Methods (1) 

        public void Reload(Hashtable projects) {
            // The box holds ProjectData items, uses id as the selected value and shows name as the
            // text.
            this.cbkProject.ItemsSource = projects.Values.Cast<ProjectData>().ToList();
            this.cbkProject.SelectedValuePath = "id";
            this.cbkProject.DisplayMemberPath = "name";
            // An existing selection is restored by id after the list is replaced, and otherwise
            // the first project is picked.
            if (this.SelectedProject != null) {
                this.cbkProject.SelectedValue = this.SelectedProject.id;
                return;
            }
            this.cbkProject.SelectedIndex = 0;
        }

        // Private Methods (4) 

        private void ProjectsUpdatedEvent(Hashtable projects, ActitityData recordingActivity) {
            // The passed table and activity are ignored, and the list is rebuilt from
            // ServerConfiguration's current Projects.
            this.Reload(ServerConfiguration.Instance.Projects);
        }

        /// <summary>
        /// Close for without saving.
        /// </summary>
        /// <param name="sender">
        /// Button
        /// </param>
        /// <param name="e">
        /// Event Arguments
        /// </param>
        private void Button_Click_1(object sender, RoutedEventArgs e) {
            this.Close();
        }

        /// <summary>
        /// Saves the information.
        /// </summary>
        /// <param name="sender">
        /// Button
        /// </param>
        /// <param name="e">
        /// Event Arguments
        /// </param>
        private void Button_Click_2(object sender, RoutedEventArgs e) {
            this.SelectedProject = (ProjectData)this.cbkProject.SelectedItem;
            string name = this.textActivity.Text;
            string comment = this.txtComment.Text;
            // Disables the record button before calling the server configuration.
            btnRecord.IsEnabled = false;
            // StartRecording is reached only if stopping the current activity returns true, and
            // the dialog closes either way.
            if (ServerConfiguration.Instance.StopRecordingCurrentActivity(false)) {
                ServerConfiguration.Instance.StartRecording(SelectedProject, name, comment, true);
            }
            this.Close();
        }

        private void btnAddProject_Click(object sender, RoutedEventArgs e) {
            this.Hide();
            NewProjectForm npForm = new NewProjectForm();
            // ShowDialog blocks until the new-project form closes, after which this hidden dialog
            // is closed too.
            npForm.ShowDialog();
            Close();
        }

        #endregion Methods 
    }
}
