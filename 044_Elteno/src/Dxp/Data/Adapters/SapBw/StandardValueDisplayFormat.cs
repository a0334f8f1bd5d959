/*
 * Formats a member's caption and unique name into display text for one ValueDisplayOption: text
 * only, key only, or key and text in either order. GetKey derives the key by taking the last part
 * of the qualified identifier and trimming a trailing hierarchy suffix. TryCreate builds an
 * instance from the option's name as stored in external strings. Instances compare equal when
 * their options match.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using log4net;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
	using DataTable = System.Data.DataTable;
	using DataRow = System.Data.DataRow;
	internal sealed class StandardValueDisplayFormat : ValueDisplayFormat
	{
		private static readonly ILog Logger = log4net.LogManager.GetLogger(typeof(StandardValueDisplayFormat));
		public const ValueDisplayOption Default = ValueDisplayOption.Text;

		private readonly ValueDisplayOption displayOption;
		private readonly string formatString;

		public StandardValueDisplayFormat(ValueDisplayOption displayOption)
		{
			this.displayOption = displayOption;
			this.formatString = GetFormat(displayOption);
		}

		internal override string ExternalString
		{
			get { return this.displayOption.ToString(); }
		}

		internal override bool Invalid
		{
			get { return false; }
		}

		public static StandardValueDisplayFormat TryCreate(string externalString)
		{
			ValueDisplayOption specified;
			if (!Enum.TryParse(externalString, out specified))
			{
				return null;
			}

			return new StandardValueDisplayFormat(specified);
		}

		public static string GetKey(string uniqueIdentifier)
		{
			IList<string> parts;
			string technicalName;
			// If splitting or unescaping fails, the error is logged and the whole unique
			// identifier is used as the key.
			if (!Mdolap.Mdx.MdxCommons.TrySplitQualifiedIdentifier(uniqueIdentifier, out parts)
				|| !Mdolap.Mdx.MdxCommons.TryUnescapeIdentifier(parts.Last(), out technicalName))
			{
				Logger.Error("Could not get key as technical name is incorrect: " + uniqueIdentifier + ". Using technical name (as is)");
				return uniqueIdentifier;
			}

			// The match starts at the digit before HIER_, so "ABC1HIER_NODE" matches at index 3
			// and yields "ABC". A match at index 0 leaves the name unchanged.
			var reservedMatch = Regex.Match(technicalName, @"\dHIER_(NODE|REST)$",
			                                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
			if (reservedMatch.Success)
			{
				int reservedSequenceIndex = reservedMatch.Index;
				if (reservedSequenceIndex > 0)
				{
					technicalName = technicalName.Substring(0, reservedSequenceIndex).Trim();
				}
			}

			return technicalName;
		}

		/// <summary>
		/// Both placeholders are always supplied. {0} is the caption, falling back to the key (the
		/// unique name for Text) when blank, and {1} is that key or unique name. The format string
		/// decides which appear, e.g. TextKey with caption "Berlin" and key "B1" gives "Berlin
		/// [B1]".
		/// </summary>
		public string Format(string displayName, string uniqueName)
		{
			switch (this.displayOption)
			{
				case ValueDisplayOption.Key:
					{
						string key = GetKey(uniqueName);
						return string.Format(CultureInfo.CurrentCulture, this.formatString,
												 string.IsNullOrWhiteSpace(displayName) ? key : displayName,
												 key);
					}
				case ValueDisplayOption.KeyText:
				case ValueDisplayOption.TextKey:
					{
						string key = GetKey(uniqueName);
						return string.Format(CultureInfo.CurrentCulture, this.formatString,
												 string.IsNullOrWhiteSpace(displayName) ? key : displayName,
												 key);
					}

				case ValueDisplayOption.Text:
				default:
					return string.Format(CultureInfo.CurrentCulture, this.formatString,
											 string.IsNullOrWhiteSpace(displayName) ? uniqueName : displayName,
											 uniqueName);
			}
		}

		public override string ToString()
		{
			return this.formatString;
		}

		internal override void AddDimensionPropertyIdentifiersTo(SortedSet<string> dimensionPropertiesIdentifiers)
		{ }

		internal override void PrepareMetadata(DataTable dataTable)
		{ }

		internal override object Format(string displayName, string uniqueName, DataRow row)
		{
			return this.Format(displayName, uniqueName);
		}

		/// <summary>
		/// Equality and hash code depend only on the display option, so formatters built from the
		/// same option are interchangeable.
		/// </summary>
		protected override bool EqualsCore(object obj)
		{
			var formatter = obj as StandardValueDisplayFormat;
			return formatter != null && this.displayOption == formatter.displayOption;
		}

		protected override int GetHashCodeCore()
		{
			return this.displayOption.GetHashCode();
		}

		/// <summary>
		/// Unrecognized options fall back to the caption-only pattern, as Text does.
		/// </summary>
		private static string GetFormat(ValueDisplayOption displayOption)
		{
			switch (displayOption)
			{
				case ValueDisplayOption.Key:
					{
						return "{1}";
					}
				case ValueDisplayOption.Text:
					{
						return "{0}";
					}
				case ValueDisplayOption.KeyText:
					{
						return "[{1}] {0}";
					}
				case ValueDisplayOption.TextKey:
					{
						return "{0} [{1}]";
					}
				default:
					{
						return "{0}";
					}
			}
		}
	}
}
