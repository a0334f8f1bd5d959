using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Data.Cxx;

namespace Elteno.Dxp.Data {
	/// <summary>
	/// A class that holds the result from the producing engine.
	/// </summary>
	[Immutable]
	internal abstract class ProducerResult : IDisposableRuntimePropertyValue, System.IDisposable {
		/// <summary>
		/// Gets the table identifier of this producer result.
		/// </summary>
		public abstract CxxTableId TableId { get; }

		/// <summary>
		/// Gets a list of produced columns.
		/// </summary>
		public abstract IList<CxxDataColumn> Columns { get; }

		/// <summary>
		/// Gets the result properties.
		/// </summary>
		public abstract ResultProperties ResultProperties { get; }

		/// <summary>
		/// Indicates that all columns in this <see cref="ProducerResult"/> are supposed to be restored when reading a .dxp file.
		/// Otherwise the cache calculated value column setting is used.
		/// </summary>
		public abstract bool PersistFreeColumns { get; }

		/// <summary>
		/// Dispose the producer result.
		/// </summary>
		public abstract void Dispose();
	}
}
