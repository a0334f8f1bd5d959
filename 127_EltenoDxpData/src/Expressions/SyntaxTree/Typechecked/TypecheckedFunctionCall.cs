/*
 * Represents a call to a data method in the type-checked tree. It keeps the type-checked
 * arguments, any OVER expressions and the resolved implementation method. Construction runs in a
 * chain. The first public constructor derives column properties from the method and arguments. The
 * second derives the column origin. The private constructor stores the fields.
 * CreateWithSpecificOrigin skips the origin step so that callers can supply their own. The Try
 * methods recognise calls to ColumnProperty, DocumentProperty, AnalysisProperty and
 * DataTableProperty, and pull out the constant property name.
 */
namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
	using System;

	using Elteno.Dxp.Data.Computations;
	using Elteno.Dxp.Data.Cxx;
	using Elteno.Dxp.Data.DataProperties;
	using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
	using Elteno.Dxp.Framework.ImmutableCollections;
	using Elteno.Dxp.Framework.Persistence;

	[NotPersistedAttribute]
	[Serializable]
	internal sealed class TypecheckedFunctionCall : TypecheckedColumnExpression
	{
		private readonly ImmutableList<TypecheckedColumnExpression> arguments;
		private readonly ImmutableList<TypecheckedColumnExpression> overExpressions;
		/// <summary>
		/// The resolved method metadata: name, script source, mandatory result properties and
		/// whether it preserves the value set. Its Name drives the property-function checks below.
		/// </summary>
		private readonly DataMethodInformation implementationMethod;

		/// <summary>
		/// Computes properties from the return data type, the method's mandatory result properties,
		/// its PreservesValueSet flag, the arguments and the DataMethod, and then chains to the
		/// constructor that builds the origin.
		/// </summary>
		public TypecheckedFunctionCall(ParsedFunctionCall parsedFunctionCall, ImmutableList<TypecheckedColumnExpression> arguments, ImmutableList<TypecheckedColumnExpression> overExpressions, TypecheckedAlias alias, DataMethodInformation implementationMethod, DataMethod method, CalculationType returnType, bool isAggregating, bool isAggregatingOrConstant, CxxMetaDataId metaDataId, ColumnOrigin.PossiblyUsedPreprocessorPropertiesOrigin preprocessorOrigin)
			:
			this(parsedFunctionCall, arguments, overExpressions, alias, implementationMethod, returnType, isAggregating, isAggregatingOrConstant, CreateProperties(returnType.DataType, implementationMethod.MandatoryResultProperties, implementationMethod.PreservesValueSet, arguments, method), metaDataId, preprocessorOrigin)
		{
		}

		/// <summary>
		/// Used when properties are already known. It still builds the origin from the arguments,
		/// the preprocessor origin and the method through CreateOrigin.
		/// </summary>
		public TypecheckedFunctionCall(ParsedFunctionCall parsedFunctionCall, ImmutableList<TypecheckedColumnExpression> arguments, ImmutableList<TypecheckedColumnExpression> overExpressions, TypecheckedAlias alias, DataMethodInformation implementationMethod, CalculationType returnType, bool isAggregating, bool isAggregatingOrConstant, ImmutableDataColumnProperties properties, CxxMetaDataId metaDataId, ColumnOrigin.PossiblyUsedPreprocessorPropertiesOrigin preprocessorOrigin)
			:
			this(parsedFunctionCall, arguments, overExpressions, alias, implementationMethod, returnType, isAggregating, isAggregatingOrConstant, properties, metaDataId, CreateOrigin(arguments, preprocessorOrigin, implementationMethod))
		{
		}

		/// <summary>
		/// The single place where fields are assigned. Every other construction path ends here
		/// after it has worked out properties and origin.
		/// </summary>
		private TypecheckedFunctionCall(ParsedFunctionCall parsedFunctionCall, ImmutableList<TypecheckedColumnExpression> arguments, ImmutableList<TypecheckedColumnExpression> overExpressions, TypecheckedAlias alias, DataMethodInformation implementationMethod, CalculationType returnType, bool isAggregating, bool isAggregatingOrConstant, ImmutableDataColumnProperties properties, CxxMetaDataId metaDataId, ColumnOrigin columnOrigin)
			: base(parsedFunctionCall, alias, returnType, isAggregating, isAggregatingOrConstant, properties, metaDataId, columnOrigin)
		{
			this.arguments = arguments;
			this.overExpressions = overExpressions;
			this.implementationMethod = implementationMethod;
		}

		/// <summary>
		/// Like the first public constructor, but the caller's origin replaces the one CreateOrigin
		/// would build; properties are still derived from method and arguments.
		/// </summary>
		internal static TypecheckedFunctionCall CreateWithSpecificOrigin(ParsedFunctionCall parsedFunctionCall, ImmutableList<TypecheckedColumnExpression> arguments, ImmutableList<TypecheckedColumnExpression> overExpressions, TypecheckedAlias alias, DataMethodInformation implementationMethod, DataMethod method, CalculationType returnType, bool isAggregating, bool isAggregatingOrConstant, CxxMetaDataId metaDataId, ColumnOrigin columnOrigin)
		{
			return new TypecheckedFunctionCall(parsedFunctionCall, arguments, overExpressions, alias, implementationMethod, returnType, isAggregating, isAggregatingOrConstant, CreateProperties(returnType.DataType, implementationMethod.MandatoryResultProperties, implementationMethod.PreservesValueSet, arguments, method), metaDataId, columnOrigin);
		}

		/// <summary>
		/// Takes both properties and origin directly, so nothing is derived.
		/// </summary>
		internal static TypecheckedFunctionCall CreateWithSpecificOrigin(ParsedFunctionCall parsedFunctionCall, ImmutableList<TypecheckedColumnExpression> arguments, ImmutableList<TypecheckedColumnExpression> overExpressions, TypecheckedAlias alias, DataMethodInformation implementationMethod, CalculationType returnType, bool isAggregating, bool isAggregatingOrConstant, ImmutableDataColumnProperties properties, CxxMetaDataId metaDataId, ColumnOrigin columnOrigin)
		{
			return new TypecheckedFunctionCall(parsedFunctionCall, arguments, overExpressions, alias, implementationMethod, returnType, isAggregating, isAggregatingOrConstant, properties, metaDataId, columnOrigin);
		}

		/// <summary>
		/// Builds the origin as a combination of up to two parts, a script part and an argument
		/// part. Example: a script-based method with two arguments gives [ExpressionFunction(name,
		/// script), Combine(arguments)]. A non-script method with no arguments and a null
		/// preprocessorOrigin gives [ArgumentLessFunctionCall(name)].
		/// </summary>
		private static ColumnOrigin CreateOrigin(ImmutableList<TypecheckedColumnExpression> arguments, ColumnOrigin.PossiblyUsedPreprocessorPropertiesOrigin preprocessorOrigin, DataMethodInformation method)
		{
			ImmutableListBuilder<ColumnOrigin> builder = new ImmutableListBuilder<ColumnOrigin>(Array.Empty<ColumnOrigin>());

			string name;
			string script;
			// The script part is added only when the method is script based and TryGetScript
			// succeeds; otherwise the list starts with the argument part.
			if (method.ScriptBasedMethod != null && method.ScriptBasedMethod.TryGetScript(out name, out script))
			{
				builder.Add(ColumnOrigin.ExpressionFunction(name, script));
			}

			// With no arguments there is nothing to combine, so a supplied preprocessor origin is
			// preferred, and the function name is the fallback.
			if (arguments.Count == 0)
			{
				if (preprocessorOrigin != null)
				{
					builder.Add(preprocessorOrigin);
				}
				else
				{
					builder.Add(ColumnOrigin.ArgumentLessFunctionCall(method.Name));
				}
			}
			else
			{
				builder.Add(ColumnOrigin.Combine(arguments));
			}

			// The collected parts are merged into one origin, whether the list holds one part or
			// two.
			return ColumnOrigin.Combine(builder.Build());
		}

		public new ParsedFunctionCall Parsed
		{
			get { return (ParsedFunctionCall)base.Parsed; }
		}

		public DataMethodInformation ImplementationMethod
		{
			get { return this.implementationMethod; }
		}

		public ImmutableList<TypecheckedColumnExpression> Arguments
		{
			get { return this.arguments; }
		}

		public ImmutableList<TypecheckedColumnExpression> OverExpressions
		{
			get { return this.overExpressions; }
		}

		private bool IsColumnPropertyFunctionCall
		{
			get
			{
				// The name match ignores case, and exactly two arguments are required, so
				// "columnproperty" with three arguments does not count.
				return this.implementationMethod.Name.Equals("ColumnProperty", StringComparison.OrdinalIgnoreCase) && this.Arguments.Count == 2;
			}
		}

		private bool IsDocumentPropertyFunctionCall
		{
			get
			{
				// DocumentProperty and AnalysisProperty are treated alike; either counts only with
				// exactly one argument.
				return (this.implementationMethod.Name.Equals("DocumentProperty", StringComparison.OrdinalIgnoreCase) || this.implementationMethod.Name.Equals("AnalysisProperty", StringComparison.OrdinalIgnoreCase)) && this.Arguments.Count == 1;
			}
		}

		private bool IsDataTablePropertyFunctionCall
		{
			get
			{
				return this.implementationMethod.Name.Equals("DataTableProperty", StringComparison.OrdinalIgnoreCase) && this.Arguments.Count == 1;
			}
		}

		public override T Accept<T>(ITypecheckedSqlAstVisitor<T> typecheckedSqlAstVisitor)
		{
			return typecheckedSqlAstVisitor.Visit(this);
		}

		public override void Accept(ITypecheckedSqlAstVisitor typecheckedSqlAstVisitor)
		{
			typecheckedSqlAstVisitor.Visit(this);
		}

		/// <summary>
		/// On a match the first argument must be a TypecheckedConstant&lt;string&gt;; the explicit
		/// cast throws if it is any other expression. On no match the name is null and the result
		/// is false.
		/// </summary>
		public bool TryGetDocumentProperty(out string propertyName)
		{
			if (this.IsDocumentPropertyFunctionCall)
			{
				propertyName = ((TypecheckedConstant<string>)this.Arguments[0]).Parsed.Value;
				return true;
			}

			propertyName = null;
			return false;
		}

		public bool TryGetTableProperty(out string propertyName)
		{
			if (this.IsDataTablePropertyFunctionCall)
			{
				// Same precondition as TryGetDocumentProperty: the single argument must be a
				// string constant.
				propertyName = ((TypecheckedConstant<string>)this.Arguments[0]).Parsed.Value;
				return true;
			}

			propertyName = null;
			return false;
		}

		/// <summary>
		/// This overload also requires the first argument to be a TypecheckedColumnObject; when it
		/// is some other expression the method returns false even though the call is
		/// ColumnProperty. The second argument must be a string constant.
		/// </summary>
		public bool TryGetColumnProperty(out QualifiedName qualifiedName, out string propertyName)
		{
			TypecheckedColumnObject typecheckedColumnObject;
			if (this.IsColumnPropertyFunctionCall && (typecheckedColumnObject = this.Arguments[0] as TypecheckedColumnObject) != null)
			{
				qualifiedName = typecheckedColumnObject.Parsed.QualifiedColumnName;
				propertyName = ((TypecheckedConstant<string>)this.Arguments[1]).Parsed.Value;
				return true;
			}

			propertyName = null;
			qualifiedName = null;
			return false;
		}

		/// <summary>
		/// Unlike the other overload, this one accepts any first-argument expression and returns
		/// its Properties, so it succeeds for computed expressions too.
		/// </summary>
		public bool TryGetColumnProperty(out ImmutableDataColumnProperties properties, out string propertyName)
		{
			if (this.IsColumnPropertyFunctionCall)
			{
				properties = this.Arguments[0].Properties;
				propertyName = ((TypecheckedConstant<string>)this.Arguments[1]).Parsed.Value;
				return true;
			}

			properties = null;
			propertyName = null;
			return false;
		}
	}
}
