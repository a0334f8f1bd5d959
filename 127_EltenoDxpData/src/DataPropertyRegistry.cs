/*
 * Holds the document's data properties in three sub-registries: one for columns, one for tables
 * and one for analyses. Each is keyed by lowercase name, so lookups ignore case. Each sub-registry
 * keeps an undoable keyed collection as the stored truth and derives a cached immutable hashtable
 * of wrapped entries from it. Column and table lookups read that hashtable first, while analysis
 * lookups and all edits go straight to the collection. Defaults are added at construction and
 * again when a document is loaded, where service-registered properties are also added, some values
 * are filled from settings and retired column names are purged. Import code calls in to convert
 * incoming values and register unknown column and table properties.
 */
namespace Elteno.Dxp.Data
{
	using System;
	using System.Collections.Generic;

	using Elteno.Dxp.Data.Access;
	using Elteno.Dxp.Data.Collections;
	using Elteno.Dxp.Data.DataProperties;
	using Elteno.Dxp.Data.Expressions;
	using Elteno.Dxp.Data.Formatters;
	using Elteno.Dxp.Data.Properties;
	using Elteno.Dxp.Data.Transformations;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.ImmutableCollections;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Framework.Preferences;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// Defines a container class for data properties.
	/// A data property is a name-value pair associated with a specific data property class.
	/// Three property classes are currently defined; <see cref="DataPropertyClass.Column" />,
	/// <see cref="DataPropertyClass.Table" />, and <see cref="DataPropertyClass.Analysis" />.
	/// The data property registry, normally accessed through the <see cref="DataPropertyRegistry">DataManager.DataPropertyRegistry</see> property,
	/// can contain all properties, regardless of property class.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(6, 0)]
	public sealed class DataPropertyRegistry : DocumentNode, IDataPropertyRegistry
	{
		/// <summary>
		/// The three sub-registries are child nodes created once and never replaced. Every lookup,
		/// edit and event relay goes through them, so they must exist before anything else in the
		/// constructors runs.
		/// </summary>
		private readonly SubRegistry columnProperties;
		private readonly SubRegistry tableProperties;
		private readonly SubRegistry analysisProperties;

		/// <summary>
		/// Name of one default analysis property, added by ListDefaultDocumentProperties with
		/// standard and persistent attributes; kept as a constant so other code in the assembly can
		/// refer to the same key.
		/// </summary>
		internal const string VersionEnabled = "elteno.versioning.enabled";

		/// <summary>
		/// Creates a new default instance of DataPropertyRegistry.
		/// </summary>
		internal DataPropertyRegistry()
		{
			// Sub-registries are created first because the InitializeEventRelays triggers read
			// these fields and AddDefaultProperties writes into their collections; changing the
			// order would hand those steps null fields.
			CreateReadOnlyProperty(PropertyNames.ColumnProperties, new SubRegistry(), out columnProperties);
			CreateReadOnlyProperty(PropertyNames.TableProperties, new SubRegistry(), out tableProperties);
			CreateReadOnlyProperty(PropertyNames.AnalysisProperties, new SubRegistry(), out analysisProperties);

			this.InitializeEventRelays();

			// Fills each class with its defaults. AddPropertyIfNotPresent makes this repeatable,
			// which matters because ResolveCompatibility calls it again on loaded documents.
			this.AddDefaultProperties();
		}

		/// <summary>
		/// Creates an instance of DataPropertyRegistry for deserialization.
		/// </summary>
		/// <param name="info">SerializationInfo instance.</param>
		/// <param name="context">StreamingContext instance.</param>
		private DataPropertyRegistry(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
			// Reads back under the same property names, in the same order, that GetObjectData
			// writes. Defaults are not added here; ResolveCompatibility adds them once the node is
			// in a document.
			this.DeserializeReadOnlyProperty(info, context, PropertyNames.ColumnProperties, out this.columnProperties);
			this.DeserializeReadOnlyProperty(info, context, PropertyNames.TableProperties, out this.tableProperties);
			this.DeserializeReadOnlyProperty(info, context, PropertyNames.AnalysisProperties, out this.analysisProperties);

			// Relays are runtime wiring that is not stored in the stream, so they are rebuilt
			// after every deserialization.
			this.InitializeEventRelays();
		}

		/// <summary>
		/// Exposes the sub-registry node for the Column class; GetDictionary and GetHashtable read
		/// its collection and hashtable directly through the field.
		/// </summary>
		internal SubRegistry ColumnProperties
		{
			get { return this.columnProperties; }
		}

		internal SubRegistry TableProperties
		{
			get { return this.tableProperties; }
		}

		/// <summary>
		/// Exposes the sub-registry for the Analysis class.
		/// </summary>
		internal SubRegistry DocumentProperties
		{
			get { return this.analysisProperties; }
		}

		#region IDataPropertyRegistry Members

		/// <summary>
		/// Interface lookup that prefers the cached hashtable. For Column and Table a hit returns
		/// the RegisteredDataProperty wrapper. For Analysis, GetHashtable yields null, so the call
		/// drops to the public GetProperty, which returns the bare DataProperty or throws
		/// KeyNotFoundException. A hashtable miss also falls through, so the collection is
		/// consulted before throwing.
		/// </summary>
		IDataProperty IDataPropertyRegistry.GetProperty(DataPropertyClass propertyClass, string propertyName)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("propertyName", propertyName);
			ImmutableDictionary<string, RegisteredDataProperty> content = GetHashtable(propertyClass);
			RegisteredDataProperty result;
			// Keys in both the hashtable and the collection are lowercase, so "ColumnType" and
			// "columntype" find the same entry.
			if (content != null && content.TryGetValue(propertyName.ToLowerInvariant(), out result))
			{
				return result;
			}
			return GetProperty(propertyClass, propertyName);
		}

		IEnumerable<IDataProperty> IDataPropertyRegistry.GetProperties(DataPropertyClass dataPropertyClass)
		{
			foreach (DataProperty property in GetProperties(dataPropertyClass))
			{
				yield return property;
			}
		}

		/// <summary>
		/// Same two-stage search as GetProperty, but reports absence with false instead of
		/// throwing. The out value is the wrapper when found in the hashtable and the raw
		/// DataProperty when found only in the collection.
		/// </summary>
		bool IDataPropertyRegistry.TryGetProperty(DataPropertyClass propertyClass, string propertyName, out IDataProperty property)
		{
			RegisteredDataProperty tmpProperty;
			ImmutableDictionary<string, RegisteredDataProperty> content = this.GetHashtable(propertyClass);
			if (content != null && content.TryGetValue(propertyName.ToLowerInvariant(), out tmpProperty))
			{
				property = tmpProperty;
				return true;
			}

			DataProperty tmpProperty2;
			// Reached for Analysis, which has no hashtable, and for names the hashtable does not
			// hold. The public overload validates the name and searches the collection.
			if (this.TryGetProperty(propertyClass, propertyName, out tmpProperty2))
			{
				property = tmpProperty2;
				return true;
			}

			property = null; // compilation safety
			return false;
		}

		/// <summary>
		/// Lazy iterator: nothing runs, including the predicate, until the caller enumerates. It
		/// yields the caller's names in their original spelling and order, skipping names that are
		/// unregistered or fail the predicate. The predicate sees wrappers for Column and Table and
		/// plain DataProperty instances for Analysis.
		/// </summary>
		IEnumerable<string> IDataPropertyRegistry.FilterProperties(DataPropertyClass propertyClass, IEnumerable<string> propertyNames, Predicate<IDataProperty> predicate)
		{
			var hashtable = GetHashtable(propertyClass);
			// The hashtable is null only for Analysis, so this branch covers Column and Table.
			if (hashtable != null)
			{
				foreach (var propertyName in propertyNames)
				{
					RegisteredDataProperty property;
					if (hashtable.TryGetValue(propertyName.ToLowerInvariant(), out property) && predicate(property))
					{
						yield return propertyName;
					}
				}
			}
			else
			{
				var dictionary = this.GetDictionary(propertyClass);
				foreach (var propertyName in propertyNames)
				{
					DataProperty property;
					if (dictionary.TryGetValue(propertyName.ToLowerInvariant(), out property) && predicate(property))
					{
						yield return propertyName;
					}
				}
			}
		}

