/*
 * Holds a raw expression and keeps several values derived from it: the preprocessed text, a flag
 * for whether preprocessor variables or functions appear, the parsed parts, and a name mapper
 * built from the variables used. Every recomputation goes through
 * UpdatePreprocessorNameMapperAndExpression. SetExpression, OnConfigure and ResolveCompatibility
 * (the last only when no preprocessed text is stored) clear the mapper before recomputing.
 * Handlers on the mapper's references react in two ways: a value change reruns preprocessing, and
 * a name change reprints the stored parts and feeds the new text back through SetExpression. All
 * of this state is persisted, and documents from before version 12.0 get the default placeholder
 * text.
 */
using Elteno.Dxp.Data.Expressions;
using System;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Columns {
	/// <summary>
	/// DocumentNode that takes an external expression and adjust it for pre-processing.
	/// </summary>
	[Serializable]
	[PersistenceVersion(12, 0)]
	internal class PreprocessorNode : DocumentNode {
		/// <summary>
		/// Possible Requested Changed event names.
		/// </summary>
		public abstract class PropertyNames : DocumentNode.PropertyNames {
			/// <summary>PropertyName for InputExpression.</summary>
			public static readonly PropertyName Expression = CreatePropertyName("Expression");

			/// <summary>PropertyName for PreProcessedExpression.</summary>
			public static readonly PropertyName PreProcessedExpression = CreatePropertyName("PreProcessedExpression");

			/// <summary>PropertyName for IsPreprocessorEntitiesPresent.</summary>
			public static readonly PropertyName IsPreprocessorEntitiesPresent = CreatePropertyName("IsPreprocessorEntitiesPresent");
		}
		/// <summary>
		/// Keys for state that is not exposed publicly; they name the persisted entries and the
		/// trigger property.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames {
			/// <summary>PropertyName for PreProcessorNameMapper.</summary>
			public static readonly PropertyName PreProcessorNameMapper = CreatePropertyName("PreProcessorNameMapper");

			/// <summary>PropertyName for PreprocessorParts.</summary>
			public static readonly PropertyName PreprocessorParts = CreatePropertyName("PreprocessorParts");

			/// <summary>PropertyName for PreprocessorEntitiesUsed.</summary>
			public static readonly PropertyName PreprocessorEntitiesUsed = CreatePropertyName("PreprocessorEntitiesUsed");

			/// <summary>PropertyName for UndefinedVariableText.</summary>
			public static readonly PropertyName UndefinedVariableText = CreatePropertyName("UndefinedVariableText");
		}

		private readonly UndoableProperty<string> expression;
		private readonly UndoableProperty<string> preProcessedExpression;
		private readonly UndoableProperty<bool> preprocessorEntitiesUsed;
		/// <summary>
		/// Read-only, so one instance lives as long as the node and is cleared and rebuilt rather
		/// than replaced; IsBroken reads from it.
		/// </summary>
		private readonly NameMapper preProcessorNameMapper;
		/// <summary>
		/// Null when the expression is empty or nothing has been computed yet;
		/// PreprocessorInputNamesChanged skips reprinting in that case.
		/// </summary>
		private readonly UndoableProperty<ImmutableList<PreprocessedPart>> preprocessorParts;
		/// <summary>
		/// Passed to PreprocessorContext as the replacement for unresolved variables.
		/// </summary>
		private readonly string undefinedVariableText;

		/// <summary>Gets preProcessed Expression</summary>
		public string PreProcessedExpression { get { return preProcessedExpression.Value; } }

		/// <summary>Gets raw input expression</summary>
		public string InputExpression { get { return expression.Value; } }

		/// <summary>
		/// Gets if there is preprocessor entities used in the expression
		/// </summary>
		public bool IsPreprocessorEntitiesPresent {
			// InitEventRelays forwards changes of the private PreprocessorEntitiesUsed property as
			// changes of this public name.
			get { return preprocessorEntitiesUsed.Value; }
		}

		/// <summary>
		/// Gets a value indicating whether the expression is broken
		/// </summary>
		public bool IsBroken {
			get { return preProcessorNameMapper.IsBroken; }
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="expression">The expression to process</param>
		public PreprocessorNode(string expression)
			: this(expression, "???undefined???") {
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="expression">The expression to process</param>
		/// <param name="undefinedVariableText">the text to be used to replace unresolved variables</param>
		public PreprocessorNode(string expression, string undefinedVariableText) {
			CreateProperty(PropertyNames.Expression, out this.expression, expression);
			// Starts as null and is not computed here; it stays null until one of the update paths
			// runs.
			CreateProperty(PropertyNames.PreProcessedExpression, out this.preProcessedExpression, (string)null);
			CreateProperty(PrivatePropertyNames.PreprocessorEntitiesUsed, out this.preprocessorEntitiesUsed, false);
			CreateReadOnlyProperty(PrivatePropertyNames.PreProcessorNameMapper, new NameMapper(), out this.preProcessorNameMapper);
			CreateProperty(PrivatePropertyNames.PreprocessorParts, out this.preprocessorParts, (ImmutableList<PreprocessedPart>)null);
			CreateReadOnlyProperty(PrivatePropertyNames.UndefinedVariableText, undefinedVariableText, out this.undefinedVariableText);
			InitEventRelays();
		}
		/// <summary>
		/// One static declarer serves all instances; for any node it yields a trigger on that
		/// node's PreprocessorEntitiesUsed property.
		/// </summary>
		private static readonly StatelessDependencyDeclarer IsPreprocessorEntitiesPresentTrigger = new StatelessDependencyDeclarer(IsPreprocessorEntitiesPresentTrigger_);
		/// <summary>
		/// Constructor for deserialization purposes
		/// </summary>
		/// <param name="info">Serialization info</param>
		/// <param name="context">Serialization context</param>
		private PreprocessorNode(SerializationInfo info, StreamingContext context)
			: base(info, context) {
			DeserializeProperty(info, context, PropertyNames.Expression, out expression);
			DeserializeProperty(info, context, PropertyNames.PreProcessedExpression, out preProcessedExpression);
			DeserializeProperty(info, context, PrivatePropertyNames.PreprocessorEntitiesUsed, out preprocessorEntitiesUsed);
			// A fragment does not restore the persisted mapper; it starts with a fresh, empty one.
			if (context.IsFragmentSerialization()) {
				CreateReadOnlyProperty(PrivatePropertyNames.PreProcessorNameMapper, new NameMapper(), out preProcessorNameMapper);
			} else {
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.PreProcessorNameMapper, out preProcessorNameMapper);
			}
			// Documents persisted before 12.0 have no stored placeholder, so they get the same
			// default as the one-argument constructor.
			if (GetPersistedVersion(info, context, typeof(PreprocessorNode)).IsLessThan(12, 0)) {
				CreateReadOnlyProperty(PrivatePropertyNames.UndefinedVariableText, "???undefined???", out undefinedVariableText);
			} else {
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.UndefinedVariableText, out undefinedVariableText);
			}
			DeserializeProperty(info, context, PrivatePropertyNames.PreprocessorParts, out preprocessorParts);
			InitEventRelays();
		}

		/// <summary>
		/// Set the expression
		/// </summary>
		/// <param name="expression">The expression</param>
		public void SetExpression(string expression) {
			// Clearing before recomputing makes sure references left over from the old text don't
			// survive into the rebuilt mapper.
			InternalTransaction(new Executor(() => {
				this.expression.Value = expression;
				preProcessorNameMapper.Clear();
				UpdatePreprocessorNameMapperAndExpression();
			}));
		}

		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks) {
			base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
			// Null is used here as the signal that nothing was ever computed, because an empty
			// expression stores string.Empty, not null.
			if (preProcessedExpression.Value == null) {
				preProcessorNameMapper.Clear();
				UpdatePreprocessorNameMapperAndExpression();
			}
		}

		/// <summary>
		/// Updates the preprocess expression if it has changed.
		/// </summary>
		internal void UpdatePreprocessIfChanged()
		{
			// Unlike SetExpression, this path does not clear the mapper first, so Build runs on
			// the existing entries.
			if (HasPreProcessExpressionChanged())
			{
				UpdatePreprocessorNameMapperAndExpression();
			}
		}

		private static Trigger IsPreprocessorEntitiesPresentTrigger_(DocumentNode node) {
			return Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.PreprocessorEntitiesUsed);
		}

		private void PreprocessorInputDataPropertyChanged(DocumentNode changednode, PropertyName propertyname) {
			// While the mapper is broken, value changes are ignored and the last preprocessed text
			// is kept.
			if (preProcessorNameMapper.IsBroken) {
				return;
			}
			UpdatePreprocessorNameMapperAndExpression();
		}

		private void PreprocessorInputNamesChanged(DocumentNode changednode, PropertyName propertyname) {
			// Each part prints itself through the mapper, so renamed references come out under
			// their new names; SetExpression then rebuilds everything from that text.
			if (preprocessorParts.Value != null) {
				StringBuilder resultStringBuilder = new StringBuilder();
				foreach (PreprocessedPart part in preprocessorParts.Value) {
					part.PrettyPrint(resultStringBuilder, preProcessorNameMapper);
				}
				string newExpression = resultStringBuilder.ToString();
				SetExpression(newExpression);
			}
		}

		private bool HasPreProcessExpressionChanged()
		{
			// An empty or null expression never counts as changed, so this path leaves it
			// unnormalized.
			if (string.IsNullOrEmpty(expression.Value))
			{
				return false;
			}

			using (Preprocessor p = new Preprocessor(expression.Value, PreprocessorContext.From(this, undefinedVariableText)))
			{
				string resultString = p.Preprocess();
				// With nothing stored, any non-null result from the preprocessor counts as a
				// change.
				if (preProcessedExpression.Value == null)
				{
					//We don't have a preprocessed expression, since the expression was created in an old version.
					return resultString != null;
				}
				// Ordinal comparison, so a difference only in letter case still triggers an
				// update.
				return !preProcessedExpression.Value.Equals(resultString, StringComparison.Ordinal);
			}
		}

		private void UpdatePreprocessorNameMapperAndExpression() {

			// Null is normalized to string.Empty, and all derived state is reset: the flag becomes
			// false and the parts become null.
			if (string.IsNullOrEmpty(expression.Value)) {
				expression.Value = string.Empty;
				preProcessorNameMapper.Clear();
				preProcessedExpression.Value = string.Empty;
				preprocessorEntitiesUsed.Value = false;
				preprocessorParts.Value = null;
				return;
			}

			// The Preprocessor is disposed once its results have been copied into the properties.
			using (Preprocessor p = new Preprocessor(expression.Value, PreprocessorContext.From(this, undefinedVariableText))) {
				preProcessedExpression.Value = p.Preprocess();
				// True if either variables or functions are used; either one is enough.
				bool preprocessorEntitesUsed = (p.IsPreprocessorVariablesUsed() || p.IsPreprocessorFunctionsUsed());
				preprocessorEntitiesUsed.Value = preprocessorEntitesUsed;
				// Stored even when no entities were used, so PreprocessorInputNamesChanged can
				// reprint the text later.
				preprocessorParts.Value = p.UsedPreprocessorVariables.ExpressionParts;
				// The mapper is built only when entities are used and a DataManager service
				// exists; otherwise it keeps whatever entries it already had.
				if (preprocessorEntitesUsed && (Context.GetService<DataManager>() != null)) {
					preProcessorNameMapper.Build(p.UsedPreprocessorVariables);
				}
			}
		}

		#region DocumentNode

		void InitEventRelays() {
			base.CreateEventRelay(PropertyNames.IsPreprocessorEntitiesPresent, IsPreprocessorEntitiesPresentTrigger);
		}

		protected override void OnConfigure() {
			base.OnConfigure();

			// Since MapperReference's may have been added to the PreprocessorNameMapper, we must regenerate them.
			preProcessorNameMapper.Clear();
			UpdatePreprocessorNameMapperAndExpression();
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);

			// Undoable properties are written under their own names, and read-only values under
			// explicit keys; these must match the keys the deserialization constructor reads.
			SerializeProperty(info, context, expression);
			SerializeProperty(info, context, preProcessedExpression);
			SerializeProperty(info, context, preprocessorEntitiesUsed);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.PreProcessorNameMapper, preProcessorNameMapper);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.UndefinedVariableText, undefinedVariableText);
			SerializeProperty(info, context, preprocessorParts);
		}

		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager) {
			base.DeclareInternalEventHandlers(eventManager);

			// Both handlers watch the mapper's subtree. A change to any MapperReference's Values
			// reruns preprocessing, while a change to its Name rewrites the expression text.
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, PreprocessorInputDataPropertyChanged,
				Trigger.CreateSubTreeTrigger(
					preProcessorNameMapper, typeof(MapperReference), MapperReference.PropertyNames.Values));

			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, PreprocessorInputNamesChanged,
				Trigger.CreateSubTreeTrigger(
					preProcessorNameMapper, typeof(MapperReference), MapperReference.PropertyNames.Name));
		}
		#endregion
	}
}
