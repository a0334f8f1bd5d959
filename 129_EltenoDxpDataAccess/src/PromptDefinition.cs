/*
 * Holds one immutable prompt definition and converts it to and from XML and JSON bundles. Each of
 * the three constructors (XML element, JSON bundle, explicit arguments) passes the selection
 * limits through GetCorrectMinSelection and GetCorrectMaxSelection, so the limits follow the
 * selected prompt type. WriteToXml writes a Values element whose Type attribute tells
 * DeserializeValues to read PromptValue children instead of plain Value elements. The JSON round
 * trip keeps no selected values or relation path. IsValidPromptChange and CreateInternalKey are
 * static helpers that work on these definitions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Xml;
using Log = log4net.ILog;
using LogManager = log4net.LogManager;

namespace Elteno.Dxp.Data.Access
{
    /// <summary>
    /// Definition of a prompt.
    /// </summary>
    [DataAccessApi]
    [ImmutableObject(true)]
    public sealed class PromptDefinition : IXmlSerializableObject
    {
        /// <summary>
        /// Shared logger for the warnings issued when a selection is discarded or a prompt value
        /// cannot be parsed.
        /// </summary>
        private static readonly Log Log = LogManager.GetLogger(typeof(PromptDefinition));

        /// <summary>
        /// Type of the where parameter.
        /// </summary>
        public const string WhereParameterType = "Elteno.WhereParameter";

        /// <summary>
        /// Type of the named parameter.
        /// </summary>
        internal const string NamedParameterType = "Elteno.NamedParameter";

        /// <summary>
        /// Default order priority for named.
        /// </summary>
        public const int NamedOrderPriority = 0;

        /// <summary>
        /// Default order priority for WHERE.
        /// </summary>
        public const int WhereOrderPriority = 10000;

        /// <summary>
        /// Name of the element that holds the selected values; WriteToXml, DeserializeValues and
        /// DeserializeLegacyValues (as the "Values/Value" path) all address this element.
        /// </summary>
        internal const string ValuesXml = "Values";

        /// <summary>
        /// These element names are also the keys used by ToJsonBundle and the JSON constructor, so
        /// renaming one changes both the XML and the JSON format.
        /// </summary>
        const string DisplayNameXml = "DisplayName";
        const string NameXml = "Name";
        const string ValueTypeXml = "ValueType";
        const string PromptTypesXml = "PromptTypes";
        const string SelectedPromptTypeXml = "SelectedPromptType";
        const string MinSelectionCountXml = "MinSelectionCount";
        const string MaxSelectionCountXml = "MaxSelectionCount";
        const string ParameterTypeXml = "ParameterType";
        const string TableNameXml = "TableName";
        const string DescriptionXml = "Description";
        const string OrderPriorityXml = "OrderPriority";
        const string ValueXml = "Value";
        const string IndexXml = "Index";
        const string CanLoadDataXml = "CanLoadData";
        const string LoadDataAutomaticallyXml = "LoadDataAutomatically";
        const string ExternalValueParsingXml = "ExternalValueParsing";
        const string TypeOfValueXml = "Type";

        /// <summary>
        /// The XML local name of a <see cref="PromptDefinition"/> element within a query information definition.
        /// </summary>
        public const string XmlLocalName = "PromptDefinition"; // marked as public due to forward comp


        /// <summary>
        /// Reads each setting from a child element, using the default passed to the reader when
        /// that element is absent.
        /// </summary>
        internal PromptDefinition(XmlElement element)
        {
            // ValueType is read first because DeserializeValues, at the end, needs it to convert
            // the stored value text.
            ValueType = DataValueType.FromTypeName(element.ReadElementString(ValueTypeXml, string.Empty));
            DisplayName =  element.ReadElementString(DisplayNameXml, string.Empty);
            Name = element.ReadElementString(NameXml, string.Empty);
            // The PromptTypes text must be present and well formed: each semicolon-separated token
            // goes through Enum.Parse, which rejects an empty token. ToList runs the lazy parse
            // here, inside the constructor.
            PromptTypes = ParsePromptTypes(element.ReadElementString(PromptTypesXml, string.Empty)).ToList().AsReadOnly();
            SelectedPromptType = element.ReadElementEnum(SelectedPromptTypeXml, PromptType.FreeText);
            MinSelectionCount = int.Parse(element.ReadElementString(MinSelectionCountXml, "0"), CultureInfo.InvariantCulture);
            // A null default tells an absent element apart from a stored number; when absent,
            // MaxSelectionCount stays null, which means no upper limit for Multiple.
            var maxSelectionString = element.ReadElementString(MaxSelectionCountXml, null);
            if (maxSelectionString != null)
            {
                MaxSelectionCount = int.Parse(maxSelectionString, CultureInfo.InvariantCulture);
            }
            // The stored counts survive only for Multiple. For example, a selected type of Range
            // with stored min 0 and max 5 ends up with min 2 and max 2.
            MinSelectionCount = GetCorrectMinSelection(SelectedPromptType, MinSelectionCount);
            MaxSelectionCount = GetCorrectMaxSelection(SelectedPromptType, MaxSelectionCount);

            // A missing element gives an empty string; that is not WhereParameterType, so such a
            // prompt counts as named.
            ParameterType = element.ReadElementString(ParameterTypeXml, string.Empty);

            TableName = element.ReadElementString(TableNameXml, string.Empty);
            Description = element.ReadElementString(DescriptionXml, string.Empty);
            // When the element is missing, the default is WhereOrderPriority (10000), not
            // NamedOrderPriority.
            OrderPriority = int.Parse(element.ReadElementString(OrderPriorityXml, WhereOrderPriority.ToString(CultureInfo.InvariantCulture)),
                                      CultureInfo.InvariantCulture);
            Index = int.Parse(element.ReadElementString(IndexXml, "0"), CultureInfo.InvariantCulture);
            Func<PromptType, bool> isPromptTypeSingleOrMultiple = pt => pt == PromptType.Single || pt == PromptType.Multiple;

            // If the element is missing, data loading is assumed possible when any supported type
            // is Single or Multiple; for example, "FreeText;Multiple" gives true.
            CanLoadData = element.ReadElementBoolean(CanLoadDataXml, PromptTypes.Any(isPromptTypeSingleOrMultiple));
            // The default depends only on the selected type. A stored value is taken as is here,
            // without going through GetCorrectLoadAutomatically as in the other two constructors.
            LoadDataAutomatically = element.ReadElementBoolean(LoadDataAutomaticallyXml, isPromptTypeSingleOrMultiple(SelectedPromptType));
            ExternalValueParsing = element.ReadElementBoolean(ExternalValueParsingXml, false);
            // Relation paths are not written to XML, so a definition read from XML always has an
            // empty path.
            RelationPath = Array.Empty<string>();

            // ToList forces the lazy deserialization, so every value is parsed once, here. The
            // stored values are taken without the max-count check the argument constructor
            // applies.
            SelectedValues = DeserializeValues(ValueType, element).ToList();
        }

        /// <summary>
        /// Reads a definition from a JSON bundle. Prompt types come from the semicolon-joined
        /// "PromptTypeNames" string, not from the structured PromptTypes list that ToJsonBundle
        /// writes. Selected values and RelationPath are not restored, so both are empty.
        /// </summary>
        internal PromptDefinition(JsonBundle bundle)
        {
            Description = bundle.GetString(DescriptionXml);
            DisplayName = bundle.GetString(DisplayNameXml);
            Name = bundle.GetString(NameXml);
            Index = bundle.GetInt(IndexXml);
            OrderPriority = bundle.GetInt(OrderPriorityXml);
            ParameterType = bundle.GetString(ParameterTypeXml);
            // Reads the semicolon-joined names written by ToJsonBundle under "PromptTypeNames",
            // not the list of display/name bundles stored under PromptTypes.
            PromptTypes = ParsePromptTypes(bundle.GetString("PromptTypeNames")).ToList();

            // Enum.Parse is case-sensitive here, which matches the enum ToString text that
            // ToJsonBundle writes.
            SelectedPromptType = (PromptType)Enum.Parse(typeof(PromptType), bundle.GetString(SelectedPromptTypeXml));
            // A missing minimum defaults to 1 before normalization; only Multiple keeps that
            // value.
            MinSelectionCount = GetCorrectMinSelection(SelectedPromptType, bundle.GetInt(MinSelectionCountXml, 1));
            // Key presence carries the null case, because ToJsonBundle writes MaxSelectionCount
            // only when it has a value.
            int? max = bundle.ContainsKey(MaxSelectionCountXml) ? bundle.GetInt(MaxSelectionCountXml, 0) : (int?)null;
            MaxSelectionCount = GetCorrectMaxSelection(SelectedPromptType, max);
            // A missing flag gives false here, while the XML constructor derives its default from
            // the supported types.
            CanLoadData = bundle.GetBool(CanLoadDataXml, false);
            // A FreeText selection always ends up with false, whatever the bundle says.
            LoadDataAutomatically = GetCorrectLoadAutomatically(SelectedPromptType, bundle.GetBool(LoadDataAutomaticallyXml, false));
            ExternalValueParsing = bundle.GetBool(ExternalValueParsingXml);
            TableName = bundle.GetString(TableNameXml);
            ValueType = DataValueType.FromTypeName(bundle.GetString(ValueTypeXml));
            RelationPath = Array.Empty<string>();
            SelectedValues = Array.Empty<PromptValue>();
        }

        /// <summary>
        /// Validates the arguments, chooses a selected type from the supported list, normalizes the
        /// limits, then keeps or discards the given values.
        /// </summary>
        internal PromptDefinition(string name, string displayName, string tableName,
                                  DataValueType valueType, string parameterType, IList<PromptType> supportedPromptTypes,
                                  PromptType selectedPromptType, int minSelectionCount, int? maxSelectionCount,
                                  string description,
                                  int orderPriority, int index, bool canLoadData,
                                  bool loadDataAutomatically, bool externalValueParsing, IReadOnlyList<PromptValue> values, IReadOnlyList<string> relationPath)
        {
            Robustness.ValidateArgumentNotNull(nameof(name), name);
            Robustness.ValidateArgumentNotNull(nameof(displayName), displayName);
            Robustness.ValidateArgumentNotNull(nameof(tableName), tableName);
            Robustness.ValidateArgumentNotNull(nameof(valueType), valueType);
            Robustness.ValidateArgumentNotNull(nameof(parameterType), parameterType);
            Robustness.ValidateArgumentNotNull(nameof(values), values);
            Robustness.ValidateArgumentNotNull(nameof(supportedPromptTypes), supportedPromptTypes);
            // An empty list is rejected because the selected type falls back to the first
            // supported type.
            Robustness.ValidateArgumentSatisfiesCondition(supportedPromptTypes.Count > 0, nameof(supportedPromptTypes),
                                                          "At least one prompt type must be supported.");

            Name = name;
            DisplayName = displayName;
            TableName = tableName;
            ValueType = valueType;
            ParameterType = parameterType;
            PromptTypes = supportedPromptTypes.ToList();
            // An unsupported request falls back to the first entry; for example, supported
            // [Single, Multiple] with Range requested gives Single.
            SelectedPromptType = PromptTypes.Contains(selectedPromptType) ? selectedPromptType : PromptTypes.First();
            MinSelectionCount = GetCorrectMinSelection(SelectedPromptType, minSelectionCount);
            MaxSelectionCount = GetCorrectMaxSelection(SelectedPromptType, maxSelectionCount);
            OrderPriority = orderPriority;
            CanLoadData = canLoadData;
            LoadDataAutomatically = GetCorrectLoadAutomatically(SelectedPromptType, loadDataAutomatically);
            ExternalValueParsing = externalValueParsing;
            // Description and relationPath may be null; unlike the other arguments, they are not
            // validated and are replaced with empty values.
            Description = description ?? string.Empty;
            RelationPath = (relationPath ?? Array.Empty<string>()).ToList();
            Index = index;

            // The check uses the normalized maximum. A Single prompt (max 1) given two values logs
            // a warning and keeps none, while a Multiple prompt with a null maximum never
            // discards. The minimum is not checked here.
            if (MaxSelectionCount != null && values.Count > MaxSelectionCount)
            {
                Log.WarnFormat("There were {0} value(s) for prompt '{1}' but only {2} value(s) are allowed. The selection will be discarded.",
                    values.Count, Name, MaxSelectionCount);
                SelectedValues = Array.Empty<PromptValue>();
            }
            else
            {
                // String values are converted to valueType; any that fail to parse are dropped.
                SelectedValues = ParseValuesIfNeeded(values, valueType);
            }
        }

        #region Immutable members

        /// <summary>
        /// Gets the prompt name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the prompt display name.
        /// </summary>
        public string DisplayName { get; private set; }

        /// <summary>
        /// Gets the <see cref="DataValueType"/> value for this prompt.
        /// </summary>
        public DataValueType ValueType { get; private set; }

        /// <summary>
        /// Gets the type of the parameter. Can be NamedParameter or WhereParameter.
        /// </summary>
        public string ParameterType { get; private set; }

        /// <summary>
        /// Gets the column or table name.
        /// </summary>
        public string TableName { get; private set; }

        /// <summary>
        /// Gets the available prompt types for this prompt.
        /// </summary>
        public IReadOnlyList<PromptType> PromptTypes { get; private set; }

        /// <summary>
        /// Gets the prompt description.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Gets the selected values.
        /// </summary>
        public IReadOnlyList<PromptValue> SelectedValues { get; private set; }

        /// <summary>
        /// Gets the order priority.
        /// </summary>
        public int OrderPriority { get; private set; }

        /// <summary>
        /// Gets flag indicating if data loading is supported. Data loading is not supported when data is embedded.
        /// </summary>
        public bool CanLoadData { get; private set; }

        /// <summary>
        /// Gets flag indicating if data should be loaded whenever the list of prompt items changes.
        /// </summary>
        public bool LoadDataAutomatically { get; private set; }

        /// <summary>
        /// Gets flag indicating whether the database or statement the prompt is based on should be responsible for parsing selected values or not.
        /// </summary>
        public bool ExternalValueParsing { get; private set; }

        /// <summary>
        /// Gets the mutable version of the prompt definition.
        /// </summary>
        /// <returns>The mutable prompt definition including a copy of all content.</returns>
        public MutablePromptDefinition AsMutable()
        {
            // PromptTypes is copied item by item into the mutable definition's own collection.
            // RelationPath and SelectedValues are handed over as the existing list objects.
            var mutableDefinition = new MutablePromptDefinition();
            foreach (var type in PromptTypes)
            {
                mutableDefinition.PromptTypes.Add(type);
            }

            mutableDefinition.DisplayName = DisplayName;
            mutableDefinition.Name = Name;
            mutableDefinition.ParameterType = ParameterType;
            mutableDefinition.ValueType = ValueType;
            mutableDefinition.TableName = TableName;
            mutableDefinition.Description = Description;
            mutableDefinition.OrderPriority = OrderPriority;
            mutableDefinition.SelectedPromptType = SelectedPromptType;
            mutableDefinition.MinSelectionCount = MinSelectionCount;
            mutableDefinition.MaxSelectionCount = MaxSelectionCount;
            mutableDefinition.RelationPath = RelationPath;
            mutableDefinition.SelectedValues = SelectedValues;
            mutableDefinition.Index = Index;
            mutableDefinition.CanLoadData = CanLoadData;
            mutableDefinition.LoadDataAutomatically = LoadDataAutomatically;
            mutableDefinition.ExternalValueParsing = ExternalValueParsing;
            return mutableDefinition;
        }

        #endregion


        #region Internal members

        /// <summary>
        /// Gets the selected prompt type.
        /// </summary>
        internal PromptType SelectedPromptType { get; private set; }

        /// <summary>
        /// Gets the min selection count.
        /// </summary>
        internal int MinSelectionCount { get; private set; }

        /// <summary>
        /// Gets the max selection count.
        /// </summary>
        internal int? MaxSelectionCount { get; private set; }   

        /// <summary>
        /// Gets index to use when order of parameter is important.
        /// </summary>
        internal int Index { get; private set; }

        /// <summary>
        /// Gets path of columns in relationship.
        /// </summary>
        internal IReadOnlyList<string> RelationPath { get; private set; }

        /// <summary>
        /// Gets value uniquely identifying prompt within a request. For named, key is derived from name. For other parameter types - table name, ParameterType and name.
        /// </summary>
        internal string InternalKey => CreateInternalKey(TableName, Name, ParameterType);

        /// <summary>
        /// Creates internal key for provided parameters. Used by data store.
        /// </summary>
        internal static string CreateInternalKey(string tableName, string parameterName, string parameterType)
        {
            // The comparison ignores case, but the key keeps the caller's casing of parameterType.
            // For a named prompt "Region" the key is "Elteno.NamedParameter#Region" and the table
            // name is left out; for a where prompt on table "Sales" it is
            // "Sales#Elteno.WhereParameter#Region".
            if (String.Equals(NamedParameterType, parameterType, StringComparison.OrdinalIgnoreCase))
            {
                return parameterType + "#" + parameterName;
            }

            return tableName + "#" + parameterType + "#" + parameterName;
        }

        /// <summary>
        /// If type is WhereParameterType.
        /// </summary>
        internal bool IsWhereParameterType => WhereParameterType.Equals(ParameterType, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// If type is NamedParameterType.
        /// </summary>
        internal bool IsNamedParameterType => !IsWhereParameterType;

        #endregion


        #region IXmlSerializableObject Members

        /// <summary>
        /// Serializes the instance to XML.
        /// </summary>
        /// <param name="writer">The XmlWriter to write to.</param>
        public void WriteToXml(XmlWriter writer)
        {
            // Text fields entered by users are written with WriteElementStringEncoded; enum,
            // number and boolean fields are written with plain WriteElementString.
            writer.WriteStartElement(XmlLocalName);
            writer.WriteElementString(ValueTypeXml, ValueType.ToString());
            writer.WriteElementStringEncoded(DisplayNameXml,DisplayName);
            writer.WriteElementStringEncoded(NameXml, Name);
            // The types are joined with ';' in enum-name form, the same format ParsePromptTypes
            // splits.
            writer.WriteElementString(PromptTypesXml, WriteToString(PromptTypes));
            writer.WriteElementStringEncoded(ParameterTypeXml, ParameterType);
            writer.WriteElementStringEncoded(TableNameXml, TableName);
            writer.WriteElementStringEncoded(DescriptionXml, Description);
            writer.WriteElementString(SelectedPromptTypeXml, SelectedPromptType.ToString());
            writer.WriteElementString(MinSelectionCountXml, MinSelectionCount.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(OrderPriorityXml, OrderPriority.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(IndexXml, Index.ToString(CultureInfo.InvariantCulture));
            // XmlConvert writes lowercase "true" or "false".
            writer.WriteElementString(CanLoadDataXml, XmlConvert.ToString(CanLoadData));
            writer.WriteElementString(LoadDataAutomaticallyXml, XmlConvert.ToString(LoadDataAutomatically));
            writer.WriteElementString(ExternalValueParsingXml, XmlConvert.ToString(ExternalValueParsing));

            // The element is left out when there is no maximum, so reading it back leaves
            // MaxSelectionCount null.
            if (MaxSelectionCount != null)
            {
                writer.WriteElementString(MaxSelectionCountXml, MaxSelectionCount.Value.ToString(CultureInfo.InvariantCulture));
            }

            writer.WriteStartElement(ValuesXml);
            // This attribute makes DeserializeValues choose the PromptValue reading path over the
            // legacy Values/Value path.
            writer.WriteAttributeString(TypeOfValueXml, PromptValue.PromptValueXml);
            foreach (var value in SelectedValues)
            {
                // PromptValue.WriteToXml writes a plain Value element before its PromptValue
                // element, so each value can be found under both Values/Value and
                // Values/PromptValue.
                SerializeValue(writer, value, ValueType);
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Returns the display name, which can be empty when the definition came from XML
            // without a DisplayName element.
            return DisplayName;
        }
        #endregion

        /// <summary>
        /// Checks whether a selection made under oldPrompt still fits newPrompt. The count of old
        /// values is checked against the new limits first, then the change of prompt type. For
        /// example, Multiple with 3 values to Single fails on the count, even though Multiple to
        /// Single is an allowed change of type.
        /// </summary>
        internal static bool IsValidPromptChange(PromptDefinition oldPrompt, PromptDefinition newPrompt)
        {
            var oldPromptType = oldPrompt.SelectedPromptType;
            var newPromptType = newPrompt.SelectedPromptType;
            var minSelectionCount = newPrompt.MinSelectionCount;
            var maxSelectionCount = newPrompt.MaxSelectionCount;
            var selectedCount = oldPrompt.SelectedValues.Count;

            // A null maximum means no upper bound, so only the minimum applies then.
            if (selectedCount < minSelectionCount || maxSelectionCount != null && selectedCount > maxSelectionCount)
            {
                return false;
            }

            if (oldPromptType == newPromptType)
            {
                return true;
            }

            if (oldPromptType == PromptType.Multiple && newPromptType == PromptType.Single)
            {
                return true;
            }

            // Any change to or from FreeText or Hierarchical is refused, and Multiple may only
            // become Single. Changes among Single, Range and Multiple (as target) are allowed, for
            // example Range with 2 values to Multiple with no limits.
            return oldPromptType != PromptType.Multiple &&
                   oldPromptType != PromptType.FreeText &&
                   newPromptType != PromptType.FreeText &&
                   oldPromptType != PromptType.Hierarchical &&
                   newPromptType != PromptType.Hierarchical;
        }

        /// <summary>
        /// A null result means no upper limit. Only Multiple keeps the caller's maximum; other
        /// known types get fixed limits, and an unknown enum value throws.
        /// </summary>
        static int? GetCorrectMaxSelection(PromptType promptType, int? maxSelection = null)
        {
            switch (promptType)
            {
                case PromptType.Hierarchical:
                    // doesn't support modification since only one request is performed
                    return null;
                case PromptType.Multiple:
                    return maxSelection;
                case PromptType.Single:
                case PromptType.FreeText:
                    return 1;
                case PromptType.Range:
                    return 2;
                default:
                    throw new EnumNotImplementedException<PromptType>(promptType);
            }
        }

        /// <summary>
        /// Only Multiple keeps the caller's minimum, which is not range-checked. Single, FreeText
        /// and Hierarchical need one value and Range needs two.
        /// </summary>
        static int GetCorrectMinSelection(PromptType promptType, int minSelection)
        {
            switch (promptType)
            {
                case PromptType.Hierarchical:
                case PromptType.Single:
                case PromptType.FreeText:
                    return 1;
                case PromptType.Multiple:
                    return minSelection;
                case PromptType.Range:
                    return 2;
                default:
                    throw new EnumNotImplementedException<PromptType>(promptType);
            }
        }

        /// <summary>
        /// FreeText never loads data automatically; for other types the requested flag is kept.
        /// </summary>
        static bool GetCorrectLoadAutomatically(PromptType promptType, bool loadAutomatically)
        {
            return promptType != PromptType.FreeText && loadAutomatically;
        }

        /// <summary>
        /// Gives the localized resource text for each prompt type; ToJsonBundle uses it for the
        /// display name of each type.
        /// </summary>
        internal static string GetDisplayName(PromptType promptType)
        {
            switch (promptType)
            {
                case PromptType.Range:
                    return Resources.PromptType_Range;
                case PromptType.Single:
                    return Resources.PromptType_Single;
                case PromptType.Multiple:
                    return Resources.PromptType_Multiple;
                case PromptType.FreeText:
                    return Resources.PromptType_FreeText;
                case PromptType.Hierarchical:
                    return Resources.PromptType_Hierarchical;
                default:
                    throw new EnumNotImplementedException<PromptType>(promptType);
            }
        }

        /// <summary>
        /// Writes one Value element with the invariant-culture text of value. Convert.ToString
        /// turns a null value into an empty string.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal static void SerializeLegacyValues(XmlWriter writer, object value)
        {
            writer.WriteElementString(ValueXml, Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Lazily converts each Values/Value text to a typed object by letting valueType visit an
        /// InvariantPromptValueParser; a parse failure appears only when the sequence is
        /// enumerated.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal static IEnumerable<object> DeserializeLegacyValues(DataValueType valueType, XmlNode element)
        {
            // Legacy support for existing prompt definitions where the selected values were stored in Values/Value elements.
            return element.SelectElements("Values/Value").Select(
                valueElement => new InvariantPromptValueParser(valueElement.InnerText)).Select(valueType.Accept);
        }

        /// <summary>
        /// Writes InternalKey and a list of display/name bundles for the types alongside the fields
        /// the JSON constructor reads back. Selected values and the relation path are not written.
        /// </summary>
        internal JsonBundle ToJsonBundle()
        {
            var bundle = new JsonBundle();
            bundle[DescriptionXml] = Description;
            bundle[DisplayNameXml] = DisplayName;
            bundle[NameXml] = Name;
            bundle[IndexXml] = Index;
            bundle[nameof(InternalKey)] = InternalKey;
            if (MaxSelectionCount != null)
            {
                bundle[MaxSelectionCountXml] = MaxSelectionCount.Value;
            }
            bundle[MinSelectionCountXml] = MinSelectionCount;
            bundle[OrderPriorityXml] = OrderPriority;
            bundle[ParameterTypeXml] = ParameterType;
            var promptBundles = new List<JsonBundle>();
            foreach (var promptType in PromptTypes)
            {
                var promptBundle = new JsonBundle();
                promptBundle[DisplayNameXml] = GetDisplayName(promptType);
                promptBundle[NameXml] = promptType.ToString();
                promptBundles.Add(promptBundle);
            }
            bundle[PromptTypesXml] = promptBundles;
            // This joined string, not the PromptTypes list above, is what the JSON constructor
            // parses.
            bundle["PromptTypeNames"] = WriteToString(PromptTypes);
            bundle[SelectedPromptTypeXml] = SelectedPromptType.ToString();
            bundle[TableNameXml] = TableName;
            // TypeName is written because the JSON constructor resolves it with
            // DataValueType.FromTypeName.
            bundle[ValueTypeXml] = ValueType.TypeName;
            bundle[CanLoadDataXml] = CanLoadData;
            bundle[LoadDataAutomaticallyXml] = LoadDataAutomatically;
            bundle[ExternalValueParsingXml] = ExternalValueParsing;
            return bundle;
        }

        /// <summary>
        /// Fails for where-type prompts. It passes only the raw Value of each selected value,
        /// leaving out display names and paths.
        /// </summary>
        internal SqlParameterValue AsSqlParameterValue()
        {
            Robustness.Validate(IsNamedParameterType, "SqlParameterValues can only be created for named prompt definitions.");
            return SqlQueryFactory.CreateParameterValue(ValueType, SelectedValues.Select(pv => pv.Value));
        }

        private static IEnumerable<PromptValue> DeserializeValues(DataValueType valueType, XmlNode element)
        {
            // The Values element is required. A definition without it cannot be read, even with no
            // selected values.
            var valuesElement = element.SelectRequiredElement(ValuesXml);

            var typeAttribute = valuesElement.Attributes[TypeOfValueXml];
            // The attribute must match "PromptValue" exactly; any other value, or no attribute,
            // makes the reader fall back to the legacy Values/Value elements.
            if (typeAttribute != null && typeAttribute.Value == PromptValue.PromptValueXml)
            {
                return
                    element.SelectElements("Values/" + PromptValue.PromptValueXml).Select(
                        e => new PromptValue(e, valueType));
            }
            // Legacy values get no display names and no path; each one is wrapped with only its
            // typed Value set.
            return DeserializeLegacyValues(valueType, element).Select(value => new MutablePromptValue {Value = value}.AsImmutable());
        }

        /// <summary>
        /// A PromptValue writes its full element pair; any other object is written as one legacy
        /// Value element.
        /// </summary>
        private static void SerializeValue(XmlWriter writer, object value, DataValueType dataValueType)
        {
            if (value is PromptValue)
            {
                ((PromptValue) value).WriteToXml(writer, dataValueType);
            }
            else
            {
                SerializeLegacyValues(writer, value);
            }
        }

        /// <summary>
        /// Returns a lazy sequence; for example, "Single;Multiple" yields Single then Multiple.
        /// Parsing is case-sensitive and throws on an empty or unknown token when enumerated.
        /// </summary>
        static IEnumerable<PromptType> ParsePromptTypes(string str)
        {
            return str.Split(';').Select(s => (PromptType)Enum.Parse(typeof(PromptType), s));
        }

        /// <summary>
        /// Uses enum names, so [Single, Range] becomes "Single;Range".
        /// </summary>
        static string WriteToString(IEnumerable<PromptType> promptTypes)
        {
            return string.Join<PromptType>(";", promptTypes);
        }

        /// <summary>
        /// Converts values still held as strings into the prompt's value type. Values that already
        /// hold a typed object are kept as they are. Values whose text fails to parse are dropped
        /// with a warning, so the result can be shorter than the input.
        /// </summary>
        static IReadOnlyList<PromptValue> ParseValuesIfNeeded(IReadOnlyList<PromptValue> values, DataValueType valueType)
        {
            // The input list is returned unchanged for String prompts, so the null check below
            // does not run for them.
            if (valueType == DataValueType.String)
            {
                // all types are saved as strings internally
                return values;
            }
            var parsedValues = new List<PromptValue>();

            foreach (var value in values)
            {
                // This check is outside the try block, so a null entry aborts the whole conversion
                // instead of being skipped.
                Robustness.Validate(value != null, "PromptValues should not be null.");
                try
                {
                    var parsedValue = value;
                    // Only string values are parsed; for example, with a numeric value type, "5"
                    // becomes a number, 7 is kept, and "abc" throws FormatException and is
                    // dropped.
                    if (value.Value is string stringValue)
                    {
                        var mutable = parsedValue.AsMutable();
                        var typedValue = valueType.Accept(new InvariantPromptValueParser(stringValue));
                        mutable.Value = typedValue;
                        parsedValue = mutable.AsImmutable();
                    }
                    parsedValues.Add(parsedValue);
                }
                catch (FormatException)
                {
                    // The failing value is left out of the result; parsing goes on with the next
                    // one.
                    Log.WarnFormat("Could not parse prompt value: '{0}'.", value.Value);
                }
            }
            return parsedValues;
        }
    }
}