		IDataPropertyContainer IDataPropertyRegistry.GetStandardProperties()
		{
			return this.GetStandardProperties();
		}

		/// <summary>
		/// A registry already in snapshot state is returned as is; otherwise the caller gets a
		/// SnapshotRegistry wrapper. Either way the result is an IDataPropertyRegistry, and the
		/// call may be repeated freely.
		/// </summary>
		IDataPropertyRegistry IDataPropertyRegistry.CreateSnapshotSafe()
		{
			return this.InternalNodeState == InternalNodeState.Snapshot ? (IDataPropertyRegistry)this : new SnapshotRegistry(this);
		}

		#endregion

		/// <summary>
		/// Forwards each interface call to the registry reached through a DocumentNodeHandle.
		/// ContainsProperty, GetProperty, GetStandardProperties and GetProperties go to the
		/// registry's own public or internal members. TryGetProperty and FilterProperties cast to
		/// the interface, so they take the hashtable-first paths and may return wrappers.
		/// </summary>
		private class SnapshotRegistry : IDataPropertyRegistry
		{
			/// <summary> Handle that will keep the original registry's snapshot valid. </summary>
			private readonly DocumentNodeHandle<DataPropertyRegistry> handle;

			/// <summary>
			/// Create a new snapshot of the current node
			/// </summary>
			public SnapshotRegistry(DataPropertyRegistry registry)
			{
				// The handle is taken once, at construction; every later call reaches the registry
				// through it.
				this.handle = new DocumentNodeHandle<DataPropertyRegistry>(registry);
			}

			#region IDataPropertyRegistry Members

			public bool ContainsProperty(DataPropertyClass propertyClass, string propertyName)
			{
				return this.handle.Node.ContainsProperty(propertyClass, propertyName);
			}

			public IDataProperty GetProperty(DataPropertyClass propertyClass, string propertyName)
			{
				return this.handle.Node.GetProperty(propertyClass, propertyName);
			}

			public bool TryGetProperty(DataPropertyClass propertyClass, string propertyName, out IDataProperty property)
			{
				return ((IDataPropertyRegistry)handle.Node).TryGetProperty(propertyClass, propertyName, out property);
			}

			public IDataPropertyContainer GetStandardProperties()
			{
				return this.handle.Node.GetStandardProperties();
			}

			public IEnumerable<IDataProperty> GetProperties(DataPropertyClass propertyClass)
			{
				return this.handle.Node.GetProperties(propertyClass);
			}

			/// <summary>
			/// Already a snapshot wrapper, so it returns itself instead of wrapping again.
			/// </summary>
			public IDataPropertyRegistry CreateSnapshotSafe()
			{
				return this;
			}

			public IEnumerable<string> FilterProperties(DataPropertyClass propertyClass, IEnumerable<string> propertyNames, Predicate<IDataProperty> predicate)
			{
				return ((IDataPropertyRegistry)handle.Node).FilterProperties(propertyClass, propertyNames, predicate);
			}

			#endregion
		}

		#region PropertyNames
		/// <summary>
		/// Contains the names of properties, property categories and other children of DataPropertyRegistry.
		/// </summary>
		[ApiVersion("2.0")]
		public abstract new class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// PropertyName for ColumnProperties
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName ColumnProperties = DocumentNode.PropertyNames.CreatePropertyName("ColumnProperties");

			/// <summary>
			/// PropertyName for TableProperties
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName TableProperties = DocumentNode.PropertyNames.CreatePropertyName("TableProperties");

			/// <summary>
			/// PropertyName for DocumentProperties
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName AnalysisProperties = DocumentNode.PropertyNames.CreatePropertyName("AnalysisProperties");

