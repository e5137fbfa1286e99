/*
 * Builds client resource descriptors for a tree widget script with its theme stylesheet, plus two
 * textbox scripts that depend on it. Each getter creates new resource objects on every read.
 */
using System;
using Privobex.Web.ClientResources;

#pragma warning disable CS0618 // Type or member is obsolete

namespace Privobex.Web
{
    [Obsolete("None of these resources exist in any resources", true)]
    internal static class ControlResources
    {
        public static ClientResource JSTree
        {
            get
            {
                // The tree script receives the jQuery UI core resource and its theme stylesheet as
                // the further resources it carries.
                return new JavascriptResource(
                    "/Resources/jstree-3.3.1/jstree.min.js",
                    PrivobexLibCR.jqui_core,
                    new StylesheetResource(
                        "/Resources/jstree-3.3.1/themes/default/style.min.css"
                    )
                );
            }
        }

        public static ClientResource ScmBrowserTextBox
        {
            get
            {
                // Passing JSTree brings along the tree script together with everything that script
                // carries.
                return new JavascriptResource("/Resources/jQuery/ScmBrowserTextBox.js", JSTree);
            }
        }

        public static ClientResource FileBrowserTextBox
        {
            get
            {
                return new JavascriptResource("/Resources/jQuery/FileBrowserTextBox.js", JSTree);
            }
        }
    }
}
