using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
	/// <summary>
	/// A typechecked expression of some sort. Has a returntype and so on.
	/// </summary>
	[Serializable]
	[NotPersisted]
	internal abstract class TypecheckedColumnExpression : TypecheckedSqlAst
	{
		private readonly TypecheckedAlias alias;
		private readonly CalculationType returnType; 
		private readonly bool isAggregating;
		private readonly bool isAggregatingOrConstant;
		private readonly ImmutableDataColumnProperties properties;
		private readonly CxxMetaDataId metaDataId;
		private readonly ColumnOrigin columnOrigin;
		/// <summary>
		/// These are the only properties copied from a single argument when the value set is
		/// preserved; any other property goes through the general combine step.
		/// </summary>
		private static readonly string[] PropertiesToPropagateForPreservedValueSet = {"Comparer", "Formatter"};

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parsed">The parsed sqlast</param>
		/// <param name="alias">The alias</param>
		/// <param name="returnType">The return type</param>
		/// <param name="isAggregating">Indicates if the new expression is aggregating</param>
		/// <param name="isAggregatingOrConstant">Indicates if the new expression is aggregating or constant</param>
		/// <param name="properties">The properties</param>
		/// <param name="id">The id to use in the corresopnding cxx metadata</param>
		/// <param name="columnOrigin">The variable source of the expression</param>
		protected TypecheckedColumnExpression(ParsedSqlAst parsed, TypecheckedAlias alias, CalculationType returnType, bool isAggregating, bool isAggregatingOrConstant, ImmutableDataColumnProperties properties, CxxMetaDataId id, ColumnOrigin columnOrigin) : base(parsed)
		{
			// The properties must describe the same data type as the return type, or construction
			// fails. For example, an Integer return type with String properties is rejected.
			var resultType = properties.DataType;
			Robustness.ValidateArgumentNotNullAfterContractBlock("properties.DataType", resultType);
			Robustness.ValidateArgumentSatisfiesCondition(returnType.DataType == resultType, "properties", "{0} is not the same as {1}", returnType.DataType.Name, resultType.Name);
			this.alias = alias;
			this.isAggregating = isAggregating;
			this.isAggregatingOrConstant = isAggregatingOrConstant;
			this.returnType = returnType;
			this.properties = properties;
			metaDataId = id;
			this.columnOrigin = columnOrigin;
		}
		
		/// <summary>
		/// The id to use in the corresponding cxx metadata
		/// </summary>
		public CxxMetaDataId MetaDataId
		{
			get { return metaDataId; }
		}

		/// <summary>
		/// The properties of the column
		/// </summary>
		public ImmutableDataColumnProperties Properties
		{
			get { return properties; }
		}

		/// <summary>
		/// The parsed ast node.
		/// </summary>
		public new ParsedSelectItem Parsed
		{
			// Subclasses pass more specific parsed nodes, and this cast assumes that each of them
			// derives from ParsedSelectItem.
			get { return (ParsedSelectItem) base.Parsed; }
		}

		/// <summary>
		/// Indicates if the expression is aggregating
		/// </summary>
		public bool IsAggregating
		{
			get { return isAggregating; }
		}

		/// <summary>
		/// Indicates if the expression is aggregating or constant
		/// </summary>
		public bool IsAggregatingOrConstant
		{
			get { return isAggregatingOrConstant; }
		}

		/// <summary>
		/// The alias of the expression
		/// </summary>
		public TypecheckedAlias Alias
		{
			get { return alias; }
		}

		/// <summary>
		/// The return type of the expression
		/// </summary>
		public CalculationType ReturnType
		{
			get { return returnType; }
		}

		/// <summary>
		/// The variable source of the expression
		/// </summary>
		public ColumnOrigin ColumnOrigin
		{
			get { return columnOrigin; }
		}

		/// <summary>
		/// Transforms the object to the supplied type
		/// </summary>
		/// <typeparam name="T">The type to transform to</typeparam>
		/// <returns>The transformed type</returns>
		public virtual T As<T>() where T : TypecheckedColumnExpression
		{
			// Returns null rather than throwing when the node is not a T; an override may return
			// an equivalent node of type T.
			return this as T;
		}

		internal static Data.DataProperties.ImmutableDataColumnProperties CreateProperties(DataType resultType, IList<TypecheckedColumnExpression> arguments)
		{
			// Without mandatory output, value-set preservation or a method, the result is the
			// default for the type combined with the argument properties.
			return CreateProperties(resultType, null, false, arguments);
		}

		protected static Data.DataProperties.ImmutableDataColumnProperties CreateProperties(DataType resultType, IDataPropertiesAccessor mandatoryOutput, bool preservesValueSet, IList<TypecheckedColumnExpression> arguments, DataMethod method = null)
		{
			// The type defaults go in first, so every later step overrides them. The order of
			// precedence is mandatory output, then properties taken from a preserved argument,
			// then method overrides, then the combined argument properties.
			var wrappedResultType = new Data.DataProperties.WrappedPropertyContainer(resultType.DefaultProperties);
			var alreadyAdded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

			//first add any mandatory properties. They set/override the properties for result type
			if (mandatoryOutput != null)
			{
				foreach (var propertyName in mandatoryOutput.PropertyNames)
				{
					wrappedResultType.SetProperty(propertyName, mandatoryOutput.GetProperty(propertyName));
					// Each name recorded here is excluded from every later step, so mandatory
					// values are never replaced.
					alreadyAdded.Add(propertyName);
				}
			}

			// if this isn't overridden, and value set should be preserved, put that into the mandatory parameter
			if (preservesValueSet && arguments.Count == 1)
			{
				foreach (var preservablePropertyName in PropertiesToPropagateForPreservedValueSet)
				{
					if (!alreadyAdded.Contains(preservablePropertyName) && arguments[0].Properties.HasPropertyValue(preservablePropertyName))
					{
						wrappedResultType.SetProperty(preservablePropertyName, arguments[0].Properties.GetProperty(preservablePropertyName));
						alreadyAdded.Add(preservablePropertyName);
					}
				}
			}

			var argumentProperties = new List<IDataPropertiesAccessor>();
			foreach (var argument in arguments)
			{
				argumentProperties.Add(argument.Properties);
			}

			if (method != null)
			{
				// A method override runs after mandatory output and replaces any formatter already
				// set, including a mandatory one.
				var formatter = method.GetFormatterOverride(arguments);
				if (formatter != null)
				{
					wrappedResultType.SetProperty("Formatter", formatter);
					alreadyAdded.Add("Formatter");
				}
				var comparer = method.GetComparerOverride(arguments);
				if (comparer != null)
				{
					wrappedResultType.SetProperty("Comparer", comparer);
					alreadyAdded.Add("Comparer");
				}
			}

			// Names in alreadyAdded are passed on so that combining the argument properties leaves
			// those values alone.
			return DataColumnProperties.CombineProperties(resultType, wrappedResultType, argumentProperties, alreadyAdded);
		}
	}
}
