using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Visuals;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Defines custom formatting to be used for individual columns.
	/// </summary>
	[Serializable()]
	[PersistenceVersion(7, 0)]
    [ApiVersion("2.2.0")]
	public sealed class Formatting : DocumentNode, IFormatting
	{
        /// <summary>
        /// Defines the names for the properties in the <see cref="Formatting"/> interface.
        /// </summary>
        [ApiVersion("2.2.0")]
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Protected constructor to avoid constructing instances of this object.
            /// </summary>
            protected PropertyNames()
            {
            }

            /// <summary>
            /// Name of the IntegerFormatter
            /// </summary>
            [ApiVersion("2.2.0")]
            public static readonly PropertyName IntegerFormatter = CreatePropertyName("IntegerFormatter");

            /// <summary>
            /// Name of the RealFormatter
            /// </summary>
            [ApiVersion("2.2.0")]
            public static readonly PropertyName RealFormatter = CreatePropertyName("RealFormatter");

            /// <summary>
            /// Name of the CurrencyFormatter
            /// </summary>
            [ApiVersion("2.2.0")]
            public static readonly PropertyName CurrencyFormatter = CreatePropertyName("CurrencyFormatter");

            /// <summary>
            /// Name of the DateTimeFormatter
            /// </summary>
            [ApiVersion("2.2.0")]
            public static readonly PropertyName DateTimeFormatter = CreatePropertyName("DateTimeFormatter");

            /// <summary>
            /// Name of the LongIntegerFormatter
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName LongIntegerFormatter = CreatePropertyName("LongIntegerFormatter");

            /// <summary>
            /// Name of the SingleRealFormatter
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName SingleRealFormatter = CreatePropertyName("SingleRealFormatter");

            /// <summary>
            /// Name of the TimeSpanFormatter
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName TimeSpanFormatter = CreatePropertyName("TimeSpanFormatter");

            /// <summary>
            /// Name of the BooleanFormatter
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName BooleanFormatter = CreatePropertyName("BooleanFormatter");            
        }

		private readonly UndoableDictionary<CategoryKey, NumberFormatter> integerFormatter;
		private readonly UndoableDictionary<CategoryKey, NumberFormatter> realFormatter;
		private readonly UndoableDictionary<CategoryKey, NumberFormatter> currencyFormatter;
		private readonly UndoableDictionary<CategoryKey, DateTimeFormatter> dateTimeFormatter;
		private readonly UndoableDictionary<CategoryKey, NumberFormatter> longIntegerFormatter;
		private readonly UndoableDictionary<CategoryKey, NumberFormatter> singleRealFormatter;
		private readonly UndoableDictionary<CategoryKey, TimeSpanFormatter> timeSpanFormatter;
		private readonly UndoableDictionary<CategoryKey, BooleanFormatter> booleanFormatter;

		[NonSerialized]
		private readonly IndexedFormatter<NumberFormatter> indexedIntegerFormatter;
		[NonSerialized]
		private readonly IndexedFormatter<NumberFormatter> indexedRealFormatter;
		[NonSerialized]
		private readonly IndexedFormatter<NumberFormatter> indexedCurrencyFormatter;
		[NonSerialized]
		private readonly IndexedFormatter<DateTimeFormatter> indexedDateTimeFormatter;
		[NonSerialized]
		private readonly IndexedFormatter<NumberFormatter> indexedLongIntegerFormatter;
		[NonSerialized]
		private readonly IndexedFormatter<NumberFormatter> indexedSingleRealFormatter;
		[NonSerialized]
		private readonly IndexedFormatter<TimeSpanFormatter> indexedTimeSpanFormatter;
		[NonSerialized]
		private readonly IndexedFormatter<BooleanFormatter> indexedBooleanFormatter;

		/// <summary>
		/// Every table starts with an explicit null root value, so a new instance exposes a null
		/// default for each data type.
		/// </summary>
		internal Formatting()
		{
			CreateProperty(PropertyNames.IntegerFormatter, out integerFormatter);
			indexedIntegerFormatter = new IndexedFormatter<NumberFormatter>(integerFormatter);
			indexedIntegerFormatter.RootValue = null;
			CreateProperty(PropertyNames.RealFormatter, out realFormatter);
			indexedRealFormatter = new IndexedFormatter<NumberFormatter>(realFormatter);
			indexedRealFormatter.RootValue = null;
			CreateProperty(PropertyNames.CurrencyFormatter, out currencyFormatter);
			indexedCurrencyFormatter = new IndexedFormatter<NumberFormatter>(currencyFormatter);
			indexedCurrencyFormatter.RootValue = null;
			CreateProperty(PropertyNames.DateTimeFormatter, out dateTimeFormatter);
			indexedDateTimeFormatter = new IndexedFormatter<DateTimeFormatter>(dateTimeFormatter);
			indexedDateTimeFormatter.RootValue = null;
			CreateProperty(PropertyNames.LongIntegerFormatter, out longIntegerFormatter);
			indexedLongIntegerFormatter = new IndexedFormatter<NumberFormatter>(longIntegerFormatter);
			indexedLongIntegerFormatter.RootValue = null;
			CreateProperty(PropertyNames.SingleRealFormatter, out singleRealFormatter);
			indexedSingleRealFormatter = new IndexedFormatter<NumberFormatter>(singleRealFormatter);
			indexedSingleRealFormatter.RootValue = null;
			CreateProperty(PropertyNames.TimeSpanFormatter, out timeSpanFormatter);
			indexedTimeSpanFormatter = new IndexedFormatter<TimeSpanFormatter>(timeSpanFormatter);
			indexedTimeSpanFormatter.RootValue = null;
			CreateProperty(PropertyNames.BooleanFormatter, out booleanFormatter);
			indexedBooleanFormatter = new IndexedFormatter<BooleanFormatter>(booleanFormatter);
			indexedBooleanFormatter.RootValue = null;
		}

		/// <summary>
		/// The first four tables exist in every persisted version and are always read. The other
		/// four depend on the persisted version.
		/// </summary>
		internal Formatting(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{	
			DeserializeProperty(info, context, PropertyNames.IntegerFormatter, out integerFormatter);
			indexedIntegerFormatter = new IndexedFormatter<NumberFormatter>(integerFormatter);
			DeserializeProperty(info, context, PropertyNames.RealFormatter, out realFormatter);
			indexedRealFormatter = new IndexedFormatter<NumberFormatter>(realFormatter);
			DeserializeProperty(info, context, PropertyNames.CurrencyFormatter, out currencyFormatter);
			indexedCurrencyFormatter = new IndexedFormatter<NumberFormatter>(currencyFormatter);
			DeserializeProperty(info, context, PropertyNames.DateTimeFormatter, out dateTimeFormatter);
			indexedDateTimeFormatter = new IndexedFormatter<DateTimeFormatter>(dateTimeFormatter);
			// The persisted version controls which property names are read. Reading the four newer
			// names from an older stream would look up entries that were never written.
			PersistenceVersionAttribute persisteredVersion = context.GetPersistedVersion(info, typeof(Formatting));
			if (persisteredVersion.IsLessThan(6, 0))
			{
				// These four tables do not exist in the stream for these versions, so they are
				// created empty with a null root, matching the parameterless constructor.
				CreateProperty(PropertyNames.LongIntegerFormatter, out longIntegerFormatter);
				indexedLongIntegerFormatter = new IndexedFormatter<NumberFormatter>(longIntegerFormatter);
				indexedLongIntegerFormatter.RootValue = null;
				CreateProperty(PropertyNames.SingleRealFormatter, out singleRealFormatter);
				indexedSingleRealFormatter = new IndexedFormatter<NumberFormatter>(singleRealFormatter);
				indexedSingleRealFormatter.RootValue = null;
				CreateProperty(PropertyNames.TimeSpanFormatter, out timeSpanFormatter);
				indexedTimeSpanFormatter = new IndexedFormatter<TimeSpanFormatter>(timeSpanFormatter);
				indexedTimeSpanFormatter.RootValue = null;
				CreateProperty(PropertyNames.BooleanFormatter, out booleanFormatter);
				indexedBooleanFormatter = new IndexedFormatter<BooleanFormatter>(booleanFormatter);
				indexedBooleanFormatter.RootValue = null;

				// Data in the collections may contain the wrong type of formatter, handle that after deserialization
				// @see DataFormatterFactory.Create(DataType dataType, DataFormatterData data)
				DeserializationContext.AddPostDeserializationCallback(context, delegate
				{
					// Documents saved before version 6.0 have no long integer or single real
					// tables, so the integer and real entries are copied into them once the
					// dictionaries are fully read. The copies are made inside this callback
					// because the dictionaries are not filled yet while the constructor runs.
					if (integerFormatter.Count > 0)
					{
						// Slot 0 is kept for the entry that acts as the root value (null formatter
						// or empty key), and later slots hold the category entries. With 3 entries
						// and no root, slots 1 to 3 are filled and slot 0 stays default.
						var data = new KeyValuePair<CategoryKey, NumberFormatter>[integerFormatter.Count + 1];
						int dataIndex = 1;
						bool hasRootValue = false;
						foreach (var value in integerFormatter)
						{
							if (value.Value == null || (value.Key != null && value.Key.IsEmpty))
							{
								data[0] = value;
								hasRootValue = true;
							}
							else
							{
								data[dataIndex++] = value;
							}
						}
						// The root slot is applied first so that the default is set before any
						// category entries. When there is no root, the default slot 0 is skipped.
						for (int i = (hasRootValue ? 0 : 1); i < data.Length; i++)
						{
							// Entries with a null key are never copied.
							if (data[i].Key != null)
							{
								if (data[i].Value != null)
								{
									// Each integer formatter is wrapped as a long integer
									// formatter so that the LongInteger table holds the
									// implementation class that type expects.
									SetFormatter(new LongIntNumberFormatter((NumberFormatter)data[i].Value), DataType.LongInteger, data[i].Key);
								}
								else
								{
									SetFormatter(null, DataType.LongInteger, data[i].Key);
								}
							}
						}
					}
					// The same split as for integers: slot 0 for the root, real entries copied
					// into the SingleReal table.
					if (realFormatter.Count > 0)
					{
						var data = new KeyValuePair<CategoryKey, NumberFormatter>[realFormatter.Count + 1];
						int dataIndex = 1;
						bool hasRootValue = false;
						foreach (var value in realFormatter)
						{
							if (value.Value == null || (value.Key != null && value.Key.IsEmpty))
							{
								data[0] = value;
								hasRootValue = true;
							}
							else
							{
								data[dataIndex++] = value;
							}
						}
						for (int i = (hasRootValue ? 0 : 1); i < data.Length; i++)
						{
							if (data[i].Key != null)
							{
								if (data[i].Value != null)
								{
									// Each real formatter is wrapped as a float formatter for the
									// SingleReal data type.
									SetFormatter(new FloatNumberFormatter(data[i].Value), DataType.SingleReal, data[i].Key);
								}
								else
								{
									SetFormatter(null, DataType.SingleReal, data[i].Key);
								}
							}
						}
					}
				});
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.LongIntegerFormatter, out longIntegerFormatter);
				indexedLongIntegerFormatter = new IndexedFormatter<NumberFormatter>(longIntegerFormatter);
				DeserializeProperty(info, context, PropertyNames.SingleRealFormatter, out singleRealFormatter);
				indexedSingleRealFormatter = new IndexedFormatter<NumberFormatter>(singleRealFormatter);
				DeserializeProperty(info, context, PropertyNames.TimeSpanFormatter, out timeSpanFormatter);
				indexedTimeSpanFormatter = new IndexedFormatter<TimeSpanFormatter>(timeSpanFormatter);
				DeserializeProperty(info, context, PropertyNames.BooleanFormatter, out booleanFormatter);
				indexedBooleanFormatter = new IndexedFormatter<BooleanFormatter>(booleanFormatter);
			}

			// Documents saved at exactly 6.0 hold these four tables but may lack a root entry.
			// Setting a null root where the empty category is missing gives them the same state as
			// a newly created instance.
			if (persisteredVersion.MajorVersion == 6 && persisteredVersion.MinorVersion == 0)
			{
				// Set root values to null, if not present
				// @see Formatting#Formatting()
				DeserializationContext.AddPostDeserializationCallback(context, delegate
				{
					// The check runs in a post-deserialization callback because the dictionary
					// contents are complete only after the whole graph is read.
					if (!indexedLongIntegerFormatter.Contains(CategoryKey.Empty))
					{
						indexedLongIntegerFormatter.RootValue = null;
					}
					if (!indexedSingleRealFormatter.Contains(CategoryKey.Empty))
					{
						indexedSingleRealFormatter.RootValue = null;
					}
					if (!indexedTimeSpanFormatter.Contains(CategoryKey.Empty))
					{
						indexedTimeSpanFormatter.RootValue = null;
					}
					if (!indexedBooleanFormatter.Contains(CategoryKey.Empty))
					{
						indexedBooleanFormatter.RootValue = null;
					}
				});
			}
		}

		/// <summary>
		/// All eight tables are always written, so a saved document always carries the newer names
		/// and takes the non-upgrade path when it is read back.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, integerFormatter);
			SerializeProperty(info, context, realFormatter);
			SerializeProperty(info, context, currencyFormatter);
			SerializeProperty(info, context, dateTimeFormatter);
			SerializeProperty(info, context, longIntegerFormatter);
			SerializeProperty(info, context, singleRealFormatter);
			SerializeProperty(info, context, timeSpanFormatter);
			SerializeProperty(info, context, booleanFormatter);
		}

		#region IFormatting Members

        /// <summary>
        /// The NumberFormatter to use for Integers by default, unless the column has a specific
        /// Formatter of its own. Set to null to use the Formatting.Empty.IntegerFormatter.
        /// </summary>
        public NumberFormatter IntegerFormatter
        {
            [ApiVersion("2.2.0")]
            get { return indexedIntegerFormatter.RootValue; }
            [ApiVersion("2.2.0")]
            set
            {
                indexedIntegerFormatter.RootValue = value != null ? value : null;
            }
        }

		/// <summary>
		/// The NumberFormatter to use for Reals by default, unless the column has a specific
		/// Formatter of its own. Set to null to use the Formatting.Empty.RealFormatter.
		/// </summary>
        public NumberFormatter RealFormatter
		{
            [ApiVersion("2.2.0")]
			get { return indexedRealFormatter.RootValue; }
            [ApiVersion("2.2.0")]
            set
            {
                indexedRealFormatter.RootValue = value != null ? value : null;
            }
		}

		/// <summary>
		/// The NumberFormatter to use for Currencies by default, unless the column has a specific
		/// Formatter of its own. Set to null to use the Formatting.Empty.CurrenctFormatter.
		/// </summary>
		public NumberFormatter CurrencyFormatter
		{
            [ApiVersion("2.2.0")]
			get { return indexedCurrencyFormatter.RootValue; }
            [ApiVersion("2.2.0")]
            set
            {
                indexedCurrencyFormatter.RootValue = value != null ? value : null;
            }
		}

		/// <summary>
		/// The DateTimeFormatter to use for each Date/DateTime by default, unless the column has a specific
		/// Formatter of its own. Set to null to use the Formatting.Empty.DateTimeFormatter.
		/// </summary>
		public DateTimeFormatter DateTimeFormatter
		{
            [ApiVersion("2.2.0")]
			get { return indexedDateTimeFormatter.RootValue; }
            [ApiVersion("2.2.0")]
            set
            {
                // The stored default is read-only. Callers keep their own instance, and later
                // changes to it are not stored as the default.
                indexedDateTimeFormatter.RootValue = value != null ? (DateTimeFormatter)value.AsReadOnly() : null;
			}
		}

        /// <summary>
        /// The NumberFormatter to use for LongIntegers by default, unless the column has a specific
        /// Formatter of its own. Set to null to use the Formatting.Empty.LongIntegerFormatter.
        /// </summary>
        public NumberFormatter LongIntegerFormatter
        {
            [ApiVersion("3.1.0")]
            get { return indexedLongIntegerFormatter.RootValue; }
            [ApiVersion("3.1.0")]
            set
            {
                // Stored as read-only, as with the date/time default.
                indexedLongIntegerFormatter.RootValue = value != null ? (NumberFormatter)value.AsReadOnly() : null;
            }
        }

        /// <summary>
        /// The NumberFormatter to use for SingleReals by default, unless the column has a specific
        /// Formatter of its own. Set to null to use the Formatting.Empty.SingleRealFormatter.
        /// </summary>
        public NumberFormatter SingleRealFormatter
        {
            [ApiVersion("3.1.0")]
            get { return indexedSingleRealFormatter.RootValue; }
            [ApiVersion("3.1.0")]
            set
            {
                indexedSingleRealFormatter.RootValue = value != null ? (NumberFormatter)value.AsReadOnly() : null;
            }
        }

        /// <summary>
        /// The TimeSpanFormatter to use for each TimeSpan by default, unless the column has a specific
        /// Formatter of its own. Set to null to use the Formatting.Empty.TimeSpanFormatter.
        /// </summary>
        public TimeSpanFormatter TimeSpanFormatter
        {
            [ApiVersion("3.1.0")]
            get { return indexedTimeSpanFormatter.RootValue; }
            [ApiVersion("3.1.0")]
            set
            {
                indexedTimeSpanFormatter.RootValue = value != null ? (TimeSpanFormatter)value.AsReadOnly() : null;
            }
        }

        /// <summary>
        /// The BooleanFormatter to use for each Boolean by default, unless the column has a specific
        /// Formatter of its own. Set to null to use the Formatting.Empty.BooleanFormatter.
        /// </summary>
        public BooleanFormatter BooleanFormatter
        {
            [ApiVersion("3.1.0")]
            get { return indexedBooleanFormatter.RootValue; }
            [ApiVersion("3.1.0")]
            set
            {
                indexedBooleanFormatter.RootValue = value != null ? (BooleanFormatter)value.AsReadOnly() : null;
            }
        }

		/// <summary>
		/// The IndexedFormatter for Integers.
		/// </summary>
        public IndexedFormatter<NumberFormatter> IndexedIntegerFormatter
        {
            [ApiVersion("2.2.0")]
            get { return indexedIntegerFormatter; }
        }

		/// <summary>
		/// The IndexedFormatter for Reals.
		/// </summary>
        public IndexedFormatter<NumberFormatter> IndexedRealFormatter
        {
            [ApiVersion("2.2.0")]
            get { return indexedRealFormatter; }
        }

		/// <summary>
		/// The IndexedFormatter for Currencies.
		/// </summary>
		public IndexedFormatter<NumberFormatter> IndexedCurrencyFormatter
        {
            [ApiVersion("2.2.0")]
            get { return indexedCurrencyFormatter; }
        }

		/// <summary>
		/// The IndexedFormatter for Dates/DateTimes.
		/// </summary>
		public IndexedFormatter<DateTimeFormatter> IndexedDateTimeFormatter
		{
            [ApiVersion("2.2.0")]
			get { return indexedDateTimeFormatter; }
		}

        /// <summary>
        /// The IndexedFormatter for LongIntegers.
        /// </summary>
        public IndexedFormatter<NumberFormatter> IndexedLongIntegerFormatter
        {
            [ApiVersion("3.1.0")]
            get { return indexedLongIntegerFormatter; }
        }

        /// <summary>
        /// The IndexedFormatter for SingleReals.
        /// </summary>
        public IndexedFormatter<NumberFormatter> IndexedSingleRealFormatter
        {
            [ApiVersion("3.1.0")]
            get { return indexedSingleRealFormatter; }
        }

        /// <summary>
        /// The IndexedFormatter for TimeSpans.
        /// </summary>
        public IndexedFormatter<TimeSpanFormatter> IndexedTimeSpanFormatter
        {
            [ApiVersion("3.1.0")]
            get { return indexedTimeSpanFormatter; }
        }

        /// <summary>
        /// The IndexedFormatter for Booleans.
        /// </summary>
        public IndexedFormatter<BooleanFormatter> IndexedBooleanFormatter
        {
            [ApiVersion("3.1.0")]
            get { return indexedBooleanFormatter; }
        }

		# region IFormatting explicit member implementations

		/// <summary>
		/// Returns the default formatter for the data type, or null if the data type has no table.
		/// </summary>
		IDataFormatter IFormatting.GetFormatter(DataType dataType)
		{
			return GetFormatter(dataType);
		}

		#endregion

		# endregion

		internal IEnumerable<CategoryKey> GetCategories(DataType dataType)
		{
			if (dataType == DataType.Integer)
			{
				return indexedIntegerFormatter.Categories;
			}
			else if (dataType == DataType.Real)
			{
				return indexedRealFormatter.Categories;
			}
			else if (dataType == DataType.Currency)
			{
				return indexedCurrencyFormatter.Categories;
			}
			else if (dataType.IsTime)
			{
				return indexedDateTimeFormatter.Categories;
			}
			else if (dataType == DataType.LongInteger)
			{
				return indexedLongIntegerFormatter.Categories;
			}
			else if (dataType == DataType.SingleReal)
			{
				return indexedSingleRealFormatter.Categories;
			}
			else if (dataType == DataType.TimeSpan)
			{
				return indexedTimeSpanFormatter.Categories;
			}
			else if (dataType == DataType.Boolean)
			{
				return indexedBooleanFormatter.Categories;
			}
			else
			{
				return new List<CategoryKey>();
			}
		}

        /// <summary>Clears all the local formatters in the collection.</summary>
	    /// <remarks>Since other language bindings does not handle the overload of the same method and knows only 
	    /// of one <c>Clear</c>, we need to add this ApiVersion declarartion, so IrinPy handles the overloaded methods right.</remarks>
        [ApiVersion("2.2.0")]
	    public void Clear()
	    {
            // Runs as one transaction, so clearing all tables and their roots is a single undo
            // step.
            Transactions.ExecuteTransaction(delegate
            {
                indexedIntegerFormatter.Clear();
                indexedIntegerFormatter.RootValue = null;
                indexedRealFormatter.Clear();
                indexedRealFormatter.RootValue = null;
                indexedCurrencyFormatter.Clear();
                indexedCurrencyFormatter.RootValue = null;
                indexedDateTimeFormatter.Clear();
                indexedDateTimeFormatter.RootValue = null;
                indexedLongIntegerFormatter.Clear();
                indexedLongIntegerFormatter.RootValue = null;
                indexedSingleRealFormatter.Clear();
                indexedSingleRealFormatter.RootValue = null;
                indexedTimeSpanFormatter.Clear();
                indexedTimeSpanFormatter.RootValue = null;
                indexedBooleanFormatter.Clear();
                indexedBooleanFormatter.RootValue = null;
            });
        }

		/// <summary>
		/// Lists all eight property names, so a change to any data type's table fires the trigger.
		/// A newly added table must be added here too.
		/// </summary>
		internal Trigger CreateFormattingTrigger()
		{
			return Trigger.CreatePropertyTrigger(this, PropertyNames.IntegerFormatter, PropertyNames.RealFormatter,
                PropertyNames.CurrencyFormatter, PropertyNames.DateTimeFormatter, PropertyNames.LongIntegerFormatter,
                PropertyNames.SingleRealFormatter, PropertyNames.TimeSpanFormatter, PropertyNames.BooleanFormatter);
		}

		/// <summary>
		/// The checks run in order, so any time type (dataType.IsTime) maps to the single date/time
		/// table. Unknown types return null, and callers treat null as empty or as having no
		/// formatter.
		/// </summary>
		internal IIndexedFormatter GetIndexedFormatter(DataType dataType)
		{
			if (dataType == DataType.Integer)
			{
				return indexedIntegerFormatter;
			}
			else if (dataType == DataType.Real)
			{
				return indexedRealFormatter;
			}
			else if (dataType == DataType.Currency)
			{
				return indexedCurrencyFormatter;
			}
			else if (dataType.IsTime)
			{
				return indexedDateTimeFormatter;
			}
			else if (dataType == DataType.LongInteger)
			{
				return indexedLongIntegerFormatter;
			}
			else if (dataType == DataType.SingleReal)
			{
				return indexedSingleRealFormatter;
			}
			else if (dataType == DataType.TimeSpan)
			{
				return indexedTimeSpanFormatter;
			}
			else if (dataType == DataType.Boolean)
			{
				return indexedBooleanFormatter;
			}
			return null;
		}

		/// <summary>
		/// A data type with no table counts as empty.
		/// </summary>
		internal bool IsEmpty(DataType dataType)
		{
			IIndexedFormatter formatter = GetIndexedFormatter(dataType);
			return formatter == null || formatter.IsEmpty;
		}

		internal bool IsEmpty(DataType dataType, CategoryKey key)
		{
			IIndexedFormatter formatter = GetIndexedFormatter(dataType);
			return formatter == null || formatter.IsEmptyCategory(key);
		}

		internal IDataFormatter GetFormatter(DataType dataType)
		{
			return GetFormatter(dataType, CategoryKey.Empty);
		}

		/// <summary>
		/// The key is an empty CategoryKey when the default for the data type is wanted. Data types
		/// without a table give null.
		/// </summary>
		internal IDataFormatter GetFormatter(DataType dataType, CategoryKey key)
		{
			Robustness.ValidateArgumentNotNull("dataType", dataType);
			Robustness.ValidateArgumentNotNull("key", key);
			IIndexedFormatter indexedFormatter = GetIndexedFormatter(dataType);
			if (indexedFormatter != null)
			{
				return indexedFormatter.GetFormatter(key);
			}
			return null;
		}

		/// <summary>
		/// Resolution order is: this document's formatting, then a non-default formatter from the
		/// column's row values (for example xml for strings), then the host's default formatting,
		/// and finally the data type's built-in formatter.
		/// </summary>
		internal static IDataFormatter GetFormatter(IFormattingHost formattingHost, IDataColumn column)
		{
			// A null column gives null. The host and its formatting objects are used without
			// checks.
			if (column == null)
			{
				return null;
			}

			DataType dataType = column.Properties.DataType;
			Formatting formatting = formattingHost.Formatting;
			Formatting defaultFormatting = formattingHost.DefaultFormatting;

			IDataFormatter formatter = formatting.GetFormatter(dataType);
			if (formatter != null)
			{
				return formatter;
			}

			// Check if the data type specifies a non-default formatter (for example xml for strings)
			IDataFormatter defaultFormatter = column.RowValues.Formatter;
			// The column's own formatter is used only when it differs from the data type's
			// built-in one. Otherwise the host defaults still get a chance.
			if (!EqualsDefaultFormatter(defaultFormatter, dataType))
			{
				return defaultFormatter;
			}

			formatter = defaultFormatting.GetFormatter(dataType);
			if (formatter != null)
			{
				return formatter;
			}
			return dataType.Formatter;
		}

		/// <summary>
		/// This is the opposite of IsEmpty(dataType, key), but it also returns false when the data
		/// type has no table.
		/// </summary>
		internal bool HasDefinedFormatter(DataType dataType, CategoryKey key)
		{
			var indexedFormatter = GetIndexedFormatter(dataType);
			if (indexedFormatter == null)
			{
				return false;
			}
			return indexedFormatter.IsEmptyCategory(key) == false;
		}

		internal int Count(DataType dataType)
		{
			IIndexedFormatter indexedFormatter = GetIndexedFormatter(dataType);
			return indexedFormatter != null ? indexedFormatter.Count : 0;
		}

		/// <summary>
		/// Sets the default (empty category) formatter for a specific data type.
		/// </summary>
		internal void SetFormatter(IDataFormatter formatter, DataType dataType)
		{
			SetFormatter(formatter, dataType, CategoryKey.Empty, false);
		}

		/// <summary>
		/// Sets the formatter for a specific data type and category.
		/// </summary>
		internal void SetFormatter(IDataFormatter formatter, DataType dataType, CategoryKey key, bool keepSpecificValues = false)
		{
			Robustness.ValidateArgumentNotNull("dataType", dataType);
			Robustness.ValidateArgumentNotNull("key", key);
			NumberFormatter numberFormatter = formatter as NumberFormatter;
			// A number formatter whose implementation class does not match the data type is
			// converted first, so that, for example, a LongInteger table never holds a plain
			// integer formatter.
			if (numberFormatter != null && !NumberFormatter.ValidateFormatterImplementationClass(numberFormatter, dataType))
			{
				numberFormatter = numberFormatter.CastFormatter(dataType);
			}

			if (dataType == DataType.Integer)
			{
				indexedIntegerFormatter.Set(key, numberFormatter, keepSpecificValues);
			}
			else if (dataType == DataType.Real)
			{
				indexedRealFormatter.Set(key, numberFormatter, keepSpecificValues);
			}
			else if (dataType == DataType.Currency)
			{
				indexedCurrencyFormatter.Set(key, numberFormatter, keepSpecificValues);
			}
			else if (dataType.IsTime)
			{
				DateTimeFormatter dateTimeFormatter = formatter as DateTimeFormatter;
				indexedDateTimeFormatter.Set(key, dateTimeFormatter, keepSpecificValues);
			}
			else if (dataType == DataType.LongInteger)
			{
				indexedLongIntegerFormatter.Set(key, numberFormatter, keepSpecificValues);
			}
			else if (dataType == DataType.SingleReal)
			{
				indexedSingleRealFormatter.Set(key, numberFormatter, keepSpecificValues);
			}
			else if (dataType == DataType.TimeSpan)
			{
				TimeSpanFormatter timeSpanFormatter = formatter as TimeSpanFormatter;
				indexedTimeSpanFormatter.Set(key, timeSpanFormatter, keepSpecificValues);
			}
			else if (dataType == DataType.Boolean)
			{
				BooleanFormatter booleanFormatter = formatter as BooleanFormatter;
				indexedBooleanFormatter.Set(key, booleanFormatter, keepSpecificValues);
			}
		}

		internal void ClearIndexed()
		{
			// Unlike Clear, this leaves the root values as they are and removes only the category
			// entries, as one transaction.
			Transactions.ExecuteTransaction(delegate
			{
				indexedIntegerFormatter.Clear();
				indexedRealFormatter.Clear();
				indexedCurrencyFormatter.Clear();
				indexedDateTimeFormatter.Clear();
				indexedLongIntegerFormatter.Clear();
				indexedSingleRealFormatter.Clear();
				indexedTimeSpanFormatter.Clear();
				indexedBooleanFormatter.Clear();
			});
		}

		/// <summary>
		/// Get the default formatter for a specific data type.
		/// </summary>
		internal static IDataFormatter GetWriteableDefaultFormatter(IFormattingHost formattingHost, DataType dataType)
		{
			var defaultFormatter = formattingHost.DefaultFormatting.GetFormatter(dataType) as DataFormatterBase;
			if (defaultFormatter != null)
			{
				return (DataFormatterBase)defaultFormatter.Clone();
			}
			return dataType.CreateLocalizedFormatter();
		}

		/// <summary>
		/// This API supports the product infrastructure and is not intended to be used directly from your code.
		/// Tests if the specified formatter represents a default formatter for the specified DataType.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static bool EqualsDefaultFormatter(IDataFormatter formatter, DataType dataType)
		{
			// Reference equality is checked first, and value equality covers an equal but separate
			// instance.
			return formatter == dataType.Formatter || Equals(formatter, dataType.Formatter);
		}

		/// <summary>
		/// This API supports the product infrastructure and is not intended to be used directly from your code.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal void InitFrom(Formatting sourceFormatting)
		{
			foreach (var dataType in DataType.AvailableDataTypes)
			{
				IDataFormatter formatter = sourceFormatting.GetFormatter(dataType);
				if (formatter != null)
				{
					SetFormatter(formatter, dataType);
				}
			}
		}

		/// <summary>
		/// This API supports the product infrastructure and is not intended to be used directly from your code.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal void CopyIndexedProperties(Formatting from)
		{
			integerFormatter.ReplaceAll(from.integerFormatter);
			realFormatter.ReplaceAll(from.realFormatter);
			currencyFormatter.ReplaceAll(from.currencyFormatter);
			dateTimeFormatter.ReplaceAll(from.dateTimeFormatter);
			longIntegerFormatter.ReplaceAll(from.longIntegerFormatter);
			singleRealFormatter.ReplaceAll(from.singleRealFormatter);
			timeSpanFormatter.ReplaceAll(from.timeSpanFormatter);
			booleanFormatter.ReplaceAll(from.booleanFormatter);
		}

	}
}
