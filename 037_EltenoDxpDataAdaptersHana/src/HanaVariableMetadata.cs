/*
 * Describes one HANA variable or input parameter: its name, SQL and value types, position, how
 * values are selected, mandatory and multiple-entry flags, placeholder name, default value, and
 * value column and table. It also holds a set of filtered columns and a set of static values. An
 * instance is built either from explicit arguments or from a Variable XML element, and WriteToXml
 * writes the same attributes and child elements back so a written element can be read again.
 * Whether the entry counts as an input parameter or a plain variable depends only on
 * PlaceHolderName, and HandleVariablesVisitor uses that split to choose between PLACEHOLDER syntax
 * and WHERE filters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.Hana
{
    internal class HanaVariableMetadata
    {
        internal const string XmlLocalName = "Variable";

        private const string NameAttributeName = "Name";
        private const string DescriptionAttributeName = "Description";
        private const string SqlTypeAttributeName = "SqlType";
        private const string ValueTypeAttributeName = "DataValueType";
        private const string PositionAttributeName = "Position";
        private const string SelectionTypeAttributeName = "SelectionType";
        private const string ValueSelectionAttributeName = "ValueSelection";
        private const string IsMandatoryAttributeName = "IsMandatory";
        private const string MultipleEntriesAttributeName = "MultipleEntries";
        private const string PlaceHolderAttributeName = "PlaceHolder";
        private const string DefaultValueAttributeName = "DefaultValue";
        private const string IsExpressionAttributeName = "IsExpression";
        private const string ValueColumnAttributeName = "ValueColumn";
        private const string ValueTableAttributeName = "ValueTable";
        
        private static readonly ILog Logger = LogManager.GetLogger(typeof(HanaVariableMetadata));

        private const string StaticValuesLocalName = "StaticValues";
        private const string StaticValueLocalName = "StaticValue";
        private const string FilteredColumnsLocalName = "FilteredColumns";
        private const string ValueLocalName = "Value";

        /// <summary>
        /// StaticValueComparer orders the set by Position, which makes Position the identity: a
        /// second value at a position already present counts as a duplicate and is not added,
        /// whatever its text. For example, of two StaticValue elements both at position 1, only the
        /// first one read is kept.
        /// </summary>
        private readonly SortedSet<StaticValue> staticValues = new SortedSet<StaticValue>(new StaticValueComparer());
        /// <summary>
        /// Each column name is kept once and enumerated in the default string order, not in the
        /// order it was added or read.
        /// </summary>
        private readonly SortedSet<string> filteredColumns = new SortedSet<string>();

        /// <summary>
        /// HandleVariablesVisitor turns SingleValue into an equality or IN test, and turns both
        /// Interval and Range into a BETWEEN on the first two values.
        /// </summary>
        internal enum SelectionType
        {
            SingleValue,
            Interval,
            Range
        }

        internal enum ValueSelectionType
        {
            Direct,
            StaticList,
            SelectFromColumn,
            DerivedFromTable
        }

        /// <summary>
        /// Image holds the value text, written as a Value child element; Description and Position
        /// are written as attributes of the StaticValue element.
        /// </summary>
        internal sealed class StaticValue
        {
            internal StaticValue(string value, int position, string description)
            {
                Image = value;
                Position = position;
                Description = description;
            }

            internal int Position { get; private set; }
            internal string Image { get; private set; }
            internal string Description { get; private set; }
        }

        private class StaticValueComparer : IComparer<StaticValue>
        {
            public int Compare(StaticValue left, StaticValue right)
            {
                // Sorts ascending by Position; equal positions compare as zero, which the sorted
                // set treats as the same element.
                return left.Position - right.Position;
            }
        }

        public HanaVariableMetadata(string variableName, string description, int position, SelectionType selectionType, ValueSelectionType valueSelectionType, bool mandatory, bool multipleEntries, string sqlType, DataValueType valueType,
            string placeHolderName, string defaultValue, bool isDefaultValueExpression, string valueColumn, string valueTable)
        {
            Name = variableName;
            Description = description;
            SqlType = sqlType;
            ValueType = valueType;
            Position = position;
            TypeOfSelection = selectionType;
            TypeOfValueSelection = valueSelectionType;
            IsMandatory = mandatory;
            AcceptsMultipleEntries = multipleEntries;
            PlaceHolderName = placeHolderName;
            DefaultValue = defaultValue;
            IsDefaultValueAnExpression = isDefaultValueExpression;
            ValueColumn = valueColumn;
            // Only ValueTable is normalised from null to empty; every other string is stored
            // exactly as passed.
            ValueTable = valueTable ?? String.Empty;
        }

        internal HanaVariableMetadata(XmlElement element)
        {
            Name = element.GetAttribute(NameAttributeName);
            Description = element.GetAttribute(DescriptionAttributeName);
            SqlType = element.GetAttribute(SqlTypeAttributeName);
            ValueType = DataValueType.FromTypeName(element.GetAttribute(ValueTypeAttributeName));
            // GetAttribute yields an empty string for a missing attribute, so a Variable element
            // without a Position makes Int32.Parse throw FormatException.
            Position = Int32.Parse(element.GetAttribute(PositionAttributeName), CultureInfo.InvariantCulture);
            // Enum.TryParse here is case-sensitive; an unrecognised selection type is logged at
            // error level and replaced by SingleValue rather than failing the load.
            if (!Enum.TryParse(element.GetAttribute(SelectionTypeAttributeName), out SelectionType selectionType))
            {
                if (Logger.IsErrorEnabled) Logger.ErrorFormat("Unable to parse select type '{0}', fallback to SingleValue", element.GetAttribute(SelectionTypeAttributeName));
                selectionType = SelectionType.SingleValue;
            }
            TypeOfSelection = selectionType;
            // Same fallback pattern as above, defaulting to Direct.
            if (!Enum.TryParse(element.GetAttribute(ValueSelectionAttributeName), out ValueSelectionType valueSelectionType))
            {
                if (Logger.IsErrorEnabled) Logger.ErrorFormat("Unable to parse value selection type '{0}', fallback to Direct", element.GetAttribute(ValueSelectionAttributeName));
                valueSelectionType = ValueSelectionType.Direct;
            }
            TypeOfValueSelection = valueSelectionType;
            // These flags accept TRUE in any casing; an absent attribute reads as empty and yields
            // false, which matches the TRUE and FALSE that WriteToXml writes.
            IsMandatory = element.GetAttribute(IsMandatoryAttributeName).ToUpperInvariant().Equals("TRUE", StringComparison.Ordinal);
            AcceptsMultipleEntries = element.GetAttribute(MultipleEntriesAttributeName).ToUpperInvariant().Equals("TRUE", StringComparison.Ordinal);
            PlaceHolderName = element.GetAttribute(PlaceHolderAttributeName);
            DefaultValue = element.GetAttribute(DefaultValueAttributeName);
            IsDefaultValueAnExpression = element.GetAttribute(IsExpressionAttributeName).ToUpperInvariant().Equals("TRUE", StringComparison.Ordinal);
            ValueColumn = element.GetAttribute(ValueColumnAttributeName);
            ValueTable = element.GetAttribute(ValueTableAttributeName);

            // Both child collections are optional; when present, each Value child contributes its
            // inner text as one filtered column name.
            var filteredColumnsElement = element.SelectSingleNode(FilteredColumnsLocalName) as XmlElement;
            if (filteredColumnsElement != null)
            {
                foreach (XmlElement filteredColumnElement in filteredColumnsElement.SelectElements(ValueLocalName))
                {
                    filteredColumns.Add(filteredColumnElement.InnerText);
                }
            }

            var staticValuesElement = element.SelectSingleNode(StaticValuesLocalName) as XmlElement;
            if (staticValuesElement != null)
            {
                foreach (XmlElement staticValueElement in staticValuesElement.SelectElements(StaticValueLocalName))
                {
                    var valueElement = staticValueElement.SelectRequiredElement(ValueLocalName);
                    // Each static value needs a parseable Position attribute, and one whose
                    // position repeats an earlier one is dropped by the set.
                    staticValues.Add(new StaticValue(valueElement.InnerText, Int32.Parse(staticValueElement.GetAttribute(PositionAttributeName), CultureInfo.InvariantCulture), staticValueElement.GetAttribute(DescriptionAttributeName)));
                }
            }
        }

        /// <summary>
        /// A null or empty placeholder name makes the entry a plain variable.
        /// </summary>
        public bool IsInputParameter => !String.IsNullOrEmpty(PlaceHolderName);

        public bool IsVariable => !IsInputParameter;

        public string Name { get; private set; }

        public string Description { get; private set; }

        public string SqlType { get; private set; }

        public DataValueType ValueType { get; private set; }

        public int Position { get; private set; }

        public SelectionType TypeOfSelection { get; private set; }

        public ValueSelectionType TypeOfValueSelection { get; private set; }

        public bool IsMandatory { get; private set; }

        public bool AcceptsMultipleEntries { get; private set; }

        public string PlaceHolderName { get; private set; }

        public string DefaultValue { get; private set; }

        public bool IsDefaultValueAnExpression { get; private set; }

        public string ValueColumn { get; private set; }

        public string ValueTable { get; private set; }

        /// <summary>
        /// Both properties return the backing sets themselves, so callers that add to them change
        /// this instance and what WriteToXml later writes.
        /// </summary>
        public SortedSet<StaticValue> StaticValues => staticValues;

        public SortedSet<string> FilteredColumns => filteredColumns;

        /// <summary>
        /// SortedSet.Add skips a value whose Position is already present and reports this only
        /// through its return value, which is ignored here.
        /// </summary>
        public void Add(StaticValue value)
        {
            staticValues.Add(value);
        }

        public void AddFilterColumn(string columnName)
        {
            filteredColumns.Add(columnName);
        }

        /// <summary>
        /// Writes the current element <see cref="XmlLocalName"/>, its attributes and sub elements to the writer
        ///</summary>
        public void WriteToXml(XmlWriter writer)
        {
            writer.WriteStartElement(XmlLocalName);
            writer.WriteAttributeString(NameAttributeName, Name);
            writer.WriteAttributeString(DescriptionAttributeName, Description);
            writer.WriteAttributeString(SqlTypeAttributeName, SqlType);
            writer.WriteAttributeString(ValueTypeAttributeName, ValueType.TypeName);
            writer.WriteAttributeString(PositionAttributeName, Position.ToString(CultureInfo.InvariantCulture));
            // Enum names are written with ToString, which is the form the XML constructor parses
            // back.
            writer.WriteAttributeString(SelectionTypeAttributeName, TypeOfSelection.ToString());
            writer.WriteAttributeString(ValueSelectionAttributeName, TypeOfValueSelection.ToString());
            writer.WriteAttributeString(IsMandatoryAttributeName, IsMandatory ? "TRUE" : "FALSE");
            writer.WriteAttributeString(MultipleEntriesAttributeName, AcceptsMultipleEntries ? "TRUE" : "FALSE");
            writer.WriteAttributeString(PlaceHolderAttributeName, PlaceHolderName);
            writer.WriteAttributeString(DefaultValueAttributeName, DefaultValue);
            writer.WriteAttributeString(IsExpressionAttributeName, IsDefaultValueAnExpression ? "TRUE" : "FALSE");
            writer.WriteAttributeString(ValueColumnAttributeName, ValueColumn);
            writer.WriteAttributeString(ValueTableAttributeName, ValueTable);

            // Each child collection is written only when it is non-empty; the reader treats an
            // absent element as an empty set.
            if (filteredColumns.Count > 0)
            {
                writer.WriteStartElement(FilteredColumnsLocalName);
                foreach (string filteredColumnName in filteredColumns)
                {
                    writer.WriteElementString(ValueLocalName, filteredColumnName);
                }
                writer.WriteEndElement();
            }

            if (staticValues.Count > 0)
            {
                writer.WriteStartElement(StaticValuesLocalName);
                // Static values come out in ascending Position order, so the written order does
                // not depend on insertion order.
                foreach (var staticValue in staticValues)
                {
                    writer.WriteStartElement(StaticValueLocalName);
                    writer.WriteAttributeString(PositionAttributeName, staticValue.Position.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString(DescriptionAttributeName, staticValue.Description);
                    writer.WriteElementString(ValueLocalName, staticValue.Image);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }
    }
}
