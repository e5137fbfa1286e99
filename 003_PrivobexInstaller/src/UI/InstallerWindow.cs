/*
 * Runs an installer wizard inside a WPF window whose control template supplies a page list
 * selector, a frame, and back and next buttons as named parts. Page types come from
 * UpgradePagesSource or PagesSource, chosen by the Upgrade flag of InstallationOptions. They are
 * rebuilt into the read-only Pages list whenever either source or the options change. List
 * selection, the buttons and page requests all end in NavigateToPage(InstallerPageBase), which
 * moves the event subscription and bindings from the old page to the new one, updates
 * CanNavigateBack and CanNavigateForward, and keeps the list selection in step. The constructor
 * must merge the template resources before it looks the template up, and only then load options
 * from the running InstallerApplication.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shell;

namespace Privobex.Installer.UI
{
    [TemplatePart(Name = "PART_PageList", Type = typeof(Selector))]
    [TemplatePart(Name = "PART_Frame", Type = typeof(Frame))]
    [TemplatePart(Name = "PART_BackButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_NextButton", Type = typeof(ButtonBase))]
    public class InstallerWindow : Window
    {
        public static readonly DependencyProperty HeadingProperty = 
            DependencyProperty.Register("Heading", typeof(object), typeof(InstallerWindow), new PropertyMetadata());
        /// <summary>
        /// SuccessContent and FailureContent are only bound into pages by NavigateToPage, when an
        /// InstallSucceededPage or InstallFailedPage becomes current.
        /// </summary>
        public static readonly DependencyProperty SuccessContentProperty = 
            DependencyProperty.Register("SuccessContent", typeof(object), typeof(InstallerWindow), new PropertyMetadata());
        public static readonly DependencyProperty FailureContentProperty = 
            DependencyProperty.Register("FailureContent", typeof(object), typeof(InstallerWindow), new PropertyMetadata());
        /// <summary>
        /// A change to either page source or to InstallationOptions calls InstantiatePages, which
        /// discards every page instance and creates new ones.
        /// </summary>
        public static readonly DependencyProperty PagesSourceProperty = 
            DependencyProperty.Register("PagesSource", typeof(IEnumerable<Type>), typeof(InstallerWindow), new FrameworkPropertyMetadata(null, OnPagesSourceChanged));
        public static readonly DependencyProperty UpgradePagesSourceProperty =
            DependencyProperty.Register("UpgradePagesSource", typeof(IEnumerable<Type>), typeof(InstallerWindow), new FrameworkPropertyMetadata(null, OnUpgradePagesSourceChanged));
        public static readonly DependencyProperty InstallationOptionsProperty = 
            DependencyProperty.Register("InstallationOptions", typeof(InstallationOptionsBase), typeof(InstallerWindow), new PropertyMetadata(null, OnInstallationOptionsChanged));

        /// <summary>
        /// Pages, CurrentPage and the two CanNavigate flags are read-only from outside, and only
        /// this class writes them through their keys.
        /// </summary>
        private static readonly DependencyPropertyKey PagesPropertyKey = 
            DependencyProperty.RegisterReadOnly("Pages", typeof(IEnumerable<InstallerPageBase>), typeof(InstallerWindow), new FrameworkPropertyMetadata(null, OnPagesChanged));
        public static readonly DependencyProperty PagesProperty = PagesPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey CurrentPagePropertyKey = 
            DependencyProperty.RegisterReadOnly("CurrentPage", typeof(InstallerPageBase), typeof(InstallerWindow), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty CurrentPageProperty = CurrentPagePropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey CanNavigateBackPropertyKey =
            DependencyProperty.RegisterReadOnly("CanNavigateBack", typeof(bool), typeof(InstallerWindow), new PropertyMetadata(false));
        public static readonly DependencyProperty CanNavigateBackProperty = CanNavigateBackPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey CanNavigateForwardPropertyKey =
            DependencyProperty.RegisterReadOnly("CanNavigateForward", typeof(bool), typeof(InstallerWindow), new PropertyMetadata(false));
        public static readonly DependencyProperty CanNavigateForwardProperty = CanNavigateForwardPropertyKey.DependencyProperty;

        public InstallerWindow()
        {
            this.ResizeMode = ResizeMode.CanMinimize;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Background = new SolidColorBrush(Color.FromRgb(242, 242, 242));
            this.Foreground = new SolidColorBrush(Color.FromRgb(111, 111, 111));
            this.UseLayoutRounding = true;
            // NavigateToPage binds this object's progress state and value to each current page, so
            // it must exist before any navigation.
            this.TaskbarItemInfo = new TaskbarItemInfo();

            // This merge must come before FindResource below, which finds the template by its key
            // in these resources.
            this.Resources.MergedDictionaries.Add(
                (ResourceDictionary)Application.LoadComponent(new Uri("Privobex.Installer;component/Themes/InstallerWindowTemplate.xaml", UriKind.Relative))
            );

            this.Template = (ControlTemplate)this.FindResource("installerWindowTemplate");

            // The cast throws InvalidCastException when the running application is not an
            // InstallerApplication. Assigning the options raises OnInstallationOptionsChanged,
            // which fills Pages.
            this.InstallationOptions = ((InstallerApplication)Application.Current).InstallerOptions;
        }

        public object Heading
        {
            get { return this.GetValue(InstallerWindow.HeadingProperty); }
            set { this.SetValue(InstallerWindow.HeadingProperty, value); }
        }
        public object SuccessContent
        {
            get { return this.GetValue(InstallerWindow.SuccessContentProperty); }
            set { this.SetValue(InstallerWindow.SuccessContentProperty, value); }
        }
        public object FailureContent
        {
            get { return this.GetValue(InstallerWindow.FailureContentProperty); }
            set { this.SetValue(InstallerWindow.FailureContentProperty, value); }
        }
        /// <summary>
        /// Lets XAML give the list of page types through PageListTypeConverter.
        /// </summary>
        [TypeConverter(typeof(PageListTypeConverter))]
        public IEnumerable<Type> PagesSource
        {
            get { return (IEnumerable<Type>)this.GetValue(InstallerWindow.PagesSourceProperty); }
            set { this.SetValue(InstallerWindow.PagesSourceProperty, value); }
        }
        [TypeConverter(typeof(PageListTypeConverter))]
        public IEnumerable<Type> UpgradePagesSource
        {
            get { return (IEnumerable<Type>)this.GetValue(InstallerWindow.UpgradePagesSourceProperty); }
            set { this.SetValue(InstallerWindow.UpgradePagesSourceProperty, value); }
        }
        public IEnumerable<InstallerPageBase> Pages
        {
            get { return (IEnumerable<InstallerPageBase>)this.GetValue(InstallerWindow.PagesProperty); }
        }
        public InstallationOptionsBase InstallationOptions
        {
            get { return (InstallationOptionsBase)this.GetValue(InstallerWindow.InstallationOptionsProperty); }
            set { this.SetValue(InstallerWindow.InstallationOptionsProperty, value); }
        }
        public InstallerPageBase CurrentPage
        {
            get { return (InstallerPageBase)this.GetValue(InstallerWindow.CurrentPageProperty); }
        }
        public bool CanNavigateBack
        {
            get { return (bool)this.GetValue(InstallerWindow.CanNavigateBackProperty); }
        }
        public bool CanNavigateForward
        {
            get { return (bool)this.GetValue(InstallerWindow.CanNavigateForwardProperty); }
        }

        /// <summary>
        /// Wires the named template parts to this window. OnTemplateChanged detaches the button
        /// handlers from a replaced template, so its old buttons no longer navigate.
        /// </summary>
        public override void OnApplyTemplate()
        {
            var template = this.Template;
            if (template!=null)
            {
                var btn = template.FindName("PART_BackButton", this) as ButtonBase;
                if (btn != null)
                {
                    btn.Click += this.BackButton_Click;
                }

                btn = template.FindName("PART_NextButton", this) as ButtonBase;
                if (btn != null)
                {
                    btn.Click += this.NextButton_Click;
                }

                var list = this.Template.FindName("PART_PageList", this) as Selector;
                if (list != null)
                {
                    // The handler is attached before the first page is selected, so that selection
                    // raises SelectionChanged and navigates there. With null or empty Pages the
                    // selection is null, which the handler ignores.
                    list.SelectionChanged += this.Selector_SelectionChanged;
                    list.SelectedItem = this.Pages?.FirstOrDefault() ?? Enumerable.Empty<InstallerPageBase>().FirstOrDefault();
                }
            }

            base.OnApplyTemplate();
        }
        protected override void OnTemplateChanged(ControlTemplate oldTemplate, ControlTemplate newTemplate)
        {
            if (oldTemplate != null)
            {
                var btn = oldTemplate.FindName("PART_BackButton", this) as ButtonBase;
                if (btn != null)
                {
                    btn.Click -= this.BackButton_Click;
                }

                btn = oldTemplate.FindName("PART_NextButton", this) as ButtonBase;
                if (btn != null)
                {
                    btn.Click -= this.NextButton_Click;
                }
            }

            base.OnTemplateChanged(oldTemplate, newTemplate);
        }

        /// <summary>
        /// Makes page current by moving subscriptions and bindings to it, then recomputes the
        /// navigation flags and syncs the list selection.
        /// </summary>
        private void NavigateToPage(InstallerPageBase page)
        {
            var currentPage = this.CurrentPage;
            if (currentPage != null)
            {
                // Unhooking the leaving page lets only the current page request navigation.
                // Clearing its bindings stops the taskbar from following the old page's progress.
                currentPage.RequestPageChange -= this.Page_RequestPageChange;
                BindingOperations.ClearBinding(currentPage, InstallerPageBase.InstallationOptionsProperty);
                BindingOperations.ClearBinding(this.TaskbarItemInfo, TaskbarItemInfo.ProgressStateProperty);
                BindingOperations.ClearBinding(this.TaskbarItemInfo, TaskbarItemInfo.ProgressValueProperty);
            }

            int? pageIndex = null;
            // CurrentPage is set before the list is synced below. The SelectionChanged raised by
            // that sync then finds the page already current and does nothing.
            this.SetValue(InstallerWindow.CurrentPagePropertyKey, page);
            if (page != null)
            {
                page.RequestPageChange += this.Page_RequestPageChange;
                BindingOperations.SetBinding(page, InstallerPageBase.InstallationOptionsProperty, new Binding("InstallationOptions") { Source = this, Mode = BindingMode.OneWay });
                BindingOperations.SetBinding(this.TaskbarItemInfo, TaskbarItemInfo.ProgressStateProperty, new Binding("TaskbarProgressState") { Source = page, Mode = BindingMode.OneWay });
                BindingOperations.SetBinding(this.TaskbarItemInfo, TaskbarItemInfo.ProgressValueProperty, new Binding("TaskbarProgressValue") { Source = page, Mode = BindingMode.OneWay });
                // Each page maps to its index when it matches by reference, else to null, and the
                // first non-null wins. A page outside Pages yields null.
                pageIndex = this.Pages.Select((p, i) => (p == page) ? (int?)i : (int?)null).FirstOrDefault(i => i.HasValue);
                var pageAsInstallPage = page as InstallationInProgressPage;
                if (pageAsInstallPage != null)
                {
                    // Installation starts each time an InstallationInProgressPage becomes current.
                    pageAsInstallPage.StartInstallation();
                }
                if (page is InstallSucceededPage)
                {
                    BindingOperations.SetBinding(page, InstallSucceededPage.AdditionalContentProperty, new Binding("SuccessContent") { Source = this, Mode = BindingMode.OneWay });
                }

                if (page is InstallFailedPage)
                {
                    BindingOperations.SetBinding(page, InstallFailedPage.AdditionalContentProperty, new Binding("FailureContent") { Source = this, Mode = BindingMode.OneWay });
                }
            }
            
            // Lifted comparisons with a null index are false. With 3 pages: index 0 gives back
            // false and forward true; index 2 gives back true and forward false; a page outside
            // Pages gives both false.
            this.SetValue(InstallerWindow.CanNavigateBackPropertyKey, pageIndex > 0);
            this.SetValue(InstallerWindow.CanNavigateForwardPropertyKey, pageIndex < this.Pages.Count() - 1);

            var list = this.Template.FindName("PART_PageList", this) as Selector;
            // The guard skips the sync when navigation came from the list itself, whose selection
            // already matches.
            if (list != null && list.SelectedItem != page)
            {
                if (this.Pages.Contains(page))
                {
                    list.SelectedItem = page;
                }
                else
                {
                    // A page that is not in Pages, such as one created by type, leaves the list
                    // with nothing selected. Selector_SelectionChanged ignores that null.
                    list.SelectedItem = null;
                }
            }
        }
        private void NavigateToPage(Type pageType)
        {
            // Reuses a page whose exact runtime type matches; subclasses do not count. A newly
            // created page is not added to Pages, so both navigation flags become false.
            var page = this.Pages.FirstOrDefault(p => p.GetType() == pageType);
            if (page == null)
            {
                page = (InstallerPageBase)Activator.CreateInstance(pageType);
            }
            
            this.NavigateToPage(page);
        }
        /// <summary>
        /// Builds one page instance per type from the source that matches the Upgrade flag; a null
        /// source gives an empty list.
        /// </summary>
        private void InstantiatePages()
        {
            if (this.InstallationOptions != null)
            {
                var pagesSource = this.InstallationOptions.Upgrade ? this.UpgradePagesSource : this.PagesSource;
                if (pagesSource == null)
                {
                    pagesSource = Enumerable.Empty<Type>();
                }

                // Activator.CreateInstance needs a public parameterless constructor, and Cast
                // throws InvalidCastException for a type that does not derive from
                // InstallerPageBase. ToList fixes the instances; a lazy sequence would create new
                // objects on every enumeration, and the reference lookups in NavigateToPage and
                // the buttons would never match.
                var pages = pagesSource.Select(Activator.CreateInstance).Cast<InstallerPageBase>().ToList();
                this.SetValue(PagesPropertyKey, pages);
            }
            else
            {
                // Without options there is no way to choose a source, so Pages becomes null.
                this.SetValue(PagesPropertyKey, null);
            }
        }

        private void Selector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added item counts. A pure deselection gives null, which is ignored,
            // as is reselecting the current page.
            var newPage = e.AddedItems.Count > 0 ? (InstallerPageBase)e.AddedItems[0] : null;

            if (this.CurrentPage != newPage && newPage != null)
            {
                this.NavigateToPage(newPage);
            }
        }
        private void Page_RequestPageChange(object sender, PageNavigationEventArgs e)
        {
            // When PageType is set it takes precedence over Page, and navigation goes through the
            // by-type lookup.
            if (e.PageType != null)
            {
                this.NavigateToPage(e.PageType);
            }
            else
            {
                this.NavigateToPage(e.Page);
            }
        }
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Example: at index 2 this goes to index 1. At index 0, or on a page outside Pages,
            // nothing happens.
            int? pageIndex = this.Pages.Select((p, i) => (p == this.CurrentPage) ? (int?)i : (int?)null).FirstOrDefault(i => i.HasValue);
            if (pageIndex > 0)
            {
                this.NavigateToPage(this.Pages.ElementAt(pageIndex.Value - 1));
            }
        }
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            int? pageIndex = this.Pages.Select((p, i) => (p == this.CurrentPage) ? (int?)i : (int?)null).FirstOrDefault(i => i.HasValue);
            // Example with 3 pages: index 1 goes to index 2. At index 2, 2 < 2 is false, so a new
            // InstallationInProgressPage is shown, which starts installation. A null index also
            // takes this branch.
            if (pageIndex < this.Pages.Count() - 1)
            {
                this.NavigateToPage(this.Pages.ElementAt(pageIndex.Value + 1));
            }
            else
            {
                this.NavigateToPage(new InstallationInProgressPage());
            }
        }

        private static void OnPagesSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((InstallerWindow)d).InstantiatePages();
        }
        private static void OnUpgradePagesSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((InstallerWindow)d).InstantiatePages();
        }
        private static void OnInstallationOptionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((InstallerWindow)d).InstantiatePages();
        }
        /// <summary>
        /// Selecting the first page of the new list raises SelectionChanged and so navigates to it;
        /// a null or empty list selects null. If the template has not produced the list yet,
        /// OnApplyTemplate makes this first selection instead.
        /// </summary>
        private static void OnPagesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = (InstallerWindow)d;

            var list = window.Template.FindName("PART_PageList", window) as Selector;
            if (list != null)
            {
                list.SelectedItem = ((IEnumerable<InstallerPageBase>)e.NewValue)?.FirstOrDefault() ?? Enumerable.Empty<InstallerPageBase>().FirstOrDefault();
            }
        }
    }
}
