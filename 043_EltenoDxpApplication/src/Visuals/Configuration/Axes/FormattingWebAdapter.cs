/*
 * Connects axis formatting to a web formatting view. Static helpers create one adapter per
 * category key, and all of them share the axis's formatting host and data type. The first adapter
 * that has a formatter supplies the option list and the current settings. Changes write a single
 * formatter to every adapter inside one document transaction, so all keys change together. The
 * dialog path collects the keys whose formatter matches, opens the view, and on each callback
 * applies the view's current formatter to those keys on every given axis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.FormattingControl;
using Elteno.Dxp.Data.SortFormatBase;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using DataType = Elteno.Dxp.Data.DataType;

namespace Elteno.Dxp.Application.Visuals.Configuration.Axes
{
	internal sealed class FormattingWebAdapter : FormattingAdapter
	{
		public FormattingWebAdapter(IFormattingHost host, DataType dataType, CategoryKey key, string nameOverride = null) : base(host, dataType, key, nameOverride)
		{
		}

		/// <summary>
		/// The settings flag is false when no adapter has a formatter, but the item list is built
		/// either way.
		/// </summary>
		public static List<FormattingItem> CreateSettings(DataType dataType, List<FormattingWebAdapter> adapters, out bool canShowFormattingSettings)
		{
			var firstAdapter = GetFirstAdapterWithFormatter(adapters);
			canShowFormattingSettings = firstAdapter != null && firstAdapter.CanShowFormattingSettings(true);

			return CreateFormattingItems(dataType, adapters);
		}

		/// <summary>
		/// Takes a template formatter from the first adapter, chosen by data type, and writes that
		/// same instance to every adapter. Nothing happens for an empty list.
		/// </summary>
		internal static void ApplyFormattingOption(DocumentNode node, FormatterKey formatOption, Action<DataFormatterBase, FormattingTypes, DataType> setFormatter, List<FormattingWebAdapter> adapters, DataType dataType, Func<DataFormatterBase> getFormatter)
		{
			if (adapters.Count == 0)
			{
				return;
			}

			DataFormatterBase newFormatter;

			if (dataType.IsNumeric)
			{
				// A changed number category gets a new formatter of that category. The same
				// category is cloned, so its existing options are kept and the first adapter's
				// instance is not shared.
				var category = FormattingSettingsBuilder.GetNumberFormatCategory(formatOption);
				if (adapters[0].NumberFormatter == null || adapters[0].NumberFormatter.Category != category)
				{
					newFormatter = adapters[0].GetNewNumberFormatter(category);
				}
				else
				{
					newFormatter = (DataFormatterBase)adapters[0].NumberFormatter.Clone();
				}
			}
			else if (dataType.IsTime)
			{
				// An option with no date category leaves the formatting unchanged.
				if (!FormattingSettingsBuilder.TryGetDateFormatCategory(formatOption, out var category))
				{
					return;
				}

				// A formatter in the zero category with a custom format is also rebuilt rather
				// than cloned, so picking the non-custom option drops the custom state.
				if (adapters[0].DateTimeFormatter == null || adapters[0].DateTimeFormatter.Category != category || (adapters[0].DateTimeFormatter.Category == 0 && adapters[0].DateTimeFormatter.IsCustomFormat))
				{
					newFormatter = adapters[0].GetNewDateFormatter(category);
				}
				else
				{
					newFormatter = (DataFormatterBase)adapters[0].DateTimeFormatter.Clone();
				}
			}
			else
			{
				// String, TimeSpan and Boolean types start from the first adapter's formatter or a
				// writable default. The callback may replace it, and getFormatter re-reads the
				// result, falling back to the starting formatter when it returns null.
				newFormatter = adapters[0].Formatter as DataFormatterBase ?? Formatting.GetWriteableDefaultFormatter(adapters[0].FormattingHost, adapters[0].DataType) as DataFormatterBase;
				var formattingType = adapters[0].DataType.GetFormattingType();
				if (formattingType != null)
				{
					setFormatter(newFormatter, formattingType.Value, adapters[0].DataType);
					newFormatter = getFormatter() ?? newFormatter;
				}
			}

			// Passing true here keeps specific values on each key, as in the other writes.
			node.Transactions.ExecuteTransaction(() =>
			{
				foreach (var adapter in adapters)
				{
					adapter.FormattingHost.Formatting.SetFormatter(newFormatter, adapter.DataType, adapter.Key, true);
				}
			});
		}

		/// <summary>
		/// Clears the formatter on every key in one transaction. An empty list does nothing.
		/// </summary>
		internal static void ResetFormatting(DocumentNode node, List<FormattingWebAdapter> adapters)
		{
			if (adapters.Count == 0)
			{
				return;
			}

			node.Transactions.ExecuteTransaction(() =>
			{
				foreach (var adapter in adapters)
				{
					adapter.FormattingHost.Formatting.SetFormatter(null, adapter.DataType, adapter.Key, true);
				}
			});
		}

		/// <summary>
		/// Throws unless an adapter has a formatter and the data type has a formatting type. The
		/// keys are fixed when the dialog opens. Each callback from the view re-reads getFormatter
		/// and applies it to those keys on every axis in the array.
		/// </summary>
		internal static void ShowFormattingDialog(Action<DocumentNode, EventHandler, DataFormatterBase, FormattingTypes, DataType, List<FormatterKey>> createFormattingWebView, IFormattingAxis formattingAxis, IEnumerable<CategoryKey> categoryKeys, Func<DataFormatterBase> getFormatter, ScaleAxisBase[] axes)
		{
			if (!HasAdapterWithFormatter(formattingAxis, categoryKeys, out var dataType, out var adapters, out var adapterWithFormatter))
			{
				throw new InvalidOperationException("Unable to show formatting dialog.");
			}

			var adapterFormatter = adapterWithFormatter.Formatter;
			// For non-numeric types this is every key with a formatter. For numeric types it is
			// only the keys whose number category matches the first formatter.
			var keys = GetCategoryKeyForAdaptersWithMatchingFormatter(dataType, adapterFormatter, adapters);
			var formattingItems = CreateFormattingItems(dataType, adapters).Select(item => item.Value).ToList();
			createFormattingWebView(formattingAxis.GetFormattingHost().Formatting, (that, args2) =>
			{
				axes.ForEach(ax =>
				{
					UpdateFormatter(ax, keys, getFormatter());
				});
			}, (DataFormatterBase)adapterFormatter, dataType.GetFormattingType().Value, dataType, formattingItems);
		}

		/// <summary>
		/// Same as the overload above, but it iterates formatting axes.
		/// </summary>
		internal static void ShowFormattingDialog(Action<DocumentNode, EventHandler, DataFormatterBase, FormattingTypes, DataType, List<FormatterKey>> createFormattingWebView, IFormattingAxis formattingAxis, IEnumerable<CategoryKey> categoryKeys, Func<DataFormatterBase> getFormatter, IFormattingAxis[] axes)
		{
			if (!HasAdapterWithFormatter(formattingAxis, categoryKeys, out var dataType, out var adapters, out var adapterWithFormatter))
			{
				throw new InvalidOperationException("Unable to show formatting dialog.");
			}

			var adapterFormatter = adapterWithFormatter.Formatter;
			var keys = GetCategoryKeyForAdaptersWithMatchingFormatter(dataType, adapterFormatter, adapters);
			var formattingItems = CreateFormattingItems(dataType, adapters).Select(item => item.Value).ToList();
			createFormattingWebView(formattingAxis.GetFormattingHost().Formatting, (that, args2) =>
			{
				axes.ForEach(ax =>
				{
					UpdateFormatter(ax, keys, getFormatter());
				});
			}, (DataFormatterBase)adapterFormatter, dataType.GetFormattingType().Value, dataType, formattingItems);
		}

		/// <summary>
		/// Returns empty settings when no formatter can be found. Otherwise it matches the first
		/// formatter against every known settings type and builds the UI configuration from the
		/// best match.
		/// </summary>
		internal static FormattingSettings GetFormattingSettings(IFormattingAxis formattingAxis, IEnumerable<CategoryKey> categoryKeys, Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<ShortFormattingSymbolScheme> shortFormattingSymbolSchemePreferences)
		{
			var baseSettings = new FormattingSettings(false, null, 0, null, null);
			if (!HasAdapterWithFormatter(formattingAxis, categoryKeys, out var dataType, out _, out var adapterWithFormatter)) {
				return baseSettings;
			}

			var currentSettings = FormattingSettingsBuilder.InitializeSettingsAndGetBestMatching((DataFormatterBase)adapterWithFormatter.Formatter, dataType.GetFormattingType().Value, dataType, FormattingSettingsBuilder.CreateAllSettings());

			return BuildFormattingSettings(currentSettings, dataType, shortFormattingSymbolSchemePreferences);
		}

		/// <summary>
		/// Returns true only when adapters were created, the data type has a formatting type and
		/// some adapter has a formatter. Callers rely on this before reading
		/// GetFormattingType().Value.
		/// </summary>
		private static bool HasAdapterWithFormatter(IFormattingAxis formattingAxis, IEnumerable<CategoryKey> categoryKeys, out DataType dataType, out List<FormattingWebAdapter> adapters, out FormattingWebAdapter adapterWithFormatter)
		{
			adapterWithFormatter = null;
			if (!TryGetFormatterAdapters(formattingAxis, categoryKeys, out adapters, out dataType))
			{
				return false;
			}

			if (dataType.GetFormattingType() == null)
			{
				return false;
			}
			adapterWithFormatter = GetFirstAdapterWithFormatter(adapters);
			return adapterWithFormatter != null;
		}

		/// <summary>
		/// Copies the source axis's formatter for one key. The target gets fresh adapters from its
		/// own data type, so an unsupported target type leaves it unchanged.
		/// </summary>
		internal static void CopyFormatter(IFormattingAxis fromAxis, IFormattingAxis toAxis, CategoryKey key)
		{
			var keys = new List<CategoryKey> { key };
			if (!HasAdapterWithFormatter(fromAxis, keys, out var dataType, out var adapters, out var adapterWithFormatter))
			{
				return;
			}
			var adapterFormatter = adapterWithFormatter.Formatter;
			UpdateFormatter(toAxis, keys, adapterFormatter);
		}

		/// <summary>
		/// Only the UI configs matching the settings type get filled. The rest stay null, and a
		/// settings type not listed in the switch yields General with the sample string.
		/// </summary>
		private static FormattingSettings BuildFormattingSettings(IFormatterSettings currentSettings, DataType dataType, Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<ShortFormattingSymbolScheme> shortFormattingSymbolSchemePreferences, string formatStringError = null)
		{
			FormatterKey selectedFormat = FormatterKey.General;
			var sample = string.Empty;
			CurrencyUIConfig currencyUIConfig = null;
			NumberUIConfig numberUIConfig = null;
			PercentageUIConfig percentageUIConfig = null;
			ScientificUIConfig scientificUIConfig = null;
			CustomUIConfig customUIConfig = null;
			DatePartUIConfig datePartUIConfig = null;
			DateTimeUIConfig timeUIConfig = null;
			BooleanUIConfig booleanUIConfig = null;

			List<Formatter> validFormatters = new List<Formatter>();

			// With no formatter the result is General with an empty sample.
			if (currentSettings.GetFormatter() == null)
			{
				return new FormattingSettings(false, null, selectedFormat, sample, null);
			}

			sample = currentSettings.GetSampleString(true);

			switch (currentSettings)
			{
				case NumberSettings numberSettings:
					FormattingSettingsBuilder.BuildNumberSettings(validFormatters, numberSettings, formatStringError,
						dataType, shortFormattingSymbolSchemePreferences, ref currencyUIConfig,
						ref numberUIConfig, ref percentageUIConfig, ref scientificUIConfig, ref customUIConfig,
						out selectedFormat);
					break;

				case DatePartSettings datePartSettings:
					datePartUIConfig = FormattingSettingsBuilder.BuildDatePartSettings(validFormatters,
						datePartSettings, out selectedFormat);
					break;

				case DateSettings dateSettings:
					FormattingSettingsBuilder.BuildDateUIConfig(validFormatters, dateSettings, formatStringError,
						ref timeUIConfig, ref customUIConfig, out selectedFormat);
					break;

				case TimeSpanSettings timeSpanSettings:
					FormattingSettingsBuilder.BuildTimeSpanUIConfig(validFormatters, timeSpanSettings,
						formatStringError, ref timeUIConfig, ref customUIConfig, out selectedFormat);
					break;

				case BooleanSettings boolSettings:
					booleanUIConfig = FormattingSettingsBuilder.BuildBooleanUIConfig(validFormatters,
						boolSettings, out selectedFormat);
					break;
			}

			return new FormattingSettings(false, null, selectedFormat, sample, null,
				percentageUIConfig, currencyUIConfig, scientificUIConfig, numberUIConfig,
				datePartUIConfig, timeUIConfig, customUIConfig, booleanUIConfig);
		}


		/// <summary>
		/// Gets formatter adapters from an axis
		/// </summary>
		/// <returns>True is valid axis and data type</returns>
		internal static bool TryGetFormatterAdapters(IFormattingAxis axis, IEnumerable<CategoryKey> categoryKeys, out List<FormattingWebAdapter> adapters, out DataType dataType)
		{
			// The list is assigned before any early return, so the out value is never null even on
			// failure.
			adapters = new List<FormattingWebAdapter>();

			if (!axis.TryGetFormattingDataType(out dataType))
			{
				return false;
			}

			// Only numeric, string, time, TimeSpan and Boolean types are supported. For example,
			// an unsupported type returns false with an empty adapter list.
			if (!dataType.IsNumeric && dataType != DataType.String && !dataType.IsTime && dataType != DataType.TimeSpan && dataType != DataType.Boolean)
			{
				return false;
			}

			var formattingHost = axis.GetFormattingHost();
			foreach (var key in categoryKeys)
			{
				adapters.Add(new FormattingWebAdapter(formattingHost, dataType, key));
			}

			return true;
		}

		/// <summary>
		/// Rebuilds adapters from the axis's current data type and does nothing if that type is
		/// unsupported.
		/// </summary>
		internal static void UpdateFormatter(IFormattingAxis formattingAxis, List<CategoryKey> categoryKeys, IDataFormatter newFormatter)
		{
			if (TryGetFormatterAdapters(formattingAxis, categoryKeys, out var adapters, out _))
			{
				UpdateFormatter(formattingAxis.GetFormattingHost().Formatting, adapters, newFormatter, true);
			}
		}

		/// <summary>
		/// Every key receives the same formatter instance inside one transaction.
		/// </summary>
		internal static void UpdateFormatter(DocumentNode node, List<FormattingWebAdapter> adapters, IDataFormatter newFormatter, bool keepSpecificValues)
		{
			node.Transactions.ExecuteTransaction(() =>
			{
				foreach (var adapter in adapters)
				{
					adapter.FormattingHost.Formatting.SetFormatter(newFormatter, adapter.DataType, adapter.Key, keepSpecificValues);
				}
			});
		}

		private static FormattingItem CreateFormattingItem(string mergeKey, FormatterKey value, bool isChecked, string[] tag)
		{
			return new FormattingItem(mergeKey, value, isChecked, tag);
		}

		/// <summary>
		/// There are three different ways of representing date/time formatting in the list.
		/// Date, DateTime and Time are the three types. The user does not need to see these diffirent types for formatting.
		///  
		/// </summary>
		private static List<FormattingItem> CreateFormattingItems(DataType dataType, List<FormattingWebAdapter> adapters)
		{
			List<FormattingItem> items = new List<FormattingItem>();

			if (dataType.IsNumeric)
			{
				// Adds one item per category. An item is checked only when every adapter has a
				// number formatter of that category, so mixed categories check none. Because All
				// is true on an empty sequence, an empty list checks every item.
				foreach (NumberFormatCategory category in Enum.GetValues(typeof(NumberFormatCategory)))
				{
					bool isSelected = adapters.All(adapter => adapter.NumberFormatter != null && adapter.NumberFormatter.Category == category);
					items.Add(CreateFormattingItem(NumberSettings.GetLocalizedNumberFormatCategory(category), FormattingSettingsBuilder.GetFormatterKey(category), isSelected, null));
				}
			}
			else if (dataType.IsTime)
			{
				// The label and key default to Date and are replaced for DateTime or Time. Exactly
				// one of the two items added below is checked.
				var localizedTypeString = Resources.FormattingWebAdapter_Date;
				var formatterCategory = FormatterKey.Date;
				if (dataType == DataType.DateTime)
				{
					localizedTypeString = Resources.FormattingWebAdapter_DateTime;
					formatterCategory = FormatterKey.DateTime;
				}
				else if (dataType == DataType.Time)
				{
					localizedTypeString = Resources.FormattingWebAdapter_Time;
					formatterCategory = FormatterKey.Time;
				}

				// Only the first adapter's formatter decides the custom state.
				var useCustomSettings = IsCustomFormat(adapters, dataType);
				items.Add(CreateFormattingItem(localizedTypeString, formatterCategory, !useCustomSettings, null));
				items.Add(CreateFormattingItem(Resources.FormattingWebAdapter_Custom, FormatterKey.Custom, useCustomSettings, null));
			}
			else if (dataType == DataType.Boolean)
			{
				var localizedTypeString = Resources.FormattingWebAdapter_Boolean;
				// This item is checked only when every adapter's formatter is a BooleanFormatter,
				// and a null formatter fails the test.
				var selected = adapters.All(adapter => adapter.Formatter is BooleanFormatter);
				items.Add(CreateFormattingItem(localizedTypeString, FormatterKey.Boolean, selected, null));
			}
			else if (dataType == DataType.TimeSpan)
			{
				var localizedTypeString = Resources.FormattingWebAdapter_TimeSpan;
				var selected = adapters.All(adapter => adapter.Formatter is TimeSpanFormatter);
				items.Add(CreateFormattingItem(localizedTypeString, FormatterKey.TimeSpan, selected, null));
			}

			return items;
		}

		/// <summary>
		/// The formatter argument matters only for numeric types. A non-numeric type returns every
		/// key that has a formatter.
		/// </summary>
		private static List<CategoryKey> GetCategoryKeyForAdaptersWithMatchingFormatter(DataType dataType, IDataFormatter formatter, List<FormattingWebAdapter> adapters)
		{
			var keys = new List<CategoryKey>();

			if (!dataType.IsNumeric)
			{
				foreach (var adapter in adapters)
				{
					if (adapter.Formatter != null)
					{
						keys.Add(adapter.Key);
					}
				}
				return keys;
			}

			// A numeric type whose formatter is not a NumberFormatter yields an empty list, so
			// later updates touch no keys.
			if (formatter is NumberFormatter numberFormatter)
			{
				var category = numberFormatter.Category;
				foreach (var adapter in adapters)
				{
					if (adapter.Formatter is NumberFormatter numberFormatterCompare && numberFormatterCompare.Category == category)
					{
						keys.Add(adapter.Key);
					}
				}
			}

			return keys;
		}

		/// <summary>
		/// List order decides which adapter is returned, and the result is null when none has a
		/// formatter.
		/// </summary>
		private static FormattingWebAdapter GetFirstAdapterWithFormatter(List<FormattingWebAdapter> adapters)
		{
			foreach (var adapter in adapters)
			{
				if (adapter.Formatter != null)
				{
					return adapter;
				}
			}

			return null;
		}

		/// <summary>
		/// The list must be non-empty, since First throws on an empty sequence.
		/// </summary>
		private static bool IsCustomFormat(List<FormattingWebAdapter> adapters, DataType dataType)
		{
			var dateTimeFormatter = adapters.First().DateTimeFormatter;
			if (dateTimeFormatter == null)
			{
				return false;
			}
			// Requires the data type to have a formatting type. Settings that do not resolve to
			// DateSettings count as not custom.
			var currentSettings = FormattingSettingsBuilder.InitializeSettingsAndGetBestMatching(dateTimeFormatter, dataType.GetFormattingType().Value, dataType, FormattingSettingsBuilder.CreateAllSettings());
			if (currentSettings is DateSettings dateSettings)
			{
				return dateSettings.Custom;
			}
			return false;
		}
	}
}
