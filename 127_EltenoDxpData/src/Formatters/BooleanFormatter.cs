namespace Elteno.Dxp.Data.Formatters
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Runtime.Serialization;

	using Elteno.Dxp.Data.Collections;
	using Elteno.Dxp.Data.Properties;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// The formatter used to format and parse booleans.
	/// </summary>
	[Serializable]
	[ApiVersion("3.1.0")]
	[PersistenceVersion(CurrentMajorVersion, CurrentMinorVersion)]
	public sealed class BooleanFormatter : DataFormatterBase
	{
		#region Private Members

		private const int CurrentMajorVersion = 6;
		private const int CurrentMinorVersion = 0;

		/// <summary>
		/// Default pair, the framework's "True" and "False" strings. It is used as the fallback
		/// when an assigned pair is not registered.
		/// </summary>
		private static readonly TrueFalseDisplayValues DefaultTrueFalseDisplayValues
			= new TrueFalseDisplayValues(bool.TrueString, bool.FalseString);

		/// <summary>
		/// Process-wide registry of known true/false pairs. The formatter uses it both to validate
		/// DisplayValue and for lenient parsing. Access is under a lock on the list itself.
		/// </summary>
		private static readonly List<TrueFalseDisplayValues> displayValueList
				= new List<TrueFalseDisplayValues>() { DefaultTrueFalseDisplayValues, new TrueFalseDisplayValues("1", "0") };

		private string trueValue;
		private string falseValue;
		private bool tryParseAllPossibleDisplayValues;

		#endregion

		#region ' Constructors and Static Creators '

		/// <summary>
		/// Adds the localized pair once, unless it duplicates one already listed. This runs before
		/// any instance exists, so it does not lock the list.
		/// </summary>
		static BooleanFormatter()
		{
			TrueFalseDisplayValues localizedValues = new TrueFalseDisplayValues(Resources.Boolean_True_Display_Name, Resources.Boolean_False_Display_Name);
			if (!displayValueList.Contains(localizedValues))
			{
				displayValueList.Add(localizedValues);
			}
		}

		internal BooleanFormatter()
		{
			trueValue = DefaultTrueFalseDisplayValues.TrueValue;
			falseValue = DefaultTrueFalseDisplayValues.FalseValue;
			tryParseAllPossibleDisplayValues = true;
		}

		private BooleanFormatter(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.trueValue = info.GetString("TrueValue");
			this.falseValue = info.GetString("FalseValue");
			this.tryParseAllPossibleDisplayValues = info.GetBoolean("TryParseAllPossibleDisplayValues");

			// Each deserialized pair is registered, so its values become valid for DisplayValue
			// and parsable by every formatter in the process.
			lock (displayValueList)
			{
				TrueFalseDisplayValues readValues = new TrueFalseDisplayValues(trueValue, falseValue);
				if (!displayValueList.Contains(readValues))
				{
					displayValueList.Add(readValues);
				}
			}
		}

		#endregion

		#region ' Properties '

		internal static IList<TrueFalseDisplayValues> ValidDisplayValues
		{
			get
			{
				lock (displayValueList)
				{
					// Returns a read-only snapshot, so callers can enumerate it without holding
					// the lock while other threads add pairs.
					return Array.AsReadOnly(displayValueList.ToArray());
				}
			}
		}

		internal static TrueFalseDisplayValues DefaultDisplayValue
		{
			get { return DefaultTrueFalseDisplayValues; }
		}

		internal TrueFalseDisplayValues DisplayValue
		{
			get { return new TrueFalseDisplayValues(trueValue, falseValue); }
			set
			{
				CheckReadOnly();
				// An unregistered pair is replaced by the default instead of raising an error. A
				// caller can therefore find that the pair it set is not the pair it reads back.
				if (!ValidateDisplayValues(value))
				{
					trueValue = DefaultDisplayValue.TrueValue;
					falseValue = DefaultDisplayValue.FalseValue;
				}
				else
				{
					trueValue = value.TrueValue;
					falseValue = value.FalseValue;
				}
			}
		}

		internal bool TryParseAllPossibleDisplayValues
		{
			get { return tryParseAllPossibleDisplayValues; }
			set
			{
				CheckReadOnly();
				tryParseAllPossibleDisplayValues = value;
			}
		}

		#endregion

		#region ' Methods '

		/// <summary>
		/// Formats the specified object as a string.
		/// </summary>
		/// <param name="obj">The object to format.</param>
		[ApiVersion("3.1.0")]
		public override string Format(object obj)
		{
			Robustness.ValidateArgumentNotNull("obj", obj);
			// Any value Convert.ToBoolean accepts will format, so a nonzero number gives
			// trueValue. Unconvertible values throw.
			if (Convert.ToBoolean(obj, CultureInfo.InvariantCulture))
			{
				return trueValue;
			}

			return falseValue;
		}

		/// <summary>
		/// Parses a string representing a boolean.
		/// </summary>
		/// <param name="str">The string to parse.</param>
		[ApiVersion("3.1.0")]
		public override object Parse(string str)
		{
			object result;
			if (TryParse(str, out result))
			{
				return result;
			}
			throw new FormatException("String cannot be parsed as a boolean");
		}

		/// <summary>
		/// Attempts to parse a string representing a boolean.
		/// </summary>
		/// <param name="str">The string to parse.</param>
		/// <param name="result">
		/// When this method returns, contains the parsed value, or false if
		/// the parse operation failed. This parameter is passed uninitialized.
		/// </param>
		[ApiVersion("3.1.0")]
		public override bool TryParse(string str, out object result)
		{
			// Input is trimmed and compared case-insensitively. For example, " TRUE " parses as
			// true with the default pair.
			Robustness.ValidateArgumentNotNull("str", str);
			result = false;
			string trimmedStr = str.Trim();
			if (string.Compare(trimmedStr, trueValue, true, Localization.InvariantCulture) == 0)
			{
				result = true;
				return true;
			}
			if (string.Compare(trimmedStr, falseValue, true, Localization.InvariantCulture) == 0)
			{
				return true;
			}
			// The formatter's own pair is checked first and the other registered pairs only after
			// it, so the formatter's own pair wins.
			if (tryParseAllPossibleDisplayValues)
			{
				bool val = false;
				if (TryParseRemainingDisplayValues(trimmedStr, out val))
				{
					result = val;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Determines whether the specified <see cref="System.Object"/> is equal to the current <see cref="System.Object"/>.
		/// </summary>
		/// <param name="obj">The <see cref="System.Object"/> to compare with the current <see cref="System.Object"/>.</param>
		/// <returns>
		/// true if the specified <see cref="System.Object"/> is equal to the current <see cref="System.Object"/>; otherwise, false.
		/// </returns>
		[ApiVersion("3.1.0")]
		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			if (obj == null)
			{
				return false;
			}

			BooleanFormatter formatter = obj as BooleanFormatter;
			if (formatter == null)
			{
				return false;
			}

			if (!base.Equals(obj))
			{
				return false;
			}
			// Equality uses ordinal, case-sensitive comparison, while parsing ignores case.
			if (!trueValue.EqualsOrdinal(formatter.trueValue))
			{
				return false;
			}
			if (!falseValue.EqualsOrdinal(formatter.falseValue))
			{
				return false;
			}
			if (this.tryParseAllPossibleDisplayValues != formatter.tryParseAllPossibleDisplayValues)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="System.Object"/>.
		/// </returns>
		[ApiVersion("3.1.0")]
		public override Int32 GetHashCode()
		{
			int result = 23;
			result = unchecked(result * 37 + base.GetHashCode());
			result = unchecked(result * 37 + this.trueValue.GetHashCodeOrdinal());
			result = unchecked(result * 37 + this.falseValue.GetHashCodeOrdinal());
			result = unchecked(result * 37 + this.tryParseAllPossibleDisplayValues.GetHashCode());

			return result;
		}

		/// <summary>
		/// Gets an <see cref="T:System.Runtime.Serialization.SerializationInfo"/> with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> to populate with data.</param>
		/// <param name="context">The destination for this serialization.</param>
		[ApiVersion("3.1.0")]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("TrueValue", this.trueValue);
			info.AddValue("FalseValue", this.falseValue);
			info.AddValue("TryParseAllPossibleDisplayValues", this.tryParseAllPossibleDisplayValues);
			info.AddValue("Major", CurrentMajorVersion);
			info.AddValue("Minor", CurrentMinorVersion);
		}

		/// <summary>
		/// The lenient-parse flag is left out of this hash, unlike Equals and GetHashCode.
		/// </summary>
		internal override void AddToHashValue(HashValueBuilder hashValueBuilder)
		{
			base.AddToHashValue(hashValueBuilder);
			hashValueBuilder.Add(trueValue);
			hashValueBuilder.Add(falseValue);
		}

		/// <summary>
		/// Same rules as the public TryParse, but without the null check, so a null str throws
		/// NullReferenceException.
		/// </summary>
		internal bool TryParse(string str, out bool result)
		{
			result = false;
			string trimmedStr = str.Trim();
			if (string.Compare(trimmedStr, trueValue, true, Localization.InvariantCulture) == 0)
			{
				result = true;
				return true;
			}
			if (string.Compare(trimmedStr, falseValue, true, Localization.InvariantCulture) == 0)
			{
				return true;
			}
			if (tryParseAllPossibleDisplayValues && TryParseRemainingDisplayValues(trimmedStr, out result))
			{
				return true;
			}
			return false;
		}

		/// <param name="stringPair">The strings for the true value and the false value.</param>
		/// <returns>True if the given string pair is valid values.</returns>
		private static bool ValidateDisplayValues(TrueFalseDisplayValues stringPair)
		{
			// Registration requires an exact, case-sensitive match of both strings within the same
			// pair.
			lock (displayValueList)
			{
				for (int i = 0; i < displayValueList.Count; i++)
				{
					if (string.Compare(stringPair.TrueValue, displayValueList[i].TrueValue, false, Localization.InvariantCulture) == 0)
					{
						if (string.Compare(stringPair.FalseValue, displayValueList[i].FalseValue, false, Localization.InvariantCulture) == 0)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		#endregion

		#region ' Parse helpers '

		private bool TryParseRemainingDisplayValues(string str, out bool result)
		{
			result = false;
			lock (displayValueList)
			{
				foreach (TrueFalseDisplayValues kvp in displayValueList)
				{
					// Pairs whose true text equals this formatter's true text are skipped,
					// whatever their false text.
					if (kvp.TrueValue != trueValue)
					{
						if (string.Compare(str, kvp.TrueValue, true, Localization.InvariantCulture) == 0)
						{
							result = true;
							return true;
						}
						if (string.Compare(str, kvp.FalseValue, true, Localization.InvariantCulture) == 0)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		#endregion

		internal static BooleanFormatter CreateDefault()
		{
			var formatter = new BooleanFormatter();
			formatter.SetReadOnly();
			return formatter;
		}

		internal static BooleanFormatter CreateDefaultInvariant()
		{
			var formatter = new BooleanFormatter
			{
				CultureName = string.Empty
			};

			formatter.SetReadOnly();
			return formatter;
		}

		#region ' TrueFalseDisplayValues'

		/// <summary>
		/// Mutable pair of display texts for true and false. Equality and hashing are ordinal over
		/// both strings.
		/// </summary>
		internal struct TrueFalseDisplayValues
		{
			private string trueValue;
			private string falseValue;

			public TrueFalseDisplayValues(string trueValue, string falseValue)
			{
				this.trueValue = trueValue;
				this.falseValue = falseValue;
			}

			public string TrueValue
			{
				get { return trueValue; }
				set { trueValue = value; }
			}

			public string FalseValue
			{
				get { return falseValue; }
				set { falseValue = value; }
			}

			public static bool operator ==(TrueFalseDisplayValues x, TrueFalseDisplayValues y)
			{
				return x.Equals(y);
			}

			public static bool operator !=(TrueFalseDisplayValues x, TrueFalseDisplayValues y)
			{
				return !x.Equals(y);
			}

			/// <summary>
			/// Determines whether the specified <see cref="T:System.Object" /> is equal to the current <see cref="T:System.Object" />.
			/// </summary>
			/// <param name="obj">The <see cref="T:System.Object" /> to compare with the current <see cref="T:System.Object" />.</param>
			///
			/// <returns>
			/// true if the specified <see cref="T:System.Object" /> is equal to the current <see cref="T:System.Object" />; otherwise, false.
			/// </returns>
			public override bool Equals(object obj)
			{
				if (obj == null)
				{
					return false;
				}
				if (!(obj is TrueFalseDisplayValues))
				{
					return false;
				}

				TrueFalseDisplayValues values = (TrueFalseDisplayValues)obj;
				// The ValueType base comparison already compares both fields, so the ordinal
				// checks after it are further conditions on top.
				if (!base.Equals(obj))
				{
					return false;
				}

				if (!trueValue.EqualsOrdinal(values.trueValue))
				{
					return false;
				}

				if (!falseValue.EqualsOrdinal(values.falseValue))
				{
					return false;
				}

				return true;
			}

			/// <summary>
			/// Serves as a hash function for a particular type.
			/// </summary>
			///
			/// <returns>
			/// A hash code for the current <see cref="T:System.Object" />.
			/// </returns>
			public override int GetHashCode()
			{
				int result = 29;
				result = unchecked(result * 37 + base.GetHashCode());
				result = unchecked(result * 37 + trueValue.GetHashCodeOrdinal());
				result = unchecked(result * 37 + falseValue.GetHashCodeOrdinal());

				return result;
			}
		}

		#endregion
	}
}
