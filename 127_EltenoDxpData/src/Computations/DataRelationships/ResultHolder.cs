/*
 * Collects the output table of a data-relationships run as one column builder per output field, in
 * a fixed order of text name fields, then double result fields, then integer result fields. The
 * constructor creates all builders up front, Add appends one row by writing the i-th entry of each
 * input array to the i-th builder of that kind, and Build hands the builders back as a single list
 * inside a progress subtask. Callers must keep the same field counts and order across the
 * constructor and every Add call.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Data.Computations.DataRelationships {
	/// <summary>
	/// Helping class to gather result
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ResultHolder {
		/// <summary>
		/// The three arrays are sized once in the constructor and keep that length, so each Add
		/// writes exactly one item to every builder and all columns stay the same length.
		/// </summary>
		private readonly ColumnBuilder<string>[] nameBuilders;
		private readonly ColumnBuilder<double>[] resultBuilders;
		private readonly ColumnBuilder<int>[] integerBuilders;

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="ResultHolder"/> class.
		/// </summary>
		/// <param name="disposableCollection">The disposable collection.</param>
		/// <param name="countNameFields">The number of output
		/// name fields.</param>
		/// <param name="countNumericFields">The number of output
		/// numeric fields.</param>
		/// <param name="countIntegerFields">The number of output
		/// integer fields.</param>
		/// <param name="columnNames">The column names.</param>
		/// <param name="inputOrigin">The input origin.</param>
		/// <param name="propertyRegistry">The property registry.</param>
		/// <param name="session">The session.</param>
		/// <param name="globalMethodRegistry">The global method registry.</param>
		public ResultHolder(DisposableCollection disposableCollection, int countNameFields, int countNumericFields,
			int countIntegerFields, string[] columnNames, ColumnOrigin inputOrigin,
			IDataPropertyRegistry propertyRegistry, CxxSession session,
			GlobalMethodRegistry globalMethodRegistry) {
			// columnNames is read as one flat list: the first countNameFields entries name the
			// text columns, the next countNumericFields name the double columns and the rest name
			// the integer columns, so it needs at least the sum of the three counts.
			Robustness.ValidateArgumentNotNull("columnNames", columnNames);
			nameBuilders = new ColumnBuilder<string>[countNameFields];
			resultBuilders = new ColumnBuilder<double>[countNumericFields];
			integerBuilders = new ColumnBuilder<int>[countIntegerFields];
			// Every builder gets the same session, registries, origin and disposable collection;
			// only the column name and the element type differ.
			for(int i = 0; i < countNameFields; i++) {
				nameBuilders[i] = new ColumnBuilder<string>(session,
					globalMethodRegistry, columnNames[i], propertyRegistry,
					inputOrigin, disposableCollection);
			}
			for(int i = 0; i < countNumericFields; i++) {
				resultBuilders[i] = new ColumnBuilder<double>(session,
					globalMethodRegistry, columnNames[i + countNameFields],
					propertyRegistry, inputOrigin, disposableCollection);
			}
			for(int i = 0; i < countIntegerFields; i++) {
				integerBuilders[i] = new ColumnBuilder<int>(session,
					globalMethodRegistry, columnNames[i + countNameFields + countNumericFields],
					propertyRegistry, inputOrigin, disposableCollection);
			}
		}

		/// <summary>
		/// Add the result.
		/// </summary>
		/// <param name="names">result names</param>
		/// <param name="values">result values</param>
		/// <param name="integerValues">integer result values</param>
		public void Add(string[] names, double?[] values, int?[] integerValues) {
			// A null name or a null value becomes an invalid item rather than being skipped, so
			// the row stays aligned across all columns; entries beyond a builder array's length
			// are ignored.
			for(int i = 0; i < nameBuilders.Length; i++) {
				string name = names[i];
				if(name == null) {
					nameBuilders[i].AddInvalidItem();
				} else {
					nameBuilders[i].AddItem(name);
				}
			}
			for(int i = 0; i < resultBuilders.Length; i++) {
				double? value = values[i];
				if(value != null) {
					resultBuilders[i].AddItem(value.Value);
				} else {
					resultBuilders[i].AddInvalidItem();
				}
			}
			for(int i = 0; i < integerBuilders.Length; i++) {
				int? value = integerValues[i];
				if(value != null) {
					integerBuilders[i].AddItem(value.Value);
				} else {
					integerBuilders[i].AddInvalidItem();
				}
			}
		}

		/// <summary>
		/// Builds the columns.
		/// </summary>
		public IList<ColumnBuilder> Build() {
			// One progress step per builder; for example 2 name, 4 numeric and 2 integer builders
			// give 8 steps.
			int totalOperationCount = nameBuilders.Length + resultBuilders.Length + integerBuilders.Length;
			List<ColumnBuilder> builders = new List<ColumnBuilder>(nameBuilders.Length + resultBuilders.Length);

			// The list is filled in name, numeric, integer order, matching the order of
			// columnNames, and cancellation is checked after each builder is added.
			ProgressService.CurrentProgress.ExecuteSubtask(
				Resources.ProgressTitle_CreatingTable,
				totalOperationCount,
				new Framework.ApplicationModel.SimpleDeterminateProgressFormatter(Resources.Progress_CreatingTable),
				() => {
					foreach(ColumnBuilder<string> builder in nameBuilders) {
						builders.Add(builder);
						ProgressService.CurrentProgress.TryReportProgress();
						ProgressService.CurrentProgress.CheckCancel();
					}
					foreach(ColumnBuilder<double> builder in resultBuilders) {
						builders.Add(builder);
						ProgressService.CurrentProgress.TryReportProgress();
						ProgressService.CurrentProgress.CheckCancel();
					}
					foreach(ColumnBuilder<int> builder in integerBuilders) {
						builders.Add(builder);
						ProgressService.CurrentProgress.TryReportProgress();
						ProgressService.CurrentProgress.CheckCancel();
					}
				});
			return builders;
		}
	}
}
