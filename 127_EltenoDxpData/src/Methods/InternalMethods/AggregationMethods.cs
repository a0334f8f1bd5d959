/*
 * Declares two internal aggregation method definitions that compute nothing in this file. Each
 * supplies only a name, a result type, an always-enabled license function, its column argument
 * types and a query operator name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Hierarchies;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Methods.InternalMethods{
	[DoNotUseOutsideAssembly]
	internal class InternalDistinctValueCountMethod : InternalAggregationMethod {
		private readonly DataType argType;

		/// <summary>
		/// The private constructor means instances come only from AddMethods. Each instance is
		/// typed by its first argument column, with an Integer second column and an Integer result.
		/// </summary>
		private InternalDistinctValueCountMethod(DataType argType)
			: base("_InternalDistinctValueCount", DataType.Integer, Elteno.Dxp.Framework.License.License.Functions.AlwaysEnabled, CalculationType.Columns(argType, DataType.Integer)) {
			this.argType = argType;
		}

		/// <summary>
		/// Appending "$" and the type name gives each per-type instance its own operator name,
		/// although every instance shares the same method name.
		/// </summary>
		internal override string QueryOperatorName { get { return Name + "$" + argType.Name; } }

		public static void AddMethods(IList<DataMethod> methods) {
			foreach (var type in DataType.AvailableDataTypes) {
				methods.Add(new InternalDistinctValueCountMethod(type));
			}
		}
	}

	[DoNotUseOutsideAssembly]
	internal sealed class IsParentLevelOfMethod : InternalAggregationMethod {
		/// <summary>
		/// Both argument columns are Undefined-typed, so any column type is accepted, and the
		/// result is Boolean.
		/// </summary>
		public IsParentLevelOfMethod()
			: base("_InternalIsParentLevelOf", DataType.Boolean, Elteno.Dxp.Framework.License.License.Functions.AlwaysEnabled, CalculationType.Columns(DataType.Undefined, DataType.Undefined)) {
		}

		internal override string QueryOperatorName { get { return Name; } }
	}
}
