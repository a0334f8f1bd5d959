using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Internal;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Transformations
{
	/// <summary>
	/// Methods for retrieving input columns from a combination of transformations
	/// </summary>
	internal interface IColumnSelectionInput
	{
		/// <summary>
		/// Returns a column from the input based on a column signature
		/// </summary>
		bool TryGetColumn<T>(DataColumnSignature dcs, out T column);

		/// <summary>
		/// Returns a list of columns whose name matches the supplied expression query
		/// </summary>
		List<T> FindAll<T>(string expression);

		/// <summary>
		/// Unlike TryGetColumn, a match with a data type other than the signature's still succeeds;
		/// the actual type and its formatter come back through the out parameters.
		/// </summary>
		bool TryGetColumnDataTypeAllowingDifferentTypes(DataColumnSignature dataColumnSignature, out DataType columnDataType, out IDataFormatter formatter);
	}


	/// <summary>
	/// Looks up approved script trust identities for data function definitions with the same hash.
	/// </summary>
	internal interface IDataFunctionsFinder {
		IEnumerable<IApprovedScriptTrustIdentity> GetDefinitionsWithSameHash(
			DataFunctionDefinition dfd);

	}

	/// <summary>
	/// An input column to an expression transformation, found by name through INamable.
	/// </summary>
	internal interface IExpressionTransformationInputColumn : Collections.INamable
	{
		DataProperties.IDataColumnPropertiesAccessor Properties { get; }
		DataType DataType { get; }
		DataColumnSignature GetSignature();
	}
}
