/*
 * Shows private-key credentials as a small form with an editable user name, a read-only public key
 * rendered as Base64, and a private-key row that only ever displays the word hidden. The three
 * fields are assigned only in CreateEditorControl, so it must run before BindToInstance or
 * WriteToInstance. Writing back copies only the user name, so neither key is ever changed from
 * this form.
 */
using System;
using System.ComponentModel;
using Privobex.Extensions.Credentials;
using Privobex.Web.Controls;
using Privobex.Web.Editors;
using SimpleHtml = Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Editors
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class PrivateKeyCredentialsEditor : CredentialsEditor
    {
        private AhTextInput txtUserName;
        private SlimFormField ctlAuthorizedKeysEntryContainer;
        private SimpleHtml.Pre ctlAuthorizedKeysEntry;

        public override void BindToInstance(object instance)
        {
            var k = (PrivateKeyCredentials)instance;
            this.txtUserName.Value = k.UserName;
            // A null or zero-length public key hides the whole Public key row instead of showing
            // an empty box.
            if ((k.PublicKey != null) && (k.PublicKey.Length > 0))
                this.ctlAuthorizedKeysEntry.InnerText = Convert.ToBase64String(k.PublicKey);
            else
                this.ctlAuthorizedKeysEntryContainer.Visible = false;
        }

        public override void WriteToInstance(object instance)
        {
            var k = (PrivateKeyCredentials)instance;
            k.UserName = this.txtUserName.Value;
        }

        protected override ISimpleControl CreateEditorControl()
        {
            this.txtUserName = new AhTextInput();
            this.ctlAuthorizedKeysEntry = new SimpleHtml.Pre {
                Style = "line-height: 150%;"
            };
            this.ctlAuthorizedKeysEntryContainer = new SlimFormField("Public key:", this.ctlAuthorizedKeysEntry);

            return new SimplePageControl(
                new SlimFormField("User name:", this.txtUserName),
                this.ctlAuthorizedKeysEntryContainer,
                new SlimFormField("Private key:", new SimpleHtml.I("hidden"))
            );
        }
    }
}
