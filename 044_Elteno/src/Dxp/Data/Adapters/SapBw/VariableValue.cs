/*
 * Represents the value chosen for a SAP BW variable and converts it between prompt values, named
 * values, MDX text and XML. VariableValueInput pairs a value with a manual-input flag that travels
 * as a named-value attribute. VariableValue is the abstract base: FromPromptValues picks the
 * concrete subclass from the variable's selection type. ToPromptValues and ToNamedValues turn a
 * value back into prompt form, and Deserialize reads older XML by probing attributes and child
 * elements.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.SapBw.Mdx.Environment;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
    /// <summary>
    /// Holds a variable value input.
    /// </summary>
    internal sealed class VariableValueInput
    {
        [Obsolete("As of 7.7 ManualInput is only used for reading old analyses.")]
        private const string ManualInputLocalName = "ManualInput";

        /// <summary>
        /// The manual-input flag travels in NamedValues under this attribute key. FromNamedValues
        /// reads it and ToNamedValues writes it.
        /// </summary>
        private const string IsManualInputAttributeKey = "Elteno.ManualInput";

        public VariableValueInput(bool manualInput, VariableValue value)
        {
            ManualInput = manualInput;
            Value = value;
        }
        public VariableValue Value { get; private set; }

        public bool ManualInput { get; private set; }

        /// <summary>
        /// A missing attribute means the value is not manual input. A present one goes through
        /// bool.Parse, which accepts "True" or "False" in any letter case and throws on other text.
        /// </summary>
        public static VariableValueInput FromNamedValues(VariableDefinition metadata, NamedValues namedValues)
        {
            string attributeValue;
            bool isManualInput = false;
            if (namedValues.Attributes.TryGetValue(IsManualInputAttributeKey, out attributeValue))
                isManualInput = bool.Parse(attributeValue);

            return new VariableValueInput(isManualInput, VariableValue.FromPromptValues(metadata, namedValues.Values));
        }

        [Obsolete("As of 7.7 VariableValue is serialized instead of VariableValueInput. This method is only used to read old analyses.")]
        internal static VariableValueInput Deserialize(XmlElement xmlElement)
        {
            VariableValue value = VariableValue.Deserialize(xmlElement);
            if (value == null)
                return null;

            // Compared ordinally with bool.TrueString, so only the exact text "True" sets the
            // flag; "true" or a missing attribute gives false. A value that cannot be read has
            // already returned null before this point.
            return new VariableValueInput(xmlElement.GetAttribute(ManualInputLocalName).Equals(bool.TrueString, StringComparison.Ordinal), value);
        }

        /// <summary>
        /// Writes the flag with invariant formatting, so FromNamedValues can read it back through
        /// bool.Parse.
        /// </summary>
        internal NamedValues ToNamedValues(SapBwVariableMetadata metadata)
        {
            var attributes = new Dictionary<string, string>();
            attributes[IsManualInputAttributeKey] = this.ManualInput.ToString(CultureInfo.InvariantCulture);

            return Value.ToNamedValues(metadata, attributes);
        }
    }

	/// <summary>
	/// Base class for variable values.
	/// </summary>
    internal abstract class VariableValue
    {
        /// <summary>
        /// First segment of the composed MDX variable value definition.
        /// </summary>
        public string FirstIdentifier
        {
            // Null when Identifiers is empty.
            get { return Identifiers.FirstOrDefault(); }
        }

        /// <summary>
        /// Path of the variable value. Used for details in the prompt user interface.
        /// </summary>
        public virtual IEnumerable<string> Path
        {
            get
            {
                return Enumerable.Empty<string>();
            }
        }
        /// <summary>
        /// Holds one entry mapping FirstIdentifier to Caption. The property is virtual, so
        /// subclasses can supply more.
        /// </summary>
        internal virtual IDictionary<string, string> Captions
        {
            get
            {
                return new Dictionary<string, string> { { FirstIdentifier, Caption } };
            }
        }
        /// <summary>
        /// Composes the MDX definition of the variable value using the INCLUDING keyword.
        /// </summary>
        /// <param name="variable">Metadata of the variable on server.</param>
        internal virtual string ComposeVariableMdx(SapBwVariableMetadata variable)
        {
            // Example: a variable with unique identifier [V] and first identifier [D].[X] yields
            // "[V] INCLUDING [D].[X]".
            return string.Format(CultureInfo.InvariantCulture, "{0} INCLUDING {1}", variable.UniqueIdentifier, FirstIdentifier);
        }

        /// <summary>
        /// values must hold as many entries as the chosen case reads: one for single values, two
        /// for an interval with more than one entry. Non-double values are cast to string, so an
        /// object of another type throws InvalidCastException.
        /// </summary>
        public static VariableValue FromPromptValues(VariableDefinition metadata, IReadOnlyList<PromptValue> values)
        {
            switch (metadata.VariableSelectionType)
            {
                case VariableSelectionType.OneValue:
                    // Double variables convert the value with the invariant culture.
                    if (metadata.DataType == DataValueType.Double)
                        return new NumericVariableValue(Convert.ToDouble(values[0].Value, CultureInfo.InvariantCulture));
                    else
                        return new MemberVariableValue((string)values[0].Value, values[0].DisplayName, values[0].Path);

                case VariableSelectionType.Interval:
                    // A single entry is kept as a plain member value with its path. Otherwise the
                    // first two entries become the interval bounds and their paths are dropped.
                    if (values.Count == 1)
                    {
                        return new MemberVariableValue((string)values[0].Value, values[0].DisplayName, values[0].Path);
                    }
                    else
                    {
                        return
                          new IntervalMemberVariableValue(
                            new MemberVariableValue((string)values[0].Value, values[0].DisplayName, null),
                            new MemberVariableValue((string)values[1].Value, values[1].DisplayName, null));
                    }
                // Complex and multi-value selections both become one MultiMemberVariableValue
                // holding one member value per entry, in order.
                case VariableSelectionType.Complex:
                case VariableSelectionType.MultiValue:
                    return new MultiMemberVariableValue(values.Select(
                                v => new MemberVariableValue((string)v.Value, v.DisplayName, v.Path)).ToList());
                // Selection types without a mapping throw instead of returning a value.
                default:
                    throw new DataAdapterMethodException(new DataAdapterUnknownExternalError(
                        string.Format(CultureInfo.InvariantCulture, "No implemented variable for '{0}' VariableSelectionType.", metadata.VariableSelectionType)));
            }
        }

        /// <summary>
        /// Wraps each raw object as a prompt value with only Value set, then maps the list through
        /// FromPromptValues.
        /// </summary>
        public static VariableValue FromObjects(VariableDefinition metadata, IEnumerable<object> values)
        {
            return FromPromptValues(metadata, values.Select(v => new MutablePromptValue { Value = v }.AsImmutable()).ToList());
        }

        /// <summary>
        /// The base returns exactly one prompt value built from the first identifier, the caption
        /// and the path. The method is virtual, so subclasses can return more.
        /// </summary>
        public virtual IReadOnlyList<PromptValue> ToPromptValues()
        {
            var value = new MutablePromptValue { Value = FirstIdentifier, DisplayName = Caption };
            foreach(var member in Path)
            {
                value.Path.Add(member);
            }
            return new[] { value.AsImmutable() };
        }

        /// <summary>
        /// The named values take the variable's unique identifier as name and its data type as
        /// value type. Each attribute is copied over; a repeated key keeps the last value.
        /// </summary>
        internal NamedValues ToNamedValues(SapBwVariableMetadata metadata, IDictionary<string, string> attributes)
        {
            var namedValues = new MutableNamedValues { Name = metadata.UniqueIdentifier, ValueType = metadata.DataType, Values = ToPromptValues() };
            foreach (var attribute in attributes)
            {
                namedValues.Attributes[attribute.Key] = attribute.Value;
            }
            return namedValues.AsImmutable();
        }

        public abstract string Caption { get; }

        public abstract IEnumerable<string> Identifiers { get; }

        public abstract string ToString(StandardValueDisplayFormat formatter);

        /// <summary>
        /// Serializes value to xml.
        /// </summary>
        /// <param name="writer">Writer single element.</param>
        internal abstract void Serialize(XmlWriter writer);

        /// <summary>
        /// Tries four forms in order and returns the first that matches: a NumericVariableValue
        /// attribute, then a MemberVariableValue attribute, then a child
        /// IntervalMemberVariableValue element, then a child MultiMemberVariableValue element.
        /// Returns null when none is present, and VariableValueInput.Deserialize passes that null
        /// on.
        /// </summary>
        internal static VariableValue Deserialize(XmlElement xmlElement)
        {
            string valueAttribute = xmlElement.GetAttribute("NumericVariableValue");
            // A missing or whitespace-only attribute falls through to the next form.
            if (!string.IsNullOrWhiteSpace(valueAttribute))
            {
                // XmlConvert reads the number in XML's culture-independent format.
                return new NumericVariableValue(XmlConvert.ToDouble(valueAttribute));
            }

            valueAttribute = xmlElement.GetAttribute("MemberVariableValue");
            if (!string.IsNullOrWhiteSpace(valueAttribute))
            {
                return new MemberVariableValue(xmlElement);
            }

            var nestedElement = xmlElement.SelectSingleNode("IntervalMemberVariableValue") as XmlElement;
            if (nestedElement != null)
            {
                return new IntervalMemberVariableValue(nestedElement);
            }

            nestedElement = xmlElement.SelectSingleNode("MultiMemberVariableValue") as XmlElement;
            if (nestedElement != null)
            {
                return new MultiMemberVariableValue(nestedElement);
            }

            return null;
        }
    }
}
