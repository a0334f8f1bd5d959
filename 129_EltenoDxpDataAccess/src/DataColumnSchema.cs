using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;


namespace Elteno.Dxp.Data.Access {
	using Elteno.Dxp.Data.Access.Query;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Xml;

	/// <summary>
	/// Represents a column in a schema.
	/// </summary>
	///
	[DataAccessApi]
	public sealed class DataColumnSchema : IXmlSerializableObject, INamedObject {

		/// <summary>
		/// The name of the property containing the name of the measure group for this column.
		/// </summary>
		///
		public const string MeasureGroupNamePropertyName = "MeasureGroupName";

		/// <summary>
		/// The name of the property that identifies what type of cube entity this column is of the cube name is ToString is used.
		/// </summary>
		///
		public const string CubeEntityTypePropertyName = "EltenoCubeEntityType";

		/// <summary>
		/// The value for the <see cref="CubeEntityTypePropertyName"/> property indicating that the column is a measure.
		/// </summary>
		///
		public const string CubeEntityMeasure = "Measure";

		/// <summary>
		/// The value for the <see cref="CubeEntityTypePropertyName"/> property indicating that the column is a dimension.
		/// </summary>
		///
		public const string CubeEntityDimension = "Dimension";

		/// <summary>
		/// The value for the <see cref="CubeEntityTypePropertyName"/> property indicating that the column is a hierarchy.
		/// </summary>
		///
		public const string CubeEntityHierarchy = "Hierarchy";

		/// <summary>
		/// The value for the <see cref="CubeEntityTypePropertyName"/> property indicating that the column is a level.
		/// </summary>
		///
		public const string CubeEntityLevel = "Level";

		/// <summary>
		/// The value for the <see cref="CubeEntityTypePropertyName"/> property indicating that the column is a named set.
		/// </summary>
		///
		public const string CubeEntityNamedSet = "NamedSet";

		/// <summary>
		/// The name of the property containing, if not null, the display folder name for this column.
		/// </summary>
		///
		public const string CubeDisplayFolderPropertyName = "DisplayFolder";

		/// <summary>
		/// The name of the property containing the hierarchy caption.
		/// </summary>
		///
		public const string HierarchyCaptionPropertyName = "HierarchyCaption";

		/// <summary>
		/// The name of the property containing the hierarchy description.
		/// </summary>
		///
		public const string HierarchyDescriptionPropertyName = "HierarchyDescription";

		/// <summary>
		/// The name of the property containing the dimension caption.
		/// </summary>
		///
		public const string DimensionCaptionPropertyName = "DimensionCaption";

		/// <summary>
		/// The name of the property containing the dimension description.
		/// </summary>
		///
		public const string DimensionDescriptionPropertyName = "DimensionDescription";

		/// <summary>
		/// The name of the property containing the dimension unique name.
		/// </summary>
		///
		public const string DimensionUniqueNamePropertyName = "DimensionUniqueName";

		/// <summary>
		/// The name of the property for a value indicating that the column supports distinct values queries.
		/// </summary>
		///
		public const string SupportsDistinctValuesQueryPropertyName = "SupportsDistinctValuesQuery";

		/// <summary>
		/// The name of the property for a value indicating that the column supports at least sorting and range queries.
		/// </summary>
		///
		public const string SupportsRangeQueriesAndOrderByPropertyName = "SupportsRangeQueriesAndOrderBy";

		/// <summary>
		/// The name of the property for the named set evaluation context.
		/// </summary>
		///
		public const string NamedSetEvaluationContextPropertyName = "NamedSetEvaluationContext";

        /// <summary>
        /// The name of the property for the format string of the values. 
        /// </summary>
        ///
        public const string DefaultFormatStringPropertyName = "DEFAULTFORMATSTRING";

		/// <summary>
		/// The name of the property that indicates if the column should be displayed in the user interface.
		/// </summary>
		///
		public const string HideInUserInterfacePropertyName = "Elteno.HideInUI";

		/// <summary>
		/// The name of the property that indicates if the column should be excluded by default in the user interface.
		/// </summary>
		///
		public const string ExcludeByDefaultPropertyName = "Elteno.ExcludeByDefault";

		/// <summary>
		/// Internal property key, kept with the Elteno. prefix like the other keys the application
		/// reserves for itself.
		/// </summary>
		internal const string OriginalTableNamePropertyName = "Elteno.OriginalTableName";

		/// <summary>
		/// The name of the attribute for the data type.
		/// </summary>
		///
		public const string ExternalDataTypeAttributeName = "ExternalDataType";

