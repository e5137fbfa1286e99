/*
 * Shows the failed-install page, where the user can open the installer log or send it as an error
 * report. The submit handler reads the form on the UI thread and disables the fields. It then
 * posts the zipped log in the background. Back on the UI thread, a failure re-enables the fields
 * and a success closes the main window.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

namespace Privobex.Installer.UI
{
    internal sealed partial class InstallFailedPage : InstallerPageBase
    {
        /// <summary>
        /// Dependency properties let the page's markup bind to these values, which the wrappers
        /// below read and write.
        /// </summary>
        public static readonly DependencyProperty AdditionalContentProperty = DependencyProperty.Register("AdditionalContent", typeof(object), typeof(InstallFailedPage));
        public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register("ErrorMessage", typeof(string), typeof(InstallFailedPage));
        private const string SubmitReportUrl = "https://errorreports.example/bm/submit-error-report";

        public InstallFailedPage() => InitializeComponent();

        public object AdditionalContent
        {
            get => this.GetValue(AdditionalContentProperty);
            set => this.SetValue(AdditionalContentProperty, value);
        }
        public string ErrorMessage
        {
            get => (string)this.GetValue(ErrorMessageProperty);
            set => this.SetValue(ErrorMessageProperty, value);
        }

        /// <summary>
        /// Runs on a worker thread. It zips the log under the entry name InstallerLog.txt and posts
        /// it Base64-encoded along with the product, email and comments. A null email or null
        /// comments is sent as an empty string, and any exception faults the calling task.
        /// </summary>
        private static void SubmitErrorReport(string emailAddress, string comments, string logFile)
        {
            var data = Zipper.ZipToArray(logFile, "InstallerLog.txt");

            using var w = new WebClient();
            w.UploadValues(
                SubmitReportUrl,
                new NameValueCollection
                {
                    { "product", InstallerApplication.InstallerProduct },
                    { "data", Convert.ToBase64String(data) },
                    { "email", emailAddress ?? string.Empty },
                    { "comments", comments ?? string.Empty }
                }
            );
        }

        /// <summary>
        /// Runs on the UI thread with the finished upload task. A fault shows an error box and
        /// re-enables the fields so the user can retry.
        /// </summary>
        private void SubmitErrorReportCompleted(Task task)
        {
            if (task.IsFaulted)
            {
                MessageBox.Show("Error while trying to submit the report. You may try again or save a copy and send it to support@vendor.example.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                this.grdSubmitFields.IsEnabled = true;
            }
            else
            {
                Application.Current.MainWindow.Close();
            }
        }

        /// <summary>
        /// With UseShellExecute set, the shell opens the log with its associated program.
        /// </summary>
        private void ViewLogButton_Click(object sender, RoutedEventArgs e) => Process.Start(new ProcessStartInfo
        {
            FileName = InstallationOptions.LogFile,
            UseShellExecute = true
        });
        /// <summary>
        /// The text boxes are read here because the background task cannot touch UI controls.
        /// </summary>
        private void SubmitButton_Click(object sender, RoutedEventArgs e)
        {
            var emailAddress = this.txtEmail.Text;
            var comments = this.txtComments.Text;
            var logFile = InstallationOptions.LogFile;

            // Disabling the fields blocks a second submit while the upload runs.
            this.grdSubmitFields.IsEnabled = false;
            Task
                .Factory
                .StartNew(() => SubmitErrorReport(emailAddress, comments, logFile))
                .ContinueWith(t => this.Dispatcher.BeginInvoke(new Action<Task>(this.SubmitErrorReportCompleted), t));
        }
    }
}
