/*
 * Declares non-row-based internal methods whose name comes from InternalGapFiller for the return
 * type. AddMethods registers one method for every available data type.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Data.Methods.InternalMethods
{
	[DoNotUseOutsideAssembly]
	internal class GapFillerMethod : NcfeMethodBase
	{
		public GapFillerMethod(DataType returnType) : base(InvariantResources.InternalGapFiller(returnType), returnType, SpecifyArgumentTypes())
		{
		}

		public override bool RowBased => false;

		internal override string QueryOperatorName => Name;

		public static void AddMethods(IList<DataMethod> methods)
		{
			foreach (var type in DataType.AvailableDataTypes)
			{
				methods.Add(new GapFillerMethod(type));
			}
		}

		/// <summary>
		/// The arguments are String, Integer, Boolean, Integer and Integer, followed by any number
		/// of further arguments of any type. Every return type shares this list.
		/// </summary>
		private static ImmutableList<CalculationType> SpecifyArgumentTypes()
		{
			return new ImmutableList<CalculationType>(DataType.String.CalculationType, DataType.Integer.CalculationType, DataType.Boolean.CalculationType,
				DataType.Integer.CalculationType, DataType.Integer.CalculationType, DataType.Undefined.MultipleArgumentsCalculationType);
		}
	}
}
