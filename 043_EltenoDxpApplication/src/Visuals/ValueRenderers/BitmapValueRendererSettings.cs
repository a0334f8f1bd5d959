/*
 * Serializable settings for the bitmap renderer with no properties of their own: deserialization
 * and GetObjectData only defer to the base class, and GeneratesImages reports true.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Visuals.ValueRenderers
{
	[Serializable]
	[PersistenceVersion(5, 0)]
	internal sealed class BitmapValueRendererSettings : ValueRendererSettings
	{
		internal BitmapValueRendererSettings()
		{
		}

		internal BitmapValueRendererSettings(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		internal override bool GeneratesImages
		{
			get { return true; }
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}
	}
}
