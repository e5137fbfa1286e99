/*
 * Carries a navigation target as either a page type or a page instance. Only the one given to the
 * constructor is set.
 */
using System;

namespace Privobex.Installer.UI
{
    internal sealed class PageNavigationEventArgs : EventArgs
    {
        public PageNavigationEventArgs(Type pageType) => this.PageType = pageType;
        public PageNavigationEventArgs(InstallerPageBase page) => this.Page = page;
        public Type PageType { get; }
        public InstallerPageBase Page { get; }
    }
}
