using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.UserPreferences
{
    [Serializable]
    [PersistenceVersion(25, 0)]
    internal class TmsLayerPreference : MapChartLayerPreference
    {
        private string urlTemplate;

        public string UrlTemplate
        {
            get { return urlTemplate; }
            set { urlTemplate = value; }
        }

        private string copyrightText;

        public string CopyrightText
        {
            get { return copyrightText; }
            set { copyrightText = value; }
        }

        private string copyrightLink;

        public string CopyrightLink
        {
            get { return copyrightLink; }
            set { copyrightLink = value; }
        }

        public TmsLayerPreference(string urlTemplate, string copyrightText, string copyrightLink, string title) : base(title)
        {
            this.urlTemplate = urlTemplate;
            this.copyrightText = copyrightText;
            this.copyrightLink = copyrightLink;
        }

        /// <summary>
        /// The base constructor restores base state first; all three keys are then read with no
        /// persisted-version check, so each must be present in the stored data, since GetString
        /// throws when a name is missing.
        /// </summary>
        public TmsLayerPreference(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            urlTemplate = info.GetString("UrlTemplate");
            copyrightText = info.GetString("CopyrightText");
            copyrightLink = info.GetString("CopyrightLink");
        }

        public override string ToString()
        {
            return GetActualTitle();
        }

        internal override MapChartLayer CreateLayer(MapChart mapChart)
        {
            var actualTitle = GetActualTitle();
            var result = new TmsLayer
            {
                UrlTemplateRaw = UrlTemplate,
				CopyrightText = copyrightText,
				CopyrightLinkRaw = CopyrightLink,
				Title = actualTitle,
            };
            return result;
        }

	    internal override void ApplyLayerSpecificPreferences(MapChartLayer layer, MapChartPreferences mapChartPreferences) { }

	    /// <summary>
	    /// Fallback order: a non-empty Title, else a non-empty urlTemplate, else the resource
	    /// default. Example: Title null and urlTemplate "T" give "T"; both empty give the resource
	    /// text.
	    /// </summary>
	    private string GetActualTitle()
        {
            var actualTitle = Elteno.Dxp.Application.Properties.Resources.MapChartTmsLayerDefaultTitle;
            if (!string.IsNullOrEmpty(Title))
                actualTitle = Title;
            else if (!string.IsNullOrEmpty(urlTemplate))
                actualTitle = urlTemplate;

            return actualTitle;
        }

        internal override bool IsDataLayer => false;

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base data is added first, then the three keys the deserializing constructor reads
            // back.
            base.GetObjectData(info, context);
            info.AddValue("UrlTemplate", urlTemplate);
            info.AddValue("CopyrightText", copyrightText);
            info.AddValue("CopyrightLink", copyrightLink);
        }
    }
}
