using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace KnowSEnsor
{
    /// <summary>
    /// Interaction logic for NewProjectForm.xaml
    /// </summary>
    public partial class NewProjectForm : Window
    {
        private string StringColor = "";

        public NewProjectForm()
        {
            InitializeComponent();
            // Record stays disabled until a project name is typed. textProject_TextChanged enables
            // it for any non-empty text.
            btnRecord.IsEnabled = false;
            // Default colour, so StringColor always holds a valid "#RRGGBB" value even if the
            // colour dialog is never opened.
            StringColor = "#0E0EFF";
            setBtnColorFromString(StringColor);
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        private void RecordButton_Click(object sender, RoutedEventArgs e)
        {
            String activityDescription = textActivity.Text;
            String projectName = textProject.Text;
            String comment = txtComment.Text;

            // Disabled while the checks run so a second click cannot start another project; each
            // early return enables it again.
            this.btnRecord.IsEnabled = false;

            // If the current recording cannot be stopped, nothing is created and the form still
            // closes.
            if (ServerConfiguration.Instance.StopRecordingCurrentActivity(false))
            {
                if (ServerConfiguration.Instance.IsProjectNameUnique(projectName))
                {
                    if (ServerConfiguration.Instance.IsProjectColorUnique(StringColor))
                    {
                        ServerConfiguration.Instance.CreateProjectAndStartrecording(projectName, StringColor, activityDescription, comment, true);
                    }
                    else
                    {
                        System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show("The chosen color is already used for another project. Do you want to choose a different color for this project?", "Color already used!", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);

                        // No keeps the duplicate colour and creates the project anyway; Yes leaves
                        // the form open to pick another colour.
                        if (result == System.Windows.Forms.DialogResult.No)
                        {
                            ServerConfiguration.Instance.CreateProjectAndStartrecording(projectName, StringColor, activityDescription, comment, true);
                        }
                        else
                        {
                            this.btnRecord.IsEnabled = true;
                            return;
                        }
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("This project already exists. Please enter another name!", "Project already exists!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    this.btnRecord.IsEnabled = true;
                    return;
                }
            }

            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ColorButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.ColorDialog colorDlg = new System.Windows.Forms.ColorDialog();
            colorDlg.AllowFullOpen = false;
            if (colorDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Each channel becomes two upper-case hex digits, e.g. R=14, G=14, B=255 gives
                // "#0E0EFF", the default colour.
                String R = Convert.ToString(colorDlg.Color.R, 16).ToUpper().PadLeft(2, '0');
                String G = Convert.ToString(colorDlg.Color.G, 16).ToUpper().PadLeft(2, '0');
                String B = Convert.ToString(colorDlg.Color.B, 16).ToUpper().PadLeft(2, '0');
                StringColor = "#" + R + G + B;
                setBtnColorFromString(StringColor);
            }
        }

        /// <summary>
        /// strColor must be in a format ColorConverter accepts, such as "#RRGGBB", or the
        /// conversion throws.
        /// </summary>
        private void setBtnColorFromString(string strColor)
        {
            btnColor.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(strColor));
        }

        private void textProject_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (textProject.Text == "")
            {
                btnRecord.IsEnabled = false;
            }
            else
            {
                btnRecord.IsEnabled = true;
            }
        }
    }
}
