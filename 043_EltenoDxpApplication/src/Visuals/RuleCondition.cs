using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.LibraryXmlSerialization;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// The base class of all rule condition classes.
	/// It can be aggregated by <see cref="StoredColorRule"/> class.
	/// </summary>
	[ApiVersion("4.0.0")]
	[PersistenceVersion(9, 0)]
	[Serializable]
	public abstract class RuleCondition : DocumentNode
	{
		internal abstract string GetDisplayName(RuleResultKey ruleResultKey, string manualDisplayName);

		/// <summary>
		/// Each condition adds its own rule definitions to the builder; filterOut marks the added
		/// rules as filter rules.
		/// </summary>
		internal abstract void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder, RuleDefinitionContext context, Guid id, ColorAxis colorAxis, bool? evaluatePerTrellisOverride, QualifiedTypeCheckContext typeCheckContextOverride, bool filterOut);

		internal abstract ColorRule CreateColorRule(System.Drawing.Color color);

		internal abstract IEnumerable<QualifiedName> GetReferencedColumnNames();

		/// <summary>
		/// INTERNAL: Constructor used internally by the library.
		/// </summary>
		/// <param name="node">The data node, for use by Elteno.</param>
		[Protected]
		internal RuleCondition(LibraryXmlDeserializationNode node)
		{ }

		/// <summary>
		/// INTERNAL: Deserialization constructor for inheritable serialization
		/// </summary>
		[Protected]
		internal RuleCondition(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		/// <summary>
		/// Constructor for derived classes with no parameters.
		/// </summary>
		[Protected]
		internal RuleCondition()
		{
		}

		/// <summary>
		/// INTERNAL: Creates a trigger that will cause validity checking when anything that might affect the
		/// result of that checking changes inside the subtree of the input ancestor node.
		/// </summary>
		internal static Trigger CreateAppearanceSubTreeTrigger(DocumentNode ancestor)
		{
			// The composite covers every known condition kind, so a new condition type must be
			// added here or its appearance changes will not trigger checking.
			return Trigger.CreateCompositeTrigger(RangeRuleCondition.CreateAppearanceSubTreeTrigger(ancestor), ThresholdRuleCondition.CreateAppearanceSubTreeTrigger(ancestor),
				TopBottomRuleCondition.CreateAppearanceSubTreeTrigger(ancestor), ExpressionRuleCondition.CreateAppearanceSubTreeTrigger(ancestor), StringRuleCondition.CreateAppearanceSubTreeTrigger(ancestor));
		}

		/// <summary>
		/// INTERNAL: Creates a trigger that will cause validity checking when anything that might affect the
		/// result of that checking changes inside the subtree of the input ancestor node.
		/// </summary>
		internal static Trigger CreateCalculationSubTreeTrigger(DocumentNode ancestor)
		{
			// Same set of condition kinds as the appearance trigger; both lists must be kept in
			// step.
			return Trigger.CreateCompositeTrigger(RangeRuleCondition.CreateCalculationSubTreeTrigger(ancestor), ThresholdRuleCondition.CreateCalculationSubTreeTrigger(ancestor),
				TopBottomRuleCondition.CreateCalculationSubTreeTrigger(ancestor), ExpressionRuleCondition.CreateCalculationSubTreeTrigger(ancestor), StringRuleCondition.CreateCalculationSubTreeTrigger(ancestor));
		}

		/// <summary>
		/// INTERNAL: Used for serializing this in a Elteno library XML format.
		/// </summary>
		internal virtual void SerializeToLibraryXml(LibraryXmlSerializationElement nodeToSerializeTo)
		{
		}

		/// <inheritdoc />
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		/// <summary>
		/// Defines the property names for the abstract class <see cref="RuleCondition"/>.
		/// </summary>
		[ApiVersion("4.0.0")]
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Constructor.
			/// </summary>
			protected PropertyNames()
			{
				// This class is abstract.
			}
		}
	}
}
