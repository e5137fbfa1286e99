/*
 * Marks one property so that its argument is edited by BrowsablePathEditor. It also carries the
 * browser type, which that editor reads back through PathBrowserType.
 */
using System;
using Privobex.Web.Plans.ArgumentEditors;

namespace Privobex.Web
{
    [Obsolete("Use FieldEditMode; OperationArgumentEditor are not used by Otter 3.0 or BuildMaster 6.3")]
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public sealed class BrowsablePathAttribute : CustomEditorAttribute
    {
        public BrowsablePathAttribute(Type pathBrowser)
            : base(typeof(BrowsablePathEditor))
        {
            // Stored as given, without a null check.
            this.PathBrowserType = pathBrowser;
        }

        public Type PathBrowserType { get; }
    }
}