			/// <summary>
			/// The default constructor is made protected to prevent creating instances of PropertyNames.
			/// </summary>
			protected PropertyNames() { }
		}
		#endregion

		#region API Material

		/// <summary>
		/// Adds a property to the specified data property class. This method is only useful for user defined properties.
		/// </summary>
		/// <exception cref="ArgumentException">If a property with the same name already exists.</exception>
		/// <param name="propertyClass">The data property class to add the property to</param>
		/// <param name="dataProperty">an instance of DataProperty</param>
		[ApiVersion("2.0")]
		public void AddProperty(DataPropertyClass propertyClass, DataProperty dataProperty)
		{
			// Validation comes before reading Name, so a null argument fails here rather than on
			// the dereference.
			Robustness.ValidateArgumentNotNull("dataProperty", dataProperty);

			//NOTE: THIS IS DUPLICATED IN GROUP 'AddPropertyIfNotPresent'
			var propertyName = dataProperty.Name.ToLowerInvariant();
			// Reserved names are rejected before the duplicate check. For Column that means any
			// name in either retired set, for example "binlimits" or "isleafkey", matched without
			// regard to case.
			if (ReservedPropertyName(propertyClass, propertyName))
			{
				throw ExceptionHelper.Argument(GetReservedPropertyNameNotAllowedErrorMessage(propertyClass, propertyName));	
			}

			UndoableKeyedCollection<string, DataProperty> dictionary = this.GetDictionary(propertyClass);
			// The duplicate test uses the lowercased key. Adding a column property named "NAME"
			// throws because the default "Name" already sits under "name".
			if (!dictionary.ContainsKey(propertyName))
			{
				dictionary.Add(dataProperty);
			}
			else
			{
				throw ExceptionHelper.Argument("A property with the same name already exists: {0}", propertyName);
			}
		}

        /// <summary>
        /// Removes a property from the specified data property class.
        /// If the same data property instance was added to several property classes, 
        /// the property will be removed from all classes.
        /// </summary>
        /// <param name="propertyClass">The data property class to remove the property from</param>
        /// <param name="dataProperty">an instance of DataProperty</param>
        [ApiVersion("2.0")]
        public void RemoveProperty(DataPropertyClass propertyClass, DataProperty dataProperty)
        {
            // Only the name is used, so removing by instance removes whatever entry holds that
            // name in the class, even if it is a different instance.
            Robustness.ValidateArgumentNotNull("dataProperty", dataProperty);
            RemoveProperty(propertyClass, dataProperty.Name);
		}

        /// <summary>
        /// Removes a property with a specified name from the specified data property class.
        /// If the same property was added to several property classes, 
        /// the property will be removed from all classes.
        /// </summary>
        /// <param name="propertyClass">The data property class to remove the property from</param>
        /// <param name="dataPropertyName">Name of the data property to remove</param>
        [ApiVersion("2.0")]
        public void RemoveProperty(DataPropertyClass propertyClass, string dataPropertyName)
        {
            // Works only on the collection of the given class. An absent name throws
            // KeyNotFoundException and a standard property throws InvalidOperationException, so
            // defaults such as "Name" or "Keywords" cannot be removed this way.
            Robustness.ValidateArgumentNotNull("dataPropertyName", dataPropertyName);

            UndoableKeyedCollection<string, DataProperty> dictionary = this.GetDictionary(propertyClass);
            
            string nameToLower = dataPropertyName.ToLowerInvariant();
			if (!dictionary.ContainsKey(nameToLower))
			{
                throw new KeyNotFoundException("The property does not exists in the collection.");
            }

            if (dictionary[nameToLower].IsStandard)
            {
                throw new InvalidOperationException("The data property is a standard property and may not be removed.");
            }
            dictionary.Remove(nameToLower);
        }

		/// <summary>
        /// Gets all properties of the specified data property class.
		/// </summary>
        /// <param name="propertyClass">The data property class of interest</param>
        /// <returns>An enumerable of data properties</returns>
        [ApiVersion("2.0")]
        public IEnumerable<DataProperty> GetProperties(DataPropertyClass propertyClass)
        {
			// Returns the class's live collection rather than a copy, so later additions and
			// removals show through to the caller.
			return this.GetDictionary(propertyClass);
        }

		/// <summary>
		/// Gets the specified property of the given data property class.
		/// </summary>
		/// <param name="propertyClass">The data property class of interest</param>
		/// <param name="propertyName">Name of the property to get</param>
		/// <param name="property">The data property, or null if not found.</param>
		/// <returns>True if property was found</returns>
		[ApiVersion("2.0")]
		public bool TryGetProperty(DataPropertyClass propertyClass, string propertyName, out DataProperty property)
		{
            // Null or empty names are rejected here; the interface TryGetProperty reaches this
            // overload only after its hashtable check.
            Robustness.ValidateArgumentNotNullOrEmptyString("propertyName", propertyName);
            return this.GetDictionary(propertyClass).TryGetValue(propertyName.ToLowerInvariant(), out property);
		}

		/// <summary>		
		/// Tests if the DataPropertyRegistry contains a property with a specific name and of a particular
		/// property class.
		/// </summary>
		/// <param name="propertyClass">The class of data property to check, <see cref="DataPropertyClass" /></param>
		/// <param name="propertyName">The name of the property to check</param>
		/// <returns>True if the data property exists, otherwise false</returns>
		[ApiVersion("2.0")]
		public bool ContainsProperty(DataPropertyClass propertyClass, string propertyName)
		{
            Robustness.ValidateArgumentNotNullOrEmptyString("propertyName", propertyName);

			// Column and Table answer from the cached hashtable; Analysis, whose hashtable is
			// null, answers from the collection.
			var hashtable = GetHashtable(propertyClass);
			if (hashtable != null)
			{
				return hashtable.ContainsKey(propertyName.ToLowerInvariant());
			}

			return GetDictionary(propertyClass).ContainsKey(propertyName.ToLowerInvariant());
		}

		/// <summary>		
		/// Gets the specified data property, of a particular class, from the data property registry.
		/// </summary>
		/// <param name="propertyClass">The class of data property to check, <see cref="DataPropertyClass" /></param>
		/// <param name="propertyName">Name of the property</param>
		/// <returns>The data property instance. An exception will be thrown if the property does not exist.</returns>
		[ApiVersion("2.0")]
		public DataProperty GetProperty(DataPropertyClass propertyClass, string propertyName)
		{
			// Reads only the collection, never the hashtable, so it returns the stored
			// DataProperty rather than a wrapper.
			Robustness.ValidateArgumentNotNullOrEmptyString("propertyName", propertyName);
			DataProperty result;
			if (GetDictionary(propertyClass).TryGetValue(propertyName.ToLowerInvariant(), out result))
			{
				return result;
			}
			throw new KeyNotFoundException(
string.Format(global::System.Globalization.CultureInfo.InvariantCulture, "The property named '{0}' could not be found.", propertyName));
		}

        #endregion API Material

        #region Internal Material

        /// <summary>
        /// Decides which names may not be added to a class. AddProperty turns a true result into an
        /// exception, while the import paths turn it into a report notice or warning and skip the
        /// name.
        /// </summary>
        internal static bool ReservedPropertyName(DataPropertyClass dataPropertyClass, string propertyName)
        {
			//NOTE: IF YOU UPDATE THIS, PLEASE ALSO TAKE A LOOK AT THE METHOD 'GetReservedPropertyNameNotAllowedErrorMessage'
			switch (dataPropertyClass)
            {
                case DataPropertyClass.Column:
                    return DefaultColumnPropertiesNoLongerInUse.IsReservedPropertyName(propertyName);
                case DataPropertyClass.Table:
                    // These are case-insensitive sets; whatever names they hold decide the answer
                    // for Table and Analysis.
                    return RemovedDefaultTableProperties.Contains(propertyName);
                case DataPropertyClass.Analysis:
                    return RemovedDefaultDocumentProperties.Contains(propertyName);
                default:
                    return false;
            }
        }

		/// <summary>
		/// Builds the localized rejection text with the name filled in. An unknown class throws
		/// NotImplementedException here, while ReservedPropertyName simply answers false for it.
		/// </summary>
		internal static string GetReservedPropertyNameNotAllowedErrorMessage(DataPropertyClass dataPropertyClass, string propertyName)
		{
			//NOTE: IF YOU UPDATE THIS, PLEASE ALSO TAKE A LOOK AT THE METHOD 'ReservedPropertyName'
			switch (dataPropertyClass)
			{
				case DataPropertyClass.Analysis:
					return Localization.Format(Resources.DataPropertyRegistry_NotAllowedToAddDocumentPropertyWithReservedName, propertyName);
				case DataPropertyClass.Column:
					return Localization.Format(Resources.DataPropertyRegistry_NotAllowedToAddColumnPropertyWithReservedName, propertyName);
				case DataPropertyClass.Table:
					return Localization.Format(Resources.DataPropertyRegistry_NotAllowedToAddTablePropertyWithReservedName, propertyName);
				default:
					throw new NotImplementedException(dataPropertyClass.ToString() + " is not a supported DataPropertyClass member");
			}
		}

		/// <summary>
		/// Builds new DataProperty instances on every call, so callers may add them to a collection
		/// or change their values without affecting another call's result. Most entries share the
		/// standard, persistent, visible and searchable flags. The flags each entry adds or omits
		/// decide editing, propagation, export and display.
		/// </summary>
		internal static IList<DataProperty> ListDefaultColumnProperties()
		{
			var result = new List<DataProperty>();

			// Base flags for ordinary defaults; later entries add IsEditable or IsPropagated on
			// top.
			DataPropertyAttributes standardPersistent = DataPropertyAttributes.IsStandard | DataPropertyAttributes.IsPersistent | DataPropertyAttributes.IsVisible | DataPropertyAttributes.IsSearchable;

			// Unlike the set above, this has IsCalculated and no IsPersistent. That makes
			// ValidateSetProperty refuse writes to the property and ShouldExportProperty skip it.
			DataPropertyAttributes standardPersistentCalculated = DataPropertyAttributes.IsStandard | DataPropertyAttributes.IsVisible | DataPropertyAttributes.IsCalculated | DataPropertyAttributes.IsSearchable;

			result.Add(new DataProperty("Name", Resources.ColumnProperties_NameDescription,
										DataPropertyAttributes.IsEditable | standardPersistent, DataType.String));

			result.Add(new DataProperty("ColumnType", Resources.ColumnProperties_ColumnTypeDescription,
										standardPersistent, typeof(DataColumnType)));

			result.Add(new DataProperty("DataType", Resources.ColumnProperties_DataTypeDescription,
										standardPersistent, typeof(DataType)));

			result.Add(new DataProperty("ExternalName", Resources.ColumnProperties_ExternalNameDescription,
										standardPersistent, DataType.String));

			result.Add(new DataProperty("ExternalId", Resources.ColumnProperties_ExternalIdDescription,
										standardPersistent, DataType.String));

			result.Add(new DataProperty("IsValid", Resources.ColumnProperties_IsValidDescription,
										standardPersistentCalculated, DataType.Boolean));

			result.Add(new DataProperty("Expression", Resources.ColumnProperties_ExpressionDescription,
										standardPersistent, DataType.String));

			result.Add(new DataProperty("DerivedExpression",
										Resources.ColumnProperties_DerivedExpressionDescription, standardPersistent,
										DataType.String));

			// Comparer and Formatter hold values typed by interface and lack IsVisible, so
			// ShouldExportProperty excludes them.
			result.Add(new DataProperty("Comparer", Resources.ColumnProperties_ComparerDescription,
										DataPropertyAttributes.IsStandard | DataPropertyAttributes.IsPersistent,
										typeof(System.Collections.IComparer)));

			result.Add(new DataProperty("Formatter", Resources.ColumnProperties_FormatterDescription,
										DataPropertyAttributes.IsStandard | DataPropertyAttributes.IsPersistent,
										typeof(IDataFormatter)));

			result.Add(new DataProperty("Origin", Resources.ColumnProperties_OriginDescription,
										standardPersistent, DataType.String));

			// The only column default built with an explicit initial value, an empty string; the
			// others are built without that argument.
			result.Add(new DataProperty("Description", Resources.ColumnProperties_DescriptionDescription,
										DataPropertyAttributes.IsEditable | standardPersistent, DataType.String,
										string.Empty));


			result.Add(new DataProperty("LinkTemplate",
										Resources.ColumnProperties_LinkTemplateDescription,
										DataPropertyAttributes.IsEditable | DataPropertyAttributes.IsPropagated |
										standardPersistent, DataType.String));

			result.Add(new DataProperty("DefaultContinuousColorScheme",
										Resources.ColumnProperties_DefaultContinuousColorSchemeDescription,
										DataPropertyAttributes.IsEditable | DataPropertyAttributes.IsPropagated |
										standardPersistent, DataType.String));

			result.Add(new DataProperty("DefaultCategoricalColorScheme",
										Resources.ColumnProperties_DefaultCategoricalColorSchemeDescription,
										DataPropertyAttributes.IsEditable | DataPropertyAttributes.IsPropagated |
										standardPersistent, DataType.String));

			result.Add(new DataProperty("ContentType",
										Resources.ColumnProperties_ContentType,
										DataPropertyAttributes.IsEditable | DataPropertyAttributes.IsPropagated |
										standardPersistent, DataType.String));

			// List-valued, so ValidateSetProperty expects an IList of its value type; unlike most
			// column defaults it carries no IsSearchable flag.
			var keywords = new DataProperty("Keywords", Resources.ColumnProperties_KeywordsDescription,
									  DataPropertyAttributes.IsStandard | DataPropertyAttributes.IsPersistent |
									  DataPropertyAttributes.IsVisible | DataPropertyAttributes.IsListValued, DataType.String);
			result.Add(keywords);

			result.Add(new DataProperty("GeocodingType", Resources.ColumnProperties_GeocodingTypeDescription,
										DataPropertyAttributes.IsStandard | DataPropertyAttributes.IsPersistent |
										DataPropertyAttributes.IsVisible | DataPropertyAttributes.IsEditable |
										DataPropertyAttributes.IsPropagated, DataType.String));

			result.Add(new DataProperty("GeocodingRepresentation", Resources.ColumnProperties_GeocodingRepresentationDescription,
										DataPropertyAttributes.IsStandard | DataPropertyAttributes.IsPersistent |
										DataPropertyAttributes.IsVisible | DataPropertyAttributes.IsEditable |
										DataPropertyAttributes.IsPropagated, DataType.String));

            result.Add(new DataProperty("GeocodingHierarchyName", Resources.ColumnProperties_GeocodingHierarchyName,
										DataPropertyAttributes.IsStandard | DataPropertyAttributes.IsPersistent |
										DataPropertyAttributes.IsVisible | DataPropertyAttributes.IsEditable |
										DataPropertyAttributes.IsPropagated, DataType.String));

			// Standard and persistent but neither visible nor editable, so ShouldExportProperty
			// returns false for it and for the next entry.
			result.Add(new DataProperty("EltenoCategory", Resources.ColumnProperties_CategoryDescription, DataPropertyAttributes.IsStandard |
									DataPropertyAttributes.IsPersistent, DataType.String));

            result.Add(new DataProperty("EltenoDefaultCategory", Resources.ColumnProperties_DefaultCategoryDescription, DataPropertyAttributes.IsStandard |
                                    DataPropertyAttributes.IsPersistent, DataType.String));

            result.Add(new DataProperty("PreferredAggregationMethod", 
				Resources.ColumnProperties_PreferredAggregationMethodDescription, 
				DataPropertyAttributes.IsStandard | DataPropertyAttributes.IsPersistent | 
				DataPropertyAttributes.IsVisible | DataPropertyAttributes.IsEditable | DataPropertyAttributes.IsPropagated, 
				DataType.String));

			result.Add(new DataProperty("PreferredDefaultAggregationMethod", 
				Resources.ColumnProperties_PreferredDefaultAggregationMethodDescription, 
				DataPropertyAttributes.IsStandard | DataPropertyAttributes.IsPersistent, 
				DataType.String));

			result.Add(new DataProperty("ValidInsightPredictor",
				Resources.DataColumnProperties_ValidInsightPredictor,
				DataPropertyAttributes.IsStandard | DataPropertyAttributes.IsPersistent | DataPropertyAttributes.IsVisible | DataPropertyAttributes.IsEditable | DataPropertyAttributes.IsPropagated,
				DataType.Boolean));

			return result;
		}

		
		/// <summary>
		/// Builds new table defaults on each call. Color and Description get values after
		/// construction: black and an empty string.
		/// </summary>
		internal static IList<DataProperty> ListDefaultTableProperties()
		{
			var result = new List<DataProperty>();

			DataPropertyAttributes standardPersistentVisible = DataPropertyAttributes.IsStandard |
															   DataPropertyAttributes.IsPersistent |
															   DataPropertyAttributes.IsVisible;

			var colorProp = new DataProperty("Color", Resources.TableProperties_ColorDescription,
										DataPropertyAttributes.IsEditable | standardPersistentVisible, typeof(System.Drawing.Color));
			colorProp.Value = System.Drawing.Color.Black;
			result.Add(colorProp);

			// Calculated and not standard, so ValidateSetProperty refuses writes to it and export
			// skips it.
			result.Add(new DataProperty("Transformation", Resources.TableProperties_TransformationDescription,
										DataPropertyAttributes.IsPersistent | DataPropertyAttributes.IsVisible | DataPropertyAttributes.IsCalculated, DataType.String));

			result.Add(new DataProperty("Keywords", Resources.TableProperties_KeywordsDescription,
										DataPropertyAttributes.IsListValued | standardPersistentVisible, DataType.String));

			var distinctValuesDataProperty = new DataProperty("Description", Resources.TableProperties_DescriptionDescription,
										DataPropertyAttributes.IsEditable | standardPersistentVisible, DataType.String);
			distinctValuesDataProperty.Value = string.Empty;
			result.Add(distinctValuesDataProperty);

			result.Add(new DataProperty("ExternalId", Resources.TableProperties_ExternalIdDescription,
										standardPersistentVisible, DataType.String));

			// Carries only IsStandard: not persistent or visible, so it is never exported.
			result.Add(new DataProperty("MapChart.GeocodingColumns", "Geocoding Columns",
			                            DataPropertyAttributes.IsStandard, DataType.String));

			return result;
		}

		/// <summary>
		/// Static counterpart of GetStandardProperties. It fills an unbound container from the
		/// built-in column defaults alone, ignoring any registry instance and any custom
		/// properties. Each name gets its value when HasDefaultValue is true and null otherwise.
		/// </summary>
		internal static IDataPropertyContainer GetDefaultColumnProperties()
		{
			var result = new UnboundPropertyContainer();

			foreach (DataProperty property in ListDefaultColumnProperties())
			{
				if (property.HasDefaultValue)
				{
					result.SetProperty(property.Name, property.Value);
				}
				else
				{
					result.SetProperty(property.Name, null);
				}
			}
			return result;
		}

		/// <summary>
		/// Maps a property class to the name of the registry property that holds its sub-registry;
		/// any other value throws ArgumentException.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static PropertyName GetSubCategoryPropertyName(DataPropertyClass dataPropertyClass)
		{
			switch (dataPropertyClass)
			{
				case DataPropertyClass.Analysis:
					return PropertyNames.AnalysisProperties;
				case DataPropertyClass.Column:
					return PropertyNames.ColumnProperties;
				case DataPropertyClass.Table:
					return PropertyNames.TableProperties;
				default:
					throw ExceptionHelper.Argument("{0} is not a supported dataPropertyClass", dataPropertyClass);
			}
		}

		/// <summary>
		/// A property qualifies for export only when it is persistent, not calculated, visible and,
		/// if standard, editable. Among column defaults, "Name" passes all four. "DataType" fails
		/// the last (standard, not editable), "IsValid" fails the first two and "Comparer" fails
		/// visibility.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static bool ShouldExportProperty(DataProperty property)
		{
			Robustness.ValidateArgumentNotNull("property", property);

			if (!property.IsPersistent)
			{
				return false;
			}
			if (property.IsCalculated)
			{
				return false;
			}
			if (!property.IsUserVisible)
			{
				return false;
			}
			if (property.IsStandard && !property.IsUserEditable)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Column property names from the transformation classes plus one map-chart name, each
		/// paired with the type it is registered under; lookups ignore case.
		/// AssignPropertiesFromDataRowReader uses it to register these names with a fixed type
		/// instead of inferring one from the incoming value.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static readonly Dictionary<string, DataType> ColumnPropertiesToRegisterIfUsed = GetAllTransformationColumnProperties();

		private static Dictionary<string, DataType> GetAllTransformationColumnProperties()
		{
			return new Dictionary<string, DataType>(StringComparer.OrdinalIgnoreCase) 
			{ 
				{ PivotTransformation.ColumnCategoryProperty, DataType.String }, 
				{ PivotTransformation.SourceColumnExternalIdsProperty, DataType.String }, 
				{ PivotTransformation.SourceColumnNamesProperty, DataType.String }, 
				{ PivotTransformation.SourceColumnTypesProperty, DataType.String }, 
				{ PivotTransformation.AggregationMethodProperty, DataType.String }, 
				{ PivotTransformation.CategorySourceColumnExternalIdsProperty, DataType.String }, 
				{ PivotTransformation.CategorySourceColumnNamesProperty, DataType.String }, 
				{ PivotTransformation.CategorySourceColumnTypesProperty, DataType.String }, 
				{ PivotTransformation.CategoryValueProperty, DataType.String }, 
				{ PivotTransformation.ColumnNamingExpressionProperty, DataType.String },
				{ PivotTransformation.ConfiguredPosition, DataType.Integer },
				{ UnpivotTransformation.ColumnCategoryProperty, DataType.String }, 
				{ UnpivotTransformation.SourceColumnExternalIdsProperty, DataType.String }, 
				{ UnpivotTransformation.SourceColumnNamesProperty, DataType.String }, 
				{ UnpivotTransformation.SourceColumnTypesProperty, DataType.String }, 
				{ "MapChart.ColumnTypeId", DataType.String }
			}; 
		}

		/// <summary>
		/// Asks every property in all three classes to check itself against its own collection.
		/// </summary>
		internal void EnsureConsistency()
		{
			this.columnProperties.EnsureConsistency();
			this.tableProperties.EnsureConsistency();
			this.analysisProperties.EnsureConsistency();
		}

		/// <summary>
		/// Returns a named property's value: from the hashtable wrapper for Column and Table when
		/// cached, otherwise from the collection. A name found in neither throws
		/// KeyNotFoundException.
		/// </summary>
		internal object GetPropertyValue(DataPropertyClass dataPropertyClass, string propertyName)
		{
			var hashtable = GetHashtable(dataPropertyClass);
			if (hashtable != null)
			{
				RegisteredDataProperty result;
				if (hashtable.TryGetValue(propertyName.ToLowerInvariant(), out result))
				{
					return result.Value;
				}
			}

			DataProperty result2;
			if (this.GetDictionary(dataPropertyClass).TryGetValue(propertyName.ToLowerInvariant(), out result2))
			{
				return result2.Value;
			}
			throw new KeyNotFoundException(
string.Format(global::System.Globalization.CultureInfo.InvariantCulture, "The property named '{0}' could not be found.", propertyName));
		}

        /// <summary>
        /// Same class mapping as GetDictionary but returns the sub-registry node itself; Analysis
        /// maps to the DocumentProperties member.
        /// </summary>
        internal SubRegistry GetSubRegistry(DataPropertyClass dataPropertyClass)
        {
            switch (dataPropertyClass)
            {
                case DataPropertyClass.Analysis:
                    return this.DocumentProperties;
				case DataPropertyClass.Column:
					return this.ColumnProperties;
                case DataPropertyClass.Table:
                    return this.TableProperties;
                default:
                    throw ExceptionHelper.Argument("{0} is not a supported dataPropertyClass", dataPropertyClass);
            }
        }

		/// <summary>
		/// Builds a detached container with one entry per registered column property, whatever its
		/// IsStandard flag, so custom column properties appear too. Entries without a default value
		/// are set to null, and each call builds a new container.
		/// </summary>
		internal IDataPropertyContainer GetStandardProperties()
		{
			var result = new UnboundPropertyContainer();

			foreach (DataProperty property in this.GetProperties(DataPropertyClass.Column))
			{
				if (property.HasDefaultValue)
				{
					result.SetProperty(property.Name, property.Value);
				}
				else
				{
					result.SetProperty(property.Name, null);
				}
			}
			return result;
		}

		/// <summary>
		/// Guard for writing a property value, checked in this order: the name must be registered
		/// in the class, the property must not be calculated, null is always accepted, and the
		/// runtime type must fit. Each rejection is an ArgumentException with a localized user
		/// message attached.
		/// </summary>
		internal void ValidateSetProperty(DataPropertyClass dataPropertyClass, string name, object value)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("name", name);

			DataProperty property;
			if (!this.TryGetProperty(dataPropertyClass, name, out property))
			{
				throw ExceptionHelper.SetUserMessage(
					new ArgumentException(Localization.FormatInvariant("The property '{0}' does not exist in the DataPropertyRegistry.", name)),
					Resources.DataPropertyRegistry_NonExistingProperty,
					name);
			}

			if (property.IsCalculated)
			{
				throw ExceptionHelper.SetUserMessage(
					new ArgumentException("Cannot set the value of a calculated property."),
					Resources.DataPropertyRegistry_CannotSetCalculatedProperty,
					name);
			}

			if (value == null)
			{
				return;
			}

			// Scalar properties accept any instance whose type is assignable to ValueType,
			// including subclasses and implementations.
			Type valueType = value.GetType();
			// List-valued properties accept any IList of the value type or an IList<object>. With
			// value type T, a List<T> or a T[] passes, while a single T does not.
			if (property.IsListValued)
			{
				Type listType = typeof(IList<>).MakeGenericType(property.ValueType);
				if (!listType.IsAssignableFrom(valueType) && !typeof(IList<object>).IsAssignableFrom(valueType))
				{
					throw ExceptionHelper.SetUserMessage(
						new ArgumentException(Localization.FormatInvariant("The type '{0}' of the property value does not match the expected '{1}' type.", valueType.FullName, listType.FullName)),
						Resources.DataPropertyRegistry_ValueTypeMismatch,
						value, valueType.Name, name, property.DataType.Name);
				}
			}
			else if (!property.ValueType.IsAssignableFrom(valueType))
			{
				throw ExceptionHelper.SetUserMessage(
					new ArgumentException(Localization.FormatInvariant("The type '{0}' of the property value does not match the expected '{1}' type.", valueType.FullName, property.ValueType.FullName)),
					Resources.DataPropertyRegistry_ValueTypeMismatch,
					value, valueType.Name, name, property.DataType.Name);
			}
		}

		/// <summary>
		/// Registers the column properties that a schema's columns need, without keeping any
		/// values. Each column's properties are read into a throwaway container from
		/// GetStandardProperties, rebuilt per column so names registered by an earlier column are
		/// known to the next. No report is passed, so rejected names are dropped silently.
		/// </summary>
		internal void RegisterPropertiesIfNecessary(DataTableSchema schema)
		{
			foreach (DataColumnSchema columnSchema in schema.Columns)
			{
				DataColumnProperties properties = DataColumnProperties.Create(columnSchema, new UniqueNameGenerator((StringComparer)null), true);
				this.AssignPropertiesFromDataRowReader(true, properties, this.GetStandardProperties(), null);
			}
		}

		internal void ConvertValuesAndRegisterResultPropertiesIfNecessary(ResultProperties resultProperties, bool convertValues, bool registerProperties, PartialDataLoadReport report)
		{
			// Iterates over a copy of the names because SetProperty below writes back into
			// resultProperties during the loop.
			foreach (string propertyName in new List<string>(resultProperties.PropertyNames))
			{
				object value = resultProperties.GetProperty(propertyName);
				// For a registered table property only the value is converted. The out value of
				// TryConvertValue is written back after the attempt, and a failed conversion also
				// adds a warning when a report is given.
				if (this.ContainsProperty(DataPropertyClass.Table, propertyName))
				{
					if (convertValues && value != null)
					{
						object convertedValue;
						if (!this.GetProperty(DataPropertyClass.Table, propertyName).TryConvertValue(value, out convertedValue))
						{
							if (report != null)
							{
								report.AddWarning(Localization.Format(Resources.SourceColumnProducer_SetResultProperty_InvalidType, propertyName));
							}
						}

						resultProperties.SetProperty(propertyName, convertedValue);
					}
				}
				else if (registerProperties)
				{
					// An unregistered name, with registration allowed, is handled here. Reserved
					// names and null values produce warnings, and a value whose runtime type maps
					// to no import DataType is passed over without one.
					if (ReservedPropertyName(DataPropertyClass.Table, propertyName))
					{
						if (report != null)
						{
							report.AddWarning(GetReservedPropertyNameNotAllowedErrorMessage(DataPropertyClass.Table, propertyName));
						}
					}
					else if (value != null)
					{
						DataType dataType = DataType.FromImportType(value.GetType());
						if (dataType != DataType.Undefined)
						{
							// The guard avoids formatting the debug message when debug logging is
							// off.
							if (log.IsDebugEnabled)
							{
								log.DebugFormat("Registering table property '{0}' with type '{1}'.", propertyName, dataType.Name);
							}

							// New table properties are custom prototypes carrying the type's
							// default value and IsPropagated. The incoming value stays in
							// resultProperties unconverted. ContainsProperty and
							// ReservedPropertyName were both checked above, so neither of
							// AddProperty's rejections applies here.
							DataProperty property = DataProperty.CreateCustomPrototype(propertyName, dataType.DefaultValue, dataType, DataProperty.DefaultAttributes | DataPropertyAttributes.IsPropagated);
							this.AddProperty(DataPropertyClass.Table, property);
						}
					}
					else
					{
						if (report != null)
						{
							report.AddWarning(Localization.Format(Resources.SourceColumnProducer_RegisterResultProperty_InvalidType, propertyName));
						}
					}
				}
			}
		}

		/// <summary>
		/// Copies a reader's column properties into oldProperties, converting each value to its
		/// registered type and, when addNewProperties is true, registering unknown names first.
		/// Null values are skipped, and a value that cannot be converted or typed is skipped with a
		/// notice naming property and column. For example, an unregistered "MyTag" holding an Int32
		/// gets its type from DataType.FromImportType; unless that is Undefined or the name is
		/// reserved, it is registered, then set.
		/// </summary>
		internal void AssignPropertiesFromDataRowReader(bool addNewProperties, IDataPropertiesAccessor propertiesFromReader, IDataPropertyContainer oldProperties, PartialDataLoadReport report)
		{
			// The column name is used only in notices.
			string columnName = (string)propertiesFromReader.GetProperty("Name");
			foreach (string propertyName in propertiesFromReader.PropertyNames)
			{
				object value = propertiesFromReader.GetProperty(propertyName);
				if (value == null)
				{
					continue;
				}

				DataProperty existingProperty;
				// The lookup ignores case, so a reader name "name" matches the default "Name".
				if (this.TryGetProperty(DataPropertyClass.Column, propertyName, out existingProperty))
				{
					object convertedValue;
					if (!existingProperty.TryConvertValue(value, out convertedValue))
					{
						if (report != null)
						{
							report.AddNotice(Localization.Format(Resources.ColumnFactory_SetColumnProperty_InvalidType, propertyName, columnName));
						}

						continue;
					}

					value = convertedValue;
				}
				else
				{
					DataType dataType;
					// Transformation names use the fixed type from
					// ColumnPropertiesToRegisterIfUsed and must convert to it; the
					// PivotTransformation.ConfiguredPosition name, for instance, must convert to
					// DataType.Integer.
					if (addNewProperties && ColumnPropertiesToRegisterIfUsed.TryGetValue(propertyName, out dataType))
					{
						object convertedValue;
						if (!DataProperty.TryConvertValue(value, out convertedValue, dataType, dataType.RepresentationType, false))
						{
							if (report != null)
							{
								report.AddNotice(Localization.Format(Resources.ColumnFactory_SetColumnProperty_InvalidType, propertyName, columnName));
							}

							continue;
						}

						value = convertedValue;
					}
					else
					{
						// Otherwise the type is inferred from the value's runtime type. This also
						// runs when addNewProperties is false, so an unregistered name with a
						// known type still reaches oldProperties without being registered.
						dataType = DataType.FromImportType(value.GetType());
						if (dataType == DataType.Undefined)
						{
							if (report != null)
							{
								report.AddNotice(Localization.Format(Resources.ColumnFactory_RegisterColumnProperty_InvalidType, propertyName, columnName));
							}

							continue;
						}
					}

					if (addNewProperties)
					{
						// The reserved check runs after conversion and only when registering. A
						// reserved name is skipped with a notice instead of the exception
						// AddProperty would throw.
						if (ReservedPropertyName(DataPropertyClass.Column, propertyName))
						{
							if (report != null)
							{
								report.AddNotice(Localization.Format(Resources.ColumnFactory_RegisterColumnProperty_ReservedName, propertyName, columnName));
							}

							continue;
						}

						// Uses the same attributes as table properties registered during import:
						// the default set plus IsPropagated, with the type's default value as the
						// initial value.
						DataPropertyAttributes attributes = DataProperty.DefaultAttributes | DataPropertyAttributes.IsPropagated;
						DataProperty newProperty = DataProperty.CreateCustomPrototype(propertyName, dataType.DefaultValue, dataType, attributes);
						this.AddProperty(DataPropertyClass.Column, newProperty);
					}
				}

				// The value set here is the converted one for registered and transformation names,
				// and the raw reader value for inferred types.
				oldProperties.SetProperty(propertyName, value);
			}
		}

		#endregion Internal Material

		/// <summary>
		/// Runs for a loaded document. It queues removal of retired defaults as a configure
		/// callback, then adds missing defaults, refreshes setting-based values and adds
		/// service-registered properties. Documents written before a default or registration
		/// existed thus still receive it.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
		{
			base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);

			compatibilityCallbacks.AddCompatibilityConfigureCallback(this, CompatibilityCallback);

			// Ensure that the data property registry is properly initiated for existing documents as well
			AddDefaultProperties();
			InitializeDefaultValues(); // Could have been written to the file with a wrong value
			AddRegisteredProperties();
		}

		/// <summary>
		/// On configuration, registered properties are added before default values are applied. The
		/// values step touches only the "maxmissingtimeparts" and "fiscalyearoffset" entries, which
		/// both come from the defaults.
		/// </summary>
		protected override void OnConfigure()
		{
			base.OnConfigure();
			AddRegisteredProperties();
			InitializeDefaultValues();
		}

		/// <summary>
		/// Writes the three sub-registries under the same names, in the same order, that the
		/// deserialization constructor reads.
		/// </summary>
		protected override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData(info, context);
			this.SerializeReadOnlyProperty(info, context, PropertyNames.ColumnProperties, this.columnProperties);
			this.SerializeReadOnlyProperty(info, context, PropertyNames.TableProperties, this.tableProperties);
			this.SerializeReadOnlyProperty(info, context, PropertyNames.AnalysisProperties, this.analysisProperties);
		}

		/// <summary>
		/// Invoked through the callback queued in ResolveCompatibility; strips retired default
		/// names from all three classes.
		/// </summary>
		private static void CompatibilityCallback(CompatibilityItemCollection c, DocumentNode node)
		{
			((DataPropertyRegistry)node).RemoveNoLongerExistingDefaultProperties();
		}

		#region Event triggers/relays
		/// <summary>
		/// Static delegates, so each relay trigger is declared once for the type. Each casts the
		/// node back to DataPropertyRegistry and watches the Properties list of one sub-registry.
		/// </summary>
		private static readonly StatelessDependencyDeclarer ColumnPropertiesTrigger = ColumnPropertiesTrigger_;
		private static readonly StatelessDependencyDeclarer TablePropertiesTrigger = TablePropertiesTrigger_;
		private static readonly StatelessDependencyDeclarer AnalysisPropertiesTrigger = AnalysisPropertiesTrigger_;

		private static Trigger ColumnPropertiesTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((DataPropertyRegistry)node).columnProperties, SubRegistry.PropertyNames.Properties);
		}

		private static Trigger TablePropertiesTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((DataPropertyRegistry)node).tableProperties, SubRegistry.PropertyNames.Properties);
		}

		private static Trigger AnalysisPropertiesTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((DataPropertyRegistry)node).analysisProperties, SubRegistry.PropertyNames.Properties);
		}

		/// <summary>
		/// Relays changes in each sub-registry's Properties list as changes of the matching
		/// registry property, with events propagated in affected views.
		/// </summary>
		private void InitializeEventRelays()
		{
			this.CreateEventRelay(PropertyNames.ColumnProperties, ColumnPropertiesTrigger, EventRelayMode.PropagateEventsInAffectedViews);
			this.CreateEventRelay(PropertyNames.TableProperties, TablePropertiesTrigger, EventRelayMode.PropagateEventsInAffectedViews);
			this.CreateEventRelay(PropertyNames.AnalysisProperties, AnalysisPropertiesTrigger, EventRelayMode.PropagateEventsInAffectedViews);
		}
		#endregion

		#region SubRegistry
		/// <summary>
		/// Document node that owns the collection for one class and exposes a cached immutable
		/// hashtable derived from it. It can compute that hashtable only while it sits under a
		/// DataPropertyRegistry, because HashtableCompute reads that ancestor to learn its class.
		/// </summary>
		[Serializable]
		[PersistenceVersion(6, 0)]
		internal class SubRegistry : DocumentNode, IEnumerable<DataProperty>
		{
			public abstract new class PropertyNames : DocumentNode.PropertyNames
			{
				public static readonly PropertyName Properties = CreatePropertyName("Properties");

				public static readonly PropertyName Hashtable = CreatePropertyName("Hashtable");
			}

			/// <summary>
			/// Keyed by each property's LowerCaseName, which keeps keys lowercase to match the
			/// ToLowerInvariant lookups in the registry.
			/// </summary>
			private readonly UndoableKeyedCollection<string, DataProperty> properties;

			/// <summary>
			/// A runtime property: computed by HashtableCompute, invalidated by HashtableTrigger,
			/// and not serialized.
			/// </summary>
			private readonly RuntimeProperty<ImmutableDictionary<string, RegisteredDataProperty>> hashtable;

			public SubRegistry()
			{
				CreateProperty(PropertyNames.Properties, DataProperty.PropertyNames.LowerCaseName, out properties);
				InitializeRuntimeProperties(out this.hashtable);
			}

			protected SubRegistry(
				System.Runtime.Serialization.SerializationInfo info,
				System.Runtime.Serialization.StreamingContext context) : base(info, context)
			{
				DeserializeProperty(info, context, PropertyNames.Properties, DataProperty.PropertyNames.LowerCaseName, out properties);
				InitializeRuntimeProperties(out this.hashtable);
			}

			private void InitializeRuntimeProperties(out RuntimeProperty<ImmutableDictionary<string, RegisteredDataProperty>> hashtable)
			{
				CreateRuntimeProperty(PropertyNames.Hashtable, out hashtable, HashtableTrigger, HashtableCompute);
			}

			/// <summary>
			/// Recomputes when the Properties list changes, or when any DataProperty in the subtree
			/// changes its description, lowercase name, name or value, so the cached wrappers
			/// follow those edits.
			/// </summary>
			private static Trigger HashtableTrigger(DocumentNode node)
			{
				Trigger subTreeTrigger = Trigger.CreateSubTreeTrigger(node, typeof(DataProperty), DataProperty.PropertyNames.Description, DataProperty.PropertyNames.LowerCaseName, DataProperty.PropertyNames.Name, DataProperty.PropertyNames.Value);
				return Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(node, PropertyNames.Properties), subTreeTrigger);
			}

			/// <summary>
			/// Finds its own class by reference comparison with the three fields of the ancestor
			/// registry; a sub-registry owned by none of them throws InvalidOperationException.
			/// Each property is wrapped by RegisteredDataProperty.Create under its lowercased name.
			/// </summary>
			private static ImmutableDictionary<string, RegisteredDataProperty> HashtableCompute(DocumentNode node)
			{
				SubRegistry registry = (SubRegistry)node;
				
				DataPropertyRegistry dataPropertyRegistry = registry.Context.GetAncestor<DataPropertyRegistry>();
				DataPropertyClass propertyClass;
				if (registry == dataPropertyRegistry.columnProperties)
				{
					propertyClass = DataPropertyClass.Column;
				}
				else if (registry == dataPropertyRegistry.tableProperties)
				{
					propertyClass = DataPropertyClass.Table;
				}
				else if (registry == dataPropertyRegistry.analysisProperties)
				{
					propertyClass = DataPropertyClass.Analysis;
				}
				else
				{
					throw ExceptionHelper.InvalidOperation("Non-existing sub-registry.");
				}

				ImmutableDictionaryBuilder<string, RegisteredDataProperty> builder = new ImmutableDictionaryBuilder<string, RegisteredDataProperty>();
				foreach (DataProperty property in registry.properties)
				{
					builder.Add(property.Name.ToLowerInvariant(), RegisteredDataProperty.Create(propertyClass, property));
				}
				return builder.Build();
			}

			public ImmutableDictionary<string, RegisteredDataProperty> Hashtable
			{
				get { return this.hashtable.Value; }
			}

			/// <summary>
			/// Exposes the editable collection; every add, remove and value change made by the
			/// registry goes through it.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal UndoableKeyedCollection<string, DataProperty> UnderlyingCollection
			{
				get
				{
					return properties;
				}
			}

			/// <summary>
			/// Indexes by the collection's key, which is the lowercase name.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal DataProperty this[string name]
			{
				get
				{
					return properties[name];
				}
			}

			public IEnumerator<DataProperty> GetEnumerator()
			{
				return this.properties.GetEnumerator();
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			/// <summary>
			/// Lets each property validate itself against its siblings in this collection.
			/// </summary>
			internal void EnsureConsistency()
			{
				foreach (DataProperty property in this.properties)
				{
					property.EnsureConsistency(this.properties);
				}
			}

			/// <summary>
			/// Only the Properties collection is serialized; the hashtable is recreated after load
			/// by the constructor's InitializeRuntimeProperties call.
			/// </summary>
			protected override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			{
				base.GetObjectData(info, context);
				SerializeProperty(info, context, this.properties);
			}
		}
		#endregion SubRegistry

		#region Default Properties

		/// <summary>
		/// Adds each class's missing defaults and keeps any stored instance of the same name, so
		/// values saved in a loaded document are left untouched.
		/// </summary>
		private void AddDefaultProperties()
		{
			foreach (DataProperty property in ListDefaultColumnProperties())
			{
				this.AddPropertyIfNotPresent(DataPropertyClass.Column, property);
			}

			foreach (DataProperty property in ListDefaultTableProperties())
			{
				this.AddPropertyIfNotPresent(DataPropertyClass.Table, property);
			}

			foreach (DataProperty property in ListDefaultDocumentProperties())
			{
				this.AddPropertyIfNotPresent(DataPropertyClass.Analysis, property);
			}
		}

		/// <summary>
		/// Builds new analysis defaults on each call. Only MaxMissingTimeParts and FiscalYearOffset
		/// are editable and visible, and InitializeDefaultValues fills their values. Description
		/// starts empty and AllowWebPlayerResume starts as "True".
		/// </summary>
		private static IList<DataProperty> ListDefaultDocumentProperties()
		{
			var result = new List<DataProperty>();

			DataPropertyAttributes standardPersistent = DataPropertyAttributes.IsStandard | DataPropertyAttributes.IsPersistent;

			var distinctValuesDataProperty = new DataProperty("Description", Resources.DocumentProperties_DescriptionDescription, standardPersistent, DataType.String);
			distinctValuesDataProperty.Value = string.Empty;
			result.Add(distinctValuesDataProperty);

			var keywords = new DataProperty("Keywords", Resources.DocumentProperties_KeywordsDescription, DataPropertyAttributes.IsListValued | standardPersistent, DataType.String);
			result.Add(keywords);

			var allowWebPlayerResume = new DataProperty("AllowWebPlayerResume", Resources.DocumentProperties_AllowWebPlayerResumeDescription, standardPersistent, DataType.String) ;
			allowWebPlayerResume.Value = "True";
			result.Add(allowWebPlayerResume);

			var publicBMCreation = new DataProperty("PublicBookmarkCreation", Resources.DocumentProperties_PublicBookmarkCreation, standardPersistent, DataType.String);
			var privateBMCreation = new DataProperty("PrivateBookmarkCreation", Resources.DocumentProperties_PrivateBookmarkCreation, standardPersistent, DataType.String);
			result.Add(publicBMCreation);
			result.Add(privateBMCreation);

			var comments = new DataProperty("elteno.Comments", Resources.DocumentProperties_Comments, standardPersistent, DataType.String);
			result.Add(comments);

            var versionEnabled = new DataProperty(VersionEnabled, Resources.DocumentProperties_VersionEnabled, standardPersistent, DataType.String);
            result.Add(versionEnabled);

			DataPropertyAttributes defaultAttributes = standardPersistent | DataPropertyAttributes.IsEditable | DataPropertyAttributes.IsVisible;
			var maxMissingTimeParts = new DataProperty("MaxMissingTimeParts", Resources.DocumentProperties_MaxTimeSeriesDescription, defaultAttributes, DataType.Integer);
		    result.Add(maxMissingTimeParts);
			var fiscalYearOffset = new DataProperty("FiscalYearOffset", Resources.DocumentProperties_FiscalYearOffsetDescription, defaultAttributes, DataType.Integer);
			result.Add(fiscalYearOffset);

			var thumbnail = new DataProperty("Preview.Thumb", Resources.DocumentProperties_PreviewThumbDescription, standardPersistent, DataType.Binary);
			var mode = new DataProperty("Preview.Mode", Resources.DocumentProperties_PreviewModeDescription, standardPersistent, DataType.String);
			result.Add(thumbnail);
			result.Add(mode);

			return result;
		}

        /// <summary>
        /// Fills MaxMissingTimeParts from the data optimization settings and FiscalYearOffset from
        /// the fiscal calendar preference. Each is filled only when the stored property has no
        /// default value yet, so a value saved in the document wins. Without a
        /// DataOptimizationSettings service neither property is touched.
        /// </summary>
        private void InitializeDefaultValues()
	    {
            var dataOptimizationSettings = this.Context.GetService<DataOptimizationSettings>();
	        if (dataOptimizationSettings == null)
	        {
	            return;
	        }
			var gapFillingLimit = dataOptimizationSettings.GapFillingLimit;
			DataProperty property;
			// The literal keys are already lowercase, matching the collection's keys.
			if (DocumentProperties.UnderlyingCollection.TryGetValue("maxmissingtimeparts", out property) && !property.HasDefaultValue)
			{
				property.Value = gapFillingLimit;
			}

			FiscalCalendarPreferences preferences = this.Context.GetService<PreferenceManager>().GetPreference<FiscalCalendarPreferences>();
			if (DocumentProperties.UnderlyingCollection.TryGetValue("fiscalyearoffset", out property) && !property.HasDefaultValue)
			{
				property.Value = preferences.OffsetInMonths;
			}
		}
        #endregion

        #region Registered Properties
        /// <summary>
        /// Copies properties declared in the RegisteredDataPropertyRegister service into their
        /// classes, skipping names already present. The service is required; its absence throws
        /// InvalidOperationException.
        /// </summary>
        private void AddRegisteredProperties()
        {
            var register = this.Context.GetService<RegisteredDataPropertyRegister>();
            if (register == null)
            {
                throw new InvalidOperationException("The data registry does not exist.");
            }

            foreach (var registeredProperty in register)
            {
                var propertyClass = registeredProperty.PropertyClass;
                var propertyName = registeredProperty.Name;
                // ContainsProperty validates the name, so a registered property with an empty name
                // throws here.
                if (ContainsProperty(propertyClass, propertyName))
                {
                    continue;
                }
                AddPropertyIfNotPresent(propertyClass, registeredProperty.CreateProperty());
            }
        }
        #endregion

        #region Removed default properties

        // A log source to use if something unexpected happens. The general log source
        // for SDK usage should not be used for debug messages.
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(DataPropertyRegistry));

        /// <summary>
        /// A very simple class to keep track of reserved Column Properties
        /// </summary>
		private static class DefaultColumnPropertiesNoLongerInUse
		{
			/// <summary>
			/// Retired column names: reserved against new additions and also stripped from
			/// documents on load by RemoveNoLongerExistingDefaultProperties.
			/// </summary>
			private static readonly HashSet<string> RemoveOnOpen = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
			{
				"BinLimits", "BinLimitsFormatter", "AllowedValues", "DistinctValueCount", "MinNumericValue", "MaxNumericValue", "MinValue",
				"MaxValue", "RowCount", "InvalidRowCount", "ValidRowCount", "IsIndexed"
			};

			/// <summary>
			/// Reserved against additions but left in place when a document is opened.
			/// </summary>
			private static readonly HashSet<string> DoNotRemoveOnOpen = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
			{
				"IsLeafKey"
			};

			/// <summary>
			/// Checks both sets, ignoring case, so "isleafkey" and "MinValue" are both reserved.
			/// </summary>
			public static bool IsReservedPropertyName(string propertyName)
			{
				return RemoveOnOpen.Contains(propertyName) || DoNotRemoveOnOpen.Contains(propertyName);    
			}
			/// <summary>
			/// The property names of column properties that are no longer used by Elteno and should therefore be removed
			/// from the document property registry. Since old documents contain data properties that is saved with the document
			/// in the property registry, all property names on the following list will be removed from the registry upon document load.
			/// </summary>
			public static HashSet<string> ToRemoveOnOpen
			{
				get 
				{
					return RemoveOnOpen;
				}
			}
		}

        /// <summary>
        /// Case-insensitive sets consulted by ReservedPropertyName and by the load-time purge for
        /// the Table and Analysis classes.
        /// </summary>
        private static readonly HashSet<string> RemovedDefaultTableProperties = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<string> RemovedDefaultDocumentProperties = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private void RemoveNoLongerExistingDefaultProperties()
	    {
            RemoveNoLongerExistingDefaultProperties(DataPropertyClass.Column, DefaultColumnPropertiesNoLongerInUse.ToRemoveOnOpen);
	        RemoveNoLongerExistingDefaultProperties(DataPropertyClass.Table, RemovedDefaultTableProperties);
            RemoveNoLongerExistingDefaultProperties(DataPropertyClass.Analysis, RemovedDefaultDocumentProperties);
	    }

        /// <summary>
        /// Matches on Name through the set's case-insensitive comparer, so stored spellings such as
        /// "binlimits" are caught too.
        /// </summary>
        private void RemoveNoLongerExistingDefaultProperties(
            DataPropertyClass propertyClass,
            HashSet<string> removedDefaultProperties)
        {
            // This will only mutate the dictionary if needed.
            GetDictionary(propertyClass).RemoveAll(p => removedDefaultProperties.Contains(p.Name));
        }

	    #endregion

		#region Util

		/// <summary>
		/// Adds a new property if not already present.
		/// </summary>
		private void AddPropertyIfNotPresent(DataPropertyClass propertyClass, DataProperty dataProperty)
		{
			// Unlike AddProperty, this neither checks reserved names nor throws on a duplicate: an
			// existing entry under the same lowercase name is kept and the new instance is
			// ignored.
			Robustness.ValidateArgumentNotNull("dataProperty", dataProperty);

			var dictionary = GetDictionary(propertyClass);

			// If the property is not already present, add it to the collection.
			var name = dataProperty.Name.ToLowerInvariant();
			if (!dictionary.ContainsKey(name))
			{
				dictionary.Add(dataProperty);
			}
		}

		/// <summary>
		/// Maps a class to its editable collection; any other enum value throws
		/// InvalidOperationException.
		/// </summary>
		private UndoableKeyedCollection<string, DataProperty> GetDictionary(DataPropertyClass propertyClass)
		{
			switch (propertyClass)
			{
				case DataPropertyClass.Column:
					return columnProperties.UnderlyingCollection;
				case DataPropertyClass.Table:
					return tableProperties.UnderlyingCollection;
				case DataPropertyClass.Analysis:
					return analysisProperties.UnderlyingCollection;
				default:
					throw new InvalidOperationException("Invalid container type");
			}
		}

		/// <summary>
		/// Returns the cached lookup for Column and Table and null for Analysis. Each caller in the
		/// registry checks for null and falls back to GetDictionary, so Analysis lookups always
		/// read the collection directly.
		/// </summary>
		private ImmutableDictionary<string, RegisteredDataProperty> GetHashtable(DataPropertyClass propertyClass)
		{
			switch (propertyClass)
			{
				case DataPropertyClass.Column:
					return columnProperties.Hashtable;
				case DataPropertyClass.Table:
					return tableProperties.Hashtable;
				case DataPropertyClass.Analysis:
					return null;
				default:
					throw new InvalidOperationException("Invalid container type");
			}
		}
		#endregion Util
	}
}