		/// <summary>
		/// The name of the attribute for precision.
		/// </summary>
		///
		public const string ExternalPrecisionAttributeName = "ExternalPrecision";

		/// <summary>
		/// The name of the attribute for scale.
		/// </summary>
		///
		public const string ExternalScaleAttributeName = "ExternalScale";

		/// <summary>
		/// The name of the attribute specifying whether the column supports on demand filter.
		/// </summary>
		///
		public const string SupportsDataOnDemandFilterAttributeName = "SupportsDataOnDemandFilter";

		/// <summary>
		/// The name of the property that indicates the default member to use when a hierarchy is filtered.
		/// </summary>
		///
		public const string DefaultMemberAttributeName = "DEFAULTMEMBER";

		/// <summary>
		/// The name of the property that indicates the member to use as a the root member when a hierarchy is filtered.
		/// </summary>
		///
		public const string AllMemberAttributeName = "ALLMEMBER";

		/// <summary>
		/// The name of a common property that is used to attach a general description to the column.
		/// </summary>
		///
		public const string DescriptionAttributeName = "Description";

		/// <summary>
		/// The name of a common property that is used to provide the content type of the column.
		/// </summary>
		///
		public const string ContentTypeAttributeName = "ContentType";

		/// <summary>
		/// The name of a common property containing a template pointing to a URL that is used to link information for the value in the column.
		/// </summary>
		///
		public const string LinkTemplateAttributeName = "LinkTemplate";

		/// <summary>
		/// The name of a common property containing keywords associated with the column.
		/// </summary>
		///
		public const string KeywordsAttributeName = "Keywords";

		/// <summary>
		/// The name of a common property that is used to determine if geocoding (only available in map charts) is used with the column.
		/// </summary>
		///
		public const string GeocodingTypeAttributeName = "GeocodingType";

		/// <summary>
		/// The name of a common property that is used to determine the representation to look up in the geocoding provider that is used with the column.
		/// </summary>
		///
		public const string GeocodingRepresentationAttributeName = "GeocodingRepresentation";

		/// <summary>
		/// The name of a common property that is used to determine the hierarchy to lookup the geocode value for.
		/// </summary>
		///
		public const string GeocodingHierarchyNameAttributeName = "GeocodingHierarchyName";

		/// <summary>
		/// The name of a common property that is used to indicate the categorization of a column in the Elteno UI (autoshape tags).
		/// </summary>
		///
		public const string EltenoCategoryAttributeName = "EltenoCategory";

		/// <summary>
		/// The name of a common property that is used to indicate the default categorization of a column in the Elteno UI (autoshape tags).
		/// </summary>
		///
		public const string EltenoDefaultCategoryAttributeName = "EltenoDefaultCategory";


		/// <summary>
		/// The name of the property that indicates the preferred default method for most aggregations.
		/// </summary>
		public const string PreferredAggregationMethod = "PreferredAggregationMethod";

		/// <summary>
		/// The name of the property that indicates the preferred default method for most aggregations.
		/// </summary>
		public const string PreferredDefaultAggregationMethod = "PreferredDefaultAggregationMethod";

		///<summary>
		/// Common Elteno categories for columns.
		/// </summary>
		[DataAccessApi]
		public static class ColumnCategory {
			/// <summary>
			/// Represents a column containing numbers.
			/// </summary>
			public const string Numbers = "Numbers";

			/// <summary>
			/// Represents a column containing currency values.
			/// </summary>
			public const string Currency = "Currency";

			/// <summary>
			/// Represents a column containing time values.
			/// </summary>
			public const string Time = "Time";

			/// <summary>
			/// Represents a column containing location values.
			/// </summary>
			public const string Location = "Location";

			/// <summary>
			/// Represents a column containing categories.
			/// </summary>
			public const string Categories = "Categories";

			/// <summary>
			/// Represents a column containing identifiers.
			/// </summary>
			public const string Identifiers = "Identifiers";

			/// <summary>
			/// Represents a column containing text.
			/// </summary>
			public const string Text = "Text";

			/// <summary>
			/// Represents a column containing images.
			/// </summary>
			public const string Images = "Images";

			/// <summary>
			/// Represents a column containing binary data blobs.
			/// </summary>
			public const string Binary = "Binary";
		}

        /// <summary>
        /// Element names for the saved format of user-defined attributes; the reader and the writer
        /// must use the same pair.
        /// </summary>
        private const string UserDefinedAttributesXml = "UserDefinedAttributes";
        private const string UserDefinedAttributesItemXml = "Item";

        private readonly ReadOnlyAttributes attributes;
		private readonly string name;
		private readonly string uniqueDisplayName;
		private readonly string displayName;
		private readonly string caption;
		private readonly DataValueType valueType;
		private readonly ReadOnlyAttributes userDefinedAttributes;

