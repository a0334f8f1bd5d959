using System;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Runtime.Serialization;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Miniatures {
	/// <summary>
	/// A representation of an IconRule.
	/// <para>
	/// A rule is a set of conditions that determines how the colors are painted in a visualization. The <see cref="IconRule.RuleCondition"/> 
	/// property defines what the next rule should match. Notice that this property is read only. To change
	/// the condition you have to remove the rule and add a new one.
	/// </para>
	/// </summary>
	[PersistenceVersion(9, 0)]
	[SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
	[Serializable]
	[ApiVersion("4.0.0")]
	public sealed class IconRule : DocumentNode, IRule {

		#region Deserialization constructor
#pragma warning disable 1570
		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		/// <param name="info">The serialization information.</param>
		/// <param name="context">The streaming context.</param>
		[Protected]
		internal IconRule(SerializationInfo info, StreamingContext context) : base(info, context) {
			// Each property is read back under the same name it was written with in GetObjectData.
			// A rename here or there stops older saved documents from loading these values.
			DeserializeProperty(info, context, PropertyNames.Color, out color);
			DeserializeProperty(info, context, PropertyNames.Shape, out shape);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.RuleCondition, out ruleCondition);
			DeserializeProperty(info, context, PropertyNames.ManualDisplayName, out manualDisplayName);
		}
#pragma warning restore 1570
		#endregion
		#region Constructor
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="ruleCondition"></param>
		/// <param name="color">The appearance- and rule color.</param>
		/// <param name="shape">The appearance- and rule shape.</param>
		/// <param name="displayName"></param>
		[Protected]
		internal IconRule(RuleCondition ruleCondition, Color color, MarkerShape shape, string displayName = null) {
			// Color and shape are undoable properties, so later edits go through the document's
			// undo history. The triggers in CreateAppearanceSubTreeTrigger listen on these two
			// names.
			CreateProperty(PropertyNames.Color, out this.color, color);
			CreateProperty(PropertyNames.Shape, out this.shape, shape);
			// The condition is created read-only and no setter exists. Changing what a rule
			// matches means removing it and adding a new rule.
			CreateReadOnlyProperty(PrivatePropertyNames.RuleCondition, ruleCondition, out this.ruleCondition);
			// A null display name is kept as null. DisplayName then falls back to the name the
			// condition supplies.
			CreateProperty(PropertyNames.ManualDisplayName, out manualDisplayName, displayName);
		}
		#endregion

		#region Property Names
		/// <summary>
		/// The names of all properties in the IconRule class.
		/// </summary>
		[ApiVersion("4.0.0")]
		new public abstract class PropertyNames : DocumentNode.PropertyNames {
			/// <summary>
			/// Avoid creating subclasses.
			/// </summary>
			protected PropertyNames() {
			}
			/// <summary>
			/// The name of the <see cref="Color"/> property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName Color = CreatePropertyName("Color");
			/// <summary>
			/// The name of the <see cref="ManualDisplayName"/> property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName ManualDisplayName = CreatePropertyName("ManualDisplayName");
			/// <summary>
			/// The name of the <see cref="Shape"/> property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName Shape = CreatePropertyName("Shape");
		}

		/// <summary>
		/// Another list of all of the names of the node's properties. The names below are never exposed if there is a public property which can get/set
		/// the underlying value.
		/// </summary>
		abstract class PrivatePropertyNames : DocumentNode.PropertyNames {
			protected PrivatePropertyNames() {
			}
			public static readonly PropertyName RuleCondition = CreatePropertyName("RuleCondition");
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the color of the markers that match this rule.
		/// </summary>
		public Color Color {
			[ApiVersion("4.0.0")]
			get { return color.Value; }
			[ApiVersion("4.0.0")]
			set { color.Value = value; }
		}

		/// <summary>
		/// The name shown in the icon legend. The value is NULL if the default display name should be used.
		/// </summary> 
		public string ManualDisplayName {
			[ApiVersion("4.0.0")]
			get { return manualDisplayName.Value; }
			[ApiVersion("4.0.0")]
			set { manualDisplayName.Value = value; }
		}

		/// <summary>
		/// Gets the condition that data points must satisfy to match this rule.
		/// </summary>
		public RuleCondition RuleCondition
		{
			[ApiVersion("4.0.0")]
			get { return ruleCondition; }
		}

		/// <summary>
		/// Gets or sets the shape used when painting markers that match this rule.
		/// </summary>
		public MarkerShape Shape
		{
			[ApiVersion("4.0.0")]
			get { return shape.Value; }
			[ApiVersion("4.0.0")]
			set { shape.Value = value; }
		}
		RuleColumn IRule.RuleColumn {
			// An icon rule has no rule column, so callers of the interface must not ask for one.
			// They get an InvalidOperationException if they do.
			get { throw new InvalidOperationException("No RuleColumn in a IconRule"); }
		}
		ColorRuleType IRule.RuleType {
			// The rule type comes from the owning rule collection through the context. It only
			// resolves while the rule sits inside a collection that offers IRuleCollection.
			get { return Context.GetService<IRuleCollection>().RuleType; }
		}
		bool IRule.EvaluatePerTrellis {
			// Per-trellis evaluation is read from the nearest Coloring ancestor. This assumes the
			// rule is attached beneath one.
			get { return Context.GetAncestor<Coloring>().EvaluatePerTrellis; }
		}
		/// <summary>
		/// Icon rules are always enabled. The setter ignores the value, so disabling through the
		/// interface has no effect.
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

		internal string DisplayName {
			get {
				// A manual name takes priority whenever it is set, including an empty string. Only
				// null falls through to the condition's generated name.
				if (ManualDisplayName != null) return ManualDisplayName;
				return ruleCondition.GetDisplayName(null, ManualDisplayName);
			}
		}

		string IRule.DisplayName {
			get { return DisplayName; }
		}
		/// <summary>
		/// Font style is not part of an icon rule. Both the getter and the setter throw
		/// InvalidOperationException.
		/// </summary>
		Elteno.Dxp.Drawing.Enums.SfFontStyle IRule.FontStyle {
			get { throw new InvalidOperationException("No font style in an IconRule"); }
			set { throw new InvalidOperationException("No font style in an IconRule"); }
		}
		MarkerShape IRule.Shape {
			get { return Shape; }
			set { Shape = value;}
		}

		bool IRule.ShowResetToolStrip {
			get {
				return false;
			}
		}

		void IRule.Reset() {
			// No reset for IconRules
		}

		#endregion

		#region static methods
		/// <summary>
		/// Appearance changes cover only color and shape on any IconRule below the ancestor, plus
		/// whatever the condition reports. Display name changes are not part of this trigger.
		/// </summary>
		internal static Trigger CreateAppearanceSubTreeTrigger(DocumentNode ancestor) {
			return Trigger.CreateCompositeTrigger(new[]{
				Trigger.CreateSubTreeTrigger(ancestor, typeof(IconRule), new[]{PropertyNames.Color, PropertyNames.Shape}),
				RuleCondition.CreateAppearanceSubTreeTrigger(ancestor)
			});
		}

		/// <summary>
		/// Recalculation depends only on the condition. Color and shape edits redraw without
		/// recalculating.
		/// </summary>
		internal static Trigger CreateCalculationSubTreeTrigger(DocumentNode ancestor) {
			return RuleCondition.CreateCalculationSubTreeTrigger(ancestor);
		}

		#endregion

		#region RDA methods

		internal void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder, RuleDefinitionContext context, CxxSession session) {
			// The rule definition is keyed by this node's DocumentNodeId. GetResult looks the
			// result up by the same id.
			ruleCondition.ConfigureRuleDefinitions(configurationBuilder, context, DocumentNodeId, null, null, null, false);
		}

		/// <summary>
		/// The result is null when no PlotDataModel service is reachable from the context, for
		/// example before the rule is attached.
		/// </summary>
		internal RuleResult GetResult() {
			var plotModel = Context.GetService<PlotDataModel>();
			return (plotModel != null) ? plotModel.GetRuleResult(DocumentNodeId) : null;
		}
		#endregion

		/// <summary>
		/// This is called to store all properties and fields during serialization. This method must be overridden if 
		/// any subclass implements any new properties or fields which must be serialized. This is the counterpart of 
		/// <see cref="DocumentNode(SerializationInfo, StreamingContext)"/>.
		/// </summary>
		/// <param name="info">The serialization information.</param>
		/// <param name="context">The streaming context.</param>
		protected sealed override void GetObjectData(SerializationInfo info, StreamingContext context) {
			// The write order mirrors the deserialization constructor. Property names, not
			// positions, are what tie the two together.
			base.GetObjectData(info, context);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.RuleCondition, ruleCondition);
			SerializeProperty(info, context, color);
			SerializeProperty(info, context, shape);
			SerializeProperty(info, context, manualDisplayName);
		}

		protected override object GetService(Type serviceType) {
			// Answers IRule requests with this node. Nodes below it can then find their rule
			// through the context.
			if (serviceType.Equals(typeof(IRule))) {
				return this;
			}
			return base.GetService(serviceType);
		}


		readonly UndoableProperty<Color> color;
		readonly UndoableProperty<string> manualDisplayName;
		readonly RuleCondition ruleCondition;
		readonly UndoableProperty<MarkerShape> shape;
	}
}
