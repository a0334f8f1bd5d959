/*
 * Drives a web sort-order dialog for a string data column. The user picks standard (alphabetical),
 * natural or custom ordering, and OK writes that choice back to the column. Standard and natural
 * sample lists and the editable custom key list are computed lazily from the column's distinct
 * keys, or all at once when a streaming load finishes. The shared lists and the current choice are
 * guarded by one lock. Client calls reach the view as named read or modify commands. Every UI push
 * first re-runs the choice-availability check, then sends the settings to the client as JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.SortOrderDialog;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.Forms.SortOrderDialog;
using CustomSortOrderCommand = Elteno.Dxp.Web.Forms.SortOrderDialog.CustomSortOrderCommand;

namespace Elteno.Dxp.Web.Forms.Data
{
	[DoNotUseOutsideAssembly]
	internal class SortOrderWebView : FormattingSortOrderBaseWebView<DataColumn>
	{
		/// <summary>
		/// Compared against the column type cast to int; columns of this type are rejected by the
		/// constructor and never offered as copy sources.
		/// </summary>
		private const int UnsortableColumnTypeValue = 128;

		private readonly GlobalMethodRegistry methodRegistry;
		/// <summary>
		/// Cached sample list for the standard comparer; it stays null until it is first requested
		/// or a streaming load completes.
		/// </summary>
		private ImmutableList<string> standardSortSampleValues;
		private ImmutableList<string> naturalSortSampleValues;
		/// <summary>
		/// Working custom order that the move commands edit in place and OnOk writes back; null
		/// until loaded from tag values or distinct keys.
		/// </summary>
		private List<string> customSortOrderKeys;

		private VisibilityAwareStreamingSubscriptionHandle sampleValuesSubscription;
		private StreamingSnapshotComputer<DataColumn, DistinctKeys> sampleValueComputer;
		/// <summary>
		/// Set when a streaming load starts and cleared by its completion callback; sent to the
		/// client so it can show progress.
		/// </summary>
		private bool isAwaitingData;

		private SortChoice currentChoice;
		private readonly bool standardSortOrderPossible;
		private readonly bool naturalSortOrderPossible;
		/// <summary>
		/// Guards the three key lists and currentChoice; several of these members re-enter it,
		/// which Monitor allows on the same thread.
		/// </summary>
		private readonly object lockObject = new object();

		public SortOrderWebView(DataColumn model, SortChoice? initialSortChoice, Action onClose) : base(model, onClose)
		{
			// Only columns that are not of the unsortable column type get this dialog; any other column
			// makes construction throw before any state is set up.
			if ((int)model.Properties.ColumnType == UnsortableColumnTypeValue)
			{
				// Construction stops here, before any field is assigned.
				throw new InvalidOperationException("DataColumn is of invalid type: " + model.Properties.ColumnType);
			}

			if (!model.Properties.DataType.Equals(DataType.String))
			{
				throw new InvalidOperationException("DataColumn is not a string");
			}

			sampleValueComputer = null;
			sampleValuesSubscription = null;
			methodRegistry = model.Context.GetAncestor<DataManager>().Context.GetService<GlobalMethodRegistry>();

			// An explicit initial choice wins; otherwise the choice is read from the column's
			// current comparer.
			currentChoice = initialSortChoice ?? GetSortChoice(model);
			// Tags columns can only be ordered by custom keys, so both built-in orders are marked
			// impossible for them.
			standardSortOrderPossible = model.Properties.ColumnType != DataColumnType.Tags;
			naturalSortOrderPossible = standardSortOrderPossible;
			// Runs once here so a Tags column starts on Custom even when Standard was passed in.
			ResetUnavailableSortOrderChoices();
		}

		protected override void GetInitializationScriptCore(System.Text.StringBuilder scriptBuilder, DataColumn snapshotNode)
		{
			// Embeds the view id and the full settings JSON in the client's show call; later
			// refreshes use the update call instead.
			scriptBuilder.Append("Elteno.Data.SortOrderDialog.show('{0}',{1});".FormatInvariant(this.Id, this.GetSortOrderSettings(snapshotNode).ToJson()));
		}

		protected override string ProgressTitle
		{
			get { return WebControlResources.SortOrder_ProgressTitle; }
		}

		protected override string ProgressDescription
		{
			get { return WebControlResources.SortOrder_ProgressDescription; }
		}

		private static SortChoice GetSortChoice(DataColumn column)
		{
			if (column.IsStandardSortOrder) return SortChoice.Standard;
			// Any column that is neither standard nor natural is reported as Custom.
			return column.IsNaturalSortOrder ? SortChoice.Natural : SortChoice.Custom;
		}

		private ImmutableList<string> GetCustomSortOrderKeys(DataColumn snapshotNode)
		{
			lock (lockObject)
			{
				if (customSortOrderKeys == null)
				{
					// Tags columns take their order from the stored tag values; the empty tag is
					// removed here and OnOk appends it again at the end.
					if (snapshotNode.Properties.ColumnType == DataColumnType.Tags)
					{
						var sortOrder = snapshotNode.As<TagsColumn>().TagValues.ToList();
						sortOrder.Remove(String.Empty);
						customSortOrderKeys = sortOrder;
					}
					else
					{
						// Other columns need distinct keys already available on the snapshot; the
						// list is filled from them once and then reused.
						Robustness.ValidateNotNull(snapshotNode.Values.DistinctKeys2);
						CalculateCustomSortOrderKeys(snapshotNode.Values.DistinctKeys2);
					}
				}

				// Returns a snapshot copy, so later move commands do not change a list the caller
				// already holds.
				return new ImmutableList<string>(customSortOrderKeys);
			}
		}

		private ImmutableList<string> GetStandardSortOrderSamples(DataColumn snapshotNode)
		{
			lock (lockObject)
			{
				// Lazily computed and cached; a streaming load can also fill this list, and any
				// later call then returns that result.
				if (standardSortSampleValues != null) return standardSortSampleValues;
				Robustness.ValidateNotNull(snapshotNode.Values.DistinctKeys2);
				CalculateStandardSortOrderKeys(snapshotNode.Values.DistinctKeys2);
				
				return standardSortSampleValues;
			}
		}

		private ImmutableList<string> GetNaturalSortOrderSamples(DataColumn snapshotNode)
		{
			lock (lockObject)
			{
				if (naturalSortSampleValues != null) return naturalSortSampleValues;
				Robustness.ValidateNotNull(snapshotNode.Values.DistinctKeys2);
				CalculateNaturalSortOrderKeys(snapshotNode.Values.DistinctKeys2);
				return naturalSortSampleValues;
			}
		}

		private static string GetSortOrderNameLong(SortChoice choice)
		{
			switch (choice)
			{
				case SortChoice.Standard:
					return WebControlResources.SortOrder_Alphabetical;
				case SortChoice.Natural:
					return WebControlResources.SortOrder_Natural;
				case SortChoice.Custom:
					return WebControlResources.SortOrder_Custom;
				default:
					throw new EnumNotImplementedException<SortChoice>(choice);
			}
		}

		private ImmutableList<string> GetSampleValues(SortChoice comparer, DataColumn snapshotNode)
		{
			// Any choice other than Standard, Custom included, returns the natural samples.
			return comparer == SortChoice.Standard ? GetStandardSortOrderSamples(snapshotNode) : GetNaturalSortOrderSamples(snapshotNode);
		}

		protected override IReadResult InvokeReadCore(string method, string args, DataColumn snapshotNode)
		{
			Command commandEnum;
			CustomSortOrderCommand customSortOrderEnum;
			// The method name is tried as a dialog command first and then as a custom-list
			// command; a name that matches neither throws below.
			if (Enum.TryParse(method, out commandEnum))
			{
				switch (commandEnum)
				{
					case Command.GetSampleValues:
						GetValuesArg getValuesArgs = GetValuesArg.FromJson(args);
						// Pages through the sample list using the client-supplied inclusive range
						// and generation.
						return GetValues(GetSampleValues(getValuesArgs.Comparer, snapshotNode), getValuesArgs.Low, getValuesArgs.High, getValuesArgs.Generation).AsReadResult();
					case Command.GetSampleValuesCount:
						GetValuesCountArg getValuesCountArgs = GetValuesCountArg.FromJson(args);
						return
							new GetValuesCountResult(GetSampleValues(getValuesCountArgs.Comparer, snapshotNode).Count).AsReadResult();
					default:
						throw new EnumNotImplementedException<Command>(commandEnum);
				}
			}else if (Enum.TryParse(method, out customSortOrderEnum))
			{
				switch (customSortOrderEnum)
				{
					case CustomSortOrderCommand.GetValues:
						GetValuesArg getValuesArgsArg = GetValuesArg.FromJson(args);
						return GetValues(GetCustomSortOrderKeys(snapshotNode), getValuesArgsArg.Low, getValuesArgsArg.High, getValuesArgsArg.Generation).AsReadResult();
					case CustomSortOrderCommand.GetValuesCount:
						return new GetValuesCountResult(GetCustomSortOrderKeys(snapshotNode).Count).AsReadResult();
					default:
						throw new EnumNotImplementedException<CustomSortOrderCommand>(customSortOrderEnum);
				}
			}
			throw new NotImplementedException();
		}

		/// <summary>
		/// Returns the inclusive slice low..high with each item tagged by its absolute index, e.g.
		/// low=2, high=4 yields items 2, 3 and 4, or fewer near the end of the list; generation is
		/// echoed back unchanged.
		/// </summary>
		private static GetValuesResult GetValues(ImmutableList<string> allValues, int low, int high, int generation)
		{
			var items = new List<IInternalListItem>();
			int i = low;

			foreach (var value in allValues.Skip(low).Take(high - low + 1))
			{
				items.Add(new IInternalListItem(i, value, false));
				i++;
			}

			return new GetValuesResult(low, items.ToArray(), generation);
		}

		private bool HasSortValues(DataColumnValues dataColumnValues)
		{
			// Values held locally are always available; external values count as available only
			// once the custom keys have been loaded.
			if (!dataColumnValues.IsExternal) return true;

			lock (lockObject)
			{
				if (customSortOrderKeys != null) return true;
			}

			return false;
		}

		private void StartLoadingValues(DataColumn dataColumn)
		{
			isAwaitingData = true;
			// Both the subscription and the computer are created only when absent, so a repeated
			// LoadValues during a running load does not start a second one.
			if (sampleValuesSubscription == null)
			{
				// Keeps distinct keys streaming for the column while the document view is visible.
				sampleValuesSubscription = new VisibilityAwareStreamingSubscriptionHandle(() => dataColumn.Values.SubscribeToDistinctKeys(),
					DocumentView.Current);
			}

			if (sampleValueComputer == null)
			{
				// Recomputes whenever the column's DistinctKeys2 property changes and passes the
				// snapshot to the callback below.
				sampleValueComputer = StreamingSnapshotComputer<DataColumn, DistinctKeys>.Create(dataColumn.Context.GetService<ApplicationThread>(), dataColumn, Trigger.CreatePropertyTrigger(dataColumn, DataColumn.PropertyNames.DistinctKeys2),

					col => col.Values.DistinctKeys2,
					result =>
					{
						using (result)
						{
							// A null snapshot leaves the load running and isAwaitingData set,
							// waiting for the next trigger.
							if (result.Value == null) return;
							// Fills all three lists from one snapshot, then releases the
							// subscription and the computer, since the data is needed only once.
							CalculateStandardSortOrderKeys(result.Value);
							CalculateNaturalSortOrderKeys(result.Value);
							CalculateCustomSortOrderKeys(result.Value);
							sampleValuesSubscription?.Dispose();
							sampleValuesSubscription = null;
							sampleValueComputer?.Dispose();
							sampleValueComputer = null;
							isAwaitingData = false;
							UpdateUI();
						}
					},
					() => { });
			}
		}

		private void CalculateStandardSortOrderKeys(DistinctKeys distinctKeys)
		{
			lock (lockObject)
			{
				// Orders the samples with the string type's default comparer, the same comparer
				// OnOk assigns for Standard.
				standardSortSampleValues = new ImmutableList<string>(ComputeSampleValues(methodRegistry, distinctKeys.KeyColumn, DataType.String.DefaultComparer));
			}
		}

		private void CalculateNaturalSortOrderKeys(DistinctKeys distinctKeys)
		{
			lock (lockObject)
			{
				// Uses a natural string comparer for the culture of the thread that runs the
				// computation.
				naturalSortSampleValues = new ImmutableList<string>(ComputeSampleValues(methodRegistry, distinctKeys.KeyColumn, new NaturalStringComparer(Thread.CurrentThread.CurrentCulture)));
			}
		}

		private void CalculateCustomSortOrderKeys(DistinctKeys distinctKeys)
		{
			lock (lockObject)
			{
				// Replaces any custom edits the user made with the keys in their distinct-key
				// order.
				customSortOrderKeys = distinctKeys.GetKeys(null).Cast<string>().ToList();
			}
		}

		protected override void OnOk()
		{
			if (this.Model.Properties.ColumnType == DataColumnType.Tags)
			{
				// Tags columns always store their custom list with the empty tag appended last,
				// whatever the selected choice.
				var sortOrder = new List<string>(customSortOrderKeys) { String.Empty };
				this.Model.As<TagsColumn>().TagValues = sortOrder;
			}
			else
			{
				switch (currentChoice)
				{
					case SortChoice.Standard:
						this.Model.Properties.Comparer = DataType.String.DefaultComparer;
						break;
					case SortChoice.Natural:
						this.Model.Properties.SetNaturalSortOrder();
						break;
					case SortChoice.Custom:
						// Writes the working list exactly as the user arranged it.
						this.Model.Properties.SetCustomSortOrder(customSortOrderKeys);
						break;
				}
			}
		}

		protected override void ApplyCopy(DataColumn column)
		{
			lock (lockObject)
			{
				if (column.IsStandardSortOrder)
				{
					currentChoice = SortChoice.Standard;
				}
				else if (column.IsNaturalSortOrder)
				{
					currentChoice = SortChoice.Natural;
				}
				else if (column.IsCustomSortOrder)
				{
					// Always store it sorted to the other column's sort order.
					var sortedValues = new string[GetCustomSortOrderKeys(this.Model).Count];
					// The call in the line above ensures customSortOrderKeys is loaded before it
					// is copied.
					customSortOrderKeys.CopyTo(sortedValues, 0);
					Array.Sort(sortedValues, column.Properties.Comparer);
					customSortOrderKeys = new List<string>(sortedValues);
					currentChoice = SortChoice.Custom;
				}
			}
		}

		protected override List<DataColumn> GetCopyableColumns(DataColumn activeColumn, DataTable tableToCopyFrom)
		{
			// A source qualifies if it is a different column of the same data type and is not of
			// the rejected type. It must not use an external system's sort order. A Tags target
			// accepts only custom-sorted sources, and a custom source is allowed only when the
			// target may itself hold a custom order.
			return tableToCopyFrom.Columns.Where(c => (c != activeColumn) && (c.DataType == activeColumn.DataType) &&
			                                          (int)c.Properties.ColumnType != UnsortableColumnTypeValue &&
			                                          !c.Values.UseSortOrderDefinedByExternalSystem &&
			                                          (activeColumn.Properties.ColumnType != DataColumnType.Tags || c.IsCustomSortOrder) &&
			                                          (AllowCustomSortOrder(activeColumn) || !c.IsCustomSortOrder)).ToList();
		}

		protected override string ComputeCopyFromSample(DataColumn column)
		{ 
			// The copy-from sample shows the name of the source column's current sort choice.
			return GetSortOrderNameLong(GetSortChoice(column));
		}

		protected override string GetCopyDisabledTooltip(DataColumn columnToCopy, DataColumn activeColumn)
		{
			// Copying a custom order is disabled while the target's own values are not yet
			// available, because ApplyCopy re-sorts those values.
			return columnToCopy.IsCustomSortOrder && !HasSortValues(activeColumn.Values) ? WebControlResources.SortOrderDialog_CopyDisabledTooltip : null;
		}

		protected override void InvokeModifyCore(string method, string args)
		{
			Command commandEnum;

			// A name that matches neither enum falls through both branches and is ignored without
			// an error.
			if (Enum.TryParse(method, out commandEnum))
			{
				switch (commandEnum)
				{
					case Command.SetSortOrder:
						lock (lockObject)
						{
							currentChoice = SetSortOrderArg.FromJson(args).SelectedChoice;
						}

						UpdateUI();
						break;
					case Command.LoadValues:
						// Starts the streaming load and refreshes at once, so the client sees the
						// awaiting state.
						StartLoadingValues(this.Model);
						UpdateUI();
						break;
					default:
						throw new EnumNotImplementedException<Command>(commandEnum);
				}
			}
			else
			{
				CustomSortOrderCommand customCommandEnum;
				if (Enum.TryParse(method, out customCommandEnum))
				{
					this.CustomSortCommands(customCommandEnum, args);
					// Custom-list edits refresh only the custom list control and do not resend the
					// full settings.
					this.UpdateCustomSortOrderControlUi();
				}
			}
		}

		protected override void UpdateUI(DataColumn model)
		{
			UpdateUI();
		}

		private void UpdateUI()
		{
			// Corrects the choice before serializing, so the client is never sent a choice that is
			// unavailable.
			this.ResetUnavailableSortOrderChoices();

			string updateString = "Elteno.Data.SortOrderDialog.update('{0}',{1});".FormatInvariant(this.Id, GetSortOrderSettings(Model).ToJson());
			base.Update(updateString);
		}

		private void UpdateCustomSortOrderControlUi()
		{
			string updateString = "Elteno.Data.SortOrderDialog.updateCustomSortOrderControl('{0}');".FormatInvariant(this.Id);
			base.Update(updateString);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Stops any streaming load that is still running when the view is disposed.
				sampleValuesSubscription?.Dispose();
				sampleValuesSubscription = null;
				sampleValueComputer?.Dispose();
				sampleValueComputer = null;
			}

			base.Dispose(disposing);
		}

		private void CustomSortCommands(CustomSortOrderCommand command, string args)
		{
			// Without args, the indices are empty and there is no target, so every move becomes a
			// no-op; Reverse and Reset do not use args.
			CustomSortOrderMoveArg customSortOrderMoveArgs = new CustomSortOrderMoveArg(new int[] {}, null);
			if (args != null)
			{
				customSortOrderMoveArgs = CustomSortOrderMoveArg.FromJson(args);
			}

			lock(lockObject)
			{
				switch (command)
				{
					case CustomSortOrderCommand.MoveUp:
						ListShufflingOperations.MoveUp(customSortOrderKeys, customSortOrderMoveArgs.Indices);
						break;
					case CustomSortOrderCommand.MoveDown:
						ListShufflingOperations.MoveDown(customSortOrderKeys, customSortOrderMoveArgs.Indices);
						break;
					case CustomSortOrderCommand.MoveFirst:
						ListShufflingOperations.MoveFirst(customSortOrderKeys, customSortOrderMoveArgs.Indices);
						break;
					case CustomSortOrderCommand.MoveTo:
						// MoveTo does nothing when the client sends no target index.
						if (customSortOrderMoveArgs.To != null) ListShufflingOperations.MoveTo(customSortOrderKeys, customSortOrderMoveArgs.Indices, customSortOrderMoveArgs.To.Value);
						break;
					case CustomSortOrderCommand.MoveLast:
						ListShufflingOperations.MoveLast(customSortOrderKeys, customSortOrderMoveArgs.Indices);
						break;
					case CustomSortOrderCommand.Reverse:
						customSortOrderKeys.Reverse();
						break;
					case CustomSortOrderCommand.Reset:
						// Reset restores alphabetical order using the same default string comparer
						// as the standard sort.
						var sorted = new string[customSortOrderKeys.Count];
						customSortOrderKeys.CopyTo(sorted, 0);
						Array.Sort(sorted, DataType.String.DefaultComparer);
						customSortOrderKeys = new List<string>(sorted);
						break;
					default:
						throw new EnumNotImplementedException<CustomSortOrderCommand>(command);
				}
			}
		}

		private bool AllowCustomSortOrder(DataColumn dataColumn)
		{
			// If it's not external, we know exactly the number of unique keys.
			if (!dataColumn.Values.IsExternal)
			{
				Robustness.ValidateNotNull(dataColumn.Values.DistinctKeys2);
				// The key count must be at most 1000 for a custom order to be allowed.
				return dataColumn.Values.DistinctKeys2.HasCountLessThan(1001);
			}

			// If we don't have the custom sort data, we'll assume that it's lower than 1000.
			if (!HasSortValues(dataColumn.Values)) return true;

			lock (lockObject)
			{
				// Otherwise we need to check them.
				return customSortOrderKeys.Count < 1001;
			}
		}

		private void ResetUnavailableSortOrderChoices()
		{
			// Throws only when neither built-in order is possible and custom is also ruled out,
			// such as a Tags column with more than 1000 tags.
			if (!standardSortOrderPossible && !naturalSortOrderPossible && !AllowCustomSortOrder(Model))
			{
				throw new InvalidOperationException("No sort order possible");
			}

			lock (lockObject)
			{
				// A custom choice that is no longer allowed falls back to Standard.
				if(!AllowCustomSortOrder(Model) && currentChoice == SortChoice.Custom)
				{
					currentChoice = SortChoice.Standard;
				}

				// When only custom is possible, as for Tags columns, the choice is forced to
				// Custom.
				if(!standardSortOrderPossible && !naturalSortOrderPossible && currentChoice != SortChoice.Custom)
				{
					currentChoice = SortChoice.Custom;
				}
			}
		}

		private SortSettings GetSortOrderSettings(DataColumn snapshotNode)
		{
			bool haveSortValues = HasSortValues(snapshotNode.Values);

			SortChoice selectedChoice;
			lock (lockObject)
			{
				selectedChoice = currentChoice;
			}
			
			// The OK button gets a disabled tooltip when Custom is selected but there are no
			// values to order yet.
			return new SortSettings(
				standardSortOrderPossible, naturalSortOrderPossible, AllowCustomSortOrder(snapshotNode), selectedChoice,
				haveSortValues,
				isAwaitingData,
				WebControlResources.SortOrderDialog_Title.Format(snapshotNode.Name),
				!haveSortValues && selectedChoice == SortChoice.Custom ? WebControlResources.SortOrderDialog_OkButtonDisabledTooltip : null,
				GetCopySettings(snapshotNode)
			);
		}

		private static IEnumerable<string> ComputeSampleValues(GlobalMethodRegistry methodRegistry, CxxDataColumn keyColumn, IComparer comparer)
		{
			// Selects each non-null distinct value once, numbers the groups by base row id and
			// keeps those numbered at most 100. It then orders them ascending and appends an empty
			// string to turn each into text.
			QueryExpressionParsed queryExpression =
				QueryExpressionParsed.Create(
					("SELECT [OrderedTable].[Unformatted] & \"\" FROM (SELECT [DistinctValues].[Unformatted] AS [Unformatted] FROM (SELECT [InnerTable].[Unformatted] AS [Unformatted], {2}() AS [RowId] FROM (SELECT {1} AS [Unformatted]"
					+ "FROM {0} WHERE {1} IS NOT NULL GROUP BY {1}) AS [InnerTable]) AS [DistinctValues] WHERE [DistinctValues].[RowId] <= {3} ORDER BY [Unformatted] ASC) AS [OrderedTable]")
						.FormatInvariant(ExpressionUtilities.EscapeIdentifier("Table"),
					ExpressionUtilities.EscapeQualifiedName(new QualifiedName(keyColumn.Properties.Name, "Table")),
					"BaseRowId", 100));
			CxxSession cxxSession = keyColumn.CxxSession;
			var context = new QualifiedTypeCheckContext(methodRegistry, EmptyDataPropertyRegistry.Instance, cxxSession);
			// The key column is copied with the given comparer, so the standard and natural
			// samples differ only by this comparer.
			var builder = new ImmutableDataColumnPropertiesBuilder(keyColumn.Properties);
			builder.Comparer = comparer;
			var newKeyColumn = keyColumn.WithNewProperties(builder.Build());
			context.AddColumnAsTable("Table", newKeyColumn);
			QueryExpressionTypeChecked typeCheckedQueryExpression = queryExpression.CreateTypecheckedExpression(context, "Table");
			// The execution context is disposed only when enumeration ends, because the values are
			// produced lazily through yield.
			using (CxxQueryExecutionContext executionContext = new CxxQueryExecutionContext(cxxSession))
			{
				var metadataBuilder = new MetadataBuilder(EmptyDataPropertyRegistry.Instance);
				metadataBuilder.AddEmpty("Table", newKeyColumn.TableId).AddExtraColumn(newKeyColumn.Properties.Name, newKeyColumn.Properties, newKeyColumn.Id);
				CxxSelectStatement selectStatement = typeCheckedQueryExpression.CreateLowLevelQuery(cxxSession, metadataBuilder.Build(), executionContext);
				foreach (var value in CxxQueryExecutorUtilities.CalculateSingleColumnValues(cxxSession, selectStatement, executionContext, CxxReader.StringMethodGetter))
				{
					yield return value.ValidValue;
				}
			}
		}

		private static class ListShufflingOperations
		{
			public static void MoveUp(IList<string> values, IEnumerable<int> indicesArray)
			{
				var indices = new List<int>(indicesArray);

				// Ascending order moves each selected item up one place without passing another
				// selected item; e.g. [a,b,c,d] with {1,2} becomes [b,a,c,d] and then [b,c,a,d].
				indices.Sort();
				foreach (var origLocation in indices)
				{
					Swap(values, origLocation, origLocation - 1);
				}
			}

			public static void MoveDown(IList<string> values, IEnumerable<int> indicesArray)
			{
				var indices = new List<int>(indicesArray);
				// Descending order keeps a lower selected item from overtaking a higher one; e.g.
				// [a,b,c,d] with {1,2} becomes [a,b,d,c] and then [a,d,b,c].
				indices.Sort((x, y) => y.CompareTo(x));
				foreach (var origLocation in indices)
				{
					Swap(values, origLocation, origLocation + 1);
				}
			}

			public static void MoveFirst(IList<string> values, IEnumerable<int> indicesArray)
			{
				var indices = new List<int>(indicesArray);
				// Each selected item is bubbled to the next front slot. Only positions below the
				// current item shift, so later indices stay valid; e.g. [a,b,c,d] with {1,3}
				// becomes [b,a,c,d] and then [b,d,a,c].
				indices.Sort();
				int destIndex = 0;
				foreach (var rowIndex in indices)
				{
					Move(values, rowIndex, destIndex);
					destIndex++;
				}
			}

			public static void MoveLast(IList<string> values, IEnumerable<int> indicesArray)
			{
				var indices = new List<int>(indicesArray);
				indices.Sort((x,y) => y.CompareTo(x));
				// The mirror of MoveFirst: items are taken from the highest index down and fill
				// slots from the end.
				int destIndex = values.Count - 1;
				foreach (var rowIndex in indices)
				{
					Move(values, rowIndex, destIndex);
					destIndex--;
				}
			}

			public static void MoveTo(List<string> values, IEnumerable<int> indicesArray, int dest)
			{
				dest = Math.Min(dest, values.Count);
				List<int> indices = indicesArray.ToList();

				var indicesSet = new HashSet<int>(indices);
				// dist is the number of unselected items that stay ahead of the moved block: the
				// target minus the selected items already before it.
				var dist = dest - indicesSet.Count(i => i < dest);
				if (dist <= 0)
				{
					MoveFirst(values, indices);
					return;
				}
				var newValues = new List<string>(values.Count);
				// Add value before target moves.
				int count = 0;
				int index = 0;
				while (count < dist)
				{
					// Add returns true only for unselected indices and also records them, so the
					// final loop skips values that were already copied.
					if (indicesSet.Add(index))
					{
						newValues.Add(values[index]);
						count++;
					}
					index++;
				}
				// Add target values
				indices.Sort();
				foreach (var targetRow in indices)
				{
					// Moved values keep their original relative order; e.g. [a,b,c,d,e] with {0,1}
					// and target 4 gives dist 2, so c and d come first, then a and b, then e.
					newValues.Add(values[targetRow]);
				}

				// Add value after target moves.
				for (int i = dist; i < values.Count; i++)
				{
					if (!indicesSet.Contains(i))
					{
						newValues.Add(values[i]);
					}
				}

				values.Clear();
				values.AddRange(newValues);
			}

			private static void Move(IList<string> values, int oldIndex, int newIndex)
			{
				// Shifts the value one step at a time, so the items between the old and new index
				// each move one place toward the gap.
				for (; oldIndex < newIndex; oldIndex++)
				{
					Swap(values, oldIndex, oldIndex + 1);
				}

				for (; oldIndex > newIndex; oldIndex--)
				{
					Swap(values, oldIndex, oldIndex - 1);
				}
			}

			private static void Swap(IList<string> values, int ix1, int ix2)
			{
				var helper = values[ix2];
				values[ix2] = values[ix1];
				values[ix1] = helper;
			}
		}
	}
}
