using System;
using System.Globalization;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots.MapChartProperties
{
    [DoNotUseOutsideAssembly]
    internal sealed class TmsLayerProperties : LayerPropertiesBase<TmsLayer>
    {
        public TmsLayerProperties(TmsLayer layer) : base(layer)
        {
            // Keeps the layer in a typed field so the settings and action methods need no casts.
            tmsLayer = layer;
        }

        #region implementation

        private readonly TmsLayer tmsLayer;

        internal override string TypeIdName => MapChartLayerTypeIdentifiers.TmsLayer.Name;

        protected override void CreateSettingsCore(JsonBundle bundle)
        {
            bundle["Url"] = tmsLayer.UrlTemplateRaw;
            bundle["CopyrightText"] = tmsLayer.CopyrightText;
            bundle["CopyrightLink"] = tmsLayer.CopyrightLinkRaw;

            base.CreateSettingsCore(bundle);
        }

        protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
        {

            // The callback identifier is "Uri" while the bundle key is "Url"; both refer to
            // UrlTemplateRaw.
            if ("Uri".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                // Convert.ToString on a string returns it unchanged, so the argument is stored as
                // given, null included.
                tmsLayer.UrlTemplateRaw = Convert.ToString(arguments, CultureInfo.InvariantCulture);
                return true;
            }

            if ("CopyrightText".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                tmsLayer.CopyrightText = Convert.ToString(arguments, CultureInfo.InvariantCulture);
                return true;
            }

            if ("CopyrightLink".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                tmsLayer.CopyrightLinkRaw = Convert.ToString(arguments, CultureInfo.InvariantCulture);
                return true;
            }

            return base.ApplyActionCore(callbackIdentifier, arguments);
        }

        #endregion
    }
}
