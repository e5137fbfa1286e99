/*
 * Shows install progress for a task created by the running installer application, which runs off
 * the UI thread. The task raises its log events on its worker thread. They are queued to the
 * dispatcher and appended to the read-only box, and debug-level ones are dropped. When the task
 * ends, its continuation returns to the dispatcher. There Finish stops the bar, sets the taskbar
 * state and asks the window for the failed or the succeeded page. The options are handed to the
 * task once, when it starts.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;

namespace Privobex.Installer.UI
{
    /// <summary>
    /// Runs the installation task off the UI thread, showing its log and progress, then goes to the
    /// succeeded or the failed page.
    /// </summary>
    internal sealed class InstallationInProgressPage : InstallerPageBase
    {
        private readonly TextBox log = new TextBox
        {
            IsReadOnly = true,
            TextWrapping = TextWrapping.Wrap,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Height = 220,
            Margin = new Thickness(0, 10, 0, 0)
        };
        private readonly ProgressBar progress = new ProgressBar { IsIndeterminate = true, Height = 14, Margin = new Thickness(0, 10, 0, 0) };
        /// <summary>
        /// Zero until the first StartInstallation call, then one. Interlocked.Exchange reads and
        /// sets it in one step, so repeated or concurrent calls start only one task.
        /// </summary>
        private int started;

        public InstallationInProgressPage()
        {
            this.Title = "Installing";
            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = "Installing...", FontSize = 16, FontWeight = FontWeights.Bold });
            panel.Children.Add(this.progress);
            panel.Children.Add(this.log);
            this.Content = panel;
        }

        /// <summary>
        /// Starts the installation; it runs once, however often the page is shown.
        /// </summary>
        public void StartInstallation()
        {
            if (Interlocked.Exchange(ref this.started, 1) != 0)
                return;

            var task = ((InstallerApplication)Application.Current).CreateInstallTask();
            task.Options = this.InstallationOptions;
            // WPF controls may be touched only on the UI thread, so each message is queued with
            // BeginInvoke rather than written here.
            task.LogMessageReceived += (_, e) => this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (e.Level != LogLevel.Debug)
                {
                    this.log.AppendText(e.Message + Environment.NewLine);
                    this.log.ScrollToEnd();
                }
            }));

            this.TaskbarProgressState = TaskbarItemProgressState.Indeterminate;
            Task.Factory.StartNew(task.RunInternal, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default)
                .ContinueWith(t => this.Dispatcher.BeginInvoke(new Action(() => this.Finish(t))));
        }

        private void Finish(Task task)
        {
            this.progress.IsIndeterminate = false;
            if (task.IsFaulted || task.IsCanceled)
            {
                this.TaskbarProgressState = TaskbarItemProgressState.Error;
                // A faulted task's AggregateException wraps what RunInternal threw. A canceled
                // task has no exception, so the fixed text is shown.
                this.NavigateToPage(new InstallFailedPage { ErrorMessage = task.Exception?.InnerException?.Message ?? "The installation was canceled." });
            }
            else
            {
                this.TaskbarProgressState = TaskbarItemProgressState.None;
                this.NavigateToPage(new InstallSucceededPage());
            }
        }
    }
}
