using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using System;

namespace Elteno.Dxp.Data.InformationModel {
	/// <summary>
	/// Column data types of data model elements; the order matches ExternalDataType only in part.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal enum ColumnElementDataType {
		String,
		Integer,
		Real,
		Currency,
		Date,
		Time,
		DateTime,
		Clob,
		LongInteger,
		SingleReal,
		Boolean,
		Blob,
		/// <summary>The data type is not known (not given, or not parsable).</summary>
		Undefined
	}
}
