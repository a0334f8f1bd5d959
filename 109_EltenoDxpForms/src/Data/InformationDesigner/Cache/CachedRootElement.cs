/*
 * Represents the root folder of the cache: it loads like any folder element, then replaces its
 * name with the library root title and reports itself as the root.
 */
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
	/// <summary>
	/// A root element for the Information Designer cache.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class CachedRootElement : CachedFolderElement
	{
		internal CachedRootElement(InformationModelCache cache, FolderElement element)
			: base(cache, element)
		{
		}

		protected override void Initiate(InformationModelElement informationModelElement)
		{
			base.Initiate(informationModelElement);
			// Runs after base.Initiate so the title overwrites whatever name the stored folder
			// had.
			SetName(Elteno.Dxp.Framework.Properties.Resources.LibraryRootTitle);
		}

		public override bool IsRoot
		{
			get
			{
				return true;
			}
		}

	}
}
