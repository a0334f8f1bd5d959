using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// A document node containing settings about the display values of a data column.
	/// </summary>
	[PersistenceVersion(45, 0)]
	[PersistenceCompatibilityTypeAdded(45, 0)]
	[Serializable]
	[ApiVersion("10.9.0")]
	public sealed class DisplayValueSettings : DocumentNode
	{
		/// <summary>
		/// Class that defines the name of all properties handled by the <see cref="DisplayValueSettings"/> class.
		/// </summary>
		[ApiVersion("10.9.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Constructor that prevents a default instance of this class from being created.
			/// </summary>
			protected PropertyNames()
			{
			}

			/// <summary>
			/// The name of the <see cref="Expression"/> property.
			/// </summary>
			[ApiVersion("10.9.0")] public static readonly PropertyName Expression = CreatePropertyName(nameof(Expression));
			/// <summary>
			/// The name of the <see cref="SortMode"/> property.
			/// </summary>
			[ApiVersion("10.9.0")] public static readonly PropertyName SortMode = CreatePropertyName(nameof(SortMode));
			
			/// <summary>
			/// Internal names that exist only as relayed events; no stored property uses them.
			/// </summary>
			internal static readonly PropertyName TableSource = CreatePropertyName(nameof(TableSource));
			internal static readonly PropertyName InputColumns = CreatePropertyName(nameof(InputColumns));
		}
		
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames()
			{
			}

			/// <summary>
			/// Name under which the managed expression is stored and serialized; the public
			/// Expression name is used only for the relayed change event.
			/// </summary>
			public static readonly PropertyName ExpressionImpl = CreatePropertyName(nameof(ExpressionImpl));
		}

		private readonly UndoableProperty<ManagedExpression> expression;
		private readonly UndoableProperty<DisplayValueSortMode> sortMode;

		internal DisplayValueSettings()
		{
			// A new node starts with no expression and sorts by display values.
			CreateProperty(PrivatePropertyNames.ExpressionImpl, out expression, null);
			CreateProperty(PropertyNames.SortMode, out sortMode, DisplayValueSortMode.DisplayValues);
			InitRuntimeNodes();
		}
		
		private DisplayValueSettings(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeProperty(info, context, PrivatePropertyNames.ExpressionImpl, out expression);
			DeserializeProperty(info, context, PropertyNames.SortMode, out sortMode);
			InitRuntimeNodes();
		}

		/// <summary>
		/// Gets or sets an expression that is used to label the values in a column. A new value expression is not valid if the expression cannot be
		/// accepted as a valid value expression. Hierarchy columns do not accept value expressions. Specify <see langword="null"/> to remove
		/// an expression and allow labels to be taken directly from the column.
		/// </summary>
		/// <exception cref="Exceptions.ExpressionException">Thrown in any of the following cases:
		/// <list type="bullet">
		/// <item>The expression is not a valid value expression.</item>
		/// <item>The expression references a visualization or prompt, or contains an expression signature that defines one or more of the following:
		/// <see cref="ExpressionSignature.RequiresVisualForLabels"/> property is <see langword="true"/>, 
		/// <see cref="ExpressionSignature.RequiresVisualForAxis"/> property is <see langword="true"/>, 
		/// <see cref="ExpressionSignature.IsRuntimeOnly"/> property is <see langword="true"/>. 
		/// </item>
		/// <item>The expression references a table or column in a way that requires the data relevant at the location in which the expression
		/// is to be used.</item>
		/// <item>The column belongs to a data view and cannot be accepted as a valid value expression.</item>
		/// </list>
		/// </exception>
		public string Expression
		{
			[ApiVersion("10.9.0")]
			get
			{
				// An absent expression reads as an empty string, so callers never see null even
				// though the stored value may be null.
				return expression.Value?.PreProcessedExpression ?? string.Empty;
			}
			[ApiVersion("10.9.0")]
			set
			{
				// Null is rejected here even though clearing is allowed; an empty or whitespace
				// string is the way to clear.
				Robustness.ValidateArgumentNotNull(nameof(value), value);
				
				// The hierarchy and data view checks run before the value is inspected, so even
				// clearing an expression throws on those columns.
				if (Column.IsHierarchyColumn)
				{
					throw ExceptionHelper.NotSupported("Hierarchy columns do not support display value expressions.");
				}
				DataTable table = Context.GetAncestor<DataTable>();
				if (table is DataView)
				{
					throw ExceptionHelper.NotSupported("Data view columns do not support display value expressions.");
				}

				// A blank or whitespace-only value removes the expression rather than being
				// parsed, so labels are then taken directly from the column.
				if (string.IsNullOrWhiteSpace(value))
				{
					expression.Value = null;
				}
				else
				{
					ColumnExpressionParsed parsed = ColumnExpressionParsed.Create(value, PreprocessorContext.Empty);
					if (!parsed.IsValid)
					{
						throw ExceptionHelper.SetUserMessage(new Exceptions.ExpressionException("The display value expression is not valid.", parsed.ParseException), Resources.DisplayValueExpression_NotValid, true);
					}
					// Validation runs before anything is stored, so a rejected expression leaves
					// the previous value unchanged.
					DataColumn.ValidateDisplayValueExpression(table, parsed, true);
					// The first expression creates a new managed expression; later ones are
					// applied to the existing instance so that its mutable-property triggers keep
					// firing for the same object.
					if (expression.Value == null)
					{
						expression.Value = new ManagedExpression(value, table);
					}
					else
					{
						expression.Value.SetExpression(value, table);
					}
				}
			}
		}
		
		/// <summary>
		/// Gets or sets a value which defines whether, when on value labels, values will be sorted by label or by
		/// value.
		/// <para />
		/// This setting does not apply when the label is displayed in a marker.
		/// </summary>
		public DisplayValueSortMode SortMode
		{
			[ApiVersion("10.9.0")]
			get
			{
				return sortMode.Value;
			}
			[ApiVersion("10.9.0")]
			set
			{
				sortMode.Value = value;
			}
		}
		
		internal bool LabelTableIsExternal
		{
			get
			{
				// False when there is no expression or it has no table reference.
				return expression.Value?.TableReference?.IsExternal ?? false;
			}
		}
		
		internal bool LabelTableIsContinuousStreaming
		{
			get
			{
				return expression.Value?.TableReference?.IsContinuousStreaming ?? false;
			}
		}
		
		private DataColumn Column
		{
			get
			{
				return Context.GetAncestor<DataColumn>();
			}
		}

		private static Trigger ExpressionTrigger(DocumentNode node)
		{
			return Trigger.CreateMutablePropertyTrigger<ManagedExpression>((DisplayValueSettings)node, PrivatePropertyNames.ExpressionImpl, ManagedExpression.PropertyNames.PreProcessedExpression);
		}

		/// <summary>
		/// For a data view the label values never change through this node, so a trigger that never
		/// fires is returned. Otherwise the trigger fires on a change of the expression value, the
		/// sort mode or the data manager's column relations.
		/// </summary>
		internal Trigger GetLabelValuesTrigger()
		{
			DataTable table = Context.GetAncestor<DataTable>();
			if (table is DataView)
			{
				return Trigger.NeverTrigger;
			}
			ColumnRelationCollection relations = table.Context.GetAncestor<DataManager>().ColumnRelations;
			return Trigger.CreateCompositeTrigger(
				Trigger.CreateMutablePropertyTrigger<ManagedExpression>(this, PrivatePropertyNames.ExpressionImpl, ManagedExpression.PropertyNames.Value),
				Trigger.CreatePropertyTrigger(this, PropertyNames.SortMode),
				relations.ColumnRelationsTrigger
			);
		}

		private static Trigger LabelTableSourceTrigger(DocumentNode node)
		{
			return Trigger.CreateMutablePropertyTrigger<ManagedExpression>((DisplayValueSettings)node, PrivatePropertyNames.ExpressionImpl, ManagedExpression.PropertyNames.TableRepresentation);
		}

		private static Trigger LabelInputColumnsTrigger(DocumentNode node)
		{
			return Trigger.CreateMutablePropertyTrigger<ManagedExpression>((DisplayValueSettings)node, PrivatePropertyNames.ExpressionImpl, ManagedExpression.PropertyNames.InputChangedButNotExpression, ManagedExpression.PropertyNames.ParsedExpressionMayHaveChanged);
		}

		/// <summary>
		/// Shared by both constructors so that deserialized instances relay the same public events
		/// as new ones.
		/// </summary>
		private void InitRuntimeNodes()
		{
			// The public Expression event is relayed from the private expression property, firing
			// only when the preprocessed expression text changes.
			CreateEventRelay(PropertyNames.Expression, ExpressionTrigger);
			CreateEventRelay(PropertyNames.TableSource, LabelTableSourceTrigger);
			CreateEventRelay(PropertyNames.InputColumns, LabelInputColumnsTrigger);
		}

		/// <inheritdoc/>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			//to uphold backwards-compatibility :( 
			//we don't want an empty expression serialized, because that will mean an empty reference table will be 
			//deserialized, which will cause the document to not load. So, mimic the old behavior for now
			if(context.GetPersistingVersion().IsLessThan(46, 0) && expression.Value == null)
			{
				SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ExpressionImpl, new ManagedExpression(string.Empty, (DataTable)null));
			}
			else
			{
				SerializeProperty(info, context, expression);
			}
			// The sort mode is written after the expression in every persisting version.
			SerializeProperty(info, context, sortMode);
		}
	}
}
