using System;
using Privobex.Web.Controls;

namespace Privobex.Web
{
    /// <summary>
    /// A textbox accompanied by a button that opens a modal window to begin searching files.
    /// </summary>
    /// <remarks>
    /// <para>The browser requires additional information about the environment to Search that is not part of this textbox.
    /// A container of this textbox is responsible for setting additional properties <see cref="ServerId"/> 
    /// or <see cref="SourceControlProviderId"/> and <see cref="BindToControlId"/> value. If one of these values is not set
    /// correctly, the browser will be disabled. However, this control produces valid markup.</para>
    /// </remarks>
    [Obsolete("Unused; replace with AhTextInput or use FieldEditMode.")]
    public sealed class FileBrowserTextBox : AhTextInput, IMandatoryClientIdPolicyContainer
    {
        /// <summary>
        /// Database id of the server against which the file system will be queried.
        /// </summary>
        public int? ServerId { get; set; }

        /// <summary>
        /// A boolean value identifying if the textbox allows both files and folders to be selected.
        /// </summary>
        public bool IncludeFiles { get; set; }

        /// <summary>
        /// Identifier to which the browser will be bound.
        /// </summary>
        public string BindToControlId { get; set; } = "bm-action-server-id";
    }
}
