/*
 * Defines an abstract color rule that pairs a color with a read-only rule condition, so the color
 * applies when the condition holds. Subclasses supply two things: the highlight rule through
 * GetRule, and the reading of the condition from serialized data of 3.x or earlier. Display names,
 * rule definition configuration, referenced columns, calculation triggers and part of the library
 * XML output are handed on to the condition, while this class adds the color. Three constructors
 * build it from library XML, from serialization info, or directly from a color and a condition.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Configuration.ColorBy;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.LibraryXmlSerialization;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	/// <summary>
	/// Represents a Color rule with a color "If" a Condition is fulfilled.
	/// For example: Highlight in black ("color") markers with values above ("condition") 10
	/// </summary>
	[Serializable]
	[ApiVersion("4.0.0")]
	[PersistenceVersion(9, 0)]
	public abstract class ConditionalColorRule : ColorRule, IHighlightRule
	{
		#region Property names
		/// <summary>
		/// Defines the property names used for XML serialization.
		/// </summary>
		[ApiVersion("4.0.0")]
		public new abstract class PropertyNames : ColorRule.PropertyNames
		{
			/// <summary>
			/// Gets the Color of this ConditionalColorRule.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName Color = CreatePropertyName("Color");

			// No public constructor.
			protected PropertyNames()
			{
			}
		}
		#endregion

		/// <summary>
		/// Names the condition property; because this class is private, that name is not reachable
		/// through the public PropertyNames class.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName RuleCondition = CreatePropertyName("RuleCondition");

			protected PrivatePropertyNames() { }
		}
		
		private readonly UndoableProperty<Color> color;
		/// <summary>
		/// Created as a read-only property, so the condition object cannot be replaced after
		/// construction.
		/// </summary>
		private readonly RuleCondition ruleCondition;

		/// <summary>
		/// Called only by the serialization constructor when no persisted version exists for this
		/// type, so subclasses must read the old condition layout from info themselves.
		/// </summary>
		internal abstract RuleCondition DeserializeRuleConditionFromBefore40(SerializationInfo info, StreamingContext context);

		internal abstract HighlightRule GetRule();

		[Protected]
		internal ConditionalColorRule(LibraryXmlDeserializationNode node, RuleCondition ruleCondition)
			:base(node)
		{
			// Reads the "Color" element, the same key SerializeToLibraryXml writes.
			CreateProperty(PropertyNames.Color, out color, node.DeserializeColor("Color"));
			CreateReadOnlyProperty(PrivatePropertyNames.RuleCondition, ruleCondition, out this.ruleCondition);
		}

		[Protected]
		internal ConditionalColorRule(SerializationInfo info, StreamingContext context)
			:base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Color, out color);
			// A null persisted version means the data predates versioning for this type, so the
			// condition is rebuilt by the subclass instead of read as a stored property.
			if (GetPersistedVersion(info, context, typeof(ConditionalColorRule)) == null)
			{
				// We're deserializing the object from 3.x or earlier.
				CreateReadOnlyProperty(PrivatePropertyNames.RuleCondition, DeserializeRuleConditionFromBefore40(info, context), out ruleCondition);
				RuleCondition.SetNewDocumentNodeId();
			}
			else
			{
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.RuleCondition, out ruleCondition); 
			}
		}

		[Protected]
		internal ConditionalColorRule(Color color, RuleCondition ruleCondition)
		{
			CreateProperty(PropertyNames.Color, out this.color, color);
			CreateReadOnlyProperty(PrivatePropertyNames.RuleCondition, ruleCondition, out this.ruleCondition);
		}

		#region Public

		/// <summary>
		/// Gets or sets the Color to be applied if this rule is evaluated to true.
		/// </summary>
		public Color Color
		{
			[ApiVersion("4.0.0")]
			get { return this.color.Value; }
			[ApiVersion("4.0.0")]
			set { this.color.Value = value; }
		}

		#endregion

		internal RuleCondition RuleCondition
		{
			get { return ruleCondition; }
		}

		#region Internal

		/// <summary>
		/// Fires when the color of any conditional rule under the ancestor changes, or when the
		/// condition's own appearance trigger fires.
		/// </summary>
		internal static Trigger CreateAppearanceSubTreeTrigger(DocumentNode ancestor)
		{
			return Trigger.CreateCompositeTrigger(
					Trigger.CreateSubTreeTrigger(ancestor, typeof(ConditionalColorRule), PropertyNames.Color),
					RuleCondition.CreateAppearanceSubTreeTrigger(ancestor)
			);
		}

		/// <summary>
		/// The color plays no part here; only the condition affects calculation.
		/// </summary>
		internal static Trigger CreateCalculationSubTreeTrigger(DocumentNode ancestor)
		{
			return RuleCondition.CreateCalculationSubTreeTrigger(ancestor);
		}

		[Protected]
		internal sealed override void SerializeToLibraryXml(LibraryXmlSerializationElement nodeToSerializeTo)
		{
			// Writes the manual name, then the color, then the condition's own fields into the
			// same element.
			nodeToSerializeTo.Add("ManualDisplayName", ManualDisplayName);
			nodeToSerializeTo.Add("Color", Color);
			this.RuleCondition.SerializeToLibraryXml(nodeToSerializeTo);
		}

		internal sealed override string GetDisplayName(RuleResultKey ruleResultKey)
		{
			return RuleCondition.GetDisplayName(ruleResultKey, ManualDisplayName);
		}

		internal sealed override void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder, RuleDefinitionContext context, ColorAxis colorAxis)
		{
			// Passes this rule's Id and the color axis; the trailing null, null and false are the
			// same for every conditional color rule.
			RuleCondition.ConfigureRuleDefinitions(configurationBuilder, context, Id, colorAxis, null, null, false);
		}

		internal sealed override ColorRule Copy()
		{
			return DuplicateSubtree<ConditionalColorRule>();
		}

		internal sealed override IEnumerable<QualifiedName> GetReferencedColumnNames()
		{
			return this.ruleCondition.GetReferencedColumnNames();
		}

		#endregion

		/// <inheritdoc />
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, this.color);
			// The condition goes under the private name, which is what the versioned branch of the
			// serialization constructor reads back.
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.RuleCondition, this.ruleCondition);
		}

		#region IHighlightRule

		/// <summary>
		/// Explicit interface member that forwards to the internal abstract GetRule, so subclasses
		/// implement it only once.
		/// </summary>
		HighlightRule IHighlightRule.GetRule()
		{
			return GetRule();
		}

		#endregion


	}
}
