/*
 * Identifies a piece of metadata by a fresh random GUID, passed to native calls as its standard
 * hyphenated string.
 */
using System;

namespace Elteno.Dxp.Data.Cxx {
	[Serializable]
	internal sealed class CxxMetaDataId {
		private readonly Guid id;

		public CxxMetaDataId() {
			this.id = Guid.NewGuid();
		}

		public string LowLevelRepresentation => this.id.ToString();
	}
}
