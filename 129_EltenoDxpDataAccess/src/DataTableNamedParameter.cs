/*
 * Describes one named parameter of a data table: its name, value type, optional external type,
 * three flags and two attribute dictionaries, all fixed at construction. Instances come from the
 * internal field constructor or from an XML element. WriteToXml writes the same attribute and
 * child element names that the XML constructor reads, so a written parameter can be read back.
 * AsMutable copies the values into a MutableDataTableNamedParameter for editing.
 * GenerateSampleValue builds a fixed placeholder SqlParameterValue that matches the value type,
 * and the two static name checks need no instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Xml;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access
{
    /// <summary>
    /// Definition for a named parameter.
    /// </summary>
    [DataAccessApi]
    [ImmutableObject(true)]
    public sealed class DataTableNamedParameter : IXmlSerializableObject, INamedObject
    {
        /// <summary>
        /// Anchored pattern of one or more dot-separated segments, each a letter followed by
        /// letters, digits or underscores. With the IgnoreCase option used below, "Region.code_2"
        /// matches, while "2x", "a..b" and "a." do not.
        /// </summary>
        private const string ParameterNameRegex = @"^[a-z]+[a-z0-9_]*(\.[a-z]+[a-z0-9_]*)*$";

        /// <summary>
        /// Shared by the XML constructor and WriteToXml, so reading and writing use the same
        /// attribute names.
        /// </summary>
        const string IsRequiredXml = "IsRequired";
        const string HasDefaultXml = "HasDefault";
        /// <summary>
        /// Writer-side element names; they must stay in step with the literal path
        /// "UserDefinedAttributes/Item" that the XML constructor reads.
        /// </summary>
        private const string UserDefinedAttributesXml = "UserDefinedAttributes";
        private const string UserDefinedAttributesItemXml = "Item";

        private readonly string name;
        private readonly DataValueType valueType;
        private readonly bool allowsMultipleValues;
        private readonly ExternalTypeInfo externalTypeInfo;
        private readonly bool isRequired;
        private readonly bool hasDefault;
        private readonly ReadOnlyAttributes attributes;
        private readonly ReadOnlyAttributes userDefinedAttributes;

        /// <summary>
        /// Stores the arguments as given. externalType may be null, which WriteToXml treats as no
        /// external type. Both dictionaries are wrapped in ReadOnlyAttributes so callers see them
        /// read-only.
        /// </summary>
        internal DataTableNamedParameter(string name, DataValueType valueType, ExternalTypeInfo externalType, bool allowsMultipleValues, bool isRequired, bool hasDefault, IDictionary<string, string> attributes, IDictionary<string, string> userDefinedAttributes)
        {
            this.name = name;
            this.valueType = valueType;
            this.allowsMultipleValues = allowsMultipleValues;
            this.externalTypeInfo = externalType;
            this.isRequired = isRequired;
            this.hasDefault = hasDefault;
            this.attributes = new ReadOnlyAttributes(attributes);
            this.userDefinedAttributes = new ReadOnlyAttributes(userDefinedAttributes);
        }

        internal DataTableNamedParameter(XmlElement element)
        {
            // A missing Name attribute falls back to the null passed here, leaving the name null.
            this.name = element.ReadAttribute("Name", null);
            string typeName = element.ReadAttribute("ValueType", null);
            // An absent or empty ValueType attribute leaves valueType unassigned.
            if (!String.IsNullOrEmpty(typeName))
                this.valueType = DataValueType.FromTypeName(typeName);
            string externalTypeName = element.ReadAttribute("ExternalType", null);
            // Without an ExternalType attribute, externalTypeInfo stays null. Precision and scale
            // are optional: a missing or non-integer value leaves each null, so
            // ExternalTypePrecision="10" with no scale gives precision 10 and scale null.
            if (externalTypeName != null)
            {
                int? precision = null;
                int? scale = null;

                int value;
                if (int.TryParse(element.ReadAttribute("ExternalTypeScale", null), out value))
                    scale = value;
                if (int.TryParse(element.ReadAttribute("ExternalTypePrecision", null), out value))
                    precision = value;
                this.externalTypeInfo = new ExternalTypeInfo(externalTypeName, precision, scale);
            }
            this.allowsMultipleValues = element.ReadAttribute("AllowsMultipleValues", false);
            // IsRequired defaults to true, while the other two flags default to false; WriteToXml
            // passes the same defaults.
            this.isRequired = element.ReadAttribute(IsRequiredXml, true);
            this.hasDefault = element.ReadAttribute(HasDefaultXml, false);
            this.attributes = new ReadOnlyAttributes(element.ReadStringDictionary("Attributes/Attribute"));
            this.userDefinedAttributes = new ReadOnlyAttributes(element.ReadStringDictionary("UserDefinedAttributes/Item"));
        }

        /// <summary>
        /// Gets the parameter name.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Gets the value type of the parameter.
        /// </summary>
        public DataValueType ValueType
        {
            get { return valueType; }
        }

        /// <summary>
        /// Returns true if multiple values are allowed.
        /// </summary>
        public bool AllowsMultipleValues
        {
            get { return allowsMultipleValues; }
        }

        /// <summary>
        /// The external type of the parameter.
        /// </summary>
        public ExternalTypeInfo ExternalType
        {
            get { return externalTypeInfo; }
        }

        /// <summary>
        /// Returns true if value required for parameter.
        /// </summary>
        public bool IsRequired
        {
            get { return this.isRequired; }
        }

        /// <summary>
        /// Returns true if there is a default value for this parameter.
        /// </summary>
        public bool HasDefault
        {
            get { return this.hasDefault; }
        }

        /// <summary>
        /// Gets a read-only dictionary containing additional data described by the creator of the data table schema.
        /// </summary>
        public IDictionary<string, string> Attributes
        {
            get { return this.attributes; }
        }

        /// <summary>
        /// Exposed only inside the assembly, unlike Attributes, and kept apart so AsMutable and
        /// WriteToXml carry it under its own element.
        /// </summary>
        internal ReadOnlyAttributes UserDefinedAttributes
        {
            get { return this.userDefinedAttributes; }
        }

        /// <summary>
        /// Check whether the provided name is a valid parameter name according our data views / SQL escaping rules
        /// </summary>
        public static bool IsValidParameterName(string name)
        {
            // IgnoreCase makes uppercase letters valid too. A null name makes Regex.IsMatch throw
            // ArgumentNullException rather than return false.
            return Regex.IsMatch(name, ParameterNameRegex, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        /// <summary>
        /// Check whether the provided name is a reserved parameter name.
        /// </summary>
        public static bool IsReservedParameterName(string name)
        {
            // Uses an ordinal, case-insensitive comparison, so "CURRENT_USER" is reserved too; a
            // null name returns false.
            return String.Equals(name, "current_user", StringComparison.OrdinalIgnoreCase)
                || String.Equals(name, "current_groups", StringComparison.OrdinalIgnoreCase)
                || String.Equals(name, "current_user_domain", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Write dom xml
        /// </summary>
        public void WriteToXml(XmlWriter writer)
        {
            writer.WriteStartElement("DataTableNamedParameter");
            writer.WriteAttributeIfNotNullOrEmpty("Name", name);
            writer.WriteAttributeIfNotNullOrEmpty("ValueType", valueType.TypeName);
            // External type data is written only when present. Precision and scale are each
            // written only when they have a value, with -1 passed as the default.
            if (externalTypeInfo!=null)
            {
                writer.WriteAttributeIfNotNullOrEmpty("ExternalType", externalTypeInfo.TypeName);
                if (externalTypeInfo.Precision.HasValue)
                    writer.WriteAttributeIfNotDefault("ExternalTypePrecision", externalTypeInfo.Precision.Value, -1);
                if (externalTypeInfo.Scale.HasValue)
                    writer.WriteAttributeIfNotDefault("ExternalTypeScale", externalTypeInfo.Scale.Value, -1);
            }
            // These defaults mirror the XML constructor's (false, true, false), so omitted flags
            // read back unchanged.
            writer.WriteAttributeIfNotDefault("AllowsMultipleValues", allowsMultipleValues, false);
            writer.WriteAttributeIfNotDefault(IsRequiredXml, isRequired, true);
            writer.WriteAttributeIfNotDefault(HasDefaultXml, hasDefault, false);
            writer.WriteStringDictionary("Attributes", "Attribute", attributes);
            writer.WriteStringDictionary(UserDefinedAttributesXml, UserDefinedAttributesItemXml, userDefinedAttributes);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Create a mutable parameter by cloning this one.
        /// </summary>
        public MutableDataTableNamedParameter AsMutable()
        {
            // Flags are set through the initializer, then both dictionaries are copied entry by
            // entry into the new parameter's dictionaries.
            MutableDataTableNamedParameter newParameter = new MutableDataTableNamedParameter(name, valueType, externalTypeInfo)
            {
                AllowsMultipleValues = this.allowsMultipleValues,
                IsRequired = this.isRequired,
                HasDefault = this.hasDefault
            };

            foreach(KeyValuePair<string,string> att in attributes)
                newParameter.Attributes.Add(att.Key, att.Value);

            foreach (KeyValuePair<string, string> att in userDefinedAttributes)
                newParameter.UserDefinedAttributes.Add(att.Key, att.Value);

            return newParameter;
        }

        internal SqlParameterValue GenerateSampleValue()
        {
            // Picks a fixed placeholder by TypeId. Int and Long share 10L, Float and Double share
            // 20.0, and any other TypeId throws InvalidOperationException.
            switch (this.ValueType.TypeId)
            {
                case DataValueType.DataValueTypeId.BoolType:
                    return new SqlParameterValue(this.ValueType, this.ExternalType, true);
                case DataValueType.DataValueTypeId.IntType:
                case DataValueType.DataValueTypeId.LongType:
                    return new SqlParameterValue(this.ValueType, this.ExternalType, 10L);
                case DataValueType.DataValueTypeId.FloatType:
                case DataValueType.DataValueTypeId.DoubleType:
                    return new SqlParameterValue(this.ValueType, this.ExternalType, 20.0);
                case DataValueType.DataValueTypeId.DateTimeType:
                    return new SqlParameterValue(this.ValueType, this.ExternalType, new DateTime(2004, 2, 12, 10, 20, 30));
                case DataValueType.DataValueTypeId.DateType:
                    return new SqlParameterValue(this.ValueType, this.ExternalType, new DateTime(2004, 2, 12));
                case DataValueType.DataValueTypeId.TimeType:
                    // Time carries only a time of day, so the date part is the minimum date
                    // 1/1/0001.
                    return new SqlParameterValue(this.ValueType, this.ExternalType, new DateTime(1, 1, 1, 10, 20, 30));
                case DataValueType.DataValueTypeId.TimeSpanType:
                    // TimeSpan(1, 2, 20, 10) is 1 day, 2 hours, 20 minutes and 10 seconds.
                    return new SqlParameterValue(this.ValueType, this.ExternalType, new TimeSpan(1, 2, 20, 10));
                case DataValueType.DataValueTypeId.StringType:
                    return new SqlParameterValue(this.ValueType, this.ExternalType, "test");
                case DataValueType.DataValueTypeId.BinaryType:
                    return new SqlParameterValue(this.ValueType, this.ExternalType, new byte[] { 1, 2 });
                case DataValueType.DataValueTypeId.DecimalType:
                    return new SqlParameterValue(this.ValueType, this.ExternalType, 20.0M);
                default:
                    throw new InvalidOperationException("Unexpected value type.");
            }
        }
    }
}
