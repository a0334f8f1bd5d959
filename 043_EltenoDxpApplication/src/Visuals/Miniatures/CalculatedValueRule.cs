using System;
using System.Drawing;
using System.Drawing.Design;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Drawing.SystemDrawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using FontStyle = System.Drawing.FontStyle;

namespace Elteno.Dxp.Application.Visuals.Miniatures {
	/// <summary>
	/// Defines a calculated value rule, which combines a <see cref="RuleCondition"/> with a color and a font style.
	/// </summary>
	[Serializable]
	[PersistenceVersion(61, 0)]
	[ApiVersion("4.0.0")]
	public sealed class CalculatedValueRule : DocumentNode, IRule {
		/// <summary>
		/// Contains the names of all properties in the <see cref="CalculatedValueRule"/> class. This is useful when
		/// handling document property changed events.
		/// </summary>
		[ApiVersion("4.0.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames {

			/// <exclude/>
			protected PropertyNames() { }

			/// <summary>
			/// The name of the <see cref="CalculatedValueRule.Color"/> property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName Color = CreatePropertyName("Color");

			/// <summary>
			/// The name of the <see cref="CalculatedValueRule.FontStyle"/> property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName FontStyle = CreatePropertyName("FontStyle");

			/// <summary>
			/// The name of the <see cref="CalculatedValueRule.ManualDisplayName"/> property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName ManualDisplayName = CreatePropertyName("ManualDisplayName");		
		}


		/// <summary>
		/// Keeps the RuleCondition property name out of the public PropertyNames, since the
		/// condition cannot be set and raises no public change events.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames {

			protected PrivatePropertyNames() { }

			/// <summary>
			/// The name of the <see cref="RuleCondition"/> property.
			/// </summary>
			public static readonly PropertyName RuleCondition = CreatePropertyName("RuleCondition");
		}
	
		#region Properties
		private readonly UndoableProperty<Color> color;
		/// <summary>
		/// Version 61.0 here matches the class PersistenceVersion; the serializer and the
		/// deserializing constructor both depend on this marker for the font style field.
		/// </summary>
		[PersistenceCompatibilitySystemEnumCopy(61, 0)]
		private readonly UndoableProperty<SfFontStyle> fontStyle;
		private readonly UndoableProperty<string> manualDisplayName;
		private readonly RuleCondition ruleCondition;
		#endregion

		#region Constructor and DeSerialization
		[Protected]
		internal CalculatedValueRule(SerializationInfo info, StreamingContext context) : base(info, context) {
			// Each property is read back under the same PropertyName it was created and serialized
			// with; renaming a PropertyNames entry breaks loading of saved documents.
			DeserializeProperty(info, context, PropertyNames.Color, out color);
			DeserializeProperty(info, context, PropertyNames.FontStyle, out fontStyle);
			// The rule condition is read-only: it is fixed at construction or load and never
			// replaced, so triggers and rule definitions can keep referring to it.
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.RuleCondition, out ruleCondition);
			DeserializeProperty(info, context, PropertyNames.ManualDisplayName, out manualDisplayName);
		}


		[Protected]
		internal CalculatedValueRule(RuleCondition ruleCondition,  Color color, SfFontStyle fontStyle) {
			CreateProperty(PropertyNames.Color, out this.color, color);
			CreateProperty(PropertyNames.FontStyle, out this.fontStyle, fontStyle);
			CreateReadOnlyProperty(PrivatePropertyNames.RuleCondition, ruleCondition, out this.ruleCondition);
			// A null manual display name means DisplayName falls back to the name derived from the
			// rule condition.
			CreateProperty(PropertyNames.ManualDisplayName, out this.manualDisplayName, null);
		}

		[Protected]
		internal CalculatedValueRule(RuleCondition ruleCondition,  Color color, SfFontStyle fontStyle, String displayName) {
			CreateProperty(PropertyNames.Color, out this.color, color);
			CreateProperty(PropertyNames.FontStyle, out this.fontStyle, fontStyle);
			CreateReadOnlyProperty(PrivatePropertyNames.RuleCondition, ruleCondition, out this.ruleCondition);
			CreateProperty(PropertyNames.ManualDisplayName, out this.manualDisplayName, displayName);
		}

		#endregion

		/// <summary>
		/// Gets or sets the color associated with this calculated value rule.
		/// </summary>
		public Color Color { 
			[ApiVersion("4.0.0")]
			get { return this.color.Value; }
			[ApiVersion("4.0.0")]
			set { this.color.Value = value;}
		}

		/// <summary>
		/// Gets or sets the font style associated with this calculated value rule.
		/// </summary>
		[Obsolete("This API will not work on Linux. Please use FontStyleFlags instead.")]
		public FontStyle FontStyle {
			[ApiVersion("4.0.0")]
			get { return this.fontStyle.Value.ToFontStyle(); }
			[ApiVersion("4.0.0")]
			set { this.fontStyle.Value = value.ToSfFontStyle(); }
		}

		/// <summary>
		/// Gets or sets the font style flags for this calculated value rule.
		/// </summary>
		public FontStyleFlags FontStyleFlags {
			[ApiVersion("12.5.0")]
			get { return DrawingStyleExtensions.ToFontStyleFlags(this.fontStyle.Value); }
			[ApiVersion("12.5.0")]
			set { this.fontStyle.Value = DrawingStyleExtensions.ToSfFontStyle(value); }
		}

		internal SfFontStyle FontStyleInternal {
			get { return this.fontStyle.Value; }
			set { this.fontStyle.Value = value; }
		}

		/// <summary>
		/// Gets or sets manual display name. The manual display name is used when a user sets the property. 
		/// Set to <c>null</c> to get the name of the rule.
		/// </summary>
		public string ManualDisplayName {
			[ApiVersion("4.0.0")]
			get { return this.manualDisplayName.Value; }
			[ApiVersion("4.0.0")]
			set { this.manualDisplayName.Value = value; }
		}

