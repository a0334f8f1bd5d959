/*
 * Supplies GeometryRenderer for binary values tagged as well-known binary, with a reentrant
 * threading model, global caching and a cache key built from the three drawing settings.
 */
using System;
using System.Text;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.ValueRenderers
{
	[DoNotUseOutsideAssembly]
	internal class GeometryRendererFactory : ValueRendererFactory<GeometryRenderer, GeometryRendererSettings>
	{
		public GeometryRendererFactory()
			: base(ValueRendererTypeIdentifiers.GeometryRenderer)
		{
		}

		protected override Elteno.Dxp.Framework.Threading.ThreadingModel GetThreadingModelCore()
		{
			return Elteno.Dxp.Framework.Threading.ThreadingModel.CreateReentrantThreadingModel();
		}

		[Obsolete]
		protected override GeometryRenderer CreateRendererCore(GeometryRendererSettings settings)
		{
			return new GeometryRenderer();
		}

		protected override GeometryRenderer CreateRendererCore()
		{
			return new GeometryRenderer();
		}

		protected override bool SupportsCreateRendererCore
		{
			get { return true; }
		}

		protected override CachingBehavior GetCachingBehaviorCore()
		{
			return CachingBehavior.Global;
		}

		protected override object GetModelKeyCore(GeometryRendererSettings settings)
		{
			// The key joins ShapeColor ARGB, BorderColor ARGB and BorderWidth as decimal text with
			// no separator; the defaults give "-12156232", "-1" and "0", which makes
			// "-12156232-10".
			var sb = new StringBuilder();
			sb.Append(settings.ShapeColor.ToArgb());
			sb.Append(settings.BorderColor.ToArgb());
			sb.Append(settings.BorderWidth);

			return sb.ToString();
		}

		protected override GeometryRendererSettings CreateRendererSettingsCore()
		{
			return new GeometryRendererSettings();
		}

		protected override float GetRendererMatchCore(DataValueProperties dataValueProperties)
		{
			// The content type is compared ignoring case under the invariant culture, so
			// "APPLICATION/X-WKB" also scores 90; everything else, including binary data with no
			// content type, scores 0.
			if (dataValueProperties.DataType == DataType.Binary)
			{
				if (System.StringComparer.InvariantCultureIgnoreCase.Equals(dataValueProperties.ContentType, "application/x-wkb")
					|| System.StringComparer.InvariantCultureIgnoreCase.Equals(dataValueProperties.ContentType, "application/x-wellknownbinary"))
				{
					return 90f;
				}
			}
			return 0f;
		}
	}
}
