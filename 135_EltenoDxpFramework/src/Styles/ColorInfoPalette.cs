/*
 * Holds a fixed list of ColorInfo values and writes it to and reads it back from serialization
 * data under a single key.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Framework.Styles
{
	[Serializable]
	[Immutable]
	[PersistenceVersion(15, 0)]
	internal sealed class ColorInfoPalette : ISerializable
	{
		private readonly ReadOnlyCollection<ColorInfo> colors;
		
		public ColorInfoPalette(IEnumerable<ColorInfo> colors)
		{
			// ToList copies the input, so later changes to the source sequence do not reach the
			// palette.
			this.colors = colors.ToList().AsReadOnly();
		}

		private ColorInfoPalette(SerializationInfo info, StreamingContext context)
		{
			colors = info.GetValue<ReadOnlyCollection<ColorInfo>>("Colors");
		}

		/// <summary>
		/// Callers get an IList, but it is a read-only wrapper, so Add or Remove throws
		/// NotSupportedException.
		/// </summary>
		public IList<ColorInfo> Colors => colors;

		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The key must match the one the private constructor reads.
			info.AddValue("Colors", Colors);
		}
	}
}
