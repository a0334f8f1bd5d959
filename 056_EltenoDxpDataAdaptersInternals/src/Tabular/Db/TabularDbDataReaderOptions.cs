using System;
using System.Data.Common;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular.Db
{
	/// <summary>
	/// Options for <see cref="TabularDbDataReader"/> creation.
	/// </summary>
	internal sealed class TabularDbDataReaderOptions
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TabularDbDataReaderOptions"/> class.
		/// </summary>
		public TabularDbDataReaderOptions(Action beforeExecute = null, Action afterExecute = null)
		{
			// Both callbacks may be null. AfterExecute runs exactly once, either on a failed
			// execute or on Dispose.
			BeforeExecute = beforeExecute;
			AfterExecute = afterExecute;
		}

		/// <summary>
		/// Optional callback to execute before command initialization.
		/// </summary>
		public Action BeforeExecute { get; }

		/// <summary>
		/// Optional callback to execute after data reading.
		/// </summary>
		public Action AfterExecute { get; }
	}
}
