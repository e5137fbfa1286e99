using System;
using Privobex.Extensibility.VariableTemplates;

namespace Privobex.Web.Editors
{
    /// <summary>
    /// Editor for variables scope.
    /// </summary>
    public class VariableTemplateTypeEditor : ExtensionEditor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VariableTemplateTypeEditor"/> class.
        /// </summary>
        public VariableTemplateTypeEditor()
        {
            this.HideNoPropertiesMessage = true;
        }

        /// <summary>
        /// Gets the expected base type for the extension.
        /// </summary>
        internal override Type ExpectedExtensionType => typeof(VariableTemplateType);

        /// <summary>
        /// Gets an <see cref="VariableTemplateTypeEditor"/> for the specified <see cref="Type"/>.
        /// </summary>
        /// <param name="type">Type to get editor for.</param>
        /// <returns>Instance of the editor for this type.</returns>
        public static ExtensionEditor GetEditor(Type type)
        {
            // Uses a CustomEditor attribute on the type if one is present.
            return GetEditorInternal<VariableTemplateTypeEditor>(type);
        }
    }
}
