/*
 * Presents a pending add-data summary in a web page and lets the user rework it. The summary is a
 * list of output configurations, each holding items that pair an input with an output action.
 * Script-side commands arrive in InvokeModifyImpl, which changes the shared AddDataSummary and
 * then calls Update. Update rebuilds the whole state with GetState and pushes it to the page,
 * marking the changed items so the page can fade or expand them. InvokeReadImpl answers queries
 * about columns and property names against a snapshot DataManager. Data-loading failures arrive
 * through per-input callbacks that are marshalled to the application thread before the page is
 * told about them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataFunctions.Executors;
using Elteno.Dxp.Data.DataRecommendations;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Exceptions;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web
{
	/// <summary>
	/// Raises Succeeded, Canceled and Back so the host can close or navigate the flyout. Disposing
	/// the view also disposes the summary it was given.
	/// </summary>
	internal sealed class AddDataSummaryWebView : WebView<DataManager>, IFlyoutWebView
	{
		/// <summary>
		/// Owned by this view: Dispose disposes it. Every command reads and mutates it, and every
		/// state snapshot is built from it.
		/// </summary>
		private readonly AddDataSummary summary;

		/// <summary>
		/// Raised only after summary.Finish reports success, whether the request came from "OK" or
		/// "ValidatedOK".
		/// </summary>
		public event EventHandler Succeeded;

		public event EventHandler Canceled;

		public event EventHandler Back;

		/// <summary>
		/// Read each time the show and performValidation scripts are built, so it must be set
		/// before the view initializes to reach the first render.
		/// </summary>
		public bool CanGoBack { get; set; }

		/// <summary>
		/// The callbacks are registered here so that load failures on the summary's starting inputs
		/// are reported from the first render onward.
		/// </summary>
		public AddDataSummaryWebView(AddDataSummary summary) : base(summary.DataManager)
		{
			this.summary = summary;
			this.UpdateLoadingExceptionCallback();
		}

		/// <summary>
		/// Builds the initial state from the snapshot DataManager it is handed rather than from
		/// summary.DataManager. The id, the back flag and the state are all JSON-serialized into
		/// the show call.
		/// </summary>
		protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, DataManager snapshotDataManager)
		{
			scriptBuilder.AppendFormat("Elteno.Application.AddDataSummaryContent.show({0},{1},{2});", new object[]
			{
				JsonSerializer.Serialize(base.Id),
				JsonSerializer.Serialize(this.CanGoBack),
				JsonSerializer.Serialize(this.GetInitialState(snapshotDataManager))
			});
		}

		/// <summary>
		/// Does nothing. The page is refreshed only after this view's own commands, Finish, or a
		/// loading-exception callback.
		/// </summary>
		protected override void OnUpdateRequired(bool isStreaming)
		{
		}

		/// <summary>
		/// Shared by the "Cancel" script command and by outside callers. It raises Canceled when a
		/// handler is attached and otherwise returns quietly.
		/// </summary>
		public void Cancel()
		{
			EventHandler canceled = this.Canceled;
			if (canceled == null)
			{
				return;
			}
			canceled(this, EventArgs.Empty);
		}

		/// <summary>
		/// Ordered from most to least severe. AddIssuesToBundle stores the most severe level that
		/// has any entries.
		/// </summary>
		private enum IssueSeverity
		{
			Error,
			Warning,
			Info
		}

		/// <summary>
		/// Marks item 0 of the first configuration shown in the UI as changed, with neither fade
		/// nor expand. If no configuration has ShowInUI, FindIndex returns -1, no configuration
		/// matches, and nothing is marked.
		/// </summary>
		private Json.JsonBundle GetInitialState(DataManager dataManager)
		{
			int initialConfigIndex = this.summary.OutputConfigurations.FindIndex((AddDataOutputConfiguration oc) => oc.ShowInUI);
			return this.GetState(initialConfigIndex, 0, false, true, dataManager);
		}

		/// <summary>
		/// Gives every item's input a callback for data-loading failures. The callback may run off
		/// the application thread, so it queues the work through ApplicationThread and checks
		/// TryGetDataLoadingException again when that work runs. The debug commands call this again
		/// after adding outputs so the new inputs are covered too.
		/// </summary>
		private void UpdateLoadingExceptionCallback()
		{
			foreach (AddDataOutputConfiguration configuration in this.summary.OutputConfigurations)
			{
				foreach (AddDataOutputConfiguration.ConfigurationItem configItem in configuration.ConfigurationItems)
				{
					configItem.Input.SetDataLoadingExceptionCallback(delegate(AddDataInput input)
					{
						this.ApplicationThread.InvokeAsynchronously(new ApplicationInvocation(delegate
						{
							Exception ex;
							if (input.TryGetDataLoadingException(out ex))
							{
								// Sends one item's error bundle, built the same way as the
								// dataLoadingException entry in GetState, without rebuilding the
								// whole state.
								this.Update(Localization.FormatInvariant("Elteno.Application.AddDataSummaryContent.onDataLoadingException('{0}', '{1}', {2});", new object[]
								{
									this.Id,
									input.Id,
									JsonSerializer.Serialize(GetDataLoadingExceptionBundle(ex, input))
								}));
							}
						}));
					});
				}
			}
		}

		/// <summary>
		/// Dispatches on the ordinal method name. Nearly every branch mutates summary and then
		/// calls Update, marking the item that changed so the page can fade or expand it.
		/// </summary>
		protected override void InvokeModifyImpl(string method, string args)
		{
			// An empty or null args string gives an empty bundle. Lookups then fall back to their
			// defaults, so GetInt("confIndex", 0) yields 0.
			Json.JsonBundle bundle = string.IsNullOrEmpty(args) ? new Json.JsonBundle() : Json.JsonBundle.Deserialize(args);
			if (StringExtensions.EqualsOrdinal("Initialize", method))
			{
				// Passing -1/-1 matches no configuration, so this sends a plain full refresh with
				// nothing marked.
				this.Update(-1, -1, false, false);
				return;
			}
			// With validation issues, the page receives the results plus an unmarked state instead
			// of finishing. It can then answer with "ValidatedOK", which finishes without running
			// Validate again.
			if (StringExtensions.EqualsOrdinal("OK", method))
			{
				AddDataValidation validationResult = this.summary.Validate();
				if (validationResult.HasIssues())
				{
					this.Update("Elteno.Application.AddDataSummaryContent.performValidation('{0}',{1},{2},{3});", new object[]
					{
						this.Id,
						JsonSerializer.Serialize(validationResult.ToJson()),
						JsonSerializer.Serialize(this.CanGoBack),
						JsonSerializer.Serialize(this.GetState(new Dictionary<int, int>(), false, false, this.summary.DataManager))
					});
					return;
				}
				this.Finish();
				return;
			}
			else
			{
				if (StringExtensions.EqualsOrdinal("ValidatedOK", method))
				{
					this.Finish();
					return;
				}
				if (StringExtensions.EqualsOrdinal("Back", method))
				{
					EventHandler back = this.Back;
					if (back != null)
					{
						back(this, EventArgs.Empty);
					}
					return;
				}
				if (StringExtensions.EqualsOrdinal("Cancel", method))
				{
					this.Cancel();
					return;
				}
				int configurationIndex;
				int itemIndex;
				// GetEnum parses the "importMode" string by name into the enum. The changed item
				// is then expanded but not faded.
				if (StringExtensions.EqualsOrdinal("changeImportMode", method))
				{
					GetAddDataIndices(bundle, out configurationIndex, out itemIndex);
					AddDataInput.ImportMode mode = AddDataSummaryWebView.GetEnum<AddDataInput.ImportMode>(bundle, "importMode");
					this.summary.ChangeImportMode(configurationIndex, itemIndex, mode);
					this.Update(configurationIndex, itemIndex, false, true);
					return;
				}
				int startConfigurationIndex;
				int startItemIndex;
				bool usedButton;
				int outputConfigurationIndex;
				int inputIndex;
				// When "targetConfIndex" is present, the item is moved into that other output.
				// When it is absent, the item's action is switched in place. If neither attempt
				// succeeds, the start item is refreshed with expand only.
				if (StringExtensions.EqualsOrdinal("changeToAddRows", method))
				{
					GetAddDataIndices(bundle, out startConfigurationIndex, out startItemIndex);
					usedButton = false;
					if (bundle.TryGet("targetConfIndex", out outputConfigurationIndex))
					{
						int newStartConfigurationIndex = 0;
						if (this.summary.TryChangeActionToAddRowsToOtherOutput(startConfigurationIndex, startItemIndex, outputConfigurationIndex, out newStartConfigurationIndex))
						{
							usedButton = true;
							// After a move the item sits last in its new configuration. For
							// example, a target holding 3 items after the move gets item 2 faded
							// and expanded.
							this.Update(newStartConfigurationIndex, this.summary.OutputConfigurations[newStartConfigurationIndex].ConfigurationItems.Count - 1, true, true);
						}
					}
					else if (this.summary.TrySwitchActionToAddRows(startConfigurationIndex, startItemIndex))
					{
						usedButton = true;
						this.Update(startConfigurationIndex, startItemIndex, false, true);
					}
					if (!usedButton)
					{
						this.Update(startConfigurationIndex, startItemIndex, false, true);
						return;
					}
					return;
				}
				else if (StringExtensions.EqualsOrdinal("changeToAddColumns", method))
				{
					GetAddDataIndices(bundle, out startConfigurationIndex, out startItemIndex);
					usedButton = false;
					if (bundle.TryGet("targetConfIndex", out inputIndex))
					{
						int newStartConfigurationIndex2 = 0;
						if (this.summary.TryChangeActionToAddColumnsToOtherOutput(startConfigurationIndex, startItemIndex, inputIndex, out newStartConfigurationIndex2))
						{
							usedButton = true;
							this.Update(newStartConfigurationIndex2, this.summary.OutputConfigurations[newStartConfigurationIndex2].ConfigurationItems.Count - 1, true, true);
						}
					}
					else if (this.summary.TrySwitchActionToAddColumns(startConfigurationIndex, startItemIndex))
					{
						usedButton = true;
						this.Update(startConfigurationIndex, startItemIndex, false, true);
					}
					if (!usedButton)
					{
						this.Update(startConfigurationIndex, startItemIndex, false, true);
						return;
					}
					return;
				}
				else if (StringExtensions.EqualsOrdinal("changeToReplaceTable", method))
				{
					GetAddDataIndices(bundle, out startConfigurationIndex, out startItemIndex);
					usedButton = false;
					if (bundle.TryGet("targetConfIndex", out outputConfigurationIndex))
					{
						int newConfigurationIndex = 0;
						if (this.summary.TryChangeActionToReplaceTableOfOtherOutput(startConfigurationIndex, startItemIndex, outputConfigurationIndex, out newConfigurationIndex))
						{
							usedButton = true;
							this.Update(newConfigurationIndex, 0, true, true);
						}
					}
					else if (this.summary.TrySwitchActionToReplaceTable(startConfigurationIndex, startItemIndex))
					{
						usedButton = true;
						this.Update(startConfigurationIndex, startItemIndex, false, true);
					}
					if (!usedButton)
					{
						this.Update(startConfigurationIndex, startItemIndex, false, true);
						return;
					}
					return;
				}
				else
				{
					// Creating a new table yields a new configuration whose item 0 is faded and
					// expanded. On failure only the original item is expanded.
					if (StringExtensions.EqualsOrdinal("changeToNewTable", method))
					{
						GetAddDataIndices(bundle, out startConfigurationIndex, out startItemIndex);
						int newConfigurationIndex2 = 0;
						if (this.summary.TryChangeActionToNewTable(startConfigurationIndex, startItemIndex, out newConfigurationIndex2))
						{
							this.Update(newConfigurationIndex2, 0, true, true);
							return;
						}
						this.Update(startConfigurationIndex, startItemIndex, false, true);
						return;
					}
					else
					{
						// The table is looked up by the name the page sent. A missing
						// "inputToAdaptSelectionsFrom" becomes -1.
						if (StringExtensions.EqualsOrdinal("changeToCalculatedColumns", method))
						{
							GetAddDataIndices(bundle, out startConfigurationIndex, out startItemIndex);
							string dataTableName = bundle.GetString("dataTableName", null);
							DataTable table = this.summary.DataManager.Tables[dataTableName];
							int inputToAdaptSelectionsFrom;
							if (!bundle.TryGet("inputToAdaptSelectionsFrom", out inputToAdaptSelectionsFrom))
							{
								inputToAdaptSelectionsFrom = -1;
							}
							// Read before TryChangeActionToCalculatedColumns, because that call
							// replaces the item's action. Fade is suppressed only when the item
							// already added columns.
							bool clearFirstRow = this.summary.OutputConfigurations[startConfigurationIndex].ConfigurationItems[startItemIndex].OutputAction.AddDataOutputType == AddDataOutputType.Columns;
							int newConfigurationIndex3 = 0;
							if (this.summary.TryChangeActionToCalculatedColumns(startConfigurationIndex, startItemIndex, table, inputToAdaptSelectionsFrom, out newConfigurationIndex3))
							{
								this.Update(newConfigurationIndex3, 0, !clearFirstRow, true);
								return;
							}
							this.Update(startConfigurationIndex, startItemIndex, false, true);
							return;
						}
						else if (StringExtensions.EqualsOrdinal("changeToDocumentProperty", method))
						{
							GetAddDataIndices(bundle, out startConfigurationIndex, out startItemIndex);
							string suggestedPropertyName = bundle.GetString("propertyName", null);
							suggestedPropertyName = this.GetSuggestedPropertyName(startConfigurationIndex, startItemIndex, DataPropertyClass.Document, suggestedPropertyName);
							bool clearSelectionsOfPropertyFirstRow = this.summary.OutputConfigurations[startConfigurationIndex].ConfigurationItems[startItemIndex].OutputAction.AddDataOutputType != AddDataOutputType.DocumentProperty;
							int newConfigurationIndex4 = 0;
							if (this.summary.TryChangeActionToDocumentProperty(startConfigurationIndex, startItemIndex, suggestedPropertyName, out newConfigurationIndex4))
							{
								this.Update(newConfigurationIndex4, 0, clearSelectionsOfPropertyFirstRow, true);
								return;
							}
							this.Update(startConfigurationIndex, startItemIndex, false, true);
							return;
						}
						else if (StringExtensions.EqualsOrdinal("changeToDataTableProperty", method))
						{
							GetAddDataIndices(bundle, out startConfigurationIndex, out startItemIndex);
							string tableName = bundle.GetString("dataTableName", null);
							DataTable dataTable = this.summary.DataManager.Tables[tableName];
							string suggestedPropertyName2 = bundle.GetString("propertyName", null);
							suggestedPropertyName2 = this.GetSuggestedPropertyName(startConfigurationIndex, startItemIndex, DataPropertyClass.Table, suggestedPropertyName2);
							bool clearSelectionsOfPropertyFirstRow2 = this.summary.OutputConfigurations[startConfigurationIndex].ConfigurationItems[startItemIndex].OutputAction.AddDataOutputType != AddDataOutputType.DataTableProperty;
							int newConfigurationIndex5 = 0;
							if (this.summary.TryChangeActionToDataTableProperty(startConfigurationIndex, startItemIndex, suggestedPropertyName2, dataTable, out newConfigurationIndex5))
							{
								this.Update(newConfigurationIndex5, 0, clearSelectionsOfPropertyFirstRow2, true);
								return;
							}
							this.Update(startConfigurationIndex, startItemIndex, false, true);
							return;
						}
						else if (StringExtensions.EqualsOrdinal("changeToDataColumnProperty", method))
						{
							GetAddDataIndices(bundle, out startConfigurationIndex, out startItemIndex);
							string tableName2 = bundle.GetString("dataTableName", null);
							DataTable dataTable2 = this.summary.DataManager.Tables[tableName2];
							int columnIndex = bundle.GetInt("dataColumnIndex", 0);
							DataColumn dataColumn = dataTable2.Columns[columnIndex];
							string suggestedPropertyName3 = bundle.GetString("propertyName", null);
							suggestedPropertyName3 = this.GetSuggestedPropertyName(startConfigurationIndex, startItemIndex, DataPropertyClass.Column, suggestedPropertyName3);
							bool clearSelectionsOfPropertyFirstRow3 = this.summary.OutputConfigurations[startConfigurationIndex].ConfigurationItems[startItemIndex].OutputAction.AddDataOutputType != AddDataOutputType.DataColumnProperty;
							int newConfigurationIndex6 = 0;
							if (this.summary.TryChangeActionToDataColumnProperty(startConfigurationIndex, startItemIndex, suggestedPropertyName3, dataColumn, out newConfigurationIndex6))
							{
								this.Update(newConfigurationIndex6, 0, clearSelectionsOfPropertyFirstRow3, true);
								return;
							}
							this.Update(startConfigurationIndex, startItemIndex, false, true);
							return;
						}
						else
						{
							// Each configuration index returned in movedItems is mapped to item 0,
							// so the first item of every moved configuration fades. The indices
							// must be distinct, since ToDictionary throws on a repeated key.
							if (StringExtensions.EqualsOrdinal("removeRecommendation", method))
							{
								int confIndex = bundle.GetInt("confIndex", 0);
								List<int> movedItems;
								if (this.summary.TryRemoveRecommendation(confIndex, out movedItems))
								{
									Dictionary<int, int> movedItems2 = movedItems.ToDictionary((int newConfIndex) => newConfIndex, (int _) => 0);
									this.Update(movedItems2, true, false);
									return;
								}
								this.Update(confIndex, 0, false, false);
								return;
							}
							else
							{
								// On failure, item 0 of configuration 0 is refreshed with no
								// effects.
								if (StringExtensions.EqualsOrdinal("removeAllRecommendations", method))
								{
									List<int> movedInputs;
									if (this.summary.TryRemoveAllRecommendations(out movedInputs))
									{
										Dictionary<int, int> movedInputs2 = movedInputs.ToDictionary((int newConfIndex) => newConfIndex, (int _) => 0);
										this.Update(movedInputs2, true, false);
										return;
									}
									this.Update(0, 0, false, false);
									return;
								}
								else
								{
									int outputConfigurationIndex2;
									int inputIndex2;
									// Exclude and include share TryExcludeOrInclude, and the
									// boolean selects the direction. A successful exclude fades
									// the resulting configuration's item 0. A successful include
									// also expands it.
									if (StringExtensions.EqualsOrdinal("exclude", method))
									{
										GetAddDataIndices(bundle, out outputConfigurationIndex2, out inputIndex2);
										int newConfigurationIndex7 = 0;
										if (this.summary.TryExcludeOrInclude(outputConfigurationIndex2, inputIndex2, true, out newConfigurationIndex7))
										{
											this.Update(newConfigurationIndex7, 0, true, false);
											return;
										}
										this.Update(outputConfigurationIndex2, inputIndex2, false, true);
										return;
									}
									else if (StringExtensions.EqualsOrdinal("include", method))
									{
										GetAddDataIndices(bundle, out outputConfigurationIndex2, out inputIndex2);
										int newConfigurationIndex8 = 0;
										if (this.summary.TryExcludeOrInclude(outputConfigurationIndex2, inputIndex2, false, out newConfigurationIndex8))
										{
											this.Update(newConfigurationIndex8, 0, true, true);
											return;
										}
										this.Update(outputConfigurationIndex2, inputIndex2, false, false);
										return;
									}
									else if (StringExtensions.EqualsOrdinal("editAction", method))
									{
										GetAddDataIndices(bundle, out outputConfigurationIndex, out inputIndex);
										this.summary.EditAction(outputConfigurationIndex, inputIndex, delegate()
										{
											this.Update(outputConfigurationIndex, inputIndex, false, true);
										});
										return;
									}
									else if (StringExtensions.EqualsOrdinal("editOnDemand", method))
									{
										int outputConfigurationIndex3;
										int inputIndex3;
										GetAddDataIndices(bundle, out outputConfigurationIndex3, out inputIndex3);
										this.summary.EditOnDemandSettings(outputConfigurationIndex3, inputIndex3);
										this.Update(outputConfigurationIndex3, inputIndex3, false, true);
										return;
									}
									else if (StringExtensions.EqualsOrdinal("editTransformations", method))
									{
										int outputConfigurationIndex4;
										int inputIndex4;
										GetAddDataIndices(bundle, out outputConfigurationIndex4, out inputIndex4);
										this.summary.EditTransformations(outputConfigurationIndex4, inputIndex4);
										this.Update(outputConfigurationIndex4, inputIndex4, false, true);
										return;
									}
									else if (StringExtensions.EqualsOrdinal("renameNewTable", method))
									{
										int confIndex2 = bundle.GetInt("confIndex", 0);
										string newTableName = bundle.GetString("newTableName", null);
										this.summary.RenameTable(confIndex2, newTableName);
										this.Update(confIndex2, 0, false, false);
										return;
									}
									else if (StringExtensions.EqualsOrdinal("restartDataLoading", method))
									{
										int outputConfigurationIndex5;
										int inputIndex5;
										GetAddDataIndices(bundle, out outputConfigurationIndex5, out inputIndex5);
										this.summary.RestartDataLoading(outputConfigurationIndex5, inputIndex5);
										this.Update(outputConfigurationIndex5, inputIndex5, false, true);
										return;
									}
									else if (StringExtensions.EqualsOrdinal("showErrorDetails", method))
									{
										int outputConfigurationIndex6;
										int inputIndex6;
										GetAddDataIndices(bundle, out outputConfigurationIndex6, out inputIndex6);
										Exception exception;
										if (this.summary.OutputConfigurations[outputConfigurationIndex6].ConfigurationItems[inputIndex6].Input.TryGetDataLoadingException(out exception))
										{
											this.summary.AddDataEngine.Context.AddDataController.HandleAddDataException(exception, Resources.AddData_ErrorDialogTitle, null, false);
										}
										this.Update(outputConfigurationIndex6, inputIndex6, false, true);
										return;
									}
									else if (StringExtensions.EqualsOrdinal("debugDataSource", method) || StringExtensions.EqualsOrdinal("debugDataSourceMany", method))
									{
										if (!FeatureToggles.AsyncDataLoadDebugging)
										{
											throw new InvalidOperationException("Async data load debugging not enabled");
										}
										LicensedDataSourceRegistry dataSourceRegistry = ((DocumentNode)this.summary.DataManager).Context.GetService<LicensedDataSourceRegistry>();
										PromptService promptService = ((DocumentNode)this.summary.DataManager).Context.GetService<PromptService>();
										IPromptUserService promptUserService = ((DocumentNode)this.summary.DataManager).Context.GetService<IPromptUserService>();
										IDocumentManager documentManager = ((DocumentNode)this.summary.DataManager).Context.GetService<IDocumentManager>();
										// Each registered factory whose type name matches the
										// fixed debug name yields one new table output, or 31
										// outputs with the "Many" variant.
										foreach (DataSourceFactory sourceFactory in from factory in dataSourceRegistry.DataSources
										where factory.TypeId.Name == "Prototypes.DebugDataSource"
										select factory)
										{
											DataLoadSettings loadSettings = new DataLoadSettings(false, false, false, documentManager, promptService, promptUserService, true, new HashSet<Guid>(), true);
											DataSource dataSource = sourceFactory.Create();
											using (DataSourceConnection connection = dataSource.ConnectWithoutPrompting(this.summary.DataManager, DataSourcePromptMode.None, false, loadSettings))
											{
												// Any stops at the first prompt not answered Ok, and
												// that returns from the whole command. Remaining
												// factories are skipped, and outputs already added
												// by earlier factories stay.
												if (connection.GetPromptModels().Any((object promptModel) => promptService.Prompt(promptModel) != PromptResult.Ok))
												{
													return;
												}
												// The output is added inside
												// ExecuteWithRollbackOnException. The name generator
												// checks the pending mutable collection as well as
												// the DataManager, so names stay unique within one
												// batch.
												this.summary.ExecuteWithRollbackOnException(false, string.Empty, string.Empty, delegate(MutableAddDataOutputConfigurationCollection mutable)
												{
													MutableNewTableOutputConfiguration newOutput = MutableNewTableOutputConfiguration.Create(DataSourceInput.CreateFromDataSource(this.summary.DataManager, connection.DataSource, "Debug data source", ((DocumentNode)this.summary.DataManager).Context.GetService<CxxSession>(), ((DocumentNode)this.summary.DataManager).Context.GetService<GlobalMethodRegistry>()), this.summary.DataManager, (string suggested) => AddDataSummary.MakeUniqueTableName(this.summary.DataManager, mutable, suggested), false);
													mutable.Add(newOutput);
												});
												this.UpdateLoadingExceptionCallback();
												// The new output was appended, so it is the last
												// configuration. Its item 0 is refreshed without
												// effects.
												this.Update(this.summary.OutputConfigurations.Count - 1, 0, false, false);
												if (StringExtensions.EqualsOrdinal("debugDataSourceMany", method))
												{
													// Adds 30 further outputs from the same connection,
													// refreshing the page after each one. The connection
													// is disposed only after the loop ends.
													for (int i = 0; i < 30; i++)
													{
														this.summary.ExecuteWithRollbackOnException(false, string.Empty, string.Empty, delegate(MutableAddDataOutputConfigurationCollection mutable)
														{
															MutableNewTableOutputConfiguration newOutput = MutableNewTableOutputConfiguration.Create(DataSourceInput.CreateFromDataSource(this.summary.DataManager, connection.DataSource, "Debug data source", ((DocumentNode)this.summary.DataManager).Context.GetService<CxxSession>(), ((DocumentNode)this.summary.DataManager).Context.GetService<GlobalMethodRegistry>()), this.summary.DataManager, (string suggested) => AddDataSummary.MakeUniqueTableName(this.summary.DataManager, mutable, suggested), false);
															mutable.Add(newOutput);
														});
														this.UpdateLoadingExceptionCallback();
														this.Update(this.summary.OutputConfigurations.Count - 1, 0, false, false);
													}
												}
											}
										}
									}
									return;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// A non-blank name from the page is kept as given. If a property of that class already has
		/// the name, that property's stored Name is returned so the output targets the existing
		/// property. A blank name is replaced by one generated from the input's own suggestion.
		/// </summary>
		private string GetSuggestedPropertyName(int confIndex, int inputIndex, DataPropertyClass propertyClass, string initialSuggestedPropertyName)
		{
			if (!string.IsNullOrWhiteSpace(initialSuggestedPropertyName))
			{
				DataProperty duplicateProperty;
				if (this.summary.DataManager.Properties.TryGetProperty(propertyClass, initialSuggestedPropertyName, out duplicateProperty))
				{
					return duplicateProperty.Name;
				}
				return initialSuggestedPropertyName;
			}
			else
			{
				string suggestedName;
				if (!this.summary.OutputConfigurations[confIndex].ConfigurationItems[inputIndex].Input.TryGetSuggestedPropertyName(out suggestedName))
				{
					// Reached only when no name came from the page and the input offers no
					// suggestion of its own.
					throw new InvalidOperationException("Unexpected switch to property on input that does not support it");
				}
				// Taken names are compared ignoring case. They include existing properties of the
				// class and names already claimed by any pending output action, including the item
				// being changed.
				HashSet<string> existingProperties = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				foreach (DataProperty property in this.summary.DataManager.Properties.GetProperties(propertyClass))
				{
					existingProperties.Add(property.Name);
				}
				string existingName = null;
				foreach (AddDataOutputConfiguration configuration in this.summary.OutputConfigurations)
				{
					foreach (AddDataOutputConfiguration.ConfigurationItem item in configuration.ConfigurationItems)
					{
						if (item.OutputAction.TryGetPropertyName(propertyClass, out existingName))
						{
							existingProperties.Add(existingName);
						}
					}
				}
				return new UniqueNameGenerator(existingProperties, null).CreateUniqueValidCustomPropertyName(suggestedName, propertyClass);
			}
		}

		/// <summary>
		/// Enum.Parse here is case-sensitive and throws for a name not defined in TEnum. It also
		/// accepts numeric strings.
		/// </summary>
		private static TEnum GetEnum<TEnum>(Json.JsonBundle bundle, string key) where TEnum : struct
		{
			string stringValue = bundle.GetString(key, null);
			return (TEnum)Enum.Parse(typeof(TEnum), stringValue);
		}

		/// <summary>
		/// Reads the configuration index from "confIndex" and the item index from "index". A
		/// missing key gives 0.
		/// </summary>
		private static void GetAddDataIndices(Json.JsonBundle bundle, out int outputConfigurationIndex, out int inputIndex)
		{
			outputConfigurationIndex = bundle.GetInt("confIndex", 0);
			inputIndex = bundle.GetInt("index", 0);
		}

		/// <summary>
		/// Wraps one changed position in a map. For example, Update(2, 1, true) fades only item 1
		/// of configuration 2.
		/// </summary>
		private void Update(int changedConfigurationIndex, int changedInputIndex, bool fade = false, bool expand = false)
		{
			Dictionary<int, int> changedConfigurations = new Dictionary<int, int>
			{
				{
					changedConfigurationIndex,
					changedInputIndex
				}
			};
			this.Update(changedConfigurations, fade, expand);
		}

		/// <summary>
		/// Keys are configuration indices and values are item indices, so at most one item per
		/// configuration can be marked. Nothing is sent after disposal, because the summary is
		/// disposed together with the view.
		/// </summary>
		private void Update(Dictionary<int, int> changedConfigurations, bool fade, bool expand)
		{
			if (this.Disposed)
			{
				return;
			}
			this.Update("Elteno.Application.AddDataSummaryContent.update('{0}', {1});", new object[]
			{
				this.Id,
				JsonSerializer.Serialize(this.GetState(changedConfigurations, fade, expand, this.summary.DataManager))
			});
		}

		/// <summary>
		/// If summary.Finish fails, the whole view is shown again from the initial state. The page
		/// is not told about a change in place.
		/// </summary>
		private void Finish()
		{
			if (this.summary.Finish())
			{
				EventHandler succeeded = this.Succeeded;
				if (succeeded != null)
				{
					succeeded(this, EventArgs.Empty);
				}
				return;
			}
			this.Update(Localization.FormatInvariant("Elteno.Application.AddDataSummaryContent.show({0},{1},{2});", new object[]
			{
				JsonSerializer.Serialize(this.Id),
				JsonSerializer.Serialize(this.CanGoBack),
				JsonSerializer.Serialize(this.GetInitialState(this.summary.DataManager))
			}));
		}

		/// <summary>
		/// Serves read-only queries from snapshotDataManager. An unrecognised method returns null.
		/// </summary>
		protected override IReadResult InvokeReadImpl(string method, string args, DataManager snapshotDataManager, WebView<DataManager>.ReadContext readContext)
		{
			switch (method)
			{
				// Returns the inclusive slice from low to high of the columns, filtered by the
				// search expression when one is given. Each entry carries its position in the
				// unfiltered column list. For example, if the search matches the table's columns 3
				// and 7, then low=0 and high=1 return indices 3 and 7. An index beyond the
				// filtered list throws.
				case "getDataColumns":
				{
					Json.JsonBundle bundle = Json.JsonBundle.Deserialize(args);
					string dataTableName = bundle.GetString("dataTableName", null);
					int low = bundle.GetInt("low", 0);
					int high = bundle.GetInt("high", 0);
					string searchExpression = bundle.GetString("searchExpression", null);
					DataTable table = snapshotDataManager.Tables[dataTableName];
					List<DataColumn> columns = table.Columns.ToList<DataColumn>();
					if (!string.IsNullOrEmpty(searchExpression))
					{
						columns = SearchableCollection.FindAll<DataColumn>(searchExpression, table.Columns).ToList<DataColumn>();
					}
					List<Json.JsonBundle> ret = new List<Json.JsonBundle>();
					for (int i = low; i <= high; i++)
					{
						DataColumn col = columns[i];
						ret.Add(new Json.JsonBundle
						{
							{
								"name",
								col.Name
							},
							{
								"index",
								table.Columns.IndexOf(col)
							}
						});
					}
					return ret.AsReadResult();
				}
				// Uses the same filtering as getDataColumns, so the page can learn how far it may
				// page.
				case "getDataColumnCount":
				{
					Json.JsonBundle bundle2 = Json.JsonBundle.Deserialize(args);
					string dataTableName2 = bundle2.GetString("dataTableName", null);
					string searchExpression2 = bundle2.GetString("searchExpression", null);
					DataTable dataTable = snapshotDataManager.Tables[dataTableName2];
					int count = dataTable.Columns.Count;
					if (!string.IsNullOrEmpty(searchExpression2))
					{
						count = SearchableCollection.FindAll<DataColumn>(searchExpression2, dataTable.Columns).Count<DataColumn>();
					}
					return count.AsReadResult();
				}
				// An empty message means the name is valid. Name-format errors are checked first
				// and duplicate names second.
				case "validatePropertyName":
				{
					Json.JsonBundle bundle3 = Json.JsonBundle.Deserialize(args);
					string propertyName = bundle3.GetString("propertyName", null);
					AddDataOutputType propertyType = bundle3.GetEnumValue("propertyType", AddDataOutputType.Table);
					string message = string.Empty;
					try
					{
						NameString.ValidateCustomPropertyName(propertyName);
					}
					catch (NameArgumentException exception)
					{
						message = ExceptionHelper.GetuserMessageOrDefault(exception, Resources.SummaryView_PropertyNameNotValid);
					}
					if (string.IsNullOrEmpty(message))
					{
						DataPropertyClass propertyClass;
						// Only the three property output types map to a property class. Any other
						// type throws, including the Table value passed to GetEnumValue as its
						// default.
						switch (propertyType)
						{
						case AddDataOutputType.DocumentProperty:
							propertyClass = DataPropertyClass.Document;
							break;
						case AddDataOutputType.DataTableProperty:
							propertyClass = DataPropertyClass.Table;
							break;
						case AddDataOutputType.DataColumnProperty:
							propertyClass = DataPropertyClass.Column;
							break;
						default:
							throw new EnumNotImplementedException<AddDataOutputType>(propertyType, "ValidatePropertyName");
						}
						if (snapshotDataManager.Properties.ContainsProperty(propertyClass, propertyName))
						{
							message = Resources.SummaryView_PropertyNameAlreadyExists;
						}
					}
					return message.AsReadResult();
				}
				default:
					return null;
			}
		}

		/// <summary>
		/// Disposes the summary only when called from Dispose, not from a finalizer, and then
		/// defers to the base class.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.summary.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Single-position form of GetState, used by the initial state.
		/// </summary>
		private Json.JsonBundle GetState(int changedConfigurationIndex, int changedItemIndex, bool fade, bool expand, DataManager dataManager)
		{
			Dictionary<int, int> changedConfigurations = new Dictionary<int, int>
			{
				{
					changedConfigurationIndex,
					changedItemIndex
				}
			};
			return this.GetState(changedConfigurations, fade, expand, dataManager);
		}

		/// <summary>
		/// Lists only properties that are both user-visible and user-editable and have a data type.
		/// The page receives each one's name, data type text and trimmed description.
		/// </summary>
		private static List<Json.JsonBundle> GetExistingProperties(DataManager dataManager, DataPropertyClass propertyClass)
		{
			List<Json.JsonBundle> existingProperties = new List<Json.JsonBundle>();
			foreach (DataProperty existingProperty in from p in dataManager.Properties.GetProperties(propertyClass)
			where p.IsUserVisible && p.IsUserEditable
			select p)
			{
				if (existingProperty.DataType != null)
				{
					existingProperties.Add(new Json.JsonBundle
					{
						{
							"name",
							existingProperty.Name
						},
						{
							"dataType",
							existingProperty.DataType.ToString()
						},
						{
							"description",
							existingProperty.Description.Trim()
						}
					});
				}
			}
			return existingProperties;
		}

		/// <summary>
		/// Rebuilds the full page state from summary and the given DataManager. Configurations with
		/// ShowInUI false are skipped. The others go to the excluded or included list, and each
		/// entry keeps its real position in "index", which the page echoes back as "confIndex".
		/// </summary>
		private Json.JsonBundle GetState(Dictionary<int, int> changedConfigurations, bool fade, bool expand, DataManager dataManager)
		{
			Json.JsonBundle jsonBundle = new Json.JsonBundle();
			List<Json.JsonBundle> outputConfigurations = new List<Json.JsonBundle>();
			jsonBundle["allowDebug"] = FeatureToggles.AsyncDataLoadDebugging;
			jsonBundle["outputConfigurations"] = outputConfigurations;
			List<Json.JsonBundle> excludedConfigurations = new List<Json.JsonBundle>();
			jsonBundle["excludedConfigurations"] = excludedConfigurations;
			// Items can always be excluded for a floating table. For AddData they can be excluded
			// only when more than one item exists across all configurations, so at least one item
			// always remains.
			jsonBundle["canExcludeItems"] = (this.summary.DataDestination == DataDestination.FloatingTable || (this.summary.DataDestination == DataDestination.AddData && this.summary.OutputConfigurations.Sum((AddDataOutputConfiguration c) => c.ConfigurationItems.Count) > 1));
			jsonBundle["allowAllExcluded"] = (this.summary.DataDestination == DataDestination.FloatingTable);
			jsonBundle["isReplace"] = (this.summary.DataDestination == DataDestination.ReplaceTable || this.summary.DataDestination == DataDestination.ReplaceSelectedTable);
			// True only for AddData with exactly one configuration that creates a new table and
			// holds one item. In that case every item's canChangeAction becomes false.
			bool canChangeActionType = this.summary.DataDestination == DataDestination.AddData && this.summary.OutputConfigurations.Count == 1 && this.summary.OutputConfigurations[0].CreatesNewTable && this.summary.OutputConfigurations[0].ConfigurationItems.Count == 1;
			// Flags a summary that would leave the document with no tables. This happens when none
			// exist and no included configuration creates one.
			if (dataManager.Tables.Count == 0 && !(from o in this.summary.OutputConfigurations.Where((AddDataOutputConfiguration o) => !o.IsExcluded)
			where o.CreatesNewTable
			select o).Any<AddDataOutputConfiguration>())
			{
				jsonBundle["missingTableOutput"] = true;
			}
			List<Json.JsonBundle> availableDataTables = new List<Json.JsonBundle>();
			jsonBundle["availableDataTablesForDataFunctions"] = availableDataTables;
			// Only non-external tables are offered as data-function inputs.
			foreach (DataTable table in from t in dataManager.Tables
			where !t.IsExternal
			select t)
			{
				availableDataTables.Add(new Json.JsonBundle
				{
					{
						"name",
						table.Name
					},
					{
						"columnCount",
						table.Columns.Count
					}
				});
			}
			jsonBundle["existingDocumentProperties"] = AddDataSummaryWebView.GetExistingProperties(dataManager, DataPropertyClass.Document);
			jsonBundle["existingDataTableProperties"] = AddDataSummaryWebView.GetExistingProperties(dataManager, DataPropertyClass.Table);
			jsonBundle["existingDataColumnProperties"] = AddDataSummaryWebView.GetExistingProperties(dataManager, DataPropertyClass.Column);
			string onDemandWarning = null;
			string infoMessage = null;
			for (int confIndex = 0; confIndex < this.summary.OutputConfigurations.Count; confIndex++)
			{
				AddDataOutputConfiguration configuration = this.summary.OutputConfigurations[confIndex];
				if (configuration.ShowInUI)
				{
					Json.JsonBundle box = new Json.JsonBundle();
					if (configuration.IsExcluded)
					{
						excludedConfigurations.Add(box);
					}
					else
					{
						outputConfigurations.Add(box);
					}
					box["index"] = confIndex;
					box["configurationName"] = configuration.ConfigurationName;
					List<Json.JsonBundle> configurationItems = new List<Json.JsonBundle>();
					box["configurationItems"] = configurationItems;
					box["isNewTable"] = configuration.CreatesNewTable;
					box["isRecommended"] = configuration.IsRecommended;
					bool replaces = false;
					ImmutableList<AddDataOutputConfiguration.ConfigurationItem> items = configuration.ConfigurationItems;
					bool outputHasAddedRowsOrColumns = configuration.HasAddedRowsOrColumns();
					for (int itemIndex = 0; itemIndex < items.Count; itemIndex++)
					{
						AddDataOutputConfiguration.ConfigurationItem item = items[itemIndex];
						Json.JsonBundle input = new Json.JsonBundle();
						configurationItems.Add(input);
						Json.JsonBundle inputInfo = new Json.JsonBundle();
						input["input"] = inputInfo;
						input["index"] = itemIndex;
						int changeConfIndex;
						// An item is marked only when its configuration's entry in the map names
						// this exact item index. The fade and expand flags apply to that item
						// alone.
						bool isChangedRecommendation = changedConfigurations.TryGetValue(confIndex, out changeConfIndex) && changeConfIndex == itemIndex;
						input["shouldFade"] = (fade && isChangedRecommendation);
						input["shouldExpand"] = (expand && isChangedRecommendation);
						input["canChangeAction"] = ((this.summary.DataDestination == DataDestination.AddData || this.summary.DataDestination == DataDestination.FloatingTable) && item.Input.CanBeCombined && !canChangeActionType);
						input["availableActionTypes"] = item.Input.GetSortedAvailableOutputTypes();
						input["replaceTargetIndexes"] = this.summary.GetReplaceTargetIndexes(configuration, itemIndex, dataManager);
						input["addRowsColumnsTargetIndexes"] = this.summary.GetAddRowsColumnsTargetIndexes(configuration, itemIndex, dataManager);
						inputInfo["id"] = item.Input.Id;
						inputInfo["title"] = item.Input.DisplayName;
						inputInfo["importMode"] = item.Input.CurrentImportMode;
						if (item.Input.TryGetOnDemandWarning(out onDemandWarning))
						{
							inputInfo["warningMessage"] = onDemandWarning;
						}
						if (item.Input.TryGetInfoMessage(out infoMessage))
						{
							inputInfo["infoMessage"] = infoMessage;
						}
						Exception dataLoadingException;
						if (item.Input.TryGetDataLoadingException(out dataLoadingException))
						{
							inputInfo["hasDataLoadingException"] = true;
							inputInfo["dataLoadingException"] = AddDataSummaryWebView.GetDataLoadingExceptionBundle(dataLoadingException, item.Input);
						}
						List<Json.JsonBundle> availableImportModes = new List<Json.JsonBundle>();
						inputInfo["availableImportModes"] = availableImportModes;
						// Keeps only the modes the controller supports. InDb stays listed but
						// carries a reason when this configuration already adds rows or columns.
						foreach (AddDataInput.ImportMode importMode in item.Input.GetAvailableImportModes(this.summary.DataDestination))
						{
							if (!this.summary.AddDataEngine.Context.AddDataController.SupportedImportModes.Contains(importMode))
							{
								continue;
							}
							Json.JsonBundle availableImportMode = new Json.JsonBundle
							{
								{
									"mode",
									importMode
								}
							};
							if (importMode == AddDataInput.ImportMode.InDb && outputHasAddedRowsOrColumns)
							{
								availableImportMode["disabledReason"] = WebControlResources.SummaryView_ImportModeInDbDisabledDueToCombinedData;
							}
							availableImportModes.Add(availableImportMode);
						}
						bool supportsTransformations = item.Input.SupportsTransformations;
						List<Json.JsonBundle> transformations = new List<Json.JsonBundle>();
						inputInfo["transformations"] = transformations;
						// Transformations are listed only when both the input supports them and
						// the output action can carry them.
						if (!item.OutputAction.OutputCanHaveTransformations)
						{
							supportsTransformations = false;
						}
						inputInfo["supportsTransformations"] = supportsTransformations;
						if (supportsTransformations)
						{
							List<TransformationLoadingView> loadedTransformations = item.Input.GetLoadingView().GetTransformations();
							for (int i = 0; i < loadedTransformations.Count; i++)
							{
								DataTransformation transformation = loadedTransformations[i].Transformation;
								Json.JsonBundle transformState = new Json.JsonBundle();
								transformations.Add(transformState);
								// Numbered from 1 for display, as in "1. " followed by the
								// descriptive name.
								transformState["name"] = (1 + i).ToString() + ". " + transformation.DescriptiveName;
								AddDataSummaryWebView.AddIssuesToBundle(transformState, loadedTransformations[i].DataExecutionInfo);
							}
						}
						string descriptionAll = item.Input.Description;
						// The short description is the first non-blank line. For example,
						// "\r\nSales\nQ1 data" gives "Sales", and the full text is sent as well. A
						// single-line description equals its first line, so fullDescription is
						// null.
						string descriptionFirstLine = (descriptionAll == null) ? null : descriptionAll.Split(new char[]
						{
							'\r',
							'\n'
						}, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault((string s) => !string.IsNullOrWhiteSpace(s));
						inputInfo["shortDescription"] = descriptionFirstLine;
						inputInfo["fullDescription"] = ((descriptionAll != descriptionFirstLine) ? descriptionAll : null);
						Json.JsonBundle output = new Json.JsonBundle();
						input["action"] = output;
						output["isEditable"] = item.OutputAction.IsEditable;
						output["type"] = item.OutputAction.AddDataOutputType;
						output["configuration"] = item.OutputAction.GetActionConfiguration();
						// The configuration is flagged as replacing a table if any of its items
						// has a Replace action.
						if (item.OutputAction.AddDataOutputType == AddDataOutputType.Replace)
						{
							replaces = true;
						}
						AddDataSummaryWebView.AddIssuesToBundle(output, item.ConfigurationIssues);
					}
					box["replacesTable"] = replaces;
				}
			}
			return jsonBundle;
		}

		/// <summary>
		/// Sets the severity from the worst non-empty list and leaves the bundle untouched when all
		/// three lists are empty. The message joins errors, then warnings, then informations, one
		/// per line.
		/// </summary>
		private static void AddIssuesToBundle(Json.JsonBundle bundle, DataExecutionInfo executionInfo)
		{
			if (executionInfo.Errors.Count > 0)
			{
				bundle["issueSeverity"] = AddDataSummaryWebView.IssueSeverity.Error;
			}
			else if (executionInfo.Warnings.Count > 0)
			{
				bundle["issueSeverity"] = AddDataSummaryWebView.IssueSeverity.Warning;
			}
			else
			{
				if (executionInfo.Informations.Count <= 0)
				{
					return;
				}
				bundle["issueSeverity"] = AddDataSummaryWebView.IssueSeverity.Info;
			}
			string issueMessage = string.Join(Environment.NewLine, executionInfo.Errors.Concat(executionInfo.Warnings).Concat(executionInfo.Informations));
			// Long messages are cut to 2000 characters plus "...", so a 2500-character message
			// becomes 2003 characters.
			if (!string.IsNullOrEmpty(issueMessage) && issueMessage.Length > 2000)
			{
				issueMessage = issueMessage.Substring(0, 2000) + "...";
			}
			bundle["issueMessage"] = issueMessage;
		}

		/// <summary>
		/// The message comes from the standard add-data error prompt model, with a default fail
		/// text. A trust hash is included only when a data-function execution error attached to the
		/// exception is trust-related.
		/// </summary>
		private static Json.JsonBundle GetDataLoadingExceptionBundle(Exception exception, AddDataInput input)
		{
			Json.JsonBundle exceptionBundle = new Json.JsonBundle();
			exceptionBundle["message"] = AddDataExceptionHelper.CreateErrorPromptModel(exception, Resources.AddDataDefaultFailMessage, string.Empty).Message;
			bool isTrustRelated = false;
			DataFunctionExecutionError dataFunctionExecutionError;
			if (ExceptionHelper.TryGetContextualData<DataFunctionExecutionError>(exception, out dataFunctionExecutionError))
			{
				isTrustRelated = dataFunctionExecutionError.IsTrustRelatedError;
				if (isTrustRelated)
				{
					exceptionBundle["hashOfTrustable"] = input.GetHashOfTrustable();
				}
			}
			exceptionBundle["isTrustRelated"] = isTrustRelated;
			return exceptionBundle;
		}
	}
}