		internal DataColumnSchema(XmlElement element) {

			name = element.ReadAttribute("Name");
			uniqueDisplayName = element.ReadAttribute("UniqueDisplayName");
			displayName = element.ReadAttribute("DisplayName");
			caption = element.ReadAttribute("Caption");

			string typeName = element.ReadAttribute("ValueType");
			// A missing or empty ValueType attribute leaves valueType at its default.
			if (!string.IsNullOrEmpty(typeName)) {
				valueType = DataValueType.FromTypeName(typeName);
			}
			this.attributes = new ReadOnlyAttributes(element.ReadStringDictionary("Attributes/Attribute"));
            // User-defined attributes are kept apart from Attributes and go to their own XML
            // element.
            this.userDefinedAttributes = new ReadOnlyAttributes(element.ReadStringDictionary($"{UserDefinedAttributesXml}/{UserDefinedAttributesItemXml}"));
		}

		internal DataColumnSchema(string name, string uniqueDisplayName, string caption, string displayName, DataValueType valueType, IDictionary<string, string> attributes, IDictionary<string, string> userDefinedAttributes) {
			this.name = name;
			this.uniqueDisplayName = uniqueDisplayName;
			this.displayName = displayName;
			this.caption = caption;
			this.valueType = valueType;
			this.attributes = new ReadOnlyAttributes(attributes);
			this.userDefinedAttributes = new ReadOnlyAttributes(userDefinedAttributes);
		}

		/// <summary>
		/// Gets the dictionary of attributes that was read from the database. Note that attributes will always be read in
		/// case-insensitive mode i.e. you can get an attribute value via either its original or upper-case name.
		/// </summary>
		///
		public IDictionary<string, string> Attributes {
			get {
				return this.attributes;
			}
		}

		/// <summary>
		/// An <c>INamedObject</c> implementation returning the name. Note that while all column names are unique, adapters are allowed to change the names (such as,
		/// creating a unique display name for a column).
		/// </summary>
		///
		public string Name {
			get {
				return this.name;
			}
		}

		/// <summary>
		/// A property indicating the type of the column.
		/// </summary>
		///
		public DataValueType ValueType {
			get {
				return this.valueType;
			}
		}

		/// <summary>
		/// The display name of the column. This is the optimal way of showing the column in most user interfaces,
		/// especially when used in conjunction with well chosen colors. The name should not contain any LF or empty strings.
		///
		/// Examples of potential display names are AdventureWorks.Customer.Id, Customer.Id, Id, Customer.
		///
		/// Should never be used as an identifier for a unique column (implementation requirements). Use the Name,
		/// or the Handle property instead. This property has been designed to improve the readability in generic
		/// user interfaces, and will most likely not be unique when presenting lists of only column names.
		/// </summary>
		///
		public string DisplayName {
			get {
				return this.displayName;
			}
		}

        
        /// <summary>
		/// A true unique name, typically the combination of the schema/cat/% and the column name.
		///
		/// Should never be showed to the user.
		/// </summary>
		public string UniqueDisplayName
        {
			get {
				return this.uniqueDisplayName;
			}
		}

		/// <summary>
		/// The caption of the column, typically a "better" and more readable description.
		/// </summary>
		///
		public string Caption {
			get {
				return this.caption;
			}
		}

		internal bool SupportsPrompting {
			get {
				// A column can be prompted only when it is visible and filterable.
				return !HideInUI && SupportsFilter;
			}
		}

		internal bool SupportsOnDemandFilter {
			get {
				// A Bool column has only two values, so on-demand filtering adds nothing and the
				// choice is always all or none.
				if (ValueType == DataValueType.Bool) { // no values: always show all/none
					return false;
				}
				return SupportsFilter;
			}
		}

		internal bool SupportsFilter {
			get {
				string value;
				// Only an explicit "false", in any letter case, turns off filtering; an absent
				// flag or any other value leaves it on.
				if (Attributes.TryGetValue(SupportsDataOnDemandFilterAttributeName, out value) && bool.FalseString.Equals(value, StringComparison.OrdinalIgnoreCase)) {
					return false;
				}

				if (Attributes.TryGetValue(CubeEntityTypePropertyName, out value)) {
					// Measures and named sets cannot be filtered on their values. Other cube
					// entity types fall through to the value type check.
					if (value.Equals(CubeEntityMeasure, StringComparison.OrdinalIgnoreCase) ||
					    value.Equals(CubeEntityNamedSet, StringComparison.OrdinalIgnoreCase)) {
						return false;
					}
				}
				// Binary columns are never filterable.
				return ValueType != DataValueType.Binary;
			}
		}

