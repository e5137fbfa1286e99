using System;
using Privobex.Web.Controls;
#pragma warning disable CS0618 // Type or member is obsolete

namespace Privobex.Web
{
    /// <summary>
    /// A textbox accompanied by a button that opens a modal window to begin searching sfor folders on the desired SCM.
    /// </summary>
    /// <remarks>
    /// <para>The browser requires additional information about the environment to Search that is not part of this textbox.
    /// A container of this textbox is responsible for setting additional properties <see cref="ServerId"/> 
    /// or <see cref="SourceControlProviderId"/> and <see cref="BindToControlId"/> value. If one of these values is not set
    /// correctly, the browser will be disabled. However, this control produces valid markup.</para>
    /// </remarks>
    [Obsolete("Unused; replace with AhTextInput.")]
    public sealed class ScmBrowserTextBox : AhTextInput, IMandatoryClientIdPolicyContainer
    {
        /// <summary>
        /// Database id of the SCM against which the repository will be queried.
        /// </summary>
        public int? SourceControlProviderId { get; set; }
        /// <summary>
        /// Identifier to which the browser will be bound.
        /// </summary>
        public string BindToControlId { get; set; }

        /// <summary>
        /// Always requires an explicit ID because the client-side browser binds to this input
        /// through BindToControlId.
        /// </summary>
        bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;
    }
}
