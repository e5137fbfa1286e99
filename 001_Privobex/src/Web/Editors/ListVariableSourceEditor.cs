using System;
using Privobex.Extensibility;
using Privobex.Extensibility.ListVariableSources;

namespace Privobex.Web.Editors
{
    [Obsolete("Replace with ListVariableSourceEditor")]
    public class ListVariableSourceEditor : ExtensionEditor
    {
        public ListVariableSourceEditor()
        {
            // List sources with no properties show an empty editor instead of a notice.
            this.HideNoPropertiesMessage = true;
        }
        /// <summary>
        /// Returns an instance of <see cref="ListVariableSourceEditor"/>.
        /// </summary>
        /// <param name="type"><see cref="ListVariableSource"/>-derived type to get editor instance for.</param>
        /// <returns>Editor for the specified type.</returns>
        public static ExtensionEditor GetEditor(Type type) => ExtensionEditor.GetEditorInternal<ListVariableSourceEditor>(type);
        /// <summary>
        /// Types passed to GetEditor are checked against this base type.
        /// </summary>
        internal override Type ExpectedExtensionType => typeof(ListVariableSource);
    }
}
