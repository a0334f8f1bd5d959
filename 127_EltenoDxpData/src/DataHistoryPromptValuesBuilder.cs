/*
 * Adds a prompts group to a data history builder, with one entry per prompt showing its name and
 * the values picked. The values come either from external parameters or from the prompt values
 * stored for one prompt collection. Both paths render each value through FormatVisitor, which
 * picks a culture-aware format from the data type. Both also cap the list at ValuesToShow and add
 * a trailing ellipsis when more values exist. Range filter parameters are shown as an interval or
 * a single bound instead of a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Modeling.Prompting;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;

using ExternalParameter = Elteno.Dxp.Data.InformationModel.Parameter;
using RangeType = Elteno.Dxp.Data.InformationModel.Parameter.RangeType;

namespace Elteno.Dxp.Data
{
	internal class DataHistoryPromptValuesBuilder
	{
		/// <summary>
		/// Values past this count are replaced by ", ...". Callers fetch one extra value only to
		/// learn whether more exist.
		/// </summary>
		private const int ValuesToShow = 10;

		internal static void GenerateDataHistory(DataHistoryBuilder builder, List<ExternalParameter> promptedParameters)
		{
			// Nothing is added for null or empty input, so no empty prompts group appears.
			if (promptedParameters == null || promptedParameters.Count == 0)
			{
				return;
			}

			DataHistoryBuilder promptValuesBuilder = builder.AddDetailGroup(Resources.DataHistory_PromptsGroup);

			foreach (ExternalParameter p in promptedParameters)
			{
				// Only the exact string RangeFilter selects range formatting; any other prompt
				// type is shown as a value list. An empty or whitespace name falls back to a
				// resource text.
				bool isRangePrompt = p.PromptType == "RangeFilter";

				promptValuesBuilder.AddDetail(!string.IsNullOrWhiteSpace(p.Name) ? p.Name : Resources.DataHistory_PromptsUnknownColumn, isRangePrompt ? FormatRange(p) : FormatValues(p));
			}

			string FormatRange(ExternalParameter p)
			{
				DataType dataType = DataType.FromExternalDataType(p.DataType);

				switch (p.GetRangeType())
				{
					case RangeType.Range:
						// A range needs both bounds non-null; otherwise the entry shows an empty
						// string.
						if (p.Values != null && p.Values.Length >= 2 && p.Values[0] != null && p.Values[1] != null)
						{
							return AppendIncludeNull(Localization.Format("{0} - {1}", FormatSingleValue(p.Values[0]), FormatSingleValue(p.Values[1])));
						}
						return string.Empty;
					case RangeType.Gte:
						if (p.Values != null && p.Values.Length >= 1 && p.Values[0] != null)
						{
							return AppendIncludeNull(Localization.Format("≥ {0}", FormatSingleValue(p.Values[0])));
						}
						return string.Empty;
					case RangeType.Lte:
						if (p.Values != null && p.Values.Length >= 1 && p.Values[0] != null)
						{
							return AppendIncludeNull(Localization.Format("≤ {0}", FormatSingleValue(p.Values[0])));
						}
						return string.Empty;
					// A null-only range shows the same resource text used for empty values.
					case RangeType.IsNull:
						return Resources.Formatter_EmptyString;
					case RangeType.Unknown:
						return string.Empty;
					default:
						throw new EnumNotImplementedException<RangeType>(p.GetRangeType());
				}

				string FormatSingleValue(object v)
				{
					return dataType.Accept(new FormatVisitor(v));
				}

				string AppendIncludeNull(string text)
				{
					// When nulls are included, the range text is wrapped in a resource format that
					// adds the empty case.
					if (p.GetIncludeNull())
					{
						return Localization.Format(Resources.DataHistory_PromptsExpressionOrEmpty, text);
					}

					return text;
				}
			}

			string FormatValues(ExternalParameter p)
			{
				var dataType = DataType.FromExternalDataType(p.DataType);

				IEnumerable<object> EnumerateValues()
				{
					// An included null is yielded first, so it takes one of the visible slots.
					if (p.GetIncludeNull())
					{
						yield return null;
					}

					if (p.Values != null)
					{
						foreach (var v in p.Values)
						{
							yield return v;
						}
					}
				}

				// Example: twelve values and no null gives eleven taken, ten shown, and ", ..."
				// appended. Ten values plus an included null also gives eleven, shown as the empty
				// marker, then the first nine values, then the ellipsis.
				var values = EnumerateValues().Take(ValuesToShow + 1).ToList();

				var @string = string.Join(", ", values.Take(ValuesToShow).Select(FormatSingleValue));
				if (values.Count > ValuesToShow)
				{
					@string += ", ...";
				}
				return @string;

				string FormatSingleValue(object v)
				{
					return v == null ? Resources.Formatter_EmptyString : dataType.Accept(new FormatVisitor(v));
				}
			}
		}

		internal static void GenerateDataHistory(DataHistoryBuilder builder, ConnectionPromptValuesDictionary allPrompts, Guid promptCollectionId)
		{
			// A missing collection id or an empty collection adds nothing.
			if (!allPrompts.TryGetValue(promptCollectionId, out var collectionPromptValues) || collectionPromptValues.Count == 0)
			{
				return;
			}

			DataHistoryBuilder promptValuesBuilder = builder.AddDetailGroup(Resources.DataHistory_PromptsGroup);

			// Prompts are listed by their definition index, not in dictionary order.
			foreach (var kv in collectionPromptValues.OrderBy(p => p.Value.PromptDefinition.Index))
			{
				PromptDefinition prompt = kv.Value.PromptDefinition;

				promptValuesBuilder.AddDetail(prompt.DisplayName, FormatValues(prompt));
			}

			string FormatValues(PromptDefinition prompt)
			{
				// Format turns each selected PromptValue into the object FormatVisitor renders.
				// One extra value is fetched only to detect truncation.
				var values = prompt.SelectedValues.Take(ValuesToShow + 1).Select(v => Format(v, prompt.ValueType)).ToList();
				var dataType = DataType.ToDataType(prompt.ValueType);

				string result;
				switch (prompt.SelectedPromptType)
				{
					case PromptType.Single:
					case PromptType.Multiple:
						// Single prompts join their values with " - " and multiple prompts with ",
						// ". A null value shows the empty-value resource text.
						result = string.Join(prompt.SelectedPromptType == PromptType.Single ? " - " : ", ", values.Take(ValuesToShow).Select(v => v == null ? Resources.Formatter_EmptyString : dataType.Accept(new FormatVisitor(v))));

						if (values.Count > ValuesToShow)
						{
							result += ", ...";
						}
						return result;
					case PromptType.Hierarchical:
						// Hierarchical selections are not listed; a fixed resource text stands in
						// for them.
						return Resources.DataHistory_PromptsHierarchical;
					default:
						throw new EnumNotImplementedException<PromptType>(prompt.SelectedPromptType);
				}
			}
		}

		internal static object Format(PromptValue pv, DataValueType type)
		{
			// For string prompts the display name is returned instead of the raw value, so
			// FormatVisitor quotes the text the user saw. A null value stays null.
			if (pv.Value == null)
			{
				return null;
			}
			else if (type == DataValueType.String)
			{
				return pv.DisplayName;
			}
			else
			{
				return pv.Value;
			}
		}

		/// <summary>
		/// Each Visit method unboxes the stored value to the CLR type of the visited data type, so
		/// the value must be boxed as exactly that type. For example, an int stored for a
		/// LongInteger type would fail the cast to long.
		/// </summary>
		private class FormatVisitor : IDataTypeVisitor<string>
		{
			private readonly object value;

			internal FormatVisitor(object value)
			{
				this.value = value;
			}

			public string VisitUndefined()
			{
				return string.Empty;
			}

			public string VisitString()
			{
				return "\"" + (string)this.value + "\"";
			}

			public string VisitInteger()
			{
				return ((int)this.value).ToString(Localization.CurrentCulture);
			}

			public string VisitReal()
			{
				return ((double)this.value).ToString(Localization.CurrentCulture);
			}

			/// <summary>
			/// Date, DateTime and Time use the standard "d", "G" and "T" format strings of the
			/// current culture, so Date shows only the short date.
			/// </summary>
			public string VisitDate()
			{
				return ((DateTime)this.value).ToString("d", Localization.CurrentCulture);
			}

			public string VisitDateTime()
			{
				return ((DateTime)this.value).ToString("G", Localization.CurrentCulture);
			}

			public string VisitTime()
			{
				return ((DateTime)this.value).ToString("T", Localization.CurrentCulture);
			}

			public string VisitCurrency()
			{
				return ((decimal)this.value).ToString(Localization.CurrentCulture);
			}

			public string VisitBinary()
			{
				return Resources.DataHistory_PromptsBinary;
			}

			public string VisitBoolean()
			{
				return ((bool)this.value).ToString(Localization.CurrentCulture);
			}

			public string VisitLongInteger()
			{
				return ((long)this.value).ToString(Localization.CurrentCulture);
			}

			public string VisitTimeSpan()
			{
				// TimeSpan uses its default culture-independent form, such as 1.02:03:04.
				return ((TimeSpan)this.value).ToString();
			}

			public string VisitSingleReal()
			{
				return ((float)this.value).ToString(Localization.CurrentCulture);
			}
		}
	}
}
