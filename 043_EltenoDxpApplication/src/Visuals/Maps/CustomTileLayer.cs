namespace Elteno.Dxp.Application.Visuals.Maps
{
    using System;
    using System.Runtime.Serialization;
    using Elteno.Dxp.Application.UserPreferences;
    using Elteno.Dxp.Application.Visuals.Components;
    using Elteno.Dxp.Application.Visuals.MapComponents;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Json;

    /// <summary>
    /// Obsolete implementation of <see cref="TileLayer"/>, kept so that older documents can still be read.
    /// </summary>
    [Serializable]
    [Obsolete("Use Elteno.Dxp.Application.Visuals.Maps.MapChart.TmsLayer instead.")]
    [PersistenceVersion(26, 0)]
    [PersistenceCompatibilityTypeAdded(25, 0)]
    [PersistenceCompatibilityFieldRemoved(25, 0, "UrlTemplate", typeof(string))]
    [PersistenceCompatibilityFieldRemoved(25, 0, "CopyrightText", typeof(string))]
    [PersistenceCompatibilityFieldRemoved(25, 0, "CopyrightLink", typeof(string))]
    [DoNotUseOutsideAssembly]
    internal sealed class CustomTileLayer : TileLayer
    {
        /// <summary>
        /// Create a new custom tile layer.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal CustomTileLayer() : base()
        {
        }

        /// <summary>
        /// This is the deserialization constructor for the Serializable contract. TileLayer reads
        /// all the stored state, because this class declares no fields.
        /// </summary>
        private CustomTileLayer(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
