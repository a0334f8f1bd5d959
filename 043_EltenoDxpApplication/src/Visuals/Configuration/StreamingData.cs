/*
 * Json.NET DTOs that describe limits on streaming data: the columns to choose from, a from and a
 * to TimeRange, error and warning texts, and whether the OK button is disabled. TimeRangeData
 * sends a start and an end TimeRange with a side and an optional web view id. ValidationResult
 * returns a valid flag together with a message. In TimeRange and TimeRangeData the optional fields
 * drop out of the JSON when null, while the other fields are always written.
 */
using Elteno.Dxp.Internal;
using System;
using System.Resources;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
	using Newtonsoft.Json;

	/// <summary>
	/// Typescript DTO Object StreamingLimitationData.
	/// </summary>
	[TypeScriptDto("Visuals/Configuration/StreamingData", "StreamingLimitationData")]
	internal class StreamingLimitationData : IJsonable
	{
		/// <summary>
		/// error and warning have no null handling, so a missing text is written as JSON null;
		/// okButtonShouldBeDisabled is always written.
		/// </summary>
		public StreamingLimitationData(ColumnsData columns, TimeRange from, TimeRange to, String error, String warning, bool okButtonShouldBeDisabled)
		{
			Columns = columns;
			From = from;
			To = to;
			Error = error;
			Warning = warning;
			OkButtonShouldBeDisabled = okButtonShouldBeDisabled;
		}

		[JsonProperty("columns")]
		public ColumnsData Columns { get; set; }

		[JsonProperty("from")]
		public TimeRange From { get; set; }

		[JsonProperty("to")]
		public TimeRange To { get; set; }

		[JsonProperty("error")]
		public String Error { get; set; }

		[JsonProperty("warning")]
		public String Warning { get; set; }

		[JsonProperty("okButtonShouldBeDisabled")]
		public bool OkButtonShouldBeDisabled { get; set; }

		public string ToJson() => JsonConvert.SerializeObject(this);

		public static StreamingLimitationData FromJson(string json) => JsonConvert.DeserializeObject<StreamingLimitationData>(json);

	}

	/// <summary>
	/// Typescript DTO Object TimeRange.
	/// </summary>
	[TypeScriptDto("Visuals/Configuration/StreamingData", "TimeRange")]
	internal class TimeRange : IJsonable
	{
		/// <summary>
		/// Only expression, timeUnits and type are required. The four trailing optional parameters
		/// fill properties that are left out of the JSON when null, so new TimeRange("x", units,
		/// "t") serializes with just three keys.
		/// </summary>
		public TimeRange(String expression, String[] timeUnits, String type, double[] indeterminateTimeUnitsIndexes = null, double? amountBeforeNow = null, bool? indeterminate = null, bool? expressionHasBeenEdited = null)
		{
			Expression = expression;
			TimeUnits = timeUnits;
			Type = type;
			IndeterminateTimeUnitsIndexes = indeterminateTimeUnitsIndexes;
			AmountBeforeNow = amountBeforeNow;
			Indeterminate = indeterminate;
			ExpressionHasBeenEdited = expressionHasBeenEdited;
		}

		[JsonProperty("expression")]
		public String Expression { get; set; }

		[JsonProperty("timeUnits")]
		public String[] TimeUnits { get; set; }

		[JsonProperty("type")]
		public String Type { get; set; }

		/// <summary>
		/// The array is stored as double, the JSON number type, rather than int.
		/// </summary>
		[JsonProperty("indeterminateTimeUnitsIndexes",
		NullValueHandling = NullValueHandling.Ignore)]
		public double[] IndeterminateTimeUnitsIndexes { get; set; }

		[JsonProperty("amountBeforeNow",
		NullValueHandling = NullValueHandling.Ignore)]
		public double? AmountBeforeNow { get; set; }

		[JsonProperty("indeterminate",
		NullValueHandling = NullValueHandling.Ignore)]
		public bool? Indeterminate { get; set; }

		[JsonProperty("expressionHasBeenEdited",
		NullValueHandling = NullValueHandling.Ignore)]
		public bool? ExpressionHasBeenEdited { get; set; }

		public string ToJson() => JsonConvert.SerializeObject(this);

		public static TimeRange FromJson(string json) => JsonConvert.DeserializeObject<TimeRange>(json);

	}

	/// <summary>
	/// Typescript DTO Object TimeRangeData.
	/// </summary>
	[TypeScriptDto("Visuals/Configuration/StreamingData", "TimeRangeData")]
	internal class TimeRangeData : IJsonable
	{
		/// <summary>
		/// webViewId is optional and left out of the JSON when null, while start, end and side are
		/// always written.
		/// </summary>
		public TimeRangeData(TimeRange start, TimeRange end, Side side, Guid? webViewId = null)
		{
			Start = start;
			End = end;
			Side = side;
			WebViewId = webViewId;
		}

		[JsonProperty("start")]
		public TimeRange Start { get; set; }

		[JsonProperty("end")]
		public TimeRange End { get; set; }

		[JsonProperty("side")]
		public Side Side { get; set; }

		[JsonProperty("webViewId",
		NullValueHandling = NullValueHandling.Ignore)]
		public Guid? WebViewId { get; set; }

		public string ToJson() => JsonConvert.SerializeObject(this);

		public static TimeRangeData FromJson(string json) => JsonConvert.DeserializeObject<TimeRangeData>(json);

	}

	/// <summary>
	/// Typescript DTO Object ColumnsData.
	/// </summary>
	[TypeScriptDto("Visuals/Configuration/StreamingData", "ColumnsData")]
	internal class ColumnsData : IJsonable
	{
		/// <summary>
		/// Unlike the optional fields of TimeRange, indeterminateColumnIndexes has no null
		/// handling, so a null array is sent as JSON null instead of being left out.
		/// </summary>
		public ColumnsData(string[] items, string selectedColumn, double[] indeterminateColumnIndexes)
		{
			Items = items;
			SelectedColumn = selectedColumn;
			IndeterminateColumnIndexes = indeterminateColumnIndexes;
		}

		[JsonProperty("items")]
		public string[] Items { get; set; }

		[JsonProperty("selectedColumn")]
		public string SelectedColumn { get; set; }

		[JsonProperty("indeterminateColumnIndexes")]
		public double[] IndeterminateColumnIndexes { get; set; }

		public string ToJson() => JsonConvert.SerializeObject(this);

		public static ColumnsData FromJson(string json) => JsonConvert.DeserializeObject<ColumnsData>(json);

	}

	/// <summary>
	/// Typescript DTO Object ValidationResult.
	/// </summary>
	[TypeScriptDto("Visuals/Configuration/StreamingData", "ValidationResult")]
	internal class ValidationResult : IJsonable
	{
		/// <summary>
		/// Both fields are always written, and a null message appears as JSON null.
		/// </summary>
		public ValidationResult(bool valid, String message)
		{
			Valid = valid;
			Message = message;
		}

		[JsonProperty("valid")]
		public bool Valid { get; set; }

		[JsonProperty("message")]
		public String Message { get; set; }

		public string ToJson() => JsonConvert.SerializeObject(this);

		public static ValidationResult FromJson(string json) => JsonConvert.DeserializeObject<ValidationResult>(json);

	}
}
