/*
 * A conditional color rule whose condition is always a StringRuleCondition when built by the three
 * typed constructors. Its public properties read and write straight through that condition. Every
 * constructor calls InitEventRelays after base construction, linking each rule property name to a
 * trigger on the matching condition property, so condition changes are tracked under the rule's
 * own names. The rule also turns itself into a HighlightRule and a single legend entry.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Configuration.ColorBy;
using Elteno.Dxp.Data.LibraryXmlSerialization;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;

namespace Elteno.Dxp.Application.Visuals;

/// <summary>
/// Represents a string comparison rule for conditional coloring (white-box).
/// </summary>
[Serializable]
[ApiVersion("3.1.0")]
[PersistenceVersion(9, 0)]
public sealed class StringColorRule : ConditionalColorRule
{
    #region Trigger Declarations

    /// <summary>
    /// Static declarers that map a rule node to a trigger on its condition; they are shared by all
    /// instances and wired in InitEventRelays.
    /// </summary>
    private static readonly StatelessDependencyDeclarer ComparisonOperatorTrigger = ComparisonOperatorTrigger_;

    private static readonly StatelessDependencyDeclarer StringValueTrigger = StringValueTrigger_;

    private static readonly StatelessDependencyDeclarer StringValueManualDisplayNameTrigger =
        StringValueManualDisplayNameTrigger_;

    /// <summary>
    /// Property names for the <c>StringColorRule</c>.
    /// </summary>
    [ApiVersion("3.1.0")]
    public abstract class PropertyNames : ConditionalColorRule.PropertyNames
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyNames"/> class.
        /// </summary>
        protected PropertyNames()
        {
        }

        /// <summary>
        /// The property name for the <c>ComparisonOperator</c> property.
        /// </summary>
        [ApiVersion("3.1.0")]
        public static readonly PropertyName ComparisonOperator =
            DocumentNode.PropertyNames.CreatePropertyName(nameof(Visuals.StringColorRule.ComparisonOperator));

        /// <summary>
        /// The property name for the <c>StringValue</c> property.
        /// </summary>
        [ApiVersion("3.1.0")]
        public static readonly PropertyName StringValue =
            DocumentNode.PropertyNames.CreatePropertyName(nameof(Visuals.StringColorRule.StringValue));

        /// <summary>
        /// The property name for the <c>StringValueManualDisplayName</c> property.
        /// </summary>
        [ApiVersion("3.1.0")]
        public static readonly PropertyName StringValueManualDisplayName =
            DocumentNode.PropertyNames.CreatePropertyName(nameof(Visuals.StringColorRule.StringValueManualDisplayName));
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Accepts any RuleCondition. If it is not a StringRuleCondition, StringRuleCondition returns
    /// null and the typed properties cannot be reached.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal StringColorRule(RuleCondition ruleCondition, Color color)
        : base(color, ruleCondition)
    {
        InitEventRelays();
    }

    [DoNotUseOutsideAssembly]
    internal StringColorRule(StringComparisonOperator comparisonOperator, ConditionValue value, Color color)
        : base(color, new StringRuleCondition(comparisonOperator, value))
    {
        InitEventRelays();
    }

    /// <summary>
    /// The base part and the string condition are both read from the same library XML node.
    /// </summary>
    internal StringColorRule(LibraryXmlDeserializationNode node)
        : base(node, new StringRuleCondition(node))
    {
        InitEventRelays();
    }

    /// <summary>
    /// Serialization constructor: the base class restores its state from the info, after which the
    /// relays are attached the same way as in the other constructors.
    /// </summary>
    private StringColorRule(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
        InitEventRelays();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the string comparison operator for this rule.
    /// </summary>
    public StringComparisonOperator ComparisonOperator
    {
        // Setting the condition's operator directly or through this property has the same effect,
        // because the value lives only on the condition.
        [ApiVersion("3.1.0")]
        get
        {
            return StringRuleCondition.ComparisonOperator;
        }

        [ApiVersion("3.1.0")]
        set
        {
            StringRuleCondition.ComparisonOperator = value;
        }
    }

    /// <summary>
    /// Gets or sets the <c>ConditionValue</c> for the rule.
    /// </summary>
    public ConditionValue StringValue
    {
        // The value is stored on the condition, so the StringValue trigger watches the condition
        // rather than this rule.
        [ApiVersion("3.1.0")]
        get
        {
            return StringRuleCondition.StringValue;
        }

        [ApiVersion("3.1.0")]
        set
        {
            StringRuleCondition.StringValue = value;
        }
    }

    /// <summary>
    /// Gets or sets the display name of the <c>StringValue</c> property.
    /// </summary>
    public string StringValueManualDisplayName
    {
        // Stored on the condition next to StringValue; this rule holds no copy of its own.
        [ApiVersion("3.1.0")]
        get
        {
            return StringRuleCondition.StringValueManualDisplayName;
        }

        [ApiVersion("3.1.0")]
        set
        {
            StringRuleCondition.StringValueManualDisplayName = value;
        }
    }

    /// <summary>
    /// Uses an "as" cast, so a condition of another type yields null instead of throwing here.
    /// </summary>
    internal StringRuleCondition StringRuleCondition
    {
        get { return RuleCondition as StringRuleCondition; }
    }

    #endregion

    #region Methods

    /// <inheritdoc />
    protected override string LibraryXmlTypeName
    {
        // Type name written to and matched in library XML for this rule.
        get { return "StringColorRule"; }
    }

    /// <inheritdoc />
    internal override RuleCondition DeserializeRuleConditionFromBefore40(SerializationInfo info,
        StreamingContext context)
    {
        // Rebuilds the condition from serialization info for data in the format this override
        // covers.
        return new StringRuleCondition(info, context);
    }

    internal override HighlightRule GetRule()
    {
        // The highlight rule carries the rule's display name and starts from the condition's
        // ValueKeeper.
        return new HighlightRule
        {
            DisplayName = DisplayName,
            StartValue = StringRuleCondition.ValueKeeper
        };
    }

    internal override IEnumerable<ColorLegendEntry> GetLegendColors(RuleResultKey key, bool displayActualValue,
        int ruleIndex, bool includeUnused)
    {
        // When unused entries are included, a null key is passed to GetDisplayName instead of the
        // given one.
        RuleResultKey newKey = includeUnused ? null : key;
        // Exactly one legend entry per rule, in the rule's color, tagged with the node id, an
        // empty Guid and the given index.
        yield return new ColorLegendEntry(DocumentNodeId, Guid.Empty, null, GetDisplayName(newKey), Color, ruleIndex,
            false, false, true);
    }

    private static Trigger ComparisonOperatorTrigger_(DocumentNode node)
    {
        // The cast assumes the node is a StringColorRule; the trigger fires on the condition's
        // ComparisonOperator property, not on the rule's.
        return Trigger.CreatePropertyTrigger(
            ((StringColorRule)node).RuleCondition,
            StringRuleCondition.PropertyNames.ComparisonOperator);
    }

    private static Trigger StringValueTrigger_(DocumentNode node)
    {
        // Watches StringValue on the condition object, which is where the rule's StringValue
        // property stores it.
        return Trigger.CreatePropertyTrigger(
            ((StringColorRule)node).RuleCondition,
            StringRuleCondition.PropertyNames.StringValue);
    }

    private static Trigger StringValueManualDisplayNameTrigger_(DocumentNode node)
    {
        // Watches the manual display name on the condition, matching where the rule's property
        // writes it.
        return Trigger.CreatePropertyTrigger(
            ((StringColorRule)node).RuleCondition,
            StringRuleCondition.PropertyNames.StringValueManualDisplayName);
    }

    private void InitEventRelays()
    {
        // Each rule property name is paired with the trigger for the condition property of the
        // same name, so the three relays must stay matched one-to-one.
        CreateEventRelay(PropertyNames.ComparisonOperator, ComparisonOperatorTrigger);
        CreateEventRelay(PropertyNames.StringValue, StringValueTrigger);
        CreateEventRelay(PropertyNames.StringValueManualDisplayName, StringValueManualDisplayNameTrigger);
    }

    #endregion
}
