/*
 * Describes the RxTestCI column method: a row-based, non-constant operation over two string
 * columns that yields a Boolean, sent to the query engine as operator "~=CI". It only supplies
 * type information, because CalculateColumn always throws NotSupported.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Visuals
{
	[DoNotUseOutsideAssembly]
	internal sealed class RxTestCIMethod : DataMethod, INcfeMethod, IMetadataUsageProvider {
		private readonly ImmutableList<CalculationType> argumentTypes;

		public RxTestCIMethod()
				: base("RxTestCI", "Elteno") {
			argumentTypes = CalculationType.Columns( DataType.String, DataType.String );
		}

		public DataType ResultType {
			get { return DataType.Boolean; }
		}

		/// <summary>
		/// A new empty list is returned on each read, so callers can't share state through it.
		/// </summary>
		public IList<string> ColumnPropertiesUsed {
			get { return new List<string>(); }
		}

		public IList<string> DataTablePropertiesUsed {
			get { return new List<string>(); }
		}

		public ImmutableList<CalculationType> ArgumentTypes {
			get { return argumentTypes; }
		}

		public bool RowBased {
			get { return true; }
		}

		public bool IsConstant {
			get { return false; }
		}

		public override DataMethodCategory MethodCategory {
			get { return DataMethodCategory.ColumnMethod; }
		}

		internal override string QueryOperatorName {
			get { return "~=CI"; }
		}

		/// <summary>
		/// Null signals a type error. For example, a string column paired with an integer column
		/// returns null, and so does a string value that is not a column.
		/// </summary>
		public CalculationType GetReturnType(IList<CalculationType> arguments) {
			if(arguments.Count != 2)
				return null; // Something is very wrong, but we can't return an error at this spot.

			// All arguments must be string columns
			foreach(CalculationType type in arguments) {
				if (type == null)
					return null; // Signal error.

				if(type.ObjectType != CalculationObjectType.Column)
					return null;

				if(DataType.String != type.DataType)
					return null;
			}
			return DataType.Boolean.CalculationType;
		}

		public Elteno.Dxp.Data.CxxDataColumn CalculateColumn(CalculationContext context, Elteno.Dxp.Data.CxxDataColumn[] arguments) {
			throw ExceptionHelper.NotSupported("Not supported in the old engine.");
		}
	}
}
