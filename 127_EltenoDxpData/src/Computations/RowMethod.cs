using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Computations
{
	/// <summary>
	/// A custom method that is calculated for every row in a data table.
	/// </summary>
	/// <typeparam name="T">The .NET type of the return value of <see cref="RowMethod{T}.CalculateRowValueCore"/>.</typeparam>
	/// <example>
	/// <code language="cs">
	/// using System;
	///
	/// [AutomationService]
	/// [DataMethodDescription("Calculates the greater of two integer values.")]
	/// public class MyMaxValueFunction : RowMethod&lt;int&gt;
	/// {
	///     public override string DisplayName
	///     {
	///         get { return "MyMaxValue"; }
	///     }
	///
	///     public override string Section
	///     {
	///         get { return "MySection"; }
	///     }
	///
	///     public override string Description
	///     {
	///         get { return "Calculates the greater of two integer values."; }
	///     }
	///
	///     protected override void CalculateRowValueCore(DataValue[] arguments, DataValue&lt;int&gt; result)
	///     {
	///         var first = arguments[0];
	///         var second = arguments[1];
	///         result.ValidValue = Math.Max(first.ValidValue, second.ValidValue);
	///     }
	/// }
	/// </code>
	/// </example>
	[ApiVersion("2.0")]
	public abstract class RowMethod<T> : DataMethod, IPublicMethod, INcfeMethod, IMetadataUsageProvider, IRowMethod
	{
		private readonly DataType resultType;
		private readonly bool removeNullValues;

		private ImmutableList<CalculationType> argumentTypes;

		/// <inheritdoc select="member[@name='Description']" />
		public abstract string Description
		{
			[ApiVersion("2.0")]
			get;
		}

		/// <inheritdoc select="member[@name='Section']" />
		public abstract string Section
		{
			[ApiVersion("2.0")]
			get;
		}

		/// <inheritdoc select="member[@name='DisplayName']" />
		public abstract string DisplayName
		{
			[ApiVersion("2.0")]
			get;
		}

		/// <summary>
		/// Calculates the value of the method for one row.
		/// </summary>
		/// <param name="arguments">The arguments to the method.</param>
		/// <param name="result">
		/// The return value of the method.
		/// This object will be cleared before being sent to the method.
		/// </param>
		[ApiVersion("2.0")]
		protected abstract void CalculateRowValueCore(DataValue[] arguments, DataValue<T> result);

		/// <summary>
		/// Initializes a new instance of the <see cref="RowMethod{T}"/> class.
		/// </summary>
		/// <param name="name">The name of the data method.</param>
		/// <param name="methodNamespace">The namespace to which the new data method belongs.</param>
		/// <param name="methodProperties">Properties for the method.</param>
		/// <param name="argumentTypes">The types of the arguments returned by the <see cref="INcfeMethod.ArgumentTypes"/> property.</param>
		[Protected]
		internal RowMethod(
			string name,
			string methodNamespace,
			MethodProperties methodProperties,
			ImmutableList<CalculationType> argumentTypes)
			: this(name, methodNamespace, methodProperties, null, argumentTypes)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RowMethod{T}"/> class.
		/// </summary>
		/// <param name="name">The name of the data method.</param>
		/// <param name="methodNamespace">The namespace to which the new data method belongs.</param>
		/// <param name="methodProperties">Properties for the method.</param>
		/// <param name="mandatoryOutputProperties">Properties that will always be set on the returned <see cref="Column"/>.</param>
		/// <param name="argumentTypes">The types of the arguments returned by the <see cref="INcfeMethod.ArgumentTypes"/> property.</param>
		[Protected]
		internal RowMethod(
			string name,
			string methodNamespace,
			MethodProperties methodProperties,
			IDataPropertiesAccessor mandatoryOutputProperties,
			ImmutableList<CalculationType> argumentTypes)
			: this(name, methodNamespace, DataType.ToDataType(typeof(T)), methodProperties, mandatoryOutputProperties, argumentTypes)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RowMethod{T}"/> class.
		/// </summary>
		/// <param name="name">The name of the data method.</param>
		/// <param name="methodNamespace">The namespace to which the new data method belongs.</param>
		/// <param name="resultType">The return type of the method.</param>
		/// <param name="methodProperties">Properties for the method.</param>
		/// <param name="argumentTypes">The types of the arguments returned by the <see cref="INcfeMethod.ArgumentTypes"/> property.</param>
		internal RowMethod(
			string name,
			string methodNamespace,
			DataType resultType,
			MethodProperties methodProperties,
			ImmutableList<CalculationType> argumentTypes)
			: this(name, methodNamespace, resultType, methodProperties, null, argumentTypes)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RowMethod{T}"/> class.
		/// </summary>
		/// <param name="name">The name of the data method.</param>
		/// <param name="methodNamespace">The namespace to which the new data method belongs.</param>
		/// <param name="resultType">The return type of the method.</param>
		/// <param name="methodProperties">Properties for the method.</param>
		/// <param name="mandatoryOutputProperties">Properties that will always be set on the returned <see cref="Column"/>.</param>
		/// <param name="argumentTypes">The types of the arguments returned by the <see cref="INcfeMethod.ArgumentTypes"/> property.</param>
		internal RowMethod(
			string name,
			string methodNamespace,
			DataType resultType,
			MethodProperties methodProperties,
			IDataPropertiesAccessor mandatoryOutputProperties,
			ImmutableList<CalculationType> argumentTypes)
			: base(name, methodNamespace, mandatoryOutputProperties)
		{
			Robustness.ValidateArgumentNotNull("resultType", resultType);

			// Reserved namespace and name checks apply only when the caller asks for them.
			// Internal methods skip them.
			if ((methodProperties & MethodProperties.ValidateNotEltenoNamespace) != 0)
			{
				ValidateNotEltenoNamespace();

				if (!IsMethodNameAllowed(name))
				{
					throw new ArgumentException(Localization.FormatInvariant("The name '{0}' is not valid for a custom method since it has been reserved for internal use. Select another name.", name));
				}
			}

			this.resultType = resultType;
			this.argumentTypes = argumentTypes;
			DataType type = DataType.ToDataType(typeof(T));
			// T must map to a known data type, so a custom method with an unsupported .NET type
			// fails when it is built.
			if (resultType == DataType.Undefined || type == DataType.Undefined)
			{
				throw new InvalidOperationException(Localization.FormatInvariant("The data type of this method is not valid. Change the type '{0}' to a supported type.", typeof(T).FullName));
			}
			if (!resultType.Equals(type))
			{
				// A declared result type may differ from the one inferred from T only when both
				// are time types.
				if (!resultType.IsTime || !type.IsTime)
				{
					throw new ArgumentException(Localization.FormatInvariant("The infered type from '{0}' differs from the given '{1}'.", typeof(T).FullName, resultType.Name));
				}
			}
			// With RemoveNullValues, any invalid argument makes the row's result null without
			// calling CalculateRowValueCore.
			removeNullValues = (methodProperties & MethodProperties.RemoveNullValues) != 0;
		}

		/// <inheritdoc />
		public sealed override DataMethodCategory MethodCategory
		{
			[ApiVersion("2.0")]
			get { return DataMethodCategory.ColumnMethod; }
		}

		IList<string> IMetadataUsageProvider.ColumnPropertiesUsed
		{
			get { return this.ColumnPropertiesUsed; }
		}

		IList<string> IMetadataUsageProvider.DataTablePropertiesUsed
		{
			get { return new string[0]; }
		}

		[DoNotUseOutsideAssembly]
		bool INcfeMethod.RowBased
		{
			get { return true; }
		}

		bool INcfeMethod.IsConstant
		{
			get { return IsConstantCore(); }
		}

		[Protected]
		internal virtual bool IsConstantCore()
		{
		  return false;
		}

		ImmutableList<CalculationType> INcfeMethod.ArgumentTypes
		{
			get { return argumentTypes; }
		}

		DataType INcfeMethod.ResultType
		{
			get { return ResultType; }
		}

		internal bool RemoveNullValues
		{
			get { return this.removeNullValues; }
		}

		/// <inheritdoc />
		/// <seealso cref="DataMethod.ResultType"/>
		[DoNotUseOutsideAssembly]
		internal DataType ResultType
		{
			get { return resultType; }
		}

		internal virtual IList<string> ColumnPropertiesUsed
		{
			get { return new string[0]; }
		}

		#region INcfeMethod Members

		[DoNotUseOutsideAssembly]
		CxxDataColumn INcfeMethod.CalculateColumn(CalculationContext context, CxxDataColumn[] arguments)
		{
			var argumentList = new List<CxxDataColumn>(arguments.Length);
			foreach (CxxDataColumn arg in arguments)
				argumentList.Add(arg);
			int rowCount = context.RowCount;
			// All rows start valid. RemoveNulls marks the rows where any argument is invalid.
			IndexSet invalidRows = new IndexSet(rowCount, false);

			RemoveNulls(argumentList, invalidRows);

			var properties = new WrappedPropertyContainer(context.PropertyRegistry.GetStandardProperties());
			// The result column uses the result type's formatter, not the standard one.
			properties.SetProperty("Formatter", this.ResultType.Formatter);

			using (var cleanup = new DisposableCollection())
			{
				// A new Guid gives each temporary result column a unique name.
				var columnBuilder = new ColumnBuilder<T>(context.Session, context.MethodRegistry, properties, Guid.NewGuid().ToString(), this.ResultType, ColumnOrigin.Temporary, cleanup);

				// With no arguments there is no table to read, so the method is called once for
				// each row in the context.
				if (argumentList.Count == 0)
				{
					using (Timing.BeginBlock("CalculateRowsCoreWithNoInputs"))
					{
						CalculateRowsCoreWithNoInputs(columnBuilder, rowCount);
					}
				}
				else
				{
					// Create a new data table to which we put the arguments as columns
					var builder = new DataRowCursorBuilder(DataRowCursorBuilderContext.CreateWithInventedTableName(context.PropertyRegistry, context.MethodRegistry, argumentList.ToArray()));
					foreach (CxxDataColumn argument in argumentList)
						builder.Create(argument);

					using (var rowCursor = builder.Build())
					{
						using (Timing.BeginBlock("CalculateRowsCore"))
						{
							CalculateRowsCore(rowCursor, columnBuilder, invalidRows, argumentList);
						}
					}
				}

				return columnBuilder.Build();
			}    
		}

		/// <inheritdoc select="member[@name='GetReturnType(Elteno.Dxp.Data.CalculationType[])']" />
		[DoNotUseOutsideAssembly]
		CalculationType INcfeMethod.GetReturnType(IList<CalculationType> arguments)
		{
			// Copied so that expanding variable arguments does not change the stored argument
			// types.
			List<CalculationType> argList = new List<CalculationType>(argumentTypes);
			CalculationType variableArguments = null;
			foreach (CalculationType type in argList)
			{
				if (type.VariableNumberOfArguments)
				{
					variableArguments = type;
					break;
				}
			}
			if (variableArguments != null)
			{
				// With fewer actual arguments than declared slots, the variable slot is dropped
				// and matches nothing.
				if (arguments.Count < argList.Count)
				{
					argList.Remove(variableArguments);
				}
				else if (variableArguments.NestedTypes.Count > 0)
				{
					int positionOfVariable = argList.IndexOf(variableArguments);
					// The nested types are inserted to fill the remaining count. Each pass inserts
					// the whole nested list at the same position, so one inserted set may exceed
					// the needed count; then the count check below rejects the call.
					int repeats = arguments.Count - argList.Count + 1;
					int i = 0;
					while (i < repeats)
					{
						int subPosition = 0;
						foreach (CalculationType subType in variableArguments.NestedTypes)
						{
							argList.Insert(positionOfVariable + subPosition++, subType);
							i++;
						}
					}
					argList.Remove(variableArguments);
				}
			}                
			if (arguments.Count != argList.Count)
			{
				return null;
			}
			bool acceptedArguments = true;
			int argumentIndex = 0;
			foreach (CalculationType argType in argList)
			{
				// An undefined value type accepts any defined value argument. Every other slot
				// needs exact equality.
				if (argType.ObjectType == CalculationObjectType.Value && argType.DataType == DataType.Undefined)
				{
					if (arguments[argumentIndex].ObjectType != CalculationObjectType.Value || arguments[argumentIndex].DataType == DataType.Undefined)
					{
						acceptedArguments = false;
						break;
					}
				}
				else if (!arguments[argumentIndex].Equals(argType))
				{
					acceptedArguments = false;
					break;
				}
				argumentIndex++;
			}
			if (acceptedArguments)
			{
				return this.ResultType.CalculationType;
			}
			return null;
		}

		/// <inheritdoc />
		[DoNotUseOutsideAssembly]
		IEnumerator<DataValue> IRowMethod.CalculateRowValues(IEnumerator<DataValue>[] arguments)
		{
			// One result object is reused for every row. Callers must read each yielded value
			// before moving on, because it is cleared right after.
			DataValue<T> result = DataValue.Create<T>();
			DataValue[] args = new DataValue[arguments.Length];

			while (true)
			{
				bool callCalculateRowValueCore = true;
				for (int i = 0; i < arguments.Length; ++i)
				{
					// Ends as soon as any argument runs out, so the shortest input sets the row
					// count.
					if (!arguments[i].MoveNext())
					{
						yield break;
					}
					args[i] = arguments[i].Current;
					if (removeNullValues && !args[i].HasValidValue)
					{
						result.SetNullValue();
						callCalculateRowValueCore = false;
					}
				}
				if (callCalculateRowValueCore)
				{
					this.CalculateRowValueCore(args, result);
				}
				DataValue<double> dvDouble = result as DataValue<double>;
				if (dvDouble != null)
				{
					// NaN and infinite doubles become null, so no such values are returned from
					// this enumerator.
					if (double.IsNaN(dvDouble.ValidValue) || double.IsInfinity(dvDouble.ValidValue))
					{
						dvDouble.SetNullValue();
					}
				}
				yield return result;
				result.SetNullValue();
			}
		}

		private void CalculateRowsCoreWithNoInputs(ColumnBuilder<T> columnBuilder, int resultRowCount)
		{
			DataValue[] args = new DataValue[0];
			DataValue<T> result = DataValue.Create<T>();
			for (int i = 0; i < resultRowCount; i++)
			{
				result.SetNullValue();
				this.CalculateRowValueCore(args, result);
				if (result.HasValidValue)
				{
					columnBuilder.AddItem(result.ValidValue);
				}
				else
				{
					columnBuilder.AddInvalidItem();
				}
			}
		}

		[Protected]
		internal virtual void CalculateRowsCore(DataRowCursor2 rowCursor, ColumnBuilder<T> columnBuilder, IndexSet invalidRows, List<CxxDataColumn> columns)
		{
			DataValue[] args = new DataValue[rowCursor.Cursors.Count];
			DataValue<T> result = DataValue.Create<T>();
			var inEnumerator = invalidRows.GetBooleanEnumerator();
			foreach (CursorRow _ in rowCursor)
			{
				// invalidRows has one flag per row, so it stays in step with the cursor rows.
				inEnumerator.MoveNext();
				if (inEnumerator.Current)
				{
					columnBuilder.AddInvalidItem();
				}
				else
				{
					for (int i = 0; i < rowCursor.Cursors.Count; i++)
					{
						args[i] = rowCursor.Cursors[i].CurrentDataValueDoNotUse;
					}
					// The result is cleared before each call, so a method that sets nothing gives
					// an invalid item.
					result.SetNullValue();
					this.CalculateRowValueCore(args, result);
					if (result.HasValidValue)
					{
						columnBuilder.AddItem(result.ValidValue);
					}
					else
					{
						columnBuilder.AddInvalidItem();
					}
				}
			}
		}

		#endregion

		internal sealed override void InitCustomArgumentTypes()
		{
			// Types given to the constructor take priority. Otherwise a subclass must override
			// GetCustomArgumentTypes or this throws.
			if (this.argumentTypes == null)
			{
				this.argumentTypes = GetCustomArgumentTypes();
			}
		}

		internal virtual ImmutableList<CalculationType> GetCustomArgumentTypes()
		{
			throw new InvalidOperationException();
		}

		private void RemoveNulls(List<CxxDataColumn> columns, IndexSet invalidRows)
		{
			if (this.removeNullValues)
			{
				foreach (CxxDataColumn c in columns)
				{
					IndexSet inv = c.InternalRowValues.ObsoleteInvalidValues();
					if (!inv.IsEmpty)
					{
						// OR-ing in each column's invalid rows marks a row invalid if any argument
						// is invalid there.
						invalidRows.Or(inv);
					}
				}
			}
		}
	}
}
