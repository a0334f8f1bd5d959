using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Predictives
{
	/// <summary>
	/// Utilities for the Predictive Modeling
	/// </summary>
	class PredictiveModelingUtilities
	{


#region Class Variables
		private static List<char> arrayInvalidCharsForModelName;
#endregion


#region Static Methods

		#region Definitions for building a python input expression

		/// <summary>
		/// Generic method for getting an expression for all the columns in a data table, for use in a Python input expression
		/// </summary>
		/// <param name="table">The DataTable for which the expression is generated</param>
		/// <param name="columnNames">The column names to select</param>
		/// <param name="modelFormula">The model formula</param>
		/// <param name="weightsColumn">The weights column</param>
		/// <param name="allowHierarchies">Indicates if hierarchies are permitted in the expression</param>
		/// <returns>The comma-delimited expression</returns>
		public static string GetAllColumnsExpressionString(DataTable table, List<string> columnNames = null, string modelFormula = null, string weightsColumn = null, bool allowHierarchies = false)
		{
			string allColumnsExpression = string.Empty;
			foreach ( var column in table.Columns )
			{
				// Assume no exclusions
				bool exclude = false;

				// first, check for hierarchies, which are skipped unless permitted
				if ( true == column.IsHierarchyColumn && false == allowHierarchies )
				{
					continue;
				}

				// second, if passed a non-null model formula, verify that the given model formula includes the current column name
				if ( false == string.IsNullOrEmpty(modelFormula) && false == modelFormula.ContainsOrdinal("`" + EscapeQuoteChars(column.Name) + "`") )
				{
					exclude = true;
				}

				// third, if passed a non-null column names list, verify that the given column name is in the list
				if ( null != columnNames && 0 < columnNames.Count && false == columnNames.Contains(column.Name) )
				{
					exclude = true;
				}

				// fourth, if passed a non-null weights column name, verify that the given column name is the weights column name regardless of the column names list
				if ( false == string.IsNullOrEmpty(weightsColumn) && true == weightsColumn.EqualsOrdinal(column.Name) )
				{
					exclude = false;
				}

				//fifth, always include the predictive index column
				if (column.Name.EqualsOrdinal(Resources.PredictiveIndexColumnName))
				{
					exclude = false;
				}


				if ( false == exclude )
				{
					// Separators go only between entries, so the result is empty when no column
					// qualifies.
					if ( false == string.IsNullOrEmpty(allColumnsExpression) )
					{
						allColumnsExpression += ", ";
					}

					allColumnsExpression += "{0}.{1}"
						.FormatInvariant(table.NameEscapedForExpression, column.NameEscapedForExpression);

				}
			}

			return allColumnsExpression;
		}

		/// <summary>
		/// Get the existing or add the index column to the data table
		/// </summary>
		/// <param name="dataTable">The data table subject to the search</param>
		/// <returns>The index column to use as a Relation</returns>
		public static DataColumn GetOrAddIndexColumn(DataTable dataTable)
		{
			//
			// see if there exists an index column; index columns are defined as:
			//
			//   column type == calculated
			//   column.Properties.Expression == rowid()

			foreach ( var column in dataTable.Columns )
			{
				if ( DataColumnType.Calculated == column.Properties.ColumnType )
				{
					if ( true == (column.Properties.Expression ?? string.Empty).Trim().Equals(@"rowid()", StringComparison.OrdinalIgnoreCase) )
					{
						// assume it's an index column
						return column;
					}
				}
			}

			// create a new column to return
			string columnName = dataTable.Columns.CreateUniqueName(Resources.PredictiveIndexColumnName);
			return dataTable.Columns.AddCalculatedColumn(columnName, "rowid()");
		}

		/// <summary>
		/// Setup a relation between two data tables
		/// </summary>
		/// <param name="table1IndexColumn">The index column of the first table</param>
		/// <param name="table2IndexColumn">The index column of the second table</param>
		public static void SetupRelation(DataColumn table1IndexColumn, DataColumn table2IndexColumn)
		{
			DataTable dataTable1 = (( DocumentNode)table1IndexColumn).Context.GetAncestor<DataTable>();
			DataTable dataTable2 = (( DocumentNode)table2IndexColumn).Context.GetAncestor<DataTable>();

			// Check if the relation is already set up by checking if the 2 tables are in the same table group
			if ( dataTable1.TableGroup == dataTable2.TableGroup )
			{
				return;
			}

			((DocumentNode)dataTable1).Context.GetAncestor<DataManager>().Relations.Add(dataTable1, dataTable2, 
					"{0} = {1}"
					.FormatInvariant(ExpressionUtilities.EscapeQualifiedName(table1IndexColumn.QualifiedName), ExpressionUtilities.EscapeQualifiedName(table2IndexColumn.QualifiedName))
				);
		}

		/// <summary>
		/// Double-quote and escape the given string for Python
		/// </summary>
		/// <param name="unquotedString">The unquoted string</param>
		/// <returns>The double-quoted/escaped string</returns>
		public static string DoubleQuoteString(string unquotedString)
		{
			// Null becomes an empty string, not a quoted empty literal.
			if ( null == unquotedString )
			{
				return string.Empty;
			}
			return ExpressionUtilities.EscapeStringLiteral(unquotedString);
		}
#endregion

		#region General Methods
		/// <summary>
		/// Escape/replace all special chars that might denote a string (or escape sequence within a string) for a formal expression
		/// </summary>
		/// <param name="str">The string</param>
		/// <returns>The converted string</returns>
		public static string EscapeQuoteChars(string str)
		{
			// The backslash must be escaped first; otherwise the backslashes added for the quote
			// characters would be doubled again.
			return str.ReplaceOrdinal(@"\", @"\\").ReplaceOrdinal("'", @"\'").ReplaceOrdinal("\"", @"\""").ReplaceOrdinal("`", @"\`");
		}

		/// <summary>
		/// Construct a string delimited by the given delimiter from an array of strings
		/// </summary>
		/// <param name="arrayToEncode">The array of strings</param>
		/// <param name="delimiter">The delimiter</param>
		/// <returns>The resulting string</returns>
		public static string DelimitedStringFromArray(string[] arrayToEncode, string delimiter = "\t")
		{
			string delimitedString = string.Empty;

			// The order of the checks matters: a null array gives null, an empty array gives an
			// empty string even when the delimiter is null, and only a non-empty array with a null
			// delimiter gives null.
			if ( null == arrayToEncode )
			{
				return null;
			}

			if ( 0 == arrayToEncode.Length )
			{
				return delimitedString;
			}

			if ( null == delimiter )
			{
				return null;
			}

			foreach ( string element in arrayToEncode )
			{
				// The delimiter is added only once the output is non-empty. Leading elements that
				// are empty after trimming therefore produce no separators: {"", "a"} joins to
				// "a", not "\ta".
				if ( false == string.IsNullOrEmpty(delimitedString) )
				{
					delimitedString += delimiter;
				}

				// A null element throws here.
				delimitedString += element.Trim();
			}


			return delimitedString;
		}

		/// <summary>
		/// Construct an array of strings from a delimited string
		/// </summary>
		/// <param name="delimitedString">The delimited string</param>
		/// <param name="delimiter">The delimiter</param>
		/// <returns>The array of strings found in the delimited string</returns>
		public static string[] ArrayFromDelimitedString(string delimitedString, string delimiter = "\t")
		{
			string[] returnArray = null;

			// An empty input gives null, not an empty array. Callers must check for null.
			if ( true == string.IsNullOrEmpty(delimitedString) )
			{
				return returnArray;
			}


			if ( null == delimiter )
			{
				return returnArray;
			}

			// StringSplitOptions.None keeps empty fields, so "a\t\tb" splits into three elements,
			// one of them empty.
			returnArray = delimitedString.Split(new string[] { delimiter }, StringSplitOptions.None);


			return returnArray;
		}

		/// <summary>
		/// Get the Visual (panel) with the given title for the given page
		/// </summary>
		/// <param name="page">The page to get the visual panel for</param>
		/// <param name="visualPanelTitle">The title of the visual panel</param>
		/// <returns>The visual panel</returns>
		public static Visual GetVisualPanelForPage(Page page, string visualPanelTitle)
		{
			Visual area = null;

			if ( null == page )
			{
				return area;
			}

			foreach ( Visual visual in page.Visuals )
			{
				if ( string.Equals(visual.Title, visualPanelTitle, StringComparison.Ordinal) )
				{
					area = visual;
					break;
				}
			}
			return area;
		}

		/// <summary>
		/// Check if a data table is one of the predictive artifacts.
		/// </summary>
		/// <param name="table">The DataTable</param>
		/// <returns>true if the data table is determined to be one of the predictive artifacts</returns>
		public static bool IsTablePredictiveArtifact(DataTable table)
		{
			bool isTableModelArtifact = false;

			if ( null == table )
			{
				return isTableModelArtifact;
			}

			// A user table whose name merely ends with one of these suffixes is also treated as an
			// artifact.
			string tableName = table.Name;

			// users may use underscores in their own names, so
			// just make sure one of the suffixes match

			if ( tableName.EndsWith("_{0}".FormatInvariant(PredictiveModelingOutputParameterNames.ModelSummary), StringComparison.CurrentCulture) || 
				tableName.EndsWith("_{0}".FormatInvariant(PredictiveModelingOutputParameterNames.Coefficients), StringComparison.CurrentCulture) || 
				tableName.EndsWith("_{0}".FormatInvariant(PredictiveModelingOutputParameterNames.PlotData), StringComparison.CurrentCulture) ||
				tableName.EndsWith("_{0}".FormatInvariant(PredictiveModelingOutputParameterNames.PlotDescription), StringComparison.CurrentCulture) ||
				tableName.EndsWith("_{0}".FormatInvariant(PredictiveModelingOutputParameterNames.ModelSummary), StringComparison.CurrentCulture) ||
				tableName.EndsWith("_{0}".FormatInvariant(EvaluateOutputParameterNames.EvaluationSummary), StringComparison.CurrentCulture) ||
				tableName.EndsWith("_{0}".FormatInvariant(EvaluateOutputParameterNames.ConfusionMatrix), StringComparison.CurrentCulture) ||
				tableName.EndsWith("_{0}".FormatInvariant(EvaluateOutputParameterNames.ConfusionMatrixHtml), StringComparison.CurrentCulture) ||
				tableName.EndsWith("_{0}".FormatInvariant(EvaluateOutputParameterNames.PlotData), StringComparison.CurrentCulture) ||
				tableName.EndsWith("_{0}".FormatInvariant(EvaluateOutputParameterNames.PlotDescription), StringComparison.CurrentCulture) )
			{
				isTableModelArtifact = true;
			}


			return isTableModelArtifact;
		}
		
		/// <summary>
		/// Identify an available default model name
		/// </summary>
		/// <param name="document">The document</param>
		/// <param name="dataFunctionNameToUse">The data function name to use</param>
		/// <returns>The default model name</returns>
		public static string GetAvailableDefaultModelName(Document document, string dataFunctionNameToUse = null)
		{
			string baseDataFunctionName = Resources.PredictiveModelingDialog_DefaultModelName;

			if ( false == string.IsNullOrEmpty(dataFunctionNameToUse) )
			{
				baseDataFunctionName = dataFunctionNameToUse;
			}

			string proposedDataFunctionName = baseDataFunctionName;
			int dataFunctionNameIndex = 0;
			bool hasConflictingName = false;

			do
			{
				// Every pass rescans all data functions. Each hit raises the index, giving names
				// like Base, Base1, Base2, and so on, until no data function has the same name
				// when case is ignored.
				foreach ( var dataFunction in document.Data.DataFunctions )
				{
					// The flag is overwritten for each data function and the loop breaks on the
					// first hit, so it ends true only if some name matched.
					hasConflictingName = string.Equals(dataFunction.Name, proposedDataFunctionName, StringComparison.CurrentCultureIgnoreCase);
					if ( true == hasConflictingName )
					{
						break;
					}
				}

				if ( true == hasConflictingName )
				{
					++dataFunctionNameIndex;
					// The candidate is always built from the base name, not from the previous
					// candidate, so suffixes never stack into something like Base12.
					proposedDataFunctionName = @"{0}{1}".Format(baseDataFunctionName, dataFunctionNameIndex);
				}

			} while ( true == hasConflictingName );

			return proposedDataFunctionName;
		}

		/// <summary>
		/// Add a page id parameter to the data function definition builder
		/// </summary>
		/// <param name="dataFunctionDefinitionBuilder">The data function definition builder</param>
		public static void AddPageIdParameter(DataFunctionDefinitionBuilder dataFunctionDefinitionBuilder)
		{
			// This name must match the "pageid" lookups in SetPageForDataFunction and
			// GetPageIdForDataFunction.
			InputParameter pageIdInputParameter = BuildInputScalarParameter("pageid", DataType.String, true);
			dataFunctionDefinitionBuilder.InputParameters.Add(pageIdInputParameter);
		}

		/// <summary>
		/// Set the page in which the given data function resulted
		/// </summary>
		/// <param name="dataFunction">The data function</param>
		/// <param name="page">The page</param>
		public static void SetPageForDataFunction(DataFunction dataFunction, Page page)
		{
			if ( null == dataFunction || null == page )
			{
				return;
			}

			foreach ( var inputParameter in dataFunction.DataFunctionDefinition.InputParameters)
			{
				// If the definition has no "pageid" parameter, the page is silently not recorded.
				if ( true == string.Equals(inputParameter.Name, "pageid", StringComparison.Ordinal) )
				{
					// The GUID is stored as a quoted string literal. The reader parses it back
					// with Guid.TryParse, so the stored form has to stay parseable.
					dataFunction.Inputs.SetInput(inputParameter, PredictiveModelingUtilities.DoubleQuoteString(page.Id.ToString()));
					return;
				}
			}
		}

		/// <summary>
		/// Get the page id for the given data function
		/// </summary>
		/// <param name="dataFunction">The data function</param>
		/// <returns>The page id</returns>
		public static Guid GetPageIdForDataFunction(DataFunction dataFunction)
		{
			Guid pageId = Guid.Empty;
			if ( null == dataFunction )
			{
				return pageId;
			}

			Guid tmpPageId;
			// A missing input, a non-string value or an unparseable value all return Guid.Empty,
			// which GetPageForDataFunction treats as "no page".
			if ( true == Guid.TryParse((GetInputValueByName(dataFunction, "pageid") as string), out tmpPageId) )
			{
				pageId = tmpPageId;
			}

			return pageId;
		}

		/// <summary>
		/// Get the page for the given data function
		/// </summary>
		/// <param name="document">The document containing the data function</param>
		/// <param name="dataFunction">The data function</param>
		/// <returns>The page</returns>
		public static Page GetPageForDataFunction(Document document, DataFunction dataFunction)
		{
			Page page = null;
			if ( null == document || null == dataFunction )
			{
				return page;
			}

			Guid pageId = GetPageIdForDataFunction(dataFunction);

			if ( !Guid.Equals(pageId, Guid.Empty) )
			{
				foreach ( var myPage in document.Pages )
				{
					if ( true == Guid.Equals(myPage.Id, pageId) )
					{
						page = myPage;
						break;
					}
				}
			}

			return page;
		}

		/// <summary>
		/// Set the data function definition as an analytic model's data function definition
		/// </summary>
		/// <param name="dataFunctionDefinitionBuilder">An analytic model's data function definition builder</param>
		public static void SetFitModelDataFunction(DataFunctionDefinitionBuilder dataFunctionDefinitionBuilder)
		{
			if ( null == dataFunctionDefinitionBuilder )
			{
				return;
			}

			// Settings.Add is used, so calling this twice on the same builder may fail on the
			// duplicate key. The same applies to the other Set…DataFunction methods.
			dataFunctionDefinitionBuilder.Settings.Add("isfitmodel", bool.TrueString);
		}

		/// <summary>
		/// Verify if the given data function is an analytic model's data function
		/// </summary>
		/// <param name="dataFunction">The data function to check</param>
		/// <returns>True if the data function is an analytic model; false otherwise</returns>
		public static bool IsFitModelDataFunction(DataFunction dataFunction)
		{
			bool isAnalyticModel = false;
			if ( null == dataFunction )
			{
				return isAnalyticModel;
			}

			if ( true == dataFunction.DataFunctionDefinition.Settings.ContainsKey("isfitmodel") )
			{
				bool boolValue = false;
				// The tag counts only if it parses as a boolean. A missing or malformed value
				// means false.
				if ( true == bool.TryParse(dataFunction.DataFunctionDefinition.Settings["isfitmodel"], out boolValue) )
				{
					isAnalyticModel = boolValue;
				}
			}
			
			return isAnalyticModel;
		}

		/// <summary>
		/// Set the data function definition as an imported model's data function definition
		/// </summary>
		/// <param name="dataFunctionDefinitionBuilder">An imported model's data function definition builder</param>
		public static void SetImportedModelDataFunction(DataFunctionDefinitionBuilder dataFunctionDefinitionBuilder)
		{
			if ( null == dataFunctionDefinitionBuilder )
			{
				return;
			}

			dataFunctionDefinitionBuilder.Settings.Add("isimportedmodel", bool.TrueString);
		}

		/// <summary>
		/// Verify if the given data function is an imported model's data function
		/// </summary>
		/// <param name="dataFunction">The data function to check</param>
		/// <returns>True if the data function is an imported model; false otherwise</returns>
		public static bool IsImportedModelDataFunction(DataFunction dataFunction)
		{
			bool isImportedModel = false;
			if ( null == dataFunction )
			{
				return isImportedModel;
			}

			if ( true == dataFunction.DataFunctionDefinition.Settings.ContainsKey("isimportedmodel") )
			{
				bool boolValue = false;
				if ( true == bool.TryParse(dataFunction.DataFunctionDefinition.Settings["isimportedmodel"], out boolValue) )
				{
					isImportedModel = boolValue;
				}
			}

			return isImportedModel;
		}

		/// <summary>
		/// Get the collection of analytic models found in the given document
		/// </summary>
		/// <param name="document">The document</param>
		/// <returns>The collection of analytic models</returns>
		public static List<DataFunction> GetAnalyticModels(Document document)
		{
			List<DataFunction> analyticModels = new List<DataFunction>();

			foreach ( var dataFunction in document.Data.DataFunctions )
			{
				if ( true == IsFitModelDataFunction(dataFunction) )
				{
					analyticModels.Add(dataFunction);
				}
			}
			return analyticModels;
		}

		/// <summary>
		/// Retrieve the array of column names that result from the model and would normally be used for prediction or scoring.
		/// This method returns the result of splitting the string "\t"-delimited array of "expected" predictors column names found in the output table 
		/// for the model.
		/// </summary>
		/// <param name="dataFunction">The model's data function</param>
		/// <returns>The case- and order-preserved array of "expected" predictors column names</returns>
		public static string[] GetModelPredictorColumnNames(DataFunction dataFunction)
		{
			string[] predictorColumnNames = null;

			int predictorColumnNamesLength;
			if ( true == IsImportedModelDataFunction(dataFunction) )
			{
				//Parse input value
				var predictorColumnNamesString = GetInputValueByName(dataFunction, PredictiveModelingInputParameterNames.OriginalPredictorColumnNames).ToString();
				if (string.IsNullOrEmpty(predictorColumnNamesString))
				{
					return predictorColumnNames;
				}

				predictorColumnNames = PredictiveModelingUtilities.ArrayFromDelimitedString(predictorColumnNamesString);
			}
			else
			{ 
				//
				// get the model summary output table to parse the column names: the string is found in the second row, 0-indexed column
				//
				// [1]: "x1\tx2\tx3..."	(string delimited output)
				//


				// get the predictor column names
				string predictorColumnNamesString = PredictiveModelingUtilities.GetRowValueFromModelSummaryOutput(dataFunction, rowToGet: 1);
				if ( true == string.IsNullOrEmpty(predictorColumnNamesString) )
				{
					return predictorColumnNames;
				}
				
				predictorColumnNames = PredictiveModelingUtilities.ArrayFromDelimitedString(predictorColumnNamesString);
				if ( null == predictorColumnNames )
				{
					return predictorColumnNames;
				}
			}

			// Trim the elements
			predictorColumnNamesLength = predictorColumnNames.Length;
			if ( 0 < predictorColumnNamesLength )
			{
				for ( int i = 0; i < predictorColumnNamesLength; i++ )
				{
					string predictorColumnName = predictorColumnNames[i].Trim();
					predictorColumnNames[i] = predictorColumnName;
				}
			}
			return predictorColumnNames;
		}

		/// <summary>
		/// Retrieve the response column name that result from the model and would normally be used for prediction or scoring.
		/// This method returns the result from the model summary output table for the model.
		/// </summary>
		/// <param name="dataFunction">The model's data function</param>
		/// <returns>The response column name</returns>
		public static string GetModelResponseColumnName(DataFunction dataFunction)
		{
			string responseColumnName = null;

			if ( true == IsImportedModelDataFunction(dataFunction) )
			{
				//Parse input value
				responseColumnName = GetInputValueByName(dataFunction, PredictiveModelingInputParameterNames.ResponseColumnName).ToString();
			}
			else
			{
				//
				// get the model summary output table to parse the column name: the string is found in the first row, 0-indexed column
				//
				// [0]: "xxx"	(string)
				//
			
				// get the response column name
				responseColumnName = PredictiveModelingUtilities.GetRowValueFromModelSummaryOutput(dataFunction, rowToGet: 0);
			}
			return responseColumnName;
		}

		/// <summary>
		/// Set the data function definition as an evaluation data function definition
		/// </summary>
		/// <param name="dataFunctionDefinitionBuilder">An imported data function definition builder</param>
		public static void SetEvaluationDataFunction(DataFunctionDefinitionBuilder dataFunctionDefinitionBuilder)
		{
			if ( null == dataFunctionDefinitionBuilder )
			{
				return;
			}

			dataFunctionDefinitionBuilder.Settings.Add("isevaluation", bool.TrueString);
		}

		/// <summary>
		/// Verify if the given data function is an evaluation data function
		/// </summary>
		/// <param name="dataFunction">The data function to check</param>
		/// <returns>True if the data function is an evaluation; false otherwise</returns>
		public static bool IsEvaluationDataFunction(DataFunction dataFunction)
		{
			bool isEvaluation = false;
			if ( null == dataFunction )
			{
				return isEvaluation;
			}

			if ( true == dataFunction.DataFunctionDefinition.Settings.ContainsKey("isevaluation") )
			{
				bool boolValue = false;
				if ( true == bool.TryParse(dataFunction.DataFunctionDefinition.Settings["isevaluation"], out boolValue) )
				{
					isEvaluation = boolValue;
				}
			}

			return isEvaluation;
		}

		/// <summary>
		/// Set the data function definition as an prediction data function definition
		/// </summary>
		/// <param name="dataFunctionDefinitionBuilder">An imported data function definition builder</param>
		public static void SetPredictionDataFunction(DataFunctionDefinitionBuilder dataFunctionDefinitionBuilder)
		{
			if ( null == dataFunctionDefinitionBuilder )
			{
				return;
			}

			dataFunctionDefinitionBuilder.Settings.Add("isprediction", bool.TrueString);
		}

		/// <summary>
		/// Verify if the given data function is an prediction data function
		/// </summary>
		/// <param name="dataFunction">The data function to check</param>
		/// <returns>True if the data function is an prediction; false otherwise</returns>
		public static bool IsPredictionDataFunction(DataFunction dataFunction)
		{
			bool isPrediction = false;
			if ( null == dataFunction )
			{
				return isPrediction;
			}

			if ( true == dataFunction.DataFunctionDefinition.Settings.ContainsKey("isprediction") )
			{
				bool boolValue = false;
				if ( true == bool.TryParse(dataFunction.DataFunctionDefinition.Settings["isprediction"], out boolValue) )
				{
					isPrediction = boolValue;
				}
			}

			return isPrediction;
		}

		/// <summary>
		/// Build an input scalar parameter
		/// </summary>
		/// <param name="paramName">The name of the input parameter</param>
		/// <param name="paramType">The type of the input parameter</param>
		/// <param name="isOptional">Indicates if the input parameter is optional or not</param>
		/// <returns>The input parameter</returns>
		public static InputParameter BuildInputScalarParameter(string paramName, DataType paramType, bool isOptional)
		{
			var newInputParamScalar = new InputParameterBuilder(paramName, ParameterType.Value);
			newInputParamScalar.AddAllowedDataType(paramType);
			newInputParamScalar.IsOptional = isOptional;
			return newInputParamScalar.Build();
		}

		/// <summary>
		/// Get the input parameter for the given data function input name
		/// </summary>
		/// <param name="dataFunction">The data function</param>
		/// <param name="paramName">The input parameter name</param>
		/// <returns>The InputParameter or null if a input with that name isn't found</returns>
		public static InputParameter GetInputParameterByName(DataFunction dataFunction, string paramName)
		{
			InputParameter inputParameter = null;
			if ( null == dataFunction )
			{
				return inputParameter;
			}

			foreach (var input in dataFunction.DataFunctionDefinition.InputParameters)
			{
				if ( true == string.Equals(input.Name, paramName, StringComparison.Ordinal) )
				{
					inputParameter = input;
					break;
				}
			}
			return inputParameter;
		}

		/// <summary>
		/// Get the input for the given data function input name
		/// </summary>
		/// <param name="dataFunction">The data function</param>
		/// <param name="inputName">The input name</param>
		/// <returns>The DataFunctionInput or null if a input with that name isn't found</returns>
		public static DataFunctionInput GetInputByName(DataFunction dataFunction, string inputName)
		{
			DataFunctionInput dataFunctionInput = null;
			if ( null == dataFunction )
			{
				return dataFunctionInput;
			}

			InputParameter inputParameter = GetInputParameterByName(dataFunction, inputName);
			if ( null != inputParameter )
			{
				DataFunctionInput tmpDataFunctionInput = null;
				if ( true == dataFunction.Inputs.TryGetValue(inputParameter, out tmpDataFunctionInput) )
				{
					dataFunctionInput = tmpDataFunctionInput;
				}
			}
			return dataFunctionInput;
		}

		/// <summary>
		/// Get the input value for the given data function input name
		/// </summary>
		/// <param name="dataFunction">The data function</param>
		/// <param name="inputName">The input name</param>
		/// <returns>The input value or null if a input with that name isn't found</returns>
		public static Object GetInputValueByName(DataFunction dataFunction, string inputName)
		{
			Object value = null;
			if ( null == dataFunction )
			{
				return value;
			}

			DataFunctionInput dataFunctionInput = GetInputByName(dataFunction, inputName);
			if ( null != dataFunctionInput )
			{
				bool gotScalarValue = false;
				DataValue tmpValue = null;
				if ( true == dataFunctionInput.TryGetValue(out tmpValue) )
				{
					gotScalarValue = true;
					// Scalar inputs take priority. A table reference is returned only when no
					// scalar value is available.
					value = tmpValue.ValidValue;
				}

				if (false == gotScalarValue && null != dataFunctionInput.DataTableReference)
				{
					value = dataFunctionInput.DataTableReference;
				}
			}
			return value;
		}

		/// <summary>
		/// Convert the object to a nullable double
		/// </summary>
		/// <param name="value">The object</param>
		/// <returns>The nullable double or null</returns>
		public static double? ConvertObjectValueToDouble(Object value)
		{
			double? doubleValue;

			doubleValue = null;

			try
			{ 
				doubleValue = Convert.ToDouble(value, CultureInfo.InvariantCulture);
			}
			catch (System.FormatException)
			{
				doubleValue = null;
			}
			catch (System.InvalidCastException)
			{
				doubleValue = null;
			}
			catch (System.OverflowException)
			{
				doubleValue = null;
			}
			return doubleValue;
		}

		/// <summary>
		/// Convert the object to a nullable int
		/// </summary>
		/// <param name="value">The object</param>
		/// <returns>The nullable int or null</returns>
		public static int? ConvertObjectValueToInt(Object value)
		{
			int? intValue;

			intValue = null;

			try
			{ 
				// Fractional values are rounded by Convert, not truncated. Out-of-range values
				// give null, and a null input gives 0.
				intValue = Convert.ToInt32(value, CultureInfo.InvariantCulture);
			}
			catch (System.FormatException)
			{
				intValue = null;
			}
			catch (System.InvalidCastException)
			{
				intValue = null;
			}
			catch (System.OverflowException)
			{
				intValue = null;
			}
			return intValue;
		}

		/// <summary>
		/// Form an output table's name based on a data function name and the output table's parameter name
		/// </summary>
		/// <param name="dataFunctionName">The data function name</param>
		/// <param name="outputParameterName">The output table's parameter name</param>
		/// <returns>The output table's name</returns>
		public static string FormOutputTableNameFromOutputParameterName(string dataFunctionName, string outputParameterName)
		{
			string outputTableName = null;

			if ( true == string.IsNullOrEmpty(dataFunctionName) )
			{
				return outputTableName;
			}

			if ( true == string.IsNullOrEmpty(outputParameterName) )
			{
				return outputTableName;
			}

			// This is the naming rule that IsTablePredictiveArtifact and
			// GetOutputTableByOutputParameterName depend on. For example, model "M1" with
			// parameter "Coefficients" gives "M1_Coefficients".
			outputTableName = "{0}_{1}"
				.Format(dataFunctionName, outputParameterName);

			return outputTableName;
		}

		/// <summary>
		/// Form an output table's name based on a data function and the output table's parameter name
		/// </summary>
		/// <param name="dataFunction">The data function</param>
		/// <param name="outputParameterName">The output table's parameter name</param>
		/// <returns>The output table's name</returns>
		public static string FormOutputTableNameFromOutputParameterName(DataFunction dataFunction, string outputParameterName)
		{
			if ( null == dataFunction )
			{
				return null;
			}

			return FormOutputTableNameFromOutputParameterName(dataFunction.Name, outputParameterName);
		}

		/// <summary>
		/// Get the available data table outputs resulting from the data function
		/// </summary>
		/// <param name="dataFunction">The data function</param>
		/// <param name="outputParameterName">The output parameter name</param>
		/// <param name="prefixModelNameToOutputParameterName">Indicates if the output table name is constructed by prefixing the model name to the given output parameter name</param>
		/// <returns>The available outputs</returns>
		public static DataTable GetOutputTableByOutputParameterName(DataFunction dataFunction, string outputParameterName, bool prefixModelNameToOutputParameterName = true)
		{
			DataTable outputTable = null;

			if (null == dataFunction)
			{
				return outputTable;
			}

			if ( true == string.IsNullOrEmpty(outputParameterName) )
			{
				return outputTable;
			}


			string outputTableName = outputParameterName;

			if ( true == prefixModelNameToOutputParameterName )
			{
				outputTableName = FormOutputTableNameFromOutputParameterName(dataFunction, outputParameterName);
			}


			foreach ( var dataFunctionOutput in dataFunction.Outputs )
			{
				// Only table and replace-data outputs can carry a table; all other output kinds
				// are skipped.
				if ( DataFunctionOutputType.Table == dataFunctionOutput.OutputType || DataFunctionOutputType.ReplaceData == dataFunctionOutput.OutputType )
				{
					DataTable dataTableReference = null;

					if ( DataFunctionOutputType.Table == dataFunctionOutput.OutputType )
					{
						dataTableReference = (dataFunctionOutput as TableOutput).DataTableReference;
					}
					else if ( DataFunctionOutputType.ReplaceData == dataFunctionOutput.OutputType )
					{
						dataTableReference = (dataFunctionOutput as ReplaceDataOutput).DataTableReference;
					}

					if ( null != dataTableReference )
					{
						// The match is on the exact table name, case-sensitive. A renamed output
						// table is no longer found.
						if ( true == string.Equals(dataTableReference.Name, outputTableName, StringComparison.Ordinal) )
						{
							outputTable = dataTableReference;
							break;
						}
					}
				}
			}

			return outputTable;
		}

		/// <summary>
		/// Get a row value using a zero-indexed row by row-order from the output table of the given model.
		/// </summary>
		/// <param name="dataFunction">The data function</param>
		/// <param name="rowToGet">The row-order index</param>
		/// <returns>The row's value, or null</returns>
		public static string GetRowValueFromModelSummaryOutput(DataFunction dataFunction, int rowToGet)
		{
			string outputParameterValue = null;

			if ( null == dataFunction )
			{
				return outputParameterValue;
			}

			if ( rowToGet < 0 )
			{
				return outputParameterValue;
			}

			//
			// get the model summary output table and read the value of the requested row in the 0-indexed column
			//

			var outputTable = GetOutputTableByOutputParameterName(dataFunction, PredictiveModelingOutputParameterNames.ModelSummary);
			if ( null != outputTable )
			{
				// Bounds are checked against the row count before scanning, so an index past the
				// end returns null without reading any rows.
				if ( rowToGet >= outputTable.RowCount )
				{
					return outputParameterValue;
				}

				int currentRow = 0;

				var columnCursor = DataValueCursor.Create<string>(outputTable.Columns[0]);
				DataValueCursor[] cursors = { columnCursor };

				foreach ( var dataRow in outputTable.GetRows(cursors) )
				{
					if ( null != dataRow)
					{
						// The post-increment compares the count before adding one, so rowToGet 0
						// selects the first non-null row.
						if ( currentRow++ == rowToGet )
						{
							outputParameterValue = columnCursor.CurrentValue;
							break;
						}
					}
				}
			}

			return outputParameterValue;
		}

		/// <summary>
		/// Get the data function based on the given name
		/// </summary>
		/// <param name="document">The document</param>
		/// <param name="dataFunctionName">The data function name</param>
		/// <returns>The data function or null if a matching one with the given name is not found</returns>
		public static DataFunction GetDataFunctionInDocumentByName(Document document, string dataFunctionName)
		{
			DataFunction dataFunction = null;
			if ( null == document )
			{
				return dataFunction;
			}

			foreach ( DataFunction df in document.Data.DataFunctions )
			{
				if ( true == string.Equals(df.Name, dataFunctionName, StringComparison.Ordinal) )
				{
					dataFunction = df;
					break;
				}
			}

			return dataFunction;
		}

		/// <summary>
		/// Form a qualified property name from the linear model object parameter name and the
		/// model's data function name with its spaces removed, separated by a dot
		/// </summary>
		/// <param name="modelDataFunctionName">The model's data function name</param>
		/// <returns>The property name</returns>
		public static string FormLinearObjectModelPropertyName(string modelDataFunctionName)
		{
			if ( true == string.IsNullOrEmpty(modelDataFunctionName) )
			{
				return null;
			}

			// Only spaces are removed; other characters from the name pass through. For example,
			// "My Model" gives "<LinearModelObject>.MyModel".
			string cleansedFunctionName = modelDataFunctionName.ReplaceOrdinal(" ", string.Empty);
			return "{0}.{1}"
				.FormatInvariant(EvaluateInputParameterNames.LinearModelObject, cleansedFunctionName);
		}

		/// <summary>
		/// Validate the given model data function name
		/// </summary>
		/// <param name="modelDataFunctionName">The model's data function name</param>
		/// <returns>Returns the validity of the name</returns>
		public static ModelNameValidity IsValidModelName(string modelDataFunctionName)
		{
			//
			// evaluate the model name:
			//
			//   if empty string, return Empty
			//   if starts with a number, return StartsWithNumber
			//   if any invalid chars, return InvalidChars
			//
			//   otherwise return Valid
			//

			if (arrayInvalidCharsForModelName == null)
			{
				// Built once and cached in a static field; the range checks below only ever add
				// ASCII control and punctuation characters, so letters, digits, space, '(' and ')'
				// stay allowed.
				arrayInvalidCharsForModelName = new List<char>();
				//allow numbers (a leading number is reported separately)
				//allow spaces and parentheses
				//add chars 0-46 except space and parentheses
				for (int i = 0x00; i < 0x2F; ++i)
				{
					if (i == 0x20)
					{
						continue;
					}
					if (i == 0x28)
					{
						continue;
					}
					if (i == 0x29)
					{
						continue;
					}
					arrayInvalidCharsForModelName.Add((char)i);
				}
                //add numbers 58-64
                for (int i = 0x3A; i < 0x41; ++i)
                {
					arrayInvalidCharsForModelName.Add( (char)i);
                }
                //add numbers 91-96
                for (int i = 0x5B; i < 0x61; ++i)
                {
					arrayInvalidCharsForModelName.Add((char)i);
                }
                //add numbers 123-127
                for (int i = 0x7B; i < 0x80; ++i)
                {
					arrayInvalidCharsForModelName.Add((char)i);
                }
			}
			bool hasEmptyStringError = false;
			bool hasFirstCharInvalidError = false;
			bool hasInvalidCharsError = false;

			// A null name throws here. Leading and trailing spaces are ignored, so "  " counts as
			// Empty and " 1a" counts as StartsWithNumber.
			string trimmedModelDataFunctionName = modelDataFunctionName.Trim();
			hasEmptyStringError = trimmedModelDataFunctionName.Length <= 0;
			// Char.IsDigit is true for any Unicode decimal digit, not just '0' to '9'.
			hasFirstCharInvalidError = (!hasEmptyStringError) && (Char.IsDigit(trimmedModelDataFunctionName.ToCharArray()[0]));

			int charIndex = hasEmptyStringError ? -1 : trimmedModelDataFunctionName.IndexOfAny(arrayInvalidCharsForModelName.ToArray());
			hasInvalidCharsError = charIndex >= 0 ;

			//
			// prioritized the checks
			//
			if (hasEmptyStringError)
			{
				return ModelNameValidity.Empty;
			}
			if (hasFirstCharInvalidError)
			{
				return ModelNameValidity.StartsWithNumber;
			}
			if (hasInvalidCharsError)
			{
				return ModelNameValidity.InvalidChars;
			}

			return ModelNameValidity.Valid;
		}


		/// <summary>
		///  Get the data table name of the result from the data function
		/// </summary>
		/// <param name="dataFunction">The DataFunction</param>
		/// <param name="outputParameterName">The output parameter name</param>
		/// <returns>The name of the data table resulting from the data function and its output parameter name</returns>
		public static string GetOutputTableNameFromParameterName(DataFunction dataFunction, string outputParameterName)
		{
			string outputTableName = outputParameterName;
			if ( null == dataFunction )
			{
				return outputTableName;
			}

			if ( true == string.IsNullOrEmpty(outputParameterName) )
			{
				return outputTableName;
			}

			// Only the known model and evaluation output names get the "<function>_" prefix. Any
			// other name is returned unchanged.
			if (outputParameterName.EqualsOrdinal(PredictiveModelingOutputParameterNames.LinearModelObject) ||
				outputParameterName.EqualsOrdinal(PredictiveModelingOutputParameterNames.ModelSummary) ||
				outputParameterName.EqualsOrdinal(PredictiveModelingOutputParameterNames.Coefficients) ||
				outputParameterName.EqualsOrdinal(PredictiveModelingOutputParameterNames.PlotDescription) ||
				outputParameterName.EqualsOrdinal(PredictiveModelingOutputParameterNames.PlotData) ||
				outputParameterName.EqualsOrdinal(PredictiveModelingOutputParameterNames.VariableImportanceTable) ||
				outputParameterName.EqualsOrdinal(EvaluateOutputParameterNames.EvaluationSummary) ||
				outputParameterName.EqualsOrdinal(EvaluateOutputParameterNames.ConfusionMatrix) ||
				outputParameterName.EqualsOrdinal(EvaluateOutputParameterNames.ConfusionMatrixHtml) ||
				outputParameterName.EqualsOrdinal(EvaluateOutputParameterNames.PlotDescription) ||
				outputParameterName.EqualsOrdinal(EvaluateOutputParameterNames.PlotData))
			{
				outputTableName = FormOutputTableNameFromOutputParameterName(dataFunction, outputParameterName);
			}
			else if (outputParameterName.EqualsOrdinal(EvaluateInputParameterNames.MatchedDataTable) )
			{
				var value = GetInputValueByName(dataFunction, EvaluateInputParameterNames.MatchedDataTable);
				// A direct cast: if the input holds a scalar rather than a table, this throws
				// instead of giving null.
				DataTable table = (DataTable)value;
				if (table != null)
				{
					outputTableName = table.Name;
				}

			}
			
			return outputTableName;
		}
#endregion

		#region Table and Visualization Methods

		/// <summary>
		/// Get the data table names found in the given document, excluding predictive artifacts
		/// </summary>
		/// <param name="document">The document</param>
		/// <returns>Get the selectable data table names</returns>
		public static string[] GetDataTableNamesForDropList(Document document)
		{
			List<string> dataTableNames = new List<string>();

			if ( null == document )
			{
				return dataTableNames.ToArray();
			}


			DataTableCollection dataTables = document.Data.Tables;
			if ( 0 < dataTables.Count )
			{
				foreach ( DataTable dataTable in dataTables )
				{
					if ( true == PredictiveModelingUtilities.IsTablePredictiveArtifact(dataTable) )
					{
						continue;
					}

					// External tables are left out of the list, as are predictive artifacts.
					if ( false == dataTable.IsExternal)
					{
						dataTableNames.Add(dataTable.Name);
					}
				}
			}
			return dataTableNames.ToArray();
		}

		/// <summary>
		///  Hide specific predictive table outputs:
		/// 
		///    [ModelSummary,PlotDescription]
		/// 
		/// from visualizations in the given document
		/// </summary>
		/// <param name="document">The document</param>
		public static void HideDescTablesInVisualization(Document document)
		{
			string[] predictiveDescTables = { PredictiveModelingOutputParameterNames.ModelSummary,
								 PredictiveModelingOutputParameterNames.PlotDescription };

			if ( null == document )
			{
				return;
			}


			DataTableCollection dataTables = document.Data.Tables;
			if ( 0 < dataTables.Count )
			{
				foreach ( DataTable dataTable in dataTables )
				{
					foreach ( string predictiveDescTable in predictiveDescTables )
					{
						// This is a substring match, not a suffix match like
						// IsTablePredictiveArtifact, so any table whose name contains these words
						// is hidden from axis controls.
						if ( dataTable.Name.ContainsOrdinal(predictiveDescTable) )
						{
							dataTable.IncludeInAxisControls = false;
						}
					}
				}
			}
		}

		public static BinaryLargeObject GetModelAsBlobFromFile(FileInfo fileInfo)
		{
			// The stream is disposed after Create returns, so the builder has to read what it
			// needs before then.
			using ( var fileStream = fileInfo.Open(FileMode.Open) )
			{
				return BinaryLargeObjectBuilder.Create(fileStream);
			}
		}
		#endregion

		#region Model and Method Methods

		/// <summary>
		/// Categorize the modeling type given the modeling method
		/// </summary>
		/// <param name="modelingMethod">The modeling method</param>
		/// <returns>The classification modeling type</returns>
		public static ModelingType GetModelType(ModelingMethod modelingMethod)
		{
			ModelingType modelingType = ModelingType.RegressionModeling;

			// Any method not listed here falls back to RegressionModeling.
			switch ( modelingMethod )
			{
				case ModelingMethod.LinearRegression: modelingType = ModelingType.RegressionModeling;
					break;
				case ModelingMethod.RegressionTree: modelingType = ModelingType.RegressionModeling;
					break;
				case ModelingMethod.ClassificationTree: modelingType = ModelingType.ClassificationModeling;
					break;
				case ModelingMethod.LogisticRegression: modelingType = ModelingType.ClassificationModeling;
					break;
			}

			return modelingType;
		}

		/// <summary>
		/// Determines a category from a modeler selected method
		/// </summary>
		/// <param name="modelingMethod">The modeling method</param>
		/// <returns>The encoded modeling method</returns>
		public static ModelingMethod GetModelMethod(string modelingMethod)
		{
			ModelingMethod method = ModelingMethod.LinearRegression;

			// The comparison is exact and case-sensitive. Any other text, including null, falls
			// back to LinearRegression.
			if (modelingMethod == "Linear Regression")
			{
				method = ModelingMethod.LinearRegression;
			}
			else if (modelingMethod == "Regression Tree")
			{
				method = ModelingMethod.RegressionTree;
			}
			else if (modelingMethod == "Classification Tree")
			{
				method = ModelingMethod.ClassificationTree;
			}
			else if (modelingMethod == "Logistic Regression")
			{
				method = ModelingMethod.LogisticRegression;
			}

			return method;
		}
#endregion

#endregion

		/// <summary>
		/// The validity of a model name
		/// </summary>
		public enum ModelNameValidity
		{
			Valid = 0,
			Empty = 1,
			StartsWithNumber = 2,
			InvalidChars = 3,
		}
	}
}
