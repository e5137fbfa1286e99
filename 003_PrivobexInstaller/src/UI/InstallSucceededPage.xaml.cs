/*
 * Final page after a successful install, offering a slot for extra content and an Exit button that
 * closes the installer's main window.
 */
using System.Windows;
using System.Windows.Controls;

namespace Privobex.Installer.UI
{
    /// <summary>
    /// Interaction logic for InstallSucceededPage.xaml
    /// </summary>
    internal sealed partial class InstallSucceededPage : InstallerPageBase
    {
        /// <summary>
        /// Registered as a dependency property so the page's markup can bind to the extra content.
        /// </summary>
        public static readonly DependencyProperty AdditionalContentProperty = DependencyProperty.Register("AdditionalContent", typeof(object), typeof(InstallSucceededPage));

        public InstallSucceededPage() => InitializeComponent();

        public object AdditionalContent
        {
            get => this.GetValue(AdditionalContentProperty);
            set => this.SetValue(AdditionalContentProperty, value);
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e) => Application.Current.MainWindow.Close();
    }
}
