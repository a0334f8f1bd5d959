/*
 * Turns managed comparers and data formatters into native Cxx comparer and formatter objects for
 * one session, and caches them so repeated requests reuse the same result. GetComparer first asks
 * DataComparerTryGetter whether the comparer already carries a native comparer for the data type,
 * then checks the cache, and only then wraps it in a callback built from PairComparer.
 * GetFormatter turns DataFormatterBase instances into read-only clones before using them as cache
 * keys, checks the defaults table and then the shared cache, and otherwise builds a BlockFormatter
 * callback. InitDefaults fills the per-type defaults and then copies every cached formatter into
 * the defaults table. DelegateFinder is a data-type visitor that picks the matching per-type
 * delegate from a DelegateKeeper.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Cxx {
    /// <summary>
    /// Instances come only from Create, because the constructor is private.
    /// </summary>
    [Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
    internal sealed class MetadataStorage : CxxMetadataStorage {
        /// <summary>
        /// Cache of callback comparers, keyed by the managed comparer's own equality; the data type
        /// is not part of the key.
        /// </summary>
        readonly ConcurrentDictionary<IComparer, CxxComparer> comparers;
        /// <summary>
        /// Formatters copied here at the end of InitDefaults; GetFormatter checks this table before
        /// the concurrent cache, and until InitDefaults runs it is empty.
        /// </summary>
        readonly Dictionary<IDataFormatter, CxxFormatter> defaultFormatters;
        /// <summary>
        /// One properties worker per data type, filled only by InitDefaults and read by
        /// GetDefaultPropertiesWorker.
        /// </summary>
        readonly Dictionary<DataType, PropertiesWorker> defaultPropertiesWorkers;
        /// <summary>
        /// Concurrent cache of every formatter GetFormatter has built or found, keyed through
        /// FormatterComparer on the formatter's Equals and GetHashCode.
        /// </summary>
        readonly ConcurrentDictionary<IDataFormatter, CxxFormatter> formatters;

        MetadataStorage(CxxSession session) : base(session) {
            this.comparers = new ConcurrentDictionary<IComparer, CxxComparer>();
            this.formatters = new ConcurrentDictionary<IDataFormatter, CxxFormatter>(new FormatterComparer());
            this.defaultPropertiesWorkers = new Dictionary<DataType, PropertiesWorker>();
            this.defaultFormatters = new Dictionary<IDataFormatter, CxxFormatter>(new FormatterComparer());
        }

        public static CxxMetadataStorage Create(CxxSession session) {
            return new MetadataStorage(session);
        }

        /// <summary>
        /// Resolution order: a native comparer that the comparer itself exposes for this data type,
        /// then a cached callback, then a new callback comparer. A native comparer found in the
        /// first step is not added to the cache.
        /// </summary>
        public CxxComparer GetComparer(IComparer comparer, DataType dataType) {
            CxxComparer cxxComparer = GetCxxComparer(comparer, dataType);
            if (cxxComparer != null) {
                return cxxComparer;
            }
            if (comparers.TryGetValue(comparer, out cxxComparer)) {
                return cxxComparer;
            }
            // If another thread adds an entry for the same comparer first, TryAdd keeps the stored
            // entry and this call still returns the comparer it built itself.
            cxxComparer = CreateCallbackComparer(comparer, dataType);
            comparers.TryAdd(comparer, cxxComparer);
            return cxxComparer;
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for a data type that InitDefaults did
        /// not register.
        /// </summary>
        public PropertiesWorker GetDefaultPropertiesWorker(DataType dataType) {
            return this.defaultPropertiesWorkers[dataType];
        }

        /// <summary>
        /// Returns a native formatter for the formatter and data type, building and caching one on
        /// a miss. For a DataFormatterBase, the key is a read-only clone and never the caller's
        /// instance, so later changes to the caller's object cannot alter a stored key.
        /// </summary>
        public CxxFormatter GetFormatter(IDataFormatter formatter, DataType dataType) {
            DataFormatterBase formatterBase = formatter as DataFormatterBase;
            if (formatterBase != null) {
                DataFormatterBase clone = (DataFormatterBase)formatterBase.Clone();
                // Clone() alone is not relied on for these settings: the empty string and culture
                // are copied explicitly onto the clone.
                clone.EmptyString = formatterBase.EmptyString;
                clone.SetCultureInfoDoNotUse(formatterBase.CultureInfo);
				NumberFormatter numberFormatter = formatterBase as NumberFormatter;
				if (numberFormatter != null) {
                    // Decimal digits are copied only in a fixed mode; in Auto mode the clone keeps
                    // whatever Clone produced.
                    if (numberFormatter.DecimalDigitsMode != DecimalDigitsMode.Auto) {
                        ((NumberFormatter)clone).DecimalDigits = numberFormatter.DecimalDigits;
                    }
					((NumberFormatter)clone).SetCurrencyCultureDoNotUse(numberFormatter.CurrencyCulture);
				}
                // Both locals now refer to the read-only clone, so the lookups, the
                // TryGetCxxFormatter call and the cache key below all use the same object.
                formatter = formatterBase = clone.AsReadOnly();
            }
			CxxFormatter cxxFormatter;
			if (defaultFormatters != null && defaultFormatters.TryGetValue(formatter, out cxxFormatter)) {
                return cxxFormatter;
            }
			if (formatters.TryGetValue(formatter, out cxxFormatter)) {
			    return cxxFormatter;
			}
			// A formatter that can give its own native formatter skips the callback path; every
			// other formatter, including any that is not a DataFormatterBase, is wrapped in a
			// BlockFormatter.
			if (formatterBase == null || !formatterBase.TryGetCxxFormatter(out cxxFormatter)) {
                BlockFormatter blockFormatter = new BlockFormatter(formatter);
                // The visitor picks the BlockFormatterWorker that matches dataType, for example
                // FormatInt for Integer. The invalid-value text is passed from
                // FormatInvalid(null).
                cxxFormatter = CxxMetadataStorage.CreateFormatter(dataType.Accept(new DelegateFinder<BlockFormatter, BlockFormatterWorker>(blockFormatter)), dataType.CxxDataType, formatter.FormatInvalid(null));
            }
            // As in GetComparer, if TryAdd loses a race, this call returns its own formatter
            // rather than the stored one.
            formatters.TryAdd(formatter, cxxFormatter);
			return cxxFormatter;
        }

        /// <summary>
        /// Registers the default comparer, formatter and properties worker for each available data
        /// type, then preloads extra formatters and freezes the cache contents into
        /// defaultFormatters. A second call would fail at defaultPropertiesWorkers.Add, because
        /// each data type key is already present.
        /// </summary>
        internal void InitDefaults(IDataPropertyRegistry propertyRegistry) {
            IDataPropertyContainer properties = propertyRegistry.GetStandardProperties();
            foreach (DataType dataType in DataType.AvailableDataTypes) {
                CxxComparer cxxComparer = this.GetComparer(dataType.DefaultComparer, dataType);
                IDataFormatter iFormatter = dataType.Formatter;
                CxxFormatter formatter = this.GetFormatter(iFormatter, dataType);

                // Number types also get cached variants that differ only in FormatString (N0, G,
                // G3, G6 and R), so those formats are found in defaultFormatters later without
                // being rebuilt.
                NumberFormatter numberFormatter = iFormatter as NumberFormatter;
                if (numberFormatter != null) {
                    NumberFormatter clone = (NumberFormatter)numberFormatter.Clone();
                    clone.FormatString = "N0";
                    // The return value is discarded; the call is made only for its side effect of
                    // filling the formatters cache.
                    this.GetFormatter(clone.AsReadOnly(), dataType);
                    clone = (NumberFormatter)numberFormatter.Clone();
                    clone.FormatString = "G";
                    this.GetFormatter(clone.AsReadOnly(), dataType);
                    clone = (NumberFormatter)numberFormatter.Clone();
                    clone.FormatString = "G3";
                    this.GetFormatter(clone.AsReadOnly(), dataType);
                    clone = (NumberFormatter)numberFormatter.Clone();
                    clone.FormatString = "G6";
                    this.GetFormatter(clone.AsReadOnly(), dataType);
                    clone = (NumberFormatter)numberFormatter.Clone();
                    clone.FormatString = "R";
                    this.GetFormatter(clone.AsReadOnly(), dataType);
                }
                // One immutable properties snapshot per data type, built from the standard
                // properties; the closure captures it, and each call to the worker wraps that same
                // snapshot in a new CxxPropertiesWrapper.
                ImmutableDataColumnProperties defaultProperties = new ImmutableDataColumnProperties(DataColumnProperties.Create(dataType, properties));
                PropertiesWorker worker = new PropertiesWorker(() => {
                    return new CxxPropertiesWrapper(defaultProperties);
                }
);
                this.defaultPropertiesWorkers.Add(dataType, worker);
                // The base class receives the native type together with the default formatter,
                // comparer and worker chosen above.
                this.SetDefaultMetadata(dataType.CxxDataType, formatter, cxxComparer, worker);
            }
            // Day-of-week, hour, quarter, month and week formatters are preloaded for Integer, so
            // they too end up in defaultFormatters.
            this.GetFormatter(new DayOfWeekFormatter().AsReadOnly(), DataType.Integer);
            this.GetFormatter(new HourFormatter().AsReadOnly(), DataType.Integer);
            this.GetFormatter(new QuarterFormatter().AsReadOnly(), DataType.Integer);
            this.GetFormatter(new MonthFormatter().AsReadOnly(), DataType.Integer);
            this.GetFormatter(new WeekFormatter().AsReadOnly(), DataType.Integer);
            // Copies everything in the cache at this moment, including formatters that callers
            // added before InitDefaults ran.
            foreach (KeyValuePair<IDataFormatter, CxxFormatter> pair in this.formatters) {
                defaultFormatters.Add(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Builds a native comparer whose callback reads two values of dataType and hands them to
        /// the managed comparer through PairComparer.
        /// </summary>
        internal static CxxComparer CreateCallbackComparer(IComparer comparer, DataType dataType) {
			return CxxMetadataStorage.CreateComparer(dataType.Accept(new DelegateFinder<PairComparer, PairComparerWorker>(new PairComparer(comparer))), dataType.CxxDataType);
		}

        /// <summary>
        /// Returns the native comparer only when comparer is a DataComparer&lt;T&gt; whose T
        /// matches the CLR type the visitor assigns to dataType; otherwise it returns null.
        /// </summary>
        static CxxComparer GetCxxComparer(IComparer comparer, DataType dataType) {
            DataComparerTryGetter getter = new DataComparerTryGetter(comparer);
            if (dataType.Accept(getter)) {
                return getter.Comparer;
            }
            return null;
        }

		/// <summary>
		/// Supplies, for each data type, a callback that reads a block of native values, formats
		/// each one with the managed formatter, and writes the strings back.
		/// </summary>
		sealed class BlockFormatter : DelegateKeeper<BlockFormatterWorker> {
			readonly IDataFormatter formatter;
			readonly string invalidString;

			public BlockFormatter(IDataFormatter formatter) {
				this.formatter = formatter;
				// Computed once here; every value that fails to format in Format gets this same
				// text.
				this.invalidString = formatter.FormatInvalid(null);
			}

            public override BlockFormatterWorker Binary {
                get { return new BlockFormatterWorker(this.FormatBinary); }
            }

            public override BlockFormatterWorker Boolean {
                get { return new BlockFormatterWorker(this.FormatBoolean); }
            }

            public override BlockFormatterWorker Currency {
                get { return new BlockFormatterWorker(this.FormatCurrency); }
            }

            public override BlockFormatterWorker Date {
                get { return new BlockFormatterWorker(this.FormatDate); }
            }

            public override BlockFormatterWorker DateTime {
                get { return new BlockFormatterWorker(this.FormatDateTime); }
            }

            public override BlockFormatterWorker Int {
                get { return new BlockFormatterWorker(this.FormatInt); }
            }

            public override BlockFormatterWorker LongInteger {
                get { return new BlockFormatterWorker(this.FormatLongInteger); }
            }

            public override BlockFormatterWorker Real {
                get { return new BlockFormatterWorker(this.FormatReal); }
            }

            public override BlockFormatterWorker SingleReal {
                get { return new BlockFormatterWorker(this.FormatSingleReal); }
            }

            public override BlockFormatterWorker String {
                get { return new BlockFormatterWorker(this.FormatString); }
            }

            public override BlockFormatterWorker Time {
                get { return new BlockFormatterWorker(this.FormatTime); }
            }

            public override BlockFormatterWorker TimeSpan {
                get { return new BlockFormatterWorker(this.FormatTimeSpan); }
            }

			/// <summary>
			/// Produces one string per value read, and an empty block writes an empty array. Only
			/// the five exception types caught below become invalidString; any other exception
			/// leaves the method.
			/// </summary>
			void Format<T>(ReadResult<T> result, CxxArrayWriter writer) {
				string[] strings = new string[result.Available];
				for (ulong i = 0; i < result.Available; ++i) {
					try {
						strings[i] = this.formatter.Format(result.Data[i]);
					} catch (InvalidOperationException) {
						strings[i] = this.invalidString;
					} catch (FormatException) {
						strings[i] = this.invalidString;
					} catch(OverflowException) {
						strings[i] = this.invalidString;
					} catch (InvalidCastException) {
						strings[i] = this.invalidString;
					} catch (ArgumentException) {
						strings[i] = this.invalidString;
					}
				}
				// Writes the full string array, with the count taken from the read result.
				writer.WriteString(strings, result.Available);
			}

			void FormatBinary(CxxArrayReader reader, CxxArrayWriter writer) {
				// Raw byte arrays are wrapped as BinaryLargeObject before formatting, the same CLR
				// type DataComparerTryGetter uses for Binary.
				var result = ReadResult<byte[]>.ConvertBinary(Read<byte[]>(reader.Available, reader.ReadBinary));
				this.Format(result, writer);
			}

			void FormatBoolean(CxxArrayReader reader, CxxArrayWriter writer) {
                var result = Read<bool>(reader.Available, reader.ReadBool);
				this.Format(result, writer);
			}

			void FormatCurrency(CxxArrayReader reader, CxxArrayWriter writer) {
                var result = Read<decimal>(reader.Available, reader.ReadDecimal);
				this.Format(result, writer);
			}

			void FormatDate(CxxArrayReader reader, CxxArrayWriter writer) {
                var result = Read<DateTime>(reader.Available, reader.ReadDate);
				this.Format(result, writer);
			}

			void FormatDateTime(CxxArrayReader reader, CxxArrayWriter writer) {
                var result = Read<DateTime>(reader.Available, reader.ReadDateTime);
				this.Format(result, writer);
			}

			void FormatInt(CxxArrayReader reader, CxxArrayWriter writer) {
                var result = Read<int>(reader.Available, reader.ReadInt);
				this.Format(result, writer);
			}

			void FormatLongInteger(CxxArrayReader reader, CxxArrayWriter writer) {
                var result = Read<long>(reader.Available, reader.ReadLong);
				this.Format(result, writer);
			}

			void FormatReal(CxxArrayReader reader, CxxArrayWriter writer) {
                var result = Read<double>(reader.Available, reader.ReadDouble);
				this.Format(result, writer);
			}

			void FormatSingleReal(CxxArrayReader reader, CxxArrayWriter writer) {
                var result = Read<float>(reader.Available, reader.ReadFloat);
				this.Format(result, writer);
			}

			void FormatString(CxxArrayReader reader, CxxArrayWriter writer) {
                var result = Read<string>(reader.Available, reader.ReadString);
				this.Format(result, writer);
			}

			void FormatTime(CxxArrayReader reader, CxxArrayWriter writer) {
				var result = Read<DateTime>(reader.Available, reader.ReadTime);
				this.Format(result, writer);
			}

			void FormatTimeSpan(CxxArrayReader reader, CxxArrayWriter writer) {
				var result = Read<TimeSpan>(reader.Available, reader.ReadTimeSpan);
				this.Format(result, writer);
			}
		}

		/// <summary>
		/// Data-type visitor that returns the delegate stored on a DelegateKeeper for the visited
		/// type. VisitInteger maps to Int, and an undefined type throws.
		/// </summary>
		sealed class DelegateFinder<TU, T> : IDataTypeVisitor<T> where TU : DelegateKeeper<T> {
			readonly TU delegates;

            public DelegateFinder(TU delegates) {
				this.delegates = delegates;
			}

            public T VisitBinary() {
				return this.delegates.Binary;
			}

            public T VisitBoolean() {
				return this.delegates.Boolean;
			}

            public T VisitCurrency() {
				return this.delegates.Currency;
			}

            public T VisitDate() {
				return this.delegates.Date;
			}

            public T VisitDateTime() {
				return this.delegates.DateTime;
			}

            public T VisitInteger() {
				return this.delegates.Int;
			}

            public T VisitLongInteger() {
				return this.delegates.LongInteger;
			}

            public T VisitReal() {
				return this.delegates.Real;
			}

            public T VisitSingleReal() {
				return this.delegates.SingleReal;
			}

            public T VisitString() {
				return this.delegates.String;
			}

            public T VisitTime() {
				return this.delegates.Time;
			}

            public T VisitTimeSpan() {
				return this.delegates.TimeSpan;
			}

            public T VisitUndefined() {
                throw ExceptionHelper.InvalidOperation("Typechecked ast should not contain undefined datatypes");
			}
		}

		/// <summary>
		/// Base for per-type delegate sets: one abstract property per data type, plus helpers that
		/// read native values into managed arrays.
		/// </summary>
		abstract class DelegateKeeper<T> {
            public abstract T Binary { get; }
            public abstract T Boolean { get; }
            public abstract T Currency { get; }
            public abstract T Date { get; }
            public abstract T DateTime { get; }
            public abstract T Int { get; }
            public abstract T LongInteger { get; }
            public abstract T Real { get; }
            public abstract T SingleReal { get; }
            public abstract T String { get; }
            public abstract T Time { get; }
            public abstract T TimeSpan { get; }

			/// <summary>
			/// Holds an array of values read from a native reader; Available is the array length.
			/// </summary>
			protected sealed class ReadResult<TValueType> {
				readonly TValueType[] data;

				public ReadResult(TValueType[] data) {
					this.data = data;
				}

				public ulong Available {
					get { return (ulong)this.data.Length; }
				}

				public TValueType[] Data {
					get { return this.data; }
				}

				/// <summary>
				/// Maps each byte array to a BinaryLargeObject at the same index; the result has
				/// the same count as the input.
				/// </summary>
				public static ReadResult<BinaryLargeObject> ConvertBinary(ReadResult<byte[]> initial) {
					BinaryLargeObject[] result = new BinaryLargeObject[initial.Available];
					for (ulong i = 0; i < initial.Available; ++i) {
						result[i] = BinaryLargeObject.Create(initial.Data[i]);
					}
					return new ReadResult<BinaryLargeObject>(result);
				}
			}

            protected delegate void ArrayReaderMethod<in TValueType>(TValueType[] values);

            /// <summary>
            /// Allocates an array of exactly available elements and passes it to readerMethod to
            /// fill, so the count read comes from the caller's argument.
            /// </summary>
            protected static ReadResult<TValueType> Read<TValueType>(ulong available, ArrayReaderMethod<TValueType> readerMethod) {
                TValueType[] data = new TValueType[available];
                readerMethod(data);
				return new ReadResult<TValueType>(data);
			}
		}

		/// <summary>
		/// Equality for formatter cache keys, delegating to the formatter's own Equals and
		/// GetHashCode.
		/// </summary>
		sealed class FormatterComparer : IEqualityComparer<IDataFormatter> {
			public bool Equals(IDataFormatter x, IDataFormatter y) {
				return x.Equals(y);
			}

			public int GetHashCode(IDataFormatter obj) {
				return obj.GetHashCode();
			}
		}

        /// <summary>
        /// Visitor that looks for a native comparer already attached to a DataComparer&lt;T&gt;.
        /// Date, DateTime and Time all map to DateTime, and Currency maps to decimal.
        /// </summary>
        sealed class DataComparerTryGetter : IDataTypeVisitor<bool> {
            readonly IComparer comparer;
            CxxComparer cxxComparer;

            public DataComparerTryGetter(IComparer comparer) {
                this.comparer = comparer;
            }

            public CxxComparer Comparer {
                get { return this.cxxComparer; }
            }

            public bool VisitBinary() {
				return this.Visit<BinaryLargeObject>();
            }

            public bool VisitBoolean() {
				return this.Visit<bool>();
            }

            public bool VisitCurrency() {
				return this.Visit<decimal>();
            }

            public bool VisitDate() {
				return this.Visit<DateTime>();
            }

            public bool VisitDateTime() {
				return this.Visit<DateTime>();
            }

            public bool VisitInteger() {
				return this.Visit<int>();
            }

            public bool VisitLongInteger() {
				return this.Visit<long>();
            }

            public bool VisitReal() {
				return this.Visit<double>();
            }

            public bool VisitSingleReal() {
				return this.Visit<float>();
            }

            public bool VisitString() {
				return this.Visit<string>();
            }

            public bool VisitTime() {
				return this.Visit<DateTime>();
            }

            public bool VisitTimeSpan() {
				return this.Visit<TimeSpan>();
            }

            public bool VisitUndefined() {
                throw ExceptionHelper.InvalidOperation("The low level engine does not handle undefined objects");
            }

			/// <summary>
			/// On success, stores the comparer's native CxxComparer for the Comparer property and
			/// returns true; on false, Comparer stays null.
			/// </summary>
			bool Visit<T>() {
				DataComparer<T> callbackComparer = this.comparer as DataComparer<T>;
				if (callbackComparer != null) {
					this.cxxComparer = callbackComparer.CxxComparer;
					return true;
				}
				return false;
			}
        }

		/// <summary>
		/// Supplies, for each data type, a callback that reads exactly two native values and
		/// returns the managed comparer's result for them.
		/// </summary>
		sealed class PairComparer : DelegateKeeper<PairComparerWorker> {
            readonly IComparer comparer;

            public PairComparer(IComparer comparer) {
                this.comparer = comparer;
            }

            public override PairComparerWorker Binary {
                get { return new PairComparerWorker(this.CompareBinary); }
            }

            public override PairComparerWorker Boolean {
                get { return new PairComparerWorker(this.CompareBoolean); }
            }

            public override PairComparerWorker Currency {
                get { return new PairComparerWorker(this.CompareCurrency); }
            }

            public override PairComparerWorker Date {
                get { return new PairComparerWorker(this.CompareDate); }
            }

            public override PairComparerWorker DateTime {
                get { return new PairComparerWorker(this.CompareDateTime); }
            }

            public override PairComparerWorker Int {
                get { return new PairComparerWorker(this.CompareInt); }
            }

            public override PairComparerWorker LongInteger {
                get { return new PairComparerWorker(this.CompareLongInteger); }
            }

            public override PairComparerWorker Real {
                get { return new PairComparerWorker(this.CompareReal); }
            }

            public override PairComparerWorker SingleReal {
                get { return new PairComparerWorker(this.CompareSingleReal); }
            }

            public override PairComparerWorker String {
                get { return new PairComparerWorker(this.CompareString); }
            }

            public override PairComparerWorker Time {
                get { return new PairComparerWorker(this.CompareTime); }
            }

            public override PairComparerWorker TimeSpan {
                get { return new PairComparerWorker(this.CompareTimeSpan); }
            }

			/// <summary>
			/// The cast to IComparer&lt;T&gt; throws InvalidCastException if the comparer does not
			/// implement it for the visited type; the same holds for each Compare method below.
			/// </summary>
			int CompareBinary(CxxArrayReader reader) {
				var result = ReadResult<byte[]>.ConvertBinary(Read<byte[]>(2, reader.ReadBinary));
				// Data[0] is the first value read and Data[1] the second, so the sign follows
				// IComparer order: negative when the first sorts before the second.
				return ((IComparer<BinaryLargeObject>)this.comparer).Compare(result.Data[0], result.Data[1]);
            }

			int CompareBoolean(CxxArrayReader reader) {
                var result = Read<bool>(2, reader.ReadBool);
				return ((IComparer<bool>)this.comparer).Compare(result.Data[0], result.Data[1]);
            }

			int CompareCurrency(CxxArrayReader reader) {
                var result = Read<decimal>(2, reader.ReadDecimal);
				return ((IComparer<decimal>)this.comparer).Compare(result.Data[0], result.Data[1]);
			}

			int CompareDate(CxxArrayReader reader) {
                var result = Read<DateTime>(2, reader.ReadDate);
				return ((IComparer<DateTime>)this.comparer).Compare(result.Data[0], result.Data[1]);
            }

			int CompareDateTime(CxxArrayReader reader) {
                var result = Read<DateTime>(2, reader.ReadDateTime);
				return ((IComparer<DateTime>)this.comparer).Compare(result.Data[0], result.Data[1]);
            }

			int CompareInt(CxxArrayReader reader) {
                var result = Read<int>(2, reader.ReadInt);
				return ((IComparer<int>)this.comparer).Compare(result.Data[0], result.Data[1]);
            }

			int CompareLongInteger(CxxArrayReader reader) {
                var result = Read<long>(2, reader.ReadLong);
				return ((IComparer<long>)this.comparer).Compare(result.Data[0], result.Data[1]);
			}

			int CompareReal(CxxArrayReader reader) {
                var result = Read<double>(2, reader.ReadDouble);
				return ((IComparer<double>)this.comparer).Compare(result.Data[0], result.Data[1]);
            }

			int CompareSingleReal(CxxArrayReader reader) {
                var result = Read<float>(2, reader.ReadFloat);
				return ((IComparer<float>)this.comparer).Compare(result.Data[0], result.Data[1]);
            }

			int CompareString(CxxArrayReader reader) {
                var result = Read<string>(2, reader.ReadString);
				return ((IComparer<string>)this.comparer).Compare(result.Data[0], result.Data[1]);
            }

			int CompareTime(CxxArrayReader reader) {
				var result = Read<DateTime>(2, reader.ReadTime);
				return ((IComparer<DateTime>)this.comparer).Compare(result.Data[0], result.Data[1]);
			}

			int CompareTimeSpan(CxxArrayReader reader) {
				var result = Read<TimeSpan>(2, reader.ReadTimeSpan);
				return ((IComparer<TimeSpan>)this.comparer).Compare(result.Data[0], result.Data[1]);
			}
        }
    }
}
