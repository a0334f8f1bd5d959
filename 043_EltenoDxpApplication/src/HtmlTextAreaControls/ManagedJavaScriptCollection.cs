using Elteno.Dxp.Framework.DocumentModel;
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.HtmlTextAreaControls
{
    /// <summary>
    /// ManagedJavaScriptCollection
    /// </summary>
    [Serializable]
    [PersistenceVersion(13)]
    internal sealed class ManagedJavaScriptCollection : DocumentNodeList<ManagedJavaScript>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ManagedJavaScriptCollection"/> class.
        /// </summary>
        public ManagedJavaScriptCollection()
        {
        }

        /// <summary>
        /// Deserialization constructor; the base list restores the items.
        /// </summary>
        public ManagedJavaScriptCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
