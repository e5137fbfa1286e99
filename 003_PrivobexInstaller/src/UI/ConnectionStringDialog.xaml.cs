/*
 * A WPF modal dialog for editing a SQL Server connection string. It checks the string on every
 * change and can test it by opening a real connection off the UI thread. Each change to
 * ConnectionString runs HandleConnectionStringChanged, which updates IsValidConnectionString and
 * clears IsTested. A test sets IsTesting and locks the text box, opens the connection on a task,
 * then hands any error to ReportTestResults, which returns to the UI thread to show the outcome
 * and reset the flags.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Privobex.Installer.UI
{
    public sealed partial class ConnectionStringDialog : Window
    {
        /// <summary>
        /// Needs one or more key=value segments separated by semicolons, with an optional trailing
        /// semicolon and surrounding whitespace. "Server=.;Database=x;" matches, while a string
        /// with no '=' fails.
        /// </summary>
        private static readonly Regex ConnectionStringRegex = new Regex(@"^\s*([^=]+=[^;]*;?)+\s*$", RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// The keys keep these flags writable only inside this class, while the public properties
        /// below still let bindings read them.
        /// </summary>
        private static readonly DependencyPropertyKey IsValidConnectionStringKey = DependencyProperty.RegisterReadOnly("IsValidConnectionString", typeof(bool), typeof(ConnectionStringDialog), new PropertyMetadata(false));
        private static readonly DependencyPropertyKey IsTestingKey = DependencyProperty.RegisterReadOnly("IsTesting", typeof(bool), typeof(ConnectionStringDialog), new PropertyMetadata(false));
        private static readonly DependencyPropertyKey IsTestedKey = DependencyProperty.RegisterReadOnly("IsTested", typeof(bool), typeof(ConnectionStringDialog), new PropertyMetadata(false));
        public static readonly DependencyProperty IsValidConnectionStringProperty = IsValidConnectionStringKey.DependencyProperty;
        public static readonly DependencyProperty IsTestingProperty = IsTestingKey.DependencyProperty;
        public static readonly DependencyProperty IsTestedProperty = IsTestedKey.DependencyProperty;
        /// <summary>
        /// The change callback validates every new value, including the initial one set by
        /// ShowConnectionStringDialog.
        /// </summary>
        public static readonly DependencyProperty ConnectionStringProperty = DependencyProperty.Register("ConnectionString", typeof(string), typeof(ConnectionStringDialog), new PropertyMetadata(null, HandleConnectionStringChanged));

        public ConnectionStringDialog()
        {
            this.InitializeComponent();
        }

        public string ConnectionString
        {
            get { return (string)this.GetValue(ConnectionStringProperty); }
            set { this.SetValue(ConnectionStringProperty, value); }
        }
        public bool IsValidConnectionString
        {
            get { return (bool)this.GetValue(IsValidConnectionStringProperty); }
            private set { this.SetValue(IsValidConnectionStringKey, value); }
        }
        public bool IsTesting
        {
            get { return (bool)this.GetValue(IsTestingProperty); }
            private set { this.SetValue(IsTestingKey, value); }
        }
        public bool IsTested
        {
            get { return (bool)this.GetValue(IsTestedProperty); }
            private set { this.SetValue(IsTestedKey, value); }
        }

        public static string ShowConnectionStringDialog(string initialConnectionString)
        {
            var dlg = new ConnectionStringDialog() { ConnectionString = initialConnectionString };
            // If the user cancels or closes the window, the caller's original string comes back
            // unchanged.
            if (dlg.ShowDialog() == true)
                return dlg.ConnectionString;
            else
                return initialConnectionString;
        }

        private void TestConnectionString()
        {
            this.IsTesting = true;
            this.txtConnectionString.IsEnabled = false;
            // The value is copied here because a dependency property must be read on the UI
            // thread, not inside the task.
            string cstr = this.ConnectionString;
            Task.Factory.StartNew(() =>
            {
                var cstrBuilder = new System.Data.SqlClient.SqlConnectionStringBuilder(cstr);
                // Overrides any timeout in the string so a failing test returns within about five
                // seconds.
                cstrBuilder.ConnectTimeout = 5;
                using (var conn = new System.Data.SqlClient.SqlConnection(cstrBuilder.ToString()))
                    conn.Open();

            }).ContinueWith(
                t => this.ReportTestResults(t.Exception)
            );
        }

        private void ReportTestResults(AggregateException ex)
        {
            // The continuation runs on a pool thread, so UI updates must be sent through the
            // Dispatcher.
            this.Dispatcher.Invoke(() =>
            {
                if (ex == null)
                {
                    imgTestResult.Source = (ImageSource)this.FindResource("successIcon");
                    this.txtTestResult.Text = "Connection successful";
                }
                else
                {
                    imgTestResult.Source = (ImageSource)this.FindResource("failureIcon");
                    // The AggregateException wraps the exception thrown by Open, so its inner
                    // message is the useful one.
                    this.txtTestResult.Text = ex.InnerException.Message;
                }
                this.IsTesting = false;
                this.IsTested = true;
                this.txtConnectionString.IsEnabled = true;
            });
        }

        private static void HandleConnectionStringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dlg = (ConnectionStringDialog)d;
            var isValid = true;

            var cstr = (string)e.NewValue;
            // Null, blank or badly shaped input is invalid. Input that matches the pattern must
            // still be accepted by SqlConnectionStringBuilder, which throws on things like unknown
            // keywords.
            if (!string.IsNullOrWhiteSpace(cstr) && ConnectionStringRegex.IsMatch(cstr))
            {
                try
                {
                    new System.Data.SqlClient.SqlConnectionStringBuilder(cstr);
                }
                catch
                {
                    isValid = false;
                }
            }
            else
            {
                isValid = false;
            }

            dlg.IsValidConnectionString = isValid;
            // An edited string has not been tested, so any earlier test result no longer applies.
            dlg.IsTested = false;
        }

        private void TestButton_Click(object sender, RoutedEventArgs e)
        {
            this.TestConnectionString();
        }
        /// <summary>
        /// Accepts the connection string; the button is enabled only while the string is valid.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and makes ShowDialog return true.
            this.DialogResult = true;
        }
    }
}
