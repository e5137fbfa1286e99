/*
 * Defines a credential made of a server URL, an API key and a flag set of products, together with
 * a web editor for that flag set. The credential converts to a TokenCredentials built from the
 * key. It converts to a product-specific secure resource only when exactly one product is
 * selected. PrivobexProductCredentialsEditor uses ProductTagsEditor for the Products property
 * only. That editor offers every enum name except Unspecified as a tag, selects the tags of the
 * flags already set, and writes back the bitwise OR of the tags chosen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Security;
using Privobex.Documentation;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.SecureResources;
using Privobex.Extensions.Credentials;
using Privobex.Extensions.SecureResources;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Editors;
using Privobex.Web.Editors.PropertyEditors;

namespace Privobex.Extensibility.Credentials;

[ScriptAlias("PrivobexProduct")]
[DisplayName("Privobex Product (Legacy)")]
[Description("Credentials used to connect with another instance of an Privobex product.")]
[CustomEditor(typeof(PrivobexProductCredentialsEditor))]
[Obsolete]
public sealed class PrivobexProductCredentials : ResourceCredentials, IPrivobexProductCredentials
{
    [Persistent]
    [DisplayName("Server url")]
    [PlaceholderText("e.g. https://buildmaster.kramerica.local/")]
    public string? Host { get; set; }

    [Persistent(Encrypted = true)]
    [DisplayName("API key")]
    public SecureString? ApiKey { get; set; }

    /// <summary>
    /// Flags are combined with bitwise OR, so one credential can name several products. Unspecified
    /// is the value written when no tag is chosen.
    /// </summary>
    [Persistent]
    [DisplayName("Product usage")]
    [Description("Indicates which products these credentials are intended for; when set, this credential will only be displayed in drop down lists appropriate for that product.")]
    public PrivobexProduct Products { get; set; }

    /// <summary>
    /// These three read-only shims expose Host as Url, the fixed user name "api", and ApiKey as
    /// Password. Obsolete with the error flag makes any compiled use of them fail to build.
    /// </summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Obsolete("This is for compatibility with ProGetCredentials for property mapping purposes. Do not use.", true)]
    public string? Url => this.Host;

    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Obsolete("This is for compatibility with ProGetCredentials for property mapping purposes. Do not use.", true)]
    public string UserName => "api";

    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Obsolete("This is for compatibility with ProGetCredentials for property mapping purposes. Do not use.", true)]
    public SecureString? Password => this.ApiKey;

    public override RichDescription GetDescription()
    {
        // With no product chosen the text is a generic label; otherwise each selected flag is
        // listed. For example, Products = ProGet | Otter with Host "srv" gives the two names
        // followed by " at srv".
        if (this.Products == PrivobexProduct.Unspecified)
            return new RichDescription(new Hilite("Privobex Product"), this.GetHostDescription());

        return new RichDescription(new ListHilite(this.GetSelectedProducts().ToArray()), this.GetHostDescription());
    }

    public override SecureCredentials ToSecureCredentials()
    {
        // Only the API key is carried over, as the token; Host and Products do not reach the
        // credentials object.
        return new TokenCredentials { Token = this.ApiKey };
    }

    public override SecureResource ToSecureResource()
    {
        // Products is compared for equality rather than with HasFlag. A combination such as ProGet
        // | BuildMaster therefore matches none of these branches and falls back to the base
        // wrapper.
        if (this.Products == PrivobexProduct.ProGet)
            return new ProGetSecureResource { ServerUrl = this.Host };
        if (this.Products == PrivobexProduct.BuildMaster)
            return new BuildMasterSecureResource { ServerUrl = this.Host };
        if (this.Products == PrivobexProduct.Otter)
            return new OtterSecureResource { ServerUrl = this.Host };

        return base.ToSecureResource();
    }

    /// <summary>
    /// Yields each set flag in Enum.GetValues order, which is ascending by underlying value.
    /// Unspecified is excluded by an explicit check, so it is never listed.
    /// </summary>
    private IEnumerable<object> GetSelectedProducts()
    {
        foreach (PrivobexProduct p in Enum.GetValues(typeof(PrivobexProduct)))
        {
            if (p != PrivobexProduct.Unspecified && this.Products.HasFlag(p))
                yield return p;
        }
    }

    private IEnumerable<object> GetHostDescription()
    {
        // A null or empty Host yields nothing, so the description then has no " at " part.
        if (string.IsNullOrEmpty(this.Host))
            yield break;

        yield return " at ";
        yield return new Hilite(this.Host);
    }
}

[Obsolete]
internal sealed class PrivobexProductCredentialsEditor : CredentialsEditor
{
    protected override PropertyEditor GetPropertyEditor(PropertyInfo propertyInfo)
    {
        // Only Products gets the tag editor; every other property keeps the base editor.
        if (propertyInfo.Name == nameof(PrivobexProductCredentials.Products))
            return new ProductTagsEditor(propertyInfo);

        return base.GetPropertyEditor(propertyInfo);
    }

    private sealed class ProductTagsEditor : PropertyEditor
    {
        public ProductTagsEditor(PropertyInfo property) : base(property)
        {
        }

        protected override Web.Controls.ISimplePostControl CreateEditorControl()
        {
            // The offered tags are all enum names except Unspecified; the "any" placeholder shows
            // while none is selected.
            var products = new List<string>();
            foreach (PrivobexProduct p in Enum.GetValues(typeof(PrivobexProduct)))
            {
                if (p != PrivobexProduct.Unspecified)
                    products.Add(p.ToString());
            }

            return new Web.Controls.TagTextBox(products) { Placeholder = "any" };
        }

        private new Web.Controls.TagTextBox EditorControl => (Web.Controls.TagTextBox)base.EditorControl;

        protected internal override void BindToControl(object instance)
        {
            // Reads the current flags by reflection and selects the tag of each set flag, skipping
            // Unspecified.
            var current = (PrivobexProduct)this.Property.GetValue(instance);
            foreach (PrivobexProduct p in Enum.GetValues(typeof(PrivobexProduct)))
            {
                if (p != PrivobexProduct.Unspecified && current.HasFlag(p))
                    this.EditorControl.SelectedTags.Add(p.ToString());
            }
        }
        protected internal override void WriteToInstance(object instance)
        {
            // Starts from Unspecified and ORs in every tag that Enum.TryParse accepts, dropping
            // the rest without error. With no tags selected, the property ends up Unspecified.
            var s = PrivobexProduct.Unspecified;
            foreach (string val in this.EditorControl.SelectedTags)
            {
                if (Enum.TryParse<PrivobexProduct>(val, out var p))
                {
                    s |= p;
                }
            }

            this.Property.SetValue(instance, s);
        }

        protected internal override string GetRawValue()
        {
            // Returns the control's raw text rather than the parsed flags.
            return this.EditorControl.Value;
        }
    }
}
