/*
 * Runs a multi-page prompt for connection values, with one ConnectionPromptPage per prompt
 * definition of the model, indexed from 0. Client calls name a page by an index key, or by an
 * attributes key in nested control calls. They are dispatched to that page to load data, set or
 * select values, list visible items or toggle expansion, and Modify sends back any script a page
 * returns. Dates and times are converted between the user's current culture and an invariant text
 * form. One cancellation token source is shared with every page and cancelled on disposal.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling.Prompting;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web;

namespace Elteno.Dxp.Web.Forms.Data
{
	[DoNotUseOutsideAssembly]
	internal sealed class ConnectionPromptControl : PromptControl2
	{
		/// <summary>
		/// Filled in the constructor in definition order, so a page's position equals the index the
		/// client sends.
		/// </summary>
		private readonly List<ConnectionPromptPage> pages = new List<ConnectionPromptPage>();
		/// <summary>
		/// Its token is given to each page at creation and to TrySetValues; Dispose cancels it and
		/// then disposes it.
		/// </summary>
		private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
		private readonly ConnectionPromptModel promptModel;

		public ConnectionPromptControl(ConnectionPromptModel promptModel)
		{
			this.promptModel = promptModel;
			for (int index = 0; index < this.promptModel.PromptDefinitions.Count; ++index)
				pages.Add(ConnectionPromptPage.CreatePromptPage(promptModel, index, cancellationTokenSource.Token));
		}

		public override string Title
		{
			get
			{
				return Localization.FormatInvariant(WebControlResources.PromptTitle, promptModel.ConnectionName,
					promptModel.TableName);
			}
		}

		public override Size? InitialSize => new Size(550, 450);

		public override Size? MinSize => new Size(500, 400);

		public override PromptDialogType DialogType => PromptDialogType.Wrapped;

		public override void Initialize(Guid viewId, StringBuilder scriptBuilder)
		{
			var content = new JsonBundle();
			// The client is told the page count and the current culture's decimal separator.
			content["numPages"] = pages.Count;
			content["decimalSeparator"] = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

			scriptBuilder.AppendFormat("Elteno.Data.Access.Prompt.initialize('{0}', {1});", viewId, content.ToJson());
		}

		public override void Modify(string method, string args)
		{
			// Stays empty when nothing needs to be sent, so only a non-empty script triggers
			// Update.
			var initScript = string.Empty;
			switch (method)
			{
				case "SetValues":
					var jsonBundle1 = JsonBundle.Deserialize(args);
					// A missing generation or index defaults to 0; the generation is echoed back
					// unchanged in the validate call.
					var generation1 = jsonBundle1.GetInt("generation", 0);
					var attributes1 = jsonBundle1.GetInt("index", 0);
					var origValues = jsonBundle1.GetBundles("values").ToList();
					IReadOnlyList<string> updatedValues;
					// validate receives the generation, page index, success flag, the page's
					// updated values and the original values.
					bool requestSuccessful = pages[attributes1].TrySetValues(origValues, cancellationTokenSource.Token, out updatedValues);
					initScript = Localization.FormatInvariant("Elteno.Data.Access.Prompt.validate({0}, {1}, {2}, {3}, {4});",
						generation1,
						attributes1,
						JsonSerializer.Serialize(requestSuccessful),
						JsonSerializer.Serialize(updatedValues),
						JsonSerializer.Serialize(origValues));
					break;
				case "Select":
					var jsonBundle2 = JsonBundle.Deserialize(args);
					var attributes2 = jsonBundle2.GetInt("index", 0);
					initScript = pages[attributes2].SelectValues(jsonBundle2);
					break;
				case "ModifyControl":
					var jsonBundle3 = JsonBundle.Deserialize(args);
					string json = jsonBundle3.GetString("args", null);
					var jsonBundleArray = JsonSerializer.Deserialize<JsonBundle[]>(json);
					// Each action gets the outer clientGeneration copied in; only SetCheckState
					// actions run, and when several do, only the last one's script is sent.
					for (var index = 0; index < jsonBundleArray.Length; ++index)
					{
						var jsonBundle4 = jsonBundleArray[index];
						jsonBundle4["clientGeneration"] = jsonBundle3["clientGeneration"];
						if (jsonBundle4.GetString("action", null) == "SetCheckState")
						{
							var pageIndex = GetPageIndex(jsonBundle4);
							initScript = pages[pageIndex].SelectValues(jsonBundle4);
						}
					}
					break;
			}

			if (!string.IsNullOrEmpty(initScript))
				Update(initScript);
			// base.Modify runs for every method, including the ones handled above.
			base.Modify(method, args);
		}

		public override object Read(string method, string args)
		{
			switch (method)
			{
				case "GetPromptPage":
					var jsonBundle1 = JsonBundle.Deserialize(args);
					var attributes1 = jsonBundle1.GetInt("index", 0);
					var forceLoadData = jsonBundle1.GetBool("forceLoadData", false);
					var bundle = new JsonBundle();
					var currentPage = pages[attributes1];
					DataAdapterError error;
					try
					{
						// A cancellation while loading returns null instead of a bundle.
						error = currentPage.LoadDataForPrompt(forceLoadData);
					}
					catch (CanceledException)
					{
						return null;
					}

					// On error the bundle carries success false, a short title, details and the
					// page's error page; otherwise success true and the page settings.
					if (error != null)
					{
						bundle["success"] = false;
						bundle["errorTitle"] = error.GetShortDisplayMessage();
						bundle["errorDetails"] = error.GetErrorDetails();
						bundle["page"] = currentPage.CreateErrorPage();
						return bundle;
					}
					bundle["success"] = true;
					bundle["page"] = currentPage.CreateSettings();
					return bundle;
				case "GetVisibleItems":
					var jsonBundle2 = JsonBundle.Deserialize(args);
					var attributes2 = jsonBundle2.GetInt("index", 0);
					return pages[attributes2].GetVisibleItems(jsonBundle2, false);
				case "ParseDateAndTime":
					var jsonBundle3 = JsonBundle.Deserialize(args);
					var date = jsonBundle3.GetString("date", null);
					var timeString = jsonBundle3.GetString("time", null);
					// Date and time are parsed separately in the current culture; the result joins
					// the date part of the first with the time of day of the second, and stays
					// null if either fails.
					var isDateValid = DateTime.TryParse(date, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out var dateTimeInput);
					var isTimeValid = DateTime.TryParse(timeString, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out var timeTimeInput);
					string invariantStringValue = null;
					if (isDateValid && isTimeValid)
						invariantStringValue = InvariantDateTimeDataFormatter.Instance.Format(dateTimeInput.Date + timeTimeInput.TimeOfDay);
					return new
					{
						IsDateValid = isDateValid,
						IsTimeValid = isTimeValid,
						InvariantDateTimeString = invariantStringValue,
					};
				case "FormatDateAndTime":
					var jsonBundle4 = JsonBundle.Deserialize(args);
					// A missing value yields the default DateTime; it is returned as a short date
					// ("d") and a long time ("T") in the current culture.
					var invariantString = jsonBundle4.GetDateTime("value", new DateTime());
					return new
					{
						Date = invariantString.ToString("d", System.Globalization.CultureInfo.CurrentCulture),
						Time = invariantString.ToString("T", System.Globalization.CultureInfo.CurrentCulture)
					};
				case "ParseDateTimeValues":
					var jsonBundle5 = JsonBundle.Deserialize(args);
					var strings = jsonBundle5.GetStringArray("values", true);
					var bundleList1 = new List<JsonBundle>();
					var stringList = new List<string>();
					// Each string that parses is returned with its invariant form as value and
					// itself as displayValue; for example, one unparseable entry lands in
					// invalidDates and makes success false.
					foreach (var s in strings)
					{
						DateTime dateTimeForString;
						var cultureInvariantString = System.DateTime.TryParse(s, System.Globalization.CultureInfo.CurrentCulture,
							System.Globalization.DateTimeStyles.None, out dateTimeForString);
						if (cultureInvariantString)
						{
							var invariantString1 = InvariantDateTimeDataFormatter.Instance.Format(dateTimeForString);
							bundleList1.Add(new JsonBundle { { "value", invariantString1 }, { "displayValue", s } });
						}
						else
							stringList.Add(s);
					}
					return new JsonBundle
					{
						{ "parsedValues", bundleList1 },
						{ "success", stringList.Count == 0 },
						{ "invalidDates", stringList }
					};
				case "ReadControl":
					var jsonBundle6 = JsonBundle.Deserialize(args);
					// The control call is a JSON string nested in the args field and is parsed a
					// second time.
					var jsonBundle7 = JsonBundle.Deserialize(jsonBundle6.GetString("args", null));
					var method1 = jsonBundle7.GetString("method", null);
					var pageIndex = GetPageIndex(jsonBundle7);
					switch (method1)
					{
						case "GetInitialVisibleValues":
							// The two methods differ only in the flag passed to GetVisibleItems:
							// true for the initial request, false afterwards.
							return pages[pageIndex].GetVisibleItems(jsonBundle7, true);
						case "GetVisibleValues":
							return pages[pageIndex].GetVisibleItems(jsonBundle7, false);
						case "ToggleExpand":
							try
							{
								return pages[pageIndex].ToggleExpand(jsonBundle7);
							}
							catch (CanceledException)
							{
								return null;
							}
						default:
							throw ExceptionHelper.Argument("Unknown action {0}", method1);
					}
				default:
					return base.Read(method, args);
			}
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// Cancellation happens only on explicit disposal, and the token is cancelled before
			// its source is disposed.
			if (!disposing)
				return;
			cancellationTokenSource.Cancel();
			cancellationTokenSource.Dispose();
		}

		/// <summary>
		/// Unlike the index key elsewhere, which defaults to 0, a missing attributes key throws an
		/// ArgumentException.
		/// </summary>
		private static int GetPageIndex(JsonBundle bundle)
		{
			if (!bundle.ContainsKey("attributes"))
				throw new ArgumentException("Missing argument: attributes");
			return bundle.GetInt("attributes", 0);
		}
	}
}
