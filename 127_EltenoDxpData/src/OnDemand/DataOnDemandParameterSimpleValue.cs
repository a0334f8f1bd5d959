using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.OnDemand {
	/// <summary>
	/// SimpleValues are either single constant values or expressions producing a constant value.
	/// Can be used to build ranges.
	/// </summary>
	[Serializable]
	[PersistenceVersion(17, 0)]
	internal abstract class DataOnDemandParameterSimpleValue : DataOnDemandParameterValue {
		/// <summary>
		/// Initializes a new instance of the <see cref="DataOnDemandParameterSimpleValue"/> class.
		/// </summary>
		/// <param name="includeNull">If <see latex="true"/>, an unencoded null value will be added to this parameter value alongside the mandatory constant value for each value.</param>
		/// <param name="distinctValues">If <see latex="true"/> constant values have to be unique; e.g. duplicates are not allowed.</param>
		protected DataOnDemandParameterSimpleValue(bool includeNull, bool distinctValues) {
			IncludeNull = includeNull;
			DistinctValues = distinctValues;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataOnDemandParameterSimpleValue"/> class from serialized data.
		/// </summary>
		protected DataOnDemandParameterSimpleValue(SerializationInfo info, StreamingContext context)
			: base(info, context) {
			IncludeNull = info.GetBoolean("IncludeNull");
			// Documents saved before version 17 have no DistinctValues entry; reading it would
			// fail, so such values load as not distinct.
			if (context.GetPersistedVersion(info, typeof (DataOnDemandParameterSimpleValue)).IsLessThan(17, 0)) {
				DistinctValues = false;
			} else {
				DistinctValues = info.GetBoolean("DistinctValues");
			}
		}

		/// <summary>
		/// Gets a value indicating whether the value includes null values or not.
		/// </summary>
		public bool IncludeNull { get; private set; }

		/// <summary>
		/// Gets a value indicating whether only distinct/unique values are allowed.
		/// </summary>
		public bool DistinctValues { get; private set; }

		/// <see cref="DataOnDemandParameterValue.GetObjectData"/>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			info.AddValue("IncludeNull", IncludeNull);
			// DistinctValues is always written, so anything saved with this version carries the
			// key the version check above expects.
			info.AddValue("DistinctValues", DistinctValues);
		}
	}
}
