/*
 * ColumnSelection resolves a column expression or a fixed list of column signatures against an
 * input object, and caches the result per input together with the load report built while
 * resolving. In signature mode, each signature that is not found exactly leads to a notice, a
 * warning or an error. The severity depends on whether a replacement, a removal or a plain
 * selection is in progress. ColumnSortReader passes rows through from its input unchanged but
 * exposes the input's columns reordered by ColumnComparer, which applies sort rules in sequence to
 * column properties.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Persistence;
using System.Collections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Formatters;

namespace Elteno.Dxp.Data.Transformations {
	[Serializable]
	[PersistenceVersion(3,0)]
	[ApiVersion("2.1.0")]
	public sealed class ColumnSelection : ISerializable {

		/// <summary>
		/// All selects with the expression "*". None has no signatures and an empty expression, so
		/// resolving it goes through signature mode and yields an empty list with an empty report.
		/// </summary>
		private static readonly ColumnSelection all = new ColumnSelection("*");
		private static readonly ColumnSelection none = new ColumnSelection(new List<DataColumnSignature>());

		/// <summary>
		/// An empty or null expression switches GetColumns to signature mode, which uses sigs
		/// instead.
		/// </summary>
		private readonly string expression;
		private readonly List<DataColumnSignature> sigs;

		/// <summary>
		/// The cache is keyed by reference identity, so two distinct inputs that are otherwise
		/// equal are each resolved separately. It is not serialized; every constructor creates it
		/// empty.
		/// </summary>
		[NonSerialized]
		private readonly Dictionary<IColumnSelectionInput, Cache> cache;

		[ApiVersion("2.1.0")]
		public ColumnSelection(string expression) {
			this.expression = expression;
			this.sigs = new List<DataColumnSignature>();
			this.cache = new Dictionary<IColumnSelectionInput, Cache>(ReferenceEqualityComparer<IColumnSelectionInput>.Default);
		}

		[ApiVersion("2.1.0")]
		public ColumnSelection(IEnumerable<DataColumnSignature> signatures) {
			this.sigs = new List<DataColumnSignature>(signatures);
			this.expression = String.Empty;
			this.cache = new Dictionary<IColumnSelectionInput, Cache>(ReferenceEqualityComparer<IColumnSelectionInput>.Default);
		}

		public string Expression {
			[ApiVersion("2.1.0")]
			get { return expression; }
		}

		public ICollection<DataColumnSignature> DataColumnSignatures {
			[ApiVersion("2.1.0")]
			get { return sigs; }
		}

		[ApiVersion("2.1.0")]
		public IEnumerable<DataRowReaderColumn> GetColumns(DataRowReader reader) { return GetColumns<DataRowReaderColumn>(reader, null, null, false); }

		/// <summary>
		/// The first call for a given input object resolves the columns and stores both the columns
		/// and the report. Later calls with the same object return the stored columns and add the
		/// stored report to loadReport again, without resolving anything.
		/// </summary>
		internal IEnumerable<T> GetColumns<T>(IColumnSelectionInput input, PartialDataLoadReport loadReport, ColumnReplacement replaceOp, bool isRemoval) {
			Cache cacheEntry;
			
			if (cache.TryGetValue(input, out cacheEntry)) {
				loadReport?.Add(cacheEntry.LoadReport);
				return cacheEntry.Get<T>();
			}
			
			// Messages are gathered in a report kept by this method, so that they can be cached
			// and replayed to later callers.
			PartialDataLoadReport localLoadReport = new PartialDataLoadReport();
			if (String.IsNullOrEmpty(Expression)) {
				List<T> list = new List<T>();
				foreach (DataColumnSignature sig in DataColumnSignatures) {
					T column;
					if (input.TryGetColumn(sig, out column)) {
						list.Add(column);
						continue;
					} else if (replaceOp != null) {
						DataType existingDataType;
						IDataFormatter formatter;
						// On success, existingDataType and formatter describe the column the input
						// actually holds for this signature.
						if (input.TryGetColumnDataTypeAllowingDifferentTypes(sig, out existingDataType, out formatter)) {
							DataType newDataType = ChangeDataTypeTransformation.GetResultingDataType(replaceOp);
							if (newDataType != null) {
								//if existing column has the requested new DataType, replace with it since ChangeDataType can't fail.
								if (newDataType == existingDataType) {
									// A warning is recorded only when replaceOp carries its own
									// formatter and that formatter differs from the existing one;
									// a null formatter in replaceOp leads to the notice instead.
									if (replaceOp.Formatter != null && !replaceOp.Formatter.Equals(formatter)) {
										localLoadReport.AddWarning(Localization.Format(Properties.Resources.ColumnSelectionReplaceDataTypeChangedToPreviousCastButHadFormatter, sig.Name, sig.DataType.Name, existingDataType.Name));
									} else {
										localLoadReport.AddNotice(Localization.Format(Properties.Resources.ColumnSelectionReplaceDataTypeChangedToPreviousCast, sig.Name, sig.DataType.Name, existingDataType.Name));									
									}
								//if existing column had any other data type, add a warning but don't replace.
								} else {
									localLoadReport.AddWarning(Localization.Format(Properties.Resources.ColumnSelectionChangeDataTypeNotAppliedDueToTypeChange, sig.Name, sig.DataType.Name, existingDataType.Name));
								}
							//if the new type can't be calculated at some time in the sequence, don't replace, but still add a message.
							} else {
								localLoadReport.AddWarning(Localization.Format(Properties.Resources.ColumnSelectionReplaceDataTypeChanged, sig.Name, sig.DataType.Name, existingDataType.Name));
							}
						//If the original column isn't there yet, the warning was already given by the ChangeDataType.
						} else if (ChangeDataTypeTransformation.GetResultingDataType(replaceOp) != null) {
							localLoadReport.AddNotice(Localization.Format(Properties.Resources.ColumnSelectionChangeDataTypeNotAppliedDueToMissingColumn, sig.Name));
						} else {
							localLoadReport.AddNotice(Localization.Format(Properties.Resources.ColumnSelectionReplaceColumnNotFound, sig.Name));
						}
					} else {
						DataType existingDataType;
						IDataFormatter formatter;
						// A removal records a warning if the column is present with another type
						// and a notice if it is absent. A plain selection records an error in both
						// cases.
						if (isRemoval) {
							if (input.TryGetColumnDataTypeAllowingDifferentTypes(sig, out existingDataType, out formatter)) {
								localLoadReport.AddWarning(Localization.Format(Properties.Resources.ColumnSelectionRemoveDataTypeChanged, sig.Name, sig.DataType.Name, existingDataType.Name));
							} else {
								localLoadReport.AddNotice(Localization.Format(Properties.Resources.ColumnSelectionRemoveColumnNotFound, sig.Name));
							}
						} else {
							if (input.TryGetColumnDataTypeAllowingDifferentTypes(sig, out existingDataType, out formatter)) {
								localLoadReport.AddError(Localization.Format(Properties.Resources.ColumnSelectionDataTypeChanged, sig.Name, sig.DataType.Name, existingDataType.Name));
							} else {
								localLoadReport.AddError(Localization.Format(Properties.Resources.ColumnSelectionColumnNotFound, sig.Name));
							}
						}
					}
				}
				// Example: with signatures A and B and an input holding only A, the cache stores
				// [A] and one ColumnSelectionColumnNotFound error for B.
				cache.Add(input, Cache.Create<T>(list, localLoadReport));
			} else {
				// In expression mode the input resolves the expression itself, and the report
				// cached alongside stays empty.
				cache.Add(input, Cache.Create<T>(input.FindAll<T>(Expression), localLoadReport));
			}
			loadReport?.Add(localLoadReport);
			
			return cache[input].Get<T>();
		}

		internal IList<DataColumnSignature> DataColumnSignaturesList { get { return sigs; } }

		internal static ColumnSelection All { get { return all; } }
		internal static ColumnSelection None { get { return none; } }
		
		/// <summary>
		/// Reads back the two values written by GetObjectData under the same names; the cache
		/// starts empty.
		/// </summary>
		private ColumnSelection(SerializationInfo info, StreamingContext context) {

			this.sigs = (List<DataColumnSignature>)info.GetValue("Signatures", typeof(List<DataColumnSignature>));
			this.expression = info.GetString("Expression");
			this.cache = new Dictionary<IColumnSelectionInput, Cache>(ReferenceEqualityComparer<IColumnSelectionInput>.Default);
		}

		[ApiVersion("2.1.0")]
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("Signatures", sigs, typeof(List<DataColumnSignature>));
			info.AddValue("Expression", this.expression);
		}


		/// <summary>
		/// Stores a list of any element type behind one non-generic base, so the single dictionary
		/// can hold results requested with different T.
		/// </summary>
		private abstract class Cache {
			private readonly PartialDataLoadReport loadReport;

			public abstract IEnumerable<T> Get<T>();

			protected Cache(PartialDataLoadReport loadReport) {
				this.loadReport = loadReport;
			}

			public PartialDataLoadReport LoadReport { get { return loadReport; } }

			#region 'Interface' static Create<T> method
			public static Cache Create<T>(IEnumerable<T> items, PartialDataLoadReport loadReport) { return new TypedCache<T>(items, loadReport); }
			#endregion

			private sealed class TypedCache<T> : Cache {
				private readonly List<T> items;
				public TypedCache(IEnumerable<T> items, PartialDataLoadReport loadReport)
					: base(loadReport) {
					// Copies the items so that the source sequence, such as the result of FindAll,
					// is enumerated only once.
					this.items = new List<T>(items);
				}

				/// <summary>
				/// Each item is cast through object, so asking for a T1 that T cannot be cast to
				/// throws InvalidCastException while enumerating, not when Get is called.
				/// </summary>
				public override IEnumerable<T1> Get<T1>() {
					foreach (T item in items) {
						yield return (T1)(object)item;
					}
				}
			}
		}
	}

	[DoNotUseOutsideAssembly]
	internal sealed class ColumnSortReader : DataRowReader {
		private readonly DataRowReader input;

		private readonly IList<DataRowReaderColumn> resultColumns;

		/// <summary>
		/// The input columns are copied and then sorted. List.Sort is not stable, so columns that
		/// compare equal under every rule may come out in any order.
		/// </summary>
		public ColumnSortReader(DataRowReader input, IList<SortRule> rules) {
			List<DataRowReaderColumn> columns = new List<DataRowReaderColumn>(input.Columns);
			columns.Sort(new ColumnComparer(rules));
			this.resultColumns = columns;
			this.input = input;
		}

		protected override bool MoveNextCore() { return input.MoveNext(); }
		protected override IEnumerable<DataRowReaderColumn> GetColumnsCore() { return resultColumns; }
		protected override void ResetCore() { input.Reset(); }
		protected override ResultProperties GetResultPropertiesCore() { return new ResultProperties(input.ResultProperties, true); }

		/// <summary>
		/// Disposing this reader also disposes the input reader it wraps.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				input.Dispose();
			}
			base.Dispose(disposing);
		}
	}

	[DoNotUseOutsideAssembly]
	internal sealed class ColumnComparer : IComparer<DataRowReaderColumn> {
		private readonly IList<SortRule> rules;
		private readonly StringComparer comparer;

		public ColumnComparer(IList<SortRule> rules) {
			this.rules = rules;
			// The culture is captured once, when the comparer is constructed.
			this.comparer = StringComparer.CurrentCulture;
		}

		/// <summary>
		/// Values that are not both columns fall back to Comparer.Default.
		/// </summary>
		public int Compare(object x, object y) {
			DataRowReaderColumn columnx = x as DataRowReaderColumn;
			DataRowReaderColumn columny = y as DataRowReaderColumn;
			if (columnx == null || columny == null) {
				return Comparer.Default.Compare(x, y);
			}
			return Compare(columnx, columny);
		}

		/// <summary>
		/// Rules apply in list order, and the first nonzero result decides. Example: with rules
		/// Name ascending and then Type descending, two columns with equal names are ordered by
		/// Type in reverse.
		/// </summary>
		public int Compare(DataRowReaderColumn columnx, DataRowReaderColumn columny) {
			foreach (SortRule rule in this.rules) {
				int result;
				try {
					// StringComparer.Compare on objects throws ArgumentException when the values
					// can't be compared directly; the catch then compares their ToString() text
					// instead.
					result = comparer.Compare(columnx.Properties.GetProperty(rule.Property),
						columny.Properties.GetProperty(rule.Property));
				} catch (ArgumentException) {
					result = comparer.Compare(columnx.Properties.GetProperty(rule.Property).ToString(),
						columny.Properties.GetProperty(rule.Property).ToString());
				}
				
				if (result != 0)
					return (SortOrder.Ascending.Equals(rule.Order)) ? result : -result;
			}
			return 0;
		}
	}
}