		internal bool HideInUI {
			get {
				return GetBoolAttribute(HideInUserInterfacePropertyName, false);
			}
		}

		internal bool ExcludeByDefault {
			get {
				return GetBoolAttribute(ExcludeByDefaultPropertyName, false);
			}
		}

		internal ReadOnlyAttributes UserDefinedAttributes {
			get {
				return this.userDefinedAttributes;
			}
		}

		internal bool SupportsDistinctValuesQueries {
			get {
				// Defaults to true, so these queries are assumed to be supported unless the
				// attribute explicitly says false.
				return GetBoolAttribute(SupportsDistinctValuesQueryPropertyName, true);
			}
		}

		internal bool SupportsRangeQueriesAndOrderBy {
			get {
				return GetBoolAttribute(SupportsRangeQueriesAndOrderByPropertyName, true);
			}
		}

		/// <summary>
		/// Serializes the object to XML.
		/// </summary>
		///
		/// <param name="writer">The XML writer.</param>
		///
		public void WriteToXml(XmlWriter writer) {
			writer.WriteStartElement("DataColumnSchema");

			writer.WriteAttributeIfNotNullOrEmpty("Name", this.name);
			writer.WriteAttributeIfNotNullOrEmpty("UniqueDisplayName", this.uniqueDisplayName);
			writer.WriteAttributeIfNotNullOrEmpty("DisplayName", this.displayName);
			writer.WriteAttributeIfNotNullOrEmpty("Caption", this.caption);
			// This dereferences valueType, so a column whose ValueType was never set cannot be
			// written.
			writer.WriteAttributeIfNotNullOrEmpty("ValueType", this.valueType.TypeName);
			writer.WriteStringDictionary("Attributes", "Attribute", this.attributes);

            writer.WriteStringDictionary(UserDefinedAttributesXml, UserDefinedAttributesItemXml, this.UserDefinedAttributes); 

            writer.WriteEndElement();
		}

		internal MutableDataColumnSchema AsMutable() {
			// The copy is by value, so changes to the mutable schema leave this instance
			// unchanged.
			MutableDataColumnSchema mutableSchema = new MutableDataColumnSchema(name, valueType) {
				UniqueDisplayName = uniqueDisplayName,
				Caption = caption,
				DisplayName = displayName,
			};
			foreach (KeyValuePair<string, string> keyValuePair in this.attributes) {
				// Add throws on duplicate keys. Case-insensitive lookup means keys differing only
				// in case could collide here.
				mutableSchema.Attributes.Add(keyValuePair.Key, keyValuePair.Value);
			}
			foreach (KeyValuePair<string, string> keyValuePair in this.userDefinedAttributes) {
				mutableSchema.UserDefinedAttributes.Add(keyValuePair.Key, keyValuePair.Value);
			}
			return mutableSchema;
		}

		internal string GetDisplayName() {
			// Falls back to Name when no display name was set.
			return this.DisplayName ?? this.Name;
		}

		internal bool TryGetExternalTypeInfo(out ExternalTypeInfo info) {
			string typeName;
			// External type info exists only if the data type attribute is present; precision and
			// scale are optional and are left null when missing or not integers.
			if (attributes.TryGetValue(ExternalDataTypeAttributeName, out typeName)) {
				int? precision = null;
				int? scale = null;
                int localPrecision;
				if(TryGetIntAttribute(ExternalPrecisionAttributeName, out localPrecision)) {
					precision = localPrecision;
				}
                int localScale;
				if (TryGetIntAttribute(ExternalScaleAttributeName, out localScale)) {
					scale = localScale;
				}
				info = new ExternalTypeInfo(typeName, precision, scale);
				return true;
			}
			info = null;
			return false;
		}

		private bool TryGetIntAttribute(string key, out int value) {
			string precision;
			// Parsed with the invariant culture so a stored value such as "18" reads the same on
			// every machine.
			if (attributes.TryGetValue(key, out precision) && Int32.TryParse(precision, NumberStyles.Integer, Localization.InvariantCulture, out value)) {
				return true;
			}
			value = 0;
			return false;
		}

		private bool GetBoolAttribute(string key, bool defaultValue) {
			string supportsOnDemand;
			bool supports;
			// A value that is not "true" or "false" in any letter case counts as missing, and the
			// default is returned.
			if (attributes.TryGetValue(key, out supportsOnDemand) && bool.TryParse(supportsOnDemand, out supports)) {
				return supports;
			}
			return defaultValue;
		}
	}
}
