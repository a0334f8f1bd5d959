using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// Locate the starting index in one string (needle) of the first occurance of another string (find).
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class FindMethod : RowMethod<int>
	{
		/// <summary>
		/// This decides both the signature, which gets an optional third Integer argument, and the
		/// query operator name.
		/// </summary>
		private readonly bool includeThirdArgument;

		/// <summary>
		/// Initializes a new instance of <see cref="FindMethod"/>.
		/// </summary>
		/// <param name="includeThirdArgument">Add a third argument to the method signature.</param>
		public FindMethod(bool includeThirdArgument)
			: base("Find", "Elteno", MethodProperties.RemoveNullValues, SpecifyArgumentTypes(includeThirdArgument))
		{
			this.includeThirdArgument = includeThirdArgument;
		}

		/// <inheritdoc/>
		public override string DisplayName
		{
			get { return Properties.Resources.FindMethod_DisplayName; }
		}

		/// <inheritdoc/>
		public override string Description
		{
			get { return Properties.Resources.FindMethod_Description; }
		}

		/// <inheritdoc/>
		public override string Section
		{
			get
			{
				return Sections.TextFunctions;
			}
		}

		internal override string QueryOperatorName
		{
			get
			{
				string name = this.Name;
				// The three-argument overload is exposed as the query operator "Find3".
				if (includeThirdArgument)
					name += "3";

				return name;
			}
		}

		private static Framework.ImmutableCollections.ImmutableList<CalculationType> SpecifyArgumentTypes(bool includeThirdArgument)
		{
			Framework.ImmutableCollections.ImmutableListBuilder<CalculationType> builder = new Framework.ImmutableCollections.ImmutableListBuilder<CalculationType>(DataType.String.CalculationType, DataType.String.CalculationType);
			if (includeThirdArgument)
				builder.Add(DataType.Integer.CalculationType);

			return builder.Build();
		}

		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<int> result)
		{
			// This is only evaluated by the query engine; a direct call always throws.
			throw ExceptionHelper.InvalidOperation("Implemented in the low level engine");
		}
	}
}