		/// <summary>
		/// Gets the rule condition associated with this calculated value rule.
		/// </summary>
		public RuleCondition RuleCondition {
			[ApiVersion("4.0.0")]
			get { return ruleCondition; }
		}

		internal string DisplayName {
			get {
				if (ManualDisplayName != null)
					return ManualDisplayName;
				// Reached only when ManualDisplayName is null, so the condition always receives
				// null here and derives the name itself.
				return ruleCondition.GetDisplayName(null, ManualDisplayName);
			}
		}

		#region IRule members
		
		/// <summary>
		/// This rule has no column of its own, so any caller that asks for one through IRule gets
		/// an exception rather than a default.
		/// </summary>
		RuleColumn IRule.RuleColumn {
			get { throw new InvalidOperationException("No RuleColumn in a CalculatedValueRule"); }
		}

		ColorRuleType IRule.RuleType {
			// The rule type comes from the enclosing rule collection, so this fails unless the
			// rule is attached under a node that provides IRuleCollection.
			get { return Context.GetService<IRuleCollection>().RuleType; }
		}

		bool IRule.EvaluatePerTrellis {
			// Requires a Coloring ancestor; a detached rule cannot answer this.
			get { return Context.GetAncestor<Coloring>().EvaluatePerTrellis; }
		}

		/// <summary>
		/// A calculated value rule is always enabled; the setter ignores any value so that IRule
		/// callers can still assign it.
		/// </summary>
		bool IRule.Enabled {
			get { return true; }
			set { }
		}

		RuleResult IRule.GetResult() {
			return GetResult();
		}

		Color IRule.Color {
			get { return Color; }
			set { Color = value; }
		}

		string IRule.DisplayName {
			get { return DisplayName; }
		}

		SfFontStyle IRule.FontStyle {
			get { return FontStyleInternal; }
			set { FontStyleInternal = value; }
		}

		/// <summary>
		/// Both accessors throw because a calculated value rule carries no marker shape.
		/// </summary>
		MarkerShape IRule.Shape {
			get { throw new InvalidOperationException("No marker shape in an CalculatedValueRule"); }
			set { throw new InvalidOperationException("No marker shape in an CalculatedValueRule"); }
		}

		bool IRule.ShowResetToolStrip {
			get { return false; }
		}

		/// <summary>
		/// There is nothing to reset, which fits ShowResetToolStrip returning false.
		/// </summary>
		void IRule.Reset() { }

		#endregion
		
		/// <summary>
		/// Appearance changes are the rule's own color and font style plus whatever the condition
		/// reports; the display name is not part of this trigger.
		/// </summary>
		internal static Elteno.Dxp.Framework.DocumentModel.Trigger CreateAppearanceSubTreeTrigger(DocumentNode ancestor) {
			return Elteno.Dxp.Framework.DocumentModel.Trigger.CreateCompositeTrigger(
				Elteno.Dxp.Framework.DocumentModel.Trigger.CreateSubTreeTrigger(ancestor, typeof(CalculatedValueRule),
						PropertyNames.Color, PropertyNames.FontStyle),
				Elteno.Dxp.Application.Visuals.RuleCondition.CreateAppearanceSubTreeTrigger(ancestor));
		}

		/// <summary>
		/// Only the condition affects calculation, so color, font style and name changes never
		/// force a recalculation.
		/// </summary>
		internal static Elteno.Dxp.Framework.DocumentModel.Trigger CreateCalculationSubTreeTrigger(DocumentNode ancestor) {
			return Elteno.Dxp.Application.Visuals.RuleCondition.CreateCalculationSubTreeTrigger(ancestor);
		}

		internal void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder, RuleDefinitionContext context, CxxSession session) {
			// The results are keyed by this node's DocumentNodeId; GetResult looks them up with
			// the same id.
			ruleCondition.ConfigureRuleDefinitions(configurationBuilder, context, DocumentNodeId, null, null, null, false);
		}

		internal RuleResult GetResult() {
			PlotDataModel plotDataModel = Context.GetService<PlotDataModel>();
			// The object cast compares references and avoids any overloaded equality operator.
			if ((object)plotDataModel != null) {
				return plotDataModel.GetRuleResult(DocumentNodeId);
			}

			// Returns null when no PlotDataModel is available, for example before the rule is
			// attached to a plot.
			return null;
		}

		#region Framework

		#region ISerializable Members

		/// <summary>
		/// Populates a <see cref="SerializationInfo"/> with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> to populate with data.</param>
		/// <param name="context">The destination for this serialization (see <see cref="StreamingContext"/>).</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {

			base.GetObjectData(info, context);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.RuleCondition, ruleCondition);
			SerializeProperty(info, context, color);
			// Font style is written through the compatibility attribute so that it matches the
			// PersistenceCompatibilitySystemEnumCopy marking on the field; writing it with plain
			// SerializeProperty would bypass that attribute.
			PersistenceCompatibilitySystemEnumCopyAttribute.SerializeProperty(info, context, this, fontStyle);
			SerializeProperty(info, context, manualDisplayName);
		}

		/// <summary>
		/// See <see cref="DocumentNode.GetService"/> for general information about this method.
		/// </summary>
		/// <remarks>
		/// In addition to the standard usage of this method, this specialization of the <b>GetService</b> method
		/// will return an <see cref="IRule"/> instance if queried.
		/// </remarks>
		protected override object GetService(Type serviceType) {
			// Makes the rule itself discoverable as an IRule through the service lookup.
			if (serviceType.Equals(typeof(IRule)))
				return this;
			return base.GetService(serviceType);
		}
		#endregion
		#endregion

	}
}
