using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Scripting
{
	/// <summary>
	/// Represents the managed expression value of a script argument
	/// </summary>
	/// <remarks>Members of this class are not thread safe.</remarks>
	[Serializable]
	[PersistenceVersion(6, 0)]
	internal class ManagedScriptArgumentExpressionValue : ManagedScriptArgumentValue
	{
		private readonly ManagedExpression expression;

		/// <summary>
		/// Creates an ExpressionValue with the given <see cref="DataTable"/>
		/// reference and expression string.
		/// </summary>
		/// <param name="expression">The expression within the reference to use for value</param>
		/// <param name="dataTable">The DataTable to use for the expression</param>
		public ManagedScriptArgumentExpressionValue(string expression, DataTable dataTable)
		{
			this.CreateReadOnlyProperty(PropertyNames.Expression, new ManagedExpression(expression, dataTable), out this.expression);
		}

		/// <summary>
		/// Deserializing constructor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected ManagedScriptArgumentExpressionValue(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.DeserializeReadOnlyProperty(info, context, PropertyNames.Expression, out this.expression);
		}

		/// <summary>
		/// Returns the expression of this ExpressionValue
		/// </summary>
		public ManagedExpression Expression
		{
			get { return this.expression; }
		}

		/// <summary>
		/// Returns the evaluated value of this ExpressionValue.
		/// </summary>
		public override object Value
		{
			get
			{
				// A broken expression gives null instead of being evaluated. Execute passes that
				// null to the script as the argument value.
				if (this.Expression.IsBroken)
				{
					return null;
				}
				DataValue value = this.Expression.Evaluate();
				if (value == null || !value.HasValidValue)
				{
					return null;
				}
				return value.ValidValue;
			}
		}

		/// <summary>
		/// Instance was valid of you could evaluate the managed expression.
		/// </summary>
		public override bool IsValid
		{
			get
			{
				if (this.Expression.IsBroken)
				{
					return false;
				}

				try
				{
					// Validity only requires that evaluation returns a DataValue, not that it
					// holds a valid value. The Value property can therefore still return null
					// while IsValid is true.
					return this.Expression.Evaluate() != null;
				}
				catch (InvalidOperationException)
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Resolves compatibility issues.
		/// </summary>
		/// <param name="compatibilityItems">Collector of compatibility data applicable to the document.</param>
		/// <param name="compatibilityCallbacks">Collection in which compatibility related callbacks should be placed.</param>
		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
		{
			// Expressions without a table reference are repaired once configuration is complete by
			// rebinding them to the document's default table.
			if (this.Expression.TableReference == null)
			{
				compatibilityCallbacks.AddCompatibilityConfigureCallback(this, MendManagedExpression, true);
			}
		}

		/// <summary>
		/// Serializes this node.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			this.SerializeReadOnlyProperty(info, context, PropertyNames.Expression, this.expression);
		}

		/// <summary>
		/// The trigger for dependencies
		/// </summary>
		/// <returns></returns>
		protected override Trigger GetValueTrigger()
		{
			Trigger expressionTrigger = Trigger.CreatePropertyTrigger(
				this.Expression, ManagedExpression.PropertyNames.Expression, ManagedExpression.PropertyNames.TableReference, ManagedExpression.PropertyNames.IsBroken);
			return expressionTrigger;
		}

		private static void MendManagedExpression(CompatibilityItemCollection compatibilityItems, DocumentNode node)
		{
			var argument = (ManagedScriptArgumentExpressionValue) node;

			var defaultTable = argument.Context.GetService<Document>().Data.Tables.DefaultTableReference;
			var expressionText = argument.expression.InputExpression;

			// Setting an empty expression first makes the second call a real change, so the
			// expression is parsed again against the default table instead of being treated as
			// unchanged.
			argument.Expression.SetExpression(string.Empty, defaultTable); // break flow
			argument.Expression.SetExpression(expressionText, defaultTable); // fix broken expression
		}

		/// <summary>
		/// Property set for content properties
		/// </summary>
		public new abstract class PropertyNames : ManagedScriptArgumentValue.PropertyNames
		{
			/// <summary>
			/// Property name for the DataTableReference property.
			/// </summary>
			public static readonly PropertyName DataTableReference = CreatePropertyName("DataTableReference");

			/// <summary>
			/// Property name for the Expression property.
			/// </summary>
			public static readonly PropertyName Expression = CreatePropertyName("Expression");
		}
	}
}
