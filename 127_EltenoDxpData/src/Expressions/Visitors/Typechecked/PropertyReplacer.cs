/*
 * Rewrites a typechecked expression tree so that calls reading a document, table or column
 * property become constants holding that property's current value from the supplied metadata.
 * Post-aggregating wrappers are replaced by their inner expression. The function-call handler
 * tries the document form, then the table form, then the column form, and returns any other call
 * unchanged. A missing property or a null value yields a typed null constant. Otherwise a nested
 * data-type visitor builds a constant of the matching type, carrying over the call's alias,
 * layout, properties, metadata id and origin.
 */
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Typechecked
{
	/// <summary>
	/// This class goes over a <see cref="TypecheckedSqlAst"/> and replaces
	/// GetColumnProperty and GetTableProperty with constants for the current value in the provided metadata.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class PropertyReplacer : TypecheckedCreator
	{
		/// <summary>
		/// Source of document, table and column property values for every replacement.
		/// </summary>
		private readonly Metadata metadata;
		/// <summary>
		/// Table used for table properties unless the call carries a usable TableOverride setting.
		/// </summary>
		private readonly string defaultTableName;

		/// <summary>
		/// Creates a new expression creator that does not touch aliases
		/// </summary>
		/// <param name="metadata">The metadata to look up the values</param>
		/// <param name="defaultTableName">The default table name to use if no specific table name is used in the call</param>
		/// <param name="usedPreprocessorVariables">Which preprocessor variables the expression is using, used to generate <see cref="ColumnOrigin"/>.</param>
		public PropertyReplacer(Metadata metadata, string defaultTableName, UsedPreprocessorVariables usedPreprocessorVariables)
			: this(metadata, defaultTableName, CreatePreprocessorPropertiesColumnOrigin(usedPreprocessorVariables))
		{
		}

		/// <summary>
		/// Takes an already built origin, so GetNewCreator can reuse it instead of recomputing it
		/// from the preprocessor variables.
		/// </summary>
		private PropertyReplacer(Metadata metadata, string defaultTableName, ColumnOrigin.PossiblyUsedPreprocessorPropertiesOrigin preprocessorOrigin) : base(preprocessorOrigin)
		{
			this.metadata = metadata;
			this.defaultTableName = defaultTableName;
		}

		public override TypecheckedCreator GetNewCreator()
		{
			// The new creator shares the same metadata, default table and preprocessor origin.
			return new PropertyReplacer(metadata, defaultTableName, PreprocessorOrigin);
		}

		protected override TypecheckedSqlAst Replace(TypecheckedFunctionCall functionCall)
		{
			// Read before branching because the null-constant result also needs the call's
			// calculation type.
			var dataType = functionCall.ReturnType.DataType;
			object value = null;
			if (functionCall.TryGetDocumentProperty(out string propertyName))
			{
				var docMetaData = metadata.DocumentMetadata;
				if (docMetaData.PropertyExists(propertyName))
				{
					value = docMetaData.GetProperty(propertyName);
				}
			}
			else if (functionCall.TryGetTableProperty(out propertyName))
			{
				var tableName = defaultTableName;
				// The override is used only when the setting exists, is non-null and names a table
				// present in the metadata. For example, an override naming a table absent from
				// TableMetadata falls back to the default table.
				if (functionCall.ImplementationMethod.AdditionalSettings != null && functionCall.ImplementationMethod.AdditionalSettings.TryGetValue("TableOverride", out var tableOverride) && tableOverride != null && metadata.TableMetadata.ContainsKey(tableOverride))
				{
					tableName = tableOverride;
				}

				var tableMetaData = metadata.TableMetadata[tableName];
				if (tableMetaData.PropertyExists(propertyName))
				{
					value = tableMetaData.GetProperty(propertyName);
				}
			}
			else if (functionCall.TryGetColumnProperty(out ImmutableDataColumnProperties properties, out propertyName))
			{
				// Properties carried by the call itself take precedence; the qualified column's
				// metadata is consulted only when they lack the property.
				if (properties.PropertyExists(propertyName))
				{
					value = properties.GetProperty(propertyName);
				}
				else if (functionCall.TryGetColumnProperty(out QualifiedName qualifiedName, out propertyName))
				{
					// Using explicit qualified column name
					var columnMetaData = metadata.TableMetadata[qualifiedName.TableName].GetColumnMetadata(qualifiedName.Name);
					if (columnMetaData.PropertyExists(propertyName))
					{
						value = columnMetaData.GetProperty(propertyName);
					}
				}
			}
			else
			{
				// Calls that read no property are left as they are.
				return functionCall;
			}

			// An absent property and a stored null both end here as a null constant.
			if (value == null)
			{
				return new TypeCheckedNullConstant(new ParsedNullConstant(functionCall.Alias?.Parsed, functionCall.Parsed.LayoutInformation), functionCall.Alias, dataType.CalculationType, functionCall.Properties, functionCall.MetaDataId, functionCall.ColumnOrigin);
			}

			// The data type's visitor selects the generic type the value is cast to.
			return dataType.Accept(new ConstantCreator(value, functionCall));
		}

		protected override TypecheckedSqlAst Replace(TypecheckedPostAggregatingExpression old)
		{
			// The wrapper is dropped and its inner expression takes its place.
			return old.Expression;
		}

		/// <summary>
		/// Turns the looked-up value into a typed constant that keeps the replaced call's alias,
		/// layout, metadata id, properties and origin.
		/// </summary>
		private sealed class ConstantCreator : DataTypeVisitorAdapter<TypecheckedSqlAst>
		{
			private readonly object value;
			private readonly TypecheckedAlias alias;
			private readonly ASTLayoutInformation layoutInformation;
			private readonly Cxx.CxxMetaDataId metaDataId;
			private readonly ImmutableDataColumnProperties properties;
			private readonly ColumnOrigin columnOrigin;

			public ConstantCreator(object value, TypecheckedFunctionCall functionCall)
			{
				this.value = value;
				alias = functionCall.Alias;
				layoutInformation = functionCall.Parsed.LayoutInformation;
				metaDataId = functionCall.MetaDataId;
				properties = functionCall.Properties;
				columnOrigin = functionCall.ColumnOrigin;
			}

			protected override TypecheckedSqlAst Visit<T>(DataType dataType)
			{
				var location = layoutInformation?.WithoutText();
				// Unboxing with (T)value throws if the stored property value's runtime type is not
				// T.
				return new TypecheckedConstant<T>(new ParsedConstant<T>((T)value, dataType, alias?.Parsed, location), alias, dataType.CalculationType, properties, metaDataId, columnOrigin);
			}
		}
	}
}
