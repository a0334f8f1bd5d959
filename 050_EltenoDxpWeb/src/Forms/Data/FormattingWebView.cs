/*
 * Drives a browser-side formatting dialog for a document node and turns the user's choices into a
 * data formatter. SetFormatter picks, from a fresh list of candidate settings objects, the one
 * that best matches a formatter, and that object becomes the state the dialog edits.
 * GetFormatterSettings turns that state into a JSON payload, which the client script receives
 * through show or update calls. Client commands come back through InvokeModifyCore, change or
 * replace the current settings, and trigger a full re-render. On OK the resulting formatter is
 * passed to the attached handler; the nested column view uses that handler to write the formatter
 * back to the column.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.FormattingControl;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.FormattingControl;
using Elteno.Dxp.Application.FormatterSettings;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Data
{
	[DoNotUseOutsideAssembly]
	internal class FormattingWebView<T> : FormattingSortOrderBaseWebView<T> where T : DocumentNode
	{
		/// <summary>
		/// Candidate settings objects that the builder chooses currentSettings from;
		/// ResetAllSettings refills this list before each choice.
		/// </summary>
		private readonly List<IFormatterSettings> allSettings;
		private readonly bool includeFormatterTypes;
		/// <summary>
		/// The one settings object the dialog edits; every command changes or replaces it, and
		/// Formatter is built from it.
		/// </summary>
		private IFormatterSettings currentSettings;
		private DataType dataType;
		/// <summary>
		/// Set by OK or Cancel; once set, GetInitializationScriptCore emits no script.
		/// </summary>
		private bool isClosed;
		/// <summary>
		/// Stays false only for the node-only constructor, so the initialization script sends a
		/// placeholder instead of reading currentSettings, which that constructor never assigns.
		/// </summary>
		private bool hasFormatter;
		/// <summary>
		/// Read once at construction; SetSnf resolves scheme names against Standard followed by
		/// these.
		/// </summary>
		private readonly ImmutableList<ShortFormattingSymbolScheme> shortFormattingSymbolSchemePreferences;
		/// <summary>
		/// Null means the payload's formatter list is not filtered.
		/// </summary>
		private readonly List<FormatterKey> supportedFormatterTypes;

		/// <summary>
		/// Passes no close callback and never calls SetFormatter, so currentSettings stays
		/// unassigned.
		/// </summary>
		private FormattingWebView(T node)
			: base(node, null)
		{
			this.shortFormattingSymbolSchemePreferences = new ImmutableList<ShortFormattingSymbolScheme>(FormattingPreferenceHelper.GetPreferenceSchemes());
			this.allSettings = new List<IFormatterSettings>();
			this.ResetAllSettings();
		}

		/// <summary>
		/// The handler is attached before SetFormatter chooses the settings, and the initial
		/// formatter type is applied last because SetFormatterType converts whichever settings
		/// SetFormatter chose.
		/// </summary>
		private FormattingWebView(T node, EventHandler action, DataFormatterBase formatter, FormattingTypes formattingType, DataType dataType, bool includeFormatterTypes, FormatterKey? initialFormatterType, Action onClose, List<FormatterKey> supportedFormatterTypes = null)
			: base(node, onClose)
		{
			this.shortFormattingSymbolSchemePreferences = new ImmutableList<ShortFormattingSymbolScheme>(FormattingPreferenceHelper.GetPreferenceSchemes());
			this.includeFormatterTypes = includeFormatterTypes;
			this.allSettings = new List<IFormatterSettings>();
			this.ResetAllSettings();
			this.AttachSettingsChangedHandler(action);
			this.SetFormatter(formatter, formattingType, dataType);
			this.hasFormatter = true;
			this.supportedFormatterTypes = supportedFormatterTypes;
			if (initialFormatterType != null)
			{
				this.SetFormatterType(initialFormatterType.Value);
			}
		}

		public static FormattingWebView<DataColumn> CreateForDataColumn(DataColumn dataColumn, FormatterKey? initialFormatterType, Action onClose)
		{
			return new DataColumnFormattingWebView(dataColumn, initialFormatterType, onClose);
		}

		/// <summary>
		/// Passes no initial formatter type and no close callback.
		/// </summary>
		public static FormattingWebView<DocumentNode> CreateForOther(DocumentNode node, EventHandler action, DataFormatterBase formatter, FormattingTypes formattingType, DataType dataType, bool includeFormatterTypes = false, List<FormatterKey> supportedFormatterTypes = null)
		{
			return new FormattingWebView<DocumentNode>(node, action, formatter, formattingType, dataType, includeFormatterTypes, null, null, supportedFormatterTypes);
		}

		public static FormattingWebView<DocumentNode> CreateForOtherWithoutInitialFormatter(DocumentNode node)
		{
			return new FormattingWebView<DocumentNode>(node);
		}

		/// <summary>
		/// Discards any edits in progress: the candidate list is rebuilt and the builder chooses
		/// new settings matching the formatter, formatting type and data type. ApplyCopy also
		/// relies on this to load another column's formatting.
		/// </summary>
		public void SetFormatter(DataFormatterBase formatter, FormattingTypes formattingType, DataType dataType)
		{	
			this.dataType = dataType;
			this.ResetAllSettings();
			this.currentSettings = FormattingSettingsBuilder.InitializeSettingsAndGetBestMatching(formatter, formattingType, dataType, this.allSettings);
			this.hasFormatter = true;
		}

		/// <summary>
		/// Private and reset by AttachSettingsChangedHandler, so at most the last attached handler
		/// receives the result.
		/// </summary>
		private event EventHandler FormattingSettingsChanged;

		internal DataFormatterBase Formatter
		{
			get
			{
				return this.currentSettings.GetFormatter();
			}
		}

		protected override string ProgressTitle
		{
			get
			{
				return WebControlResources.Formatting_ProgressTitle;
			}
		}

		protected override string ProgressDescription
		{
			get
			{
				return WebControlResources.Formatting_ProgressDescription;
			}
		}

		#region Methods

		/// <summary>
		/// Clearing first means a second call replaces the earlier handler instead of adding to it.
		/// </summary>
		public void AttachSettingsChangedHandler(EventHandler action)
		{
			this.FormattingSettingsChanged = null;
			this.FormattingSettingsChanged += action;
		}

		/// <summary>
		/// The sender is the built formatter, not this view; the column view's handler casts the
		/// sender back to DataFormatterBase.
		/// </summary>
		protected override void OnOk()
		{
			if (this.FormattingSettingsChanged != null)
			{
				this.FormattingSettingsChanged(this.Formatter, EventArgs.Empty);
			}
			isClosed = true;
		}

		protected override void OnCancel()
		{
			isClosed = true;
		}

		/// <summary>
		/// The generic view cannot copy formatting from other columns; DataColumnFormattingWebView
		/// overrides the copy members.
		/// </summary>
		protected override void ApplyCopy(DataColumn column)
		{
			throw new NotSupportedException();
		}

		protected override List<DataColumn> GetCopyableColumns(DataColumn activeColumn, DataTable tableToCopyFrom)
		{
			throw new NotSupportedException();
		}

		protected override string ComputeCopyFromSample(DataColumn column)
		{
			throw new NotSupportedException();
		}

		#endregion

		#region private helpers

		/// <summary>
		/// Returns the name of the column being formatted, or null/empty if node is not a column.
		/// </summary>
		protected virtual string GetColumnName(T node)
		{
			return string.Empty;
		}

		/// <summary>
		/// Clearing before AddRange keeps exactly one fresh set of candidates, so state from an
		/// earlier SetFormatter does not carry over.
		/// </summary>
		private void ResetAllSettings()
		{
			this.allSettings.Clear();
			this.allSettings.AddRange(FormattingSettingsBuilder.CreateAllSettings());
		}

		/// <summary>
		/// Exactly one builder branch runs, matching the runtime type of currentSettings. It fills
		/// the shared formatter list and only the UI configs for that family; the others stay null.
		/// formatStringError reaches the number, date and time span builders so a rejected custom
		/// string can be shown.
		/// </summary>
		private FormattingSettings GetFormatterSettings(T node, string formatStringError = null)
		{
			// Stays 0, with an empty sample and no formatters, when no formatter is built or the
			// settings type matches no branch.
			FormatterKey selected = 0;

			var sample = string.Empty;
			CurrencyUIConfig currency = null;
			NumberUIConfig number = null;
			PercentageUIConfig percentage = null;
			ScientificUIConfig scientific = null;
			CustomUIConfig custom = null;
			DatePartUIConfig datepart = null;
			DateTimeUIConfig datetime = null;
			BooleanUIConfig booleanConfig = null;
			var formatters = new List<Formatter>();

			if (currentSettings.GetFormatter() != null)
			{
				sample = currentSettings.GetSampleString(true);

				// Checked in this order: number, date part, date, time span, boolean; the first
				// cast that succeeds decides the payload.
				var numberSettings = currentSettings as NumberSettings;
				if (numberSettings != null)
				{
					FormattingSettingsBuilder.BuildNumberSettings(formatters, numberSettings, formatStringError, dataType, this.shortFormattingSymbolSchemePreferences,
						ref currency, ref number, ref percentage, ref scientific, ref custom, out selected);
				}
				else
				{
					var datePartSettings = currentSettings as DatePartSettings;
					if (datePartSettings != null)
					{
						datepart = FormattingSettingsBuilder.BuildDatePartSettings(formatters, datePartSettings, out selected);
					}
					else
					{
						var dateSettings = currentSettings as DateSettings;
						if (dateSettings != null)
						{
							FormattingSettingsBuilder.BuildDateUIConfig(formatters, dateSettings, formatStringError, ref datetime, ref custom,
								out selected);
						}
						else
						{
							var timeSpanSettings = currentSettings as TimeSpanSettings;
							if (timeSpanSettings != null)
							{
								FormattingSettingsBuilder.BuildTimeSpanUIConfig(formatters, timeSpanSettings, formatStringError, ref datetime, ref custom,
									out selected);
							}
							else
							{
								var booleanSettings = currentSettings as BooleanSettings;
								if (booleanSettings != null)
								{
									booleanConfig = FormattingSettingsBuilder.BuildBooleanUIConfig(formatters, booleanSettings, out selected);
								}
							}
						}
					}
				}
			}

			// For example, if only Number and Percentage are supported, a Currency entry is
			// dropped; the selected key is passed through unchanged.
			if (this.supportedFormatterTypes != null)
			{
				formatters = formatters.Where(type => supportedFormatterTypes.Contains(type.Key)).ToList();
			}
			// An empty column name gives the plain dialog title; otherwise the localized title is
			// formatted with the column name.
			return new FormattingSettings(includeFormatterTypes, formatters.ToArray(), selected, sample,
				string.IsNullOrEmpty(this.GetColumnName(node)) ? WebControlResources.FormattingControl_DialogTitle : Dxp.Internal.Utilities.Localization.Format(WebControlResources.FormattingControl_DialogTitleWithColumn, this.GetColumnName(node)),
				percentage, currency, scientific, number, datepart, datetime, custom, booleanConfig, null, this.GetCopySettings(node));
		}

		protected virtual void ApplyCopyCore(DataColumn column)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Sends the whole payload again, so every change redraws the complete dialog for this
		/// view's Id.
		/// </summary>
		protected override void UpdateUI(T node)
		{
			var formattingSettings = GetFormatterSettings(node);

			this.Update("Elteno.Data.FormattingControl.update('{0}', {1});", this.Id, formattingSettings.ToJson());
		}

		/// <summary>
		/// Replaces currentSettings with a settings object that fits the chosen key. Number and
		/// date-part settings can switch into each other; date and time span settings are rebuilt
		/// with the custom flag taken from the key. Boolean settings and unmatched types are left
		/// as they are.
		/// </summary>
		private void SetFormatterType(FormatterKey formatterKey)
		{
			// Read before currentSettings is replaced, because Formatter is built from the current
			// settings.
			DataFormatterBase formatter = Formatter;
			var numberSettings = currentSettings as NumberSettings;
			var dateSettings = currentSettings as DateSettings;
			var timeSpanSettings = currentSettings as TimeSpanSettings;
			var datePartSettings = currentSettings as DatePartSettings;
			if (numberSettings != null)
			{
				// A switch to date part starts from a new QuarterFormatter rather than the current
				// number formatter.
				if (formatterKey == FormatterKey.DatePart)
				{
					currentSettings = new DatePartSettings();
					currentSettings.SetFormatter(new QuarterFormatter());
					return;
				}

				// A switch within the number family keeps the current formatter under a new
				// category, such as moving from Number to Currency.
				NumberFormatCategory category = FormattingSettingsBuilder.GetNumberFormatCategory(formatterKey);
				currentSettings = new NumberSettings(category);
				currentSettings.SetFormatter(formatter);
				return;
			}
			if (datePartSettings != null)
			{
				// Leaving date part seeds the number settings with a fresh localized integer
				// formatter, not the date-part formatter; choosing DatePart again changes nothing.
				if (formatterKey != FormatterKey.DatePart)
				{
					NumberFormatCategory category = FormattingSettingsBuilder.GetNumberFormatCategory(formatterKey);
					currentSettings = new NumberSettings(category);
					currentSettings.SetFormatter((NumberFormatter)DataType.Integer.CreateLocalizedFormatter());
				}
			}
			else if (dateSettings != null)
			{
				bool isCustom = formatterKey == FormatterKey.Custom;
				// Keeps the existing formatting type and uses the current culture.
				FormattingTypes type = currentSettings.Type;
				currentSettings = new DateSettings(type, isCustom, CultureInfo.CurrentCulture);
				currentSettings.SetFormatter(formatter);
			}
			else if (timeSpanSettings != null)
			{
				bool isCustom = formatterKey == FormatterKey.Custom;
				currentSettings = new TimeSpanSettings(isCustom);
				currentSettings.SetFormatter(formatter);
			}
		}

		/// <summary>
		/// The method name must parse to a Command; unknown names skip the switch but still
		/// re-render. numberSettings is cast once up front, and the number commands use it without
		/// a null check.
		/// </summary>
		protected override void InvokeModifyCore(string method, string args)
		{
			var numberSettings = currentSettings as NumberSettings;
			Command command;
			if (Enum.TryParse(method, out command))
			{
				switch (command)
				{
					case Command.SetFormatterType:
						FormatterKey key = SetFormatterTypeArg.FromJson(args).Key;
						this.SetFormatterType(key);
						break;
					case Command.SetDecimal:
						int index = SetDecimalArg.FromJson(args).Index;
						// Index 0 means automatic decimals; any other index is shifted down by
						// one, so index 3 sets 2 specific digits.
						if (index == 0)
						{
							numberSettings.DecimalDigitsMode = DecimalDigitsMode.Auto;
						}
						else
						{
							index--;
							numberSettings.DecimalDigits = index;
							numberSettings.DecimalDigitsMode = DecimalDigitsMode.Specific;
						}
						break;
					case Command.ThousandsSeparator:
						bool thousandsCheck = ThousandsSeparatorArg.FromJson(args).Check;
						numberSettings.UseThousandSeparator = thousandsCheck;
						break;
					case Command.UseSnf:
						bool useSNF = UseSnfArg.FromJson(args).Check;
						numberSettings.ShortFormattingEnabled = useSNF;
						// Turning short formatting off also clears the scheme, so turning it on
						// again does not reuse the old scheme.
						if (!useSNF)
						{
							numberSettings.ShortFormattingSymbolScheme = null;
						}
						break;
					case Command.SetSnf:
						string snfName = SetSNFArg.FromJson(args).Text;
						ShortFormattingSymbolScheme newScheme = null;
						// The name is matched ordinally, and a later match overwrites an earlier
						// one, so a preference named like Standard wins. Nothing matches while
						// short formatting is off, and an unknown name leaves the scheme
						// unchanged.
						foreach (var scheme in new[] { ShortFormattingSymbolScheme.Standard }.Concat(this.shortFormattingSymbolSchemePreferences))
						{
							if (numberSettings.ShortFormattingEnabled && scheme.Name.Equals(snfName, StringComparison.Ordinal))
							{
								newScheme = scheme;
							}
						}
						if (newScheme != null)
						{
							numberSettings.ShortFormattingSymbolScheme = newScheme;
						}
						break;
					case Command.SetDate:
						// Reads the index through SetDecimalArg. The index applies to whichever of
						// date or time span settings is current, and an out-of-range index is
						// ignored.
						int dateFormatIndex = SetDecimalArg.FromJson(args).Index;
						DateSettings dateSettings = currentSettings as DateSettings;
						if (dateSettings != null && dateSettings.FormatStrings.Count > dateFormatIndex && dateFormatIndex > -1)
						{
							dateSettings.FormatString = dateSettings.FormatStrings[dateFormatIndex];
						}
						TimeSpanSettings timeSpanSettings = currentSettings as TimeSpanSettings;
						if (timeSpanSettings != null && timeSpanSettings.FormatStrings.Count > dateFormatIndex && dateFormatIndex > -1)
						{
							timeSpanSettings.FormatString = timeSpanSettings.FormatStrings[dateFormatIndex];
						}
						break;
					case Command.SetBoolean:
						int booleanIndex = SetBooleanArg.FromJson(args).Index;
						BooleanSettings booleanSettings = currentSettings as BooleanSettings;
						if (booleanSettings != null)
						{
							// The index selects directly from DisplayValues.
							booleanSettings.DisplayValue = booleanSettings.DisplayValues[booleanIndex];
						}
						break;
					case Command.SetCustom:
						string customStr = SetCustomArg.FromJson(args).FormatString;
						try
						{
							(currentSettings as ICustomizableFormatterSettings).FormatString = customStr;
						}
						catch (FormatException)
						{
							// A rejected custom string is sent back as the format error, and the
							// method returns early so the closing UpdateUI does not draw over the
							// error.
							var formatSettings2 = GetFormatterSettings(Model, customStr);
							this.Update("Elteno.Data.FormattingControl.update('{0}', {1});", this.Id, formatSettings2.ToJson());
							return;
						}
						break;
					case Command.SetNegative:
						string negative = SetNegativeArg.FromJson(args).Key;
						// The argument is an enum member name; Enum.Parse throws ArgumentException
						// for an unknown name.
						var pattern = (NumberFormatNegativePattern)Enum.Parse(typeof(NumberFormatNegativePattern), negative);
						numberSettings.NegativeFormat = pattern;
						break;
					case Command.SetCurrency:
						string culture = SetCurrencyArg.FromJson(args).Value;
						numberSettings.CurrencyCultureName = culture;
						// Picking a currency culture resets the decimals to that culture's
						// currency default; for example, a culture with 0 currency decimals gives
						// 0 digits.
						numberSettings.DecimalDigits = numberSettings.CurrencyCulture.NumberFormat.CurrencyDecimalDigits;
						break;
					case Command.SetTimeLevel:
					{
						string timeLevelStr = SetTimeLevelArg.FromJson(args).TimeLevel;
						var datePartSettings = currentSettings as DatePartSettings;
						if (datePartSettings != null)
						{
							// Ignored unless the current settings are date-part settings.
							datePartSettings.TimeLevel = (TimeHierarchyLevel)Enum.Parse(typeof(TimeHierarchyLevel), timeLevelStr);
						}
					}
						break;
				}
			}

			// Every command path ends with a full re-render, except the failed custom string,
			// which has already re-rendered.
			this.UpdateUI(Model);
		}

		protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, T snapshotNode)
		{
			if (isClosed)
			{
				return;
			}
			// The base script is appended first, then the show call for this view.
			base.GetInitializationScriptCore(scriptBuilder, snapshotNode);
			if (this.hasFormatter)
			{
				var formattingSettings = GetFormatterSettings(snapshotNode);
				scriptBuilder.AppendFormat("Elteno.Data.FormattingControl.show('{0}', {1});", this.Id, formattingSettings.ToJson());
			}
			else
			{
				// Without a formatter, the client gets a payload that contains only a
				// formatterType marker instead of settings.
				var json = new JsonBundle();
				json["formatterType"] = "SomethingElse";
				scriptBuilder.AppendFormat("Elteno.Data.FormattingControl.show('{0}', {1});", this.Id, json.ToJson());
			}
		}
		#endregion

		/// <summary>
		/// Binds the dialog to a column. On OK, the handler writes the formatter back to the
		/// column's properties. Formatter types are always included, and the formatting type comes
		/// from the column's data type.
		/// </summary>
		private class DataColumnFormattingWebView : FormattingWebView<DataColumn>
		{
			public DataColumnFormattingWebView(DataColumn dataColumn, FormatterKey? initialFormatterType, Action onClose)
				: base(dataColumn, (currentFormatter, _) =>
				{
					dataColumn.Properties.Formatter = (DataFormatterBase)currentFormatter;
				}, dataColumn.Properties.Formatter as DataFormatterBase, dataColumn.DataType.GetFormattingType().Value, dataColumn.DataType, true, initialFormatterType, onClose)
			{
			}

			/// <summary>
			/// Candidates are the other columns with the same data type whose formatter is a
			/// DataFormatterBase.
			/// </summary>
			protected override List<DataColumn> GetCopyableColumns(DataColumn activeColumn, DataTable tableToCopyFrom)
			{
				return tableToCopyFrom.Columns.Where(c =>
					c != activeColumn && c.DataType == activeColumn.DataType && c.Properties.Formatter is DataFormatterBase).ToList();
			}

			protected override string ComputeCopyFromSample(DataColumn column)
			{
				// Uses a throwaway candidate list, so computing a sample leaves this view's
				// allSettings and currentSettings untouched.
				var settings = FormattingSettingsBuilder.InitializeSettingsAndGetBestMatching(
					column.Properties.Formatter as DataFormatterBase,
					column.DataType.GetFormattingType().Value, column.DataType, FormattingSettingsBuilder.CreateAllSettings());
				return settings.GetSampleString(true);
			}

			/// <summary>
			/// Loads the other column's formatting into the dialog only; the active column changes
			/// only when OK raises the handler.
			/// </summary>
			protected override void ApplyCopy(DataColumn column)
			{
				var formatter = column.Properties.Formatter as DataFormatterBase;
				var formattingType = column.DataType.GetFormattingType().Value;
				var dataType = column.DataType;

				SetFormatter(formatter, formattingType, dataType);
			}

			/// <summary>
			/// Returns the name of the column being formatted, or null/empty if node is not a column.
			/// </summary>
			protected override string GetColumnName(DataColumn node)
			{
				return node.Name;
			}
		}
	}
}
