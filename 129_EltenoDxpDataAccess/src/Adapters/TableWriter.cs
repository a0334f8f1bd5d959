using System;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Internal;

// ReSharper disable once CheckNamespace
namespace Elteno.Dxp.Data.Access.Adapters
{
	/// <summary>
	/// For writing values into nondescript data objects (unknown to the client) into a <see cref="DataTable"/>.
	/// </summary>
	[DataAccessApi]
	public abstract class TableWriter : IDisposable
	{
		/// <summary>
		/// Adds one value to the data table.
		/// </summary>
		/// <param name="value">The value to add to the data table.</param>
		public abstract void AddValue([ReadOnlyValue] object value);

		/// <summary>
		/// Creates a <see cref="TableWriter"/> wrapper over a <see cref="SbdfTableWriter"/> instance.
		/// </summary>
		/// <param name="writer">a <see cref="SbdfTableWriter"/> instance.</param>
		/// <returns>a <see cref="TableWriter"/> instance that wraps <paramref name="writer"/>.</returns>
		public static TableWriter CreateSbdfWrapper([WritableObject] SbdfTableWriter writer)
		{
			return new SbdfTableWriterWrapper(writer);
		}

		/// <summary>
		/// Releases all resources used by this object.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Adapts a SbdfTableWriter to the public TableWriter contract.
		/// </summary>
		private sealed class SbdfTableWriterWrapper : TableWriter
		{
			private readonly SbdfTableWriter writer;

			public SbdfTableWriterWrapper(SbdfTableWriter writer)
			{
				this.writer = writer;
			}

			public override void AddValue(object value)
			{
				// A null value is written as the invalid value of the Int type, so callers can add
				// null for a missing value without knowing the column type.
				writer.AddValue(value ?? StdfValueType.Int.InvalidValue);
			}

			/// <summary>
			/// The wrapper owns the wrapped writer: disposing the wrapper always disposes it, and
			/// with it the writer it was given.
			/// </summary>
			protected override void Dispose(bool dispose)
			{
				base.Dispose(dispose);
				writer.Dispose();
			}
		}

		/// <summary>
		/// Releases all resources used by this object.
		/// </summary>
		/// <param name="dispose">
		/// Should be <c>true</c> when disposing the connection, <c>false</c> when the object is not reachable by the GC anyway.
		/// </param>
		protected virtual void Dispose(bool dispose)
		{
		}
	}
}
