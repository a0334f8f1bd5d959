using System;
using System.Windows.Forms;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
    /// <summary>
    /// Contains the information about the <see cref="PropertyPage"/>.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class RequestPropertyPageEventArgs : EventArgs
    {
        private string path;
        /// <summary>
        /// Any Control is accepted. Only PropertyPage subclasses get in-page navigation, help
        /// topics and access key callbacks.
        /// </summary>
        private Control propertyPage;

        /// <summary>
        /// Initializes a new instance of the RequestPropertyPageEventArgs class with the given path.
        /// </summary>
        /// <param name="path">The path property of the new instance.</param>
        public RequestPropertyPageEventArgs(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// The path to the requested page.
        /// </summary>
        public string Path
        {
            get { return path; }
        }
        
        /// <summary>
        /// Set the <see cref="Control"/> to display on the page.
        /// </summary>
        public Control PropertyPage
        {
            get { return propertyPage; }
            set { propertyPage = value; }
        }
    }
}
