/*
 * Registers the link renderer under its type identifier and scores how well it fits a column's
 * values: binary data scores 0, a "text/x-uri" content type scores 75, and anything else scores
 * 25. Both creation paths return a new LinkValueRenderer, which keeps no state between calls. The
 * model key is a constant wrapper, and caching is switched off.
 */
using System;

using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Application.Visuals.ValueRenderers
{
    internal class LinkValueRendererFactory : ValueRendererFactory<LinkValueRenderer, LinkValueRendererSettings>
    {
        internal LinkValueRendererFactory()
            : base(ValueRendererTypeIdentifiers.LinkRenderer)
        {
        }

        [Obsolete]
        protected override LinkValueRenderer CreateRendererCore(LinkValueRendererSettings rendererSettings)
        {
            return new LinkValueRenderer();
        }

        protected override LinkValueRenderer CreateRendererCore()
        {
            return new LinkValueRenderer();
        }

        protected override bool SupportsCreateRendererCore
        {
            get { return true; }
        }

        protected override object GetModelKeyCore(LinkValueRendererSettings settings)
        {
            // The key ignores the settings, so every settings instance yields an equal, constant
            // key.
            return new CacheableObjectWrapper(CacheableObject.Constant);
        }

        protected override LinkValueRendererSettings CreateRendererSettingsCore()
        {
            return new LinkValueRendererSettings();
        }


        protected override float GetRendererMatchCore(DataValueProperties dataValueProperties)
        {
            string ct = dataValueProperties.ContentType;
            // The binary check comes first, so a binary column whose content type is "text/x-uri"
            // still scores 0.
            if(dataValueProperties.DataType == DataType.Binary)
            {
                return 0.0f;
            }
            
            //If this is a URL, we match very high
            if(ct != null && ct == "text/x-uri")
            {
                return 75.0f;
            }

            //As a fallback, we match low
            return 25.0f;
        }

        protected override CachingBehavior GetCachingBehaviorCore()
        {
            return CachingBehavior.None;
        }
    }
}
