using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.UserPreferences
{
    /// <summary>
    /// Map background layer preference for a named tile service and style, persisted through custom
    /// serialization so older saved versions stay readable.
    /// </summary>
    [Serializable]
    [PersistenceVersion(17, 0)]
    internal class StandardTileLayerPreference : MapChartLayerPreference
    {
        private string serviceName;

        /// <summary>
        /// Gets or sets the service name.
        /// </summary>
        public string ServiceName
        {
            get { return serviceName; }
            set { serviceName = value; }
        }

        private string styleName;

        /// <summary>
        /// Gets or sets the style name.
        /// </summary>
        /// <value>
        /// The style name.
        /// </value>
        public string StyleName
        {
            get { return styleName; }
            set { styleName = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StandardTileLayerPreference"/> class.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="styleName">Name of the style.</param>
        /// <param name="title">The title.</param>
        public StandardTileLayerPreference(string serviceName, string styleName, string title) : base(title)
        {
            this.serviceName = serviceName;
            this.styleName = styleName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StandardTileLayerPreference"/> class.
        /// </summary>
        /// <param name="info">A <see cref="SerializationInfo"/> object containing the information required to serialize the <see cref="StandardTileLayerPreference"/>.</param>
        /// <param name="context">The source of this deserialization.</param>
        private StandardTileLayerPreference(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The persisted version decides which fields exist in the stream; it must be read
            // before any field that was added later.
            var persistedVersion = context.GetPersistedVersion(info, typeof(StandardTileLayerPreference));

            serviceName = info.GetString("ServiceName");

            // StyleName was added in version 17, so data saved by an earlier version has no such
            // entry and falls back to an empty string.
            styleName = string.Empty;
            // Reading StyleName unconditionally would throw for streams older than version 17,
            // since the entry is missing there.
            if (persistedVersion.MajorVersion >= 17)
                styleName = info.GetString("StyleName");
        }

        /// <summary>
        /// Returns a string representation for this preference.
        /// </summary>
        /// <returns>
        /// A string representation for this preference.
        /// </returns>
        public override string ToString()
        {
            return GetActualTitle();
        }

        /// <summary>
        /// Builds the runtime tile layer from the stored settings, using the same resolved title
        /// that ToString shows.
        /// </summary>
        internal override MapChartLayer CreateLayer(MapChart mapChart)
        {
            var actualTitle = GetActualTitle();
            var result = new StandardTileLayer
            {
	                ServiceName = ServiceName,
					StyleName = StyleName,
					Title = actualTitle,
				};
            return result;
        }

	    internal override void ApplyLayerSpecificPreferences(MapChartLayer layer, MapChartPreferences mapChartPreferences) { }

	    /// <summary>
	    /// Title resolution order: explicit title, then service name, then the localized default.
	    /// Null and empty strings both count as missing, so a null service name still yields the
	    /// default.
	    /// </summary>
	    private string GetActualTitle()
        {
            var actualTitle = Elteno.Dxp.Application.Properties.Resources.MapChartStandardTileLayerDefaultTitle;
            if (!string.IsNullOrEmpty(Title))
                actualTitle = Title;
            else if (!string.IsNullOrEmpty(serviceName))
                actualTitle = serviceName;

            return actualTitle;
        }

        internal override bool IsDataLayer => false;

        /// <summary>
        /// Populates a <see cref="SerializationInfo"/> with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> to populate with data.</param>
        /// <param name="context">The destination (see <see cref="StreamingContext"/>) for this serialization.</param>
        /// <exception cref="System.Security.SecurityException">The caller does not have the required permission.</exception>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Both names are always written, so newly saved data always carries StyleName and the
            // version gate only matters when reading older data.
            info.AddValue("ServiceName", serviceName);
            info.AddValue("StyleName", styleName);
        }
    }
}
