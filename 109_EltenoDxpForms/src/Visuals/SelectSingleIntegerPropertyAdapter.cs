using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// Offers the integer document properties and hands back the one picked as a property
	/// reference (<c>${Name}</c>) that can stand in place of a number.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class SelectSingleIntegerPropertyAdapter : SelectSinglePropertyDialogAdapter
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SelectSingleIntegerPropertyAdapter"/> class.
		/// </summary>
		public SelectSingleIntegerPropertyAdapter(DataManager dataManager)
			: base(dataManager, false, DataType.Integer)
		{
		}

		/// <summary>
		/// Gets the reference to the property picked, or null before one is.
		/// </summary>
		public string PropertyExpression { get; private set; }

		/// <summary>
		/// Keeps a reference to the property.
		/// </summary>
		public override bool TryApply(IDataProperty dataProperty, out string errorMessage)
		{
			errorMessage = null;
			this.PropertyExpression = ExpressionUtilities.CreatePreprocessorVariableNameForDocumentProperty(dataProperty.Name);
			return true;
		}
	}
}
