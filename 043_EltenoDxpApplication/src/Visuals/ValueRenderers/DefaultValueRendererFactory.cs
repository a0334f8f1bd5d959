/*
 * Supplies the text fallback renderer with a constant match score of 50 for every value, one
 * shared cache key and CachingBehavior.None.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Threading;

namespace Elteno.Dxp.Application.Visuals.ValueRenderers
{
	internal class DefaultValueRendererFactory : ValueRendererFactory<DefaultValueRenderer, DefaultValueRendererSettings>
	{
		internal DefaultValueRendererFactory()
			: base(ValueRendererTypeIdentifiers.DefaultRenderer)
		{

		}

		[System.Obsolete]
		protected override DefaultValueRenderer CreateRendererCore(DefaultValueRendererSettings rendererSettings)
		{
			return new DefaultValueRenderer();
		}

		protected override DefaultValueRenderer CreateRendererCore()
		{
			return new DefaultValueRenderer();
		}

		protected override bool SupportsCreateRendererCore
		{
			get { return true; }
		}

		protected override object GetModelKeyCore(DefaultValueRendererSettings settings)
		{
			return new CacheableObjectWrapper(CacheableObject.Constant);
		}

		protected override DefaultValueRendererSettings CreateRendererSettingsCore()
		{
			return new DefaultValueRendererSettings();
		}

		/// <summary>
		/// The score ignores both data type and content type; the other factories here return 0,
		/// 25, 75 or 90 depending on the value.
		/// </summary>
		protected override float GetRendererMatchCore(DataValueProperties dataValueProperties)
		{
			return 50;
		}

		/// <summary>
		/// The image-producing factories here return Global instead.
		/// </summary>
		protected override CachingBehavior GetCachingBehaviorCore()
		{
			return CachingBehavior.None;
		}
	}
}
