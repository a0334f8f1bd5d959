/*
 * Serializable settings for the text fallback renderer with no properties of their own;
 * GeneratesImages is false because DefaultValueRenderer only sets text or a tooltip.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Visuals.ValueRenderers
{
	[Serializable]
	[PersistenceVersion(4, 0)]
	internal sealed class DefaultValueRendererSettings : ValueRendererSettings
	{
		internal DefaultValueRendererSettings()
		{
		}

		internal DefaultValueRendererSettings(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		internal override bool GeneratesImages
		{
			get { return false; }
		}
	}
}
