using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;

namespace Privobex.Installer.UI
{
    /// <summary>
    /// A page of the installer wizard. The window binds the installation options to it and its
    /// taskbar progress to the window's, and navigates when the page asks.
    /// </summary>
    public class InstallerPageBase : Page
    {
        public static readonly DependencyProperty InstallationOptionsProperty =
            DependencyProperty.Register("InstallationOptions", typeof(InstallationOptionsBase), typeof(InstallerPageBase), new PropertyMetadata(null));
        public static readonly DependencyProperty TaskbarProgressStateProperty =
            DependencyProperty.Register("TaskbarProgressState", typeof(TaskbarItemProgressState), typeof(InstallerPageBase), new PropertyMetadata(TaskbarItemProgressState.None));
        public static readonly DependencyProperty TaskbarProgressValueProperty =
            DependencyProperty.Register("TaskbarProgressValue", typeof(double), typeof(InstallerPageBase), new PropertyMetadata(0d));

        internal event EventHandler<PageNavigationEventArgs> RequestPageChange;

        public InstallationOptionsBase InstallationOptions
        {
            get { return (InstallationOptionsBase)this.GetValue(InstallationOptionsProperty); }
            set { this.SetValue(InstallationOptionsProperty, value); }
        }
        public TaskbarItemProgressState TaskbarProgressState
        {
            get { return (TaskbarItemProgressState)this.GetValue(TaskbarProgressStateProperty); }
            set { this.SetValue(TaskbarProgressStateProperty, value); }
        }
        public double TaskbarProgressValue
        {
            get { return (double)this.GetValue(TaskbarProgressValueProperty); }
            set { this.SetValue(TaskbarProgressValueProperty, value); }
        }

        /// <summary>
        /// Asks the window to show the wizard's page of this type, or a new page of it.
        /// </summary>
        public void NavigateToPage(Type pageType)
        {
            if (pageType != null)
                this.RequestPageChange?.Invoke(this, new PageNavigationEventArgs(pageType));
        }
        /// <summary>
        /// Asks the window to show this page instance.
        /// </summary>
        public void NavigateToPage(InstallerPageBase page)
        {
            if (page != null)
                this.RequestPageChange?.Invoke(this, new PageNavigationEventArgs(page));
        }
    }
}
