/*
 * Shows one summary row: a name, a value, a status, error text and an optional asterisk. The row
 * uses a control template loaded from a XAML resource that binds to these dependency properties.
 * Clicking the template's navigate button asks the nearest enclosing InstallerPageBase to navigate
 * to NavigatePage. The click handler is attached in OnApplyTemplate and removed from the old
 * template in OnTemplateChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Privobex.Installer.UI
{
    [TemplatePart(Name = TemplatePartName, Type = typeof(Button))]
    public class SummaryItem : UserControl
    {
        private const string TemplatePartName = "PART_NavigateButton";

        /// <summary>
        /// StatusValue is a nullable bool that defaults to true, so it allows three states.
        /// ShowAsterisk defaults to false, and the other properties default to null.
        /// </summary>
        public static readonly DependencyProperty StatusValueProperty = DependencyProperty.Register(nameof(StatusValue), typeof(bool?), typeof(SummaryItem), new PropertyMetadata(true));
        public static readonly DependencyProperty ItemNameProperty = DependencyProperty.Register(nameof(ItemName), typeof(string), typeof(SummaryItem));
        public static readonly DependencyProperty ItemValueProperty = DependencyProperty.Register(nameof(ItemValue), typeof(object), typeof(SummaryItem));
        public static readonly DependencyProperty ErrorTextProperty = DependencyProperty.Register(nameof(ErrorText), typeof(string), typeof(SummaryItem));
        public static readonly DependencyProperty NavigatePageProperty = DependencyProperty.Register(nameof(NavigatePage), typeof(Type), typeof(SummaryItem));
        public static readonly DependencyProperty ShowAsteriskProperty = DependencyProperty.Register(nameof(ShowAsterisk), typeof(bool), typeof(SummaryItem), new PropertyMetadata(false));

        public SummaryItem()
        {
            // The dictionary is merged into this control's own Resources so that FindResource on
            // the next line resolves the template key locally. FindResource throws if the key is
            // absent.
            this.Resources.MergedDictionaries.Add((ResourceDictionary)Application.LoadComponent(new Uri("Privobex.Installer;component/Themes/SummaryItemControlTemplate.xaml", UriKind.Relative)));
            this.Template = (ControlTemplate)this.FindResource("summaryItemControlTemplate");
        }

        public bool? StatusValue
        {
            get { return (bool?)this.GetValue(StatusValueProperty); }
            set { this.SetValue(StatusValueProperty, value); }
        }
        public string ItemName
        {
            get { return (string)this.GetValue(ItemNameProperty); }
            set { this.SetValue(ItemNameProperty, value); }
        }
        public object ItemValue
        {
            get { return this.GetValue(ItemValueProperty); }
            set { this.SetValue(ItemValueProperty, value); }
        }
        public string ErrorText
        {
            get { return (string)this.GetValue(ErrorTextProperty); }
            set { this.SetValue(ErrorTextProperty, value); }
        }
        public Type NavigatePage
        {
            get { return (Type)this.GetValue(NavigatePageProperty); }
            set { this.SetValue(NavigatePageProperty, value); }
        }
        public bool ShowAsterisk
        {
            get { return (bool)this.GetValue(ShowAsteriskProperty); }
            set { this.SetValue(ShowAsteriskProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            // FindName is called with this control as templated parent to get the named part from
            // the applied template. If the part is missing or is not a Button, the row has no
            // navigation.
            if (this.Template.FindName(TemplatePartName, this) is Button btnNavigate)
            {
                btnNavigate.Click += this.NavigateButton_Click;
            }

            base.OnApplyTemplate();
        }

        protected override void OnTemplateChanged(ControlTemplate oldTemplate, ControlTemplate newTemplate)
        {
            // Before the new template applies, the handler is detached from the old template's
            // button if that button can be found. Without this, the old button could keep calling
            // back into the control.
            if (oldTemplate is object)
            {
                if (oldTemplate.FindName(TemplatePartName, this) is Button btnNavigate)
                {
                    btnNavigate.Click -= this.NavigateButton_Click;
                }
            }

            base.OnTemplateChanged(oldTemplate, newTemplate);
        }

        private TElement FindParent<TElement>()
            where TElement : FrameworkElement
        {
            // Walks the logical Parent chain rather than the visual tree and returns the nearest
            // ancestor of the requested type. The walk stops with null at the first parent that is
            // not a FrameworkElement.
            for (var parent = this.Parent as FrameworkElement; parent != null; parent = parent.Parent as FrameworkElement)
            {
                if (parent is TElement el)
                {
                    return el;
                }
            }

            return null;
        }

        private void NavigateButton_Click(object sender, RoutedEventArgs e)
        {
            // If no enclosing page is found the click does nothing. NavigatePage is passed on
            // unchanged, even when it is null.
            var page = this.FindParent<InstallerPageBase>();
            page?.NavigateToPage(this.NavigatePage);
        }
    }
}
