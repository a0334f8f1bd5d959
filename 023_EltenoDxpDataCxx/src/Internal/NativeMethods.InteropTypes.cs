using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Principal;

using Elteno.Dxp.Data.Cxx.Diagnostics;

namespace Elteno.Dxp.Data.Cxx.Internal
{
	/// <summary>
	/// Native methods invokable from .NET.
	/// </summary>
	internal sealed partial class NativeMethods
	{
		/// <summary>
		/// Callback that a native block formatter will call, translated to its .NET delegate.
		/// </summary>
		/// <param name="reader">Pointer to native array reader.</param>
		/// <param name="writer">Pointer to native array writer.</param>
		private delegate void BlockFormatterWorkerImpl(IntPtr reader, IntPtr writer);


		/// <summary>
		/// Holds a standard byte array buffer as a native byte pointer and its length. Used for message buffers ant the like.
		/// </summary>
		private struct BytesAndLength
		{
			/// <summary>
			/// Points at the first byte of a buffer pinned or allocated elsewhere; this struct owns
			/// none of that memory and never frees it.
			/// </summary>
			public unsafe byte* Bytes;
			/// <summary>
			/// Counts bytes, not characters, so a UTF-8 message of 3 characters may have a Length
			/// above 3.
			/// </summary>
			public ulong Length;
		}

		/// <summary>
		/// Callback that a native column operator worker will call, translated to its .NET delegate.
		/// </summary>
		/// <param name="tablePtr">Pointer to native table.</param>
		/// <param name="writer">Pointer to native array writer.</param>
		/// <param name="propertiesPtr">Pointer to array of .NET delegates to get properties.</param>
		/// <param name="columnCount">Number of properties in above array.</param>
		/// <returns>A CxxQueryOperatorStatus value.</returns>
		private delegate uint ColumnOpWorkerImpl(IntPtr tablePtr, IntPtr writer, IntPtr propertiesPtr, ulong columnCount);

		/// <summary>
		/// Callback that a native comparer exporter will call, translated to its .NET delegate.
		/// </summary>
		/// <param name="valuesReader">Pointer to native array reader for values.</param>
		/// <param name="indexReader">Pointer to native array reader for indexes.</param>
		private delegate void CustomOrderComparerExporterImpl(IntPtr valuesReader, IntPtr indexReader);

		/// <summary>
		/// Callback that a native iterative aggregation operator worker will call, translated to its .NET delegate.
		/// </summary>
		/// <param name="groupCount">The number of groups read per iteration.</param>
		/// <param name="tablePtr">Pointer to native table.</param>
		/// <param name="dependencyPtr">Pointer to an array of native array reader pointers.</param>
		/// <param name="dependencyLength">Number of native array reader pointers in above array.</param>
		/// <param name="writer">Pointer to native array writer.</param>
		/// <param name="propertiesPtr">Pointer to array of .NET delegates to get properties.</param>
		/// <param name="columnCount">Number of properties in above array.</param>
		/// <returns>A CxxQueryOperatorStatus value.</returns>
		private delegate uint IterativeAggregationOpWorkerImpl(ulong groupCount, IntPtr tablePtr, IntPtr dependencyPtr, int dependencyLength, IntPtr writer, IntPtr propertiesPtr, ulong columnCount);

		/// <summary>
		/// Callback that a native logger will call, translated to its .NET delegate.
		/// </summary>
		/// <param name="key">A pointer to native true NUL-terminated UTF-8 string which is the key.</param>
		/// <param name="logLevel">The log level.</param>
		/// <param name="value">A pointer to a native true NUL-terminated UTF-8 string which is the value.</param>
		private delegate void LogMethodImpl(IntPtr key, CxxLogLevel logLevel, IntPtr value);

		/// <summary>
		/// Callback that a native pair comparer worker will call, translated to its .NET delegate.
		/// </summary>
		/// <param name="reader">Pointer to native array reader.</param>
		private delegate int PairComparerWorkerImpl(IntPtr reader);

		/// <summary>
		/// Callback that a native cursor/count callback will call, translated to its .NET delegate.
		/// </summary>
		/// <param name="rowsRead">Number of row read so far.</param>
		/// <param name="tableBuilder">Pointer to native table builder.</param>
		private delegate void PartialTableCallbackImpl(ulong rowsRead, IntPtr tableBuilder);

		/// <summary>
		/// Callback that a native row operator worker will call, translated to its .NET delegate.
		/// </summary>
		/// <param name="readersPtr">Pointer to array of native pointers to array readers.</param>
		/// <param name="readersLength">Number of pointers in above array.</param>
		/// <param name="writer">Pointer to native array writer.</param>
		/// <returns>A CxxQueryOperatorStatus value.</returns>
		private delegate uint RowOpWorkerImpl(IntPtr readersPtr, int readersLength, IntPtr writer);

		/// <summary>
		/// Callback that a native sorted aggregation operator worker will call, translated to its .NET delegate.
		/// </summary>
		/// <param name="reader">Pointer to native array reader.</param>
		/// <param name="valueCount">The number of values read per iteration.</param>
		/// <param name="dependencyPtr">Pointer to an array of native array reader pointers.</param>
		/// <param name="dependencyLength">Number of native array reader pointers in above array.</param>
		/// <param name="writer">Pointer to native array writer.</param>
		/// <param name="propertiesPtr">Pointer to array of .NET delegates to get properties.</param>
		private delegate uint SortedAggregationOpWorkerImpl(IntPtr reader, ulong valueCount, IntPtr dependencyPtr, int dependencyLength, IntPtr writer, IntPtr propertiesPtr);
	}
}
