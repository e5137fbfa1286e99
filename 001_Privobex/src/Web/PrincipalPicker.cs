/*
 * Renders a hidden input holding the selected principal names, plus a startup script that
 * initializes a client-side picker. The picker uses two Ajax endpoints: one searches a user
 * directory for users, groups or both, and one redirects to a user or group icon. Selections
 * travel through the hidden input's value, as a single name or a comma-separated list. Both
 * endpoints require an available user context and use the current user's directory when the
 * directory id is 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using Privobex.Extensibility.UserDirectories;
using Privobex.Security;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Handlers;
using Newtonsoft.Json;

namespace Privobex.Web
{
    /// <summary>
    /// Provides a textbox theat allows selection of a principal.
    /// </summary>
    [Privobex.Undisclosed]
    public sealed class PrincipalPicker : SimplePageControl, IMandatoryClientIdPolicyContainer
    {
        /// <summary>
        /// The single child control. It holds the selection, and its ID is the picker's ID, which
        /// the script targets through fieldSelector.
        /// </summary>
        private readonly AhHiddenInput hidden = new AhHiddenInput();

        public PrincipalPicker()
        {
            // Adding it to Controls lets base.WriteHtml render the input before the script is
            // written.
            this.Controls.Add(hidden);
        }

        /// <summary>
        /// Gets or sets the directory Id.
        /// </summary>
        public int DirectoryId { get; set; }

        /// <summary>
        /// Flags the picker to allow users to select multiple principals.
        /// </summary>
        public bool AllowMultiple { get; set; }

        /// <summary>
        /// Type of principals that should be searched.
        /// </summary>
        public PrincipalPickerFilter PrincipalTypeFilter { get; set; } = PrincipalPickerFilter.Any;

        /// <summary>
        /// Name of the selected principal, or null if none.
        /// </summary>
        public string SelectedPrincipal
        {
            // An empty value reads as null. A multi-select value is returned whole, commas
            // included.
            get { return AH.NullIf(this.hidden.Value, string.Empty); }
            set { this.hidden.Value = value; }
        }
        /// <summary>
        /// Names of the selected principals.
        /// </summary>
        public IEnumerable<string> SelectedPrincipals
        {
            // Empty segments are dropped, so "a,,b" yields a and b, and an empty value yields
            // nothing.
            get { return this.hidden.Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries); }
            // Null clears the selection to an empty string.
            set { this.hidden.Value = string.Join(",", value ?? Enumerable.Empty<string>()); }
        }

        /// <summary>
        /// Always requires an ID, because the script finds the hidden input by it.
        /// </summary>
        bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;

        /// <summary>
        /// Gets or sets the id of the underlying input.
        /// </summary>
        public string ID
        {
            get { return this.hidden.ID; }
            set { this.hidden.ID = value; }
        }

        protected override IEnumerable<ClientResource> GetClientResources()
        {
            // The script is declared together with the select2 resource.
            yield return new JavascriptResource("/resources/jquery/principalpicker.js?", PrivobexLibCR.select2);
        }
        protected override void WriteHtml(SlimHtmlTextWriter writer)
        {
            // A hidden picker emits neither markup nor script.
            if (!this.Visible)
                return;

            base.WriteHtml(writer);

            writer.Write(@"<script type=""text/javascript"">");
            writer.Write("$(function(){");
            writer.Write("PrincipalPicker.Initialize(");
            // CloseOutput false keeps the page writer open after the JSON writer is disposed.
            using (var json = new JsonTextWriter(writer) { CloseOutput = false })
            {
                json.WriteStartObject();
                json.WritePropertyName("searchUrl");
                // Both URLs are generated from handler delegates, which points the client at the
                // two AjaxMethod handlers below.
                json.WriteValue(Ajax.GetUrl(new Func<string, int, int, Task<object>>(FindPrincipalsAsync)));
                json.WritePropertyName("principalIconUrl");
                json.WriteValue(Ajax.GetUrl(new Func<System.Web.HttpContext, Task>(PrincipalIconAsync)));
                json.WritePropertyName("fieldSelector");
                json.WriteValue("#" + this.hidden.ID);
                json.WritePropertyName("allowMultiple");
                json.WriteValue(this.AllowMultiple);
                json.WritePropertyName("directoryId");
                json.WriteValue(this.DirectoryId);
                json.WritePropertyName("filter");
                // Sent as an integer; it returns to the server as principalTypes, which
                // FindPrincipalsAsync casts back to the enum.
                json.WriteValue((int)this.PrincipalTypeFilter);
                json.WriteEndObject();
            }
            writer.Write(");");
            writer.Write("});");
            writer.Write("</script>");
        }

        [AjaxMethod]
        private static async Task<object> FindPrincipalsAsync(string filter, int principalTypes, int directoryId)
        {
            // Refuses the call when no user context is available.
            if (!UserContext.Current.IsAvailable)
            {
                throw new SecurityException();
            }

            // Directory id 0 means the signed-in user's own directory. Any other id creates that
            // directory.
            var dir = directoryId == 0
                ? UserContext.Current.CurrentUserDirectory
                : SDK.Current.CreateUserDirectory(directoryId);

            var types = (PrincipalPickerFilter)principalTypes;

            IEnumerable<IUserDirectoryPrincipal> results;
            // User and Group narrow the search. Any other filter value searches all principals.
            if (types == PrincipalPickerFilter.User)
            {
                results = await dir.FindUsersAsync(filter).ToListAsync();
            }
            else if (types == PrincipalPickerFilter.Group)
            {
                results = await dir.FindGroupsAsync(filter).ToListAsync();
            }
            else
            {
                results = await dir.FindPrincipalsAsync(filter).ToListAsync();
            }

            // Appends a built-in principal only if its name contains the search text, ignoring
            // case, with empty text matching everything. It is also skipped when a result already
            // has that name.
            void includeIfMatchingFilter(IUserDirectoryPrincipal principal)
            {
                if (!string.IsNullOrEmpty(filter)
                    && principal.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) == -1)
                {
                    return;
                }

                if (results.Any(p => string.Equals(principal.Name, p.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    return;
                }

                results = results.Concat(new[] { principal });
            }

            if (types != PrincipalPickerFilter.Group)
            {
                // The anonymous user is offered unless only groups are requested; the two built-in
                // groups are offered unless only users are requested.
                includeIfMatchingFilter(UserDirectory.AnonymousUser);
            }

            if (types != PrincipalPickerFilter.User)
            {
                includeIfMatchingFilter(UserDirectory.EveryoneGroup);
            }

            if (types != PrincipalPickerFilter.User)
            {
                includeIfMatchingFilter(UserDirectory.AuthenticatedGroup);
            }

            // When no result equals the typed text by name or display name, the text itself is
            // placed first as a free-form entry. A search for "build" that finds only "builders"
            // still offers "build".
            if (!results.Any(p => string.Equals(p.Name, filter, StringComparison.OrdinalIgnoreCase) || string.Equals(p.DisplayName, filter, StringComparison.OrdinalIgnoreCase)))
            {
                results = new IUserDirectoryPrincipal[] { new BasicUserInfo(filter, filter, null) }.Concat(results);
            }

            // Each result maps to id as the name, text as the display name, and icon 1 for users
            // or 2 for anything else.
            return new
            {
                results = results.Select(p => new
                {
                    id = p.Name,
                    text = p.DisplayName,
                    icon = p is IUserDirectoryUser ? 1 : 2
                })
            };

        }
        [AjaxMethod]
        private static async Task PrincipalIconAsync(System.Web.HttpContext context)
        {
            if (!UserContext.Current.IsAvailable)
            {
                throw new SecurityException();
            }

            // A missing or unparsable directoryId counts as 0.
            string name = context.Request.QueryString["name"];
            int directoryId = AH.ParseInt(context.Request.QueryString["directoryId"]) ?? 0;
            var dir = directoryId == 0
                ? UserContext.Current.CurrentUserDirectory
                : SDK.Current.CreateUserDirectory(directoryId);

            // Groups are looked up first, so a name that is both a group and a user gets the group
            // icon.
            IUserDirectoryPrincipal principal = await dir.TryGetGroupAsync(name);
            if (principal == null)
                principal = await dir.TryGetUserAsync(name);

            string icon;
            // Anything that is not a group, including a name found nowhere, gets the user icon.
            if (principal is IUserDirectoryGroup)
            {
                icon = "/resources/images/icons/principal-g.svg";
            }
            else
            {
                icon = "/resources/images/icons/principal-u.svg";
            }
            // Responds with a redirect to the chosen SVG rather than with the image bytes.
            context.Response.Redirect(icon);
        }
    }
}
