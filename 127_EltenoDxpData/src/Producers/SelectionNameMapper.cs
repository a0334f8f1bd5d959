/*
 * A serializable dictionary document node mapping string keys to SelectionReference values. It
 * adds no behavior of its own: its serialization constructor and GetObjectData only forward to the
 * base class.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using log4net;

namespace Elteno.Dxp.Data.Producers {
	[Serializable]
	[PersistenceVersion(2, 0)]
	internal sealed class SelectionNameMapper : DocumentNodeDictionary<String, SelectionReference> {
		public SelectionNameMapper() { }

		#region Serialization

		private SelectionNameMapper(SerializationInfo info, StreamingContext context)
			: base(info, context) { }

		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
		}

		/// <summary>
		/// Hides the inherited property-name set with an empty subclass, so this type exposes its
		/// own PropertyNames without adding names.
		/// </summary>
		public new abstract class PropertyNames : DocumentNodeDictionary<string, SelectionReference>.PropertyNames { }

		#endregion

	}
}
