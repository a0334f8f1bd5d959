/*
 * Describes one parameter of a database function and converts it to and from a Parameter XML
 * element. The details are its name, position, mode, value type, SQL type details, default value
 * and nullability. The XML constructor and WriteToXml mirror each other. Optional numeric
 * attributes are written only when they have a value, and they read back as null when absent or
 * blank. The two flags are written as TRUE or FALSE and read without regard to case.
 * PositionComparer orders parameters by Position.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Elteno.Dxp.Data.Adapters.Hana
{
    internal class HanaFunctionParameterMetadata
    {
        internal const string XmlLocalName = "Parameter";
        private const string NameAttributeName = "Name";
        private const string PositionAttributeName = "Position";
        private const string ModeAttributeName = "Mode";
        private const string ValueTypeAttributeName = "DataValueType";
        private const string DataTypeNameAttributeName = "SqlType";
        private const string DataTypeIdAttributeName = "DataTypeID";
        private const string LengthAttributeName = "Length";
        private const string ScaleAttributeName = "Scale";
        private const string HasDefaultValueAttributeName = "HasDefault";
        private const string IsNullableAttributeName = "IsNullable";

        internal HanaFunctionParameterMetadata(string name, int position, string mode,
            Elteno.Dxp.Data.Access.DataValueType dataValueType, string dataTypeName, int? dataTypeId,
            int? length, int? scale, bool hasDefaultValue, bool isNullable)
        {
            Name = name;
            Position = position;
            Mode = mode;
            ValueType = dataValueType;
            DataTypeName = dataTypeName;
            DataTypeId = dataTypeId;
            Length = length;
            Scale = scale;
            HasDefaultValue = hasDefaultValue;
            IsNullable = isNullable;
        }

        internal HanaFunctionParameterMetadata(XmlElement element)
        {
            Name = element.GetAttribute(NameAttributeName);
            // Position is required, because a missing attribute reads as an empty string and
            // int.Parse rejects it. Parsing is culture-invariant, so the text WriteToXml produces
            // reads back the same on any machine.
            Position = int.Parse(element.GetAttribute(PositionAttributeName), CultureInfo.InvariantCulture);
            Mode = element.GetAttribute(ModeAttributeName);
            ValueType = Data.Access.DataValueType.FromTypeName(element.GetAttribute(ValueTypeAttributeName));
            DataTypeName = element.GetAttribute(DataTypeNameAttributeName);
            string id = element.GetAttribute(DataTypeIdAttributeName);
            // An absent or whitespace-only attribute leaves the nullable property null instead of
            // failing. This lets elements written without DataTypeID, Length or Scale load back
            // unchanged.
            if (!string.IsNullOrWhiteSpace(id))
            {
                DataTypeId = int.Parse(id, CultureInfo.InvariantCulture);
            }
            string length = element.GetAttribute(LengthAttributeName);
            if (!string.IsNullOrWhiteSpace(length))
            {
                Length = int.Parse(length, CultureInfo.InvariantCulture);
            }
            string scale = element.GetAttribute(ScaleAttributeName);
            if (!string.IsNullOrWhiteSpace(scale))
            {
                Scale = int.Parse(scale, CultureInfo.InvariantCulture);
            }
            // The text is upper-cased first, so the check ignores case: "true" and "True" both
            // give true. Any other text, including a missing attribute, gives false.
            HasDefaultValue = element.GetAttribute(HasDefaultValueAttributeName).ToUpperInvariant().Equals(
                "TRUE", StringComparison.Ordinal);
            IsNullable = element.GetAttribute(IsNullableAttributeName).ToUpperInvariant().Equals(
                "TRUE", StringComparison.Ordinal);
        }

        #region Properties
        internal string Name { get; }

        internal int Position { get; }

        internal string Mode { get; }

        internal Elteno.Dxp.Data.Access.DataValueType ValueType { get; }

        internal string DataTypeName { get; }

        internal int? DataTypeId { get; }

        internal int? Length { get; }

        internal int? Scale { get; }

        internal bool HasDefaultValue { get; }

        internal bool IsNullable { get; }
        #endregion

        /// <summary>
        /// Writes a single Parameter element in the same attribute form the XML constructor reads.
        /// Both sides use the shared name constants, so they stay in step.
        /// </summary>
        public void WriteToXml(XmlWriter writer)
        {
            writer.WriteStartElement(XmlLocalName);
            writer.WriteAttributeString(NameAttributeName, Name);
            writer.WriteAttributeString(PositionAttributeName, Position.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString(ModeAttributeName, Mode);
            writer.WriteAttributeString(ValueTypeAttributeName, ValueType.TypeName);
            writer.WriteAttributeString(DataTypeNameAttributeName, DataTypeName);
            // A null value is left out here so the reader restores it as null. An empty attribute
            // would also read as null, but it is not written.
            if (DataTypeId.HasValue)
            {
                writer.WriteAttributeString(DataTypeIdAttributeName, DataTypeId.Value.ToString(CultureInfo.InvariantCulture));
            }
            if (Length.HasValue)
            {
                writer.WriteAttributeString(LengthAttributeName, Length.Value.ToString(CultureInfo.InvariantCulture));
            }
            if (Scale.HasValue)
            {
                writer.WriteAttributeString(ScaleAttributeName, Scale.Value.ToString(CultureInfo.InvariantCulture));
            }
            writer.WriteAttributeString(HasDefaultValueAttributeName, HasDefaultValue ? "TRUE" : "FALSE");
            writer.WriteAttributeString(IsNullableAttributeName, IsNullable ? "TRUE" : "FALSE");
            writer.WriteEndElement();
        }

        #region Nested Classes
        internal class PositionComparer : IComparer<HanaFunctionParameterMetadata>
        {
            #region IComparer<HanaFunctionParameterMetadata> Members

            /// <summary>
            /// A null parameter counts as position -1, so nulls sort ahead of any parameter with a
            /// non-negative position. For positions 3 and 1 the result is 2, which places x after
            /// y.
            /// </summary>
            public int Compare(HanaFunctionParameterMetadata x, HanaFunctionParameterMetadata y)
            {
                return (x?.Position ?? -1) - (y?.Position ?? -1);
            }

            #endregion
        }
        #endregion
    }
}
