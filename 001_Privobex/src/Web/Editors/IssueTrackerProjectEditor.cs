/*
 * Editor for IssueTrackerProject extensions that can limit the shown properties to the "Advanced
 * Mapping" category by overriding the base display filter.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Privobex.Extensibility;
using Privobex.Extensibility.IssueTrackers;

namespace Privobex.Web.Editors
{
    public class IssueTrackerProjectEditor : ExtensionEditor
    {
        public IssueTrackerProjectEditor()
        {
        }

        internal override Type ExpectedExtensionType => typeof(IssueTrackerProject);

        public static IssueTrackerProjectEditor GetEditor(Type type) => GetEditorInternal<IssueTrackerProjectEditor>(type);

        public bool DisplayOnlyAdvancedMappingProperties { get; set; }

        protected override bool IsPropertyDisplayed(PropertyInfo propertyInfo)
        {
            if (this.DisplayOnlyAdvancedMappingProperties)
            {
                // A property with no CategoryAttribute yields null here and is hidden in this
                // mode; the comparison is exact and case-sensitive.
                return propertyInfo.GetCustomAttribute<CategoryAttribute>()?.Category == "Advanced Mapping";
            }
            else
            {
                return true;
            }
        }
    }
}
